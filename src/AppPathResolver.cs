/*
 * Resolves Windows special-folder paths through either the .NET Environment API or the shell32
 * SHGetSpecialFolderPath call, depending on the folder kind. ResolveLocation is the entry point.
 * It may take one of two static override paths; otherwise it goes through GetFolderPath. When
 * IsUserProfileApp holds and the folder is per-user, it then rewrites the user-name segment of the
 * path to ApplicationName. ProgramFilesPath lazily finds the native Program Files directory, first
 * through ResolveLocation and then through the registry, and caches it. All state is static and
 * shared by every caller, with no locking.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

public class AppPathResolver
{
    private static string localAppDataPath = null;
    private static string commonAppDataPath = null;
    private static string programFilesPath = null;
    private static string x86Suffix = " (x86)";
    /// <summary>
    /// Passed as the create flag of every shell32 lookup in GetSpecialFolderPath.
    /// </summary>
    public static bool CreateFolders = false;
    private static int lastError;
    /// <summary>
    /// Final gate of IsUserProfileApp, checked only after the name and OS-version conditions pass.
    /// </summary>
    public static bool UseAlternatePath = false;
    private static string applicationName = "";

    [NonSerialized]
    internal string CachedPath;

    [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath", SetLastError = true)]
    private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder path, int csidl, bool create);

    public static string LocalAppDataPath
    {
        get
        {
            // An empty string is reported as null, so ResolveLocation only has to test one "unset"
            // case.
            if (string.IsNullOrEmpty(localAppDataPath))
            {
                return null;
            }
            return localAppDataPath;
        }
    }

    public static string CommonAppDataPath
    {
        get
        {
            if (string.IsNullOrEmpty(commonAppDataPath))
            {
                return null;
            }
            return commonAppDataPath;
        }
    }

    public static string ProgramFilesPath
    {
        get
        {
            // DetectProgramFilesPath returns "" on failure, which leaves this field empty, so a
            // failed detection is attempted again on the next get rather than cached.
            if (string.IsNullOrEmpty(programFilesPath))
            {
                programFilesPath = DetectProgramFilesPath();
            }
            return programFilesPath;
        }
    }

    private static int LastError
    {
        set { lastError = value; }
    }

    public static string ApplicationName
    {
        get { return applicationName; }
    }

    public static string UserName
    {
        // Lowercased so that it matches inside the lowercased path that ReplaceUserName searches.
        get { return Environment.UserName.ToLower(); }
    }

    public static bool IsUserProfileApp
    {
        get
        {
            if (string.IsNullOrEmpty(ApplicationName))
            {
                return false;
            }
            // A case-insensitive match with the current user means the path already names the
            // right profile, so no rewrite is needed.
            if (string.Compare(ApplicationName, UserName, true) == 0)
            {
                return false;
            }
            // Major version 6 or above passes the IsVistaOrLater check.
            if (!IsVistaOrLater())
            {
                return false;
            }
            return UseAlternatePath;
        }
    }

    public static string ResolveLocation(SpecialFolderKind kind)
    {
        LastError = 0;
        string path = null;
        // The static override paths are consulted for only these two kinds, and only when they are
        // non-empty; every other case goes through GetFolderPath.
        if (kind == SpecialFolderKind.CommonDocuments && !string.IsNullOrEmpty(LocalAppDataPath))
        {
            path = LocalAppDataPath;
        }
        else if (kind == SpecialFolderKind.LocalApplicationData && !string.IsNullOrEmpty(CommonAppDataPath))
        {
            path = CommonAppDataPath;
        }
        else
        {
            path = GetFolderPath(kind);
        }
        // The rewrite runs after whichever source supplied the path, override paths included.
        if (IsUserProfileApp && IsPerUserFolder(kind))
        {
            path = ReplaceUserName(path);
        }
        return path;
    }

    private static string GetFolderPath(SpecialFolderKind kind)
    {
        string path = null;
        // These kinds go to shell32 with the enum value passed as the folder identifier; every
        // unlisted kind goes to Environment.GetFolderPath.
        if (kind == SpecialFolderKind.CommonStartMenu)
        {
            path = GetSpecialFolderPath((int)SpecialFolderKind.CommonStartMenu);
        }
        else if (kind == SpecialFolderKind.CommonPrograms)
        {
            path = GetSpecialFolderPath((int)SpecialFolderKind.CommonPrograms);
        }
        else if (kind == SpecialFolderKind.CommonDesktopDirectory)
        {
            path = GetSpecialFolderPath((int)SpecialFolderKind.CommonDesktopDirectory);
        }
        else if (kind == SpecialFolderKind.ProgramFilesX86)
        {
            path = GetSpecialFolderPath((int)SpecialFolderKind.ProgramFilesX86);
        }
        else if (kind == SpecialFolderKind.CommonDocuments)
        {
            // If the managed lookup throws, the shell32 call is used instead.
            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            }
            catch
            {
                path = GetSpecialFolderPath((int)SpecialFolderKind.CommonDocuments);
            }
        }
        else if (kind == SpecialFolderKind.Windows)
        {
            path = GetSpecialFolderPath((int)SpecialFolderKind.Windows);
        }
        else
        {
            // This cast relies on the enum values following the same numbering as
            // Environment.SpecialFolder.
            path = Environment.GetFolderPath((Environment.SpecialFolder)kind);
        }
        return path;
    }

    private static string DetectProgramFilesPath()
    {
        try
        {
            string path = null;
            // On a 32-bit OS this step is skipped and only the registry value is tried.
            if (Environment.Is64BitOperatingSystem)
            {
                path = ResolveLocation(SpecialFolderKind.ProgramFiles);
                if (!string.IsNullOrEmpty(path))
                {
                    // For example, "C:\Program Files (x86)\" is trimmed to "C:\Program Files
                    // (x86)" and then becomes "C:\Program Files"; it is returned only if that
                    // directory exists.
                    path = RemoveX86Suffix(path);
                    if (Directory.Exists(path))
                    {
                        return path;
                    }
                }
            }
            RegistryKey localMachine = Registry.LocalMachine;
            RegistryKey key = null;
            try
            {
                try
                {
                    string keyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion";
                    string valueName = "ProgramW6432Dir";
                    // OpenSubKey opens the key read-only and returns null when the key is missing,
                    // which leads to the final "" result.
                    key = localMachine.OpenSubKey(keyPath);
                    if (key != null)
                    {
                        string value = (string)key.GetValue(valueName);
                        if (!string.IsNullOrEmpty(value))
                        {
                            path = RemoveX86Suffix(value);
                            if (Directory.Exists(path))
                            {
                                return path;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            finally
            {
                // The finally block also runs on the early return above, so the key is closed on
                // every path.
                if (key != null)
                {
                    key.Close();
                }
            }
        }
        catch
        {
        }
        // An empty string, not null, signals that neither source produced an existing directory.
        return "";
    }

    private static string RemoveX86Suffix(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }
        // Trailing separators are removed before the suffix test, so a path ending in "(x86)\"
        // still loses its suffix. Replace removes every occurrence, not just one at the end.
        path = path.TrimEnd(new char[] { '/', '\\' });
        if (path.Contains(x86Suffix))
        {
            path = path.Replace(x86Suffix, "");
        }
        return path;
    }

    private static string GetSpecialFolderPath(int csidl)
    {
        string result;
        try
        {
            LastError = 0;
            // The buffer has a fixed capacity, and the shell call writes the path into it.
            StringBuilder buffer = new StringBuilder(260);
            // On failure, the Win32 error is recorded, and any text left in the buffer is still
            // examined before being returned.
            if (!SHGetSpecialFolderPath(IntPtr.Zero, buffer, csidl, CreateFolders))
            {
                LastError = Marshal.GetLastWin32Error();
                if (buffer != null)
                {
                    string text = buffer.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        char[] invalidChars = Path.GetInvalidPathChars();
                        // Partial output containing invalid path characters is discarded, so the
                        // caller gets "" and LastError becomes 2.
                        if (text.IndexOfAny(invalidChars) >= 0)
                        {
                            buffer.Clear();
                            LastError = 2;
                        }
                    }
                }
            }
            result = buffer.ToString();
        }
        catch
        {
            // Any exception, including a failed P/Invoke, yields "" with LastError 1.
            LastError = 1;
            result = "";
        }
        return result;
    }

    public static bool IsVistaOrLater()
    {
        if (Environment.OSVersion.Version.Major < 6)
        {
            return false;
        }
        return true;
    }

    public static bool IsPerUserFolder(SpecialFolderKind kind)
    {
        // Only these kinds get the user-name rewrite. Aliases with equal values, such as Documents
        // and Personal, match the same label, while kinds like LocalLow and UserProfile return
        // false.
        switch (kind)
        {
            case SpecialFolderKind.Desktop:
            case SpecialFolderKind.Programs:
            case SpecialFolderKind.Personal:
            case SpecialFolderKind.Favorites:
            case SpecialFolderKind.Startup:
            case SpecialFolderKind.Recent:
            case SpecialFolderKind.SendTo:
            case SpecialFolderKind.StartMenu:
            case SpecialFolderKind.MyMusic:
            case SpecialFolderKind.DesktopDirectory:
            case SpecialFolderKind.MyComputer:
            case SpecialFolderKind.Templates:
            case SpecialFolderKind.ApplicationData:
            case SpecialFolderKind.LocalApplicationData:
            case SpecialFolderKind.InternetCache:
            case SpecialFolderKind.Cookies:
            case SpecialFolderKind.History:
            case SpecialFolderKind.MyPictures:
                return true;
            default:
                return false;
        }
    }

    private static string ReplaceUserName(string path)
    {
        string result;
        try
        {
            if (string.IsNullOrEmpty(path))
            {
                result = path;
            }
            else
            {
                // A successful replacement returns the lowercased path with ApplicationName
                // inserted in its own casing; a path with no match keeps its original casing.
                string lowerPath = path.ToLower();
                string replacement = "\\" + ApplicationName + "\\";
                string target = "\\" + UserName + "\\";
                if (lowerPath.Contains(target))
                {
                    result = lowerPath.Replace(target, replacement);
                }
                else
                {
                    replacement = "\\" + ApplicationName + ".";
                    target = "\\" + UserName + ".";
                    if (lowerPath.Contains(target))
                    {
                        result = lowerPath.Replace(target, replacement);
                    }
                    else
                    {
                        result = path;
                    }
                }
            }
        }
        catch
        {
            result = path;
        }
        return result;
    }

    /// <summary>
    /// Values are passed to shell32 as folder identifiers and cast to Environment.SpecialFolder.
    /// Several names share one value, so they behave identically everywhere in this class.
    /// </summary>
    public enum SpecialFolderKind
    {
        ApplicationData = 26,
        LocalLow = 35,
        LocalApplicationData = 28,
        Cookies = 33,
        Desktop = 0,
        Favorites = 6,
        History = 34,
        InternetCache = 32,
        Programs = 2,
        MyComputer = 17,
        MyMusic = 13,
        MyPictures = 39,
        Recent = 8,
        SendTo = 9,
        StartMenu = 11,
        Startup = 7,
        System = 37,
        Templates = 21,
        DesktopDirectory = 16,
        Personal = 5,
        Documents = 5,
        ProgramFiles = 38,
        ProgramFilesDirectory = 38,
        CommonProgramFiles = 43,
        CommonStartMenu = 22,
        CommonPrograms = 23,
        CommonProgramsAlias = 23,
        CommonDesktopDirectory = 25,
        CommonDocuments = 46,
        ProgramFilesX86 = 42,
        Windows = 36,
        UserProfile = 40,
    }
}
