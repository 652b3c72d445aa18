/*
 * Installs the lines of a license file into a license database, then saves the database and
 * restarts a service when anything changed. InstallLicenses reads the license file and the
 * database and works out a cutoff date from the license file and an optional ship date code. It
 * then turns each line into a record and runs it through lock-number, system-clock, 30-day trial,
 * expiry and single/multi-user checks before adding it to the database, with ComputeExpiryCode
 * supplying each entry's end value. A rejected line is reported and skipped, and the rest of the
 * batch continues. MigrateLicenseFolder makes sure the migrated-database folder exists, and
 * SynchronizeDatabases and MigrateDatabase both print a heading and return
 * ResolveLicenseConflict's result.
 */
using System;
using System.IO;

public static partial class LicenseActions
{
    /// <summary>
    /// Returns true only when the database was saved after at least one license was accepted or the
    /// database was flagged as trial. It returns false for an empty file, an unreadable database, a
    /// failed save, or a batch where nothing was accepted on a non-trial database.
    /// </summary>
    private static bool InstallLicenses( String databasePath, LicenseFile licenseFile, Int32 lockNumber, Int32 hvdcLockNumber, Int32 deviceLockNumber, Int32 deviceLockId, Int32 shipDateCode )
    {
        bool l_trial = false;
        String[] l_all = null;
        String[] l_db_lines = null;
        LicenseDatabase l_license = null;
        DateTime l_date = DateTime.MinValue;
        UInt32 l_now = 0;
        Boolean l_verified = false;

        Int32 l_num_lic = 0;

        bool l_Processed = false;

        DateTime l_limit_date = default( DateTime );

        DateTime l_sof_last_date = default( DateTime );

        String[] l_lines = null;

        int l_lim = 0;

        String l_lin = null;
        var l_pos = -1;

        ExtendedLicenseRecord l_licence = default( ExtendedLicenseRecord );

        Boolean l_limited = false;
        Boolean l_multi_user = false;
        Boolean l_single_user = false;
        UInt32 l_end = 0;
        UInt32 l_start_code = 0;
        UInt32 l_end_code = 0;
        String l_quantity_text = null;
        ExpiryInfo l_license_entry;

        WriteSeparator();
        WriteMessage( "Installing licenses...", true );
        WriteSeparator();
        WriteInfo( "Proceeding to enter license(s) for lock " + lockNumber.ToString() );

        WriteInfo( "Reading file: " + licenseFile.FilePath() );
        l_all = licenseFile.ReadLines();

        // A null or empty license file stops here, before the database file is opened.
        if ( LicenseLineUtil.IsNullOrEmpty( l_all ) )
        {
            WriteDetail( null, "No licenses to install" );
            return false;
        }

        l_trial = false;

        var l_sr = new LicenseDatabaseFile( databasePath );
        l_db_lines = l_sr.ReadLines();

        // The trial flag is set when the database has lines and ParseUInt yields zero. It later
        // forces a save and a service restart even if no line in this file is accepted.
        if ( !LicenseLineUtil.IsNullOrEmpty( l_db_lines ) && LicenseDatabase.ParseUInt( l_db_lines ) == 0u )
            l_trial = true;

        l_license = LicenseDatabase.Create( databasePath );

        // Only a Load result of -2 counts as unreadable; any other result lets installation go on.
        if ( l_license.Load( true, true ) == -2 )
        {
            WriteDetail( null, "Unable to read license database file" );
            return false;
        }

        l_sof_last_date = ( (LicenseBase) licenseFile ).a();

        // A positive ship date code can only move the cutoff earlier, because the earlier of the
        // two dates is kept; zero or negative codes leave the license file's date alone.
        if ( shipDateCode > 0 )
        {
            l_limit_date = BufferConverter.a( (uint) shipDateCode );

            if ( l_limit_date < l_sof_last_date )
                l_sof_last_date = l_limit_date;
        }

        // The time is taken once, so every line in the batch is checked against the same moment.
        // BeginLicenseBatch is only reached after both early returns, and every path through the
        // loop ends at EndLicenseBatch.
        l_date = DateTime.Now;
        l_now = TimeFormatter.CurrentUnixTime();
        l_verified = false;
        Int32 l_lic_num = 0;
        BeginLicenseBatch();

        l_lines = l_all;

        for ( l_lim = 0; l_lim < l_lines.Length; l_lim++ )
        {
            // * Reads line and cuts it at the line break

            l_lin = l_lines[ l_lim ];
            // The counter grows for every line, including skipped ones, so the number in each
            // message is the line's position in the file.
            l_lic_num += 1;

            // Only the text before the first line break is kept, and anything left shorter than 7
            // characters is skipped without being decoded.
            l_pos = l_lin.IndexOf( '\n' );

            if ( l_pos >= 0 )
                l_lin = l_lin.Remove( l_pos );

            if ( l_lin.Length < 7 )
            {
                WriteInfo( "License " + l_lic_num.ToString() + " ignored. Line too short" );
                continue;
            }

            // The record's Expiry field is checked against the lock number below, and a nonzero
            // TrialCount marks the license as limited.
            l_licence = LicenseCipher.a( LicenseCipher.b( l_lin, 319048765u ), true );
            l_limited = l_licence.TrialCount != 0;

            WriteSeparator();
            WriteInfo( "LICENSE " + l_lic_num.ToString() + ":" );

            if ( l_licence.Expiry != lockNumber )
            {
                WriteDetail( null, "License is invalid for this system [2]." );

                // The device lock ID line is printed only when the device lock number and ID are
                // both known and either the hvdc lock number or the license's lock number differs
                // from the device lock number. An ID of zero or less is shown as unknown.
                if ( deviceLockNumber != -1 )
                {
                    WriteInfo( "Lock number (lock device) : " + deviceLockNumber.ToString() );

                    if ( deviceLockId != -1 )
                    {
                        if ( ( hvdcLockNumber != -1 && hvdcLockNumber != deviceLockNumber ) ||
                             ( l_licence.Expiry != -1 && l_licence.Expiry != deviceLockNumber ) )
                        {
                            if ( deviceLockId > 0 )
                                WriteInfo( "       Lock ID (lock device)         : " + deviceLockId.ToString() );
                            else
                                WriteInfo( "       Lock ID (lock device)         : <unknown>" );
                        }
                    }
                }

                WriteInfo( "       Lock number (lmgr-hvdc file ) : " + ( hvdcLockNumber == -1 ? "<unknown>" : hvdcLockNumber.ToString() ) );
                WriteInfo( "       Lock number (license.txt file) : " + l_licence.Expiry.ToString() );
                continue;
            }

            // A limited license is refused when the current time is earlier than the cutoff date.
            // Unlimited licenses, with TrialCount 0, skip this check.
            if ( l_limited && l_date < l_sof_last_date )
            {
                WriteDetail( null, "ERROR: Licence violation [5] detected." );
                WriteDetail( null, "       Your system time is wrong..." );
                WriteDetail( null, "       Licence was NOT installed." );
                continue;
            }

            // The end value is computed once per license and stored in the entry alongside the
            // current Unix time and the license's Checksum.
            l_end = ComputeExpiryCode( l_now, l_licence.TrialCount );
            l_license_entry = new ExpiryInfo();
            l_license_entry.a = l_now;
            l_license_entry.b = l_end;
            l_license_entry.c = l_licence.Checksum;

            if ( l_limited )
            {
                // An in-trial license must be installed within 30 days of the cutoff. For example,
                // with a cutoff of 1 March, installing on 1 April (31 days later) is refused.
                if ( l_licence.IsInTrial() && l_date > l_sof_last_date.AddDays( 30d ) )
                {
                    WriteDetail( null, "       Attempted to install trial licence for " + l_licence.Expiry.ToString() + " after 30 days" );
                    WriteDetail( null, "       from ship date: " + TimeFormatter.FormatDateTime( l_sof_last_date ) );
                    WriteDetail( null, "       You must install trial licences within 30 days from ship date..." );
                    WriteDetail( null, "       Licence was NOT installed." );
                    continue;
                }

                // For TrialCount above 50, l_end is TrialCount itself, so the comparison here
                // treats that count as a time value.
                if ( l_licence.HasReachedLimit() && l_now > l_end )
                {
                    var l_product = ProductCatalog.ProductName( l_licence.Status );
                    WriteDetail( null, "       Attempted to install trial licence for " + l_product + " after its expiry date of " + TimeFormatter.FormatAscTime( l_end ) );
                    WriteDetail( null, "       Licence was NOT installed." );
                    continue;
                }
            }

            // maintain records
            l_num_lic = 0;
            l_multi_user = false;
            l_single_user = false;

            // An unregistered license is multi-user, and its Attempts field gives the quantity; a
            // registered license is single-user with a quantity of 1.
            if ( !l_licence.IsRegistered )
            {
                l_multi_user = true;
                l_num_lic = l_licence.Attempts;
            }
            else
            {
                l_single_user = true;
                l_num_lic = 1;
            }

            // The database keeps one user type: one that holds single-user licenses refuses
            // multi-user ones, and one that holds network licenses refuses single-user ones.
            if ( l_multi_user && l_license.HasSingleUserLicense() )
            {
                WriteDetail( null, "ERROR: Cannot add a multi-user licence to a single-user database." );
                WriteDetail( null, "       Licence was NOT installed." );
                continue;
            }

            if ( l_single_user && l_license.HasNetworkLicense() )
            {
                WriteDetail( null, "ERROR: Cannot add a single-user licence to a multi-user database." );
                WriteDetail( null, "       Licence was NOT installed." );
                continue;
            }

            if ( !l_single_user && !l_multi_user )
            {
                WriteDetail( null, "ERROR: Cannot add an unknown licence type to the licence database." );
                WriteDetail( null, "       Licence was NOT installed." );
                continue;
            }

            l_start_code = 0;
            l_end_code = 0;

            // AddOrUpdateLicense fills in the start and end codes used in the report below; when
            // it returns false the line is skipped with no message here.
            if ( !l_license.AddOrUpdateLicense( l_licence, l_license_entry, ref l_start_code, ref l_end_code ) )
                continue;

            // A single accepted license is enough to make the method save the database and return
            // true.
            l_verified = true;
            WriteInfo( "       Product            : " + ProductCatalog.ProductName( l_licence.Status ) );
            WriteInfo( "       Lock number        : " + l_licence.Expiry.ToString() );

            // A TrialCount of 0 is shown as unlimited and values below 50 as months. At 50 or more
            // no length line is printed, and the start date is labelled as the entry date.
            if ( l_licence.TrialCount == 0 )
                WriteInfo( "       Length of licence  : unlimited" );
            else if ( l_licence.TrialCount < 50 )
                WriteInfo( "       Length of licence  : " + l_licence.TrialCount.ToString() + " months" );

            l_quantity_text = "       Quantity of licence: " + l_num_lic.ToString() + " ";

            if ( l_single_user )
                l_quantity_text += "SUL";
            else if ( l_multi_user )
                l_quantity_text += "MUL";
            else
                l_quantity_text += "???";

            WriteInfo( l_quantity_text );
            WriteInfo( "       Port number        : " + l_licence.Checksum.ToString() );

            if ( l_licence.TrialCount >= 50 )
                WriteInfo( "       Entered on         : " + TimeFormatter.FormatAscTime( l_start_code ) );
            else
                WriteInfo( "       Start date         : " + TimeFormatter.FormatAscTime( l_start_code ) );

            if ( l_licence.TrialCount == 0 )
                WriteInfo( "       Expiry date        : <none>" );
            else if ( l_licence.IsInTrial() )
                WriteInfo( "       End   date         : " + TimeFormatter.FormatAscTime( l_end_code ) );
            else
                WriteInfo( "       Expiry date        : " + TimeFormatter.FormatAscTime( l_end_code ) );
        }

        EndLicenseBatch();

        // The scroll hint is printed when the file had more than one line, whether or not those
        // lines were accepted.
        if ( l_lic_num > 1 )
        {
            WriteSeparator();
            WriteError( "Scroll up to see all processed licenses" );
            WriteSeparator();
        }

        l_Processed = l_verified || l_trial;

        if ( l_Processed )
        {
            // A failed save returns false even though licenses were accepted in memory, and the
            // service is not restarted.
            if ( !l_license.Save() )
            {
                WriteDetail( null, "FAILURE: unable to update the licence DB file" );
                WriteDetail( null, "File:    " + databasePath );
                return false;
            }

            WriteSeparator();
            ServiceControl.Restart( ServiceName, ServiceDisplayName, false );
        }

        return l_Processed;
    }

