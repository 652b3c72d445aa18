/*
 * Runs the upgrade command against made-up Upgrade.txt and License.txt files on a throwaway
 * Machine. It checks that each mismatch stops the upgrade with its own message and leaves the lock
 * file at lock=1000.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// The checks that stop an upgrade before the lock is renumbered.
/// </summary>
public class UpgradeTests
{
    /// <summary>
    /// The cases show that lock 1000 in Upgrade.txt must match the machine's lock. They also show
    /// the License.txt must be for lock 2000; passing licenseLock 1000 gives the wrong-file
    /// message.
    /// </summary>
    private static string Upgrade(Machine machine, uint customer, uint created, int licenseLock)
    {
        string upgrade = Keys.UpgradeFile(machine.File("Upgrade.txt"), 1000, 2000, customer, created);
        string license = Keys.LicenseFile(machine.File("License.txt"), Keys.License(licenseLock, LicenseKind.MUL));
        return machine.Run("Upgrade license keys and lock...", "Select the Upgrade.txt", upgrade, "Select the License.txt", license);
    }

    private static string LockFile()
    {
        // The machine's lock file is found through an environment variable; containing lock=1000
        // means no renumbering happened.
        return File.ReadAllText(Environment.GetEnvironmentVariable("SX32W_LOCK_FILE"));
    }

    [Fact]
    public void WrongLockWrongCustomerAndOldLicenseFileLeaveTheLockAlone()
    {
        using (Machine machine = new Machine())
        {
            // A creation time one hour in the past passes the clock check, so the lock, customer
            // and license checks are what fail.
            uint hourAgo = TimeFormatter.CurrentUnixTime() - 3600;
            Keys.Lock(machine, 3000, 42, DateTime.Now.AddDays(-1));
            Assert.Contains("Wrong lock or wrong Upgrade.txt file selected", Upgrade(machine, 42, hourAgo, 2000));
            Keys.Lock(machine, 1000, 42, DateTime.Now.AddDays(-1));
            // The lock now matches, but customer 43 differs from the 42 it was set with.
            Assert.Contains("Wrong lock detected", Upgrade(machine, 43, hourAgo, 2000));
            Assert.Contains("Wrong License.txt file selected.", Upgrade(machine, 42, hourAgo, 1000));
            Assert.Contains("lock=1000", LockFile());
        }
    }

    [Fact]
    public void AnUpgradeFileFromTheFutureMeansTheClockIsSetBack()
    {
        using (Machine machine = new Machine())
        {
            Keys.Lock(machine, 1000, 42, DateTime.Now.AddDays(-1));
            // Ten days ahead is 864000 seconds past now. That is later than the lock set a day
            // ago, which counts as the clock having been set back.
            Assert.Contains("Your system time appears to be set back", Upgrade(machine, 42, TimeFormatter.CurrentUnixTime() + 10 * 86400, 2000));
            Assert.Contains("lock=1000", LockFile());
        }
    }

    [Fact]
    public void TheSameFileOrALicenseFileIsNotTakenForUpgradeTxt()
    {
        using (Machine machine = new Machine())
        {
            string upgrade = Keys.UpgradeFile(machine.File("Upgrade.txt"), 1000, 2000, 42, 1000000u);
            // The same path is given at both file prompts.
            string log = machine.Run("Upgrade license keys and lock...", "Select the Upgrade.txt", upgrade, "Select the License.txt", upgrade);
            Assert.Contains("The same file was selected for the Upgrade.txt file and the License.txt file.", log);
            string license = Keys.LicenseFile(machine.File("License.txt"), Keys.License(2000, LicenseKind.MUL));
            // A license file is given at the Upgrade.txt prompt, so the run stops before asking
            // for License.txt.
            log = machine.Run("Upgrade license keys and lock...", "Select the Upgrade.txt", license);
            Assert.Contains("You need to browse to and select the appropriate 'Upgrade.txt' file instead.", log);
        }
    }
}
