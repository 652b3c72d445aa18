/*
 * Checks whether one chosen .NET Framework edition is installed by reading setup keys under
 * HKEY_LOCAL_MACHINE, and logs a one-line description of it. A caller sets the edition with
 * SetEdition, then calls Refresh, which picks a registry key and value names for that edition.
 * Refresh checks the install flag, reads the service pack, Release and Version values, and matches
 * the edition by version ranges or by Release number ranges. The results go into private-set
 * properties, which GetDescription and GetReportLine format, and Close writes that line through
 * LogWriter only when Refresh found a match.
 */
using System;
using Microsoft.Win32;

/// <summary>
/// Each instance checks one edition, chosen by Edition, and plugs into LogWriter through its
/// Refresh and Close overrides.
/// </summary>
internal class FrameworkDetector : LogWriter {

    private FrameworkVersion edition;
    private string installedVersion;
    private int release;
    private string releaseText;
    private bool installed;
    /// <summary>
    /// Service pack level read by Refresh and used only by GetDescription; it changes only when a
    /// level above zero is read, so it stays 0 otherwise.
    /// </summary>
    private int servicePack;

    /// <summary>
    /// Stays None until SetEdition is called, and Refresh exits at once for any value it has no
    /// registry key for.
    /// </summary>
    public FrameworkVersion Edition {
        get {
            return edition;
        }
        private set {
            edition = value;
        }
    }
    public string InstalledVersion {
        get {
            return installedVersion;
        }
        private set {
            installedVersion = value;
        }
    }
    /// <summary>
    /// Holds the registry Release value only when it was a positive int; editions from 4.6 on are
    /// matched against this number, so a missing value keeps it at 0 and they never match.
    /// </summary>
    public int Release {
        get {
            return release;
        }
        private set {
            release = value;
        }
    }
    public string ReleaseText {
        get {
            return releaseText;
        }
        private set {
            releaseText = value;
        }
    }
    /// <summary>
    /// Becomes true only at the end of a successful Refresh match; Close uses it to decide whether
    /// to log anything.
    /// </summary>
    public bool Installed {
        get {
            return installed;
        }
        private set {
            installed = value;
        }
    }
    /// <summary>
    /// Defaults describe "not installed". Refresh sets Installed and InstalledVersion only on a
    /// match, so these values stay when any check fails.
    /// </summary>
    public FrameworkDetector() {
        Edition = FrameworkVersion.None;
        InstalledVersion = "";
        Release = 0;
        ReleaseText = "";
        servicePack = 0;
        Installed = false;
    }
    /// <summary>
    /// Builds the description from Edition and InstalledVersion. 2.0 and 3.0 add "(SPn)" only for a
    /// level above zero, while 3.5 SP always adds it, because that edition only matches when a
    /// level above zero was read.
    /// </summary>
    public string GetDescription() {
        string text;
        switch (Edition) {
            case FrameworkVersion.Net20: {
                text = string.Concat("2.0:  ", LogWriter.Indent1, InstalledVersion);
                if (servicePack > 0) {
                    text = string.Concat(text, " (SP", servicePack.ToString(), ")");
                }
                return text;
            }
            case FrameworkVersion.Net30: {
                text = string.Concat("3.0:  ", LogWriter.Indent1, InstalledVersion);
                if (servicePack > 0) {
                    text = string.Concat(text, " (SP", servicePack.ToString(), ")");
                }
                return text;
            }
            case FrameworkVersion.Net35: {
                return string.Concat("3.5:  ", LogWriter.Indent1, InstalledVersion);
            }
            case FrameworkVersion.Net35SP: {
                return string.Concat(string.Concat("3.5:  ", LogWriter.Indent1, InstalledVersion), " (SP", servicePack.ToString(), ")");
            }
            case FrameworkVersion.Net40: {
                return string.Concat("4.0:  ", LogWriter.Indent1, InstalledVersion);
            }
            case FrameworkVersion.Net40Client: {
                return string.Concat("4.0:  ", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net40Full: {
                return string.Concat("4.0:  ", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            // The beta labels build the prefix in a nested Concat but give the same shape as the
            // other 4.x lines: label, indent, version, then the profile text.
            case FrameworkVersion.Net45BetaClient: {
                return string.Concat(string.Concat("4.5:  ", LogWriter.Indent1), InstalledVersion, " (Beta) Client Profile");
            }
            case FrameworkVersion.Net45BetaFull: {
                return string.Concat(string.Concat("4.5:  ", LogWriter.Indent1), InstalledVersion, " (Beta) Extended/Full");
            }
            case FrameworkVersion.Net45Client: {
                return string.Concat("4.5:  ", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net45Full: {
                return string.Concat("4.5:  ", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net451Client: {
                return string.Concat("4.5.1:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net451Full: {
                return string.Concat("4.5.1:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net452Client: {
                return string.Concat("4.5.2:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net452Full: {
                return string.Concat("4.5.2:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net46RcClient: {
                return string.Concat("4.6:  ", LogWriter.Indent1, InstalledVersion, " RC Client Profile");
            }
            case FrameworkVersion.Net46RcFull: {
                return string.Concat("4.6:  ", LogWriter.Indent1, InstalledVersion, " RC Extended/Full");
            }
            case FrameworkVersion.Net46Client: {
                return string.Concat("4.6:  ", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net46Full: {
                return string.Concat("4.6:  ", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net461Client: {
                return string.Concat("4.6.1:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net461Full: {
                return string.Concat("4.6.1:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net462Client: {
                return string.Concat("4.6.2:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net462Full: {
                return string.Concat("4.6.2:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net47Client: {
                return string.Concat("4.7:  ", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net47Full: {
                return string.Concat("4.7:  ", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net471Client: {
                return string.Concat("4.7.1:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net471Full: {
                return string.Concat("4.7.1:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net472Client: {
                return string.Concat("4.7.2:", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net472Full: {
                return string.Concat("4.7.2:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net48Client: {
                return string.Concat("4.8:  ", LogWriter.Indent1, InstalledVersion, " Client Profile");
            }
            case FrameworkVersion.Net48Full: {
                return string.Concat("4.8:  ", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            case FrameworkVersion.Net481Full: {
                return string.Concat("4.8.1:", LogWriter.Indent1, InstalledVersion, " Extended/Full");
            }
            // Covers None and any edition not listed, and the text does not include
            // InstalledVersion.
            default: {
                return "Unknown";
            }
        }
    }
    /// <summary>
    /// Adds the release number in brackets only when Refresh stored a positive Release, e.g.
    /// ReleaseText "12345" gives the description followed by "  [Release = 12345]"; otherwise the
    /// plain description is returned.
    /// </summary>
    public string GetReportLine() {
        if (string.IsNullOrEmpty(ReleaseText)) {
            return GetDescription();
        }
        return string.Format("{0}  [Release = {1}]", GetDescription(), ReleaseText);
    }
    /// <summary>
    /// Must come before Refresh, which reads Edition to choose the key, the value names and the
    /// matching rule.
    /// </summary>
    public void SetEdition(FrameworkVersion frameworkVersion) {
        Edition = frameworkVersion;
    }
    /// <summary>
    /// Every failure path returns without setting Installed, but values read before the failure,
    /// such as Release, ReleaseText or servicePack, are kept.
    /// </summary>
    public override void Refresh() {
        string servicePackKeyPath = null;
        string directory = "";
        string keyPath = null;
        string installValueName = "";
        string servicePackValueName = "";
        switch (Edition) {
            case FrameworkVersion.Net20: {
                directory = "2.0.50727";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory);
                installValueName = "Install";
                servicePackValueName = "SP";
                break;
            }
            // For 3.0 the install flag lives in the Setup subkey while SP sits in the parent v3.0
            // key, so a second key path is recorded for the service pack read.
            case FrameworkVersion.Net30: {
                directory = "3.0";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory, "\\Setup");
                servicePackKeyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory);
                installValueName = "InstallSuccess";
                servicePackValueName = "SP";
                break;
            }
            // Both 3.5 editions read the same key; the second switch tells them apart by whether a
            // service pack level above zero was found.
            case FrameworkVersion.Net35:
            case FrameworkVersion.Net35SP: {
                directory = "3.5";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory);
                installValueName = "Install";
                servicePackValueName = "SP";
                break;
            }
            case FrameworkVersion.Net40: {
                directory = "4.0";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory);
                installValueName = "Install";
                servicePackValueName = "SP";
                break;
            }
            // All client editions share the v4\Client key, so the key alone cannot tell them
            // apart; the Version or Release check below does.
            case FrameworkVersion.Net40Client:
            case FrameworkVersion.Net45BetaClient:
            case FrameworkVersion.Net45Client:
            case FrameworkVersion.Net451Client:
            case FrameworkVersion.Net452Client:
            case FrameworkVersion.Net46RcClient:
            case FrameworkVersion.Net46Client:
            case FrameworkVersion.Net461Client:
            case FrameworkVersion.Net462Client:
            case FrameworkVersion.Net47Client:
            case FrameworkVersion.Net471Client:
            case FrameworkVersion.Net472Client:
            case FrameworkVersion.Net48Client: {
                directory = "4";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory, "\\Client");
                installValueName = "Install";
                servicePackValueName = "SP";
                break;
            }
            // These two editions leave servicePackValueName empty, so no service pack read is
            // attempted for them.
            case FrameworkVersion.Net40Full:
            case FrameworkVersion.Net45BetaFull: {
                directory = "4";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory, "\\Full");
                installValueName = "Install";
                break;
            }
            case FrameworkVersion.Net45Full:
            case FrameworkVersion.Net451Full:
            case FrameworkVersion.Net452Full:
            case FrameworkVersion.Net46RcFull:
            case FrameworkVersion.Net46Full:
            case FrameworkVersion.Net461Full:
            case FrameworkVersion.Net462Full:
            case FrameworkVersion.Net47Full:
            case FrameworkVersion.Net471Full:
            case FrameworkVersion.Net472Full:
            case FrameworkVersion.Net48Full:
            case FrameworkVersion.Net481Full: {
                directory = "4";
                keyPath = string.Concat("Software\\Microsoft\\NET Framework Setup\\NDP\\v", directory, "\\Full");
                installValueName = "Install";
                servicePackValueName = "SP";
                break;
            }
            // Editions with no key, including None, leave every default untouched.
            default: {
                return;
            }
        }
        RegistryKey localMachine = Registry.LocalMachine;
        RegistryKey registryKey = null;
        try {
            registryKey = localMachine.OpenSubKey(keyPath);
            if (registryKey == null) {
                return;
            }
            object installValue = registryKey.GetValue(installValueName);
            // The flag must be exactly 1; a value that is not an int throws on the cast, and the
            // outer catch ends Refresh.
            if (installValue == null || (int)installValue != 1) {
                return;
            }
            bool hasServicePack = false;
            // A failed service pack read is swallowed so that detection goes on without it.
            try {
                if (!string.IsNullOrEmpty(servicePackValueName)) {
                    // Only 3.0 sets this path, and after the switch the Release and Version reads
                    // below use the parent key too.
                    if (servicePackKeyPath != null) {
                        registryKey.Close();
                        registryKey = localMachine.OpenSubKey(servicePackKeyPath);
                    }
                    object servicePackValue = registryKey.GetValue(servicePackValueName);
                    if (servicePackValue != null) {
                        int level = (int)servicePackValue;
                        // Levels of zero or below leave hasServicePack false, which is what makes
                        // Net35 match instead of Net35SP.
                        if (level > 0) {
                            hasServicePack = true;
                            servicePack = level;
                        }
                    }
                }
            }
            catch {
            }
            // Read in its own try so that a missing or non-int Release leaves Release at 0 and
            // ReleaseText empty without stopping the Version check.
            try {
                object releaseValue = registryKey.GetValue("Release");
                if (releaseValue != null) {
                    int number = (int)releaseValue;
                    if (number > 0) {
                        Release = number;
                        ReleaseText = number.ToString();
                    }
                }
            }
            catch {
            }
            // A non-string Version throws on the cast and is handled by the outer catch as no
            // match.
            string version = (string)registryKey.GetValue("Version");
            if (!string.IsNullOrEmpty(version)) {
                version = version.Trim();
            }
            // A key without Version is accepted only for 2.0 on OS version 5.1. There
            // InstalledVersion is built from the directory and Increment, e.g. Increment "42" gives
            // "2.0.50727.42".
            if (string.IsNullOrEmpty(version)) {
                if (Edition != FrameworkVersion.Net20) {
                    return;
                }
                if (Environment.OSVersion.Version.Major != 5 || Environment.OSVersion.Version.Minor != 1) {
                    return;
                }
                string increment = (string)registryKey.GetValue("Increment");
                if (!string.IsNullOrEmpty(increment)) {
                    increment = increment.Trim();
                }
                if (string.IsNullOrEmpty(increment)) {
                    return;
                }
                Installed = true;
                InstalledVersion = directory + "." + increment;
                return;
            }
            // Parsing throws for text Version cannot read, and the outer catch treats that as not
            // installed; e.g. "4.5.51209" parses to 4.5.51209, which lies in the 4.5.2 range from
            // 4.5.51209 up to but not including 4.6.0.
            Version current = new Version(version);
            Version net40 = new Version(4, 0, 30319);
            Version net45Beta = new Version(4, 5, 50131);
            Version net45 = new Version(4, 5, 50709);
            Version net451 = new Version(4, 5, 50938);
            Version net452 = new Version(4, 5, 51209);
            Version net46Rc = new Version(4, 6, 0);
            Version net46 = new Version(4, 6, 79);
            bool found;
            // Editions up to 4.6 RC are matched by Version ranges with an inclusive lower and
            // exclusive upper bound, and editions from 4.6 on by Release ranges, because they
            // share one key.
            switch (Edition) {
                case FrameworkVersion.Net20:
                // For 2.0 and 3.0 any parseable Version is enough once the install flag is 1.
                case FrameworkVersion.Net30: {
                    found = true;
                    break;
                }
                case FrameworkVersion.Net35: {
                    found = !hasServicePack;
                    break;
                }
                case FrameworkVersion.Net35SP: {
                    found = hasServicePack;
                    break;
                }
                case FrameworkVersion.Net40Client:
                case FrameworkVersion.Net40Full: {
                    // The upper bound is the 4.5 beta version, so "4.0.30319" matches here while
                    // "4.5.50131" does not.
                    found = current.CompareTo(net40) >= 0 && current.CompareTo(net45Beta) < 0;
                    break;
                }
                case FrameworkVersion.Net45BetaClient:
                case FrameworkVersion.Net45BetaFull: {
                    // Version comparison counts the revision, so only a three-part "4.5.50131"
                    // equals this bound; a fourth part such as ".0" compares greater and fails.
                    found = current.CompareTo(net45Beta) == 0 && current.CompareTo(net45) < 0;
                    break;
                }
                case FrameworkVersion.Net45Client:
                case FrameworkVersion.Net45Full: {
                    found = current.CompareTo(net45) >= 0 && current.CompareTo(net451) < 0;
                    break;
                }
                case FrameworkVersion.Net451Client:
                case FrameworkVersion.Net451Full: {
                    found = current.CompareTo(net451) >= 0 && current.CompareTo(net452) < 0;
                    break;
                }
                case FrameworkVersion.Net452Client:
                case FrameworkVersion.Net452Full: {
                    found = current.CompareTo(net452) >= 0 && current.CompareTo(net46Rc) < 0;
                    break;
                }
                case FrameworkVersion.Net46RcClient:
                case FrameworkVersion.Net46RcFull: {
                    found = current.CompareTo(net46Rc) >= 0 && current.CompareTo(net46) < 0;
                    break;
                }
                case FrameworkVersion.Net46Client:
                case FrameworkVersion.Net46Full: {
                    // Each upper bound equals the next edition's lower bound, so a Release falls
                    // into at most one range; e.g. Release 394802 fails 4.6.1 (394802 < 394802 is
                    // false) and matches 4.6.2.
                    found = Release >= 393295 && Release < 394254;
                    break;
                }
                case FrameworkVersion.Net461Client:
                case FrameworkVersion.Net461Full: {
                    found = Release >= 394254 && Release < 394802;
                    break;
                }
                case FrameworkVersion.Net462Client:
                case FrameworkVersion.Net462Full: {
                    found = Release >= 394802 && Release < 460798;
                    break;
                }
                case FrameworkVersion.Net47Client:
                case FrameworkVersion.Net47Full: {
                    found = Release >= 460798 && Release < 461308;
                    break;
                }
                case FrameworkVersion.Net471Client:
                case FrameworkVersion.Net471Full: {
                    found = Release >= 461308 && Release < 461808;
                    break;
                }
                case FrameworkVersion.Net472Client:
                case FrameworkVersion.Net472Full: {
                    found = Release >= 461808 && Release < 528040;
                    break;
                }
                case FrameworkVersion.Net48Client:
                case FrameworkVersion.Net48Full: {
                    // Besides the Release range, the Version string must begin with 4.8.
                    found = Release >= 528040 && Release < 533320 && current.Major == 4 && current.Minor == 8;
                    break;
                }
                case FrameworkVersion.Net481Full: {
                    // This range has no upper bound, so any larger Release with a Version of 4.8
                    // or a higher minor number matches.
                    found = Release >= 533320 && current.Major == 4 && current.Minor >= 8;
                    break;
                }
                // Net40 reads the v4.0 key and is not listed above, so it lands here and matches
                // any parseable Version.
                default: {
                    found = true;
                    break;
                }
            }
            if (found) {
                Installed = true;
                // InstalledVersion holds the trimmed Version string, shown in the log line.
                InstalledVersion = version;
            }
        }
        catch {
            return;
        }
        finally {
            // Closes whichever key is current, which for 3.0 is the parent key opened for the
            // service pack read.
            if (registryKey != null) {
                registryKey.Close();
            }
        }
    }
    /// <summary>
    /// Logs only a matched edition, and errors while writing are swallowed.
    /// </summary>
    public override void Close() {
        try {
            if (Installed) {
                LogWriter.WriteLine(LogWriter.Indent1 + GetReportLine());
            }
        }
        catch {
        }
    }
}
