/*
 * Holds registry key paths and root keys for license lookups, a seconds-count helper based on the
 * local clock, and a subscriber list in the shared onShowStartupSplash delegate, which Subscribe
 * and Unsubscribe swap atomically so concurrent calls keep each other's changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

using UtilityCommon;

internal class LicenseRegistry
{
    internal static RegistryKey LocalMachineKey = Registry.LocalMachine;
    internal static RegistryKey ClassesRootKey = Registry.ClassesRoot;

    private static string mPscadKey = @"Software\DalviVia Inc\PSCAD\License";
    private static string mLicenseProcessKey = Path.Combine(mPscadKey, "CLSID");
    private static string mUtilityProcessKey = Path.Combine(mPscadKey, "CLSID");

    //used to get the "CurVer"
    private static string mBorderKey = @"Forms.HTML:TableBorders\CLSID";
    private static string mCurVerKey = @"Forms.HTML:TableBorders\CurVer";

    public static UIntPtr LocalMachineHandle = new UIntPtr(2147483650u);
    public static UIntPtr CurrentUserHandle = new UIntPtr(2147483649u);

    /// <summary>
    /// Null until the first subscription and again after the last one is removed.
    /// </summary>
    private static Subscription onShowStartupSplash;

    public static uint GetUnixTime()
    {
        DateTime dtUnix = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime t = DateTime.Now;

        // Calculate the number of seconds since Midnight on January 1 1970
        DateTime dt = t.ToUniversalTime();

        // toNow counts UTC seconds since the 1970 epoch; diff is the local offset from UTC, e.g.
        // 7200 seconds at UTC+2.
        TimeSpan toNow = dt.Subtract(dtUnix);
        TimeSpan diff = t.Subtract(dt);
        int NowTime = (int)diff.TotalSeconds;

        // In daylight saving an hour comes off the offset, so at UTC+2 in summer NowTime is 3600
        // and the result is the UTC count minus 3600.
        if (t.IsDaylightSavingTime())
        {
            NowTime -= 3600;
        }
        return ((uint)((int)toNow.TotalSeconds + (0 - NowTime)));
    }

    // define delegate
    public delegate void Subscription(object sender, EventArgs e);

    public static void Subscribe(Subscription value)
    {
        Subscription handler;
        Subscription oldHandler;
        // If another thread changed the field meanwhile, CompareExchange returns a different value
        // and the loop retries from it.
        do
        {
            oldHandler = onShowStartupSplash;
            handler = (Subscription)System.Delegate.Combine(oldHandler, value);
        }                
        while (System.Threading.Interlocked.CompareExchange(ref onShowStartupSplash, handler, oldHandler) != oldHandler);
    }

    public static void Unsubscribe(Subscription value)
    {
        Subscription handler;
        Subscription oldHandler;
        do
        {
            oldHandler = onShowStartupSplash;
            handler = (Subscription)System.Delegate.Remove(oldHandler, value);
        }                
        while (System.Threading.Interlocked.CompareExchange(ref onShowStartupSplash, handler, oldHandler) != oldHandler);
    }
}
