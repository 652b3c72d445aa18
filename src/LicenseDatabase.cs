/*
 * Keeps an in-memory list of license records read from a text file in which each line holds a
 * ciphered key part and a ciphered data part separated by a colon, followed by a "!N" checksum
 * trailer. Load decodes the lines and drops malformed, duplicate, port-mismatched or expired ones.
 * ValidateEntries then checks that every kept record shares the first record's lock number and
 * port. AddOrUpdateLicense and MergeFrom fold new records in, following rules about SUL/MUL
 * mixing, permanence and length, and Save writes the list back with a fresh trailer. All messages
 * go through one static delegate, so every instance reports to the same subscribers.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

public class LicenseDatabase
{
	// Events
	public delegate void LogHandler(object sender, LogMessage message);

	// Fields
	private bool option;
	/// <summary>
	/// Set only by Initialize; the public constructor always passes 0.
	/// </summary>
	private int requestedPort;
	/// <summary>
	/// Written by ValidateEntries: 0 normally, 1 when some record has not started yet, 2 when every
	/// record has expired.
	/// </summary>
	private int validationState;
	private bool quiet;
	/// <summary>
	/// Port (Checksum) of the last line in LoadFile that passed the port check, even if that line
	/// was then rejected as expired.
	/// </summary>
	private uint lastPort;
	private string filePath;
	/// <summary>
	/// Raw key text of every line that reached decoding in LoadFile, used to spot duplicate lines;
	/// reset on each load.
	/// </summary>
	private ArrayList licenseKeys;
	/// <summary>
	/// Holds boxed LicenseRecord2 values, so a record changed through a local copy must be stored
	/// back into the list to take effect.
	/// </summary>
	private ArrayList licenses;

	/// <summary>
	/// Shared by all instances and changed without locks by AddLogHandler and RemoveLogHandler.
	/// </summary>
	private static LicenseDatabase.LogHandler logHandler;

	// Methods
	public LicenseDatabase(string path)
	{
		// Port 0 and both flags false, so quiet is off and LoadFile logs a "Found" message for
		// every accepted line.
		this.Initialize(path, 0, false, false);
	}

	private void Initialize(string path, int port, bool option, bool quiet)
	{
		this.licenseKeys = new ArrayList(20);
		this.licenses = new ArrayList(20);
		this.filePath = path;
		lastPort = 0;
		requestedPort = port;
		this.option = option;
		this.quiet = quiet;
		validationState = 0;
	}

	public static LicenseDatabase Create(string path)
	{
		return new LicenseDatabase(path);
	}

	/// <summary>
	/// Returns the first record's Expiry, which MergeFrom reports as the lock number; 0 comes back
	/// both for a null list and for an empty one.
	/// </summary>
	public int GetLockNumber()
	{
	if (this.licenses == null)
	{
		return 0;
	}
	if (this.licenses.Count > 0)
	{
		LicenseRecord2 record = (LicenseRecord2) this.licenses[0];
		return record.a.Expiry;
	}
	return 0;
	}

	private static LicenseKind GetKind(LicenseRecord2 record)
	{
	return record.a.GetState();
	}

	/// <summary>
	/// Scans every record without stopping early and is true if any record's kind is MUL; an empty
	/// list gives false.
	/// </summary>
	public bool HasNetworkLicense()
	{
	bool result = false;
	foreach (LicenseRecord2 record in this.licenses)
	{
		if (LicenseDatabase.GetKind(record) == LicenseKind.MUL)
		{
			result = true;
		}
	}
	return result;
	}

	/// <summary>
	/// Same scan as HasNetworkLicense, but looks for the SUL kind.
	/// </summary>
	public bool HasSingleUserLicense()
	{
	bool result = false;
	foreach (LicenseRecord2 record in this.licenses)
	{
		if (LicenseDatabase.GetKind(record) == LicenseKind.SUL)
		{
			result = true;
		}
	}
	return result;
	}

	public bool ValidateEntries()
	{
		// An empty database counts as consistent, and validationState is left as it was.
		if (this.licenses == null || this.licenses.Count == 0)
		{
			return true;
		}
		int errors = 0;
		bool notYetStarted = false;
		int expiredCount = 0;
		int count = this.licenses.Count;
		int lockNumber = -1;
		uint port = 0;
		BufferConverter.a(DateTime.Now);
		uint now = TimeFormatter.CurrentUnixTime();
		for (int index = 0; index < this.licenses.Count; index++)
		{
			LicenseRecord2 record = (LicenseRecord2) this.licenses[index];
			if (index == 0)
			{
				lockNumber = record.a.Expiry;
				port = record.a.Checksum;
			}
			else
			{
				if (lockNumber != record.a.Expiry)
				{
					StringBuilder customerMessage = new StringBuilder();
					customerMessage.AppendFormat("Customer ID mismatch. Line 1 = {0}, Line {1} = {2}", lockNumber, index + 1, record.a.Expiry);
					LogInfo(customerMessage.ToString());
					errors++;
				}
				if (port != record.a.Checksum)
				{
					StringBuilder portMessage = new StringBuilder();
					portMessage.AppendFormat("Port # mismatch. Line 1 = {0}, Line {1} = {2}", port, index + 1, record.a.Checksum);
					LogInfo(portMessage.ToString());
					errors++;
				}
			}
			// An end time of 0 means no end, so such a record never counts as expired or as not
			// yet started.
			if (record.b.b != 0)
			{
				if (now < record.b.a)
				{
					notYetStarted = true;
				}
				if (record.b.b < now)
				{
					expiredCount++;
				}
			}
		}
		validationState = 0;
		if (notYetStarted)
		{
			validationState = 1;
		}
		// Checked after the start test, so "all expired" (2) overrides "not yet started" (1). With
		// three records of which two have expired and one has no end, expiredCount is 2, not 3, so
		// the state stays 0 or 1.
		if (expiredCount == count)
		{
			validationState = 2;
		}
		// Only lock number and port mismatches decide the result; dates affect validationState
		// alone.
		return errors == 0;
	}

	/// <summary>
	/// True when every record's port equals port, which includes an empty list. At the first record
	/// that differs, that record's port is written to foundPort and false is returned; on success
	/// foundPort stays 0.
	/// </summary>
	public bool FindPortLicense(uint port, ref uint foundPort)
	{
		foundPort = 0;
		foreach (LicenseRecord2 record in this.licenses)
		{
			if (record.a.Checksum != port)
			{
				foundPort = record.a.Checksum;
				return false;
			}
		}
		return true;
	}

	public int Load(bool verbose, bool option)
	{
		return this.LoadFile(this.filePath, verbose, option);
	}

	/// <summary>
	/// Return codes: 1 loaded, 0 no file, -1 no usable lines, -2 checksum mismatch or inconsistent
	/// records. Both lists are reset first, so a failed load leaves the database empty.
	/// </summary>
	private int LoadFile(string path, bool verbose, bool option)
	{
		this.licenseKeys = new ArrayList(20);
		this.licenses = new ArrayList(20);
		if (verbose)
		{
			LogInfo("Searching for license(s): " + path);
		}
		if (!File.Exists(this.filePath))
		{
			LogInfo("No licenses installed");
			return 0;
		}
		LicenseDatabaseFile file = new LicenseDatabaseFile(path);
		string[] lines = file.ReadLines();
		if (LicenseLineUtil.IsNullOrEmpty(lines))
		{
			LogInfo("No licenses installed");
			return -1;
		}
		// The stored checksum is read before RemoveTrailer drops the "!" line and everything after
		// it.
		uint storedChecksum = ParseUInt(lines);
		lines = this.RemoveTrailer(lines);
		uint computedChecksum = this.ComputeChecksum(lines);
		if (LicenseLineUtil.IsNullOrEmpty(lines))
		{
			LogInfo("No licenses installed");
			return -1;
		}
		// A stored value of 0 skips the check. ParseUInt also returns 0 when the trailer is
		// missing or does not parse.
		if (storedChecksum != 0 && storedChecksum != computedChecksum)
		{
			LogError(null, "Database appears to be corrupted. Computed crc: " + computedChecksum.ToString("X8") + " Actual crc: " + storedChecksum.ToString("X8"));
			return -2;
		}
		for (int index = 0; index < lines.Length; index++)
		{
			int lineNumber = index + 1;
			string line = lines[index];
			// The line must be at least 7 characters, the colon must not come first, and each side
			// needs at least 5 characters. So "abcde:fghij" passes, while "ab:cdefgh" is rejected
			// for insufficient data.
			if (line.Length < 7)
			{
				LogInfo("Rejected license " + lineNumber.ToString() + ". Invalid length.");
				continue;
			}
			int separator = line.IndexOf(':');
			if (separator <= 0)
			{
				LogInfo("Rejected license " + lineNumber.ToString() + ". Invalid format.");
				continue;
			}
			string key = line.Substring(0, separator);
			string data = line.Substring(separator + 1);
			if (key.Length < 5 || data.Length < 5)
			{
				LogInfo("Rejected license " + lineNumber.ToString() + ". Insufficient data.");
				continue;
			}
			// Duplicates are detected on the raw key text before decoding. A key is recorded even
			// if the line is later rejected, so a repeat of that line is reported as a duplicate.
			if (this.licenseKeys.Contains(key))
			{
				LogInfo("Ignored license " + lineNumber.ToString() + ". Duplicate license.");
				continue;
			}
			this.licenseKeys.Add(key);
			// Key and data are decoded with different constants; Save encodes with the same pair,
			// so the two must stay matched.
			ExtendedLicenseRecord license = LicenseCipher.a(LicenseCipher.b(key, 319048765u), true);
			ExpiryInfo expiry = LicenseCipher.a(data, 140030213u);
			// The port is carried in both halves, and the halves must agree.
			if (license.Checksum != expiry.c)
			{
				LogInfo("Rejected license " + lineNumber.ToString() + ". Port mismatch.");
				continue;
			}
			lastPort = license.Checksum;
			uint now = BufferConverter.a(DateTime.Now);
			// An end time of 0 means the license never expires.
			if (expiry.b != 0 && now > expiry.b)
			{
				StringBuilder expiredMessage = new StringBuilder();
				expiredMessage.AppendFormat("Rejected {0} {1} for <{2}>. {3} expired at {4}", license.Attempts, (license.Attempts == 1) ? "license" : "licenses", ProductCatalog.ProductName(license.Status), (license.Attempts == 1) ? "License" : "Licenses", TimeFormatter.FormatAscTime(expiry.b));
				LogInfo(expiredMessage.ToString());
				continue;
			}
			LicenseRecord2 record = default(LicenseRecord2);
			record.a = license;
			record.b = expiry;
			record.c = license.Attempts;
			StringBuilder foundMessage = new StringBuilder();
			foundMessage.AppendFormat("Found {0} {1} {2} for <{3}>.", license.Attempts, license.IsRegistered ? "SUL" : "MUL", (license.Attempts == 1) ? "license" : "licenses", ProductCatalog.ProductName(license.Status));
			if (!quiet)
			{
				LogInfo(foundMessage.ToString());
			}
			this.licenses.Add(record);
		}
		// Rejected lines do not fail the load. Inconsistent records return -2, but they stay in
		// the list.
		if (!this.ValidateEntries())
		{
			return -2;
		}
		return 1;
	}

	public bool Save()
	{
		bool result;
		try
		{
			// An empty list returns false without writing, so the file is never replaced by one
			// with no licenses.
			if (this.licenses == null || this.licenses.Count == 0)
			{
				result = false;
			}
			else
			{
				string content = "";
				foreach (LicenseRecord2 record in this.licenses)
				{
					// Reverses LoadFile's decoding with the same constants. Every line, the
					// trailer included, ends in "\n".
					char[] licenseChars = LicenseCipher.a(LicenseCipher.a(record.a, true), 319048765u);
					char[] expiryChars = LicenseCipher.a(record.b, 140030213u);
					string licenseText = BufferConverter.b(licenseChars);
					string expiryText = BufferConverter.b(expiryChars);
					string line = licenseText + ":" + expiryText + "\n";
					content += line;
				}
				// The closing "!N" line holds the checksum of the lines above, which LoadFile checks.
				content += "!" + this.ComputeChecksum(content).ToString() + "\n";
				LicenseDatabaseFile file = new LicenseDatabaseFile(this.filePath);
				file.WriteText(content);
				result = true;
			}
		}
		catch (Exception ex)
		{
			LogError(null, "Unable to save license database file");
			LogError(null, "   File: " + this.filePath);
			LogError(null, "   Error: " + ex.Message);
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Lines are concatenated if the first already ends in a newline, otherwise joined with "\n". A
	/// final newline is added, which rebuilds the text in the form Save hashed. Text shorter than 5
	/// characters gives 0.
	/// </summary>
	private uint ComputeChecksum(string[] lines)
	{
		if (LicenseLineUtil.IsNullOrEmpty(lines))
		{
			return 0;
		}
		string text;
		if (lines[0].EndsWith("\n"))
		{
			text = LicenseLineUtil.Concat(lines);
		}
		else
		{
			text = LicenseLineUtil.Join("\n", lines);
		}
		if (!text.EndsWith("\n"))
		{
			text += "\n";
		}
		if (text.Length < 5)
		{
			return 0;
		}
		return this.ComputeChecksum(text);
	}

	/// <summary>
	/// Each character is cut to its low byte before Crc.Update, and each returned value is added to
	/// the running total.
	/// </summary>
	private uint ComputeChecksum(string text)
	{
		uint checksum = 0;
		if (string.IsNullOrEmpty(text))
		{
			return checksum;
		}
		char[] chars = text.ToCharArray();
		for (int index = 0; index < chars.Length; index++)
		{
			checksum += Crc.Update(checksum, (byte) chars[index]);
		}
		return checksum;
	}

	/// <summary>
	/// Only the first line starting with "!" is used. Spaces are trimmed and newlines removed
	/// before parsing, so "! 1234\n" gives 1234. A parse failure is logged and gives 0, as does a
	/// missing "!" line.
	/// </summary>
	public static uint ParseUInt(string[] lines)
	{
		LogInfo("Reading file\n");
		if (!LicenseLineUtil.IsNullOrEmpty(lines))
		{
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index];
				if (!line.StartsWith("!"))
				{
					continue;
				}
				uint result;
				try
				{
					LogInfo("   Extracting value\n");
					string text = line.Substring(1);
					if (!string.IsNullOrEmpty(text))
					{
						text = text.Trim();
					}
					if (!string.IsNullOrEmpty(text))
					{
						text = text.Replace("\n", "");
					}
					uint value = uint.Parse(text);
					LogInfo("   Processing value\n");
					result = value;
				}
				catch (Exception ex)
				{
					LogError(null, "      Error: " + ex.Message + "\n");
					result = 0;
				}
				return result;
			}
		}
		LogInfo("   Extracting value\n");
		LogInfo("      Error: no value found\n");
		return 0;
	}

	/// <summary>
	/// Nulls the first "!" line and every line after it in the caller's array, then
	/// WithoutBlankLines compacts the result.
	/// </summary>
	private string[] RemoveTrailer(string[] lines)
	{
		int index = 0;
		while (index < lines.Length && !lines[index].StartsWith("!"))
		{
			index++;
		}
		for (; index < lines.Length; index++)
		{
			lines[index] = null;
		}
		lines = LicenseLineUtil.WithoutBlankLines(lines);
		return lines;
	}

	/// <summary>
	/// Applies every non-null record of source through AddOrUpdateLicense and is true if any record
	/// was added or updated. A failure on one record is swallowed, so the remaining records are
	/// still merged.
	/// </summary>
	public bool MergeFrom(LicenseDatabase source, bool verbose, bool option)
	{
		bool changed = false;
		foreach (object item in source.licenses)
		{
			try
			{
				if (item == null)
				{
					continue;
				}
				LicenseRecord2 record = (LicenseRecord2) item;
				uint startDate = 0;
				uint endDate = 0;
				if (!this.AddOrUpdateLicense(record.a, record.b, ref startDate, ref endDate))
				{
					continue;
				}
				changed = true;
				int quantity;
				string kindText;
				// A SUL is always reported with quantity 1, whatever its Attempts.
				if (record.a.IsRegistered)
				{
					quantity = 1;
					kindText = "SUL";
				}
				else
				{
					quantity = record.a.Attempts;
					kindText = "MUL";
				}
				LogInfo("       Product            : " + ProductCatalog.ProductName(record.a.Status));
				LogInfo("       Lock number        : " + record.a.Expiry.ToString());
				// TrialCount 0 is shown as unlimited and 1 to 49 as months. At 50 or more no
				// length line appears, and the start date is labelled "Entered on".
				if (record.a.TrialCount == 0)
				{
					LogInfo("       Length of licence  : unlimited");
				}
				else if (record.a.TrialCount < 50)
				{
					LogInfo("       Length of licence  : " + record.a.TrialCount.ToString() + " months");
				}
				LogInfo("       Quantity of licence: " + quantity.ToString() + " " + kindText);
				LogInfo("       Port number        : " + record.a.Checksum.ToString());
				if (record.a.TrialCount >= 50)
				{
					LogInfo("       Entered on         : " + TimeFormatter.FormatAscTime(startDate));
				}
				else
				{
					LogInfo("       Start date         : " + TimeFormatter.FormatAscTime(startDate));
				}
				if (record.a.TrialCount == 0)
				{
					LogInfo("       Expiry date        : <none>");
				}
				else if (record.a.IsInTrial())
				{
					LogInfo("       End   date         : " + TimeFormatter.FormatAscTime(endDate));
				}
				else
				{
					LogInfo("       Expiry date        : " + TimeFormatter.FormatAscTime(endDate));
				}
			}
			catch
			{
			}
		}
		return changed;
	}

	/// <summary>
	/// The port check runs first. The first record with the same Expiry and Status as the new
	/// license then decides the outcome, and the method returns. If no record matches, the license
	/// is appended.
	/// </summary>
	public bool AddOrUpdateLicense(ExtendedLicenseRecord license, ExpiryInfo expiry, ref uint startDate, ref uint endDate)
	{
		uint installedPort = 0;
		if (!this.FindPortLicense(license.Checksum, ref installedPort))
		{
			LogError(null, "License NOT added to licence database: port mismatch");
			LogError(null, "FAILURE: New licence NOT added to licence database.");
			LogError(null, "   Port mismatch: installed licences use port = " + installedPort.ToString());
			LogError(null, "   new license specifies  port = " + license.Checksum.ToString());
			return false;
		}
		for (int index = 0; index < this.licenses.Count; index++)
		{
			bool updated = false;
			LicenseRecord2 record = (LicenseRecord2) this.licenses[index];
			ExtendedLicenseRecord existing = record.a;
			// Tested on each record visited up to the match; one difference in kind rejects the
			// whole add.
			if (existing.IsRegistered != license.IsRegistered)
			{
				string error;
				if (!license.IsRegistered)
				{
					error = "ERROR: Unable to add an MUL (network licence) to a licence database containing SULs (single-user licenses).";
				}
				else
				{
					error = "ERROR: Unable to add an SUL (single-user licence) to a licence database containing MULs (network licenses).";
				}
				LogError(null, error);
				LogError(null, "Licence database NOT updated by new licence...");
				return false;
			}
			if (existing.Expiry != license.Expiry || existing.Status != license.Status)
			{
				continue;
			}
			// Identical license: the only possible change is removing the stored end time when the
			// new one has none.
			if (existing.TrialCount == license.TrialCount && existing.Generation == license.Generation && existing.Attempts == license.Attempts)
			{
				LogInfo("License already in database.");
				if (expiry.b == 0 && record.b.b != 0)
				{
					record.b.b = 0;
					updated = true;
				}
			}
			else
			{
				// A permanent entry (TrialCount 0) is never replaced by a temporary one.
				if (existing.TrialCount == 0 && license.TrialCount > 0)
				{
					LogError(null, "ERROR:   did not overwrite permanent license with a temporary licence.");
					LogError(null, "FAILURE: you are attempting to overwrite a permanent licence in the database");
					LogError(null, "         with a temporary licence from the License.txt file.");
					LogError(null, "         Licence database NOT updated by new licence...");
					return false;
				}
				// A new license with no end time makes the entry permanent and copies its
				// generation and attempts.
				if (expiry.b == 0)
				{
					record.b.b = 0;
					record.b.c = license.Checksum;
					record.a.TrialCount = 0;
					record.a.Generation = license.Generation;
					record.a.Attempts = license.Attempts;
					record.c = license.Attempts;
					updated = true;
				}
				else if (existing.HasReachedLimit() && license.HasReachedLimit())
				{
					// A longer TrialCount wins, or an equal one with more Attempts. Existing 6/2
					// against new 6/5 updates; new 3 against existing 6 is rejected. Equal length
					// with no more attempts falls through, and only the port may change.
					if (license.TrialCount > existing.TrialCount || (license.TrialCount == existing.TrialCount && license.Attempts > existing.Attempts))
					{
						record.b.b = expiry.b;
						record.b.c = license.Checksum;
						record.a.TrialCount = license.TrialCount;
						record.a.Generation = license.Generation;
						record.a.Attempts = license.Attempts;
						record.c = license.Attempts;
						updated = true;
					}
					else if (license.TrialCount < existing.TrialCount)
					{
						LogError(null, "ERROR: did not overwrite existing temporary license with new temporary licence.");
						string quantityText;
						string verb;
						if (existing.IsRegistered)
						{
							quantityText = "SUL";
							verb = "expires";
						}
						else if (existing.Attempts == 1)
						{
							quantityText = "MUL";
							verb = "expires";
						}
						else
						{
							quantityText = "MULs";
							verb = "expire";
						}
						StringBuilder message = new StringBuilder();
						message.AppendFormat("           {0} {1} {2} which {3} on {4}\n\n", existing.Attempts, quantityText, ProductCatalog.ProductName(existing.Status), verb, TimeFormatter.FormatAscTime((uint) existing.TrialCount));
						LogInfo(message.ToString());
						LogInfo("         with this temporary licence from the License.txt file: \n");
						if (license.IsRegistered)
						{
							quantityText = "SUL";
							verb = "expires";
						}
						else if (license.Attempts == 1)
						{
							quantityText = "MUL";
							verb = "expires";
						}
						else
						{
							quantityText = "MULs";
							verb = "expire";
						}
						message = new StringBuilder();
						message.AppendFormat("           {0} {1} {2} which {3} on {4}\n\n", license.Attempts, quantityText, ProductCatalog.ProductName(license.Status), verb, TimeFormatter.FormatAscTime((uint) license.TrialCount));
						LogInfo(message.ToString());
						LogInfo("         Licence database NOT updated as the new license would expire sooner...");
						return false;
					}
				}
				// Any non-identical case that gets this far takes the new license's port.
				if (record.b.c != license.Checksum)
				{
					record.b.c = license.Checksum;
					updated = true;
				}
			}
			// Dates come from the record after any changes, so the caller reports what is stored.
			startDate = record.b.a;
			endDate = record.b.b;
			if (updated)
			{
				// Storing the record back is needed because record is a copy of the boxed struct.
				this.licenses[index] = record;
				LogInfo("Updated a licence already in licence database.");
			}
			else
			{
				LogWarning("Did NOT update licence already in licence database.");
			}
			return updated;
		}
		LicenseRecord2 newRecord = default(LicenseRecord2);
		newRecord.a = license;
		newRecord.b = expiry;
		// New entries start with c set to 0, while LoadFile sets c to Attempts.
		newRecord.c = 0;
		this.licenses.Add(newRecord);
		startDate = newRecord.b.a;
		endDate = newRecord.b.b;
		LogInfo("Added new license to database.");
		return true;
	}

	/// <summary>
	/// Combines with a snapshot and swaps it in only if the field is unchanged, retrying when
	/// another thread changed it first.
	/// </summary>
	public static void AddLogHandler(LicenseDatabase.LogHandler handler)
	{
		LicenseDatabase.LogHandler current = logHandler;
		LicenseDatabase.LogHandler previous;
		do
		{
			previous = current;
			LicenseDatabase.LogHandler combined = (LicenseDatabase.LogHandler) Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref logHandler, combined, previous);
		}
		while (!ReferenceEquals(current, previous));
	}

	/// <summary>
	/// Same compare-and-swap retry as AddLogHandler, removing the handler instead of adding it.
	/// </summary>
	public static void RemoveLogHandler(LicenseDatabase.LogHandler handler)
	{
		LicenseDatabase.LogHandler current = logHandler;
		LicenseDatabase.LogHandler previous;
		do
		{
			previous = current;
			LicenseDatabase.LogHandler remaining = (LicenseDatabase.LogHandler) Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref logHandler, remaining, previous);
		}
		while (!ReferenceEquals(current, previous));
	}

	/// <summary>
	/// Reads the field once so a concurrent removal cannot null it between the check and the call.
	/// Subscribers get a null sender, and their exceptions are swallowed so logging never stops
	/// loading or saving.
	/// </summary>
	private static void RaiseLog(LogMessage message)
	{
		try
		{
			LicenseDatabase.LogHandler handler = logHandler;
			if (handler != null && message != null)
			{
				handler(null, message);
			}
		}
		catch
		{
		}
	}

	private static void Log(LogMessage message)
	{
		RaiseLog(message);
	}

	private static void LogInfo(string text)
	{
		Log(new LogMessage(LogCategories.a, text));
	}

	/// <summary>
	/// Every call site in this class passes a null sender.
	/// </summary>
	private static void LogError(object sender, string text)
	{
		Log(new LogMessage(sender, LogCategories.h, text));
	}

	private static void LogWarning(string text)
	{
		Log(new LogMessage(LogCategories.g, text));
	}
}
