/*
 * Adapts the generic site remove command to the Templates panel. It points the base at the
 * templates aspect and its library. It supplies localized questions, captions and error text for
 * deleting a path or a template script, mirroring the explorer remove command apart from the
 * aspect and the wording.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesRemoveOne", CommandExposure.Public)]
  public class TemplatesRemoveOneCommand<TEditor> : SiteRemoveOneCommand<TEditor, Eto.Forms.Window, IMainTemplates>
    where TEditor : IMainEditor
  {

    /// <summary>
    /// Localized question template; its {0} placeholder takes the path name or template title.
    /// </summary>
    protected string m_areYouSureAboutThis;
    protected string m_areYouSureAbout;

    #region · Constructors ·

    /// <summary>
    /// Parameterless form, preparing the same prompt strings as the item-bound constructor below.
    /// </summary>
    public TemplatesRemoveOneCommand() : base()
    {
      m_areYouSureAboutThis = LangString.LocalizeString("Are you sure you want to delete \"{0}\"?", 1301);
      m_areYouSureAbout = LangString.LocalizeString("Are you sure you want to delete?", 1302);
      Title = LangString.LocalizeString("Delete", 1303);
      Description = LangString.LocalizeString("Delete this item", 1304);
    }
    /// <summary>
    /// Passes the editor and template item to the base before assigning the localized strings.
    /// </summary>
    public TemplatesRemoveOneCommand(TEditor editor, Rhino.Runtime.Code.Editor.Aspects.ITemplateItem item) : base(editor, item)
    {
      m_areYouSureAboutThis = LangString.LocalizeString("Are you sure you want to delete \"{0}\"?", 1301);
      m_areYouSureAbout = LangString.LocalizeString("Are you sure you want to delete?", 1302);
      Title = LangString.LocalizeString("Delete", 1305);
      Description = LangString.LocalizeString("Delete this item", 1306);
    }

    #endregion

    #region · Protected methods ·

    protected override IMainTemplates GetLibraryAspect(TEditor editor) => editor.Templates;
    protected override ILibrary GetLibrary(IMainTemplates aspect) => aspect.Library;

    /// <summary>
    /// For a path, Uri.GetName supplies the placeholder; if it returns Curves, the prompt asks to
    /// delete "Curves".
    /// </summary>
    protected override string GetRemovePromptQuestion(ILibraryPath path) => string.Format(m_areYouSureAboutThis, path.Uri.GetName());
    protected override string GetRemovePromptCaption(ILibraryPath path) => LangString.LocalizeString("Delete Path?", 1307);

    /// <summary>
    /// For a template script, its Title supplies the placeholder.
    /// </summary>
    protected override string GetRemovePromptQuestion(ICode code) => string.Format(m_areYouSureAboutThis, code.Title);
    protected override string GetRemovePromptCaption(ICode code) => LangString.LocalizeString("Delete Template?", 1308);

    protected override string GetErrorMessage() => LangString.LocalizeString("Error Deleting Template Script", 1309);

    #endregion

  }
}
