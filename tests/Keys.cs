using System;
using System.IO;

/// <summary>
/// License data made with the program's own encoder, as LicenseDatabase.Save writes it.
/// </summary>
public static class Keys
{
    public const int Product = 74;

    /// <summary>
    /// months: 0 permanent, 1 to 49 a trial of that many months, 50 and up an expiry time code.
    /// </summary>
    public static ExtendedLicenseRecord License(int lockNumber, LicenseKind kind, int months = 0, int quantity = 1)
    {
        ExtendedLicenseRecord license = LicenseCipher.a(new char[0], true);
        license.SetState(kind);
        license.IsRegistered = kind == LicenseKind.SUL;
        license.Expiry = lockNumber;
        license.Status = Product;
        license.TrialCount = months;
        license.Attempts = quantity;
        license.Checksum = 1700u;
        return license;
    }

    public static string Key(ExtendedLicenseRecord license)
    {
        return BufferConverter.b(LicenseCipher.a(LicenseCipher.a(license, true), 319048765u));
    }

    /// <summary>
    /// Licenses are passed boxed: an array of the 60-byte ExtendedLicenseRecord puts the second
    /// element's array references off their 8-byte alignment under 64-bit Mono, and its garbage
    /// collector then crashes.
    /// </summary>
    public static string LicenseFile(string path, params object[] licenses)
    {
        File.WriteAllLines(path, Array.ConvertAll(licenses, license => Key((ExtendedLicenseRecord)license)));
        return path;
    }

    /// <summary>
    /// A license database holding the licenses, written by LicenseDatabase.
    /// </summary>
    public static string Database(string path, params object[] licenses)
    {
        DatabaseOf(path, licenses);
        return path;
    }

    public static LicenseDatabase DatabaseOf(string path, params object[] licenses)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        LicenseDatabase database = new LicenseDatabase(path);
        database.Load(false, false);
        foreach (object license in licenses)
        {
            Add(database, (ExtendedLicenseRecord)license);
        }
        database.Save();
        return database;
    }

    public static bool Add(LicenseDatabase database, ExtendedLicenseRecord license)
    {
        ExpiryInfo expiry = new ExpiryInfo();
        expiry.a = TimeFormatter.CurrentUnixTime();
        expiry.b = license.TrialCount == 0 ? 0u : expiry.a + 86400u;
        expiry.c = license.Checksum;
        uint start = 0, end = 0;
        return database.AddOrUpdateLicense(license, expiry, ref start, ref end);
    }

    /// <summary>
    /// Upgrade.txt: old and new lock number, customer id and the time it was made, in the key format.
    /// </summary>
    public static string UpgradeFile(string path, int oldLock, int newLock, uint customer, uint created)
    {
        char[] packed = new char[16];
        BufferConverter.a(packed, 0, (uint)oldLock);
        BufferConverter.a(packed, 1, (uint)newLock);
        BufferConverter.a(packed, 2, customer);
        BufferConverter.a(packed, 3, created);
        File.WriteAllText(path, BufferConverter.b(LicenseCipher.a(packed, 319048765u)) + "\n");
        return path;
    }

    /// <summary>
    /// Inserts a lock into the lock stand-in.
    /// </summary>
    public static void Lock(Machine machine, int lockNumber, int customer, DateTime shipped, string driver = "7.6.1")
    {
        File.WriteAllText(Environment.GetEnvironmentVariable("SX32W_LOCK_FILE"), string.Format("lock={0}\ncustomer={1}\nshipdate={2}\ndriver={3}\n", lockNumber, customer, BufferConverter.a(shipped), driver));
    }
}
