/* Stand-in for the USB lock library sx32w.dll: it keeps the "inserted lock" in a text file, no real device. */
/* Lock file path: $SX32W_LOCK_FILE. Lines: lock=N, customer=N, shipdate=N, driver=a.b.c */
/* Status: 0 success, 3 no lock found, 4 key missing or not a number, 5 write failed. */
#include <errno.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SX_OK 0u
#define SX_NO_LOCK 3u
#define SX_BAD_KEY 4u
#define SX_WRITE_FAILED 5u

/* Copies the value of "key=" into buf. Returns 0, SX_NO_LOCK or SX_BAD_KEY. */
static unsigned int find_value(const char *key, char *buf, size_t size)
{
    const char *path = getenv("SX32W_LOCK_FILE");
    char line[512];
    size_t klen = strlen(key);
    unsigned int rc;
    FILE *f;

    if (path == NULL || *path == '\0' || (f = fopen(path, "r")) == NULL)
        return SX_NO_LOCK;
    while (fgets(line, sizeof line, f) != NULL) {
        if (strncmp(line, key, klen) == 0 && line[klen] == '=') {
            char *v = line + klen + 1;
            v[strcspn(v, "\r\n")] = '\0';
            snprintf(buf, size, "%s", v);
            fclose(f);
            return SX_OK;
        }
    }
    rc = ferror(f) ? SX_NO_LOCK : SX_BAD_KEY;
    fclose(f);
    return rc;
}

static unsigned int read_number(const char *key, unsigned int *value)
{
    char buf[512], *end;
    unsigned long n;
    unsigned int rc = find_value(key, buf, sizeof buf);

    if (rc != SX_OK)
        return rc;
    if (buf[0] < '0' || buf[0] > '9')
        return SX_BAD_KEY;
    errno = 0;
    n = strtoul(buf, &end, 10);
    while (*end == ' ' || *end == '\t')
        end++;
    if (errno != 0 || *end != '\0' || n > UINT_MAX)
        return SX_BAD_KEY;
    if (value != NULL)
        *value = (unsigned int)n;
    return SX_OK;
}

unsigned int SxInitialize(int *stage)
{
    if (stage != NULL)
        *stage = 3;
    return SX_OK;
}

unsigned int SxDriverVersion(int *major, int *minor, int *build)
{
    char buf[512];
    int a = 0, b = 0, c = 0;

    if (find_value("driver", buf, sizeof buf) != SX_OK || sscanf(buf, "%d.%d.%d", &a, &b, &c) != 3)
        a = b = c = 0;
    if (major != NULL) *major = a;
    if (minor != NULL) *minor = b;
    if (build != NULL) *build = c;
    return SX_OK;
}

unsigned int SxTerminalServices(int *supported)
{
    if (supported != NULL)
        *supported = 1;
    return SX_OK;
}

unsigned int SxReadCustomerId(unsigned int *value) { return read_number("customer", value); }
unsigned int SxReadLockNumber(unsigned int *value) { return read_number("lock", value); }
unsigned int SxReadShipDate(unsigned int *value) { return read_number("shipdate", value); }

unsigned int SxWriteLockNumber(unsigned int value)
{
    const char *path = getenv("SX32W_LOCK_FILE");
    char *text = NULL, *line, *next;
    long size;
    int found = 0, ok;
    FILE *f;

    if (path == NULL || *path == '\0' || (f = fopen(path, "r")) == NULL)
        return SX_NO_LOCK;
    if (fseek(f, 0, SEEK_END) != 0 || (size = ftell(f)) < 0 || fseek(f, 0, SEEK_SET) != 0
        || (text = malloc((size_t)size + 1)) == NULL) {
        fclose(f);
        return SX_NO_LOCK;
    }
    size = (long)fread(text, 1, (size_t)size, f);
    text[size] = '\0';
    fclose(f);

    if ((f = fopen(path, "w")) == NULL) {
        free(text);
        return SX_WRITE_FAILED;
    }
    for (line = text; *line != '\0'; line = next) {
        size_t len = strcspn(line, "\n");
        next = line + len + (line[len] == '\n');
        if (strncmp(line, "lock=", 5) == 0) {
            fprintf(f, "lock=%u\n", value);
            found = 1;
        } else {
            fwrite(line, 1, (size_t)(next - line), f);
            if (line[len] != '\n')
                fputc('\n', f);
        }
    }
    if (!found)
        fprintf(f, "lock=%u\n", value);
    ok = !ferror(f);
    ok = (fclose(f) == 0) && ok;
    free(text);
    return ok ? SX_OK : SX_WRITE_FAILED;
}
