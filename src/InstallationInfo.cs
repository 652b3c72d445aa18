/*
 * Turns a space-separated text line into a release year, an architecture suffix and a product
 * version, then checks that record against a required year and minimum version. Parse takes the
 * first token starting with "20" that parses to at least 2000, picks "(x86)" if that token is
 * present and "(x64)" otherwise, and reads the version from the last counted token; if any step
 * fails it returns null.
 */
using System;

public class InstallationInfo
{
	[NonSerialized]
	internal string tag;

	public int ReleaseYear { get; private set; }

	public Architecture Architecture { get; private set; }

	public string ArchitectureSuffix { get; private set; }

	public Version ProductVersion { get; private set; }

	public InstallationInfo(int releaseYear, string architectureSuffix, Version productVersion)
	{
		ReleaseYear = releaseYear;
		ArchitectureSuffix = architectureSuffix;
		Architecture = RedistributableExtensions.ParseArchitecture(ArchitectureSuffix, Architecture.a);
		ProductVersion = productVersion;
	}

	public static InstallationInfo Parse(string line)
	{
		if (string.IsNullOrEmpty(line))
		{
			return null;
		}
		line = line.TrimEnd(new char[0]);
		string[] tokens = line.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		// With fewer than two tokens the line cannot hold both a year and a version.
		int tokenCount = LicenseLineUtil.Count(tokens);
		if (tokenCount < 2)
		{
			return null;
		}
		int year = 0;
		foreach (string token in tokens)
		{
			if (token == null)
			{
				continue;
			}
			if (!token.StartsWith("20"))
			{
				continue;
			}
			year = 0;
			if (!int.TryParse(token, out year))
			{
				continue;
			}
			// A token such as "20" parses to 20, so the loop keeps searching.
			if (year >= 2000)
			{
				break;
			}
		}
		if (year < 2000)
		{
			return null;
		}
		string architectureSuffix;
		if (LicenseLineUtil.Contains(tokens, "(x86)"))
		{
			architectureSuffix = "(x86)";
		}
		else
		{
			architectureSuffix = "(x64)";
		}
		Version version;
		// A last token that is not a version, such as "(x64)", rejects the whole line.
		if (!Version.TryParse(tokens[tokenCount - 1], out version))
		{
			return null;
		}
		return new InstallationInfo(year, architectureSuffix, version);
	}

	public bool MatchesArchitectureSuffix(string suffix)
	{
		// The comparison ignores case, so "(X86)" matches "(x86)".
		return string.Compare(ArchitectureSuffix, suffix, true) == 0;
	}

	public bool IsSameYearAndAtLeast(int year, Version minimumVersion)
	{
		if (ReleaseYear != year)
		{
			return false;
		}
		if (ProductVersion == null || minimumVersion == null)
		{
			return false;
		}
		// Any version at or above the required one matches within the same year.
		return ProductVersion.CompareTo(minimumVersion) >= 0;
	}

	public bool IsAtLeast(int year, Version minimumVersion)
	{
		// Years before 2015 never qualify, even when the requested year is earlier.
		if (ReleaseYear < 2015)
		{
			return false;
		}
		// A later year passes without a version check, e.g. 2022 against 2019.
		if (ReleaseYear > year)
		{
			return true;
		}
		if (ReleaseYear != year)
		{
			return false;
		}
		if (ProductVersion == null || minimumVersion == null)
		{
			return false;
		}
		return ProductVersion.CompareTo(minimumVersion) >= 0;
	}
}