    /// <summary>
    /// A months value of 0 returns 0. Values from 1 to 50 count forward from DateTime.Now at call
    /// time; for example, 12 gives the date one year ahead, converted by BufferConverter.a. Larger
    /// values, and negative ones that become large when cast to uint, are returned unchanged; for
    /// example, 100 returns 100.
    /// </summary>
    private static uint ComputeExpiryCode( uint startTime, int months )
    {
        if ( months == 0 )
            return 0;
        else
        {
            if ( (uint) months <= 50 )
            {
                var lDate = DateTime.Now;
                return BufferConverter.a( lDate.AddMonths( months ) );
            }
            else
                return (uint) months;
        }   // if

    }

    /// <summary>
    /// Returns true when the migrated folder already exists or was created. Any exception from
    /// getting the folder path or creating the folder is reported and makes the method return
    /// false.
    /// </summary>
    private static bool MigrateLicenseFolder()
    {
        var l_done = false;

        try
        {
            var l_folder = LicenseDatabaseFile.GetMigratedFolder();

            if ( !Directory.Exists( l_folder ) )
            {
                WriteSeparator();
                WriteInfo( "   Creating folder for migrated license database" );
                Directory.CreateDirectory( l_folder );
                WriteInfo( "      Done" );
            }

            l_done = true;
        }   // try
        catch ( System.Exception l_e )
        {
            WriteSeparator();
            WriteDetail( null, "      Error: " + l_e.Message );
            l_done = false;
        }   // try-catch

        return l_done;
    }   // static bool MigrateLicenseFolder()

    /// <summary>
    /// The result is whatever ResolveLicenseConflict returns; the heading printed is the only
    /// difference from MigrateDatabase.
    /// </summary>
    public static bool SynchronizeDatabases()
    {
        WriteSeparator();
        WriteMessage( "Synchronizing license databases", true );

        return ResolveLicenseConflict();
    }   // public static bool SynchronizeDatabases()

    public static bool MigrateDatabase()
    {
        WriteSeparator();
        WriteMessage( "PSCAD license database migration", true );

        return ResolveLicenseConflict();
    }   // public static bool MigrateDatabase()
}
