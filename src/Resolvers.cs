/*
 * Resolver types whose TryResolve reports whether an issue was dealt with, ranging from a
 * do-nothing base to ones that show a notice or offer to open a download address, along with a
 * logging base class and a record of an uninstall entry. LogWriter keeps two process-wide handler
 * lists, one for a plain "log written" signal and one that carries LogMessage objects. Subclasses
 * write lines through static helpers that wrap the text in a LogMessage and raise the message
 * event. Handlers are added and removed with a lock-free compare-and-swap loop, and raising an
 * event swallows any exception thrown by a handler.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Management;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Application = System.Windows.Forms.Application;
using IO = System.IO;
using Microsoft.Win32;
using System.ServiceModel;
using System.IdentityModel.Selectors;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.IdentityModel;
using System.IdentityModel.Tokens;
using System.IdentityModel.Policy;
using System.Deployment;
using System.Deployment.Application;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable 219 // The variable is assigned but its value is never used.

public class ResolutionBase
{
    /// <summary>
    /// Static fields are initialized before any instance exists, so this picks up the 2000-01-01
    /// default even though _MinDate is declared further down.
    /// </summary>
    private System.DateTime _StartDate = _MinDate;
    public System.DateTime GetStartDate()
    {
        return this._StartDate;
    }

    private System.DateTime _EndDate = _MaxDate;
    public System.DateTime GetEndDate()
    {
        return this._EndDate;
    }

    private static readonly System.DateTime _MinDate = new System.DateTime(2000, 1, 1);

    private static readonly System.DateTime _MaxDate = new System.DateTime(2100, 1, 1);

    /// <summary>
    /// The base resolves nothing, and false tells the caller that this call did not resolve the
    /// issue.
    /// </summary>
    public virtual bool TryResolve()
    {
        return false;
    }
}

public class NoOpResolver :  ResolutionBase
{
    public override bool TryResolve()
    {
        return false;
    }
}

public class AlreadyResolvedHandler :  ResolutionBase
{
    public AlreadyResolvedHandler()
    {
    }

    public override bool TryResolve()
    {
        // Reports success once the user dismisses the notice.
        MessageBox.Show("This issue has already been resolved", "Notice");
        return true;
    }
}

public class NoticeResolver : ResolutionBase
{
    private String _Caption;
    private String _Message;

    public NoticeResolver(string Message)
    {
        this._Caption = "Notice";
        this._Message = Message;
    }

    public override bool TryResolve()
    {
        // A null or empty message shows nothing, and in either case the result is false.
        if (!string.IsNullOrEmpty(this._Message))
        {
            MessageBox.Show(this._Message, this._Caption);
        }

        return false;
    }
}

public class DownloadResolver :  ResolutionBase
{
    private String _Caption;
    private String _Message;

    public DownloadResolver(string Caption, string Message)
    {
        this._Caption = Caption;
        this._Message = Message;
    }

    public override bool TryResolve()
    {
        bool ret = false;

        try
        {
            // With no message there is no address to confirm or open, so the method returns false
            // without showing any dialog.
            if (!string.IsNullOrEmpty(this._Message))
            {
                // Only OK proceeds, while Cancel or closing the dialog leaves the result false.
                if (MessageBox.Show(this._Caption + "\n\nTo resolve this issue:\n1. this utility can download the following file.\n\n" + this._Message + "\n\n2. You then need to install the downloaded software.\n\nSelect OK to begin the download, or\nSelect Cancel to return to the application.", "Confirm File Download", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        WebBrowser wb;
                        wb = new System.Windows.Forms.WebBrowser();
                        wb.Visible = false;
                        wb.MinimumSize = new System.Drawing.Size(150, 150);
                        // The message text is used as the address, and passing true asks the
                        // control to open it in a new window, so the hidden control is never
                        // shown. ret becomes true once navigation starts without throwing, not
                        // once the file is downloaded or installed.
                        wb.Navigate(this._Message, true);
                        ret = true;
                    }
                    catch(Exception ex)
                    {
                        // A navigation failure is reported with the address and the exception
                        // text, and the result stays false.
                        MessageBox.Show("Failed to navigate to location" + "\n\nFile:\t" + this._Message + "\n\nCause:\t" + ex.Message, "Failed to browse to file", MessageBoxButtons.OK);
                    }
                }
            }
        }
        catch
        {
        }

        // Any other exception, including one from the dialogs, is swallowed, so callers only ever
        // see true or false.
        return ret;
    }
}

public class LogWriter
{
    protected static String Empty = "";
    protected static String Indent1 = "   ";
    protected static String Indent2 = "      ";
    protected static String Indent3 = "         ";
    protected static String Indent4 = "            ";
    protected static String Indent5 = "               ";
    protected static String Indent6 = "                     ";

    protected static readonly String RequiredEnvironmentNote = "Environment [Required]";
    protected static readonly String PscadX4Note = "Environment [Not required if PSCAD X4 | Edit | Workspace Options | Build | Compiler | Environment variables = 'Private to process only']";
    protected static readonly String Pscad4Note = "Environment [Not required if PSCAD 4.x | File | Application Options | Dependencies | Fortran Compiler | Number Format (locale) = 'Use English (USA) number format']";
    protected static readonly String Pscad46Note = "Environment [Not required if PSCAD 4.6 | File | Application Options | Dependencies | Fortran Compiler | Number Format (locale) = 'Use English (USA) number format']";
    protected static readonly String Pscad5Note = "Environment [Not required if PSCAD 5 | File | Application Options | Dependencies | Fortran Compiler | Number Format (locale) = 'Use English (USA) number format']";

    public static String UnknownLocation = "<unknown>";

    public LogWriter()
    {
    }

    public virtual void Refresh()
    {
    }

    public virtual void Reset()
    {
    }

    protected virtual void OnLoad()
    {
    }

    protected virtual void Flush()
    {
    }

    public virtual void Close()
    {
    }

    protected void NotifyChanged()
    {
        this.RaiseLogWritten(new EventArgs());
    }

    public delegate void LogHandler(object sender, EventArgs e);

    private static LogHandler _LogWritten;

    /// <summary>
    /// Reads the current list, builds a combined copy and swaps it in only if no other thread has
    /// replaced the list in the meantime; otherwise it retries with the newer list. Delegates are
    /// immutable, so no lock is needed and concurrent subscriptions are not lost.
    /// </summary>
    public static void SubscribeLogWritten(LogHandler value)
    {
        LogHandler current = _LogWritten;
        LogHandler previous;

        do
        {
            previous = current;
            LogHandler combined = (LogHandler)Delegate.Combine(previous, value);
            current = System.Threading.Interlocked.CompareExchange(ref _LogWritten, combined, previous);
        }
        while ((object)current != (object)previous);
    }

    /// <summary>
    /// Uses the same retry loop as subscribing, and removing a handler that was never added leaves
    /// the list as it was.
    /// </summary>
    public static void UnsubscribeLogWritten(LogHandler value)
    {
        LogHandler current = _LogWritten;
        LogHandler previous;

        do
        {
            previous = current;
            LogHandler removed = (LogHandler)Delegate.Remove(previous, value);
            current = System.Threading.Interlocked.CompareExchange(ref _LogWritten, removed, previous);
        }
        while ((object)current != (object)previous);
    }

    protected void RaiseLogWritten(EventArgs e)
    {
        try
        {
            // Copying the list to a local keeps the null check and the call on the same list, even
            // if another thread unsubscribes in between.
            LogHandler handler = _LogWritten;

            // A null argument raises nothing.
            if (handler != null && e != null)
            {
                // A handler that throws stops the handlers after it in the list from running, and
                // the exception goes no further than this method.
                handler(this, e);
            }
        }
        catch
        {
        }
    }

    public delegate void MessageHandler(object sender, LogMessage message);

    private static MessageHandler _MessageWritten;

    public static void SubscribeMessageWritten(MessageHandler value)
    {
        MessageHandler current = _MessageWritten;
        MessageHandler previous;

        do
        {
            previous = current;
            MessageHandler combined = (MessageHandler)Delegate.Combine(previous, value);
            current = System.Threading.Interlocked.CompareExchange(ref _MessageWritten, combined, previous);
        }
        while ((object)current != (object)previous);
    }

    public static void UnsubscribeMessageWritten(MessageHandler value)
    {
        MessageHandler current = _MessageWritten;
        MessageHandler previous;

        do
        {
            previous = current;
            MessageHandler removed = (MessageHandler)Delegate.Remove(previous, value);
            current = System.Threading.Interlocked.CompareExchange(ref _MessageWritten, removed, previous);
        }
        while ((object)current != (object)previous);
    }

    protected static void RaiseMessageWritten(LogMessage e)
    {
        try
        {
            MessageHandler handler = _MessageWritten;

            if (handler != null && e != null)
            {
                // A static method has no instance, so every message arrives with a null sender,
                // and handler exceptions are swallowed as in RaiseLogWritten.
                handler(null, e);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Every WriteLine and WriteBlankLine variant passes through this single funnel.
    /// </summary>
    protected static void WriteMessage(LogMessage e)
    {
        LogWriter.RaiseMessageWritten(e);
    }

    /// <summary>
    /// Informational lines go through the same message channel as every other line, so anyone
    /// listening to it receives ordinary log text too.
    /// </summary>
    protected static void WriteLine(string Message)
    {
        LogWriter.WriteMessage(new LogMessage(LogCategories.a, Message));
    }

    protected static void WriteLine(string Message, bool Done)
    {
        // Works like the one-argument form, with Done passed unchanged to the LogMessage.
        LogWriter.WriteMessage(new LogMessage(LogCategories.a, Message, Done));
    }

    protected static void WriteBlankLine()
    {
        // Sends a single space rather than an empty string as the line text.
        LogWriter.WriteMessage(new LogMessage(LogCategories.a, " "));
    }
}

public class UninstallEntry
{
    /// <summary>
    /// Every string field starts as empty text rather than null, except ViewSuffix, which starts as
    /// "_??".
    /// </summary>
    public string DisplayName = "";
    public string DisplayVersion = "";
    public string InstallLocation = "";
    public string ViewSuffix = "_??";
    public string Comment = "";

    /// <summary>
    /// This returns DisplayName, with DisplayVersion appended after a space unless the name already
    /// contains it.
    /// For example, "Fortran" and "Compiler" give "Fortran Compiler", while "Fortran Compiler" and
    /// "Compiler" stay unchanged.
    /// </summary>
    public string GetNameAndVersion()
    {
        string name = this.DisplayName;

        // Contains compares case-sensitively, so the name "Fortran compiler" with the version
        // "Compiler" still becomes "Fortran compiler Compiler".
        if (!string.IsNullOrEmpty(this.DisplayVersion) && !name.Contains(this.DisplayVersion))
        {
            name = name + " " + this.DisplayVersion;
        }

        return name;
    }
}
