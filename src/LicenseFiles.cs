using System;
using System.Collections;
using System.IO;

/// <summary>
/// A file of license keys, one a line (a database line adds ":" and its expiry data).
/// </summary>
public class LicenseBase
{
    protected const uint LicenseKey = 319048765u;

    protected string path;
    protected ArrayList records = new ArrayList();

    public void Load(string path)
    {
        this.path = path;
    }

    public bool Exists()
    {
        return File.Exists(path);
    }

    /// <summary>
    /// A missing file has no lines.
    /// </summary>
    public string[] ReadLines()
    {
        return Exists() ? File.ReadAllLines(path) : new string[0];
    }

    public string FilePath()
    {
        return path;
    }

    public static bool IsEmpty(string[] lines)
    {
        return LicenseLineUtil.WithoutBlankLines(lines).Length == 0;
    }

    /// <summary>
    /// Every non-blank line is key text (hexadecimal digits, ":" between key and expiry data), or a
    /// "!" line of digits that closes a database.
    /// </summary>
    public static bool IsValid(string[] lines)
    {
        foreach (string line in LicenseLineUtil.WithoutBlankLines(lines))
        {
            string text = line.Trim();
            string allowed = text.StartsWith("!") ? "0123456789" : LicenseCipher.Digits + "abcdef:";
            foreach (char value in text.TrimStart('!'))
            {
                if (allowed.IndexOf(value) < 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual bool Parse(string[] lines)
    {
        records = new ArrayList();
        foreach (string line in LicenseLineUtil.WithoutBlankLines(lines))
        {
            string text = line.Trim();
            if (!text.StartsWith("!"))
            {
                records.Add(LicenseCipher.a(LicenseCipher.b(text.Split(':')[0], LicenseKey), true));
            }
        }
        return records.Count > 0;
    }

    /// <summary>
    /// True when the parsed records are of one known kind for one lock.
    /// </summary>
    public bool Verify()
    {
        return GetCount() > 0 && GetKind() != LicenseKind.Unknown && LockNumber() > 0;
    }

    public int GetCount()
    {
        return records.Count;
    }

    /// <summary>
    /// Unknown when nothing was parsed or the records are of mixed or unknown kinds.
    /// </summary>
    public LicenseKind GetKind()
    {
        LicenseKind kind = LicenseKind.Unknown;
        for (int index = 0; index < records.Count; index++)
        {
            LicenseKind state = ((ExtendedLicenseRecord)records[index]).GetState();
            if (index > 0 && state != kind)
            {
                return LicenseKind.Unknown;
            }
            kind = state;
        }
        return kind;
    }

    /// <summary>
    /// 0 when nothing was parsed, -1 when the records name different locks.
    /// </summary>
    public int LockNumber()
    {
        int lockNumber = 0;
        for (int index = 0; index < records.Count; index++)
        {
            int expiry = ((ExtendedLicenseRecord)records[index]).Expiry;
            if (index > 0 && expiry != lockNumber)
            {
                return -1;
            }
            lockNumber = expiry;
        }
        return lockNumber;
    }

    /// <summary>
    /// The file's own date, from which the clock-back and 30-day checks are measured.
    /// </summary>
    public DateTime a()
    {
        return File.GetLastWriteTime(path);
    }

    public string FormatKind()
    {
        return LicenseTypeFormatter.Format(GetKind());
    }
}

/// <summary>
/// License.txt: one license key a line.
/// </summary>
public class LicenseFile : LicenseBase
{
}

/// <summary>
/// The license database file lmgr-hvdc: one "key:expiry" line a license.
/// </summary>
public class LicenseDatabaseFile : LicenseBase
{
    private const string FileName = "lmgr-hvdc";

    public LicenseDatabaseFile(string path)
    {
        Load(path);
    }

    public void WriteText(string text)
    {
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// The legacy database sits directly in the application data folder.
    /// </summary>
    public static string GetLegacyFile()
    {
        return Path.Combine(AppPathResolver.ResolveLocation(AppPathResolver.SpecialFolderKind.ApplicationData), FileName);
    }

    public static string GetMigratedFolder()
    {
        return Path.Combine(AppPathResolver.ResolveLocation(AppPathResolver.SpecialFolderKind.LocalApplicationData), "HVDC");
    }

    public static string GetMigratedFile()
    {
        return Path.Combine(GetMigratedFolder(), FileName);
    }
}

/// <summary>
/// Upgrade.txt: one line of key text holding four slots: old lock number, new lock number,
/// customer id (0 = none) and the time code it was made at.
/// </summary>
public class UpgradeFile : LicenseBase
{
    private char[] data = new char[0];

    public override bool Parse(string[] lines)
    {
        string[] kept = LicenseLineUtil.WithoutBlankLines(lines);
        data = kept.Length == 1 ? LicenseCipher.b(kept[0], LicenseKey) : new char[0];
        return data.Length == 16 && OldLockNumber() > 0 && NewLockNumber() > 0 && CreatedTime() > 0u;
    }

    public int OldLockNumber()
    {
        return (int)BufferConverter.a(data, 0);
    }

    public int NewLockNumber()
    {
        return (int)BufferConverter.a(data, 1);
    }

    public uint CustomerId()
    {
        return BufferConverter.a(data, 2);
    }

    public uint CreatedTime()
    {
        return BufferConverter.a(data, 3);
    }
}
