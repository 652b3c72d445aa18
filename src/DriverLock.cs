using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

/// <summary>
/// The USB lock, through the lock library sx32w.dll that ships beside this program.
/// </summary>
public class DriverLock
{
    /// <summary>
    /// Outdated: below the oldest supported driver. Compatible: works, but older than current.
    /// </summary>
    public enum VersionState
    {
        Valid,
        Outdated,
        Compatible
    }

    private static readonly Version MinimumVersion = new Version(7, 0, 0);
    private static readonly Version CurrentVersion = new Version(7, 6, 0);

    private int major;
    private int minor;
    private int build;

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxInitialize(out int stage);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxDriverVersion(out int major, out int minor, out int build);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxTerminalServices(out int supported);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxReadCustomerId(out uint value);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxReadLockNumber(out uint value);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxReadShipDate(out uint value);

    [DllImport("sx32w.dll", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint SxWriteLockNumber(uint value);

    public bool IsReady { get; private set; }

    /// <summary>
    /// 0 when the driver is ready; the driver version is read then.
    /// </summary>
    public uint Initialize(out int stage)
    {
        uint result = SxInitialize(out stage);
        IsReady = result == 0u && SxDriverVersion(out major, out minor, out build) == 0u;
        return result;
    }

    public int Mode()
    {
        return major;
    }

    public int Level()
    {
        return minor;
    }

    public int Channel()
    {
        return build;
    }

    public VersionState CheckVersionStatus()
    {
        return new Version(major, minor, build) < MinimumVersion ? VersionState.Outdated : VersionState.Valid;
    }

    public VersionState GetVersionLevel()
    {
        return new Version(major, minor, build) < CurrentVersion ? VersionState.Compatible : VersionState.Valid;
    }

    public static string GetErrorMessage(uint code)
    {
        switch (code)
        {
            case 0u:
                return "Success";
            case 3u:
                return "No USB lock was found";
            case 4u:
                return "The USB lock could not be read";
            case 5u:
                return "The USB lock could not be written";
            default:
                return "Unknown error";
        }
    }

    /// <summary>
    /// True when licensing under terminal services is supported.
    /// </summary>
    public static bool IsLocked()
    {
        int supported;
        return SxTerminalServices(out supported) == 0u && supported != 0;
    }

    public uint ReadStatus()
    {
        uint value;
        Check(SxReadCustomerId(out value));
        return value;
    }

    public uint ReadDeviceId()
    {
        uint value;
        Check(SxReadLockNumber(out value));
        return value;
    }

    public uint ReadSecondaryId()
    {
        uint value;
        Check(SxReadShipDate(out value));
        return value;
    }

    public void WriteDeviceId(int lockNumber)
    {
        Check(SxWriteLockNumber((uint)lockNumber));
    }

    private static void Check(uint code)
    {
        if (code != 0u)
        {
            throw new Exception(GetErrorMessage(code));
        }
    }
}

public static class Elevation
{
    /// <summary>
    /// The Power Users group grants the rights only before Vista.
    /// </summary>
    public static bool AllowsPowerUsers()
    {
        return !AppPathResolver.IsVistaOrLater();
    }

    public static bool IsUacEnabled()
    {
        object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA", 0);
        return value is int && (int)value == 1;
    }

    /// <summary>
    /// Under UAC the administrator role holds only in an elevated process.
    /// </summary>
    public static bool IsProcessElevated()
    {
        return PrivilegeChecker.IsAdministrator();
    }
}

/// <summary>
/// One system or PnP driver as read from WMI.
/// </summary>
public class LicenseEntry
{
    private string description;
    private string displayName;
    private string name;
    private string version;
    private string pathName;

    public string Started { get; private set; }
    public string Location { get; private set; }

    public LicenseEntry(string description, string displayName, string name, string version, string pathName, string started, string startMode, string startName, string state, string status)
    {
        this.description = description;
        this.displayName = displayName;
        this.name = name;
        this.version = version;
        this.pathName = pathName;
        Started = started;
        Location = state;
    }

    /// <summary>
    /// The driver's own name, such as "sntusb64".
    /// </summary>
    public string DisplayName()
    {
        return name;
    }

    /// <summary>
    /// The display name of a system driver, or the device name of a PnP driver.
    /// </summary>
    public string DeviceName()
    {
        return displayName;
    }

    public string Detail()
    {
        return version;
    }

    public string c()
    {
        return pathName;
    }

    public string g()
    {
        return description;
    }
}

/// <summary>
/// Reset with the other detectors; it keeps no state.
/// </summary>
public class ClockMonitor
{
    public void Reset()
    {
    }
}
