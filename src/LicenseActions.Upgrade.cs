/*
 * Walks an administrator through renumbering a USB hardware lock and replacing its installed
 * licenses, in one long method that stops with false at the first failed check. It checks user
 * rights and conflicting programs, asks for an Upgrade.txt and a License.txt through file dialogs,
 * reads the installed license database at databasePath, and reads the customer ID and lock number
 * through DriverLock. After logging a summary of expected and actual lock numbers and driver
 * details, it cross-checks the files against the lock, writes the new lock number, deletes the
 * database files and installs the License.txt licenses through UpdateLicenses. It shares
 * appDirectory, defaultImportDirectory, IsElevated and the Write* log helpers with the rest of the
 * class.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

public static partial class LicenseActions
{
    /// <summary>
    /// Returns true only when UpdateLicenses reports success at the end; each earlier failure logs
    /// a reason and returns false, while a set tamper flag raises InvalidOperationException instead
    /// of returning.
    /// </summary>
    public static bool RunUpgrade(string databasePath)
    {
        // This test runs before anything is logged, so a flagged session throws without output; a
        // second tamper test guards the lock write further down.
        if (LicenseUpdateForm.TamperDetected)
        {
            throw new InvalidOperationException();
        }

        WriteSeparator();
        WriteMessage("Attempting to upgrade lock and licenses...", true);
        WriteSeparator();

        // Administrators, and Power Users where the platform allows it, may upgrade
        bool insufficientRights = true;
        // insufficientRights starts true and either test clears it, so an administrator always
        // passes, while a power user passes only where Elevation.AllowsPowerUsers returns true.
        if (PrivilegeChecker.IsAdministrator())
        {
            insufficientRights = false;
        }
        if (Elevation.AllowsPowerUsers() && PrivilegeChecker.IsPowerUser())
        {
            insufficientRights = false;
        }
        if (insufficientRights)
        {
            // The extra wording is added only on platforms that admit power users, so the message
            // names exactly the accounts that would pass.
            string alternative = Elevation.AllowsPowerUsers() ? " or Power User" : "";
            WriteDetail(null, "You must be logged in as an Administrator" + alternative);
            WriteDetail(null, "to upgrade licenses on this Windows platform.");
            // With insufficient rights the method returns only when IsElevated is true; when it is
            // false the two messages are logged and the run carries on to the conflict check.
            if (IsElevated)
            {
                return false;
            }
        }

        // Conflicting applications must be stopped before the lock can be changed
        ConflictChecker.ConflictTargets targets =
            ConflictChecker.ConflictTargets.LicenseManager |
            ConflictChecker.ConflictTargets.EnterLicense |
            ConflictChecker.ConflictTargets.FixTools |
            ConflictChecker.ConflictTargets.Pscad |
            ConflictChecker.ConflictTargets.LiveWire |
            ConflictChecker.ConflictTargets.ETran;
        // Repeats until CheckConflicts reports None for the combined flags; each pass logs the
        // problem and shows a Retry/Cancel box, so the user may close programs and retry any
        // number of times, and only Cancel leaves with false.
        while (true)
        {
            ConflictChecker.ConflictTargets conflicts = ConflictChecker.CheckConflicts(targets, true);
            if (conflicts == ConflictChecker.ConflictTargets.None)
            {
                break;
            }

            WriteDetail(null, "Unable to upgrade lock and license(s) until all conflicting applications are stopped");
            WriteError("Stop all instances of the named program(s), then go Actions | Upgrade license keys and lock...");
            WriteSeparator();

            // BuildConflictMessage may return null, in which case the prompt still carries its
            // header and the Retry/Cancel instructions without a program list.
            string conflictList = ConflictChecker.BuildConflictMessage(conflicts, "   - ");
            StringBuilder prompt = new StringBuilder();
            prompt.AppendLine("Unable to upgrade lock and license(s) until all conflicting applications are stopped");
            if (conflictList != null)
            {
                prompt.Append(conflictList);
            }
            prompt.AppendLine();
            prompt.AppendLine("Stop the listed programs, then select Retry to try again, or");
            prompt.AppendLine("Select Cancel to quit.");

            // Any result other than Cancel, including closing the box, counts as Retry and runs
            // the conflict check again.
            if (MessageBox.Show(prompt.ToString(), "Unable to proceed", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
            {
                return false;
            }
        }

        WriteSeparator();
        // The -1 values mark lock data not yet read; the summary prints (missing) when lockNumber
        // is still -1.
        int lockNumber = -1;
        int lockCustomerId = -1;
        string selectedPath = null;
        LicenseFile licenseFile = null;

        // Select the Upgrade.txt file
        WriteSeparator();
        WriteInfo("Browse to and select the Upgrade.txt file...");
        try
        {
            // defaultImportDirectory falls back to appDirectory once and then follows the folder
            // of each chosen file, so the License.txt dialog opens where Upgrade.txt was found.
            if (defaultImportDirectory == null)
            {
                defaultImportDirectory = appDirectory;
            }

            // CheckFileExists and CheckPathExists make the dialog itself refuse names that do not
            // exist before returning OK.
            OpenFileDialog upgradeDialog = new OpenFileDialog();
            upgradeDialog.Title = "Select the Upgrade.txt file to use...";
            upgradeDialog.InitialDirectory = defaultImportDirectory;
            upgradeDialog.Filter = "txt files (*.txt)|*.txt";
            upgradeDialog.AddExtension = true;
            upgradeDialog.CheckFileExists = true;
            upgradeDialog.CheckPathExists = true;
            upgradeDialog.DefaultExt = ".txt";
            upgradeDialog.Multiselect = false;
            DialogResult upgradeResult = upgradeDialog.ShowDialog();

            // Cancel returns false; a result that is neither Cancel nor OK leaves selectedPath
            // null, which the empty test below turns into a No file was selected failure.
            if (upgradeResult == DialogResult.Cancel)
            {
                WriteInfo("Unable to upgrade any licenses.");
                WriteInfo("User cancelled the file selection dialog.");
                return false;
            }
            if (upgradeResult == DialogResult.OK)
            {
                selectedPath = upgradeDialog.FileName;
                WriteInfo(string.Format("{0}Selected: {1}", "   ", selectedPath));
                // Remembering the folder here is what points the next dialog, and later runs, at
                // the same location.
                defaultImportDirectory = Path.GetDirectoryName(selectedPath);
            }
        }
        catch (Exception ex)
        {
            // Any exception while building or showing the dialog ends the upgrade with its message
            // logged.
            WriteDetail(null, "Unable to select an Upgrade.txt file.");
            WriteDetail(null, ex.Message);
            return false;
        }

        if (selectedPath != null)
        {
            // Trimming comes before the empty test, so a name made only of spaces counts as no
            // selection.
            selectedPath = selectedPath.Trim();
        }
        if (string.IsNullOrEmpty(selectedPath))
        {
            WriteDetail(null, "No file was selected.");
            return false;
        }
        // The whole path is tested against the invalid path characters, then the name part alone
        // against the stricter invalid file-name set; either hit logs the path and returns false.
        if (selectedPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            WriteDetail(null, "An invalid path was entered.");
            WriteDetail(null, "File: " + selectedPath);
            return false;
        }
        if (Path.GetFileName(selectedPath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            WriteDetail(null, "An invalid filename was entered.");
            WriteDetail(null, "File: " + selectedPath);
            return false;
        }

        string upgradePath = selectedPath;
        WriteInfo("Reading Upgrade.txt file");
        WriteInfo("File: " + upgradePath);
        UpgradeFile upgradeFile = new UpgradeFile();
        // Load comes first; Exists, ReadLines and Parse are then used on the loaded file in that
        // order.
        upgradeFile.Load(upgradePath);
        if (upgradeFile.Exists())
        {
            string[] upgradeLines = upgradeFile.ReadLines();
            // An empty file and a file failing IsValid both end the upgrade; the IsValid failure
            // returns without a message of its own here.
            if (LicenseBase.IsEmpty(upgradeLines))
            {
                WriteInfo("Upgrade.txt file is empty [no upgrade possible]");
                return false;
            }
            if (!LicenseBase.IsValid(upgradeLines))
            {
                return false;
            }
            // A failed Parse returns false in every case; the name check only adds a hint.
            if (!upgradeFile.Parse(upgradeLines))
            {
                WriteDetail(null, "Unable to read Upgrade.txt");
                WriteDetail(null, "Selected file: " + upgradeFile.FilePath());
                if (string.IsNullOrEmpty(upgradeFile.FilePath()))
                {
                    return false;
                }

                // The lower-cased name is matched against both spellings; for example
                // C:\Keys\License.txt becomes c:\keys\license.txt, ends with license.txt and gets
                // the hint that the wrong file was chosen.
                string lowerName = upgradeFile.FilePath().ToLower();
                if (lowerName.EndsWith("license.txt") || lowerName.EndsWith("licence.txt"))
                {
                    WriteError("You selected the '" + upgradeFile.FilePath() + "' file");
                    WriteError("You need to browse to and select the appropriate 'Upgrade.txt' file instead.");
                    WriteSeparator();
                }
                return false;
            }
        }
        else
        {
            // A missing Upgrade.txt is only logged here, and the run goes on to the License.txt
            // dialog.
            WriteDetail(null, "The specified file does not exist.");
        }

        // Select the License.txt file
        WriteSeparator();
        WriteInfo("Browse to and select the License.txt file...");
        // selectedPath is reset so a second dialog that yields no name cannot reuse the
        // Upgrade.txt path.
        selectedPath = null;
        try
        {
            if (defaultImportDirectory == null)
            {
                defaultImportDirectory = appDirectory;
            }

            OpenFileDialog licenseDialog = new OpenFileDialog();
            licenseDialog.Title = "Select the License.txt file to use...";
            licenseDialog.InitialDirectory = defaultImportDirectory;
            licenseDialog.Filter = "txt files (*.txt)|*.txt";
            licenseDialog.AddExtension = true;
            licenseDialog.CheckFileExists = true;
            licenseDialog.CheckPathExists = true;
            licenseDialog.DefaultExt = ".txt";
            licenseDialog.Multiselect = false;
            DialogResult licenseResult = licenseDialog.ShowDialog();

            if (licenseResult == DialogResult.Cancel)
            {
                WriteInfo("Unable to upgrade any licenses.");
                WriteInfo("User cancelled the file selection dialog.");
                return false;
            }
            if (licenseResult == DialogResult.OK)
            {
                selectedPath = licenseDialog.FileName;
                WriteInfo(string.Format("{0}Selected: {1}", "   ", selectedPath));
                defaultImportDirectory = Path.GetDirectoryName(selectedPath);
            }
        }
        catch (Exception ex)
        {
            WriteDetail(null, "Unable to select a License.txt file.");
            WriteDetail(null, ex.Message);
            return false;
        }

        if (selectedPath != null)
        {
            selectedPath = selectedPath.Trim();
        }
        if (string.IsNullOrEmpty(selectedPath))
        {
            WriteDetail(null, "No file was selected.");
            return false;
        }
        if (selectedPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            WriteDetail(null, "An invalid path was entered.");
            WriteDetail(null, "File: " + selectedPath);
            return false;
        }
        if (Path.GetFileName(selectedPath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            WriteDetail(null, "An invalid filename was entered.");
            WriteDetail(null, "File: " + selectedPath);
            return false;
        }

        string licensePath = selectedPath;
        // The paths are compared ignoring case, so C:\A\Upgrade.txt and c:\a\UPGRADE.TXT count as
        // one file and stop the run.
        if (string.Compare(upgradePath, licensePath, true) == 0)
        {
            WriteDetail(null, "The same file was selected for the Upgrade.txt file and the License.txt file.");
            WriteDetail(null, "File: " + licensePath);
            WriteError("   The Upgrade.txt and License.txt files must be different files.");
            return false;
        }

        WriteInfo("Reading License.txt file");
        WriteInfo("File: " + licensePath);
        licenseFile = new LicenseFile();
        licenseFile.Load(licensePath);
        if (licenseFile.Exists())
        {
            string[] licenseLines = licenseFile.ReadLines();
            if (LicenseBase.IsEmpty(licenseLines))
            {
                WriteDetail(null, "License.txt file is empty [no licenses to install]");
                return false;
            }
            if (!LicenseBase.IsValid(licenseLines))
            {
                return false;
            }

            // The outcome of Parse and Verify is judged through LockNumber afterwards: below zero
            // counts as invalid, zero as undetermined, and both end the upgrade.
            licenseFile.Parse(licenseLines);
            licenseFile.Verify();
            int licenseFileLock = licenseFile.LockNumber();
            if (licenseFileLock < 0)
            {
                WriteDetail(null, "Specified lock number is invalid. File may be corrupt or wrong file was selected.");
                return false;
            }
            if (licenseFileLock == 0)
            {
                WriteDetail(null, "Unable to determine the specified lock number. File may be corrupt or wrong file was selected.");
                return false;
            }
        }
        else
        {
            WriteDetail(null, "The specified file does not exist.");
        }

        // Read the installed license database
        WriteInfo("Reading license database file");
        WriteInfo("File: " + databasePath);
        // Unlike the two text files, database problems never stop the run here: a missing, empty,
        // invalid or bad-lock database is only logged, and a lock number of zero or less later
        // reads as no licenses installed.
        LicenseDatabaseFile database = new LicenseDatabaseFile(databasePath);
        if (!database.Exists())
        {
            WriteInfo("Database does not exist [no licenses installed]");
        }
        else
        {
            string[] databaseLines = database.ReadLines();
            if (LicenseBase.IsEmpty(databaseLines))
            {
                WriteInfo("Database is empty [no licenses installed]");
            }
            else if (LicenseBase.IsValid(databaseLines))
            {
                database.Parse(databaseLines);
                database.Verify();
                // The same sign rule as License.txt applies, but here both cases only log and
                // continue.
                int databaseLock = database.LockNumber();
                if (databaseLock < 0)
                {
                    WriteInfo("Specified lock number is invalid. Database may be corrupt.");
                }
                else if (databaseLock == 0)
                {
                    WriteInfo("Unable to determine the specified lock number. Database may be corrupt.");
                }
            }
        }

        // The Sentinel library must sit beside this utility
        string driverLibrary = Path.Combine(appDirectory, "sx32w.dll");
        // When sx32w.dll is absent but sx32w.exe is present, the .exe is copied to the .dll name
        // with overwrite on; a failed copy ends the upgrade.
        string driverBackup = Path.Combine(appDirectory, "sx32w.exe");
        if (!File.Exists(driverLibrary) && File.Exists(driverBackup))
        {
            try
            {
                WriteWarning("sx32w.dll appears to have been removed.");
                WriteInfo("Renaming sx32w.exe to sx32w.dll");
                File.Copy(driverBackup, driverLibrary, true);
            }
            catch (Exception ex)
            {
                WriteDetail(null, "Unable to rename sx32w.exe to sx32w.dll");
                WriteDetail(null, "  " + ex.Message);
                return false;
            }
        }

        // If the library is still missing, an appDirectory under the local application data folder
        // gets the ZIP extraction steps; any exception in that test is swallowed and the general
        // missing-file message follows, and both paths return false.
        if (!File.Exists(driverLibrary))
        {
            try
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The prefix test ignores case in the current culture, so differently cased
                // spellings of the same folder still match.
                if (appDirectory.StartsWith(localAppData, StringComparison.CurrentCultureIgnoreCase))
                {
                    WriteDetail(null, "The sx32w.dll file is missing from the folder from which this application was launched.");
                    WriteInfo("   Folder: " + appDirectory);
                    WriteSeparator();
                    WriteError("If this application was launched from inside a ZIP file, then you need to:");
                    WriteError("1. extract all files in the ZIP file to a temporary folder");
                    WriteError("2. launch the extracted application");
                    return false;
                }
            }
            catch
            {
            }

            WriteDetail(null, "The sx32w.dll file is missing from the folder from which this application was launched.");
            WriteError("Ensure that the sx32w.dll file is in the same folder as this utility.");
            WriteError("Folder: " + appDirectory);
            return false;
        }

        // Read the inserted lock
        DriverLock driverLock = null;
        try
        {
            // Initialize must return status 0 before any other DriverLock call; a nonzero status
            // becomes an exception carrying the code, its text and the last stage reached, which
            // the outer catch logs.
            driverLock = new DriverLock();
            int stage = 0;
            uint status = driverLock.Initialize(out stage);
            if (status != 0u)
            {
                throw new Exception(string.Format("Unable to initialize interface due to error {0}. {1}. Last stage completed: {2}", status, DriverLock.GetErrorMessage(status), stage));
            }

            StringBuilder versionText = new StringBuilder();
            // A major version of zero means the driver version could not be read, so the version is
            // shown as unknown.
            if (driverLock.DriverMajor() != 0)
            {
                versionText.AppendFormat("Sentinel USB driver version: {0}.{1}.{2}", driverLock.DriverMajor(), driverLock.DriverMinor(), driverLock.DriverBuild());
            }
            else
            {
                versionText.Append("Sentinel USB driver version: <unknown>");
            }
            WriteInfo(versionText.ToString());

            // Terminal services support only switches the message between info and warning; it
            // never stops the run.
            if (DriverLock.SupportsTerminalServices())
            {
                WriteInfo("Licensing under terminal services is supported");
            }
            else
            {
                WriteWarning("Licensing under terminal services is not supported");
            }

            // Customer ID and lock number are read in separate try blocks so the log tells an
            // absent lock from an unreadable one; both values are cast to int for the comparisons
            // below.
            try
            {
                lockCustomerId = (int)driverLock.ReadCustomerId();
            }
            catch (Exception ex)
            {
                WriteDetail(null, "Unable to detect any USB lock.");
                WriteDetail(null, "Error: " + ex.Message);
                WriteError("Insert the correct lock and try again");
                return false;
            }

            try
            {
                lockNumber = (int)driverLock.ReadLockNumber();
            }
            catch (Exception ex)
            {
                WriteDetail(null, "Unable to read USB lock.");
                WriteDetail(null, "Error: " + ex.Message);
                WriteError("Insert the correct lock and try again");
                return false;
            }
        }
        catch (Exception ex)
        {
            WriteDetail(null, "Unable to read USB lock.");
            WriteDetail(null, "Error: " + ex.Message);
            return false;
        }

        // Summary
        WriteSeparator();
        // From here to the driver section the method only logs; the expected block lists either
        // the old or the new number for the lock and database, since a lock already renumbered by
        // an earlier run is accepted.
        WriteMessage("Summary", true);
        WriteSeparator();
        WriteInfo("Relevant Files:");
        WriteInfo("   Upgrade.txt:   " + upgradeFile.FilePath());
        WriteInfo("   License.txt:   " + licenseFile.FilePath());
        if (database.Exists())
        {
            WriteInfo("   licenseDB:   " + databasePath);
        }
        else
        {
            WriteInfo("   licenseDB:   <not found>");
        }

        WriteSeparator();
        WriteInfo("Pre-upgrade information (Expected):");
        WriteSeparator();
        WriteInfo(string.Format("   lock:       {0}  or  {1}", upgradeFile.OldLockNumber(), upgradeFile.NewLockNumber()));
        WriteInfo(string.Format("   license DB: {0}  or  {1} or (does not exist)", upgradeFile.OldLockNumber(), upgradeFile.NewLockNumber()));
        WriteInfo(string.Format("   license.txt: {0}", upgradeFile.NewLockNumber()));
        WriteSeparator();
        WriteInfo("Pre-upgrade information (Actual):");
        WriteSeparator();

        // The inserted lock is compared with NewLockNumber before OldLockNumber; for example, with
        // old 1234 and new 5678, a lock reading 5678 prints already re-numbered, 1234 prints will
        // be renumbered, and any other number prints bare.
        if (lockNumber == -1)
        {
            WriteInfo("   lock: (missing)");
        }
        else if (lockNumber == upgradeFile.NewLockNumber())
        {
            WriteInfo("   lock: " + lockNumber.ToString() + " (already re-numbered)");
        }
        else if (lockNumber == upgradeFile.OldLockNumber())
        {
            WriteInfo("   lock: " + lockNumber.ToString() + " (will be renumbered)");
        }
        else
        {
            WriteInfo("   lock: " + lockNumber.ToString());
        }

        // Only a database lock number above zero counts as installed; zero or below, including a
        // database that did not parse, prints no licenses installed.
        if (!database.Exists())
        {
            WriteInfo("   license DB: (does not exist)");
        }
        else if (database.LockNumber() > 0)
        {
            WriteInfo("   license DB: " + database.LockNumber().ToString() + " (installed)");
        }
        else
        {
            WriteInfo("   license DB: (no licenses installed)");
        }

        if (!licenseFile.Exists())
        {
            WriteInfo("   License.txt: (does not exist)");
        }
        else if (licenseFile.LockNumber() > 0)
        {
            WriteInfo("   license.txt: " + licenseFile.LockNumber().ToString());
        }
        else
        {
            WriteInfo("   License.txt: (no licenses to install, or corrupted)");
        }

        WriteSeparator();
        WriteInfo("Post-upgrade information:");
        WriteInfo("   lock:             " + upgradeFile.NewLockNumber().ToString());
        WriteInfo("   license database: " + upgradeFile.NewLockNumber().ToString() + " <will be installed>");

        // Version and Length are printed only when non-empty, and a false Exists adds guidance
        // without stopping the run.
        DriverFileInfo driverFile = new DriverFileInfo();
        driverFile.Load(appDirectory);
        WriteSeparator();
        WriteInfo("   sx32w.dll");
        if (!string.IsNullOrEmpty(driverFile.Version))
        {
            WriteInfo("      Version: " + driverFile.Version);
        }
        if (!string.IsNullOrEmpty(driverFile.Size))
        {
            WriteInfo("      Length: " + driverFile.Size);
        }
        if (!driverFile.Exists)
        {
            WriteSeparator();
            WriteDetail(null, "      The sx32w.dll file is missing from the directory from which this utility was launched.");
            WriteError("      1. Extract ALL files from the ZIP file to a temporary folder, then run the FixUtility.exe.");
            WriteError("      2. Ensure that the sx32w.dll file is in the same directory as this utility.");
            WriteError("           Directory: " + appDirectory);
        }

        // Scan runs before any of the checker's properties are read; the values are printed as
        // they come.
        DriverChecker driverChecker = new DriverChecker();
        driverChecker.Scan();
        WriteSeparator();
        WriteInfo("   Sentinel Driver");
        WriteInfo(string.Format("{0}Installer version: {1}", "      ", driverChecker.DescribeDriver));
        WriteInfo(string.Format("{0}Driver version:    {1}", "      ", driverChecker.DriverVersionText));
        WriteInfo(string.Format("{0}Driver running:    {1}", "      ", driverChecker.DriverRunning));
        WriteInfo(string.Format("{0}Driver state:      {1}", "      ", driverChecker.DriverState));
        WriteInfo(string.Format("{0}Drivers detected:", "      "));
        if (driverChecker.Devices != null && driverChecker.Devices.Count > 0)
        {
            // Each device shows its Name, falling back to DeviceName, with Version appended unless
            // the text already contains it; for example Name USB Key with Version 7.5 prints USB
            // Key 7.5, while a Name of USB Key 7.5 stays unchanged.
            foreach (DriverEntry device in driverChecker.Devices)
            {
                string deviceText = device.Name();
                if (string.IsNullOrEmpty(deviceText))
                {
                    deviceText = device.DeviceName();
                }
                if (!string.IsNullOrEmpty(deviceText) &&
                    !string.IsNullOrEmpty(device.Version()) &&
                    !deviceText.Contains(device.Version()))
                {
                    deviceText = string.Format("{0} {1}", deviceText, device.Version());
                }
                WriteInfo(string.Format("{0}{1}", "            ", deviceText));
            }
        }
        WriteInfo(string.Format("{0}Detected lock:     {1}", "      ", driverChecker.LockDetected));
        WriteSeparator();

        // Version checks are skipped when the driver version is unknown.
        if (driverLock == null || driverLock.DriverMajor() <= 0)
        {
            // With an unknown driver version the Outdated and Compatible checks are both skipped
            // and the run continues.
            WriteInfo("   Version: <unknown>");
        }
        else
        {
            // An Outdated driver stops the upgrade, with the message that drivers must be upgraded
            // first.
            if (driverLock.CheckMinimumVersion() == DriverLock.VersionState.Outdated)
            {
                WriteDetail(null, "      This driver version is outdated and is no longer supported.");
                WriteError("      You must upgrade your Sentinel USB drivers before continuing...");
                return false;
            }
            // A Compatible result against the current version only logs a warning; the run
            // continues.
            if (driverLock.CheckCurrentVersion() == DriverLock.VersionState.Compatible)
            {
                WriteError("      You may need to upgrade your Sentinel USB drivers...");
            }
        }

        // Pre-upgrade analysis
        WriteSeparator();
        WriteMessage("Pre-Upgrade Analysis...", true);

        // Rejects a clock more than one day (86400 seconds) behind the Upgrade.txt creation time;
        // for example, created at 1,700,000,000 gives a floor of 1,699,913,600, so a clock reading
        // 1,699,950,000 passes and 1,699,900,000 fails.
        uint now = LicenseRegistry.GetUnixTime();
        uint oneDay = 86400u;
        if (now < upgradeFile.CreatedTime() - oneDay)
        {
            WriteDetail(null, "Your system time appears to be set back");
            WriteDetail(null, "   Correct your system time and try again");
            return false;
        }

        // The lock checks run in order: a License.txt for the old number gets its own message, any
        // number other than the new one fails next, and last the inserted lock must hold the old
        // or new number; with old 1234 and new 5678, License.txt 5678 with lock 1234 or 5678
        // passes, while License.txt 1234 fails here.
        if (licenseFile.LockNumber() == upgradeFile.OldLockNumber())
        {
            WriteSeparator();
            WriteDetail(null, "Wrong License.txt file selected.");
            WriteDetail(null, "Specified License.txt is for the original lock: " + upgradeFile.OldLockNumber().ToString());
            WriteInfo("You need to select the License.txt file for " + upgradeFile.NewLockNumber().ToString());
            WriteInfo("The correct License.txt file should be located in the same folder as the Upgrade.txt file");
            return false;
        }

        if (licenseFile.LockNumber() != upgradeFile.NewLockNumber())
        {
            WriteSeparator();
            WriteDetail(null, "Wrong License.txt or wrong Upgrade.txt file selected");
            WriteDetail(null, "Specified License.txt file is for lock: " + licenseFile.LockNumber().ToString());
            WriteDetail(null, "Specified Upgrade.txt file is for lock: " + upgradeFile.OldLockNumber().ToString());
            WriteInfo("You need to select the matching License.txt and Upgrade.txt file");
            return false;
        }

        if (lockNumber != upgradeFile.OldLockNumber() && lockNumber != upgradeFile.NewLockNumber())
        {
            WriteSeparator();
            WriteDetail(null, "Wrong lock or wrong Upgrade.txt file selected");
            WriteDetail(null, "Detected lock: " + lockNumber.ToString());
            WriteDetail(null, "Specified Upgrade.txt file is for lock: " + upgradeFile.OldLockNumber().ToString());
            WriteInfo("You need to use the matching lock and Upgrade.txt file");
            return false;
        }

        // The customer ID is compared only when Upgrade.txt gives one above zero, so files without
        // it skip the test; C# widens both the int and the uint to long for this comparison.
        if (upgradeFile.CustomerId() > 0u && lockCustomerId != upgradeFile.CustomerId())
        {
            WriteSeparator();
            WriteDetail(null, "Wrong lock detected");
            WriteDetail(null, "This commonly occurs if you have multiple locks with the same CustID");
            WriteDetail(null, "   Upgrade.txt specifies lock: " + upgradeFile.OldLockNumber().ToString() + "-" + upgradeFile.CustomerId().ToString());
            WriteDetail(null, "   Lock currently inserted is: " + lockNumber.ToString() + "-" + lockCustomerId.ToString());
            WriteInfo("You need to use the matching Upgrade.txt file and lock device");
            return false;
        }

        // A database lock of zero or less, or one matching the old or new number, needs no prompt;
        // any other positive number asks the user, and OK only lets the run go on, since removal
        // happens in DeleteDatabaseFiles below on every path that reaches it.
        if (database.LockNumber() > 0 &&
            database.LockNumber() != upgradeFile.OldLockNumber() &&
            database.LockNumber() != upgradeFile.NewLockNumber())
        {
            WriteSeparator();
            WriteDetail(null, "The installed license database specifies a different lock");
            WriteDetail(null, "   License database specifies lock: " + database.LockNumber().ToString());
            WriteDetail(null, "   Lock currently inserted is: " + lockNumber.ToString());
            WriteInfo("Asking user for permission to delete existing license database...");

            string question = string.Concat(
                "The installed license database specifies a different lock\tLicense database specifies lock: ",
                database.LockNumber().ToString(),
                "\n\tLock currently inserted is: ",
                lockNumber.ToString(),
                "\n\nDelete the existing licence database file and proceed anyways?");
            if (MessageBox.Show(question, "Installed license database specifies a different lock", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                WriteInfo("User selected to retain the existing license database");
                return false;
            }
            WriteInfo("User selected to delete the existing license database");
        }
        else
        {
            WriteInfo("No detected issues");
        }

        // Renumber the lock
        try
        {
            // Checked again just before the lock is written; with the tamper flag set, only
            // IsAuthorizedMachine lets the run pass, and the thrown exception lands in the catch
            // below, which returns false.
            if (LicenseUpdateForm.TamperDetected && !IsAuthorizedMachine())
            {
                throw new InvalidOperationException();
            }

            WriteSeparator();
            WriteMessage("Upgrading the lock", true);
            WriteSeparator();

            // The lock is written only when it still holds another number, so a rerun after
            // renumbering skips the write and goes straight to reinstalling; driverLock is set
            // here because every failed read path has already returned.
            if (lockNumber != upgradeFile.NewLockNumber())
            {
                WriteInfo("Attempting to upgrade the lock");
                driverLock.WriteLockNumber(upgradeFile.NewLockNumber());
                WriteInfo("   Successfully upgraded the lock");
            }
            else
            {
                WriteInfo("Lock was already upgraded");
            }

            WriteInfo("   New lock number is " + upgradeFile.NewLockNumber().ToString());
            WriteInfo("   Ensure that the lock is correctly label as: " + upgradeFile.NewLockNumber().ToString());
        }
        catch (Exception ex)
        {
            WriteDetail(null, "   Unable to update the lock");
            WriteDetail(null, "   Error: " + ex.Message);
            return false;
        }

        // Replace the installed licenses
        WriteSeparator();
        WriteMessage("Removing any installed licenses", true);
        WriteSeparator();
        // Installed database files are removed before UpdateLicenses runs, so installation starts
        // with no database; a deletion failure returns before anything is installed, although the
        // lock is already renumbered.
        if (!DeleteDatabaseFiles())
        {
            WriteDetail(null, "Resolve all error(s), then try again...");
            return false;
        }

        // UpdateLicenses gets true, the database path and the parsed License.txt, and its result
        // becomes the method's return value.
        bool installed = UpdateLicenses(true, databasePath, licenseFile);
        WriteSeparator();

        if (installed)
        {
            string verificationCode = "";
            try
            {
                // The verification code is the SHA-256 hash of UTF-8 text built from the new and
                // old lock numbers, shown as 64 uppercase hex digits once the dashes from
                // BitConverter.ToString are removed; if hashing throws, the exception message is
                // shown in its place.
                string upgradeText = string.Format("01234567-{0}-upgraded-{1}-aBcDeFgH", upgradeFile.NewLockNumber(), upgradeFile.OldLockNumber());
                byte[] upgradeBytes = Encoding.UTF8.GetBytes(upgradeText);
                SHA256Managed sha = new SHA256Managed();
                verificationCode = BitConverter.ToString(sha.ComputeHash(upgradeBytes));
                verificationCode = verificationCode.Replace("-", string.Empty);
            }
            catch (Exception ex)
            {
                verificationCode = ex.Message;
            }

            // The lock values logged here are the ones read before the write, so lockNumber shows
            // the old number when the lock was renumbered in this run.
            WriteInfo("Detected lock: " + lockNumber.ToString() + " - " + lockCustomerId.ToString());
            WriteSeparator();
            WriteInfo("Verification code: " + verificationCode);
            WriteSeparator();
            WriteError("Upgrade was successful");
            WriteSeparator();
        }
        else
        {
            // By this point the lock has been renumbered and the database removed, so a later
            // retry with the same files takes the Lock was already upgraded path.
            WriteDetail(null, "Upgrade incomplete or failed!");
            WriteSeparator();
            WriteInfo("Recommended actions:");
            WriteInfo("   1. Resolve all issues or errors listed, or");
            WriteInfo("   2. If unable to resolve all issues or errors,");
            WriteInfo("      - Go Actions | Save Messages...");
            WriteInfo("      - e-mail the named message file to: " + ProductInfo.SupportEmail);
            WriteSeparator();
        }

        return installed;
    }
}
