/*
 * Tests the Actions menu items end to end, each on a fresh test Machine that provides the migrated
 * and legacy database paths, temporary files, an optional service and the main window. Machine.Run
 * clicks an item, answers the listed dialogs in order and returns the log text, so each test
 * checks both the messages and the files left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// One test a job of the Actions menu, run as a user would, reading the message log.
/// </summary>
public class JobTests
{
    [Fact]
    public void ImportInstallsTheChosenFileAsTheMigratedDatabase()
    {
        using (Machine machine = new Machine())
        {
            string chosen = Keys.Database(machine.File("import/lmgr-hvdc"), Keys.License(1234, LicenseKind.MUL));
            // The chooser is answered with the prepared file and the follow-up prompts with their
            // buttons. Afterwards both the migrated and the legacy database must equal the chosen
            // file.
            string log = machine.Run("Import a license database file...", "Select the lmgr-hvdc", chosen, "Import existing database", "OK");
            Assert.Equal(File.ReadAllText(chosen), File.ReadAllText(machine.Migrated));
            Assert.Equal(File.ReadAllText(chosen), File.ReadAllText(machine.Legacy));
            Assert.Contains("Synchronization complete...", log);
        }
    }

    [Fact]
    public void SynchronizeCopiesTheMigratedDatabaseToAMissingLegacyOne()
    {
        using (Machine machine = new Machine())
        {
            // Only the migrated database exists at the start, so synchronizing must create the
            // legacy one as a copy.
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            machine.Run("Synchronize license databases");
            Assert.Equal(File.ReadAllText(machine.Migrated), File.ReadAllText(machine.Legacy));
        }
    }

    [Fact]
    public void MigrateCopiesTheLegacyDatabaseIntoTheMigratedFolder()
    {
        using (Machine machine = new Machine())
        {
            // Only the legacy database exists here, and migration must copy its exact content to
            // the migrated path.
            Keys.Database(machine.Legacy, Keys.License(1234, LicenseKind.SUL));
            string log = machine.Run("Migrate license database");
            Assert.Contains(" license database migration", log);
            Assert.Equal(File.ReadAllText(machine.Legacy), File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void DeleteAsksFirstAndCancelKeepsBothDatabases()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Legacy, Keys.License(1234, LicenseKind.MUL));
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            // Cancel in the confirmation keeps both files. OK removes both, and a third run, with
            // nothing left, shows a Notice instead of asking.
            machine.Run("Delete license databases...", "Confirm Action", "Cancel");
            Assert.True(File.Exists(machine.Legacy) && File.Exists(machine.Migrated));
            machine.Run("Delete license databases...", "Confirm Action", "OK");
            Assert.False(File.Exists(machine.Legacy) || File.Exists(machine.Migrated));
            string log = machine.Run("Delete license databases...", "Notice", "OK");
            Assert.Contains("Databases have been previously deleted", log);
        }
    }

    [Fact]
    public void SaveMessagesWritesTheLogToTheChosenFile()
    {
        using (Machine machine = new Machine())
        {
            // The dialog is answered with a path in the machine's folder, and the saved file must
            // equal the window's Messages text exactly. The OnLoad heading shows that the log was
            // already filled at startup.
            machine.Run("Save Messages...", "Save Messages...", machine.File("messages.txt"));
            Assert.Equal(machine.Window.Messages, File.ReadAllText(machine.File("messages.txt")));
            Assert.Contains("Operating system", machine.Window.Messages);
        }
    }

    [Fact]
    public void EnterInstallsTheKeysOfALicenseFileOnce()
    {
        using (Machine machine = new Machine())
        {
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1));
            // The fourth License argument is the quantity, 5, which the log reports. The third, 0,
            // makes the key permanent.
            string license = Keys.LicenseFile(machine.File("License.txt"), Keys.License(1234, LicenseKind.MUL, 0, 5));
            string log = machine.Run("Enter license keys...", "Select the License.txt", license);
            Assert.Contains("Added new license to database.", log);
            Assert.Contains("Quantity of licence: 5 MUL", log);
            LicenseDatabaseFile database = new LicenseDatabaseFile(machine.Migrated);
            database.Parse(database.ReadLines());
            Assert.Equal(1234, database.LockNumber());
            string saved = File.ReadAllText(machine.Migrated);
            // A second run with the same file must report the key as present and leave the saved
            // database unchanged, byte for byte.
            log = machine.Run("Enter license keys...", "Select the License.txt", license);
            Assert.Contains("License already in database.", log);
            Assert.DoesNotContain("Error: no value found", log);
            Assert.Equal(saved, File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void LockInformationShowsTheDriverAndTheInsertedLock()
    {
        using (Machine machine = new Machine())
        {
            string log = machine.Run("Lock and driver information");
            Assert.Contains("Unable to detect any USB lock. No USB lock was found", log);
            // The first run has no lock and reports none. After the lock is set up, the log shows
            // its number and the second Lock argument, 42, as "1234 - 42".
            Keys.Lock(machine, 1234, 42, DateTime.Now);
            log = machine.Run("Lock and driver information");
            Assert.Contains("Sentinel USB driver version: 7.6.1", log);
            Assert.Contains("Lock number:  1234 - 42", log);
        }
    }

    [Fact]
    public void UpgradeRenumbersTheLockAndReinstallsTheLicenses()
    {
        using (Machine machine = new Machine())
        {
            Keys.Lock(machine, 1000, 42, DateTime.Now.AddDays(-1));
            Keys.Database(machine.Migrated, Keys.License(1000, LicenseKind.MUL));
            // The upgrade file moves lock 1000 to 2000 for serial 42 and is stamped an hour before
            // now. The license file then carries a key for the new number 2000.
            string upgrade = Keys.UpgradeFile(machine.File("Upgrade.txt"), 1000, 2000, 42, TimeFormatter.CurrentUnixTime() - 3600);
            string license = Keys.LicenseFile(machine.File("License.txt"), Keys.License(2000, LicenseKind.MUL));
            string log = machine.Run("Upgrade license keys and lock...", "Select the Upgrade.txt", upgrade, "Select the License.txt", license);
            // The lock the test Machine sets up is read back from the file named by the
            // SX32W_LOCK_FILE environment variable, and it must now hold the new number.
            Assert.Contains("lock=2000", File.ReadAllText(Environment.GetEnvironmentVariable("SX32W_LOCK_FILE")));
            Assert.Contains("Verification code: ", log);
            Assert.Contains("Upgrade was successful", log);
            LicenseDatabaseFile database = new LicenseDatabaseFile(machine.Migrated);
            database.Parse(database.ReadLines());
            Assert.Equal(2000, database.LockNumber());
        }
    }

    [Fact]
    public void LicenseManagerStatusStartAndStop()
    {
        using (Machine machine = new Machine())
        {
            // The service is not installed at first. After installing it the sequence is Stopped,
            // Running, a refused second start, still Running, then Stopped again.
            Assert.Contains("is not installed", machine.Run("License Manager status", "HVDC License Manager", "OK"));
            machine.InstallService();
            Assert.Contains("status: Stopped", machine.Run("License Manager status", "HVDC License Manager", "OK"));
            Assert.Contains("status: Running", machine.Run("Start License Manager", "HVDC License Manager", "OK"));
            Assert.Contains("is already running", machine.Run("Start License Manager", "HVDC License Manager", "OK"));
            Assert.Contains("status: Running", machine.Run("License Manager status", "HVDC License Manager", "OK"));
            Assert.Contains("status: Stopped", machine.Run("Stop License Manager", "HVDC License Manager", "OK"));
        }
    }
}
