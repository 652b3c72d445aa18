/*
 * Tests the data layer under the jobs without the window: key text round trips through
 * LicenseCipher, the line checks and lock and kind rules of license files, and the add, update,
 * refuse, save and load rules of LicenseDatabase, checked through its log messages and return
 * codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>
/// The key format, the license files and the database rules the jobs rest on.
/// </summary>
public class LicenseDataTests
{
    [Fact]
    public void KeyTextDecodesBackToTheRecordAndOtherTextToARejectedOne()
    {
        ExtendedLicenseRecord license = Keys.License(1234, LicenseKind.SUL, 12);
        license.SetToken("T-1");
        // The key text goes through LicenseCipher.b and then LicenseCipher.a with the same numeric
        // argument used below, and every field of the record, the token included, must come back.
        ExtendedLicenseRecord read = LicenseCipher.a(LicenseCipher.b(Keys.Key(license), 319048765u), true);
        Assert.Equal(LicenseKind.SUL, read.GetState());
        Assert.Equal(new object[] { 1234, 74, 12, 1, 1700u, true, "T-1" }, new object[] { read.Expiry, read.Status, read.TrialCount, read.Attempts, read.Checksum, read.IsRegistered, read.GetToken() });

        ExpiryInfo expiry = new ExpiryInfo { a = 100u, b = 200u, c = 1700u };
        // The same round trip applied to an ExpiryInfo, with its own numeric argument and
        // BufferConverter.b between the two calls.
        ExpiryInfo readExpiry = LicenseCipher.a(BufferConverter.b(LicenseCipher.a(expiry, 140030213u)), 140030213u);
        Assert.Equal(new uint[] { 100u, 200u, 1700u }, new uint[] { readExpiry.a, readExpiry.b, readExpiry.c });

        // Plain words, an empty string and a valid key with its first character changed must all
        // decode to a record of kind Unknown with Expiry 0, rather than throw.
        foreach (string text in new string[] { "hello world!", "ABC", "", "G" + Keys.Key(license).Substring(1) })
        {
            ExtendedLicenseRecord rejected = LicenseCipher.a(LicenseCipher.b(text, 319048765u), true);
            Assert.Equal(LicenseKind.Unknown, rejected.GetState());
            Assert.Equal(0, rejected.Expiry);
        }
        Assert.True(LicenseActions.IsValid(Keys.Key(license)));
        Assert.False(LicenseActions.IsValid("0123456789ABCDEF"));
    }

    [Fact]
    public void LicenseFilesAreCheckedForEmptinessFormatKindAndLock()
    {
        string sul = Keys.Key(Keys.License(1234, LicenseKind.SUL));
        // Null and a set of blank lines both count as empty.
        Assert.True(LicenseBase.IsEmpty(null));
        Assert.True(LicenseBase.IsEmpty(new string[] { "", "  " }));
        Assert.False(LicenseBase.IsEmpty(new string[] { sul }));
        // Two keys joined by a colon, a blank line and a line starting with "!" all pass, while an
        // ordinary text line makes the whole file invalid.
        Assert.True(LicenseBase.IsValid(new string[] { sul + ":" + sul, "", "!12345" }));
        Assert.False(LicenseBase.IsValid(new string[] { sul, "Upgrade me" }));

        LicenseFile file = new LicenseFile();
        Assert.Equal(0, file.LockNumber());
        Assert.Equal(LicenseKind.Unknown, file.GetKind());
        file.Parse(new string[] { sul, Keys.Key(Keys.License(1234, LicenseKind.SUL, 12)) });
        Assert.Equal(1234, file.LockNumber());
        Assert.Equal("SUL", file.FormatKind());
        Assert.True(file.Verify());
        // Keys for two different locks make LockNumber return -1, while an empty file gives 0.
        file.Parse(new string[] { sul, Keys.Key(Keys.License(5678, LicenseKind.SUL)) });
        Assert.Equal(-1, file.LockNumber());
        // Mixing SUL and MUL keys makes the kind Unknown, and Verify then fails.
        file.Parse(new string[] { sul, Keys.Key(Keys.License(1234, LicenseKind.MUL)) });
        Assert.Equal(LicenseKind.Unknown, file.GetKind());
        Assert.False(file.Verify());
    }

    [Fact]
    public void DatabaseAddsUpdatesAndRefusesLicenses()
    {
        List<string> log = new List<string>();
        LicenseDatabase.LogHandler handler = (sender, message) => log.Add(message.Text);
        LicenseDatabase.AddLogHandler(handler);
        // The handler is static, so the finally block removes it to stop this test's list from
        // collecting messages from later tests.
        try
        {
            string path = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid().ToString("N"));
            LicenseDatabase database = Keys.DatabaseOf(path, Keys.License(1234, LicenseKind.MUL, 6));
            Assert.False(Keys.Add(database, Keys.License(1234, LicenseKind.MUL, 6)));
            Assert.Contains("License already in database.", log);
            // Third argument 6 marks a temporary key and 0 a permanent one. A permanent key for
            // the same license updates the entry, while a later temporary one is refused and
            // returns false.
            Assert.True(Keys.Add(database, Keys.License(1234, LicenseKind.MUL, 0, 3)));
            Assert.Contains("Updated a licence already in licence database.", log);
            Assert.False(Keys.Add(database, Keys.License(1234, LicenseKind.MUL, 6, 4)));
            Assert.Contains("ERROR:   did not overwrite permanent license with a temporary licence.", log);
            Assert.False(Keys.Add(database, Keys.License(1234, LicenseKind.SUL)));
            Assert.Contains("ERROR: Unable to add an SUL (single-user licence) to a licence database containing MULs (network licenses).", log);
            ExtendedLicenseRecord otherPort = Keys.License(1234, LicenseKind.MUL);
            // The only change from an accepted key is the Checksum, which the database reports as
            // a port mismatch.
            otherPort.Checksum = 1800u;
            Assert.False(Keys.Add(database, otherPort));
            Assert.Contains("License NOT added to licence database: port mismatch", log);

            Assert.True(database.Save());
            log.Clear();
            // Load returns 1 for the saved file. The reported quantity is 3, from the accepted
            // update.
            Assert.Equal(1, new LicenseDatabase(path).Load(false, false));
            Assert.Contains("Found 3 MUL licenses for <" + ProductCatalog.ProductName(Keys.Product) + ">.", log);
            Assert.DoesNotContain("      Error: no value found\n", log);
            string[] lines = File.ReadAllLines(path);
            // Only the first character of the first line is flipped between 0 and 1, for example
            // "0..." becomes "1...", and Load must then return -2 and report the file as
            // corrupted.
            lines[0] = (lines[0][0] == '0' ? "1" : "0") + lines[0].Substring(1);
            File.WriteAllLines(path, lines);
            Assert.Equal(-2, new LicenseDatabase(path).Load(false, false));
            Assert.Contains(log, line => line.StartsWith("Database appears to be corrupted."));
        }
        finally
        {
            LicenseDatabase.RemoveLogHandler(handler);
        }
    }
}
