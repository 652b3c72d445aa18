/*
 * Checks whether one Visual C++ redistributable is present by reading registry probes from a
 * ProductDefinition, and logs what it finds. TryLoadPackage must supply the definition first.
 * Refresh then runs the version probes to fill the display name, index, version and installed
 * flag, and runs the registry probes to build the score bit set. Close writes a one-line summary
 * only when that score reaches the report threshold. GetPackageName and GetDownloadUrl are static
 * lookups keyed by Product. Per-probe detail is logged through WriteLine, which stays silent
 * unless the shared verboseLogging flag is set.
 */
using System;
using System.Collections;
using Microsoft.Win32;

/// <summary>
/// Overrides Refresh and Close from LogWriter, so callers drive detection and reporting through
/// that base class's calls.
/// </summary>
public class VcRedistChecker : LogWriter
{
	/// <summary>
	/// Holds both probe lists. It stays null until TryLoadPackage runs, and while it is null
	/// Refresh finds nothing and the score stays 0.
	/// </summary>
	private ProductDefinition definition;

	private Product kind;

	private bool installed;

	private string displayName;

	/// <summary>
	/// The 1-based position, within the version probe array, of the last probe that returned a
	/// non-empty value. It is -1 while none has.
	/// </summary>
	private int index;

	private string version;

	/// <summary>
	/// Bitwise OR of the scoreMask of every registry probe that matched during the last Refresh. It
	/// is rebuilt from 0 on each call.
	/// </summary>
	private int score;

	/// <summary>
	/// Refresh appends each matching registry probe here and never removes entries.
	/// </summary>
	private ArrayList matchedProbes;

	/// <summary>
	/// Shared by all instances. It gates only the instance WriteLine, not the summary that Close
	/// writes.
	/// </summary>
	public static bool verboseLogging;

	[NonSerialized]
	internal string cachedOutput;

	public VcRedistChecker()
	{
		SetScore(0);
		SetKind(Product.Unknown);
		definition = null;
		SetInstalled(false);
		SetDisplayName("");
		SetIndex(-1);
		SetVersion("");
		matchedProbes = new ArrayList();
	}

	public Product GetKind()
	{
		return kind;
	}

	private void SetKind(Product value)
	{
		kind = value;
	}

	public string GetName()
	{
		return GetPackageName(GetKind());
	}

	public bool GetInstalled()
	{
		return installed;
	}

	private void SetInstalled(bool value)
	{
		installed = value;
	}

	public string GetDisplayName()
	{
		return displayName;
	}

	private void SetDisplayName(string value)
	{
		displayName = value;
	}

	public int GetIndex()
	{
		return index;
	}

	private void SetIndex(int value)
	{
		index = value;
	}

	public string GetVersion()
	{
		return version;
	}

	private void SetVersion(string value)
	{
		version = value;
	}

	/// <summary>
	/// Reads the bit set as an integer. A single matched mask of 8 qualifies, but masks 1, 2 and 4
	/// together give 7 and do not.
	/// </summary>
	public bool IsScoreAtLeastEight()
	{
		return score >= 8;
	}

	/// <summary>
	/// Close uses the same threshold to decide whether to print its summary, so a score of 1 or 2
	/// is never reported.
	/// </summary>
	public bool MeetsReportThreshold()
	{
		return score >= 3;
	}

	/// <summary>
	/// Returns the raw score bit set.
	/// </summary>
	public int GetScore()
	{
		return score;
	}

	private void SetScore(int value)
	{
		score = value;
	}

	/// <summary>
	/// Any Product without a case here, including Unknown, falls to the generic name.
	/// </summary>
	public static string GetPackageName(Product product)
	{
		switch (product)
		{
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
			case Product.Vc2012Up1X86:
				return "Visual C++ 2012 UP1 Redistributable (x86)";
			case Product.Vc2012Up1X64:
				return "Visual C++ 2012 UP1 Redistributable (x64)";
			case Product.Vc2012Up3X86:
				return "Visual C++ 2012 UP3 Redistributable (x86)";
			case Product.Vc2012Up3X64:
				return "Visual C++ 2012 UP3 Redistributable (x64)";
			case Product.Vc2012Up4X86:
				return "Visual C++ 2012 UP4 Redistributable (x86)";
			case Product.Vc2012Up4X64:
				return "Visual C++ 2012 UP4 Redistributable (x64)";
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
				return "Visual C++ (Unknown) Redistributable";
		}
	}

