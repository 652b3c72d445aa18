/*
 * Drives the synchronize command on a throwaway Machine for each pairing of migrated and legacy
 * databases: identical, one invalid, both invalid, mergeable, and locks that differ. Each test
 * builds the two files, runs the command, and checks the log text and the files left on disk. The
 * last test instead builds the conflict dialog directly and checks its layout on screen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Which database wins when both exist.
/// </summary>
public class SynchronizeTests
{
    /// <summary>
    /// The tool rejects content like this; the tests use it to stand for a corrupt database.
    /// </summary>
    private const string Invalid = "0123456789ABCDEF:0123456789ABCDEF\n";

    [Fact]
    public void IdenticalDatabasesAreLeftAsTheyAre()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            // A byte-for-byte copy, so the two files cannot differ in anything the comparison
            // could see.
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
            // After the report, the legacy file has been overwritten with the migrated content.
            Assert.Equal(File.ReadAllText(machine.Migrated), File.ReadAllText(machine.Legacy));
        }
    }

    [Fact]
    public void TwoInvalidDatabasesAreReportedAndKept()
    {
        using (Machine machine = new Machine())
        {
            // File.WriteAllText throws if the folder does not exist, so it is created before the
            // raw write.
            Directory.CreateDirectory(Path.GetDirectoryName(machine.Migrated));
            File.WriteAllText(machine.Migrated, Invalid);
            // An empty legacy file is treated as invalid too, which gives the both-invalid case.
            File.WriteAllText(machine.Legacy, "");
            Assert.Contains("Both databases appear to be invalid.", machine.Run("Synchronize license databases"));
            // Nothing is rewritten when neither side is usable.
            Assert.Equal(Invalid, File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void CompatibleDatabasesAreMerged()
    {
        using (Machine machine = new Machine())
        {
            // This record matches the shared one except for Status 64. Migrated then holds {A} and
            // legacy holds {A, A'}, so the merged union is {A, A'}, a count of 2 with the shared A
            // kept once.
            ExtendedLicenseRecord other = Keys.License(1234, LicenseKind.MUL);
            other.Status = 64;
            Keys.Database(machine.Migrated, Keys.License(1234, LicenseKind.MUL));
            Keys.Database(machine.Legacy, Keys.License(1234, LicenseKind.MUL), other);
            string log = machine.Run("Synchronize license databases");
            Assert.Contains("Merging migrated and legacy license databases", log);
            LicenseDatabaseFile merged = new LicenseDatabaseFile(machine.Migrated);
            merged.Parse(merged.ReadLines());
            Assert.Equal(2, merged.GetCount());
            // After the merge, both files hold the same text.
            Assert.Equal(File.ReadAllText(machine.Migrated), File.ReadAllText(machine.Legacy));
        }
    }

    [Fact]
    public void DatabasesForDifferentLocksAskWhichToUse()
    {
        using (Machine machine = new Machine())
        {
            Keys.Database(machine.Migrated, Keys.License(6262, LicenseKind.MUL));
            Keys.Database(machine.Legacy, Keys.License(5151, LicenseKind.MUL));
            // Locks 6262 and 5151 cannot be merged, so a conflict dialog appears. Answering Use
            // Legacy licenses copies legacy over migrated, which the final assertion checks.
            string log = machine.Run("Synchronize license databases", "License Synchronization Conflicts", "Use Legacy licenses");
            Assert.Contains("MUL license(s) for lock 6262", log);
            Assert.Contains("MUL license(s) for lock 5151", log);
            Assert.Equal(File.ReadAllText(machine.Legacy), File.ReadAllText(machine.Migrated));
        }
    }

    [Fact]
    public void TheConflictDialogShowsItsWholeMessageAboveItsButtons()
    {
        // Joining twelve null entries gives eleven newlines, because string.Join treats null as
        // empty. That makes a tall message to test that nothing overflows.
        using (MessageDialog dialog = new MessageDialog { Title = "License Synchronization Conflicts", Message = string.Join("\n", new string[12]) + "Select which license database is to be used for every installed version.", YesText = "Use Migrated licenses", NoText = "Use Legacy licenses" })
        {
            dialog.ApplyTexts();
            dialog.Show();
            Rectangle client = dialog.RectangleToScreen(dialog.ClientRectangle);
            Rectangle message = Rectangle.Empty;
            List<Rectangle> buttons = new List<Rectangle>();
            foreach (Control control in Machine.Controls(dialog))
            {
                Rectangle bounds = control.RectangleToScreen(control.ClientRectangle);
                // Every control must lie wholly inside the client area; the control's text names
                // the one that failed.
                Assert.True(client.Contains(bounds), control.Text);
                if (control is Label)
                {
                    // If there were several labels, the last one visited would be taken as the
                    // message.
                    message = bounds;
                }
                else if (control is Button)
                {
                    buttons.Add(bounds);
                }
            }
            Assert.Equal(3, buttons.Count);
            // No button may start above the message's bottom edge, so the text never overlaps the
            // buttons.
            Assert.All(buttons, button => Assert.True(button.Top >= message.Bottom));
        }
    }
}
