/*
 * Creates a new script from one given template item through the shared open-one command. It uses
 * default add options, the main editor's templates aspect and localized text.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesOpenOne", CommandExposure.Public)]
  public class TemplatesOpenOneCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TemplatesOpenOneCommand<TEditor, IMainTemplates>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    /// <summary>
    /// Item-only form; the overload below takes an extra index.
    /// </summary>
    public TemplatesOpenOneCommand(TEditor editor, ITemplateItem item) : base(editor, AddOptions.Default(), item)
    {
      Title = LangString.LocalizeString("New Script From Template", 1287);
      Description = LangString.LocalizeString("Create new script from selected template", 1288);
    }
    /// <summary>
    /// Same as the constructor above, except that index is forwarded unchanged to the base; both
    /// set identical title and description strings.
    /// </summary>
    public TemplatesOpenOneCommand(TEditor editor, ITemplateItem item, int index) : base(editor, AddOptions.Default(), item, index)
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
