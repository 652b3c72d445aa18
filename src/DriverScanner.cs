/*
 * Collects diagnostic data about hardware-key protection drivers and installed Windows updates.
 * Two WMI scans, over Win32_SystemDriver and Win32_PnPSignedDriver, keep only drivers whose
 * Description contains "superpro", "safenet" or "ultrapro" in any case, wrap each as a DriverEntry
 * in a fresh list, and then set a scanned flag. Registry helpers open the local machine hive in a
 * chosen view and walk the updates key recursively, handing KB-named leaves to AddKbNumber.
 * Path-style environment variables are split into lowercase parts. Most failures are swallowed, so
 * a scan yields partial or empty results instead of throwing.
 */
using System;
using System.Collections;
using System.Management;
using Microsoft.Win32;

public static partial class DriverScanner
{
	private static void ScanSystemDrivers()
	{
		try
		{
			// The list is replaced before the query runs, so a failed query leaves an empty list
			// rather than entries from an earlier scan.
			SetSystemDrivers(new ArrayList());
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SystemDriver");
			foreach (ManagementObject driver in searcher.Get())
			{
				if (driver == null)
				{
					continue;
				}

				object description = driver.GetPropertyValue("Description");
				if (description == null)
				{
					continue;
				}

				string text = description.ToString();
				if (string.IsNullOrEmpty(text))
				{
					continue;
				}

				string driverDescription = text;
				string lower = driverDescription.ToLower();
				// Matching uses the lowercased description, so "SafeNet USB Key" passes through
				// "safenet"; any driver matching none of the three words is skipped before other
				// properties are read.
				if (!lower.Contains("superpro") && !lower.Contains("safenet") && !lower.Contains("ultrapro"))
				{
					continue;
				}

				string displayName = null;
				string name = null;
				string version = null;
				string pathName = null;
				string started = null;
				string startMode = null;
				string startName = null;
				string state = null;
				string status = null;

				// Each property read has its own try because ToString on a null property value
				// throws; a missing value leaves only that field null while the rest are still
				// read. version is not assigned in this loop and reaches DriverEntry as null.
				try
				{
					displayName = driver.GetPropertyValue("DisplayName").ToString();
				}
				catch
				{
				}

				try
				{
					name = driver.GetPropertyValue("Name").ToString();
				}
				catch
				{
				}

				try
				{
					pathName = driver.GetPropertyValue("PathName").ToString();
				}
				catch
				{
				}

				try
				{
					started = driver.GetPropertyValue("Started").ToString();
				}
				catch
				{
				}

				try
				{
					startMode = driver.GetPropertyValue("StartMode").ToString();
				}
				catch
				{
				}

				try
				{
					startName = driver.GetPropertyValue("StartName").ToString();
				}
				catch
				{
				}

				try
				{
					state = driver.GetPropertyValue("State").ToString();
				}
				catch
				{
				}

				try
				{
					status = driver.GetPropertyValue("Status").ToString();
				}
				catch
				{
				}

				DriverEntry entry = new DriverEntry(driverDescription, displayName, name, version, pathName, started, startMode, startName, state, status);
				GetSystemDrivers().Add(entry);
			}
		}
		catch
		{
		}

		// Set after the outer catch, so the flag becomes true even when the WMI query itself
		// threw.
		SystemDriversScanned = true;
	}

	private static void ScanPnpDrivers()
	{
		try
		{
			SetPnpDrivers(new ArrayList());
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPSignedDriver");
			foreach (ManagementObject driver in searcher.Get())
			{
				// Here the whole per-driver body is guarded, so an exception on one object skips
				// only that driver and the loop goes on.
				try
				{
					if (driver == null)
					{
						continue;
					}

					object description = driver.GetPropertyValue("Description");
					if (description == null)
					{
						continue;
					}

					string text = description.ToString();
					if (string.IsNullOrEmpty(text))
					{
						continue;
					}

					string driverDescription = text;
					string lower = driverDescription.ToLower();
					if (!lower.Contains("superpro") && !lower.Contains("safenet") && !lower.Contains("ultrapro"))
					{
						continue;
					}

					string deviceName = null;
					string name = null;
					string driverVersion = null;
					string pathName = null;
					string started = null;
					string startMode = null;
					string startName = null;
					string state = null;
					string status = null;

					try
					{
						deviceName = driver.GetPropertyValue("DeviceName").ToString();
					}
					catch
					{
					}

					try
					{
						driverVersion = driver.GetPropertyValue("DriverVersion").ToString();
					}
					catch
					{
					}

					// Only DeviceName and DriverVersion are read; the device name fills the second
					// constructor slot and name, pathName, started, startMode, startName, state
					// and status pass as null.
					DriverEntry entry = new DriverEntry(driverDescription, deviceName, name, driverVersion, pathName, started, startMode, startName, state, status);
					GetPnpDrivers().Add(entry);
				}
				catch
				{
				}
			}
		}
		catch
		{
		}

		PnpDriversScanned = true;
	}

