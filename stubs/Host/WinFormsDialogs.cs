// Part of the host example (stand-in for the CAD host program), net48 build only: under Mono there is no
// user at the screen (Xvfb), so the Windows Forms file and folder dialogs that plug-ins open take their
// answer from the command line, as the headless Eto platform's dialogs do. When one opens, the host asks
// for its path with the answer it gives Eto.Headless.Platform.DialogAnswer (the next word of the command
// line, or a line typed at the prompt): a folder dialog takes the folder, a file dialog has the name
// typed into it and its Open/Save button pressed (typing an existing file's name answers yes to
// replacing it); no answer cancels the dialog. Installed when the host starts with a display.
#if NETFRAMEWORK
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace System.Runtime.CompilerServices
{
  [AttributeUsage(AttributeTargets.Method)]
  sealed class ModuleInitializerAttribute : Attribute
  {
  }
}

namespace Host
{
  static class WinFormsDialogs
  {
    const BindingFlags Field = BindingFlags.Instance | BindingFlags.NonPublic;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Start()
    {
      // Windows Forms needs a display (under Mono, an X server); without one no dialog can open.
      if (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
        return;
      Application.Idle += (sender, e) => AnswerOpenDialogs();
    }

    static void AnswerOpenDialogs()
    {
      foreach (var form in Application.OpenForms.Cast<Form>().ToArray())
      {
        // Mono shows a common dialog in a form that knows its dialog ("owner").
        var dialog = form.GetType().GetField("owner", Field)?.GetValue(form) as CommonDialog;
        if (dialog == null || !form.Visible || form.DialogResult != DialogResult.None)
          continue;
        var title = (dialog as FolderBrowserDialog)?.Description ?? (dialog as FileDialog)?.Title;
        var path = Eto.Headless.Platform.DialogAnswer?.Invoke(string.IsNullOrEmpty(title) ? (dialog is FileDialog ? "File" : "Folder") : title);
        if (string.IsNullOrEmpty(path))
          form.DialogResult = DialogResult.Cancel;
        else if (dialog is FolderBrowserDialog folder)
        {
          folder.SelectedPath = System.IO.Path.GetFullPath(path);
          form.DialogResult = DialogResult.OK;
        }
        else if (dialog is FileDialog file)
        {
          if (file is SaveFileDialog save)
            save.OverwritePrompt = false;
          ((Control)typeof(FileDialog).GetField("fileNameComboBox", Field).GetValue(file)).Text = System.IO.Path.GetFullPath(path);
          ((Button)typeof(FileDialog).GetField("openSaveButton", Field).GetValue(file)).PerformClick();
          if (form.DialogResult == DialogResult.None)
            form.DialogResult = DialogResult.Cancel; // the name was refused (a file to open that is not there)
        }
      }
    }
  }
}
#endif
