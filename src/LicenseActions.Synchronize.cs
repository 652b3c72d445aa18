/*
 * Keeps a legacy and a migrated license database file, whose paths come from LicenseDatabaseFile,
 * holding the same content. ResolveLicenseConflict picks a direction from which files exist,
 * whether their text matches, and whether each probes as valid. When both are valid but differ in
 * kind or lock, the user chooses in a dialog. Copying over the legacy file goes through
 * SynchronizeDatabases, copying into the migrated folder through MigrateLegacyLicenses, and
 * matching kind and lock goes to MergeLicenses. Each of these paths first passes
 * CheckAdministratorRights, which tests account rights and UAC elevation, then waits until
 * conflicting applications are closed or the user cancels.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using static ConflictChecker;

public static partial class LicenseActions
{
    /// <summary>
    /// Returns true when nothing needs doing or the chosen copy or merge succeeds. Returns false
    /// when the user cancels, rights are lacking, both databases are invalid, or a step fails. The
    /// four existence cases are disjoint, so each outcome comes from exactly one branch.
    /// </summary>
    private static bool ResolveLicenseConflict()
    {
        bool bResult = true;
        string sLegacyFile = LicenseDatabaseFile.GetLegacyFile();
        string sMigratedFile = LicenseDatabaseFile.GetMigratedFile();
        bool bLegacyExists = File.Exists(sLegacyFile);
        bool bMigratedExists = File.Exists(sMigratedFile);

        // With neither file present there is nothing to reconcile, so the method succeeds without
        // touching folders or checking rights.
        if (!bLegacyExists && !bMigratedExists)
        {
            WriteSeparator();
            WriteInfo("   No installed licenses to synchronize");
            return true;
        }

        // This runs only once at least one file exists, and its failure aborts before any copy is
        // attempted.
        if (!MigrateLicenseFolder())
        {
            return false;
        }

        // Only the migrated file exists, so it is copied to the legacy path; false means the copy
        // is skipped if the databases compare equal.
        if (!bLegacyExists & bMigratedExists)
        {
            bResult = CheckAdministratorRights();
            if (!bResult)
            {
                return bResult;
            }
            bResult = SynchronizeDatabases(sMigratedFile, sLegacyFile, false);
            return bResult;
        }

        // Only the legacy file exists, so it is copied into the migrated folder, which is created
        // if missing.
        if (bLegacyExists && !bMigratedExists)
        {
            bResult = CheckAdministratorRights();
            if (!bResult)
            {
                return bResult;
            }
            bResult = MigrateLegacyLicenses(sLegacyFile, sMigratedFile);
            return bResult;
        }

        if (bLegacyExists && bMigratedExists)
        {
            WriteSeparator();
            WriteInfo("Detected migrated and legacy databases");
            string sLegacyText = File.ReadAllText(sLegacyFile);
            string sMigratedText = File.ReadAllText(sMigratedFile);
            // The false argument makes this a case-sensitive comparison of the whole text. Equal
            // files end the method with success and no rights check.
            if (string.Compare(sLegacyText, sMigratedText, false) == 0)
            {
                WriteSeparator();
                WriteInfo("   Databases are identical");
                return true;
            }

            WriteSeparator();
            WriteInfo("   Analyzing both databases");
            LicenseDatabaseFile oLegacy = new LicenseDatabaseFile(sLegacyFile);
            LicenseDatabaseFile oMigrated = new LicenseDatabaseFile(sMigratedFile);
            // Kind and lock start at Unknown and 0, so the messages below still have values if
            // ProbeDatabase leaves them unchanged.
            LicenseKind eLegacyKind = LicenseKind.Unknown;
            int iLegacyLock = 0;
            bool bLegacyValid = ProbeDatabase(oLegacy, ref eLegacyKind, ref iLegacyLock);
            LicenseKind eMigratedKind = LicenseKind.Unknown;
            int iMigratedLock = 0;
            bool bMigratedValid = ProbeDatabase(oMigrated, ref eMigratedKind, ref iMigratedLock);

            // With neither side valid there is no good source to copy from, so both databases are
            // left as they are and false is returned.
            if (!bLegacyValid && !bMigratedValid)
            {
                WriteSeparator();
                WriteInfo("   Legacy database appears to be invalid");
                WriteInfo("      CustID: " + iLegacyLock.ToString());
                WriteInfo("      License type: " + LicenseTypeFormatter.Format(eLegacyKind));
                WriteSeparator();
                WriteInfo("   Migrated database appears to be invalid");
                WriteInfo("      CustID: " + iMigratedLock.ToString());
                WriteInfo("      License type: " + LicenseTypeFormatter.Format(eMigratedKind));
                WriteSeparator();
                WriteInfo("   No licenses to migrate. Both databases appear to be invalid.");
                return false;
            }

            // Only the migrated side is valid, so it wins and overwrites the legacy file.
            if (!bLegacyValid && bMigratedValid)
            {
                WriteSeparator();
                WriteInfo("   Legacy database appears to be invalid");
                WriteInfo("      CustID: " + iLegacyLock.ToString());
                WriteInfo("      License type: " + LicenseTypeFormatter.Format(eLegacyKind));
                bResult = CheckAdministratorRights();
                if (!bResult)
                {
                    return bResult;
                }
                bResult = SynchronizeDatabases(sMigratedFile, sLegacyFile, false);
                return bResult;
            }

            // Only the legacy side is valid, so it wins and overwrites the migrated file.
            if (bLegacyValid && !bMigratedValid)
            {
                WriteSeparator();
                WriteInfo("   Migrated database appears to be invalid");
                WriteInfo("      CustID: " + iMigratedLock.ToString());
                WriteInfo("      License type: " + LicenseTypeFormatter.Format(eMigratedKind));
                bResult = CheckAdministratorRights();
                if (!bResult)
                {
                    return bResult;
                }
                bResult = MigrateLegacyLicenses(sLegacyFile, sMigratedFile);
                return bResult;
            }

            // Both are valid, and the same kind and lock mean the contents can be combined rather
            // than one replacing the other. The merge result stays in bResult and control falls
            // through to the prerequisite check.
            if (eLegacyKind == eMigratedKind && iLegacyLock == iMigratedLock)
            {
                WriteSeparator();
                WriteInfo("   User elected to synchronize databases");
                bResult = CheckAdministratorRights();
                if (bResult)
                {
                    bResult = MergeLicenses(sLegacyFile, sMigratedFile);
                }
            }
            else
            {
                WriteSeparator();
                WriteInfo("   Prompting user for guidance");
                WriteSeparator();
                WriteInfo("      Migrated licenses (for PSCAD 4.6 and better):");
                WriteInfo("         - " + LicenseTypeFormatter.Format(eMigratedKind) + " license(s) for lock " + iMigratedLock.ToString());
                WriteSeparator();
                WriteInfo("      Legacy licenses (for PSCAD V4, PSCAD 4.5 and earlier):");
                WriteInfo("         - " + LicenseTypeFormatter.Format(eLegacyKind) + " license(s) for lock " + iLegacyLock.ToString());

                // The same kind and lock figures written to the log above are repeated here for
                // the dialog text.
                StringBuilder oMessage = new StringBuilder();
                oMessage.AppendLine("The migrated and legacy license databases are incompatible.");
                oMessage.AppendLine();
                oMessage.AppendLine();
                oMessage.Append("Migrated licenses (for PSCAD 4.6 and better):");
                oMessage.AppendLine();
                oMessage.AppendFormat("   - {0} license(s) for lock {1}", LicenseTypeFormatter.Format(eMigratedKind), iMigratedLock);
                oMessage.AppendLine();
                oMessage.AppendLine();
                oMessage.Append("Legacy licenses (for PSCAD V4, PSCAD 4.5 and earlier):");
                oMessage.AppendLine();
                oMessage.AppendFormat("   - {0} license(s) for lock {1}", LicenseTypeFormatter.Format(eLegacyKind), iLegacyLock);
                oMessage.AppendLine();
                oMessage.AppendLine();
                oMessage.AppendLine();
                oMessage.AppendLine("Select which license database is to be used for ALL versions of PSCAD.");
                oMessage.AppendLine("Select 'Cancel' to cancel the license synchronization and quit.");

                // Yes maps to the migrated licenses, No to the legacy licenses, and Cancel quits,
                // matching the button texts and the closing lines of the message.
                MessageDialog oDialog = new MessageDialog
                {
                    Title = "License Synchronization Conflicts",
                    Message = oMessage.ToString(),
                    YesText = "Use Migrated licenses",
                    NoText = "Use Legacy licenses"
                };
                oDialog.ApplyTexts();
                DialogResult eChoice = oDialog.ShowDialog();

                // Cancelling returns false because, per the logged detail, licenses cannot be
                // installed or updated until the databases are synchronized.
                if (eChoice == DialogResult.Cancel)
                {
                    WriteSeparator();
                    WriteInfo("   User elected to cancel the required synchronization.");
                    WriteDetail(null, "      The license databases must be synchronized before any licenses can be installed or updated");
                    return false;
                }

                if (eChoice == DialogResult.Yes)
                {
                    WriteSeparator();
                    WriteInfo("   User elected to use the migrated licenses");
                    bResult = CheckAdministratorRights();
                    if (!bResult)
                    {
                        return bResult;
                    }
                    bResult = SynchronizeDatabases(sMigratedFile, sLegacyFile, false);
                    return bResult;
                }

                if (eChoice == DialogResult.No)
                {
                    WriteSeparator();
                    WriteInfo("   User elected to use the legacy licenses");
                    bResult = CheckAdministratorRights();
                    if (!bResult)
                    {
                        return bResult;
                    }
                    bResult = MigrateLegacyLicenses(sLegacyFile, sMigratedFile);
                    return bResult;
                }
            }
        }

        // Reached only from the both-exist branch, either after a merge or when the dialog returns
        // something other than Cancel, Yes or No. In that last case bResult is still its initial
        // true, and the call's own return value is not used.
        CheckLockLicensingPrerequisites();
        return bResult;
    }

    /// <summary>
    /// Returns false only when File.Exists reports the file missing. If the check throws, the empty
    /// catch falls through to true.
    /// </summary>
    public static bool CanAccessFile(string sFile)
    {
        try
        {
            if (!File.Exists(sFile))
            {
                return false;
            }
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Returns false only when both files exist and their text compares equal case-sensitively. A
    /// missing file or a read exception yields true, so callers go on to copy.
    /// </summary>
    public static bool AreDatabasesDifferent(string sSourceFile, string sTargetFile)
    {
        try
        {
            bool bSourceExists = File.Exists(sSourceFile);
            bool bTargetExists = File.Exists(sTargetFile);
            if (bSourceExists && bTargetExists)
            {
                string sSourceText = File.ReadAllText(sSourceFile);
                string sTargetText = File.ReadAllText(sTargetFile);
                if (string.Compare(sSourceText, sTargetText, false) == 0)
                {
                    return false;
                }
            }
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Account rights are checked first, then elevation, then running applications. Each failure
    /// shows a message box as well as logging.
    /// </summary>
    private static bool CheckAdministratorRights()
    {
        // Starts as insufficient. An administrator account clears it, and so does a power user
        // account when Elevation allows power users.
        bool bInsufficient = true;

        if (PrivilegeChecker.IsAdministrator())
        {
            bInsufficient = false;
        }

        if (Elevation.AllowsPowerUsers() && PrivilegeChecker.IsPowerUser())
        {
            bInsufficient = false;
        }

        if (bInsufficient)
        {
            string sPowerUser = Elevation.AllowsPowerUsers() ? " or Power User" : "";
            WriteDetail(null, "   You must be logged in as an Administrator" + sPowerUser);
            WriteDetail(null, "   to synchronize the license databases on this Windows platform.");
            MessageBox.Show("You must be logged in as an Administrator" + sPowerUser + " to synchronize the license databases on this Windows platform.", "Unable to proceed", MessageBoxButtons.OK);
            // With insufficient rights the method returns here only when IsElevated is set.
            // Otherwise it continues to the UAC check after showing the message.
            if (IsElevated)
            {
                return false;
            }
        }

        // With UAC on, an unelevated process fails regardless of account membership.
        if (Elevation.IsUacEnabled() && !Elevation.IsProcessElevated())
        {
            WriteDetail(null, "   This utility must be run with elevated rights");
            WriteDetail(null, "   to synchronize the license databases on this Windows platform.");
            MessageBox.Show("This utility must be run with elevated rights to synchronize the license databases on this Windows platform.", "Unable to proceed", MessageBoxButtons.OK);
            return false;
        }

        // These five application flags are what CheckConflicts is asked to look for on every pass.
        ConflictTargets eTargets = ConflictTargets.EnterLicense | ConflictTargets.FixTools | ConflictTargets.Pscad | ConflictTargets.LiveWire | ConflictTargets.ETran;
        // Each Retry re-runs the conflict check. The loop exits with true once none are found, or
        // with false when the user picks Cancel.
        while (true)
        {
            ConflictTargets eConflicts = ConflictChecker.CheckConflicts(eTargets, true);
            if (eConflicts == ConflictTargets.None)
            {
                return true;
            }

            WriteDetail(null, "   Unable to synchronize legacy and migrated databases until all conflicting applications are stopped");
            WriteError("   Stop all instances of the named program(s), then go Actions | Synchronize license databases.");
            string sAppDetails = ConflictChecker.BuildConflictMessage(eConflicts, "   - ");
            StringBuilder oUnsynchronizedMsg = new StringBuilder();
            oUnsynchronizedMsg.AppendLine("Unable to synchronize legacy and migrated databases until all conflicting applications are stopped");
            // When BuildConflictMessage returns null, the message is shown without the list of
            // programs.
            if (sAppDetails != null)
            {
                oUnsynchronizedMsg.Append(sAppDetails);
            }
            oUnsynchronizedMsg.AppendLine();
            oUnsynchronizedMsg.AppendLine("Stop the listed programs, then select Retry to try again, or");
            oUnsynchronizedMsg.AppendLine("Select Cancel to quit.");
            if (MessageBox.Show(oUnsynchronizedMsg.ToString(), "Unable to proceed", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Copies the source file over the target file. It returns false when the source is missing,
    /// rights fail under IsElevated, or the copy throws, and true when the files already match or
    /// the copy completes. bForce only changes how the progress line is written.
    /// </summary>
    public static bool SynchronizeDatabases(string sSourceFile, string sTargetFile, bool bForce)
    {
        string sProgressMessage = "Synchronizing migrated and legacy license databases";
        WriteSeparator();
        if (bForce)
        {
            WriteMessage(sProgressMessage, true);
        }
        else
        {
            WriteInfo("   " + sProgressMessage);
        }

        if (!CanAccessFile(sSourceFile))
        {
            WriteSeparator();
            WriteInfo("   No installed licenses to synchronize");
            return false;
        }

        // AreDatabasesDifferent returns false when both files exist with equal text, so a false
        // result here means there is nothing to copy and the method reports success.
        if (!AreDatabasesDifferent(sSourceFile, sTargetFile))
        {
            WriteSeparator();
            WriteInfo("   Databases are identical.");
            return true;
        }

        LicenseDatabaseFile.GetMigratedFolder();

        // Being public, the method checks rights itself as well. When rights are lacking it stops
        // only if IsElevated is set; otherwise it still attempts the copy.
        if (!CheckAdministratorRights())
        {
            WriteSeparator();
            WriteDetail(null, "   You must be logged in as an Administrator or Power User");
            WriteDetail(null, "   to copy PSCAD 4.6 licenses to the legacy folder on this Windows platform.");
            if (IsElevated)
            {
                return false;
            }
        }

        try
        {
            WriteSeparator();
            WriteInfo("   Copying license database file");
            WriteInfo(string.Format("      Source: {0}", sSourceFile));
            WriteInfo(string.Format("      Target: {0}", sTargetFile));
            // Overwrite is true, so an existing target is replaced in full rather than merged.
            File.Copy(sSourceFile, sTargetFile, true);
        }
        catch (Exception oErr)
        {
            WriteDetail(null, "   Unable to copy file");
            WriteDetail(null, string.Format("      {0}", oErr.Message));
            return false;
        }
        // Access is adjusted on both files only after a successful copy, since the catch above
        // returns first.
        EnsureFileAccess(sTargetFile);
        EnsureFileAccess(sSourceFile);
        WriteSeparator();
        WriteInfo("   Synchronization complete...");
        return true;
    }

    /// <summary>
    /// Copies the legacy source over the target after making sure the migrated folder exists.
    /// Unlike SynchronizeDatabases it does no equality or rights check of its own, relying on its
    /// callers in ResolveLicenseConflict to have passed CheckAdministratorRights.
    /// </summary>
    private static bool MigrateLegacyLicenses(string sSourceFile, string sTargetFile)
    {
        WriteSeparator();
        WriteInfo("   Migrating PSCAD legacy licenses to PSCAD 4.6 licenses");
        string sFolder = LicenseDatabaseFile.GetMigratedFolder();
        try
        {
            if (!Directory.Exists(sFolder))
            {
                WriteSeparator();
                WriteInfo("   Creating folder: " + sFolder);
                // CreateDirectory also creates any missing parent folders. A failure here stops
                // the method before the copy is tried.
                Directory.CreateDirectory(sFolder);
            }
        }
        catch (Exception oErr)
        {
            WriteDetail(null, "   Unable to create required folder");
            WriteDetail(null, string.Format("      {0}", oErr.Message));
            return false;
        }

        try
        {
            WriteSeparator();
            WriteInfo("   Copying license database file");
            WriteInfo(string.Format("      Source: {0}", sSourceFile));
            WriteInfo(string.Format("      Target: {0}", sTargetFile));
            // The target is overwritten if present. Any exception is logged and turns into a false
            // result.
            File.Copy(sSourceFile, sTargetFile, true);
        }
        catch (Exception oErr)
        {
            WriteDetail(null, "   Unable to copy file");
            WriteDetail(null, string.Format("      {0}", oErr.Message));
            return false;
        }
        // Access on both files is set only once the copy has succeeded.
        EnsureFileAccess(sSourceFile);
        EnsureFileAccess(sTargetFile);
        WriteSeparator();
        WriteInfo("   Synchronization complete...");
        return true;
    }
}
