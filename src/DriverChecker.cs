/*
 * Gathers a diagnostic snapshot of a lock driver and of a DLL next to the program.
 * DriverChecker.Scan fills its read-only properties in four independent stages: uninstall entries,
 * a named system driver, the dongle driver list, and a DriverLock object. Each stage has its own
 * try block, so one failure leaves only that stage's properties at their constructor defaults or
 * earlier values. DriverFileInfo.Load reports whether a fixed-name DLL exists in a folder, and its
 * version and size. Callers read the properties after calling Scan or Load.
 */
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
    private bool _DriverRunning;
    private string _DriverState;
    private bool _LockDetected;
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

    /// <summary>
    /// Falls back to a fixed message whenever DriverName is null or empty.
    /// </summary>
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

    public string DriverVersionText
    {
        get
        {
            // A major part of 0 also counts as unknown, so a version of 0.5.1 shows the message
            // rather than the number.
            if (DriverVersion != null && DriverVersion.Major > 0)
                return DriverVersion.ToString();
            else
                return "Unknown (driver does not appear to be running, or lock is not inserted)";
        }
    }

    public bool DriverRunning
    {
        get { return _DriverRunning; }
        private set { _DriverRunning = value; }
    }

    public string DriverState
    {
        get { return _DriverState; }
        private set { _DriverState = value; }
    }

    public bool LockDetected
    {
        get { return _LockDetected; }
        private set { _LockDetected = value; }
    }

    public ArrayList Devices
    {
        get { return _Devices; }
        private set { _Devices = value; }
    }

    public DriverChecker()
    {
        Version = null;
        DriverName = null;
        DriverVersion = null;
        DriverRunning = false;
        DriverState = null;
        LockDetected = false;
        Devices = new ArrayList();
    }

    public void Scan()
    {
        DriverLock lockDevice = null;
        int stage = 0;

        // These settings live on the static DriverScanner and are not restored afterwards, so they
        // remain in effect for any later use of that class.
        DriverScanner.MessagesEnabled = false;
        DriverScanner.ScanServices = false;
        DriverScanner.ClearLists(false, false, true, false, false, true, true, true);

        try
        {
            // Every matching entry overwrites DriverName, so the last match in enumeration order
            // wins. For each match, a non-empty DisplayVersion is used in preference to the
            // name-and-version text.
            foreach (UninstallEntry driver in DriverScanner.GetUninstallEntries())
            {
                if (driver.GetNameAndVersion() != null && driver.GetNameAndVersion().StartsWith("Sentinel System Driver"))
                {
                    if (!string.IsNullOrEmpty(driver.DisplayVersion))
                        DriverName = driver.DisplayVersion;
                    else
                        DriverName = driver.GetNameAndVersion();
                }
            }
        }
        catch
        {
        }

        try
        {
            DriverEntry driver = DriverScanner.FindSystemDriver("sntusb64");
            if (driver != null)
            {
                // The comparison ignores case, so "true" or "TRUE" both mean running. Any other
                // value, including null, sets DriverRunning to false.
                if (string.Compare(driver.Started, "True", true) == 0)
                    DriverRunning = true;
                else
                    DriverRunning = false;

                DriverState = driver.State;
            }
        }
        catch
        {
        }

        try
        {
            // If this throws, Devices keeps its previous list, which is the empty ArrayList from
            // the constructor on a first scan.
            Devices = DriverScanner.CollectDongleDrivers();
        }
        catch
        {
        }

        // Both values are reset so the catch block below judges only what this stage produced.
        lockDevice = null;
        stage = 0;

        try
        {
            lockDevice = new DriverLock();
            if (lockDevice.Initialize(out stage) == 0)
            {
                // The version is only set when Initialize returns 0, so on failure DriverVersion
                // stays null.
                DriverVersion = new System.Version(lockDevice.DriverMajor(), lockDevice.DriverMinor(), lockDevice.DriverBuild());
            }
            // LockDetected is set even when Initialize fails, as long as no exception is thrown.
            LockDetected = lockDevice.IsReady;
        }
        catch
        {
            // Because stage is an out argument passed by reference, a value written inside
            // Initialize before it threw is still visible here. If the DriverLock constructor
            // throws, lockDevice stays null and stage stays 0, so nothing is read.
            try
            {
                // A stage of 9 or more after an exception still lets the driver version parts be
                // read, so a version can be shown even when initialization threw.
                if (stage >= 9 && lockDevice != null)
                {
                    DriverVersion = new System.Version(lockDevice.DriverMajor(), lockDevice.DriverMinor(), lockDevice.DriverBuild());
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

    /// <summary>
    /// On a null or empty Path, the directory of the current process's main module is used instead.
    /// </summary>
    public void Load(string Path)
    {
        FileVersionInfo version = default(FileVersionInfo);
        FileInfo file = default(FileInfo);
        long size = default(long);
        try
        {
            if (string.IsNullOrEmpty(Path))
                Path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            FilePath = System.IO.Path.Combine(Path, "sx32w.dll");
            Exists = System.IO.File.Exists(FilePath);
            // When the file is missing, Version and Size keep their earlier values, which are null
            // on a new object.
            if (!Exists)
                return;

            try
            {
                System.Version fileVersion = null;
                version = FileVersionInfo.GetVersionInfo(FilePath);
                if (version != null)
                {
                    fileVersion = new System.Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
                    if (fileVersion != null)
                        Version = fileVersion.ToString();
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
                    // Size holds the length in bytes as a plain decimal string with no unit, for
                    // example "2048".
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
