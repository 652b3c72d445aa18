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

    public int DriverMajor()
    {
        return major;
    }

    public int DriverMinor()
    {
        return minor;
    }

    public int DriverBuild()
    {
        return build;
    }

    public VersionState CheckMinimumVersion()
    {
        return new Version(major, minor, build) < MinimumVersion ? VersionState.Outdated : VersionState.Valid;
    }

    public VersionState CheckCurrentVersion()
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
    public static bool SupportsTerminalServices()
    {
        int supported;
        return SxTerminalServices(out supported) == 0u && supported != 0;
    }

    public uint ReadCustomerId()
    {
        uint value;
        Check(SxReadCustomerId(out value));
        return value;
    }

    public uint ReadLockNumber()
    {
        uint value;
        Check(SxReadLockNumber(out value));
        return value;
    }

    public uint ReadShipDate()
    {
        uint value;
        Check(SxReadShipDate(out value));
        return value;
    }

    public void WriteLockNumber(int lockNumber)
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
public class DriverEntry
{
    private string description;
    private string displayName;
    private string name;
    private string version;
    private string pathName;

    public string Started { get; private set; }
    public string State { get; private set; }

    public DriverEntry(string description, string displayName, string name, string version, string pathName, string started, string startMode, string startName, string state, string status)
    {
        this.description = description;
        this.displayName = displayName;
        this.name = name;
        this.version = version;
        this.pathName = pathName;
        Started = started;
        State = state;
    }

    /// <summary>
    /// The driver's own name, such as "sntusb64".
    /// </summary>
    public string Name()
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

    public string Version()
    {
        return version;
    }

    public string PathName()
    {
        return pathName;
    }

    public string Description()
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
