/*
 * Adapts the shared edit-selected templates command to the main editor. It passes default add
 * options, returns the editor's templates aspect and supplies localized text.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesEditSelected", CommandExposure.Public)]
  public class TemplatesEditSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TemplatesEditSelectedCommand<TEditor, IMainTemplates>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    /// <summary>
    /// For editing existing items.
    /// </summary>
    public TemplatesEditSelectedCommand() : base(AddOptions.Default())
    {
      Title = LangString.LocalizeString("Edit", 1290);
      Description = LangString.LocalizeString("Edit this template", 1291);
    }

    #endregion

    #region · Protected methods ·

    /// <summary>
    /// Returns editor.Templates typed as IMainTemplates, the aspect type fixed by the base class's
    /// second generic argument.
    /// </summary>
    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override string GetErrorMessage() => LangString.LocalizeString("Error Creating New Script", 1292);

    #endregion

  }
}
