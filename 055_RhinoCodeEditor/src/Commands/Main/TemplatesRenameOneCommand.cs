/*
 * Renames a template item through the shared site rename command. It equips that command with the
 * templates aspect, its library, a ScriptRenameVM view model and an EditorRenameDialog.
 * BeginDialog builds the dialog around the view model and binds its theme to the registry's
 * current theme. EndDialog clears the dialog's DataContext before the base ends the dialog.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesRenameOne", CommandExposure.Public)]
  public class TemplatesRenameOneCommand<TEditor> : SiteRenameOneCommand<TEditor, Window, IMainTemplates, ScriptRenameVM, EditorRenameDialog>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    public TemplatesRenameOneCommand() : base()
    {
      Title = LangString.LocalizeString("Rename", 1296);
      Description = LangString.LocalizeString("Rename this item", 1297);
    }

    /// <summary>
    /// Binds the command to a specific editor and template item through the base constructor.
    /// </summary>
    public TemplatesRenameOneCommand(TEditor editor, ITemplateItem item) : base(editor, item)
    {
      Title = LangString.LocalizeString("Rename", 1298);
      Description = LangString.LocalizeString("Rename this item", 1299);
    }

    #endregion

    #region · Protected methods ·

    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override ILibrary GetLibrary(IMainTemplates aspect) => aspect.Library;
    /// <summary>
    /// The overload taking a LanguageIdentity passes that id into the view model; the one below
    /// builds it from the code alone.
    /// </summary>
    protected override ScriptRenameVM CreateScriptRenameAspect(LanguageIdentity id, ICode code) => new ScriptRenameVM(id, code);
    protected override ScriptRenameVM CreateScriptRenameAspect(ICode code) => new ScriptRenameVM(code);

    protected override EditorRenameDialog BeginDialog(Window parent, ScriptRenameVM aspect, ICode a)
    {
      var dlg = new EditorRenameDialog(parent, aspect);
      // The theme binding follows ThemeRegistry.Service.CurrentTheme rather than taking a one-time
      // value.
      dlg.ThemeBinding.Bind(ThemeRegistry.Service, s => s.CurrentTheme);
      return dlg;
    }

    protected override void EndDialog(EditorRenameDialog dialog)
    {
      (dialog as BindableWidget).DataContext = null;
      // DataContext is set to null before base.EndDialog runs, so the view model is detached from
      // the dialog's bindings first.
      base.EndDialog(dialog);
    }

    protected override string GetErrorMessage() => LangString.LocalizeString("Error Editing Template Script", 1300);

    #endregion

  }
}
