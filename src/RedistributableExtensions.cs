/// <summary>
/// Converts Visual C++ redistributable Product values and Windows service statuses into display
/// text, years and architectures, and parses architecture text back into an Architecture.
/// IsX64Build is the one place that decides which products are x64, and ArchitectureSuffix and
/// GetArchitecture both rely on it. A new x64 product therefore has to be listed there, as well as
/// in ToDisplayName and GetYear. ArchitectureSuffix produces "(x64)" or "(x86)", and
/// ParseArchitecture accepts exactly those spellings, so a suffix parses back to the same
/// architecture. No state is shared, and the methods can be called in any order.
/// </summary>
public static class RedistributableExtensions
{
    /// <summary>
    /// Each defined ServiceControllerStatus member maps to its own member name. An integer cast to
    /// the enum that matches no member falls to "Unknown" instead of throwing.
    /// </summary>
    public static string ToStatusText(this System.ServiceProcess.ServiceControllerStatus status)
    {
        switch (status)
        {
            case System.ServiceProcess.ServiceControllerStatus.Stopped:
                return "Stopped";
            case System.ServiceProcess.ServiceControllerStatus.StartPending:
                return "StartPending";
            case System.ServiceProcess.ServiceControllerStatus.StopPending:
                return "StopPending";
            case System.ServiceProcess.ServiceControllerStatus.Running:
                return "Running";
            case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                return "ContinuePending";
            case System.ServiceProcess.ServiceControllerStatus.PausePending:
                return "PausePending";
            case System.ServiceProcess.ServiceControllerStatus.Paused:
                return "Paused";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// This is a plain static helper, not an extension method. Null or empty text returns
    /// defaultValue, as does any text that matches none of the forms below. For example, "amd64" or
    /// " x64" with a leading space is not trimmed or recognised, so it returns defaultValue.
    /// </summary>
    public static Architecture ParseArchitecture(string text, Architecture defaultValue)
    {
        if (string.IsNullOrEmpty(text))
        {
            return defaultValue;
        }
        // The true argument makes each comparison ignore case, so "X64", "x64" and "(X64)" all
        // match. The bare and parenthesised forms are tested separately, with no stripping of the
        // parentheses.
        if (string.Compare(text, "x64", true) == 0 || string.Compare(text, "(x64)", true) == 0)
        {
            return Architecture.X64;
        }
        if (string.Compare(text, "x86", true) == 0 || string.Compare(text, "(x86)", true) == 0)
        {
            return Architecture.X86;
        }
        if (string.Compare(text, "Any", true) == 0 || string.Compare(text, "(Any)", true) == 0)
        {
            return Architecture.Any;
        }
        return defaultValue;
    }

    /// <summary>
    /// Product.None returns "None", while a value with no case returns "Unknown", so the two stay
    /// distinguishable in output.
    /// </summary>
    public static string ToDisplayName(this Product product)
    {
        switch (product)
        {
            case Product.None:
                return "None";
            case Product.Vc2005Sp1X86:
                return "Visual C++ 2005 SP1 Redistributable (x86)";
            case Product.Vc2005Sp1X64:
                return "Visual C++ 2005 SP1 Redistributable (x64)";
            case Product.Vc2008X86:
                return "Visual C++ 2008 Redistributable (x86)";
            case Product.Vc2008X64:
                return "Visual C++ 2008 Redistributable (x64)";
            case Product.Vc2008Sp1X86:
                return "Visual C++ 2008 SP1 Redistributable (x86)";
            case Product.Vc2008Sp1X64:
                return "Visual C++ 2008 SP1 Redistributable (x64)";
            case Product.Vc2010X86:
                return "Visual C++ 2010 Redistributable (x86)";
            case Product.Vc2010X64:
                return "Visual C++ 2010 Redistributable (x64)";
            // The beta has only an x86 entry, so IsX64Build needs no case for it and
            // GetArchitecture reports it as X86.
            case Product.Vc2010Sp1BetaX86:
                return "Visual C++ 2010 SP1 Beta Redistributable (x86)";
            case Product.Vc2010Sp1X86:
                return "Visual C++ 2010 SP1 Redistributable (x86)";
            case Product.Vc2010Sp1X64:
                return "Visual C++ 2010 SP1 Redistributable (x64)";
            case Product.Vc2012X86:
                return "Visual C++ 2012 Redistributable (x86)";
            case Product.Vc2012X64:
                return "Visual C++ 2012 Redistributable (x64)";
            // For the 2012 updates the "(x86)" or "(x64)" tag comes before "Update N" rather than
            // at the end. Code that expects the architecture to be the last token of a display
            // name would misread these four entries.
            case Product.Vc2012Update1X86:
                return "Visual C++ 2012 Redistributable (x86) Update 1";
            case Product.Vc2012Update1X64:
                return "Visual C++ 2012 Redistributable (x64) Update 1";
            case Product.Vc2012Update3X86:
                return "Visual C++ 2012 Redistributable (x86) Update 3";
            case Product.Vc2012Update3X64:
                return "Visual C++ 2012 Redistributable (x64) Update 3";
            case Product.Vc2012Update4X86:
                return "Visual C++ 2012 Redistributable (x86) Update 4";
            case Product.Vc2012Update4X64:
                return "Visual C++ 2012 Redistributable (x64) Update 4";
            case Product.Vc2013X86:
                return "Visual C++ 2013 Redistributable (x86)";
            case Product.Vc2013X64:
                return "Visual C++ 2013 Redistributable (x64)";
            case Product.Vc2015X86:
                return "Visual C++ 2015 Redistributable (x86)";
            case Product.Vc2015X64:
                return "Visual C++ 2015 Redistributable (x64)";
            case Product.Vc2017X86:
                return "Visual C++ 2017 Redistributable (x86)";
            case Product.Vc2017X64:
                return "Visual C++ 2017 Redistributable (x64)";
            case Product.Vc2019X86:
                return "Visual C++ 2019 Redistributable (x86)";
            case Product.Vc2019X64:
                return "Visual C++ 2019 Redistributable (x64)";
            case Product.Vc2022X86:
                return "Visual C++ 2022 Redistributable (x86)";
            case Product.Vc2022X64:
                return "Visual C++ 2022 Redistributable (x64)";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// The result comes from an allow list: only the products named below are true. Product.None,
    /// Vc2010Sp1BetaX86, every other x86 product and any undefined value fall to false.
    /// </summary>
    public static bool IsX64Build(this Product product)
    {
        switch (product)
        {
            case Product.Vc2005Sp1X64:
            case Product.Vc2008X64:
            case Product.Vc2008Sp1X64:
            case Product.Vc2010X64:
            case Product.Vc2010Sp1X64:
            case Product.Vc2012X64:
            case Product.Vc2012Update1X64:
            case Product.Vc2012Update3X64:
            case Product.Vc2012Update4X64:
            case Product.Vc2013X64:
            case Product.Vc2015X64:
            case Product.Vc2017X64:
            case Product.Vc2019X64:
            case Product.Vc2022X64:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// For example, Vc2013X64 gives "(x64)", while Product.None and undefined values give "(x86)"
    /// because IsX64Build is false for them. Passing the result to ParseArchitecture returns the
    /// matching X64 or X86.
    /// </summary>
    public static string ArchitectureSuffix(this Product product)
    {
        if (IsX64Build(product))
        {
            return "(x64)";
        }
        return "(x86)";
    }

    /// <summary>
    /// Only ever returns X64 or X86, never Architecture.Any. Product.None and values outside the
    /// enum come back as X86, because the check relies on IsX64Build alone.
    /// </summary>
    public static Architecture GetArchitecture(this Product product)
    {
        if (IsX64Build(product))
        {
            return Architecture.X64;
        }
        return Architecture.X86;
    }

    /// <summary>
    /// Service packs, betas and updates are grouped under their base year; for example,
    /// Vc2012Update3X64 returns 2012 and Vc2010Sp1BetaX86 returns 2010.
    /// </summary>
    public static int GetYear(this Product product)
    {
        switch (product)
        {
            case Product.Vc2005Sp1X86:
            case Product.Vc2005Sp1X64:
                return 2005;
            case Product.Vc2008X86:
            case Product.Vc2008X64:
            case Product.Vc2008Sp1X86:
            case Product.Vc2008Sp1X64:
                return 2008;
            case Product.Vc2010X86:
            case Product.Vc2010X64:
            case Product.Vc2010Sp1BetaX86:
            case Product.Vc2010Sp1X86:
            case Product.Vc2010Sp1X64:
                return 2010;
            case Product.Vc2012X86:
            case Product.Vc2012X64:
            case Product.Vc2012Update1X86:
            case Product.Vc2012Update1X64:
            case Product.Vc2012Update3X86:
            case Product.Vc2012Update3X64:
            case Product.Vc2012Update4X86:
            case Product.Vc2012Update4X64:
                return 2012;
            case Product.Vc2013X86:
            case Product.Vc2013X64:
                return 2013;
            case Product.Vc2015X86:
            case Product.Vc2015X64:
                return 2015;
            case Product.Vc2017X86:
            case Product.Vc2017X64:
                return 2017;
            case Product.Vc2019X86:
            case Product.Vc2019X64:
                return 2019;
            case Product.Vc2022X86:
            case Product.Vc2022X64:
                return 2022;
            // Product.None and undefined values return 0, not a year. Code that compares or sorts
            // by year must treat 0 as "no year", or these values will sort before 2005.
            default:
                return 0;
        }
    }
}
