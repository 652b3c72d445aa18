using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The program's window on a machine of its own: both license databases, the lock file of the
/// lock stand-in and the service folder of the sc stand-in live under Root. Dialogs are answered
/// in the order given, the way a user would.
/// </summary>
public sealed class Machine : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid().ToString("N"));
    public readonly LicenseUpdateForm Window;
    private readonly Queue<string[]> answers = new Queue<string[]>();
    private readonly List<string> unexpected = new List<string>();

    static Machine()
    {
        // Mono keeps HKLM in files under MONO_REGISTRY_PATH: a folder of this run's, seeded with
        // the Visual C++ runtime that the lock library needs, and a 2015-2019 x64 one.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "security-test-registry-" + Guid.NewGuid().ToString("N")));
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{VC-2015-2022-x86}"))
        {
            key.SetValue("DisplayName", "Microsoft Visual C++ 2015-2022 Redistributable (x86) - 14.38.33130");
            key.SetValue("DisplayVersion", "14.38.33130.0");
        }
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}"))
        {
            key.SetValue("DisplayName", "Microsoft Visual C++ 2015-2019 Redistributable (x64) - 14.29.30133");
            key.SetValue("DisplayVersion", "14.29.30133");
        }
        // In a test host the executable is the host's, so the program's folder is pointed at the
        // folder that holds Security.exe and sx32w.dll.
        typeof(LicenseActions).GetField("appDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, AppDomain.CurrentDomain.BaseDirectory);
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    public Machine()
    {
        Directory.CreateDirectory(Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("SX32W_LOCK_FILE", Path.Combine(Root, "lock.txt"));
        Environment.SetEnvironmentVariable("SC_STATE_DIR", Path.Combine(Root, "services"));
        Window = new LicenseUpdateForm();
        Window.Show();
    }

    public string Legacy
    {
        get { return LicenseDatabaseFile.GetLegacyFile(); }
    }

    public string Migrated
    {
        get { return LicenseDatabaseFile.GetMigratedFile(); }
    }

    /// <summary>
    /// Installs the License Manager service, stopped, with the service control command.
    /// </summary>
    public void InstallService()
    {
        using (Process sc = Process.Start(new ProcessStartInfo("sc", "create lmgrd-hvdc") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            sc.WaitForExit();
        }
    }

    public string File(string name)
    {
        return Path.Combine(Root, name);
    }

    /// <summary>
    /// Answers: a dialog's title, then the button to press, or a file path to type into a file
    /// dialog and open. Returns what the job wrote to the log.
    /// </summary>
    public string Run(string menuItem, params string[] dialogs)
    {
        for (int index = 0; index < dialogs.Length; index += 2)
        {
            answers.Enqueue(new string[] { dialogs[index], dialogs[index + 1] });
        }
        int start = Window.Messages.Length;
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += (sender, e) => Answer();
        timer.Start();
        try
        {
            ToolStripMenuItem actions = (ToolStripMenuItem)Window.MainMenuStrip.Items[0];
            foreach (ToolStripItem item in actions.DropDownItems)
            {
                if (item.Text == menuItem)
                {
                    item.PerformClick();
                }
            }
        }
        finally
        {
            timer.Stop();
            timer.Dispose();
        }
        Assert.Empty(unexpected);
        Assert.Empty(answers);
        return Window.Messages.Substring(start);
    }

    private void Answer()
    {
        foreach (Form form in new ArrayList(Application.OpenForms))
        {
            if (form == Window || !form.Visible)
            {
                continue;
            }
            if (answers.Count == 0 || !form.Text.Contains(answers.Peek()[0]))
            {
                unexpected.Add(form.Text);
                form.Close();
                continue;
            }
            string answer = answers.Dequeue()[1];
            foreach (Control control in form.Controls)
            {
                if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown && answer.StartsWith("/"))
                {
                    // The editable box is the file name: type the path, then press Open or Save.
                    control.Text = answer;
                    answer = ((Button)form.AcceptButton).Text;
                    break;
                }
            }
            foreach (Control control in Controls(form))
            {
                if (control is Button && control.Text == answer)
                {
                    ((Button)control).PerformClick();
                    return;
                }
            }
            unexpected.Add(form.Text + ": no " + answer);
            form.Close();
        }
    }

    public static IEnumerable<Control> Controls(Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            yield return control;
            foreach (Control child in Controls(control))
            {
                yield return child;
            }
        }
    }

    public void Dispose()
    {
        Window.Close();
        Window.Dispose();
        // Root stays: the file dialogs open in the folder last picked from.
    }
}