	/// <summary>
	/// Returns the lowercased parts of the variable split on PathSeparators with empty entries
	/// dropped, or an empty array, never null, for a null or empty name, an unset variable or no
	/// parts. If ';' is among PathSeparators, "C:\A;;D:\B" yields "c:\a" and "d:\b".
	/// </summary>
	private static string[] GetEnvironmentPathParts(string variable, EnvironmentVariableTarget target)
	{
		string[] result = new string[0];
		try
		{
			if (string.IsNullOrEmpty(variable))
			{
				return result;
			}

			string value = Environment.GetEnvironmentVariable(variable, target);
			if (string.IsNullOrEmpty(value))
			{
				return result;
			}

			value = value.ToLower();
			string[] parts = value.Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);
			if (LicenseLineUtil.IsNullOrEmpty(parts))
			{
				return result;
			}

			result = parts;
		}
		catch
		{
		}

		return result;
	}

	private static ArrayList ListInstalledUpdates(RegistryView view)
	{
		ArrayList updates = new ArrayList();
		// On 32-bit Windows the 64-bit view is not queried and an empty list is returned.
		if (!Environment.Is64BitOperatingSystem && view == RegistryView.Registry64)
		{
			return updates;
		}

		RegistryKey key = null;
		try
		{
			RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
			if (baseKey != null)
			{
				key = baseKey.OpenSubKey(UpdatesKeyPath, false);
				if (key != null)
				{
					CollectUpdatesFromKey("Updates", key, updates);
				}
			}
		}
		catch
		{
		}
		finally
		{
			if (key != null)
			{
				key.Close();
			}
		}

		return updates;
	}

	/// <summary>
	/// A key with no subkeys is a leaf and is offered to AddUpdateEntry under its own name;
	/// otherwise each subkey is opened read-only, recursed into and closed in the finally. A
	/// failure on one subkey is reported through SendErrorDetail as "name: message" and the walk
	/// continues with the next.
	/// </summary>
	private static void CollectUpdatesFromKey(string name, RegistryKey key, ArrayList list)
	{
		if (key == null || list == null)
		{
			return;
		}

		try
		{
			string[] subKeyNames = key.GetSubKeyNames();
			if (LicenseLineUtil.IsNullOrEmpty(subKeyNames))
			{
				AddUpdateEntry(name, key, list);
				return;
			}

			foreach (string subKeyName in subKeyNames)
			{
				RegistryKey subKey = null;
				try
				{
					try
					{
						subKey = key.OpenSubKey(subKeyName, false);
						if (subKey != null)
						{
							CollectUpdatesFromKey(subKeyName, subKey, list);
						}
					}
					catch (Exception ex)
					{
						SendErrorDetail(subKeyName + ": " + ex.Message);
					}
				}
				finally
				{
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

	private static void AddUpdateEntry(string name, RegistryKey key, ArrayList list)
	{
		try
		{
			if (string.IsNullOrEmpty(name) || key == null || list == null)
			{
				return;
			}

			string updateName = name;
			if (string.IsNullOrEmpty(updateName))
			{
				return;
			}

			// A leaf counts only if its name starts with "KB" in any case and ThisVersionInstalled
			// equals "Y" ignoring case: "KB4012212" with "y" is added, while "N" or a missing
			// value is rejected.
			if (!updateName.StartsWith("KB", StringComparison.InvariantCultureIgnoreCase))
			{
				return;
			}

			if (string.Compare((string)key.GetValue("ThisVersionInstalled"), "Y", true) != 0)
			{
				return;
			}

			AddKbNumber(updateName, list);
		}
		catch
		{
		}
	}

	private static ArrayList ListServicingPackages(RegistryView view)
	{
		ArrayList packages = new ArrayList();
		if (!Environment.Is64BitOperatingSystem && view == RegistryView.Registry64)
		{
			return packages;
		}

		RegistryKey key = null;
		try
		{
			RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
			if (baseKey != null)
			{
				key = baseKey.OpenSubKey(ServicingKeyPath, false);
				if (key != null)
				{
					// Same view check and key handling as ListInstalledUpdates, but the servicing
					// key is passed to CollectKbNumbers instead of the recursive update walk.
					CollectKbNumbers("Component Based Servicing", key, packages);
				}
			}
		}
		catch
		{
		}
		finally
		{
			if (key != null)
			{
				key.Close();
			}
		}

		return packages;
	}
}
