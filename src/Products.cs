/*
 * Holds the value types the detectors use: numbered lists of runtimes, architectures and framework
 * versions, plus the registry probes that describe where to look for a product. ProductDefinition
 * only groups a product with two probe arrays. RegistryProbe only stores a root key, view, subkey,
 * value name and score mask for code that scores a match.
 */
using Microsoft.Win32;

/// <summary>
/// Visual C++ runtimes, in the order of RedistributableExtensions.ToDisplayName. The other names
/// are the same values.
/// </summary>
public enum Product
{
    /// <summary>
    /// The values are positional: every member after None counts up by one, so Vc2005Sp1X86 is 1
    /// and Vc2022X64 is 29. Inserting a member shifts the value of everything after it.
    /// </summary>
    None = 0,
    Vc2005Sp1X86,
    Vc2005Sp1X64,
    Vc2008X86,
    Vc2008X64,
    Vc2008Sp1X86,
    Vc2008Sp1X64,
    Vc2010X86,
    Vc2010X64,
    Vc2010Sp1BetaX86,
    Vc2010Sp1X86,
    Vc2010Sp1X64,
    Vc2012X86,
    Vc2012X64,
    Vc2012Update1X86,
    Vc2012Update1X64,
    Vc2012Update3X86,
    Vc2012Update3X64,
    Vc2012Update4X86,
    Vc2012Update4X64,
    Vc2013X86,
    Vc2013X64,
    Vc2015X86,
    Vc2015X64,
    Vc2017X86,
    Vc2017X64,
    Vc2019X86,
    Vc2019X64,
    Vc2022X86,
    Vc2022X64,
    /// <summary>
    /// Unknown (30) and Vc2010Other (31) follow the runtimes, so adding a runtime before them
    /// changes their values too.
    /// </summary>
    Unknown,
    Vc2010Other,
    /// <summary>
    /// The aliases share their targets' values, so Vc2005X86 == Vc2005Sp1X86 and both compare
    /// equal. ToString on such a value may return either name.
    /// </summary>
    Vc2005X86 = Vc2005Sp1X86,
    Vc2005X64 = Vc2005Sp1X64,
    Vc2012Up1X86 = Vc2012Update1X86,
    Vc2012Up1X64 = Vc2012Update1X64,
    Vc2012Up3X86 = Vc2012Update3X86,
    Vc2012Up3X64 = Vc2012Update3X64,
    Vc2012Up4X86 = Vc2012Update4X86,
    Vc2012Up4X64 = Vc2012Update4X64,
    // The runtime that the lock library needs.
    LockRuntime = Vc2015X86
}

public enum Architecture
{
    X86,
    X64,
    Any,
    a
}

/// <summary>
/// Also positional. The main window's OnLoad walks all these members in value order, None included,
/// to run one detector for each.
/// </summary>
public enum FrameworkVersion
{
    None,
    Net20,
    Net30,
    Net35,
    Net35SP,
    Net40,
    Net40Client,
    Net40Full,
    Net45BetaClient,
    Net45BetaFull,
    Net45Client,
    Net45Full,
    Net451Client,
    Net451Full,
    Net452Client,
    Net452Full,
    Net46RcClient,
    Net46RcFull,
    Net46Client,
    Net46Full,
    Net461Client,
    Net461Full,
    Net462Client,
    Net462Full,
    Net47Client,
    Net47Full,
    Net471Client,
    Net471Full,
    Net472Client,
    Net472Full,
    Net48Client,
    Net48Full,
    Net481Full
}

public class ProductDefinition
{
    private Product product;
    private RegistryProbe[] versionProbes;
    private RegistryProbe[] registryProbes;

    /// <summary>
    /// The arrays are kept as passed, not copied, so later changes to them by a caller show through
    /// the getters.
    /// </summary>
    public ProductDefinition(Product product, RegistryProbe[] versionProbes, RegistryProbe[] registryProbes)
    {
        this.product = product;
        this.versionProbes = versionProbes;
        this.registryProbes = registryProbes;
    }

    public Product GetProduct()
    {
        return product;
    }

    public RegistryProbe[] GetVersionProbes()
    {
        return versionProbes;
    }

    public RegistryProbe[] GetRegistryProbes()
    {
        return registryProbes;
    }
}

/// <summary>
/// A registry key, or one of its values, whose presence adds scoreMask to a checker's score.
/// </summary>
public class RegistryProbe
{
    private int mask;
    private RegistryKey rootKey;
    private RegistryView view;
    private string subkeyPath;
    private string valueName;

    /// <summary>
    /// The overloads without a score mask use 0, so such a probe adds nothing to a score. Those
    /// without a view use RegistryView.Default. All of them chain into the five-argument
    /// constructor.
    /// </summary>
    public RegistryProbe(RegistryKey root, string subkey, string valueName)
        : this(0, root, RegistryView.Default, subkey, valueName)
    {
    }

    public RegistryProbe(RegistryKey root, RegistryView view, string subkey, string valueName)
        : this(0, root, view, subkey, valueName)
    {
    }

    public RegistryProbe(int scoreMask, RegistryKey root, string subkey, string valueName)
        : this(scoreMask, root, RegistryView.Default, subkey, valueName)
    {
    }

    public RegistryProbe(int scoreMask, RegistryKey root, RegistryView view, string subkey, string valueName)
    {
        this.mask = scoreMask;
        this.rootKey = root;
        this.view = view;
        this.subkeyPath = subkey;
        this.valueName = valueName;
    }

    public RegistryKey root()
    {
        return rootKey;
    }

    public RegistryView registryView()
    {
        return view;
    }

    public string subkey()
    {
        return subkeyPath;
    }

    public string valuename()
    {
        return valueName;
    }

    public int scoreMask()
    {
        return mask;
    }
}

namespace UtilityCommon.Legacy
{
    public enum ePscadEdition
    {
        PscadPro,
        PscadEdu,
        PscadRel,
        PscadANY
    }
}
