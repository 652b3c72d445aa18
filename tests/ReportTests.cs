using System;
using Xunit;

public class ReportTests
{
    [Fact]
    public void TheDetailedReportCarriesTheStackTrace()
    {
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
