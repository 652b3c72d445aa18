using System;

public class InstallationInfo
{
	[NonSerialized]
	internal string tag;

	public int ReleaseYear { get; private set; }

	public Architecture Architecture { get; private set; }

	public string ProductName { get; private set; }

	public Version ProductVersion { get; private set; }

	public InstallationInfo(int A_0, string A_1, Version A_2)
	{
		ReleaseYear = A_0;
		ProductName = A_1;
		Architecture = RedistributableExtensions.ParseArchitecture(ProductName, Architecture.a);
		ProductVersion = A_2;
	}

	public static InstallationInfo Parse(string A_0)
	{
		if (string.IsNullOrEmpty(A_0))
		{
			return null;
		}
		// TrimEnd with an empty array trims trailing whitespace, so a trailing newline does not
		// corrupt the last token parsed as the version.
		A_0 = A_0.TrimEnd(new char[0]);
		string[] array = A_0.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		int num2 = LicenseLineUtil.c(array);
		if (num2 < 2)
		{
			return null;
		}
		// The year is the first token starting "20" that parses to at least 2000; if none does,
		// the last parsed value stays below 2000 and Parse returns null.
		int num3 = 0;
		foreach (string text in array)
		{
			if (text == null)
			{
				continue;
			}
			if (!text.StartsWith("20"))
			{
				continue;
			}
			num3 = 0;
			if (!int.TryParse(text, out num3))
			{
				continue;
			}
			if (num3 >= 2000)
			{
				break;
			}
		}
		if (num3 < 2000)
		{
			return null;
		}
		string text2;
		// Any line without an "(x86)" token is treated as 64-bit.
		if (LicenseLineUtil.a(array, "(x86)"))
		{
			text2 = "(x86)";
		}
		else
		{
			text2 = "(x64)";
		}
		Version version;
		// The version must be the last token, e.g. "1.2.3".
		if (!Version.TryParse(array[num2 - 1], out version))
		{
			return null;
		}
		return new InstallationInfo(num3, text2, version);
	}

	public bool MatchesName(string A_0)
	{
		return string.Compare(ProductName, A_0, true) == 0;
	}

	public bool MatchesExactRelease(int A_0, Version A_1)
	{
		if (ReleaseYear != A_0)
		{
			return false;
		}
		if (ProductVersion == null || A_1 == null)
		{
			return false;
		}
		// Despite the name, any version at or above the required one matches within the same year.
		return ProductVersion.CompareTo(A_1) >= 0;
	}

	public bool IsAtLeast(int A_0, Version A_1)
	{
		// Installations before 2015 never qualify, whatever the requested year.
		if (ReleaseYear < 2015)
		{
			return false;
		}
		if (ReleaseYear > A_0)
		{
			return true;
		}
		if (ReleaseYear != A_0)
		{
			return false;
		}
		if (ProductVersion == null || A_1 == null)
		{
			return false;
		}
		return ProductVersion.CompareTo(A_1) >= 0;
	}
}
