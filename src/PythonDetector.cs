/*
 * Runs the py launcher with a one-line script that prints the Python 3 version, and collects its
 * standard output through asynchronous line events into shared builders. The output is split and
 * trimmed into lines, and each line that parses to a valid version is kept in a list. ShellRun
 * replaces both builders before each start, so the handlers append only to the current run's
 * buffers. Progress text travels from ReportText through ReportMessage to RaiseMessage, which
 * calls the static sink when one is set.
 */
using System;
using System.Collections.Generic;

public class PythonDetector : DetectorBase
{
    /// <summary>
    /// When true, ShellRun echoes the command line and DetectPythonVersions reports its start.
    /// </summary>
    public static bool IsVerbose = true;

    /// <summary>
    /// Replaced by ShellRun before each start and filled by OutputDataReceived; only its contents
    /// are split and returned.
    /// </summary>
    private System.Text.StringBuilder _stdOutput;
    private System.Text.StringBuilder _errorOutput;

    protected static string indent = "   "; // three spaces

    private static LogSink messageSink;

    private List<ParsedVersion> versions = new List<ParsedVersion>();

    public PythonDetector()
    {
    }

    /// <summary>
    /// Exceptions are swallowed at both levels, so a failed start still splits the freshly emptied
    /// builder, and lines stays the initial empty array if splitting throws.
    /// </summary>
    private string[] ShellRun(string exeName, string arguments, string verb)
    {
      System.Diagnostics.Process mProcess = null;
      int pollCount = 0;
      string[] lines = new string[] { };
      try
      {
        var sOutput = @"";
        try
        {
          if (IsVerbose)
          {
            ReportText(string.Format("{0}{1} {2}", indent, exeName, arguments));
          }

          _stdOutput = new System.Text.StringBuilder();
          _errorOutput = new System.Text.StringBuilder();

          mProcess = new System.Diagnostics.Process();
          mProcess.StartInfo.UseShellExecute = false;
          mProcess.StartInfo.RedirectStandardError = true;
          mProcess.StartInfo.RedirectStandardOutput = true;
          mProcess.StartInfo.FileName = exeName;

          if (!string.IsNullOrEmpty(arguments))
          {
            mProcess.StartInfo.Arguments = arguments;
          }

          if (!string.IsNullOrEmpty(verb))
          {
            mProcess.StartInfo.Verb = verb;
          }

          mProcess.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;
          mProcess.StartInfo.CreateNoWindow = true;
          mProcess.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(OutputDataReceived);
          mProcess.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(ErrorDataReceived);
          mProcess.Start();
          mProcess.BeginOutputReadLine();
          mProcess.BeginErrorReadLine();

          // Waits about one second at most: 10 ms, then up to ten 100 ms checks (10 + 10 × 100 =
          // 1010 ms), leaving early once the process has exited.
          System.Threading.Thread.Sleep(10);
          pollCount = 0;
          while (pollCount < 10)
          {
            if (mProcess.HasExited) { break; }
            System.Threading.Thread.Sleep(100);
            pollCount++;
          }

          // An exited launcher is waited for until its queued output lines are delivered. Async
          // reads are then cancelled before the buffers are read below, so no further lines are
          // appended while they are converted to strings.
          if (mProcess.HasExited) { mProcess.WaitForExit(); }
          mProcess.CancelOutputRead();
          mProcess.CancelErrorRead();

          // A process still running after the polling window is killed, and any exception from
          // Kill is ignored.
          if (!mProcess.HasExited)
          {
            try
            {
              mProcess.Kill();
            }
            catch
            { }
          }
        }
        catch (Exception)
        {
        }
        finally
        {
          // Disposal runs even when starting or reading throws, after the async reads have been
          // cancelled on the normal path.
          if (mProcess != null) { mProcess.Dispose(); }
        }

        // The builder is separate from the process object, so the lines it collected are still
        // readable after Dispose.
        sOutput = _stdOutput.ToString();

        lines = SplitLines(sOutput);
      }
      catch
      {
      }
      return lines;
    }

    private void OutputDataReceived(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine)
    {
      try
      {
        // A null Data marks the end of the stream and is skipped like an empty line.
        if (outLine != null && !string.IsNullOrEmpty(outLine.Data))
        {
          // AppendLine plus the extra "\n" leaves a blank line after each entry; SplitLines drops
          // these again.
          _stdOutput.AppendLine(outLine.Data + "\n");
        }
      }
      catch
      {
      }
    }

    private void ErrorDataReceived(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine)
    {
      // Collect StdErr just for completeness sake (but do not return it to the calling function)
      try
      {
        if (outLine != null && !string.IsNullOrEmpty(outLine.Data))
        {
          _errorOutput.AppendLine(outLine.Data + "\n");
        }
      }
      catch
      {
      }
    }

    private string[] SplitLines(string text)
    {
      int i = 0;
      // A null or empty split result is returned unchanged; otherwise each line is trimmed, inner
      // tabs become three spaces and blank lines are removed.
      string[] resStringArray = LicenseLineUtil.SplitLines(text);

      if (LicenseLineUtil.IsNullOrEmpty(resStringArray))
      {
        return resStringArray;
      }

      for (; i < resStringArray.Length; i++)
      {
        resStringArray[i] = resStringArray[i].Trim();
        resStringArray[i] = resStringArray[i].Replace("\t", "   ");
      }

      resStringArray = LicenseLineUtil.WithoutBlankLines(resStringArray);
      return resStringArray;
    }

    public void DetectPythonVersions()
    {
      string[] outputLines = { };
      int i = 0;
      string line = String.Empty;
      ParsedVersion version = null;

      if (IsVerbose)
      {
        ReportText("Detecting Py versions");
      }

      // The -3 switch asks for a Python 3 interpreter, and the script prints major, minor and
      // micro joined by dots, e.g. 3.11.4.
      outputLines = ShellRun("py", "-3 -c \"import sys; print(*sys.version_info[:3], sep = '.')\"", "");
      if (LicenseLineUtil.IsNullOrEmpty(outputLines))
      {
        return;
      }

      // Valid versions are appended without clearing the list first, so each call adds its results
      // to earlier ones.
      for (i = 0; i < outputLines.Length; i++)
      {
        line = outputLines[i];
        if (string.IsNullOrEmpty(line))
        {
          continue;
        }

        version = ParsedVersion.Parse(line);
        if (version == null || !version.IsVersionValid)
        {
          continue;
        }

        this.versions.Add(version);
      }
    }

    public void Reset()
    {
    }

    public void Refresh()
    {
    }

    protected void RaiseMessage(LogMessage message)
    {
      try
      {
        // The static sink is read once into a local, so the null check and the call use the same
        // delegate; exceptions from the sink are swallowed.
        LogSink sink = messageSink;
        if (sink != null && message != null)
        {
          sink(this, message);
        }
      }
      catch
      {
      }
    }

    private void ReportMessage(LogMessage message)
    {
      this.RaiseMessage(message);
    }

    private void ReportText(string text)
    {
      this.ReportMessage(new LogMessage(LogCategories.a, text));
    }

    /// <summary>
    /// Signature of the static sink that RaiseMessage calls with this detector as sender.
    /// </summary>
    public delegate void LogSink(object sender, LogMessage message);
}
