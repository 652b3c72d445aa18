/*
 * Collects dongle driver entries from the system-driver and Plug and Play driver scans into one
 * list ordered by key. It also formats version strings into fixed-width names and keeps a
 * multicast handler for log messages. CollectDongleDrivers runs ScanSystemDrivers or
 * ScanPnpDrivers only when that list is null or not yet scanned. System entries are then matched
 * by exact file name and PnP entries by words in their description. Handlers are added and removed
 * through a compare-and-swap loop on the shared scanHandler field, which RaiseMessage reads once
 * before invoking.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

public static partial class DriverScanner
{
    /// <summary>
    /// Pads the version fields to two, two, five and four digits and adds a bitness suffix; for
    /// example "6.1.7600" with a path containing "\x64\" gives "06.01.07600.0000_64". If parsing
    /// throws, the default version with "_32" is returned.
    /// </summary>
    private static string BuildDriverName(string path, string version)
    {
        string defaultVersion = "99.99.99999.9999";
        string suffix = "_32";
        string result = defaultVersion + suffix;
        if (string.IsNullOrEmpty(version))
        {
            version = defaultVersion;
        }
        try
        {
            StringBuilder builder = new StringBuilder();
            Version parsed = new Version(version);
            if (parsed != null)
            {
                builder.AppendFormat("{0:D2}.", parsed.Major);
                builder.AppendFormat("{0:D2}.", parsed.Minor);
                builder.AppendFormat("{0:D5}.", parsed.Build);
                // Revision is -1 when the version string has fewer than four parts, so a zero
                // revision is written instead.
                if (parsed.Revision != -1)
                {
                    builder.AppendFormat("{0:D4}", parsed.Revision);
                }
                else
                {
                    builder.AppendFormat("{0:D4}", 0);
                }
            }
            // A path that mentions neither architecture gets no suffix at all.
            if (string.IsNullOrEmpty(path))
            {
                builder.Append("_32");
            }
            else if (path.IndexOf("x86", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                builder.Append("_32");
            }
            else if (path.IndexOf("x64", StringComparison.InvariantCultureIgnoreCase) > 0)
            {
                builder.Append("_64");
            }
            // The result is replaced only after every formatting step succeeded.
            result = builder.ToString();
        }
        catch
        {
        }
        return result;
    }

    /// <summary>
    /// Compares names case-insensitively and returns the first match, or null. Unlike
    /// CollectDongleDrivers, it never starts a scan itself.
    /// </summary>
    public static DriverEntry FindSystemDriver(string name)
    {
        if (GetSystemDrivers() == null || GetSystemDrivers().Count <= 0)
        {
            return null;
        }
        foreach (DriverEntry entry in GetSystemDrivers())
        {
            if (entry == null)
            {
                continue;
            }
            if (string.Compare(name, entry.Name(), true) == 0)
            {
                return entry;
            }
        }
        return null;
    }

    public static ArrayList CollectDongleDrivers()
    {
        // Keys are the matched names, so output comes back sorted by key and a later entry with an
        // existing key is dropped.
        SortedList sorted = new SortedList(10);

        if (GetSystemDrivers() == null || !SystemDriversScanned)
        {
            ScanSystemDrivers();
        }
        foreach (DriverEntry entry in GetSystemDrivers())
        {
            // The reported name is checked first, lowercased and given a ".sys" extension when
            // missing.
            string name = entry.Name();
            if (name != null)
            {
                name = name.ToLower();
                if (!name.EndsWith(".sys"))
                {
                    name += ".sys";
                }
                if (IsDongleDriver(name) && !sorted.Contains(name))
                {
                    sorted.Add(name, entry);
                    // A match here skips the image-path check for this entry.
                    continue;
                }
            }
            // Otherwise the file name of the image path is tried, so a driver registered under a
            // different service name can still match.
            name = entry.PathName();
            if (name == null)
            {
                continue;
            }
            name = name.ToLower();
            name = Path.GetFileName(name);
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }
            if (IsDongleDriver(name) && !sorted.Contains(name))
            {
                sorted.Add(name, entry);
            }
        }

        if (GetPnpDrivers() == null || !PnpDriversScanned)
        {
            ScanPnpDrivers();
        }
        foreach (DriverEntry entry in GetPnpDrivers())
        {
            string name = entry.Description();
            if (string.IsNullOrEmpty(name))
            {
                name = entry.DeviceName();
            }
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }
            // Matching uses the lowercased text, but the key keeps the original casing.
            string lower = name.ToLower();
            if (!lower.Contains("superpro") && !lower.Contains("ultrapro"))
            {
                continue;
            }
            // Appends the driver version when the name doesn't already contain it, so devices with
            // the same name get distinct keys instead of being dropped as duplicates.
            if (!string.IsNullOrEmpty(entry.Version()) && !name.Contains(entry.Version()))
            {
                name = string.Format("{0} {1}", name, entry.Version());
            }
            if (!sorted.Contains(name))
            {
                sorted.Add(name, entry);
            }
        }

        // Values come out in key order, and null values are skipped.
        ArrayList result = new ArrayList(10);
        foreach (DictionaryEntry item in sorted)
        {
            if (item.Value != null)
            {
                result.Add(item.Value);
            }
        }
        return result;
    }

    private static bool IsDongleDriver(string name)
    {
        return MatchesDriverName(name, "sentinel64.sys", true)
            || MatchesDriverName(name, "sntusb64.sys", true)
            || MatchesDriverName(name, "sentinel.sys", true)
            || MatchesDriverName(name, "sntnlusb.sys", true);
    }

    /// <summary>
    /// With exact set, this is case-insensitive equality; otherwise it is a case-sensitive
    /// substring test. Every caller here passes true.
    /// </summary>
    private static bool MatchesDriverName(string name, string driver, bool exact)
    {
        if (exact)
        {
            return string.Compare(name, driver, true) == 0;
        }
        return name != null && name.Contains(driver);
    }

    public static void AddScanHandler(ScanHandler handler)
    {
        ScanHandler current = scanHandler;
        ScanHandler previous;
        // The loop retries whenever another thread changed scanHandler between the read and the
        // exchange, so concurrent additions are not lost.
        do
        {
            previous = current;
            ScanHandler combined = (ScanHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<ScanHandler>(ref scanHandler, combined, previous);
        }
        while (current != previous);
    }

    public static void RemoveScanHandler(ScanHandler handler)
    {
        ScanHandler current = scanHandler;
        ScanHandler previous;
        do
        {
            previous = current;
            ScanHandler reduced = (ScanHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<ScanHandler>(ref scanHandler, reduced, previous);
        }
        while (current != previous);
    }

    private static void RaiseMessage(LogMessage message)
    {
        try
        {
            // The local copy keeps a concurrent removal from nulling the delegate between the
            // check and the call. Exceptions from handlers are swallowed below.
            ScanHandler handler = scanHandler;
            if (!MessagesEnabled)
            {
                return;
            }
            if (handler != null && message != null)
            {
                handler.Invoke(null, message);
            }
        }
        catch
        {
        }
    }
}
