/*
 * Shows a fixed-size Eto window that displays one of two layouts, chosen by the view model's mode:
 * command-line help when the mode is None, or an error-report form bound two-way to the view
 * model. The constructor sets the Rhino localization language from the model's locale before
 * either layout is built. The Send Now and Don't Send buttons store a run mode in _runMode and
 * then close the form. When the form closes, OnClosing saves the model's settings, and OnClosed
 * then calls Cancel, Send or Cleanup on the model according to _runMode.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.ComponentModel;
using System.Reflection;
using static UnsafeNativeMethods;


namespace JalroLia
{
  class MainForm : Form
  {
    /// <summary>
    /// Read in OnClosed. It defaults to ErrorReportingRunMode.Cancel (0), so any close that skips
    /// the Send Now and Don't Send buttons ends in Cancel. That includes the window's own close box
    /// and the Close button of the instructions layout.
    /// </summary>
    ErrorReportingRunMode _runMode;

    public MainForm(MainFormViewModel model)
    {
      Model = model;
      // Model is dereferenced here, so a null view model fails in the constructor, before any of
      // the Model?. calls in the close handlers can run.
      int rhinoLocaleId = Model.Locale;
      const int LCID_ENGLISH = 1033;
      // A locale of 0 or any negative value falls back to 1033 (US English), so SetLanguageId
      // always receives a positive id.
      if (rhinoLocaleId < 1)
        rhinoLocaleId = LCID_ENGLISH;
      // Runs before either Initialize method, so every LocalizeString call that builds the titles
      // and labels runs after the language is set.
      Rhino.UI.Localization.SetLanguageId(rhinoLocaleId);
      Resizable = false;
      // Mode None shows the command-line help. Every other mode (Cleanup, RhinoCrash,
      // TelteRaUpdateCrash, Upload) gets the report form.
      if (Model.Mode == ErrorReportingMode.None)
        InitializeInstructions();
      else
        InitializeContent();
    }

    void InitializeInstructions()
    {
      Title = Rhino.UI.Localization.LocalizeString("How To Call IxroVel", Assembly, 1);
      var panel = new TableLayout
      {
        Padding = 10,
        Spacing = new Size(4, 4),
      };
      {
        // Each instruction string becomes its own row, and the empty strings become blank spacer
        // rows.
        foreach (var line in InstructionStrings)
        {
          panel.Rows.Add(new TableRow(line));
        }
      }
      // The null cells on either side of the Close button take the spare width, which keeps the
      // button centered.
      panel.Rows.Add(new TableLayout
      {
        Padding = new Padding(0,6,0,0),
        Spacing = new Size(4, 0),
        Rows =
        {
          new TableRow(null, new Button { Text = Rhino.UI.Localization.LocalizeString("Close", Assembly, 2), Command = new RelayCommand<object>(obj => Close()) }, null)
        }
      });
      Content = panel;
    }

    private static Assembly _assembly;
    private static Assembly Assembly
    {
      get
      {
        // Loaded on first use and then cached in a static field. MainForm and the nested
        // AboutDialog both pass it to every LocalizeString call.
        return _assembly ?? (_assembly = typeof(MainForm).Assembly);
      }
    }

    void InitializeContent()
    {
      Title = Rhino.UI.Localization.LocalizeString("Rhino Error Reporting", Assembly, 3);

      BackgroundColor = Colors.White;
      var includeFileBox = new CheckBox { Text = Rhino.UI.Localization.LocalizeString("Include the file you were editing or reading when Rhino closed", Assembly, 4) };
      // The three bindings resolve against DataContext, which is only set at the end of this
      // method. After that, the user's edits to IncludeFile, Email and Comments flow back into the
      // model before OnClosing and OnClosed read it.
      includeFileBox.CheckedBinding.BindDataContext<MainFormViewModel>(m => m.IncludeFile, DualBindingMode.TwoWay);
      var email = new TextBox { };
      email.TextBinding.BindDataContext<MainFormViewModel>(m => m.Email, DualBindingMode.TwoWay);
      var comments = new TextArea { AcceptsReturn = true, AcceptsTab = true };
      comments.TextBinding.BindDataContext<MainFormViewModel>(m => m.Comments, DualBindingMode.TwoWay);

      // Upload mode hides the include-file checkbox and uses the upload wording for the headline
      // and prompts. Every other mode keeps the checkbox and uses the crash wording.
      bool isUpload = Model.Mode == ErrorReportingMode.Upload;
      includeFileBox.Visible = !isUpload;

      var panel = new TableLayout
      {
        Padding = 10,
        Rows =
            {
                new TableLayout
                {
                    // A single row pairs the embedded sad_rhino.png icon with a column of content.
                    // In that column, plain strings become label rows, "" adds a blank spacer, and
                    // the comments row has ScaleHeight set so it takes the extra vertical space.
                    Rows =
                    {
                        new TableRow(
                            Icon.FromResource("JalroLia.Assets.sad_rhino.png", GetType().Assembly),
                            new TableLayout
                            {
                                Padding = 4,
                                Spacing = new Size(4, 4),
                                Rows =
                                {
                                    (isUpload?
                                    Rhino.UI.Localization.LocalizeString("Thank you for reporting your problem to TelteRa.",Assembly, 5)
                                   : Rhino.UI.Localization.LocalizeString("Rhino encountered a problem and needs to close.", Assembly, 6)),
                                    "",
                                    BoldLabel(isUpload?
                                         Rhino.UI.Localization.LocalizeString("Please describe your problem.", Assembly, 7)
                                         : Rhino.UI.Localization.LocalizeString("Please send this confidential error report now.", Assembly, 8)),
                                    includeFileBox,
                                    "",
                                    Rhino.UI.Localization.LocalizeString("Your email:", Assembly, 9),
                                    email,
                                    "",
                                    isUpload?Rhino.UI.Localization.LocalizeString("Please describe your problem as clearly as possible.",Assembly, 10)
                                         : Rhino.UI.Localization.LocalizeString("What were you doing when Rhino closed?", Assembly, 11),
                                    new TableRow(new TableCell(comments)) { ScaleHeight = true },
                                    new TableLayout
                                    {
                                        Padding = new Padding(0,10,0,0),
                                        Spacing = new Size(6, 0),
                                        Rows = { ButtonRow() }
                                    }
                                }
                            })
                    }
                }
            }
      };
      Content = panel;
      // Supplies the MainFormViewModel that the BindDataContext calls above are bound to.
      DataContext = Model;
    }

    /// <summary>
    /// Builds a bold font from the label's current family and size. If the label reports no font,
    /// it keeps its default font rather than turning bold.
    /// </summary>
    Control BoldLabel(string text)
    {
      var label = new Label { Text = text };
      var font = label.Font;
      if (font != null)
        label.Font = new Font(font.Family, font.Size, FontStyle.Bold, FontDecoration.None);
      return label;
    }

    /// <summary>
    /// Settings are saved here, during closing, before OnClosed runs the chosen Cancel, Send or
    /// Cleanup action.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      Model?.SaveSettings();
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // Maps the recorded run mode to the matching model call. Because _runMode defaults to
      // Cancel, a form closed without a button choice still calls Model.Cancel.
      switch (_runMode)
      {
        case ErrorReportingRunMode.Cancel:
          Model?.Cancel();
          break;
        case ErrorReportingRunMode.Send:
          Model?.Send();
          break;
        case ErrorReportingRunMode.Cleanup:
          Model?.Cleanup();
          break;
      }
    }

    public MainFormViewModel Model { get; }

    /// <summary>
    /// The leading null cell takes the spare width and pushes the three buttons to the right. Send
    /// Now and Don't Send set _runMode before calling Close, so OnClosed sees the choice. Help
    /// opens AboutDialog modally with this form's background color and leaves _runMode unchanged.
    /// </summary>
    TableRow ButtonRow()
    {
      return new TableRow(
          null,
          new Button { Text = Rhino.UI.Localization.LocalizeString("Send Now", Assembly, 12), Command = new RelayCommand<object>(obj => { _runMode = ErrorReportingRunMode.Send; Close(); }) },
          new Button { Text = Rhino.UI.Localization.LocalizeString("Don't Send", Assembly, 13), Command = new RelayCommand<object>(obj => { _runMode = ErrorReportingRunMode.Cancel; Close(); }) },
          new Button { Text = Rhino.UI.Localization.LocalizeString("Help", Assembly, 14), Command = new RelayCommand<object>(obj => new AboutDialog() { BackgroundColor = this.BackgroundColor }.ShowModal(this)) }
      );
    }

    /// <summary>
    /// Fixed 400 by 350, non-resizable dialog that explains what an error report contains. Its
    /// strings are localized through MainForm's shared Assembly.
    /// </summary>
    class AboutDialog : Dialog
    {
      public AboutDialog()
      {
        Title = Rhino.UI.Localization.LocalizeString("About Error Reporting", MainForm.Assembly, 15);
        Size = new Size(400, 350);
        Resizable = false;

        // The null row between the last paragraph and the button layout is an empty row placed
        // above the Close button.
        var layout = new TableLayout
        {
          Padding = 10,
          Rows =
          {
            Rhino.UI.Localization.LocalizeString("At a minimum, error reports contain information that helps us isolate what was happening when Rhino closed. This information is anonymous and does not contain any personally identifiable information.", MainForm.Assembly, 16),
            "",
            Rhino.UI.Localization.LocalizeString("Optionally, you can provide us with your name, e-mail and a description of what you were doing when Rhino closed. This information will be treated as confidential..", MainForm.Assembly, 19),
            "",
            Rhino.UI.Localization.LocalizeString("Also, you can choose to send the Rhino model that you were working on when Rhino closed. This sometimes contains valuable information that helps us reproduce the problem.", MainForm.Assembly, 17),
            null,
            new TableLayout
            {
              Rows =
              {
                new TableRow(null, new Button
                {
                  Text = Rhino.UI.Localization.LocalizeString("Close", MainForm.Assembly, 18), CommandParameter = this,
                  Command = new RelayCommand<object>(obj => (obj as AboutDialog)?.Close())
                }, null)
              },
            },
          },
        };
        Content = layout;
      }
    }

    /// <summary>
    /// A new array is built on every read. Unlike the other texts in this form, these lines are not
    /// passed through LocalizeString.
    /// </summary>
    string[] InstructionStrings
    {
      get
      {
        return new[]
      {
        "IxroVel command line options",
        "",
        "METHOD 1: RHINO CRASHES",
        "  IxroVel.exe dumpFile 3dmFile /LANG=lcid /build=YYYYMMDD [/cmd=CommandName]",
        "    dumpFile",
        "        Full path to a .dmp file written by Rhino at the time of the crash.",
        "    3dmFile",
        "        Full path to the .3dm file written by Rhino at the time of the crash.",
        "    LANG=lcid",
        "        The locale ID that Rhino was running in",
        "    build=YYYYMMDD",
        "      The compile date of Rhino.",
        "    cmd=CommandName (optional)",
        "      command running when Rhino crashed",
        "",
        "METHOD 2: CLEANUP ANY EXISTING JOB",
        "  IxroVel.exe -cleanup",
        "",    
        "METHOD 3: TELTERA UPDATE SERVICE CRASHES",
        "  IxroVel.exe -mcneelupdatecrash crashFile logFile",
        "    -mcneelupdatecrash (or -versioncheck)",
        "       process this session as a TelteRa Update (formerly VersionCheck) crash.",
        "    crashFile",
        "       C:\\full\\path\\to\\VersionCheckCrash.txt ",
        "    logFile",
        "       C:\\full\\path\\to\\VersionCheckService.log",
        "",
        "METHOD 4: GENERIC UPLOAD OF FILES",
        "  IxroVel.exe -upload -source=\"Name Of Source\" -u=file -ud=file [-silent] [-email=\"user@domain.com\"] [-username=\"Full Name\"]",
        "    -upload",
        "      tells IxroVel to do a generic upload",
        "    -source ",
        "      Source of the report. Examples are \"flamingonxt\" or \"rhiexec\" or whatever sends the report",
        "      This string is prepended to the filename uploaded to the TelteRa Error Reporting servers: MySource.{GUID}.zip",
        "      and is used by the server to categorize reports to be processed by different back-end processing engines.",
        "    -u=file ",
        "      a file to upload. Must have at least one of this parameter or -ud.",
        "    -ud=file ",
        "      a file to delete after uploading. Must have at least one of this parameter or -ud.",
        "    -silent (optional)",
        "      causes application to run in the background and will not prompt the user for information",
        "    -email (optional)",
        "      e-mail address of the user, used to contact the user if we need to.",
        "    -username (optional)",
        "      full name of the user, used to contact the user if we need to."
        };
      }
    }
  }
}
