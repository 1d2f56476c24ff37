/*
 * Creates a new script from the currently selected template through the shared open-selected
 * command, supplying the main editor's templates aspect and localized text.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesOpenSelected", CommandExposure.Public)]
  public class TemplatesOpenSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TemplatesOpenSelectedCommand<TEditor, IMainTemplates>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    /// <summary>
    /// Passes AddOptions.Temporary(), whereas the open-one and edit-selected template commands pass
    /// AddOptions.Default().
    /// </summary>
    public TemplatesOpenSelectedCommand() : base(AddOptions.Temporary())
    {
      Title = LangString.LocalizeString("New Script From Template", 1287);
      Description = LangString.LocalizeString("Create new script from selected template", 1288);
    }

    #endregion

    #region · Protected methods ·

    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override string GetErrorMessage() => LangString.LocalizeString("Error Creating New Script", 1289);

    #endregion

  }
}
