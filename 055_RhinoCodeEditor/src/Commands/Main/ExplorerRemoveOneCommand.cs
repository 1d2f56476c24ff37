/*
 * Adapts the generic site remove command to the main editor's explorer. It points the base at the
 * explorer aspect and its library. It supplies localized question, caption and error text for
 * deleting either a library path or a script.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.explorerRemoveOne", CommandExposure.Public)]
  public class ExplorerRemoveOneCommand<TEditor> : SiteRemoveOneCommand<TEditor, Eto.Forms.Window, IMainExplorer>
    where TEditor : IMainEditor
  {
    /// <summary>
    /// Localized question template whose {0} placeholder receives the path name or script title in
    /// GetRemovePromptQuestion.
    /// </summary>
    protected string m_areYouSureAboutThis;
    protected string m_areYouSureAbout;

    #region · Constructors ·

    /// <summary>
    /// Parameterless form that prepares the same prompt strings as the item-bound form below, so
    /// both ways of creating the command ask the same question.
    /// </summary>
    public ExplorerRemoveOneCommand() : base()
    {
      m_areYouSureAboutThis = LangString.LocalizeString("Are you sure you want to delete \"{0}\"?", 1270);
      m_areYouSureAbout = LangString.LocalizeString("Are you sure you want to delete?", 1271);
      Title = LangString.LocalizeString("Delete", 1272);
      Description = LangString.LocalizeString("Delete this item", 1273);
    }
    /// <summary>
    /// Hands the editor and explorer item to the base constructor before the localized strings are
    /// assigned.
    /// </summary>
    public ExplorerRemoveOneCommand(TEditor editor, Rhino.Runtime.Code.Editor.Aspects.IExplorerItem item) : base(editor, item)
    {
      m_areYouSureAboutThis = LangString.LocalizeString("Are you sure you want to delete \"{0}\"?", 1270);
      m_areYouSureAbout = LangString.LocalizeString("Are you sure you want to delete?", 1271);
      Title = LangString.LocalizeString("Delete", 1274);
      Description = LangString.LocalizeString("Delete this item", 1275);


    }

    #endregion

    #region · Protected methods ·

    /// <summary>
    /// The explorer aspect is the source of the library that GetLibrary returns.
    /// </summary>
    protected override IMainExplorer GetLibraryAspect(TEditor editor) => editor.Explorer;
    protected override ILibrary GetLibrary(IMainExplorer aspect) => aspect.Library;

    /// <summary>
    /// For a path, the value of Uri.GetName fills the placeholder; if it returns Scripts, the
    /// question reads: Are you sure you want to delete "Scripts"?
    /// </summary>
    protected override string GetRemovePromptQuestion(ILibraryPath path) => string.Format(m_areYouSureAboutThis, path.Uri.GetName());
    protected override string GetRemovePromptCaption(ILibraryPath path) => LangString.LocalizeString("Delete Path?", 1276);

    /// <summary>
    /// For a script, its Title fills the same placeholder.
    /// </summary>
    protected override string GetRemovePromptQuestion(ICode code) => string.Format(m_areYouSureAboutThis, code.Title);
    protected override string GetRemovePromptCaption(ICode code) => LangString.LocalizeString("Delete Script?", 1277);

    protected override string GetErrorMessage() => LangString.LocalizeString("Error Deleting Script", 1278);

    #endregion

  }
}
