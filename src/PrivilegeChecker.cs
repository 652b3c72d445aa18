/*
 * Reports whether the current Windows user is in the Administrators or Power Users role, returning
 * false instead of throwing when the identity or role check fails and keeping that failure's
 * message.
 */
using System;
using System.Security.Principal;

public static class PrivilegeChecker
{
    /// <summary>
    /// Only the most recent failure message is kept; each error overwrites it.
    /// </summary>
    private static string lastErrorMessage;
    public static bool IsAdministrator()
    {
        try
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal != null && principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception ex)
        {
            RecordError(ex.Message);
            return false;
        }
    }

    public static bool IsPowerUser()
    {
        try
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal != null && principal.IsInRole(WindowsBuiltInRole.PowerUser);
        }
        catch (Exception ex)
        {
            RecordError(ex.Message);
            return false;
        }
    }

    private static void RecordError(string message)
    {
        lastErrorMessage = message;
    }
}
