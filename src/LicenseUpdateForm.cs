/*
 * Starts the program and defines its main window, where every static message source writes into
 * one colour-coded log. Main hooks the exception handlers and runs the form. The form's
 * constructor builds the Actions menu, whose items each call one LicenseActions job, and
 * subscribes Write to six message sources. OnLoad then writes the system report through the same
 * Write path, and OnFormClosed undoes each subscription. MessageDialog is a separate three-button
 * prompt whose layout depends on its texts being set first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        // Both handlers are attached before Application.Run, so a failure while the form is built
        // or loaded already shows a message box. The first covers exceptions on the UI message
        // loop, the second those raised on other threads.
        Application.ThreadException += (sender, e) => MessageBox.Show(ExceptionFormatter.DescribeThreadException(e), "Error");
        AppDomain.CurrentDomain.UnhandledException += (sender, e) => MessageBox.Show(ExceptionFormatter.DescribeUnhandledException(e), "Error");
        Application.Run(new LicenseUpdateForm());
    }
}

public static class ProductInfo
{
    public static string SupportEmail = "support@updater.example";
}

/// <summary>
/// The main window: the Actions menu and the message log that every part of the program writes to.
/// </summary>
public class LicenseUpdateForm : Form
{
    public static bool TamperDetected;

    private readonly RichTextBox log;
    private readonly Font headingFont;

    public LicenseUpdateForm()
    {
        Text = "Security";
        ClientSize = new Size(900, 600);
        log = new RichTextBox();
        log.Dock = DockStyle.Fill;
        log.ReadOnly = true;
        log.WordWrap = false;
        log.Font = new Font(FontFamily.GenericMonospace, 9f);
        headingFont = new Font(log.Font, FontStyle.Bold);

        // Each item only forwards to a LicenseActions method, and the two key jobs are passed the
        // migrated database file. Results reach the log through the Changed event subscribed
        // below, not through return values.
        ToolStripMenuItem actions = new ToolStripMenuItem("&Actions");
        actions.DropDownItems.Add("Enter license keys...", null, (sender, e) => LicenseActions.UpdateLicenses(false, LicenseDatabaseFile.GetMigratedFile(), null));
        actions.DropDownItems.Add("Upgrade license keys and lock...", null, (sender, e) => LicenseActions.RunUpgrade(LicenseDatabaseFile.GetMigratedFile()));
        actions.DropDownItems.Add("Import a license database file...", null, (sender, e) => LicenseActions.ImportLicenseDatabase());
        actions.DropDownItems.Add("Synchronize license databases", null, (sender, e) => LicenseActions.SynchronizeDatabases());
        actions.DropDownItems.Add("Migrate license database", null, (sender, e) => LicenseActions.MigrateDatabase());
        actions.DropDownItems.Add("Delete license databases...", null, (sender, e) => LicenseActions.DeleteLicenseDatabases());
        actions.DropDownItems.Add(new ToolStripSeparator());
        actions.DropDownItems.Add("License Manager status", null, (sender, e) => LicenseActions.QueryServiceStatus());
        actions.DropDownItems.Add("Start License Manager", null, (sender, e) => LicenseActions.StartService());
        actions.DropDownItems.Add("Stop License Manager", null, (sender, e) => LicenseActions.StopService());
        actions.DropDownItems.Add(new ToolStripSeparator());
        actions.DropDownItems.Add("Lock and driver information", null, (sender, e) => LicenseActions.LogLockDriverInfo());
        actions.DropDownItems.Add(new ToolStripSeparator());
        actions.DropDownItems.Add("Save Messages...", null, (sender, e) => SaveMessages());
        MenuStrip menu = new MenuStrip();
        menu.Items.Add(actions);
        // The fill-docked log is added before the menu strip. Windows Forms docks the later-added
        // control first, so the top-docked menu takes its strip and the log fills the rest, rather
        // than the two overlapping.
        Controls.Add(log);
        Controls.Add(menu);
        MainMenuStrip = menu;

        // The sources are static, so each subscription keeps this form reachable. Every line here
        // has a matching removal in OnFormClosed, and the two sets must stay in step.
        LicenseActions.Changed += Write;
        ConflictChecker.MessageLogged += Write;
        LicenseDatabase.AddLogHandler(Write);
        DriverScanner.AddScanHandler(Write);
        VcRedistDetector.MessageWritten += Write;
        LogWriter.SubscribeMessageWritten(Write);
    }

    public string Messages
    {
        get { return log.Text; }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // The headings are written directly, while the detectors created below are expected to
        // send their own lines through the subscribed events.
        Write(null, new LogMessage(LogCategories.a, "Operating system", true));
        Write(null, new LogMessage(LogCategories.a, "   " + OsVersionInfo.GetFullOsDescription()));
        Write(null, new LogMessage(LogCategories.a, " "));
        Write(null, new LogMessage(LogCategories.a, ".NET Framework", true));
        // Enum.GetValues returns the members in value order, including None. Each detector is
        // refreshed and closed before the next one is made.
        foreach (FrameworkVersion version in Enum.GetValues(typeof(FrameworkVersion)))
        {
            FrameworkDetector detector = new FrameworkDetector();
            detector.SetEdition(version);
            detector.Refresh();
            detector.Close();
        }
        VersionDetector.Start(false);
        VersionDetector.GetInstance().Close();
        VcRedistDetector redistributables = new VcRedistDetector();
        redistributables.DetectRedistributables();
        redistributables.WriteReport();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Removing the handlers before base.OnFormClosed stops later static messages from writing
        // into a closed window.
        LicenseActions.Changed -= Write;
        ConflictChecker.MessageLogged -= Write;
        LicenseDatabase.RemoveLogHandler(Write);
        DriverScanner.RemoveScanHandler(Write);
        VcRedistDetector.MessageWritten -= Write;
        LogWriter.UnsubscribeMessageWritten(Write);
        base.OnFormClosed(e);
    }

    /// <summary>
    /// Headings are bold; errors, instructions and warnings each have their colour.
    /// </summary>
    private void Write(object sender, LogMessage message)
    {
        // A message carrying an action writes no text. It only turns the wait cursor on when the
        // action is ServiceAction.c and off for any other action.
        if (message.Action != null)
        {
            UseWaitCursor = message.Action == ServiceAction.c;
            return;
        }
        // An empty selection at the end of the text makes the colour and font set next apply to
        // the text appended after them, leaving earlier lines unchanged.
        log.SelectionStart = log.TextLength;
        log.SelectionLength = 0;
        switch (message.Category)
        {
            case LogCategories.h:
                log.SelectionColor = Color.Red;
                break;
            case LogCategories.d:
                log.SelectionColor = Color.Blue;
                break;
            case LogCategories.g:
                log.SelectionColor = Color.DarkOrange;
                break;
            default:
                log.SelectionColor = Color.Black;
                break;
        }
        log.SelectionFont = message.IsHeading ? headingFont : log.Font;
        // Any trailing newlines are trimmed and exactly one is added, so "Done\n\n" becomes one
        // line and no blank lines pile up.
        log.AppendText(message.Text.TrimEnd('\n') + Environment.NewLine);
    }

    private void SaveMessages()
    {
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Title = "Save Messages...";
            dialog.Filter = "txt files (*.txt)|*.txt";
            dialog.DefaultExt = ".txt";
            // The file is written only when the user confirms. Its content is the box's plain
            // text, so colours and bold are lost.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                File.WriteAllText(dialog.FileName, log.Text);
            }
        }
    }
}

/// <summary>
/// A message with three answers: Yes, No and Cancel, whose button texts can be set.
/// </summary>
public class MessageDialog : Form
{
    private readonly Label messageLabel = new Label();
    private readonly Button yesButton = new Button();
    private readonly Button noButton = new Button();
    private readonly Button cancelButton = new Button();
    private readonly Button[] buttons;

    public string Title { get; set; }
    public string Message { get; set; }
    public string YesText { get; set; }
    public string NoText { get; set; }

    public MessageDialog()
    {
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        messageLabel.AutoSize = true;
        // Each button's DialogResult closes the dialog with that result when clicked. Assigning
        // CancelButton below also makes Escape return Cancel.
        yesButton.DialogResult = DialogResult.Yes;
        noButton.DialogResult = DialogResult.No;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Text = "Cancel";
        buttons = new Button[] { yesButton, noButton, cancelButton };
        foreach (Button button in buttons)
        {
            button.AutoSize = true;
        }
        Controls.Add(messageLabel);
        Controls.AddRange(buttons);
        CancelButton = cancelButton;
    }

    /// <summary>
    /// Puts the texts on the controls, then lays out the message with the row of buttons below it
    /// and sizes the window to hold both.
    /// </summary>
    public void ApplyTexts()
    {
        Text = Title;
        messageLabel.Text = Message;
        yesButton.Text = YesText;
        noButton.Text = NoText;
        // The buttons are auto-sized, so their widths follow their texts. Positions are therefore
        // computed only after the texts have been set above, and ApplyTexts must be called again
        // if a text changes.
        messageLabel.Location = new Point(12, 12);
        int left = 12;
        foreach (Button button in buttons)
        {
            button.Location = new Point(left, messageLabel.Bottom + 12);
            // Buttons run left to right with a gap of 6. For example, a 75-wide Yes button at x=12
            // ends at 87, so No starts at 93.
            left = button.Right + 6;
        }
        // The width is the right edge of the label or of the Cancel button, whichever is further
        // out, plus a margin of 12. The height ends 12 below the button row.
        ClientSize = new Size(Math.Max(messageLabel.Right, cancelButton.Right) + 12, cancelButton.Bottom + 12);
    }
}