	/// <summary>
	/// Only some products have a dedicated installer address. Every other value, including all 2005
	/// variants and the 2012 variants before UP4, falls to one shared fallback string.
	/// </summary>
	public static string GetDownloadUrl(Product product)
	{
		switch (product)
		{
			case Product.Vc2008Sp1X86:
				return "https://download.microsoft.com/download/d/d/9/dd9a82d0-52ef-40db-8dab-795376989c03/vcredist_x86.exe";
			case Product.Vc2010X86:
				return "https://download.microsoft.com/download/5/B/C/5BC5DBB3-652D-4DCE-B14A-475AB85EEF6E/vcredist_x86.exe";
			case Product.Vc2010Sp1X86:
				return "https://download.microsoft.com/download/C/6/D/C6D0FD4E-9E53-4897-9B91-836EBA2AACD3/vcredist_x86.exe";
			case Product.Vc2010Sp1X64:
				return "https://download.microsoft.com/download/A/8/0/A80747C3-41BD-45DF-B505-E9710D2744E0/vcredist_x64.exe";
			case Product.Vc2012Up4X86:
				return "https://updater.example/redistributables/vc2012/vc_redist.x86.exe";
			case Product.Vc2012Up4X64:
				return "https://updater.example/redistributables/vc2012/vc_redist.x64.exe";
			case Product.Vc2015X86:
				return "https://updater.example/redistributables/vc2015/vc_redist.x86.exe";
			case Product.Vc2015X64:
				return "https://updater.example/redistributables/vc2015/vc_redist.x64.exe";
			case Product.Vc2017X86:
				return "https://updater.example/redistributables/vc2017/vc_redist.x86.exe";
			case Product.Vc2017X64:
				return "https://updater.example/redistributables/vc2017/vc_redist.x64.exe";
			case Product.Vc2019X86:
				return "https://updater.example/redistributables/vc2019/vc_redist.x86.exe";
			case Product.Vc2019X64:
				return "https://updater.example/redistributables/vc2019/vc_redist.x64.exe";
			case Product.Vc2022X86:
				return "https://updater.example/redistributables/vc2022/vc_redist.x86.exe";
			case Product.Vc2022X64:
				return "https://updater.example/redistributables/vc2022/vc_redist.x64.exe";
			default:
				return "www.microsoft.com/downloads";
		}
	}

	/// <summary>
	/// The field is assigned before GetProduct is called. If that call throws, for example on a
	/// null argument, definition keeps the argument, kind keeps its earlier value, and false is
	/// returned.
	/// </summary>
	internal bool TryLoadPackage(ProductDefinition definitionToLoad)
	{
		try
		{
			definition = definitionToLoad;
			SetKind(definition.GetProduct());
			return true;
		}
		catch
		{
		}
		return false;
	}

