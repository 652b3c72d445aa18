/*
 * Reports the host Windows version in several forms: a major-version check, a release identifier
 * read from the registry and cached, a friendly name mapped from version numbers, a combined
 * description string, and a WMI caption with product type. Failures are caught and turned into
 * false, null, a placeholder or an empty string instead of being thrown. ParsedVersion wraps a
 * System.Version parsed from text and rejects versions not above 0.0.0.
 */
using System;
using System.Management;
using Microsoft.Win32;

public static class OsVersionInfo
{
	private static readonly string CurrentVersionKeyPath = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";

	private static readonly string ReleaseIdValueName = "ReleaseId";

	private static Version cachedOSVersion = null;

	private static string cachedWindowsDisplayVersion = null;

	/// <summary>
	/// Set only after a non-empty read, so a failed or empty read is retried on the next
	/// GetReleaseId call.
	/// </summary>
	private static string cachedReleaseId = null;

	private static string unknownOS = "<unknown>";

	public static bool IsWindows10
	{
		get
		{
			try
			{
				if (Environment.OSVersion.Version.Major != 10)
				{
					return false;
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
	}

	public static string GetReleaseId()
	{
		if (string.IsNullOrEmpty(cachedReleaseId))
		{
			string releaseId = "";
			// Only major version 10 is queried; other hosts get the cached value, which then stays
			// null.
			if (IsWindows10)
			{
				// The 64-bit registry view is tried first, and the 32-bit view is read only when
				// it yields null or an empty string.
				releaseId = ReadReleaseId(Microsoft.Win32.RegistryView.Registry64);
				if (string.IsNullOrEmpty(releaseId))
				{
					releaseId = ReadReleaseId(Microsoft.Win32.RegistryView.Registry32);
				}
				if (!string.IsNullOrEmpty(releaseId))
				{
					cachedReleaseId = releaseId;
				}
			}
		}
		return cachedReleaseId;
	}

	private static string ReadReleaseId(Microsoft.Win32.RegistryView registryView)
	{
		// On a 32-bit OS the 64-bit view is skipped, so GetReleaseId falls through to the 32-bit
		// view.
		if (!Environment.Is64BitOperatingSystem && registryView == Microsoft.Win32.RegistryView.Registry64)
		{
			return null;
		}
		string text = null;
		Microsoft.Win32.RegistryKey currentVersionKey = null;
		try
		{
			Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView);
			if (baseKey != null)
			{
				currentVersionKey = baseKey.OpenSubKey(OsVersionInfo.CurrentVersionKeyPath);
				if (currentVersionKey != null)
				{
					// A non-string value makes this cast throw, and the catch below turns that
					// into null.
					text = (string)currentVersionKey.GetValue(OsVersionInfo.ReleaseIdValueName);
					if (text != null)
					{
						text = text.Trim();
					}
				}
			}
		}
		catch
		{
			text = null;
		}
		finally
		{
			if (currentVersionKey != null)
			{
				currentVersionKey.Close();
			}
		}
		return text;
	}

	public static string GetOsVersionName()
	{
		return OsVersionInfo.DescribeWindowsVersion(Environment.OSVersion.Version);
	}

	public static string DescribeWindowsVersion(Version osVersion)
	{
		if (osVersion == null)
		{
			return "Unknown";
		}
		switch (osVersion.Major)
		{
		case 10:
			if (osVersion.Minor == 0)
			{
				// Version 10.0 is split by build number: 10.0.22621 gives "Windows 11", 10.0.21996
				// gives "Windows 11 (Dev)" and 10.0.19045 gives "Windows 10"; a nonzero minor
				// breaks out to the generic format.
				if (osVersion.Build >= 22000)
				{
					return "Windows 11";
				}
				if (osVersion.Build >= 21000)
				{
					return "Windows 11 (Dev)";
				}
				return "Windows 10";
			}
			break;
		case 6:
		{
			string text;
			switch (osVersion.Minor)
			{
			case 0:
				text = "Windows Vista";
				break;
			case 1:
				text = "Windows 7";
				break;
			case 2:
				text = "Windows 8";
				break;
			case 3:
				text = "Windows 8.1";
				break;
			default:
				text = "Unknown";
				break;
			}
			// The last decimal digit of the build is treated as the service pack: 6.1.7601 gives
			// "Windows 7 SP1", while 6.1.7600 gives plain "Windows 7".
			int servicePackMajor = osVersion.Build % 10;
			if (servicePackMajor > 0)
			{
				text = text + " SP" + servicePackMajor.ToString();
			}
			return text;
		}
		case 5:
			if (osVersion.Minor == 2)
			{
				return "Windows XP (64-bit)";
			}
			if (osVersion.Minor == 1)
			{
				return "Windows XP (32-bit)";
			}
			if (osVersion.Minor == 0)
			{
				return "Windows 2000";
			}
			break;
		}
		// Any unmatched pair is shown numerically, for example 12.3 becomes "Windows (12.3)".
		return string.Format("Windows ({0}.{1})", osVersion.Major, osVersion.Minor);
	}

	public static string GetFullOsDescription()
	{
		// Kept as the result if reading VersionString or building the name throws.
		string text = unknownOS;
		try
		{
			text = Environment.OSVersion.VersionString;
			string versionName = OsVersionInfo.GetOsVersionName();
			if (!string.IsNullOrEmpty(versionName))
			{
				text = text + " (" + versionName + ")";
			}
		}
		catch
		{
			text = unknownOS;
		}
		return text;
	}

	public static string GetOperatingSystemDescription()
	{
		string text = "";
		try
		{
			ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem")).Get();
			// Each returned instance is appended with no separator between instances.
			if (managementObjectCollection.Count > 0)
			{
				using (ManagementObjectCollection.ManagementObjectEnumerator managementObjectEnumerator = managementObjectCollection.GetEnumerator())
				{
					while (managementObjectEnumerator.MoveNext())
					{
						ManagementObject managementObject = (ManagementObject)managementObjectEnumerator.Current;
						object caption = managementObject["caption"];
						if (caption != null)
						{
							text += caption.ToString();
						}
						else
						{
							text += "unknown";
						}
						object productTypeValue = managementObject["ProductType"];
						if (productTypeValue != null)
						{
							// The unboxing cast throws if ProductType is not a uint; the outer
							// catch then returns whatever text was built so far.
							uint productType = (uint)productTypeValue;
							switch (productType)
							{
							case 1u:
								text += ", Workstation";
								break;
							case 2u:
								text += ", DomainController";
								break;
							case 3u:
								text += ", Server";
								break;
							default:
								text += ", Unknown";
								break;
							}
						}
					}
				}
			}
		}
		catch
		{
		}
		return text;
	}
}
public class ParsedVersion
{
	public Version Version { get; private set; }

	public bool IsVersionValid
	{
		get
		{
			// Only versions above 0.0.0 count, so "0.0" and "0.0.0" are invalid while "1.2" is
			// valid.
			if (this.Version != null && this.Version.CompareTo(new Version(0, 0, 0)) > 0)
			{
				return true;
			}
			return false;
		}
	}

	public ParsedVersion(Version version)
	{
		this.Version = version;
	}

	/// <summary>
	/// Returns null for null, empty, whitespace-only or unparseable text; " 1.2.3 " is trimmed and
	/// parsed as 1.2.3.
	/// </summary>
	public static ParsedVersion Parse(string stringValue)
	{
		try
		{
			if (string.IsNullOrEmpty(stringValue))
			{
				return null;
			}
			stringValue = stringValue.Trim();
			if (string.IsNullOrEmpty(stringValue))
			{
				return null;
			}
			Version version = null;
			if (Version.TryParse(stringValue, out version))
			{
				return new ParsedVersion(version);
			}
			return null;
		}
		catch
		{
		}
		return null;
	}
}
