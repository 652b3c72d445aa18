using System.IO;
using Xunit;

/// <summary>
/// Which database wins when both exist.
/// </summary>
public class SynchronizeTests
{
    private const string Invalid = "0123456789ABCDEF:0123456789ABCDEF\n";

    [Fact]
    public void IdenticalDatabasesAreLeftAsTheyAre()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            File.Copy(machine.Migrated, machine.Legacy);
            Assert.Contains("Databases are identical", machine.Run("Synchronize license databases"));
        }
    }

    [Fact]
    public void TheValidDatabaseReplacesAnInvalidOne()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            File.WriteAllText(machine.Legacy, Invalid);
            Assert.Contains("Legacy database appears to be invalid", machine.Run("Synchronize license databases"));
            Assert.Equal(File.ReadAllText(machine.Migrated), File.ReadAllText(machine.Legacy));
        }
    }

    [Fact]
    public void TwoInvalidDatabasesAreReportedAndKept()
    {
        using (Machine machine = new Machine())
        {
            Directory.CreateDirectory(Path.GetDirectoryName(machine.Migrated));
            File.WriteAllText(machine.Migrated, Invalid);
            File.WriteAllText(machine.Legacy, "");
            Assert.Contains("Both databases appear to be invalid.", machine.Run("Synchronize license databases"));
            Assert.Equal(Invalid, File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void CompatibleDatabasesAreMerged()
    {
        using (Machine machine = new Machine())
        {
            ExtendedLicenseRecord other = Keys.License(1234, LicenseKind.MUL);
            other.Status = 64;
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            Keys.Database(machine.Legacy, other);
            string log = machine.Run("Synchronize license databases");
            Assert.Contains("Merging migrated and legacy license databases", log);
            LicenseDatabase2 merged = new LicenseDatabase2(machine.Migrated);
            merged.Parse(merged.ReadLines());
            Assert.Equal(2, merged.GetCount());
            Assert.Equal(File.ReadAllText(machine.Migrated), File.ReadAllText(machine.Legacy));
        }
    }

    [Fact]
    public void IncompatibleDatabasesAskWhichToUse()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            Keys.Database(machine.Legacy, Keys.License(5678, LicenseKind.SUL));
            machine.Run("Synchronize license databases", "License Synchronization Conflicts", "Use Legacy licenses");
            Assert.Equal(File.ReadAllText(machine.Legacy), File.ReadAllText(machine.Migrated));
        }
    }
}
