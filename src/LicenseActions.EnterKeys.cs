/*
 * Installs or updates licenses from a License.txt file, but only after several checks pass: tamper
 * and authorization, prerequisites, privileges, conflicting programs and folder migration. It then
 * reads three lock numbers: one from the License.txt file, one from the installed license database
 * and one from the attached USB lock through DriverLock. In all three, -1 means "not known". After
 * printing a summary of files, lock and Sentinel driver, it accepts the install only when the
 * License.txt number is known and every other known number equals it. Certain mismatches offer to
 * delete the database, which still ends the call. The static fields appDirectory and
 * defaultImportDirectory are shared with the rest of the partial class, and defaultImportDirectory
 * keeps the last browsed folder between calls.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

public static partial class LicenseActions
{
    /// <summary>
    /// Returns false at every point where it stops; if it gets through, the result is whatever
    /// InstallLicenses returns. lockRequired makes the run quieter: it drops the opening banner and
    /// turns some lock-read warnings into detail and error lines. A null or missing licenseFile
    /// makes the method ask the user to browse for one.
    /// </summary>
    public static bool UpdateLicenses(bool lockRequired, string databasePath, LicenseFile licenseFile)
    {
        // This guard throws rather than returning false, so callers must be ready to catch an
        // exception as well as handle a false result.
        if (LicenseUpdateForm.TamperDetected && !IsAuthorizedMachine())
        {
            throw new InvalidOperationException();
        }

        if (!lockRequired)
        {
            WriteSeparator();
            WriteMessage("Attempting to install new licenses or update existing licenses...", true);
            WriteSeparator();
        }

        if (!CheckLockLicensingPrerequisites())
        {
            return false;
        }

        // Starts as lacking privileges; only an Administrator, or a Power User when Elevation.AllowsPowerUsers()
        // holds, clears it.
        bool lacksPrivileges = true;
        if (PrivilegeChecker.IsAdministrator())
        {
            lacksPrivileges = false;
        }
        else if (Elevation.AllowsPowerUsers() && PrivilegeChecker.IsPowerUser())
        {
            lacksPrivileges = false;
        }

        if (lacksPrivileges)
        {
            // For example, when Elevation.AllowsPowerUsers() holds, the first line reads "You must
            // be logged in as an Administrator or Power User".
            string suffix = Elevation.AllowsPowerUsers() ? " or Power User" : "";
            WriteDetail(null, "You must be logged in as an Administrator" + suffix);
            WriteDetail(null, "to install licenses on this Windows platform.");
            // The privilege message is written either way; only a process that IsElevated reports
            // as elevated stops here, and any other process carries on to the conflict check.
            if (IsElevated)
            {
                return false;
            }
        }

        // The flags are combined with bitwise OR, so one CheckConflicts call tests all five
        // targets, and the result holds only the flags whose programs were found.
        ConflictChecker.ConflictTargets conflictTargets = ConflictChecker.ConflictTargets.EnterLicense
            | ConflictChecker.ConflictTargets.FixTools
            | ConflictChecker.ConflictTargets.Pscad
            | ConflictChecker.ConflictTargets.LiveWire
            | ConflictChecker.ConflictTargets.ETran;
        ConflictChecker.ConflictTargets conflicts = ConflictChecker.CheckConflicts(conflictTargets, true);
        // Each Retry runs the same check again, so the loop ends only when no conflict is left or
        // the user picks Cancel.
        while (conflicts != ConflictChecker.ConflictTargets.None)
        {
            WriteDetail(null, "   Unable to enter license(s) until all conflicting applications are stopped");
            WriteError("   Stop all instances of the named program(s), then go Actions | Enter license keys...");
            WriteSeparator();
            string conflictList = ConflictChecker.BuildConflictMessage(conflicts, "   - ");
            StringBuilder prompt = new StringBuilder();
            prompt.AppendLine("Unable to enter license(s) until all conflicting applications are stopped");
            // BuildConflictMessage can return null, and then the prompt shows only the generic
            // text and instructions.
            if (conflictList != null)
            {
                prompt.Append(conflictList);
            }
            prompt.AppendLine();
            prompt.AppendLine("Stop the listed programs, then select Retry to try again, or");
            prompt.AppendLine("Select Cancel to quit.");
            if (MessageBox.Show(prompt.ToString(), "Unable to proceed", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
            {
                return false;
            }
            conflicts = ConflictChecker.CheckConflicts(conflictTargets, true);
        }

        WriteSeparator();
        // The folder migration runs before any license file or database is opened, so the paths
        // used later refer to the migrated layout.
        if (!MigrateLicenseFolder())
        {
            return false;
        }

        // Each of these numbers stays -1 until a source yields a usable positive value; the
        // summary, expectedLockNumber and the compatibility tests all treat -1 as "absent".
        int lockNumber = -1;
        int lockCustomerId = -1;
        int lockShipDate = -1;
        int databaseLockNumber = -1;
        int licenseFileLockNumber = -1;
        LicenseKind databaseKind = LicenseKind.Unknown;
        LicenseKind licenseFileKind = LicenseKind.Unknown;
        string selectedPath = null;

        // A caller-supplied file is used only if licenseFile.Exists() holds; otherwise the user must
        // browse to one.
        if (licenseFile == null || !licenseFile.Exists())
        {
            WriteSeparator();
            WriteInfo("Browse to and select the License.txt file...");
            selectedPath = null;
            try
            {
                // The first browse in a process starts in appDirectory; after a file is chosen,
                // the field moves to that file's folder, so the next call opens there.
                if (defaultImportDirectory == null)
                {
                    defaultImportDirectory = appDirectory;
                }
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "Select the License.txt file to use...";
                dialog.InitialDirectory = defaultImportDirectory;
                dialog.Filter = "txt files (*.txt)|*.txt";
                dialog.AddExtension = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.DefaultExt = ".txt";
                dialog.Multiselect = false;
                // Only OK sets selectedPath. Any other result leaves it null, and the no-selection
                // check further down rejects it.
                DialogResult dialogResult = dialog.ShowDialog();
                if (dialogResult == DialogResult.Cancel)
                {
                    WriteInfo("Unable to update any licenses.");
                    WriteInfo("User cancelled the file selection dialog.");
                    return false;
                }
                if (dialogResult == DialogResult.OK)
                {
                    selectedPath = dialog.FileName;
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
                // The path is trimmed first, so a path made only of whitespace counts as "no file
                // selected" in the next check.
                selectedPath = selectedPath.Trim();
            }
            if (string.IsNullOrEmpty(selectedPath))
            {
                WriteDetail(null, "No file was selected.");
                return false;
            }
            // The whole path is checked for invalid characters first, and then the file name alone
            // is checked against the stricter file-name set.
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
            WriteInfo("Reading License.txt file");
            WriteInfo("File: " + licensePath);
            // Replaces the caller's argument with a new LicenseFile for the chosen path;
            // everything below, including InstallLicenses, uses this instance.
            licenseFile = new LicenseFile();
            licenseFile.Load(licensePath);
        }

        // If the file still does not exist, the else branch only logs it. licenseFileLockNumber
        // stays -1, so the Pre-Install Analysis later reports the License.txt as missing rather
        // than stopping here.
        if (licenseFile.Exists())
        {
            string[] licenseLines = licenseFile.ReadLines();
            if (LicenseBase.IsEmpty(licenseLines))
            {
                WriteDetail(null, "License.txt file is empty [no licenses to install]");
                return false;
            }
            // An invalid file stops the update without a message of its own here.
            if (!LicenseBase.IsValid(licenseLines))
            {
                return false;
            }
            // The kind and lock number are read only after Parse, since both come from the parsed
            // lines.
            licenseFile.Parse(licenseLines);
            licenseFileKind = licenseFile.GetKind();
            licenseFileLockNumber = licenseFile.LockNumber();
            // Unlike the database, a License.txt with a negative or zero lock number ends the
            // update at once. So a known licenseFileLockNumber is always positive.
            if (licenseFileLockNumber < 0)
            {
                WriteDetail(null, "Specified lock number is invalid. File may be corrupt or wrong file was selected.");
                licenseFileLockNumber = -1;
                return false;
            }
            if (licenseFileLockNumber == 0)
            {
                WriteDetail(null, "Unable to determine the specified lock number. File may be corrupt or wrong file was selected.");
                licenseFileLockNumber = -1;
                return false;
            }
        }
        else
        {
            WriteDetail(null, "The specified file does not exist.");
        }

        WriteInfo("Reading license database file");
        WriteInfo("File: " + databasePath);
        LicenseDatabaseFile database = new LicenseDatabaseFile(databasePath);
        // A database that is missing, empty or not valid is not an error: databaseLockNumber stays
        // -1, and the summary shows "no licenses installed".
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
                databaseKind = database.GetKind();
                databaseLockNumber = database.LockNumber();
                // A negative or zero database lock number is logged and turned into -1, so later
                // logic treats the database as absent instead of stopping.
                if (databaseLockNumber < 0)
                {
                    WriteInfo("Specified lock number is invalid. Database may be corrupt.");
                    databaseLockNumber = -1;
                }
                else if (databaseLockNumber == 0)
                {
                    WriteInfo("Unable to determine the specified lock number. Database may be corrupt.");
                    databaseLockNumber = -1;
                }
            }
        }

        string dllPath = Path.Combine(appDirectory, "sx32w.dll");
        string exePath = Path.Combine(appDirectory, "sx32w.exe");
        // The "rename" is a copy with overwrite, so sx32w.exe stays in place; this happens only
        // when the .dll is missing and the .exe is present.
        if (!File.Exists(dllPath) && File.Exists(exePath))
        {
            try
            {
                WriteWarning("sx32w.dll appears to have been removed.");
                WriteInfo("Renaming sx32w.exe to sx32w.dll");
                File.Copy(exePath, dllPath, true);
            }
            catch (Exception ex)
            {
                WriteDetail(null, "Unable to rename sx32w.exe to sx32w.dll");
                WriteDetail(null, "  " + ex.Message);
                return false;
            }
        }

        // Reached when the .dll was missing and either there was no .exe to copy or the copy
        // itself failed.
        if (!File.Exists(dllPath))
        {
            try
            {
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // An appDirectory under the user's local application data folder gets the
                // ZIP-extraction advice; any other location gets the generic message below.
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

        DriverLock driverLock = null;
        try
        {
            // If the constructor throws, driverLock stays null. If Initialize fails after that,
            // driverLock is non-null but uninitialized. Either way the outer catch only logs, and
            // the lock number stays -1.
            driverLock = new DriverLock();
            int stage = 0;
            uint initResult = driverLock.Initialize(out stage);
            if (initResult != 0u)
            {
                // For example, a result of 3 after stage 2 produces "error 3", the text from
                // DriverLock.GetErrorMessage(3) and "Last stage completed: 2". The exception is
                // caught by the outer handlers further down, not passed to the caller.
                throw new Exception(string.Format("Unable to initialize interface due to error {0}. {1}. Last stage completed: {2}", initResult, DriverLock.GetErrorMessage(initResult), stage));
            }

            StringBuilder versionText = new StringBuilder();
            // A driver major version of 0 means no driver version was found; the same test later
            // decides whether version checks run.
            if (driverLock.DriverMajor() != 0)
            {
                versionText.AppendFormat("Sentinel USB driver version: {0}.{1}.{2}", driverLock.DriverMajor(), driverLock.DriverMinor(), driverLock.DriverBuild());
            }
            else
            {
                versionText.Append("Sentinel USB driver version: <unknown>");
            }
            WriteInfo(versionText.ToString());

            // Terminal-services support is only reported; neither result changes the flow.
            if (DriverLock.SupportsTerminalServices())
            {
                WriteInfo("Licensing under terminal services is supported");
            }
            else
            {
                WriteWarning("Licensing under terminal services is not supported");
            }

            // lockCustomerId is read separately, so a failure here still lets the lock number be
            // tried.
            try
            {
                // If this read fails, lockCustomerId stays -1 and is still passed on to
                // InstallLicenses.
                lockCustomerId = (int)driverLock.ReadCustomerId();
            }
            catch (Exception ex)
            {
                WriteInfo("Unable to detect any USB lock.");
                WriteInfo("Cause: " + ex.Message);
            }

            try
            {
                // The ship date is read before the lock number, so a failure on the ship date also
                // leaves lockNumber at -1.
                lockShipDate = (int)driverLock.ReadShipDate();
                lockNumber = (int)driverLock.ReadLockNumber();
            }
            catch (BadImageFormatException ex)
            {
                WriteDetail(null, "Unable to read USB lock.");
                WriteDetail(null, "Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                // With lockRequired, the failure is shown as an error with advice to insert the
                // correct lock; otherwise it is only a warning.
                if (lockRequired)
                {
                    WriteDetail(null, "Unable to read USB lock.");
                    WriteDetail(null, "Error: " + ex.Message);
                    WriteError("Insert the correct lock and try again");
                }
                else
                {
                    WriteWarning("Unable to read USB lock.");
                    WriteWarning("Error: " + ex.Message);
                }
            }
        }
        catch (BadImageFormatException ex)
        {
            WriteDetail(null, "Unable to read USB lock.");
            WriteDetail(null, "Error: " + ex.Message);
        }
        catch (Exception ex)
        {
            if (lockRequired)
            {
                WriteDetail(null, "Unable to read USB lock.");
                WriteDetail(null, "Error: " + ex.Message);
            }
            else
            {
                WriteWarning("Unable to read USB lock.");
                WriteWarning("Error: " + ex.Message);
            }
        }

        // In the summary, -1 shows as "no licenses installed" for the database and "lock not
        // found" for the device. For License.txt it shows "file not found", since an invalid
        // number there already ended the call.
        WriteSeparator();
        WriteMessage("Summary", true);
        WriteSeparator();
        WriteInfo("   License DB: ");
        if (databaseLockNumber != -1)
        {
            WriteInfo("      Lock number:   " + databaseLockNumber.ToString());
            WriteInfo("      License type: " + LicenseTypeFormatter.Format(databaseKind));
        }
        else
        {
            WriteInfo("      no licenses installed");
        }

        WriteInfo("   License.txt file: ");
        if (licenseFileLockNumber != -1)
        {
            WriteInfo("      Lock number:   " + licenseFileLockNumber.ToString());
            WriteInfo("      License type: " + LicenseTypeFormatter.Format(licenseFileKind));
        }
        else
        {
            WriteInfo("      file not found");
        }

        WriteInfo("   Lock device: ");
        if (lockNumber != -1)
        {
            WriteInfo("      Lock number: " + lockNumber.ToString());
        }
        else
        {
            WriteInfo("      lock not found");
        }

        // DriverFileInfo reads sx32w.dll details from appDirectory for display only. Version and
        // length are printed only when not empty, and the missing-file advice here does not stop
        // the method.
        DriverFileInfo dllInfo = new DriverFileInfo();
        dllInfo.Load(appDirectory);
        WriteSeparator();
        WriteInfo("   sx32w.dll");
        if (!string.IsNullOrEmpty(dllInfo.Version))
        {
            WriteInfo("      Version: " + dllInfo.Version);
        }
        if (!string.IsNullOrEmpty(dllInfo.Size))
        {
            WriteInfo("      Length: " + dllInfo.Size);
        }
        if (!dllInfo.Exists)
        {
            WriteSeparator();
            WriteDetail(null, "      The sx32w.dll file is missing from the directory from which this utility was launched.");
            WriteError("      1. Extract ALL files from the ZIP file to a temporary folder, then run the FixUtility.exe.");
            WriteError("      2. Ensure that the sx32w.dll file is in the same directory as this utility.");
            WriteError("           Directory: " + appDirectory);
        }

        // DriverChecker scans the installed driver and devices on its own, apart from DriverLock.
        // Its results are only printed.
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
            foreach (DriverEntry device in driverChecker.Devices)
            {
                // Falls back to DeviceName when Name is empty, and appends the version unless the
                // name already contains it. For example, Name "" with DeviceName "USB Key" and
                // Version "7.6" prints "USB Key 7.6", while a name of "USB Key 7.6" prints
                // unchanged.
                string deviceName = device.Name();
                if (string.IsNullOrEmpty(deviceName))
                {
                    deviceName = device.DeviceName();
                }
                if (!string.IsNullOrEmpty(deviceName)
                    && !string.IsNullOrEmpty(device.Version())
                    && !deviceName.Contains(device.Version()))
                {
                    deviceName = string.Format("{0} {1}", deviceName, device.Version());
                }
                WriteInfo(string.Format("{0}{1}", "            ", deviceName));
            }
        }
        WriteInfo(string.Format("{0}Detected lock:     {1}", "      ", driverChecker.LockDetected));
        WriteSeparator();

        // Skipped when the driver could not be created or reported a major version of 0, so
        // driverLock is never dereferenced while null.
        if (driverLock != null && driverLock.DriverMajor() > 0)
        {
            // An Outdated driver blocks the install.
            if (driverLock.CheckMinimumVersion() == DriverLock.VersionState.Outdated)
            {
                WriteDetail(null, "      This driver version is outdated and is no longer supported.");
                WriteError("      You must upgrade your Sentinel USB drivers before continuing...");
                return false;
            }
            // A Compatible result only adds an upgrade hint; the install still goes ahead.
            if (driverLock.CheckCurrentVersion() == DriverLock.VersionState.Compatible)
            {
                WriteError("      You may need to upgrade your Sentinel USB drivers...");
            }
        }
        else
        {
            WriteInfo("      Version: <unknown>");
        }

        WriteSeparator();
        // expectedLockNumber takes the first known value in this order: database, then
        // License.txt, then device. For example, database -1, file 1234 and device 5678 give 1234.
        int expectedLockNumber = -1;
        if (databaseLockNumber != -1)
        {
            expectedLockNumber = databaseLockNumber;
        }
        else if (licenseFileLockNumber != -1)
        {
            expectedLockNumber = licenseFileLockNumber;
        }
        else if (lockNumber != -1)
        {
            expectedLockNumber = lockNumber;
        }

        WriteSeparator();
        WriteMessage("Pre-Install Analysis...", true);
        bool compatible = false;
        // Every compatible case needs a known License.txt number, and each other source must
        // either be absent or match it. For example, database -1, device 1234 and file 1234 match
        // the second case; database 1000, device -1 and file 1234 match none.
        if (databaseLockNumber == -1 && lockNumber == -1 && licenseFileLockNumber != -1)
        {
            compatible = true;
        }
        else if (databaseLockNumber == -1 && lockNumber != -1 && licenseFileLockNumber != -1
            && lockNumber == licenseFileLockNumber)
        {
            compatible = true;
        }
        else if (databaseLockNumber != -1 && lockNumber == -1 && licenseFileLockNumber != -1
            && databaseLockNumber == licenseFileLockNumber)
        {
            compatible = true;
        }
        else if (databaseLockNumber != -1 && lockNumber != -1 && licenseFileLockNumber != -1
            && databaseLockNumber == licenseFileLockNumber && lockNumber == licenseFileLockNumber)
        {
            compatible = true;
        }

        if (compatible)
        {
            WriteInfo("No detected issues");
        }
        else
        {
            WriteDetail(null, "Unable to enter any license(s)");
            // The checks below are independent, so one run can print several causes: a missing
            // file, a wrong file and a wrong lock.
            if (licenseFileLockNumber == -1)
            {
                WriteDetail(null, "Missing the License.txt file");
                if (expectedLockNumber != -1)
                {
                    WriteError("   - Browse to the License.txt file for lock " + expectedLockNumber.ToString());
                }
                else
                {
                    WriteError("   - Browse to a License.txt file");
                }
            }

            // For example, database 1000 and file 1234 give expected 1000, so the user is told to
            // browse to the file for lock 1000.
            if (licenseFileLockNumber != -1 && expectedLockNumber != -1 && licenseFileLockNumber != expectedLockNumber)
            {
                WriteDetail(null, "Selected wrong License.txt file");
                WriteError("   - Browse to the the License.txt file for lock " + expectedLockNumber.ToString());
            }

            if (lockNumber != -1 && expectedLockNumber != -1 && lockNumber != expectedLockNumber)
            {
                WriteDetail(null, "Detected the wrong lock");
                WriteError("   - Remove all locks, or insert the lock for " + expectedLockNumber.ToString());
            }

            bool mismatch = false;
            string mismatchTitle = "";
            string mismatchMessage = "";
            // Only the first matching case below is used. Each case offers OK to delete the
            // database, and its message names both numbers and the lock to browse to.
            if (databaseLockNumber != -1 && lockNumber == -1 && licenseFileLockNumber != -1
                && databaseLockNumber != licenseFileLockNumber)
            {
                mismatch = true;
                mismatchTitle = "The License.txt file does not match the installed licenses";
                mismatchMessage = "The License.txt file does not match the installed license database file\n\tLicense database lock number:\t" + databaseLockNumber.ToString() + "\n\tLicense.txt lock number:\t\t" + licenseFileLockNumber.ToString() + "\n\nOptions:\n1. select OK to delete the existing license DB for lock " + databaseLockNumber.ToString() + ", \nthen retry and browse to the same License.txt file for lock " + licenseFileLockNumber.ToString() + ", or\n\n2. select CANCEL to quit this license update, \nthen retry and browse to the correct License.txt file for lock " + expectedLockNumber.ToString() + ".\n";
            }
            else if (databaseLockNumber != -1 && lockNumber != -1 && licenseFileLockNumber != -1
                && databaseLockNumber == lockNumber && lockNumber != licenseFileLockNumber)
            {
                mismatch = true;
                mismatchTitle = "The License.txt file does not match the installed licenses";
                mismatchMessage = "The installed license database file and detected lock match, and are for the same lock, BUT,\nthey do not match the license.txt file you are attempting to install.\n\tLicense database lock number:\t" + databaseLockNumber.ToString() + "\n\tLock number:\t\t" + lockNumber.ToString() + "\n\tLicense.txt lock number:\t\t" + licenseFileLockNumber.ToString() + "\n\nOptions:\n1. select OK to delete the existing license DB for lock " + databaseLockNumber.ToString() + ", and\nthen retry and browse to the same License.txt file for lock " + licenseFileLockNumber.ToString() + ", or\n\n2. select CANCEL to quit this license update,\nthen retry and browse to the correct License.txt file for lock " + expectedLockNumber.ToString() + ".\n";
            }
            else if (databaseLockNumber != -1 && lockNumber != -1 && licenseFileLockNumber != -1
                && databaseLockNumber != lockNumber && lockNumber == licenseFileLockNumber)
            {
                mismatch = true;
                mismatchTitle = "The License.txt file does not match the installed licenses";
                mismatchMessage = "The detected lock and License.txt match, and are for the same lock, BUT,\nthey do not match the installed license database file.\n\tLicense database lock number:\t" + databaseLockNumber.ToString() + "\n\tLock number:\t\t" + lockNumber.ToString() + "\n\tLicense.txt lock number:\t\t" + licenseFileLockNumber.ToString() + "\n\nOptions:\n1. select OK to delete the existing license DB for lock " + databaseLockNumber.ToString() + ", and\nthen retry and browse to the same License.txt file for lock " + licenseFileLockNumber.ToString() + ", or\n\n2. select CANCEL to quit this license update,\nthen retry and browse to the correct License.txt file for lock " + expectedLockNumber.ToString() + ".\n";
            }
            else if (databaseLockNumber != -1 && licenseFileLockNumber != -1 && databaseLockNumber == licenseFileLockNumber
                && licenseFile.GetKind() == LicenseKind.SUL && database.GetKind() == LicenseKind.MUL)
            {
                mismatch = true;
                mismatchTitle = "Unable to install SUL licenses into an MUL database";
                mismatchMessage = "Unable to install SUL license(s) into an MUL database\n\tLicense database lock number:\t" + databaseLockNumber.ToString() + " (" + database.FormatKind() + ")\n\tLicense.txt lock number:\t\t" + licenseFileLockNumber.ToString() + " (" + licenseFile.FormatKind() + ")\n\nOptions:\n1. select OK to delete the existing license DB for lock " + databaseLockNumber.ToString() + ", \nthen retry and browse to the same License.txt file for lock " + licenseFileLockNumber.ToString() + ", or\n\n2. select CANCEL to quit this license update, \nthen retry and browse to the correct License.txt file for lock " + expectedLockNumber.ToString() + ".\n";
            }
            else if (databaseLockNumber != -1 && licenseFileLockNumber != -1 && databaseLockNumber == licenseFileLockNumber
                && licenseFile.GetKind() == LicenseKind.MUL && database.GetKind() == LicenseKind.SUL)
            {
                mismatch = true;
                mismatchTitle = "Unable to install MUL licenses into an SUL database";
                mismatchMessage = "Unable to install MUL license(s) into an SUL database\n\tLicense database lock number:\t" + databaseLockNumber.ToString() + " (" + database.FormatKind() + ")\n\tLicense.txt lock number:\t\t" + licenseFileLockNumber.ToString() + " (" + licenseFile.FormatKind() + ")\n\nOptions:\n1. select OK to delete the existing license DB for lock " + databaseLockNumber.ToString() + ", \nthen retry and browse to the same License.txt file for lock " + licenseFileLockNumber.ToString() + ", or\n\n2. select CANCEL to quit this license update, \nthen retry and browse to the correct License.txt file for lock " + expectedLockNumber.ToString() + ".\n";
            }

            bool deleteDatabase = false;
            if (mismatch)
            {
                WriteSeparator();
                // The log copy replaces tabs with three spaces, while the dialog shows the message
                // with its tabs.
                WriteDetail(null, mismatchMessage.Replace("\t", "   "));
                WriteSeparator();
                // Cancel leaves the database in place and ends the update; OK moves on to deleting
                // it.
                if (MessageBox.Show(mismatchMessage, mismatchTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.Cancel)
                {
                    WriteInfo("User selected to not delete the license database");
                    return false;
                }
                deleteDatabase = true;
            }

            // Even when the deletion succeeds, compatible is still false, so the check below
            // returns false; the user must run the update again, as the dialog says.
            if (deleteDatabase && !DeleteDatabaseFiles())
            {
                WriteDetail(null, "Resolve all error(s), then try again...");
                return false;
            }
        }

        if (!compatible)
        {
            WriteDetail(null, "Unable to proceed until all errors are resolved. ");
            return false;
        }

        // Reached only when compatible holds. lockCustomerId, lockShipDate and lockNumber may
        // still be -1 when their reads failed or no lock was attached.
        return InstallLicenses(databasePath, licenseFile, expectedLockNumber, databaseLockNumber, lockNumber, lockCustomerId, lockShipDate);
    }
}
