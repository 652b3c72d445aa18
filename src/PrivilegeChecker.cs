using System;
using System.Security.Principal;

public static class PrivilegeChecker
{
    private static string mLogPath;
    /// <summary>
    /// Any failure while building the principal counts as "not an administrator" rather than being
    /// thrown to the caller.
    /// </summary>
    public static bool IsAdministrator()
    {
        try
        {
            WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return wp != null && wp.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception msg)
        {
            LogErr(msg.Message);
            return false;
        }
    }

    public static bool IsPowerUser()
    {
        try
        {
            WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return wp != null && wp.IsInRole(WindowsBuiltInRole.PowerUser);
        }
        catch (Exception msg)
        {
            LogErr(msg.Message);
            return false;
        }
    }

    /// <summary>
    /// Only the most recent error message is kept; each call overwrites the previous one.
    /// </summary>
    private static void LogErr(string s)
    {
        mLogPath = s;
    }
}
