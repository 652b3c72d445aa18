/*
 * Checks the two text reports: the startup report a new Machine writes to its window, and the
 * detailed exception description. The latter must carry a stack section naming the method that
 * threw.
 */
using System;
using Xunit;

public class ReportTests
{
    [Fact]
    public void TheStartReportGivesAnInstalledRuntimeItsVersionAndName()
    {
        using (Machine machine = new Machine())
        {
            // The seeded x64 runtime's version 14.29.30133 holds a 9 before a dot mid-number.
            Assert.Contains("   Visual C++ 2015 Redistributable (x64)   14.29.30133   [score: F index: 1 DisplayName = <14.29.30133> ]", machine.Window.Messages);
        }
    }

    [Fact]
    public void TheDetailedReportCarriesTheStackTrace()
    {
        // The exception is really thrown rather than only constructed, because .NET fills
        // StackTrace only on a throw. The trace therefore contains this test method's name, which
        // the last assertion looks for.
        try
        {
            throw new InvalidOperationException("broken");
        }
        catch (Exception ex)
        {
            string report = ExceptionFormatter.Describe(ex);
            Assert.Contains("   Stack:", report);
            Assert.Contains("TheDetailedReportCarriesTheStackTrace", report);
        }
    }
}
