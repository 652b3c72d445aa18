public static partial class LicenseActions
{
    #region "Methods"

    //Purpose:  Hands a log message to the subscribed listener, if any.
    private static void Dispatch(LogMessage message)
    {
        try
        {
            // Copying the delegate to a local means the null check and the call use the same
            // reference, even if listeners subscribe or unsubscribe in between.
            ChangeHandler handler = ChangeHandlers;
            if (handler != null && message != null)
            {
                // The sender is passed as null because the call comes from a static class with no
                // instance.
                handler(null, message);
            }
        }
        catch
        {
        }
    }

    private static void BeginLicenseBatch()
    {
        // Sends a service-action marker rather than a categorized text message; EndLicenseBatch
        // sends the matching closing marker.
        Send(new LogMessage(ServiceAction.c));
    }

    private static void EndLicenseBatch()
    {
        Send(new LogMessage(ServiceAction.d));
    }

    private static void Send(LogMessage message)
    {
        // Every write helper funnels through here to reach Dispatch.
        Dispatch(message);
    }

    private static void WriteSeparator()
    {
        // A single space under the ordinary message category acts as a blank separator line.
        Send(new LogMessage(LogCategories.a, " "));
    }

    private static void WriteMessage(string message, bool status)
    {
        Send(new LogMessage(LogCategories.a, message, status));
    }

    private static void WriteInfo(string message)
    {
        Send(new LogMessage(LogCategories.a, message));
    }

    private static void WriteDetail(object source, string message)
    {
        // Only this helper attaches a source object to the message.
        Send(new LogMessage(source, LogCategories.h, message));
    }

    private static void WriteWarning(string message)
    {
        Send(new LogMessage(LogCategories.g, message));
    }

    private static void WriteError(string message)
    {
        Send(new LogMessage(LogCategories.d, message));
    }

    //Purpose:  Call to get the license manager service status.
    public static void QueryServiceStatus()
    {
        WriteSeparator();
        WriteMessage("Get License Manager service status", true);
        WriteSeparator();

        // Query results are reported by ServiceControl itself; this method only frames them with
        // separators.
        ServiceControl.Query(ServiceName, ServiceDisplayName, true);
        WriteSeparator();
    }

    //Purpose:  Call to start the license manager service.
    public static void StartService()
    {
        WriteSeparator();
        WriteMessage("Start the License Manager service", true);
        WriteSeparator();

        ServiceControl.Start(ServiceName, ServiceDisplayName, true);
        WriteSeparator();
    }

    //Purpose:  Call to stop the license manager service.
    public static void StopService()
    {
        WriteSeparator();
        WriteMessage("Stop the License Manager service", true);

        ServiceControl.Stop(ServiceName, ServiceDisplayName, true);
        WriteSeparator();
    }

    #endregion
}
