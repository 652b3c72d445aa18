/*
 * Tests the Enter license keys job by running it through the menu on a test Machine, answering its
 * dialogs in order and reading the log. Each test sets up a lock and or a database with the Keys
 * helpers, then checks both the message and what was left on disk.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The pre-install analysis and the key checks that refuse a key.
/// </summary>
public class EnterKeysTests
{
    /// <summary>
    /// The two strings after the item name answer the file chooser, and any extra dialogs follow as
    /// title and answer pairs.
    /// </summary>
    private static string Enter(Machine machine, ExtendedLicenseRecord license, params string[] dialogs)
    {
        string path = Keys.LicenseFile(machine.File("License.txt"), license);
        return machine.Run("Enter license keys...", new string[] { "Select the License.txt", path }.Concat(dialogs).ToArray());
    }

    [Fact]
    public void ALicenseFileForAnotherLockThanTheDatabaseAsksBeforeDeleting()
    {
        using (Machine machine = new Machine())
        {
            // The database holds a key for lock 1111 and the file holds one for lock 1234. The
            // mismatch prompt is cancelled, so the database must remain byte for byte the same.
            Keys.Database(machine.Migrated, Keys.License(1111, LicenseKind.MUL));
            string database = File.ReadAllText(machine.Migrated);
            string log = Enter(machine, Keys.License(1234, LicenseKind.MUL), "The License.txt file does not match", "Cancel");
            Assert.Contains("User selected to not delete the license database", log);
            Assert.Equal(database, File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void AnotherLockStopsTheInstall()
    {
        using (Machine machine = new Machine())
        {
            // The inserted lock is 9999 while the key is for 1234, so the job stops before any
            // migrated database is written.
            Keys.Lock(machine, 9999, 42, DateTime.Now.AddDays(-1));
            string log = Enter(machine, Keys.License(1234, LicenseKind.MUL));
            Assert.Contains("Detected the wrong lock", log);
            Assert.False(File.Exists(machine.Migrated));
        }
    }

    [Fact]
    public void AnSulLicenseIsNotInstalledIntoAnMulDatabase()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            Assert.Contains("ERROR: Cannot add a single-user licence to a multi-user database.", Enter(machine, Keys.License(1234, LicenseKind.SUL)));
            LicenseDatabaseFile database = new LicenseDatabaseFile(machine.Migrated);
            database.Parse(database.ReadLines());
            Assert.Equal(LicenseKind.MUL, database.GetKind());
        }
    }

    [Fact]
    public void AnEmptyFileAndACancelledDialogInstallNothing()
    {
        using (Machine machine = new Machine())
        {
            // A file holding only a newline counts as empty. The second run cancels the chooser
            // instead.
            File.WriteAllText(machine.File("License.txt"), "\n");
            Assert.Contains("License.txt file is empty", machine.Run("Enter license keys...", "Select the License.txt", machine.File("License.txt")));
            Assert.Contains("User cancelled the file selection dialog.", machine.Run("Enter license keys...", "Select the License.txt", "Cancel"));
        }
    }

    [Fact]
    public void ATimeLimitedKeyIsRefusedWhenTheClockIsSetBack()
    {
        using (Machine machine = new Machine())
        {
            // The lock's date and the file's write time are both two days ahead of the clock,
            // which the job must treat as the clock having been set back for a time-limited key.
            // Here the third License argument, 12, makes the key time-limited.
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(2));
            string path = Keys.LicenseFile(machine.File("License.txt"), Keys.License(1234, LicenseKind.MUL, 12));
            File.SetLastWriteTime(path, DateTime.Now.AddDays(2));
            string log = machine.Run("Enter license keys...", "Select the License.txt", path);
            Assert.Contains("ERROR: Licence violation [5] detected.", log);
            Assert.False(File.Exists(machine.Migrated));
        }
    }

    [Fact]
    public void ATrialKeyIsRefusedMoreThan30DaysAfterShipping()
    {
        using (Machine machine = new Machine())
        {
            // The lock is dated 40 days back, past the 30-day limit the expected message states
            // for trial keys.
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-40));
            string log = Enter(machine, Keys.License(1234, LicenseKind.MUL, 12));
            Assert.Contains("You must install trial licences within 30 days from ship date...", log);
            Assert.False(File.Exists(machine.Migrated));
        }
    }

    [Fact]
    public void AnExpiredKeyIsRefused()
    {
        using (Machine machine = new Machine())
        {
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1));
            // The third argument is BufferConverter.a applied to yesterday's date, giving an
            // expiry that has already passed.
            string log = Enter(machine, Keys.License(1234, LicenseKind.MUL, (int)BufferConverter.a(DateTime.Now.AddDays(-1))));
            Assert.Contains("after its expiry date", log);
            Assert.False(File.Exists(machine.Migrated));
        }
    }

    [Fact]
    public void AnOutdatedDriverStopsTheInstallAndAnOlderOneWarns()
    {
        using (Machine machine = new Machine())
        {
            // The same lock is set up twice with different driver versions. 6.5.0 stops the
            // install and no database appears, while 7.2.0 only warns and the database is written.
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1), "6.5.0");
            Assert.Contains("This driver version is outdated", Enter(machine, Keys.License(1234, LicenseKind.MUL)));
            Assert.False(File.Exists(machine.Migrated));
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1), "7.2.0");
            Assert.Contains("You may need to upgrade your Sentinel USB drivers...", Enter(machine, Keys.License(1234, LicenseKind.MUL)));
            Assert.True(File.Exists(machine.Migrated));
        }
    }

    [Fact]
    public void NewLicensesRestartARunningLicenseManager()
    {
        using (Machine machine = new Machine())
        {
            // The service has to be installed and running first; only then does the job restart
            // it, and the status afterwards must still be Running.
            machine.InstallService();
            machine.Run("Start License Manager", "HVDC License Manager", "OK");
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1));
            Assert.Contains("Restarting the License Manager so that it reads the new licenses", Enter(machine, Keys.License(1234, LicenseKind.MUL)));
            Assert.Contains("status: Running", machine.Run("License Manager status", "HVDC License Manager", "OK"));
        }
    }
}