	public override void Refresh()
	{
		WriteLine(" ");
		// The header uses RedistributableExtensions.ToDisplayName rather than GetPackageName.
		WriteLine(Environment.NewLine + RedistributableExtensions.ToDisplayName(GetKind()) + Environment.NewLine);
		WriteLine(" ");
		// Clearing the version here keeps a value from an earlier Refresh from surviving when no
		// probe matches this time.
		SetVersion("");

		try
		{
			if (definition != null && definition.GetVersionProbes() != null)
			{
				// A 1-based counter recorded by SetIndex. It advances even when a probe throws, so
				// the index still matches the probe's position in the array.
				int probeIndex = 1;
				RegistryProbe[] versionProbes = definition.GetVersionProbes();
				for (int i = 0; i < versionProbes.Length; i++)
				{
					RegistryProbe probe = versionProbes[i];
					try
					{
						WriteLine(probe.root().ToString() + " : " + probe.registryView().ToString() + " : " + probe.subkey());
						RegistryKey baseKey = probe.root();
						// Only an explicit 32-bit or 64-bit view reopens the hive. With the
						// Default view, or with a root other than LocalMachine or CurrentUser,
						// probe.root() is used unchanged.
						if (probe.registryView() == RegistryView.Registry32 || probe.registryView() == RegistryView.Registry64)
						{
							if (probe.root() == Registry.LocalMachine)
							{
								baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, probe.registryView());
							}
							if (probe.root() == Registry.CurrentUser)
							{
								baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, probe.registryView());
							}
						}
						RegistryKey registryKey = baseKey.OpenSubKey(probe.subkey());
						if (registryKey != null)
						{
							// A non-string value makes the cast throw, and the empty catch below
							// then skips that probe.
							string value = (string)registryKey.GetValue(probe.valuename());
							registryKey.Close();
							if (!string.IsNullOrEmpty(value))
							{
								SetDisplayName(value);
								// Name and index are set before the version is parsed. A probe
								// whose text holds no marker still updates them, and a later probe
								// may overwrite them.
								SetIndex(probeIndex);
								WriteLine(LogWriter.Indent1 + "Value = " + value);
								SetVersion("");
								if (!string.IsNullOrEmpty(GetDisplayName()))
								{
									// Markers are tried in a fixed order, and the first one
									// present wins. For "Microsoft Visual C++ 2008 Redistributable
									// - x86 9.0.30729.4148" the version becomes "9.0.30729.4148".
									// "9." counts only at the start of the name or after a space;
									// the added space keeps the index that of "9." in the name. So
									// "14.29.30133" is not cut to "9.30133".
									int position = (" " + GetDisplayName()).IndexOf(" 9.");
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("10.0.");
									}
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("11.0.");
									}
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("12.0.");
									}
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("14.0.");
									}
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("14.1");
									}
									if (position < 0)
									{
										position = GetDisplayName().IndexOf("14.2");
									}
									if (position >= 0)
									{
										SetVersion(GetDisplayName().Substring(position));
										// Leaves the loop at the first probe that yields a
										// version, so its display name and index are the ones
										// kept.
										break;
									}
								}
							}
						}
					}
					catch
					{
					}
					probeIndex++;
				}
			}
		}
		catch
		{
		}

		// Refresh only ever sets installed to true. The false value comes only from the
		// constructor.
		if (!string.IsNullOrEmpty(GetVersion()))
		{
			SetInstalled(true);
		}
		if (GetDisplayName() != null && GetDisplayName().Contains(".325"))
		{
			SetInstalled(true);
		}

		try
		{
			// The score is reset before the registry probes, so each Refresh reflects only the
			// current matches.
			SetScore(0);
			if (definition != null && definition.GetRegistryProbes() != null)
			{
				RegistryProbe[] registryProbes = definition.GetRegistryProbes();
				for (int i = 0; i < registryProbes.Length; i++)
				{
					RegistryProbe probe = registryProbes[i];
					RegistryKey registryKey = null;
					try
					{
						try
						{
							bool found = false;
							WriteLine(probe.root().ToString() + " : " + probe.registryView().ToString() + " : " + probe.subkey() + " | " + probe.valuename());
							RegistryKey baseKey = probe.root();
							if (probe.registryView() == RegistryView.Registry32 || probe.registryView() == RegistryView.Registry64)
							{
								if (probe.root() == Registry.LocalMachine)
								{
									baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, probe.registryView());
								}
								if (probe.root() == Registry.CurrentUser)
								{
									baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, probe.registryView());
								}
							}
							string foundValue = null;
							registryKey = baseKey.OpenSubKey(probe.subkey());
							if (registryKey == null)
							{
								WriteLine(LogWriter.Indent1 + "Key = <missing, no access>");
							}
							else
							{
								// A probe without a value name matches on the key's existence
								// alone.
								if (probe.valuename() == null)
								{
									foundValue = "(key exists)";
									found = true;
								}
								else
								{
									try
									{
										// Empty strings do not count. A non-string value fails the
										// cast, its message is logged, and the probe stays
										// unmatched.
										string value = (string)registryKey.GetValue(probe.valuename());
										if (!string.IsNullOrEmpty(value))
										{
											foundValue = value;
											found = true;
										}
									}
									catch (Exception ex)
									{
										WriteLine(LogWriter.Indent1 + ex.Message);
									}
								}

								if (found)
								{
									WriteLine(LogWriter.Indent1 + "Value = " + foundValue);
									// Matches with masks 0x1 and 0x4 give a score of 5. A mask
									// that repeats adds nothing, because OR sets a bit only once.
									SetScore(score | probe.scoreMask());
									matchedProbes.Add(probe);
								}
								else
								{
									WriteLine(LogWriter.Indent1 + "Value = <missing>");
								}
							}
						}
						catch (Exception ex2)
						{
							WriteLine(LogWriter.Indent1 + ex2.Message);
						}
					}
					finally
					{
						// Runs even when logging or the value read throws, so each subkey opened
						// here is closed.
						if (registryKey != null)
						{
							registryKey.Close();
						}
					}
				}
			}
			// Runs once, after every registry probe has been tried. Per-probe exceptions are
			// caught inside the loop and do not skip it.
			Flush();
		}
		catch
		{
		}
	}

	public override void Close()
	{
		string text = null;
		try
		{
			// Uses the same threshold as MeetsReportThreshold. Below it, nothing is written.
			if (score >= 3)
			{
				// The score is printed in hex. Masks 0x8 and 0x4 give 12, shown as "C".
				text = GetName() + LogWriter.Indent1 + GetVersion() + LogWriter.Indent1 + "[score: " + score.ToString("X") + " index: " + GetIndex().ToString();
				if (GetInstalled())
				{
					// The display name is appended only when a version or the ".325" check marked
					// the package installed.
					text = text + " DisplayName = <" + GetDisplayName() + ">";
				}
				text += " ]";
				// Goes through LogWriter.WriteLine rather than this class's WriteLine, so the
				// summary does not depend on verboseLogging.
				LogWriter.WriteLine(LogWriter.Indent1 + text);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Wraps each message in a LogMessage and sends it to LogWriter.WriteMessage only while
	/// verboseLogging is true. Otherwise the text is dropped.
	/// </summary>
	protected void WriteLine(string msg)
	{
		if (verboseLogging)
		{
			LogWriter.WriteMessage(new LogMessage(LogCategories.a, msg));
		}
	}
}
