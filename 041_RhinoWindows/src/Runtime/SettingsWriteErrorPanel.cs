/*
 * Shows a modal report when the settings file could not be written: counts, failure rate,
 * directory access rules and the exception chain. ShowErrorDialog gates the dialog and then opens
 * a cancel-only CommandDialog with this panel as content. The panel's view model builds the report
 * text once and copies it to the clipboard right away. The link copies it again, and the check box
 * writes the don't-show flag through SettingsWriteErrorRegistry.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Commands;
using static Rhino.PersistentSettings;
using System;
using System.IO;
using System.Text;
using System.Net;
using Rhino.UI;
using Rhino.UI.Forms;

namespace RhinoWindows.Runtime
{
  class SettingsWriteErrorPanel : Panel
  {
    public static void ShowErrorDialog(string fileName, int success, int failure, Exception exception, bool forceShow = false)
    {
      // Unless forced, the dialog appears once per process and never after the user opts out. Even
      // a forced call still needs the web check to allow it.
      if (!forceShow)
      {
        if (g_dialog_shown_once || SettingsWriteErrorRegistry.DontShowAgain)
          return;
      }

      //if the service doesn't allow this dialog to be shown we can bail out early
      if (!ShowErrorDialogAllowed)
        return;

      CommandDialog dlg = new CommandDialog()
      {
        Title = Rhino.UI.Localization.LocalizeString("Error Writing Rhino Settings File", 7),
        Buttons = CommandDialog.ShowButtons.Cancel,
        Content = new SettingsWriteErrorPanel(fileName, success, failure, exception),
        Topmost = true,
        ShowInTaskbar = true,
        WindowStyle = WindowStyle.None
      };
      // Set before ShowModal, so a failure logged while the dialog is open does not open a second
      // one.
      g_dialog_shown_once = true;

      System.Media.SystemSounds.Asterisk.Play();
      dlg.ShowModal();
    }

    class PanelViewModel : ViewModel
    {
      string m_dump_text;

      public PanelViewModel(string fileName, int success, int failure, Exception exception)
      {
        // Building the text in the constructor means the report is already on the clipboard when
        // the dialog appears.
        AnalysisText = GererateAnalysisText(fileName, success, failure, exception).ToString();
        ToClipboard();
      }

      public void ToClipboard()
      {
        try
        {
          // If the clipboard is held by another process or the thread is not STA, the failure is
          // swallowed and the dialog still opens.
          System.Windows.Clipboard.SetText(AnalysisText);
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
        }
        catch (System.Threading.ThreadStateException)
        {
        }
      }

      public string AnalysisText
      {
        get { return m_dump_text ?? string.Empty; }
        private set { SetProperty(value, ref m_dump_text); }
      }

      /// <summary>
      /// Reads and writes the registry setting directly. The setter uses a local copy of the stored
      /// value, so SetProperty raises the change only when the value differs, and only then is it
      /// written.
      /// </summary>
      public bool DontShowAgain
      {
        get { return SettingsWriteErrorRegistry.DontShowAgain; }
        set
        {
          var dontShow = DontShowAgain;
          if (SetProperty(value, ref dontShow))
            SettingsWriteErrorRegistry.DontShowAgain = value;
        }
      }

      /// <summary>
      /// Counts arrive as floats so the rate divides in floating point. For example, 3 failures and
      /// 12 successes prints 0.25.
      /// </summary>
      StringBuilder GererateAnalysisText(string fileName, float success, float failure, Exception exception)
      {
        var sb = new StringBuilder();
        sb.AppendLine(Rhino.UI.Localization.LocalizeString("Error writing temporary file for:", 13));
        sb.AppendLine(fileName);
        sb.AppendLine(string.Format("Success count: {0}  Failure count: {1}", (int)success, (int)failure));
        var rate = failure / success;
        sb.AppendLine(string.Format(Rhino.UI.Localization.LocalizeString("Failure rate: {0}", 14), rate));
        AddLine(sb);
        GetAccessRightsString(fileName, sb);
        AddLine(sb);
        sb.AppendLine("Current exception:");
        DumpException(exception, sb);
        return sb;
      }

      static void AddLine(StringBuilder builder)
      {
        builder.AppendLine("--------------------------------------------------------------------------------");
      }

      /// <summary>
      /// Lists each explicit and inherited file-system rule as identity::Allow or Deny(rights). Any
      /// error is written into the report instead of thrown.
      /// </summary>
      void GetAccessRightsString(string fileName, StringBuilder builder)
      {
        try
        {
          var directory = System.IO.Path.GetDirectoryName(fileName);

          builder.AppendLine("Directory access rights for: " + directory);

          var rules = new System.IO.DirectoryInfo(directory).GetAccessControl(System.Security.AccessControl.AccessControlSections.Access)?
            .GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
          if (rules == null)
          {
            builder.AppendLine("Directory.GetAccessControl returned no rules");
            return;
          }
          foreach (var rule in rules)
          {
            var fs_rule = rule as System.Security.AccessControl.FileSystemAccessRule;
            if (null != fs_rule)
              builder.AppendLine(string.Format("\t{0}::{1}({2})", fs_rule.IdentityReference.Value, fs_rule.AccessControlType, fs_rule.FileSystemRights));
          }
        }
        catch (Exception ex)
        {
          AddLine(builder);
          builder.AppendLine("GetAccessRightsString exception caught");
          AddLine(builder);
          DumpException(ex, builder);
        }
      }

      /// <summary>
      /// Walks from the outer exception inward and indents each inner message one more tab. A null
      /// exception writes only the separator.
      /// </summary>
      void DumpException(Exception exception, StringBuilder builder)
      {
        AddLine(builder);

        var prepend = string.Empty;
        var ex = exception;
        while (ex != null)
        {
          builder.AppendLine(prepend + ex.Message);
          prepend += "\t";
          ex = ex.InnerException;
        }
      }
    }

    private static bool g_dialog_shown_once;

    /// <summary>
    /// Each read sends a blocking web request. Only HTTP 200 allows the dialog; a WebException,
    /// which GetResponse throws for error statuses too, means no.
    /// </summary>
    static bool ShowErrorDialogAllowed
    {
      get
      {
        var testRequest = HttpWebRequest.CreateHttp("https://www.vendor.example/6/app/enable/settings-save-fail-dialog");

        try
        {
          using (var response = testRequest.GetResponse() as HttpWebResponse)
          {
            return response != null && response.StatusCode == HttpStatusCode.OK;
          }
        }
        catch (System.Net.WebException)
        {
          return false;
        }
      }
    }

    SettingsWriteErrorPanel(string fileName, int success, int failure, Exception exception)
    {
      // The data context is set first so that the check box binding and the copy link find the
      // view model.
      this.DataContext = new PanelViewModel(fileName, success, failure, exception);

      var icon = new ImageView { Image = Eto.Drawing.Icon.FromResource("RhinoWindows.Resources.serious128_128.png", GetType().Assembly), Size = new Eto.Drawing.Size(48, 48) };
      var title = new Label { Text = Rhino.UI.Localization.LocalizeString("Failed to save your settings file", 8), TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Font = Rhino.UI.Fonts.BoldHeadingFont.ToEto() };
      var instructions = new Label { Text = Rhino.UI.Localization.LocalizeString("Rhino could not save your settings, please help us fix this problem.", 9), Wrap = WrapMode.Word };
      var copyDetails = new LinkButton { Text = Rhino.UI.Localization.LocalizeString("1) Click here to copy details about this problem to the clipboard", 10) };
      copyDetails.Click += (sender, args) => { ViewModel?.ToClipboard(); };
      var dontShowAgain = new CheckBox { Text = Rhino.UI.Localization.LocalizeString("Don't tell me again", 11) };
      // Two-way binding, so ticking the box writes the registry flag through the view model
      // setter.
      dontShowAgain.CheckedBinding.BindDataContext((PanelViewModel m) => m.DontShowAgain);

      this.Content = new TableLayout
      {
        Padding = 6,
        Spacing = new Size(4, 10),
        Rows =
        {
          new TableLayout
          {
            Spacing = new Size(4,0),
            Rows = { new TableRow(icon, title) { ScaleHeight = true } }
          },
          instructions,
          new TableLayout
          {
            Padding = new Padding(20, 4 ,0, 4),
            Spacing = new Size(4,4),
            Rows = { copyDetails, new Label { Text = Rhino.UI.Localization.LocalizeString("2) Paste the details into an email to support@vendor.example", 12) }}
          },
          dontShowAgain
        }
      };
    }

    /// <summary>
    /// Null if the data context was replaced, which makes the copy link do nothing.
    /// </summary>
    PanelViewModel ViewModel => DataContext as PanelViewModel;
  }
}
