/*
 * Turns exceptions into indented plain-text reports. Dispatch picks a describer by the exception's
 * exact runtime type and falls back to the generic BuildReport. Each describer writes a heading, a
 * Cause line and type-specific properties, plus the stack trace at Detailed level. It then appends
 * the inner exception through DescribeBrief, which re-enters Dispatch at Brief level, so the whole
 * inner chain follows as nested blocks. Every call builds its own StringBuilder and shares no
 * mutable state, and failures while reading exception properties are caught so a partial report
 * still comes back.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;

public static partial class ExceptionFormatter
{
    /// <summary>
    /// Filled by the static constructor with five lowercase words; the shown methods never read it.
    /// </summary>
    private static string[] DatabaseKeywords;
    /// <summary>
    /// Filled by the static constructor with two phrases; the shown methods never read it.
    /// </summary>
    private static string[] LockMessages;
    /// <summary>
    /// Set to false by the static constructor.
    /// </summary>
    private static bool Suppressed;

    /// <summary>
    /// Brief drops the caller line and stack traces, and in BuildReport also the invoking type and
    /// method lines; inner exceptions are always rendered at Brief level whatever level the outer
    /// report used.
    /// </summary>
    public enum DetailLevel
    {
        Brief = 0,
        Detailed = 1
    }

    /// <summary>
    /// Returns exactly what BuildReport returns, so any change to BuildReport also changes the
    /// output of every fallback branch in Dispatch.
    /// </summary>
    private static string Format(Exception exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        return ExceptionFormatter.BuildReport(exception, caller, level);
    }

    /// <summary>
    /// Generic formatter used for any type Dispatch has no dedicated describer for. It is also
    /// callable directly with a caller name. For example, BuildReport(new TimeoutException("late"),
    /// "Save", Detailed) writes "Exception:", "Caller: Save", "Cause: late", "Type:
    /// System.TimeoutException" and, if the exception was thrown, the invoking type, method and
    /// stack, then any inner chain.
    /// </summary>
    public static string BuildReport(Exception exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("Exception:");
        try
        {
            // The caller line is written only at Detailed level and only when a name was given;
            // Dispatch turns an empty name into null, so it is skipped too.
            if (level == ExceptionFormatter.DetailLevel.Detailed && caller != null)
            {
                stringBuilder.AppendLine("   Caller: " + caller);
            }
            if (exception != null)
            {
                // An empty or null message gets a placeholder so the Cause line is never left
                // blank.
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                stringBuilder.AppendLine("   Type: " + exception.GetType()?.ToString());
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    // TargetSite is null for an exception that was constructed but never thrown,
                    // so the invoking type and method lines are then left out.
                    if (exception.TargetSite != null)
                    {
                        if (exception.TargetSite.DeclaringType != null && exception.TargetSite.DeclaringType.FullName != null)
                        {
                            stringBuilder.AppendLine("   Invoking Type: " + exception.TargetSite.DeclaringType.FullName);
                        }
                        stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                    }
                    AppendStackTrace(ref stringBuilder, exception.StackTrace);
                }
                // Recurses through Dispatch at Brief level; a null inner exception yields an empty
                // string, which ends the chain.
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                // Null input still gives a report with the heading, so callers always get
                // non-empty text.
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            // Lines appended before the failure stay in the builder, so the report is partial
            // rather than lost.
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Describes a reflection-invocation wrapper; its useful detail usually sits in the inner
    /// exception, which is appended below at Brief level. For example, an invoked method throwing
    /// ArgumentNullException("x") gives this block, then an "ArgumentNullException:" block with
    /// "Param: x", and then the note.
    /// </summary>
    private static string DescribeTargetInvocation(TargetInvocationException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("TargetInvocationException:");
        try
        {
            if (exception == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else
            {
                if (!string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                if (exception.TargetSite != null)
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        // The note is written after the try block, so it appears even for null input or after a
        // failure, and always after the inner-exception block.
        stringBuilder.AppendLine();
        stringBuilder.AppendLine("   Note: You may need to update the application");
        stringBuilder.AppendLine();
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Adds the security-specific properties of the exception. It is one of two describers, with
    /// BuildReport, that print the caller.
    /// </summary>
    private static string DescribeSecurity(System.Security.SecurityException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("SecurityException:");
        try
        {
            if (level == ExceptionFormatter.DetailLevel.Detailed && caller != null)
            {
                stringBuilder.AppendLine("   Caller: " + caller);
                stringBuilder.AppendLine();
            }
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                // Demanded, FirstPermissionThatFailed and Method may be null; the null-conditional
                // then yields null and the line ends right after its label instead of throwing.
                stringBuilder.AppendLine("   Demand: " + exception.Demanded?.ToString());
                // Action is an enum value, so this line always has content.
                stringBuilder.AppendLine("   Action: " + exception.Action.ToString());
                stringBuilder.AppendLine("   Failed: " + exception.FirstPermissionThatFailed?.ToString());
                stringBuilder.AppendLine("   Method: " + exception.Method?.ToString());
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
                stringBuilder.AppendLine();
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        stringBuilder.AppendLine();
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Same layout as the other argument describers, plus the parameter name; a missing ParamName
    /// is written as "(null)".
    /// </summary>
    private static string DescribeArgumentNull(ArgumentNullException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("ArgumentNullException:");
        try
        {
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                // Reading TargetSite uses reflection and can throw; this inner catch replaces only
                // the Method line, and the rest of the report continues instead of dropping into
                // the outer catch.
                try
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                catch
                {
                    stringBuilder.AppendLine("   Method: (unknown)");
                }
                if (string.IsNullOrEmpty(exception.ParamName))
                {
                    stringBuilder.AppendLine("   Param: (null)");
                }
                else
                {
                    stringBuilder.AppendLine("   Param: " + exception.ParamName);
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Handles only exact ArgumentException. Derived types such as ArgumentOutOfRangeException do
    /// not reach it, because Dispatch compares types for equality.
    /// </summary>
    private static string DescribeArgument(ArgumentException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("ArgumentException:");
        try
        {
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                try
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                catch
                {
                    stringBuilder.AppendLine("   Method: (unknown)");
                }
                if (!string.IsNullOrEmpty(exception.ParamName))
                {
                    stringBuilder.AppendLine("   ParamName: " + exception.ParamName);
                }
                else
                {
                    stringBuilder.AppendLine("   ParamName: (null)");
                }
                // Any entries a thrower attached to Exception.Data are listed, one per line, each
                // key and value wrapped in angle brackets. A key "id" with value 7 prints as "<id>
                // = <7>".
                if (exception.Data != null && exception.Data.Count > 0)
                {
                    stringBuilder.AppendLine("   Data:");
                    foreach (DictionaryEntry dictionaryEntry in exception.Data)
                    {
                        stringBuilder.AppendFormat("      <{0}> = <{1}>", dictionaryEntry.Key, dictionaryEntry.Value);
                        stringBuilder.AppendLine();
                    }
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Follows the common layout: Cause, guarded Method line, stack at Detailed level, then the
    /// Brief inner chain.
    /// </summary>
    private static string DescribeNotSupported(NotSupportedException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("NotSupportedException:");
        try
        {
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                try
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                catch
                {
                    stringBuilder.AppendLine("   Method: (unknown)");
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Also used by Dispatch for WebException, which derives from InvalidOperationException; such
    /// reports therefore carry the "InvalidOperationException:" heading.
    /// </summary>
    private static string DescribeInvalidOperation(InvalidOperationException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("InvalidOperationException:");
        try
        {
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                // Unlike the neighbouring describers, the TargetSite read here has no inner try,
                // so a failure jumps to the outer catch and skips the stack and inner chain.
                stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Follows the common layout, with TargetSite guarded by its own try.
    /// </summary>
    private static string DescribeMemberAccess(MemberAccessException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("MemberAccessException:");
        try
        {
            if (exception != null)
            {
                if (string.IsNullOrEmpty(exception.Message))
                {
                    stringBuilder.AppendLine("   Cause: (unknown)");
                }
                else
                {
                    stringBuilder.AppendLine("   Cause: " + exception.Message);
                }
                try
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                catch
                {
                    stringBuilder.AppendLine("   Method: (unknown)");
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
        }
        catch (Exception ex)
        {
            stringBuilder.AppendLine("   Unable to show cause due to " + ex.Message);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds the text for a Windows Forms thread-exception event. Any failure, including a null
    /// args, is swallowed by the outer catch, so at least the heading is always returned.
    /// </summary>
    public static string DescribeThreadException(ThreadExceptionEventArgs args)
    {
        bool describedFully = false;
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("Application.ThreadException:");
        try
        {
            Exception ex = args.Exception;
            if (ex == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else if (ex.Message == null)
            {
                stringBuilder.AppendLine("   Cause: (unknown)");
            }
            else
            {
                describedFully = false;
                try
                {
                    // Tries the full Detailed report first; only if Describe throws does the flag
                    // stay false and the short fallback below run.
                    string detailedReport = Describe(args.Exception);
                    stringBuilder.AppendLine(" ");
                    stringBuilder.AppendLine("Caused by...");
                    stringBuilder.AppendLine(" ");
                    stringBuilder.Append(detailedReport);
                    describedFully = true;
                }
                catch
                {
                }
                if (!describedFully)
                {
                    // The fallback reads the exception directly and prints the stack without going
                    // through Dispatch, so it does not depend on the describer that just failed.
                    stringBuilder.AppendLine("   Type: " + ex.GetType()?.ToString());
                    if (ex.Message != null)
                    {
                        stringBuilder.AppendLine("   Cause: " + ex.Message);
                    }
                    if (ex.StackTrace != null)
                    {
                        AppendStackTrace(ref stringBuilder, ex.StackTrace);
                    }
                }
                // Runs after either branch, so the Brief inner chain follows both the full report
                // and the fallback.
                stringBuilder.AppendLine(" ");
                stringBuilder.Append(DescribeBrief(ex.InnerException));
            }
        }
        catch
        {
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Same flow as DescribeThreadException, for an AppDomain unhandled-exception event.
    /// </summary>
    public static string DescribeUnhandledException(UnhandledExceptionEventArgs args)
    {
        bool describedFully = false;
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("Domain.UnhandledException:");
        try
        {
            // ExceptionObject is typed object; if it is not an Exception the cast throws, the
            // outer catch swallows it, and only the heading is returned.
            Exception ex = (Exception)args.ExceptionObject;
            if (ex == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else if (ex.Message == null)
            {
                stringBuilder.AppendLine("   Cause: (unknown)");
            }
            else
            {
                describedFully = false;
                try
                {
                    string detailedReport = Describe(ex);
                    stringBuilder.AppendLine(" ");
                    stringBuilder.AppendLine("Caused by...");
                    stringBuilder.AppendLine(" ");
                    stringBuilder.Append(detailedReport);
                    describedFully = true;
                }
                catch
                {
                }
                if (!describedFully)
                {
                    stringBuilder.AppendLine("   Type: " + ex.GetType()?.ToString());
                    if (ex.Message != null)
                    {
                        stringBuilder.AppendLine("   Cause: " + ex.Message);
                    }
                    if (ex.StackTrace != null)
                    {
                        AppendStackTrace(ref stringBuilder, ex.StackTrace);
                    }
                }
                stringBuilder.AppendLine(" ");
                stringBuilder.Append(DescribeBrief(ex.InnerException));
            }
        }
        catch
        {
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Used for every inner exception, which keeps nested blocks short: at Brief level no stack
    /// traces are written.
    /// </summary>
    private static string DescribeBrief(Exception exception)
    {
        return ExceptionFormatter.Dispatch(exception, null, ExceptionFormatter.DetailLevel.Brief);
    }

    /// <summary>
    /// Main public entry point: the full Detailed report with no caller line.
    /// </summary>
    public static string Describe(Exception exception)
    {
        return ExceptionFormatter.Dispatch(exception, null, ExceptionFormatter.DetailLevel.Detailed);
    }

    /// <summary>
    /// Exact type equality is used, not an "is" test, so a subclass of a listed type (for example
    /// ArgumentOutOfRangeException, or a generic FaultException of some detail type) skips its
    /// branch and falls through to the generic report.
    /// </summary>
    private static string Dispatch(Exception exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        // Null input returns an empty string, which lets DescribeBrief be appended unconditionally
        // for missing inner exceptions.
        if (exception == null)
        {
            return "";
        }
        // Normalising empty to null lets the describers test only for null before printing a
        // caller line.
        if (string.IsNullOrEmpty(caller))
        {
            caller = null;
        }
        Type type = exception.GetType();
        if (type == typeof(TargetInvocationException))
        {
            return ExceptionFormatter.DescribeTargetInvocation((TargetInvocationException)exception, caller, level);
        }
        if (type == typeof(System.Security.SecurityException))
        {
            return ExceptionFormatter.DescribeSecurity((System.Security.SecurityException)exception, caller, level);
        }
        if (type == typeof(ArgumentNullException))
        {
            return ExceptionFormatter.DescribeArgumentNull((ArgumentNullException)exception, caller, level);
        }
        if (type == typeof(ArgumentException))
        {
            return ExceptionFormatter.DescribeArgument((ArgumentException)exception, caller, level);
        }
        if (type == typeof(NotSupportedException))
        {
            return ExceptionFormatter.DescribeNotSupported((NotSupportedException)exception, caller, level);
        }
        if (type == typeof(MemberAccessException))
        {
            return ExceptionFormatter.DescribeMemberAccess((MemberAccessException)exception, caller, level);
        }
        if (type == typeof(InvalidOperationException))
        {
            return ExceptionFormatter.DescribeInvalidOperation((InvalidOperationException)exception, caller, level);
        }
        // Every Format call in this method goes to the single Format(Exception, ...) overload:
        // these types all get the generic BuildReport output.
        if (type == typeof(TimeoutException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(FileNotFoundException))
        {
            return ExceptionFormatter.DescribeFileNotFound((FileNotFoundException)exception, caller, level);
        }
        if (type == typeof(FileLoadException))
        {
            return ExceptionFormatter.DescribeFileLoad((FileLoadException)exception, caller, level);
        }
        if (type == typeof(InvalidDataException))
        {
            return ExceptionFormatter.DescribeInvalidData((InvalidDataException)exception, caller, level);
        }
        if (type == typeof(System.Net.HttpListenerException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(CommunicationException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(AddressAlreadyInUseException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(EndpointNotFoundException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(FaultException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(System.ServiceModel.Security.SecurityNegotiationException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(System.IdentityModel.Tokens.SecurityTokenValidationException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(System.Net.Sockets.SocketException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(ActionNotSupportedException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        if (type == typeof(ProtocolException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        // WebException is a subclass of InvalidOperationException, which makes this cast valid.
        if (type == typeof(System.Net.WebException))
        {
            return ExceptionFormatter.DescribeInvalidOperation((System.Net.WebException)exception, caller, level);
        }
        if (type == typeof(System.Security.Cryptography.CryptographicException))
        {
            return ExceptionFormatter.Format(exception, caller, level);
        }
        return ExceptionFormatter.Format(exception, caller, level);
    }

    /// <summary>
    /// Level-gated wrapper: it appends the stack only at Detailed level, so callers may pass their
    /// level straight through.
    /// </summary>
    private static void AppendStackTrace(ref StringBuilder builder, string stackTrace, ExceptionFormatter.DetailLevel level)
    {
        if (level == ExceptionFormatter.DetailLevel.Detailed)
        {
            AppendStackTrace(ref builder, stackTrace);
        }
    }

    /// <summary>
    /// A null or empty trace, as on a never-thrown exception, adds nothing, not even the "Stack:"
    /// label.
    /// </summary>
    private static void AppendStackTrace(ref StringBuilder builder, string stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace))
        {
            return;
        }
        builder.AppendLine("   Stack:");
        foreach (string line in LicenseLineUtil.WithoutBlankLines(LicenseLineUtil.SplitLines(stackTrace)))
        {
            // Each line returned by LicenseLineUtil is trimmed and re-indented by six spaces, so
            // frames line up under the label whatever indentation the runtime used.
            builder.AppendLine("      " + line.Trim());
        }
    }

    /// <summary>
    /// Adds the file name and the FusionLog to the common fields. Its catch is empty, so a failure
    /// returns whatever was written before it with no error line.
    /// </summary>
    public static string DescribeFileNotFound(FileNotFoundException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("FileNotFoundException:");
        try
        {
            if (exception == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else if (exception.Message != null)
            {
                stringBuilder.AppendLine("   Cause: " + exception.Message);
                if (exception.FileName != null)
                {
                    stringBuilder.AppendLine("   File: " + exception.FileName);
                }
                if (exception.FusionLog != null)
                {
                    // FusionLog can span several lines, so it is appended as-is and the line is
                    // closed afterwards rather than passed to AppendLine with a label.
                    stringBuilder.Append("   Fusion: " + exception.FusionLog);
                    stringBuilder.AppendLine();
                }
                if (exception.TargetSite != null)
                {
                    stringBuilder.AppendLine("   Target: " + exception.TargetSite?.ToString());
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (unknown)");
            }
        }
        catch
        {
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Same layout as DescribeFileNotFound, except that the target line is labelled "Method:".
    /// </summary>
    public static string DescribeFileLoad(FileLoadException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("FileLoadException:");
        try
        {
            if (exception == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else if (exception.Message != null)
            {
                stringBuilder.AppendLine("   Cause: " + exception.Message);
                if (exception.FileName != null)
                {
                    stringBuilder.AppendLine("   File: " + exception.FileName);
                }
                if (exception.FusionLog != null)
                {
                    stringBuilder.Append("   Fusion: " + exception.FusionLog);
                    stringBuilder.AppendLine();
                }
                if (exception.TargetSite != null)
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (unknown)");
            }
        }
        catch
        {
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Shorter variant with no file fields; as in the two describers above, a null message ends the
    /// report at "(unknown)" and failures are swallowed silently.
    /// </summary>
    public static string DescribeInvalidData(InvalidDataException exception, string caller, ExceptionFormatter.DetailLevel level)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("InvalidDataException:");
        try
        {
            if (exception == null)
            {
                stringBuilder.AppendLine("   Cause: (null)");
            }
            else if (exception.Message != null)
            {
                stringBuilder.AppendLine("   Cause: " + exception.Message);
                if (exception.TargetSite != null)
                {
                    stringBuilder.AppendLine("   Method: " + exception.TargetSite?.ToString());
                }
                if (level == ExceptionFormatter.DetailLevel.Detailed)
                {
                    AppendStackTrace(ref stringBuilder, exception.StackTrace, level);
                }
                stringBuilder.Append(DescribeBrief(exception.InnerException));
            }
            else
            {
                stringBuilder.AppendLine("   Cause: (unknown)");
            }
        }
        catch
        {
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Runs once, before the class is first used, and sets the three static fields to fixed values.
    /// </summary>
    static ExceptionFormatter()
    {
        ExceptionFormatter.DatabaseKeywords = new string[] { "database", "column", "table", "row", "mysql" };
        ExceptionFormatter.LockMessages = new string[] { "already released", "already owned" };
        ExceptionFormatter.Suppressed = false;
    }
}
