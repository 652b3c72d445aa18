/*
 * Keeps the scan results that DriverScanner builds from the registry in static fields and reads
 * each list on first query only. The three lists chain together: the uninstall entries come from
 * both registry views, the installed names are filtered from those entries, and the installations
 * are parsed from those names. ClearLists or Reset drops cached lists so the next getter rebuilds
 * them. Each getter fills only its own field and reuses any downstream list still cached, so
 * clearing the uninstall list alone does not refresh names or installations built from the old
 * entries.
 */
using System;
using System.Collections;
using Microsoft.Win32;

public static partial class DriverScanner
{
    public delegate void ScanHandler(object sender, LogMessage message);

    /// <summary>
    /// Called with each scan message; the form attaches its Write method through
    /// DriverScanner.AddScanHandler and detaches it when it closes.
    /// </summary>
    private static ScanHandler scanHandler;

    public static bool MessagesEnabled = true;
    public static bool ScanServices = true;
    public static bool IsEnabled = true;

    /// <summary>
    /// These flags only say whether the matching list has been read. ClearLists lowers them but
    /// never raises them.
    /// </summary>
    private static bool SystemDriversScanned;
    private static bool PnpDriversScanned;
    /// <summary>
    /// Null until the matching getter or setter fills them. Null means the list has not been read
    /// yet, so a getter finding null rebuilds the list.
    /// </summary>
    private static ArrayList systemDrivers;
    private static ArrayList pnpDrivers;
    private static ArrayList uninstallEntries;
    private static ArrayList installedNames;
    private static ArrayList installations;

    private static readonly char[] PathSeparators = new char[] { ';' };
    private static readonly string UpdatesKeyPath = @"SOFTWARE\Microsoft\Updates";
    private static readonly string ServicingKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\Packages";
    private static readonly string uninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    // Visual C++ release years; when a name holds several, the last match wins.
    private static readonly string[] keywords = new string[] { "2005", "2008", "2010", "2012", "2013", "2015", "2017", "2019", "2022" };
    private static readonly string suffix = " - ";

    private static ArrayList GetSystemDrivers()
    {
        return systemDrivers;
    }

    private static void SetSystemDrivers(ArrayList value)
    {
        systemDrivers = value;
    }

    private static ArrayList GetPnpDrivers()
    {
        return pnpDrivers;
    }

    private static void SetPnpDrivers(ArrayList value)
    {
        pnpDrivers = value;
    }

    /// <summary>
    /// Each true flag drops what was read of that list, so the next query reads it again. The
    /// updates, servicing packages and path lists are read afresh on every call and keep nothing.
    /// </summary>
    public static void ClearLists(bool systemDriverList, bool pnpDriverList, bool uninstallList, bool updateList, bool servicingList, bool nameList, bool installationList, bool pathList)
    {
        // Using &= with the negated flag only ever clears: a true argument sets the field false,
        // and a false argument leaves it as it was.
        SystemDriversScanned &= !systemDriverList;
        PnpDriversScanned &= !pnpDriverList;
        if (uninstallList)
        {
            uninstallEntries = null;
        }
        if (nameList)
        {
            installedNames = null;
        }
        if (installationList)
        {
            installations = null;
        }
    }

    public static void Reset()
    {
        ClearLists(true, true, true, true, true, true, true, true);
    }

    /// <summary>
    /// The uninstall entries of both registry views.
    /// </summary>
    public static ArrayList GetUninstallEntries()
    {
        // Built once and then shared. Callers receive this same ArrayList, so changes they make to
        // it persist until the list is cleared.
        if (uninstallEntries == null)
        {
            // The 32-bit view's entries come first and the 64-bit ones are appended to that same
            // list. An entry seen in both views therefore appears twice, and ReadUninstallEntries
            // must return a list, not null.
            uninstallEntries = ReadUninstallEntries(RegistryView.Registry32);
            uninstallEntries.AddRange(ReadUninstallEntries(RegistryView.Registry64));
        }
        return uninstallEntries;
    }

    /// <summary>
    /// The Visual C++ Redistributables among the uninstall entries, each named as BuildRedistName
    /// does.
    /// </summary>
    public static ArrayList GetInstalledNames()
    {
        if (installedNames == null)
        {
            installedNames = new ArrayList();
            foreach (UninstallEntry entry in GetUninstallEntries())
            {
                // The name is built for every entry, but only names from entries whose DisplayName
                // contains both words are kept. Two entries that build the same name, for example
                // one from each registry view, are stored once, since ArrayList.Contains compares
                // strings by value.
                string name = BuildRedistName(entry.DisplayName, entry.DisplayVersion);
                if (entry.DisplayName.Contains("Visual C++") && entry.DisplayName.Contains("Redistributable") && !installedNames.Contains(name))
                {
                    installedNames.Add(name);
                }
            }
        }
        return installedNames;
    }

    public static ArrayList GetInstallations()
    {
        if (installations == null)
        {
            installations = new ArrayList();
            foreach (string name in GetInstalledNames())
            {
                InstallationInfo info = InstallationInfo.Parse(name);
                // InstallationInfo.Parse may return null, and such names are skipped, so this list
                // can be shorter than the name list.
                if (info != null)
                {
                    installations.Add(info);
                }
            }
        }
        return installations;
    }
}
