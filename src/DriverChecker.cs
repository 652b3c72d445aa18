using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

public class DriverChecker
{
    private Version _Version;
    private string _DriverName;
    private Version _DriverVersion;
    private bool _LockPresent;
    private string _DriverPath;
    private bool _IsInstalled;
    private ArrayList _Devices;
    [NonSerialized]
    internal string notes;

    private Version Version
    {
        get { return _Version; }
        set { _Version = value; }
    }

    public string DriverName
    {
        get { return _DriverName; }
        private set { _DriverName = value; }
    }

    public string DescribeDriver
    {
        get
        {
            if (!string.IsNullOrEmpty(DriverName))
                return DriverName;

            return "Unknown (driver does not appear to be installed)";
        }
    }

    public Version DriverVersion
    {
        get { return _DriverVersion; }
        private set { _DriverVersion = value; }
    }

    public string DriverStatusText
    {
        get
        {
            // A major part of 0 is treated like no version, so a half-initialized lock reads as
            // unknown rather than as "0.x.y".
            if (DriverVersion != null && DriverVersion.Major > 0)
                return DriverVersion.ToString();
            else
                return "Unknown (driver does not appear to be running, or lock is not inserted)";
        }
    }

    public bool LockPresent
    {
        get { return _LockPresent; }
        private set { _LockPresent = value; }
    }

    public string DriverPath
    {
        get { return _DriverPath; }
        private set { _DriverPath = value; }
    }

    public bool IsInstalled
    {
        get { return _IsInstalled; }
        private set { _IsInstalled = value; }
    }

    public ArrayList Devices
    {
        get { return _Devices; }
        private set { _Devices = value; }
    }

    /// <summary>
    /// Devices starts as an empty list rather than null, so it can be enumerated before or without
    /// Scan.
    /// </summary>
    public DriverChecker()
    {
        Version = null;
        DriverName = null;
        DriverVersion = null;
        LockPresent = false;
        DriverPath = null;
        IsInstalled = false;
        Devices = new ArrayList();
    }

    public void Scan()
    {
        DriverLock lockDevice = null;
        int errorLevel = 0;

        // The scanner settings are changed before any query runs; every later step depends on this
        // configuration.
        DriverScanner.ScanEnabled = false;
        DriverScanner.ScanServices = false;
        DriverScanner.ReadSettings(false, false, true, false, false, true, true, true);

        // Each probe has its own empty catch, so one failing step leaves its fields at their
        // defaults and the scan goes on.
        try
        {
            foreach (ResolutionDetails driver in DriverScanner.GetDrivers())
            {
                // When several drivers match the prefix, the last match wins, because each one
                // overwrites DriverName.
                if (driver.GetDisplayName() != null && driver.GetDisplayName().StartsWith("Sentinel System Driver"))
                {
                    if (!string.IsNullOrEmpty(driver.Text))
                        DriverName = driver.Text;
                    else
                        DriverName = driver.GetDisplayName();
                }
            }
        }
        catch
        {
        }

        try
        {
            LicenseEntry check = DriverScanner.FindProcessEntry("sntusb64");
            if (check != null)
            {
                // Started is compared case-insensitively, so "true" and "TRUE" count as present;
                // any other text, including null, leaves the lock absent.
                if (string.Compare(check.Started, "True", true) == 0)
                    LockPresent = true;
                else
                    LockPresent = false;

                DriverPath = check.Location;
            }
        }
        catch
        {
        }

        try
        {
            Devices = DriverScanner.CollectDriverNames();
        }
        catch
        {
        }

        lockDevice = null;
        errorLevel = 0;

        try
        {
            lockDevice = new DriverLock();
            if (lockDevice.Initialize(out errorLevel) == 0)
            {
                // Mode is cast to int because System.Version takes int parts; the version is only
                // set when Initialize returns 0, so on failure DriverVersion stays null.
                DriverVersion = new System.Version((int)lockDevice.Mode(), lockDevice.Level(), lockDevice.Channel());
            }
            // IsInstalled is set even when Initialize fails, as long as no exception is thrown.
            IsInstalled = lockDevice.IsReady;
        }
        catch
        {
            try
            {
                // An error level of 9 or more after an exception still lets Mode, Level and
                // Channel be read, so a version can be shown even when initialization threw.
                if (errorLevel >= 9 && lockDevice != null)
                {
                    DriverVersion = new System.Version((int)lockDevice.Mode(), lockDevice.Level(), lockDevice.Channel());
                }
            }
            catch
            {
            }
        }
        finally
        {
            if (lockDevice != null)
                lockDevice = null;
        }
    }
}

public class DriverFileInfo
{
    private string _FilePath;
    private bool _Exists;
    private string _Version;
    private string _Size;
    [NonSerialized]
    internal string displayName;

    public string FilePath
    {
        get { return _FilePath; }
        private set { _FilePath = value; }
    }

    public bool Exists
    {
        get { return _Exists; }
        private set { _Exists = value; }
    }

    public string Version
    {
        get { return _Version; }
        private set { _Version = value; }
    }

    public string Size
    {
        get { return _Size; }
        private set { _Size = value; }
    }

    public DriverFileInfo()
    {
        FilePath = null;
        Exists = false;
        Version = null;
        Size = null;
    }

    public void Load(string Path)
    {
        FileVersionInfo version = default(FileVersionInfo);
        FileInfo file = default(FileInfo);
        long size = default(long);
        try
        {
            // A null or empty path falls back to the folder of the running executable.
            if (string.IsNullOrEmpty(Path))
                Path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            FilePath = System.IO.Path.Combine(Path, "sx32w.dll");
            Exists = System.IO.File.Exists(FilePath);
            // A missing file leaves Version and Size null, so callers can tell "not found" apart
            // from "found but unreadable" through Exists.
            if (!Exists)
                return;

            try
            {
                System.Version Lic7VerInfo = null;
                version = FileVersionInfo.GetVersionInfo(FilePath);
                if (version != null)
                {
                    Lic7VerInfo = new System.Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
                    if (Lic7VerInfo != null)
                        Version = Lic7VerInfo.ToString();
                }
            }
            catch
            {
            }

            try
            {
                file = new FileInfo(FilePath);
                if (file != null)
                {
                    size = file.Length;
                    // Size is a byte count stored as text, for example "245760".
                    Size = size.ToString();
                }
            }
            catch
            {
            }
        }
        catch
        {
        }
    }
}
