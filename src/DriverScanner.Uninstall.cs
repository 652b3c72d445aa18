/*
 * Reads installed-software data from the local machine registry and from folder listings, and
 * turns it into normalized strings. KB update numbers are gathered by walking a registry key tree
 * recursively and parsing each subkey name into a shared list with no duplicates. Uninstall
 * entries are read per registry view and tagged with the view they came from. The helpers below
 * map Visual C++ version strings to a release year and assemble a display name for a
 * redistributable.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;

public static partial class DriverScanner
{
	/// <summary>
	/// Walks the tree depth-first: each subkey name is parsed before its own children are visited.
	/// A failure opening or reading one subkey is reported and the loop moves on to the next
	/// sibling.
	/// </summary>
	private static void CollectKbNumbers(string keyName, RegistryKey key, ArrayList updates)
	{
		try
		{
			if (key == null || updates == null)
			{
				return;
			}
			string[] subKeyNames = key.GetSubKeyNames();
			if (LicenseLineUtil.IsNullOrEmpty(subKeyNames))
			{
				return;
			}
			for (int index = 0; index < subKeyNames.Length; index++)
			{
				string subKeyName = subKeyNames[index];
				AddKbNumber(subKeyName, updates);
				RegistryKey subKey = null;
				try
				{
					try
					{
						subKey = key.OpenSubKey(subKeyName, false);
						if (subKey != null)
						{
							CollectKbNumbers(subKeyName, subKey, updates);
						}
					}
					catch (Exception ex)
					{
						SendErrorDetail(subKeyName + ": " + ex.Message);
					}
				}
				finally
				{
					// Closing here, after the recursive call returns, means each handle stays open
					// only while its subtree is walked.
					if (subKey != null)
					{
						subKey.Close();
					}
				}
			}
		}
		catch
		{
		}
	}

	private static void AddKbNumber(string name, ArrayList updates)
	{
		ParseKbNumber(name, updates);
	}

	private static void ParseKbNumber(string name, ArrayList updates)
	{
		try
		{
			if (string.IsNullOrEmpty(name) || updates == null)
			{
				return;
			}
			// Upper-casing lets "kb123" and "KB123" match and be stored as the same string. Only
			// the first "KB" in the name is examined.
			string text = name.ToUpper();
			int start = text.IndexOf("KB");
			if (start < 0)
			{
				return;
			}
			int position = start + 2;
			while (position < text.Length && char.IsDigit(text, position))
			{
				position++;
			}
			int end = position;
			// The match must be "KB" plus at least three digits. "KB12345" gives end - start = 7
			// and is kept, while "KB12" gives 4 and is dropped.
			if (end - start < 5)
			{
				return;
			}
			string item = text.Substring(start, end - start);
			if (!updates.Contains(item))
			{
				updates.Add(item);
			}
		}
		catch
		{
		}
	}

	private static ArrayList ReadUninstallEntries(RegistryView view)
	{
		ArrayList entries = new ArrayList();
		// The 64-bit view is skipped on a 32-bit OS, so only the 32-bit view yields entries there.
		if (!Environment.Is64BitOperatingSystem && view == RegistryView.Registry64)
		{
			return entries;
		}
		RegistryKey uninstallKey = null;
		try
		{
			RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
			if (baseKey == null)
			{
				return entries;
			}
			uninstallKey = baseKey.OpenSubKey(uninstallKeyPath, false);
			// The base key is not needed once the uninstall key is open.
			baseKey.Close();
			if (uninstallKey == null)
			{
				return entries;
			}
			string[] subKeyNames = uninstallKey.GetSubKeyNames();
			if (subKeyNames == null || subKeyNames.Length == 0)
			{
				return entries;
			}
			for (int index = 0; index < subKeyNames.Length; index++)
			{
				string subKeyName = subKeyNames[index];
				RegistryKey entryKey = uninstallKey.OpenSubKey(subKeyName);
				if (entryKey == null)
				{
					continue;
				}
				UninstallEntry entry = new UninstallEntry();
				// Each value is read in its own try, so a value that is not a string leaves only
				// that field unset.
				try
				{
					entry.DisplayName = (string)entryKey.GetValue("DisplayName");
				}
				catch
				{
				}
				try
				{
					entry.DisplayVersion = (string)entryKey.GetValue("DisplayVersion");
				}
				catch
				{
				}
				try
				{
					entry.InstallLocation = (string)entryKey.GetValue("InstallLocation");
				}
				catch
				{
				}
				if (view == RegistryView.Registry64)
				{
					entry.ViewSuffix = "_64";
				}
				else
				{
					entry.ViewSuffix = "_32";
				}
				// Entries with no display name are dropped.
				if (!string.IsNullOrEmpty(entry.DisplayName))
				{
					entries.Add(entry);
				}
				entryKey.Close();
			}
		}
		catch
		{
		}
		finally
		{
			if (uninstallKey != null)
			{
				uninstallKey.Close();
			}
		}
		return entries;
	}

	private static ArrayList ListSubdirectoryNames(string path)
	{
		ArrayList names = new ArrayList();
		try
		{
			if (!string.IsNullOrEmpty(path))
			{
				string[] directories = Directory.GetDirectories(path);
				for (int i = 0; i < directories.Length; i++)
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(directories[i]);
					if (directoryInfo == null)
					{
						continue;
					}
					try
					{
						// Lower-casing before the Contains check makes names that differ only in
						// case count once.
						string name = directoryInfo.Name.ToLowerInvariant();
						if (!names.Contains(name))
						{
							names.Add(name);
						}
					}
					catch
					{
					}
				}
			}
		}
		catch
		{
		}
		return names;
	}

	private static string FindKeyword(string name)
	{
		string result = "";
		if (string.IsNullOrEmpty(name))
		{
			return result;
		}
		// The loop does not stop at the first hit, so the last matching keyword in the array is
		// returned.
		for (int index = 0; index < keywords.Length; index++)
		{
			string keyword = keywords[index];
			if (!string.IsNullOrEmpty(keyword) && name.Contains(keyword))
			{
				result = keyword;
			}
		}
		return result;
	}

	private static string GetVisualStudioYear(string version)
	{
		// Checks are tried in order; "14.0." is literal, so "14.00.24215" gives 2015. A version
		// matching none gives "20xx".
		if (MatchesVersionPattern(version, "14.0."))
		{
			return "2015";
		}
		if (MatchesVersionPattern(version, "14.1x."))
		{
			return "2017";
		}
		if (MatchesVersionPattern(version, "14.2x."))
		{
			return "2019";
		}
		if (MatchesVersionPattern(version, "14.3x."))
		{
			return "2022";
		}
		return "20xx";
	}

	private static bool MatchesVersionPattern(string version, string pattern)
	{
		if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(version))
		{
			return false;
		}
		if (version.Length < pattern.Length)
		{
			return false;
		}
		// Compares only the pattern's length as a prefix, and 'x' accepts any one character.
		// "14.29.30133" against "14.2x." matches: '9' fills the 'x' and '.' follows, giving 2019.
		for (int index = 0; index < pattern.Length; index++)
		{
			char expected = pattern[index];
			char actual = version[index];
			if (expected != 'x' && expected != actual)
			{
				return false;
			}
		}
		return true;
	}

	private static string BuildRedistName(string name, string version)
	{
		string result = name;
		try
		{
			if (!string.IsNullOrEmpty(name))
			{
				string text = "Visual C++ ";
				string keyword = FindKeyword(name);
				if (!string.IsNullOrEmpty(keyword))
				{
					text += keyword;
				}
				text += " Redistributable ";
				// x86 is tested first, so a name containing both tags gets "(x86)". A name with
				// neither gets no architecture tag.
				if (name.Contains("x86"))
				{
					text += "(x86)";
				}
				else if (name.Contains("x64"))
				{
					text += "(x64)";
				}
				text += suffix;
				if (!string.IsNullOrEmpty(version))
				{
					text += version;
				}
				result = text;
			}
		}
		catch
		{
		}
		// An empty or null name is returned as it was.
		return result;
	}
}
