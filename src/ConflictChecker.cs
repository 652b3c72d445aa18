/*
 * Scans the running processes for programs that must be closed first, reporting each match through
 * a static event and returning the matches as a flag set. CheckConflicts takes one snapshot from
 * Process.GetProcesses and tests each lowercased process name against each target bit the caller
 * requested. For every match it logs an error line through LogError, which wraps the text in a
 * LogMessage and raises MessageLogged. BuildConflictMessage turns a flag set, such as the one
 * CheckConflicts returns, into a multi-line list. With no subscriber the scan still runs and
 * returns its result, but nothing is reported.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;

 public static class ConflictChecker
 {
   /// <summary>
   /// The placeholder ***** is replaced with a program's display name at each match through
   /// string.Replace.
   /// </summary>
   private const string StopMessage = "You must stop ***** before running this application.";

   private static ConflictTargets lastConflicts;

   public static event ConflictHandler MessageLogged;

   private static ConflictTargets LastConflicts
   {
     set { lastConflicts = value; }
   }

   [Flags]
   public enum ConflictTargets
   {
     None = 0,
     LicenseManager = 1,
     EnterLicense = 2,
     FixTools = 8,
     Pscad = 16, // 0x00000010
     LiveWire = 32, // 0x00000020
     ETran = 64, // 0x00000040
     Free = 128, // 0x00000080
     Beta = 256, // 0x00000100
     Alpha = 512 // 0x00000200
   }

   public delegate void ConflictHandler(object sender, LogMessage message);

   public static ConflictTargets CheckConflicts(ConflictTargets targets, bool silent)
   {
     // This is reset before the scan, and the final value is only stored after the loop finishes
     // or fails.
     LastConflicts = ConflictTargets.None;
     ConflictTargets found = ConflictTargets.None;
     try
     {
       LogBlankLine();
       LogInfo("   Checking for conflicting processes.");
       // The wait cursor is restored after both try blocks, so it is reset even when GetProcesses
       // itself throws.
       Cursor.Current = Cursors.WaitCursor;
       Process[] processes = Process.GetProcesses();
       for (int i = 0; i < processes.Length; i++)
       {
         Process process = processes[i];
         // Reading ProcessName can throw for a process that exited after the snapshot. The empty
         // catch skips that process, and the scan continues with the next one.
         try
         {
           if (string.IsNullOrEmpty(process.ProcessName))
             continue;

           // The Compare calls ignore case anyway, but the Contains checks are case-sensitive and
           // depend on this lowering; for example, a name such as LMGR-Enter becomes lmgr-enter
           // and matches.
           string name = process.ProcessName.ToLower();

           // The checks are independent, so one scan can set several bits. Two processes with the
           // same name add the same bit twice, which leaves the result unchanged but logs the
           // message twice.
           if ((targets & ConflictTargets.LicenseManager) == ConflictTargets.LicenseManager
               && string.Compare(name, "lmgrd-hvdc", true) == 0)
           {
             found |= ConflictTargets.LicenseManager;
             LogError(null, StopMessage.Replace("*****", "the License Manager"));
           }

           // This matches either of two exact names, or any name that contains lmgr-enter.
           if ((targets & ConflictTargets.EnterLicense) == ConflictTargets.EnterLicense
               && (string.Compare(name, "enter32", true) == 0
                   || string.Compare(name, "enter64", true) == 0
                   || name.Contains("lmgr-enter")))
           {
             found |= ConflictTargets.EnterLicense;
             LogError(null, "   " + StopMessage.Replace("*****", "the Enter License Key utility"));
           }

           // Both process names map to the single FixTools bit, and only their log texts differ.
           if ((targets & ConflictTargets.FixTools) == ConflictTargets.FixTools)
           {
             if (string.Compare(name, "FixUtility", true) == 0)
             {
               found |= ConflictTargets.FixTools;
               LogError(null, "   " + StopMessage.Replace("*****", "the Fix Utility"));
             }
             else if (string.Compare(name, "FixLock", true) == 0)
             {
               found |= ConflictTargets.FixTools;
               LogError(null, "   " + StopMessage.Replace("*****", "the Fix Lock utility"));
             }
           }

           if ((targets & ConflictTargets.Pscad) == ConflictTargets.Pscad
               && string.Compare(name, "pscad", true) == 0)
           {
             found |= ConflictTargets.Pscad;
             LogError(null, "   " + StopMessage.Replace("*****", "PSCAD"));
           }

           if ((targets & ConflictTargets.Free) == ConflictTargets.Free
               && string.Compare(name, "pscadfree", true) == 0)
           {
             found |= ConflictTargets.Free;
             LogError(null, "   " + StopMessage.Replace("*****", "PSCAD Free"));
           }

           if ((targets & ConflictTargets.Beta) == ConflictTargets.Beta
               && string.Compare(name, "pscadbeta", true) == 0)
           {
             found |= ConflictTargets.Beta;
             LogError(null, "   " + StopMessage.Replace("*****", "PSCAD Beta"));
           }

           if ((targets & ConflictTargets.Alpha) == ConflictTargets.Alpha
               && string.Compare(name, "pscadalpha", true) == 0)
           {
             found |= ConflictTargets.Alpha;
             LogError(null, "   " + StopMessage.Replace("*****", "PSCAD Alpha"));
           }

           if ((targets & ConflictTargets.LiveWire) == ConflictTargets.LiveWire
               && string.Compare(name, "LiveWire", true) == 0)
           {
             found |= ConflictTargets.LiveWire;
             LogError(null, "   " + StopMessage.Replace("*****", "LiveWire"));
           }

           // This is a substring test, so any name that includes e-tran, even with a prefix or
           // suffix, counts.
           if ((targets & ConflictTargets.ETran) == ConflictTargets.ETran
               && name.Contains("e-tran"))
           {
             found |= ConflictTargets.ETran;
             LogError(null, "   " + StopMessage.Replace("*****", "E-TRAN"));
           }
         }
         catch
         {
         }
       }
     }
     catch
     {
     }
     Cursor.Current = Cursors.Default;
     LastConflicts = found;
     return found;
   }

   /// <summary>
   /// Each set bit adds one line of prefix plus its display name, in this fixed order. For example,
   /// Pscad|LiveWire with prefix "- " yields "- PSCAD" followed by "- LiveWire".
   /// </summary>
   public static string BuildConflictMessage(ConflictTargets targets, string prefix)
   {
     StringBuilder builder = new StringBuilder();
     if ((targets & ConflictTargets.LicenseManager) == ConflictTargets.LicenseManager)
       builder.AppendLine(prefix + "License Manager");
     if ((targets & ConflictTargets.EnterLicense) == ConflictTargets.EnterLicense)
       builder.AppendLine(prefix + "Enter Licenses utility");
     if ((targets & ConflictTargets.FixTools) == ConflictTargets.FixTools)
       builder.AppendLine(prefix + "Fix Lock/Fix Utility applications");
     if ((targets & ConflictTargets.Pscad) == ConflictTargets.Pscad)
       builder.AppendLine(prefix + "PSCAD");
     if ((targets & ConflictTargets.Free) == ConflictTargets.Free)
       builder.AppendLine(prefix + "PSCAD Free");
     if ((targets & ConflictTargets.Beta) == ConflictTargets.Beta)
       builder.AppendLine(prefix + "PSCAD Beta");
     if ((targets & ConflictTargets.Alpha) == ConflictTargets.Alpha)
       builder.AppendLine(prefix + "PSCAD Alpha");
     if ((targets & ConflictTargets.LiveWire) == ConflictTargets.LiveWire)
       builder.AppendLine(prefix + "LiveWire");
     if ((targets & ConflictTargets.ETran) == ConflictTargets.ETran)
       builder.AppendLine(prefix + "E-TRAN");

     string message = builder.ToString();
     // None leaves the builder empty, so the method returns null instead of an empty string.
     if (string.IsNullOrEmpty(message))
       message = null;
     return message;
   }

   private static void RaiseMessageLogged(LogMessage message)
   {
     try
     {
       // The handler is copied to a local so that an unsubscribe between the null test and the
       // call cannot cause a null invoke. A null message is dropped.
       ConflictHandler handler = MessageLogged;
       if (handler != null && message != null)
         handler(null, message);
     }
     catch
     {
     }
   }

   private static void Log(LogMessage message)
   {
     RaiseMessageLogged(message);
   }

   private static void LogBlankLine()
   {
     Log(new LogMessage(LogCategories.a, " "));
   }

   private static void LogInfo(string text)
   {
     Log(new LogMessage(LogCategories.a, text));
   }

   /// <summary>
   /// The sender is passed through to LogMessage, and every call in CheckConflicts passes null.
   /// </summary>
   private static void LogError(object sender, string text)
   {
     Log(new LogMessage(sender, LogCategories.h, text));
   }
 }
