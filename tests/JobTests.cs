using System;
using System.IO;
using Xunit;

public class JobTests
{
    [Fact]
    public void DeleteAsksFirstAndCancelKeepsBothDatabases()
    {
        using (Machine machine = new Machine())
        {
            Directory.CreateDirectory(Path.GetDirectoryName(machine.Migrated));
            File.WriteAllText(machine.Legacy, "x");
            File.WriteAllText(machine.Migrated, "x");
            string log = machine.Run("Delete license databases...", "Confirm Action", "Cancel");
            Assert.True(File.Exists(machine.Legacy) && File.Exists(machine.Migrated));
            log = machine.Run("Delete license databases...", "Confirm Action", "OK");
            Assert.False(File.Exists(machine.Legacy) || File.Exists(machine.Migrated));
            log = machine.Run("Delete license databases...", "Notice", "OK");
            Assert.Contains("Databases have been previously deleted", log);
            File.WriteAllText("/tmp/log.txt", machine.Window.Messages);
        }
    }
}

public class EnterKeysTests
{
    [Fact]
    public void EnterInstallsTheKeysOfALicenseFile()
    {
        using (Machine machine = new Machine())
        {
            Keys.Lock(machine, 1234, 42, DateTime.Now.AddDays(-1));
            string license = Keys.LicenseFile(machine.File("License.txt"), Keys.License(1234, LicenseKind.MUL, 0, 5));
            string log = machine.Run("Enter license keys...", "Select the License.txt", license);
            File.WriteAllText("/tmp/log2.txt", machine.Window.Messages);
            Assert.Contains("Added new license to database.", log);
        }
    }
}
