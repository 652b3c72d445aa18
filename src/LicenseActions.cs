/*
 * Logs diagnostic details about a DLL beside the executable and about the USB lock driver, and
 * guides the user through importing an lmgr-hvdc license database. The import runs as a gated
 * sequence: a tamper check, a privilege check, a retry loop until conflicting programs are closed,
 * folder migration, file selection and validation, and a confirmation prompt. Only after all of
 * these does it delete the existing databases, copy the chosen file into the migrated location and
 * hand off to ResolveLicenseConflict. Any failure or cancellation along the way logs a message and
 * returns false. Every step reports through the shared Write helpers.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.IO;
using static ConflictChecker;

public static partial class LicenseActions
{
    /// <summary>
    /// Holds the folder of the last file the user picked. It is null until the first import, then
    /// seeded from appDirectory and replaced by the selected file's folder after a successful pick.
    /// </summary>
    private static string lastImportDirectory;
    private static string defaultImportDirectory;
    private static string appDirectory;

    private static readonly Boolean IsElevated;
    private static readonly string ServiceName;
    private static readonly string ServiceDisplayName;
    private static ChangeHandler ChangeHandlers;
    [NonSerialized]
    internal static string StatusText;

    /// <summary>
    /// Writes a diagnostic report in separator-delimited sections. Every failure is logged rather
    /// than thrown, so the report always ends with a separator.
    /// </summary>
    public static void LogLockDriverInfo()
    {
        // Stays null unless the DLL's version resource can be read.
        Version version = null;

        WriteSeparator();

        WriteInfo("Attempting to get lock and driver information");
        try
        {
            WriteSeparator();
            WriteInfo("   DLL information...");

            // The DLL is looked up only in the folder of the running executable, not on the search
            // path.
            String filename = Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), "sx32w.dll");

            if (File.Exists(filename))
            {
                // Each probe has its own empty catch, so a failure to read the version still lets
                // the file length be reported.
                try
                {
                    FileVersionInfo fileinfo = FileVersionInfo.GetVersionInfo(filename);
                    if (fileinfo != null)
                    {
                        // Builds a four-part version from the file's major, minor, build and
                        // private parts, so a DLL with parts 7, 1, 0 and 12 is logged as 7.1.0.12.
                        version = new Version(fileinfo.FileMajorPart, fileinfo.FileMinorPart, fileinfo.FileBuildPart, fileinfo.FilePrivatePart);
                        WriteInfo(String.Format("{0}File version: {1}", "      ", version));
                    }
                }
                catch
                {
                }

                try
                {
                    FileInfo info = new FileInfo(filename);
                    if (info != null)
                    {
                        WriteInfo(String.Format("{0}File length: {1:N0}", "      ", info.Length));
                    }
                }
                catch
                {
                }
            }
        }
        catch (Exception exception)
        {
            WriteDetail(null, "      " + exception.Message);
        }

        DriverLock sentinel = null;

        try
        {
            int stage = 0;
            UInt32 result = 0;

            WriteSeparator();
            WriteInfo("   Detecting lock...");

            Boolean found = false;
            sentinel = new DriverLock();

            // A non-zero result is logged along with the last completed stage, but detection goes
            // on, so the driver version and terminal-services support are still reported.
            result = sentinel.Initialize(out stage);
            if (result != 0)
            {
                WriteDetail(null, String.Format("{0}Unable to initialize driver interface due to error {1}. {2}. Last stage completed: {3}",
                    "      ", result, DriverLock.GetErrorMessage(result), stage));
            }

            // A driver major version of zero is the case for an unknown driver version; any other
            // value counts as detected.
            if (sentinel.DriverMajor() != 0)
            {
                WriteInfo(String.Format("{0}Sentinel USB driver version: {1}.{2}.{3}", "      ", sentinel.DriverMajor(), sentinel.DriverMinor(), sentinel.DriverBuild()));
                found = true;
            }
            else
            {
                WriteInfo(String.Format("{0}Sentinel USB driver version: <unknown>", "      "));
            }

            if (DriverLock.SupportsTerminalServices())
            {
                WriteInfo("      Licensing under terminal services is supported");
            }
            else
            {
                WriteWarning("      Licensing under terminal services is not supported");
            }

            if (found)
            {
                WriteInfo("      Detected");
            }

            // Minus one marks a value that could not be read, since either read may throw
            // independently of the other.
            int lockNumber = -1;
            int customerId = -1;

            WriteSeparator();
            WriteInfo("   Reading lock...");

            try
            {
                customerId = (int)sentinel.ReadCustomerId();
            }
            catch (Exception exception)
            {
                WriteDetail(null, String.Format("{0}Unable to detect any USB lock. {1}", "      ", exception.Message));
            }

            try
            {
                lockNumber = (int)sentinel.ReadLockNumber();
            }
            catch (BadImageFormatException exception)
            {
                WriteDetail(null, String.Format("{0}Unable to read USB lock. {1}", "      ", exception.Message));
            }
            catch (Exception exception)
            {
                WriteDetail(null, String.Format("{0}Unable to read USB lock. {1}", "      ", exception.Message));
            }

            // Prints the pair when at least one value was read. If only the customer id 42 is
            // read, the line shows "-1 - 42".
            if (lockNumber != -1 || customerId != -1)
            {
                WriteInfo(String.Format("{0}Lock number:  {1} - {2}", "      ", lockNumber, customerId));
            }
        }
        catch (BadImageFormatException exception)
        {
            WriteDetail(null, String.Format("{0}Unable to read USB lock. {1}", "      ", exception.Message));
        }
        catch (Exception exception)
        {
            WriteDetail(null, String.Format("{0}Unable to read USB lock. {1}", "      ", exception.Message));
        }
        finally
        {
            WriteSeparator();
        }
    }

    /// <summary>
    /// Returns true only when the import passes every check and the final database synchronisation
    /// reports success. Every earlier exit returns false, except the tamper check, which throws.
    /// </summary>
    public static Boolean ImportLicenseDatabase()
    {
        Boolean denied;
        String filename;
        Int32 lockNumber;
        LicenseDatabaseFile database;
        String[] entries;
        Boolean legacyExists;
        Int32 legacyLock;
        Boolean migratedExists;
        Int32 migratedLock;
        LicenseDatabase legacy;
        LicenseDatabase migrated;
        ConflictTargets targets;
        ConflictTargets conflicts;
        String suffix;
        String message;
        StringBuilder notice;
        StringBuilder builder;
        String title;

        // When tampering has been flagged, only an authorized machine may continue; any other
        // machine gets an InvalidOperationException instead of a false result.
        if (LicenseUpdateForm.TamperDetected)
        {
            if (!IsAuthorizedMachine())
            {
                throw new InvalidOperationException();
            }
        }

        WriteSeparator();
        WriteMessage("Attempting to import an existing license database file (lmgr-hvdc)", true);
        WriteSeparator();

        // Starts out denied. Administrators are always cleared, and Power Users are cleared only
        // when Elevation allows them.
        denied = true;
        if (PrivilegeChecker.IsAdministrator())
        {
            denied = false;
        }

        if (Elevation.AllowsPowerUsers() && PrivilegeChecker.IsPowerUser())
        {
            denied = false;
        }

        if (denied)
        {
            suffix = Elevation.AllowsPowerUsers() ? " or Power User" : "";
            WriteDetail(null, "You must be logged in as an Administrator" + suffix);
            WriteDetail(null, "to import and use a license database file (lmgr-hvdc).");

            // A denied user who is already elevated stops here with false. A user who is not
            // elevated continues past the messages.
            if (IsElevated)
            {
                return false;
            }
        }

        // Lists the applications that must not be running while licenses are replaced.
        targets = ConflictTargets.EnterLicense | ConflictTargets.FixTools | ConflictTargets.Pscad | ConflictTargets.LiveWire | ConflictTargets.ETran;

        // Repeats the conflict check until nothing conflicts or the user picks Cancel, so Retry
        // re-checks after the user closes the listed programs.
        while (true)
        {
            conflicts = ConflictChecker.CheckConflicts(targets, true);
            if (conflicts == ConflictTargets.None)
            {
                break;
            }

            WriteDetail(null, "   Unable to enter license(s) until all conflicting applications are stopped");
            WriteError("   Stop all instances of the named program(s), then go Actions | Enter license keys...");
            WriteSeparator();

            message = ConflictChecker.BuildConflictMessage(conflicts, "   - ");
            notice = new StringBuilder();
            notice.AppendLine("Unable to enter license(s) until all conflicting applications are stopped");
            // The conflict list is appended only when BuildConflictMessage returns text; a null
            // result leaves just the header and the instructions.
            if (message != null)
            {
                notice.Append(message);
            }

            notice.AppendLine();
            notice.AppendLine("Stop the listed programs, then select Retry to try again, or");
            notice.AppendLine("Select Cancel to quit.");

            if (MessageBox.Show(notice.ToString(), "Unable to proceed", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
            {
                return false;
            }
        }

        WriteSeparator();

        // The license folder must be migrated successfully before a file is chosen, because the
        // import later writes into the migrated location.
        if (!MigrateLicenseFolder())
        {
            return false;
        }

        WriteSeparator();
        WriteInfo("Browse to and select the lmgr-hvdc license database file to import...");

        filename = null;

        try
        {
            if (lastImportDirectory == null)
            {
                lastImportDirectory = appDirectory;
            }

            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                DialogResult result;
                dialog.Title = "Select the lmgr-hvdc  file to import...";
                dialog.InitialDirectory = defaultImportDirectory;
                dialog.Filter = "database files (*.*)|*.*";
                dialog.AddExtension = true;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.Multiselect = false;

                result = dialog.ShowDialog();

                // Cancel logs a warning and exits. Any result other than Cancel or OK leaves
                // filename null, which the empty check below reports.
                if (result == DialogResult.Cancel)
                {
                    WriteWarning("   User cancelled the file selection dialog.");
                    return false;
                }

                if (result == DialogResult.OK)
                {
                    filename = dialog.FileName;

                    WriteInfo(String.Format("{0}Selected: {1}", "   ", filename));

                    // Remembers the chosen folder for the next import.
                    lastImportDirectory = Path.GetDirectoryName(filename);
                }
            }
        }
        catch (Exception exception)
        {
            WriteDetail(null, "   Unable to select a lmg-hvdc file.");
            WriteDetail(null, "   " + exception.Message);
            return false;
        }

        if (filename != null)
        {
            // Trimming means a name made only of whitespace becomes empty and is rejected below as
            // no selection.
            filename = filename.Trim();
        }

        if (String.IsNullOrEmpty(filename))
        {
            WriteDetail(null, "   No file was selected.");
            return false;
        }

        WriteInfo("   Selected: " + filename);

        // Rejects characters that are invalid anywhere in a path, then those invalid in the final
        // file name, before the filesystem is touched.
        if (filename.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        {
            WriteDetail(null, "   An invalid path was entered.");
            WriteDetail(null, "File: " + filename);
            return false;
        }

        if (Path.GetFileName(filename).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            WriteDetail(null, "   An invalid filename was entered.");
            WriteDetail(null, "   File: " + filename);
            return false;
        }

        if (!File.Exists(filename))
        {
            WriteDetail(null, "   File does not exist");
            WriteDetail(null, "   File: " + filename);
            return false;
        }

        lockNumber = -1;
        database = new LicenseDatabaseFile(filename);

        // The steps run in order: read the raw lines, reject an empty file, validate the lines,
        // then parse and verify before asking for the lock number. IsValid failures return without
        // a message of their own here.
        entries = database.ReadLines();
        if (LicenseBase.IsEmpty(entries))
        {
            WriteDetail(null, "Specified lmgr-hvdc file is empty. No licenses in database.");
            return false;
        }

        if (!LicenseBase.IsValid(entries))
        {
            return false;
        }

        database.Parse(entries);
        database.Verify();
        lockNumber = database.LockNumber();

        // A negative lock number and a zero lock number get separate messages, but both abort the
        // import. Only positive values go on.
        if (lockNumber < 0)
        {
            WriteDetail(null, "The lock number of the specified lmgr-hvdc database file is invalid. File may be corrupt or the wrong file was selected.");
            return false;
        }

        if (lockNumber == 0)
        {
            WriteDetail(null, "Unable to determine the lock number of the specified database file. File may be corrupt or the wrong file was selected.");
            return false;
        }

        // An existing file counts as installed only if loading it yields more than zero entries.
        // An empty or unreadable legacy or migrated database is treated as absent in the prompt.
        legacyExists = File.Exists(LicenseDatabaseFile.GetLegacyFile());
        legacyLock = -1;

        if (legacyExists)
        {
            legacy = new LicenseDatabase(LicenseDatabaseFile.GetLegacyFile());
            if (legacy.Load(true, false) > 0)
            {
                legacyLock = legacy.GetLockNumber();
            }
            else
            {
                legacyExists = false;
            }
        }

        migratedExists = File.Exists(LicenseDatabaseFile.GetMigratedFile());
        migratedLock = -1;

        if (migratedExists)
        {
            migrated = new LicenseDatabase(LicenseDatabaseFile.GetMigratedFile());
            if (migrated.Load(true, false) > 0)
            {
                migratedLock = migrated.GetLockNumber();
            }
            else
            {
                migratedExists = false;
            }
        }

        // Builds one of four prompts, depending on which of the two databases hold licenses. The
        // catch turns a failure to build or show the dialog into a false return.
        try
        {
            builder = new StringBuilder();

            if (!legacyExists && !migratedExists)
            {
                builder.AppendLine("This machine has no licenses currently installed");
                builder.AppendLine();
                builder.AppendFormat("Import and use the selected database file for lock {0}?", lockNumber);
                builder.AppendLine();
            }
            else
            {
                if (legacyExists && !migratedExists)
                {
                    builder.AppendFormat("This machine currently has licenses for lock {0} only in the legacy folder which is only used by PSCAD versions 4.2.1 to 4.5.4", legacyLock);
                }
                else if (!legacyExists && migratedExists)
                {
                    builder.AppendFormat("This machine currently has licenses for lock {0} only in the new migrated license folder which is only used by PSCAD versions 4.5.4 and better.", migratedLock);
                }
                else
                {
                    builder.AppendFormat("This machine currently has licenses for lock {0} in the legacy and new migrated license folders which can be used to license ALL versions of PSCAD.", migratedLock);
                }

                builder.AppendLine();
                builder.AppendLine();
                builder.AppendFormat("If you import the selected database file for lock {0}, the existing licenses will be replaced by the imported licenses.", lockNumber);
                builder.AppendLine();
            }

            builder.AppendLine();
            builder.AppendLine("Select OK to proceed with the import");
            builder.AppendLine("Select CANCEL to quit the import");

            title = "Import existing database";

            if (MessageBox.Show(builder.ToString(), title, MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                WriteWarning("   User cancelled database import");
                return false;
            }
        }
        catch (Exception exception)
        {
            WriteDetail(null, "   Failed to confirm the import");
            WriteDetail(null, "   " + exception.Message);
            return false;
        }

        // Existing databases are removed first because File.Copy without an overwrite flag throws
        // when the destination file already exists.
        if (!DeleteDatabaseFiles())
        {
            WriteDetail(null, "   Unable to proceed");
            return false;
        }

        try
        {
            WriteSeparator();
            WriteInfo("Copying new database to migrated database folder");
            // Only the migrated location receives the imported file; the legacy copy is left to
            // the synchronisation step that follows.
            File.Copy(filename, LicenseDatabaseFile.GetMigratedFile());
            WriteInfo("   Done");
        }
        catch (Exception exception)
        {
            WriteDetail(null, "   " + exception.Message);
            return false;
        }

        WriteSeparator();
        WriteMessage("Synchronizing license databases", true);
        // The overall result is whatever the synchronisation between the legacy and migrated
        // databases returns.
        return ResolveLicenseConflict();
    }
}
