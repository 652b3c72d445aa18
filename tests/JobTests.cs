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
