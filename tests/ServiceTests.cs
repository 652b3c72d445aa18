/*
 * Starts the license manager, deletes the license databases and then asks for the status. Each Run
 * names a command, then a dialog title and the button pressed there.
 */
using Xunit;

public class ServiceTests
{
    [Fact]
    public void DeletingTheDatabasesStopsARunningLicenseManager()
    {
        using (Machine machine = new Machine())
        {
            machine.InstallService();
            machine.Run("Start License Manager", "HVDC License Manager", "OK");
            machine.Run("Delete license databases...", "Notice", "OK");
            // Stopped must be reported even though no explicit stop command was issued.
            Assert.Contains("status: Stopped", machine.Run("License Manager status", "HVDC License Manager", "OK"));
        }
    }
}
