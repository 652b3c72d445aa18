/*
 * Runs a one-time detection pass over installed Visual C++ redistributables and answers whether a
 * product, or a product at a given version, is present. Each query first runs the pass if it is
 * pending, and Initialize marks it pending again so the next query repeats detection.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Management;
using System.Xml.Serialization;
using System.Linq.Expressions;
using Application = System.Windows.Forms.Application;
using IO = System.IO;
using Microsoft.Win32;
using System.ServiceModel;
using System.IdentityModel.Selectors;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.IdentityModel;
using System.IdentityModel.Tokens;
using System.IdentityModel.Policy;
using System.Deployment;
using System.Deployment.Application;
using System.Security.Cryptography.X509Certificates;

public static class ResolverHost
{
    /// <summary>
    /// True until a full detection pass has finished, and set to true by the static constructor.
    /// </summary>
    private static bool detectionPending;
    private static ClockMonitor rClock;
    private static DetectionLauncher rLauncher;
    private static VcRedistDetector rDetector;

    public static void Initialize()
    {
        ResolverHost.detectionPending = true;
    }

    static ResolverHost()
    {
        ResolverHost.detectionPending = true;
        ResolverHost.rClock = new ClockMonitor();
        ResolverHost.rLauncher = new DetectionLauncher();
        ResolverHost.rDetector = new VcRedistDetector();
    }

    public static bool CanResolve(Product product)
    {
        EnsureDetectionRun();

        // Returns false when no detector instance exists; otherwise the answer comes from the
        // detector's static query.
        if (ResolverHost.rDetector == null)
        {
            return false;
        }

        return VcRedistDetector.IsInstalledOrSuperseded(product);
    }

    public static bool CanResolve(Product product, Version version)
    {
        EnsureDetectionRun();

        if (ResolverHost.rDetector == null)
        {
            return false;
        }

        return VcRedistDetector.IsVersionInstalled(product, version);
    }

    private static void EnsureDetectionRun()
    {
        if (ResolverHost.detectionPending == false)
        {
            return;
        }

        // On every pass, the scanner and the clock are reset and the launcher is run before the
        // redistributable scan, in this order.
        DriverScanner.Reset();
        ResolverHost.rClock.Reset();
        ResolverHost.rLauncher.Run();
        ResolverHost.rDetector.DetectRedistributables();
        // Cleared only after every step returns, so if one of them throws, the flag stays set and
        // the next query retries the whole pass.
        ResolverHost.detectionPending = false;
    }
}
