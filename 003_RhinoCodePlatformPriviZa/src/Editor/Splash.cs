/*
 * Builds the splash-screen text shown while languages load, from either a language's progress or
 * the editor's message for a load report.
 */
using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;

using System;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class Splash : CodeEditorSplash
  {
    public Splash(Eto.Forms.Window owner)
      : base(owner)
    {
    }

    protected override string GetMessage(ILanguage language, ProgressChangedEventArgs args)
    {
      // Progress.Value is scaled by 100 and rounded, so 0.456 shows as 46%.
      int percent = Convert.ToInt32((language.Status.Progress.Value) * 100);
      return $"{language.Status.Progress.Message} ({percent}%)";
    }

    protected override string GetMessage(LanguageLoadProgressReport report)
    {
      IEditor? editor = GetModel();

      // Without an editor model there are no languages to ask, so the message is empty.
      if (editor is null)
        return string.Empty;

      string msg = editor.Languages.GetLoadReportMessage(report);

      if (!string.IsNullOrEmpty(msg))
        return msg;

      return m_message;
    }
  }
}
