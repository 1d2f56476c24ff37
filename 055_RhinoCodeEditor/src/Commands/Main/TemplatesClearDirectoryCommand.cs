/*
 * Configures the shared site clear-directory command to empty the Templates panel. It provides the
 * templates aspect and localized title and error text.
 */
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesClearDir", CommandExposure.Public)]
  public class TemplatesClearDirectoryCommand<TEditor> : SiteClearDirectoryCommand<TEditor, Eto.Forms.Window>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    public TemplatesClearDirectoryCommand() : base()
    {
      Title = LangString.LocalizeString("Clear Templates Browser", 1284);
      Description = LangString.LocalizeString("Clear folders and files from Templates panel", 1285);

    }

    #endregion

    #region · Protected methods ·

    protected override ISiteAspect GetSiteLibraryAspect(TEditor editor) => editor.Templates;

    /// <summary>
    /// An empty storage theme and an empty prompt string are returned here. The change-directory
    /// command instead supplies a registry theme and real prompt text.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme() => StorageSiteTheme.Empty;
    protected override string GetSiteOpenPrompt() => string.Empty;

    protected override string GetActionTitle() => LangString.LocalizeString("Clear Templates Directory", 1460);
    protected override string GetErrorMessage() => LangString.LocalizeString("Error Clearing Templates", 1286);

    #endregion

  }
}
