using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public static partial class LicenseActions
{
    /// <summary>
    /// Checks, starts and stops the License Manager service through the service control command
    /// sc. Each outcome goes to the log; the bool says whether it is also shown in a message box.
    /// </summary>
    private static class ServiceControl
    {
        public static void Query(string name, string displayName, bool show)
        {
            Control("query", name, displayName, show);
        }

        public static void Stop(string name, string displayName, bool show)
        {
            Control("stop", name, displayName, show);
        }

        public static void Start(string name, string displayName, bool show)
        {
            Control("start", name, displayName, show);
        }

        /// <summary>
        /// After new licenses are saved: a running service is restarted so that it reads them.
        /// </summary>
        public static void Restart(string name, string displayName, bool show)
        {
            if (Control("query", name, displayName, show) == ServiceControllerStatus.Running)
            {
                WriteInfo("Restarting the License Manager so that it reads the new licenses");
                Control("stop", name, displayName, show);
                Control("start", name, displayName, show);
            }
            else
            {
                WriteInfo("The License Manager is not running; it reads the new licenses when it starts");
            }
        }

        /// <summary>
        /// Runs one sc command and reports its outcome; returns the state sc reports, if any.
        /// </summary>
        private static ServiceControllerStatus? Control(string verb, string name, string displayName, bool show)
        {
            string service = displayName + " (" + name + ")";
            string text;
            LogCategories category = LogCategories.a;
            ServiceControllerStatus? status = null;
            try
            {
                int error;
                status = RunServiceCommand(verb, name, out error);
                if (status != null)
                {
                    text = service + " status: " + status.Value.ToStatusText();
                }
                else if (error == 1056)
                {
                    text = service + " is already running";
                }
                else if (error == 1062)
                {
                    text = service + " is not running";
                }
                else
                {
                    category = LogCategories.g;
                    text = error == 1060 ? service + " is not installed" : "Unable to " + verb + " " + service + ": error " + error;
                }
            }
            catch (Exception ex)
            {
                category = LogCategories.h;
                text = "Unable to " + verb + " " + service + ": " + ex.Message;
            }
            Send(new LogMessage(category, "   " + text));
            if (show)
            {
                MessageBox.Show(text, displayName);
            }
            return status;
        }

        /// <summary>
        /// The state that sc reports, or null with sc's failure code in error.
        /// </summary>
        private static ServiceControllerStatus? RunServiceCommand(string verb, string name, out int error)
        {
            ProcessStartInfo info = new ProcessStartInfo("sc", verb + " " + name);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.CreateNoWindow = true;
            string output;
            using (Process process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            Match failure = Regex.Match(output, @"FAILED (\d+)");
            error = failure.Success ? int.Parse(failure.Groups[1].Value) : 0;
            Match state = Regex.Match(output, @"STATE\s*:\s*(\d+)");
            return state.Success ? (ServiceControllerStatus)int.Parse(state.Groups[1].Value) : (ServiceControllerStatus?)null;
        }
    }
}
