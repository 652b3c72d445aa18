/*
 * Manages the license database files and the machine state around them: merging a legacy database
 * into the migrated one, probing a database's contents, granting world write access to a file,
 * deleting both databases after confirmation, and checking a runtime prerequisite for lock-based
 * licensing. Progress and errors go through the shared Write* logging helpers. User decisions come
 * from modal message boxes, so the deletion and prerequisite paths need a thread that can show
 * dialogs. DeleteLicenseDatabases stops the License Manager service, named by the static
 * constructor, before examining or deleting files. Changed subscribers live in the shared
 * ChangeHandlers field, which is updated without locks.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

public static partial class LicenseActions
{
    #region Private

    #region Member Functions
    /// <summary>
    /// Loads the migrated database as the target and the legacy one as the source, merges source
    /// into target, saves the target, then synchronizes the two files. A legacy file that loads no
    /// items ends with false, and the migrated file is left unsaved. The do/while(false) lets each
    /// check leave by break to the single return, and any exception is logged and gives false.
    /// </summary>
    private static bool MergeLicenses( string file_in_legacy, string file_out_migrated )
    {
        bool ret_val;
        LicenseDatabase cur_database, merge_database;
        int count_items;

        ret_val = false;

        WriteSeparator();
        WriteInfo( "Merging migrated and legacy license databases" );

        try
        {
            cur_database = null;
            merge_database = null;

            do
            {
                cur_database = new LicenseDatabase( file_out_migrated );
                cur_database.Load( true, true );

                WriteSeparator();
                WriteInfo( "Merging licenses from: " + file_in_legacy );

                WriteSeparator();
                merge_database = new LicenseDatabase( file_in_legacy );
                count_items = merge_database.Load( true, true );

                if ( count_items <= 0 )
                    break;

                ret_val = true;

                if ( !cur_database.MergeFrom( merge_database, true, true ) )
                    break;

                WriteSeparator();
                WriteInfo( "Saving merged licenses to: " + file_out_migrated );

                WriteSeparator();
                cur_database.Save();

                // The final result comes from synchronizing the saved migrated file with the
                // legacy path, so a merge that saved but then failed to sync still reports false.
                ret_val = SynchronizeDatabases( file_out_migrated, file_in_legacy, false );

            } while ( false );

        }
        catch ( Exception e )
        {
            WriteDetail( null, "   Error: " + e.Message );
            ret_val = false;
        }

        return ret_val;
    }

    /// <summary>
    /// Returns true only when the file exists, is not empty, passes LicenseBase validation, parses
    /// to at least one item and has a known kind; kind and lock_number are filled along the way.
    /// Any exception is swallowed and gives false.
    /// </summary>
    private static bool ProbeDatabase( LicenseDatabaseFile database, ref LicenseKind kind, ref int lock_number )
    {
        bool ret;
        string[] file_text;
        int count_items;

        ret = false;

        // Outputs are reset first so every false return leaves kind Unknown and lock 0, unless
        // parsing set them before a later check failed.
        kind = LicenseKind.Unknown;
        lock_number = 0;

        try
        {
            do
            {
                if ( database == null )
                    break;

                if ( !database.Exists() )
                    break;

                file_text = database.ReadLines();

                if ( LicenseBase.IsEmpty( file_text ) )
                    break;

                if ( !LicenseBase.IsValid( file_text ) )
                    break;

                database.Parse( file_text );
                kind = database.GetKind();
                lock_number = database.LockNumber();
                count_items = database.GetCount();

                if ( count_items <= 0 )
                    break;

                // A file with items but an unknown kind still returns false, while lock_number
                // keeps the value already parsed.
                if ( kind == LicenseKind.Unknown )
                    break;

                ret = true;

            } while ( false );
        }
        catch
        {
        }

        return ret;
    }

    /// <summary>
    /// Writes only the log header for a permission change, and does not change any permissions.
    /// EnsureFileAccess calls it once per run so the header comes before any detail or error line.
    /// </summary>
    private static void ApplyEveryoneAccess( string file )
    {
        WriteSeparator();
        WriteInfo( "   Applying 'Everyone' permissions to file" );
        WriteInfo( "      File: " + file );
    }

    /// <summary>
    /// Returns true when an Allow rule for Everyone already carries a write bit, or once a
    /// full-control rule for the world SID has been written. A missing file or any exception
    /// returns false. header_logged keeps the catch block from writing the header a second time.
    /// </summary>
    private static bool EnsureFileAccess( string file )
    {
        bool header_logged;
        bool has_access;
        FileSystemAccessRule everyone_rule;
        AccessControlSections sections;
        FileSecurity security;
        AuthorizationRuleCollection rules;

        header_logged = false;

        try
        {
            if ( !File.Exists( file ) )
            {
                ApplyEveryoneAccess( file );
                WriteDetail( null, "      File does not exist" );
                return false;
            }

            everyone_rule = new FileSystemAccessRule( new SecurityIdentifier( WellKnownSidType.WorldSid, null ), FileSystemRights.FullControl, AccessControlType.Allow );
            sections = AccessControlSections.Access;
            security = File.GetAccessControl( file, sections );
            // Inherited rules are included, and identities are requested as NTAccount names; the
            // loop accepts either the SID string form or the name Everyone, compared
            // case-insensitively.
            rules = security.GetAccessRules( true, true, typeof( NTAccount ) );

            has_access = false;

            foreach ( FileSystemAccessRule rule in rules )
            {
                string identity = rule.IdentityReference.Value;

                if ( string.IsNullOrEmpty( identity ) )
                    continue;

                if ( string.Compare( identity, "S-1-1-0", true ) != 0 && string.Compare( identity, "Everyone", true ) != 0 )
                    continue;

                if ( rule.AccessControlType != AccessControlType.Allow )
                    continue;

                // Any overlap with the Write bits counts. For example, an Everyone rule granting
                // only ReadAndExecute leaves has_access false, so full control is added.
                if ( ( rule.FileSystemRights & FileSystemRights.Write ) != 0 )
                    has_access = true;
            }

            if ( !has_access )
            {
                ApplyEveryoneAccess( file );
                header_logged = true;

                // The rule is added to the access section read earlier, and SetAccessControl
                // writes that section back to the file.
                security.AddAccessRule( everyone_rule );
                File.SetAccessControl( file, security );

                security = File.GetAccessControl( file, sections );
                security.GetAccessRules( true, true, typeof( NTAccount ) );

                WriteInfo( "      Done" );
            }

            return true;
        }
        catch ( Exception e )
        {
            if ( !header_logged )
                ApplyEveryoneAccess( file );

            WriteDetail( null, "      " + e.Message );
            return false;
        }
    }
    #endregion

    #region Member Data - Constants
    /// <summary>
    /// appDirectory is set from the running executable's folder; the service name and display name
    /// are passed to ServiceControl.
    /// </summary>
    static LicenseActions()
    {
        lastImportDirectory = null;
        defaultImportDirectory = null;
        appDirectory = null;
        IsElevated = true;
        ServiceName = "lmgrd-hvdc";
        ServiceDisplayName = "HVDC License Manager";
        // GetDirectoryName strips the file name from the executable's full path, leaving its
        // folder.
        appDirectory = Path.GetDirectoryName( Application.ExecutablePath );
    }
    #endregion

    #endregion

    #region Public

    #region Static Member Functions
    /// <summary>
    /// Stops the service and, unless both databases are already gone, asks for confirmation and
    /// deletes them through DeleteDatabaseFiles, whose result is not used. A break inside the
    /// do/while(false) ends the flow at either the already-deleted notice or a Cancel.
    /// </summary>
    public static void DeleteLicenseDatabases(  )
    {
        do
        {
            string file_in_legacy, file_out_migrated;

            WriteSeparator();
            WriteMessage( "Ensuring that the License Manager is stopped", true );
            ServiceControl.Stop( ServiceName, ServiceDisplayName, false );

            file_in_legacy = LicenseDatabaseFile.GetLegacyFile();
            file_out_migrated = LicenseDatabaseFile.GetMigratedFile();

            // The nested ifs show the notice only when both files are missing; if either exists,
            // control falls through to the confirmation dialog.
            if ( !File.Exists(file_in_legacy) )
                if ( !File.Exists(file_out_migrated) )
                {
                    WriteSeparator();
                    WriteMessage( "Deleting migrated and legacy license databases", true );
                    WriteSeparator();
                    WriteInfo( "   Databases have been previously deleted" );
                    MessageBox.Show( "License databases have been deleted previously", "Notice", MessageBoxButtons.OK );
                    break;
                }

            {
                StringBuilder message;

                message = new StringBuilder();

                message.AppendLine( "Deleting the legacy and migrated license databases on this machine" );
                message.AppendLine( "- will prevent all versions of PSCAD from self-licensing using a lock," );
                message.AppendLine( "- will prevent any License Manager from licensing PSCAD clients." );
                message.AppendLine();
                message.AppendLine( "If you delete the databases and then want this machine to license PSCAD, you will need to re-install your licenses." );
                message.AppendLine();
                message.AppendLine();
                message.AppendLine( "Select OK to delete all license databases," );
                message.AppendLine( "Select Cancel to leave all license databases on the machine." );

                // Any answer other than OK, including closing the dialog, leaves both files in
                // place.
                if (
                    DialogResult.OK
                    !=
                    MessageBox.Show( message.ToString(), "Confirm Action", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning )
                    )
                    break;
            }

            DeleteDatabaseFiles();

        } while ( false );
    }

    /// <summary>
    /// Deletes the legacy file, then the migrated one, each in its own block so a failure on the
    /// first does not stop the second. An already-absent file is logged but is not an error, while
    /// an empty path or a thrown exception each add one to error_count. For example, an empty
    /// legacy path plus a migrated file that cannot be deleted gives error_count 2 and returns
    /// false.
    /// </summary>
    public static bool DeleteDatabaseFiles()
    {
        int error_count;

        string file_in_legacy, file_out_migrated;

        error_count = 0;

        WriteSeparator();
        WriteMessage( "Deleting migrated and legacy license databases", true );

        file_in_legacy = LicenseDatabaseFile.GetLegacyFile();
        file_out_migrated = LicenseDatabaseFile.GetMigratedFile();


        WriteSeparator();
        WriteInfo( "Legacy database" );

        if ( string.IsNullOrEmpty(file_in_legacy) )
        {
            ++error_count;
            WriteDetail( null, "   File not specified." );
        }
        else
        try
        {
            WriteInfo( "   File: " + file_in_legacy );

            if ( File.Exists(file_in_legacy) )
            {
                WriteInfo( "   Deleting file" );
                File.Delete(file_in_legacy);
            }
            else
                WriteInfo( "   Deleted previously" );
        }
        catch ( Exception e )
        {
            ++error_count;
            WriteDetail( null, "      " + e.Message );
        }

        WriteSeparator();
        WriteInfo( "Migrated database" );

        if ( string.IsNullOrEmpty( file_out_migrated ) )
        {
            ++error_count;
            WriteDetail( null, "   File not specified." );
        }
        else
        try
        {
            WriteInfo( "   File: " + file_out_migrated );

            if ( File.Exists(file_out_migrated) )
            {
                WriteInfo( "   Deleting file" );
                File.Delete(file_out_migrated);
            }
            else
                WriteInfo( "   Deleted previously" );
        }
        catch ( Exception e )
        {
            ++error_count;
            WriteDetail( null, "      " + e.Message );
        }

        return error_count == 0;
    }

    /// <summary>
    /// Returns true when either the machine name or the user's domain name equals authorized_name,
    /// ignoring case; otherwise, or on any exception, it returns false.
    /// </summary>
    public static bool IsAuthorizedMachine()
    {
        try
        {
            string authorized_name;
            string machine_name;
            string domain_name;

            authorized_name = "CONTOSO_0000001";
            machine_name = null;

            try
            {
                // Each environment read has its own guard, so a failure on one still lets the
                // other be compared; on failure machine_name stays null and domain_name stays
                // empty.
                machine_name = Environment.MachineName;
            }
            catch
            {
            }

            domain_name = "";

            try
            {
                domain_name = Environment.UserDomainName;
            }
            catch
            {
            }

            // string.Compare ranks null below every string, so a null machine_name never matches.
            if ( string.Compare( machine_name, authorized_name, true ) == 0 )
                return true;

            if ( string.Compare( domain_name, authorized_name, true ) == 0 )
                return true;
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    /// Returns true when the lock runtime already resolves, or when TryResolve reports false, in
    /// which case a warning is shown and the caller carries on. Returns false only after a download
    /// has started, so the caller stops until the user installs the package and reruns the
    /// function.
    /// </summary>
    public static bool CheckLockLicensingPrerequisites()
    {
        Product product;
        StringBuilder message;

        WriteSeparator();

        product = Product.LockRuntime;
        if ( ResolverHost.CanResolve( product ) )
            return true;

        message = new StringBuilder();
        message.AppendLine( "In order to use lock-based licensing on this machine," );
        message.Append( "the following needs to be installed on this machine:" );
        message.AppendLine();
        message.AppendLine();
        message.AppendFormat( "  {0}, or better", RedistributableExtensions.ToDisplayName( product ) );
        message.AppendLine();

        // The dialog text built above and the package's download URL are handed to
        // DownloadResolver, which decides whether a download starts.
        if ( !new DownloadResolver( message.ToString(), VcRedistChecker.GetDownloadUrl( product ) ).TryResolve() )
        {
            MessageBox.Show( string.Format( "Lock-based licensing will most likely not work on this machine unless the following is installed\n\n   {0}", RedistributableExtensions.ToDisplayName( product ) ), "Warning" );
            return true;
        }

        WriteInfo( "Started download of " + VcRedistChecker.GetPackageName( product ) );
        MessageBox.Show( "1. Install the downloaded redistributable\n2. Re-do the current utility function", "Required actions" );
        return false;
    }
    #endregion

    #region Events
    /// <summary>
    /// Subscribing and unsubscribing update ChangeHandlers with a compare-and-swap loop, so
    /// concurrent callers do not lose each other's handlers and no lock is taken.
    /// </summary>
    public static event ChangeHandler Changed
    {
        add
        {
            ChangeHandler current, previous, combined;

            current = ChangeHandlers;
            do
            {
                previous = current;
                combined = (ChangeHandler)Delegate.Combine( previous, value );
                // Delegates are immutable, so each change builds a new chain and publishes it only
                // if ChangeHandlers still holds the value read; otherwise another thread got in
                // first and the loop retries with the newer chain.
                current = Interlocked.CompareExchange( ref ChangeHandlers, combined, previous );
            } while ( current != previous );
        }
        remove
        {
            ChangeHandler current, previous, reduced;

            current = ChangeHandlers;
            do
            {
                previous = current;
                // Delegate.Remove returns the chain unchanged when value is not in it, and returns
                // null when the last handler is removed, so ChangeHandlers can become null.
                reduced = (ChangeHandler)Delegate.Remove( previous, value );
                current = Interlocked.CompareExchange( ref ChangeHandlers, reduced, previous );
            } while ( current != previous );
        }
    }
    #endregion

    #endregion
}
