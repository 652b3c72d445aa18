/*
 * Reads the 64-bit LocalMachine registry under the installed-versions setup key and gathers each
 * sharedhost value into parsed versions and formatted text lines, which Close then writes to the
 * log. One instance lives in a static field. The constructor registers itself there, and Start
 * creates the instance on first use. Refresh rebuilds both lists and swallows any registry error,
 * so a failed scan keeps whatever lines were gathered before it.
 */
using Microsoft.Win32;
using System;
using System.Collections;

public class VersionDetector : LogWriter, DetectorBase
{
  /// <summary>
  /// Every constructor call overwrites this, so the newest VersionDetector becomes the shared one.
  /// </summary>
  private static VersionDetector instance;
  public static bool AnnounceDetection;
  private static readonly string InstalledVersionsKey;
  /// <summary>
  /// Holds display text for every accepted value, including Path, while versions holds only parsed
  /// Version objects.
  /// </summary>
  private ArrayList lines;
  private ArrayList versions;

  public static VersionDetector GetInstance()
  {
    return VersionDetector.instance;
  }

  private static void SetInstance(VersionDetector value)
  {
    VersionDetector.instance = value;
  }

  public VersionDetector()
  {
    VersionDetector.SetInstance(this);
    this.lines = new ArrayList();
    this.versions = new ArrayList();
  }

  public override void Refresh()
  {
    if (VersionDetector.AnnounceDetection)
      LogWriter.WriteLine("Detecting .NET versions...");
    // Versions and lines are rebuilt on every refresh, so Close reflects only the latest scan.
    this.lines = new ArrayList();
    this.versions = new ArrayList();
    try
    {
      // On a 32-bit operating system the scan stops here with both lists empty, so Close reports
      // none detected.
      if (!Environment.Is64BitOperatingSystem)
        return;
      RegistryKey baseKey = null;
      RegistryKey setupKey = null;
      try
      {
        try
        {
          baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
          if (baseKey == null)
            return;
          setupKey = baseKey.OpenSubKey(VersionDetector.InstalledVersionsKey, false);
          if (setupKey == null || setupKey.SubKeyCount <= 0)
            return;
          string[] archNames = setupKey.GetSubKeyNames();
          for (int index = 0; index < archNames.Length; index++)
          {
            // Subkeys with no children are skipped, and only those holding a sharedhost subkey
            // contribute values.
            using (RegistryKey archKey = setupKey.OpenSubKey(archNames[index]))
            {
              if (archKey.SubKeyCount <= 0)
                continue;
              RegistryKey hostKey = archKey.OpenSubKey("sharedhost");
              if (hostKey == null)
                continue;
              string[] valueNames = hostKey.GetValueNames();
              for (int valueIndex = 0; valueIndex < valueNames.Length; valueIndex++)
              {
                string name = valueNames[valueIndex];
                // A non-string value makes this cast throw, ending the whole scan through the
                // catch below.
                string value = (string) hostKey.GetValue(name);
                string prefix;
                // Path is matched case-insensitively and logged unindented without parsing; other
                // values must parse, so " 8.0.1 " trims to 8.0.1 and is kept.
                if (string.Compare(name, "Path", true) == 0)
                {
                  prefix = "";
                }
                else
                {
                  if (string.IsNullOrEmpty(value))
                    continue;
                  value = value.Trim();
                  Version version = null;
                  if (!Version.TryParse(value, out version))
                    continue;
                  this.versions.Add(version);
                  prefix = LogWriter.Indent1;
                }
                // The name is padded to eight characters, giving Indent1 + "Version : 8.0.1".
                string line = string.Format("{0}{1,-8}: {2}", prefix, name, value);
                this.lines.Add(line);
              }
              hostKey.Close();
            }
          }
        }
        catch
        {
        }
      }
      finally
      {
        if (setupKey != null)
          setupKey.Close();
      }
    }
    catch
    {
    }
  }

  public override void Reset()
  {
  }

  protected override void OnLoad()
  {
  }

  public override void Close()
  {
    try
    {
      LogWriter.WriteBlankLine();
      LogWriter.WriteLine("Detected .NET versions", true);
      // The check uses versions, not lines, so a lone Path line still prints "None detected".
      if (this.versions == null || this.versions.Count == 0)
      {
        LogWriter.WriteLine(LogWriter.Indent1 + "None detected");
      }
      else
      {
        foreach (string line in this.lines)
          LogWriter.WriteLine(LogWriter.Indent1 + line);
      }
    }
    catch
    {
    }
  }

  public static void Start(bool force)
  {
    // The first call always refreshes, even with force false; later calls refresh only when force
    // is true.
    if (VersionDetector.GetInstance() == null)
    {
      new VersionDetector();
      force = true;
    }
    if (!force)
      return;
    VersionDetector.GetInstance().Refresh();
  }

  static VersionDetector()
  {
    VersionDetector.AnnounceDetection = true;
    VersionDetector.InstalledVersionsKey = "SOFTWARE\\dotnet\\Setup\\InstalledVersions";
  }
}
