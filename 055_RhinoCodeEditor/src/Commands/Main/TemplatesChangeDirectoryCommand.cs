/*
 * Lets the user choose a templates directory through the shared site change-directory command,
 * then switches the editor's browser tray to Templates and makes it visible. It supplies the
 * templates aspect, a storage theme from the theme registry, and localized prompt, title and error
 * text. Every context-menu hook throws NotSupportedException, so any base path that builds a menu
 * fails for this command.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.UI;
using LangString = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  [CommandIdentity("editor.templatesChangeDir", CommandExposure.Public)]
  public class TemplatesChangeDirectoryCommand<TEditor> : SiteChangeDirectoryCommand<TEditor, Window, ContextMenu>
    where TEditor : IMainEditor
  {

    #region · Constructors ·

    public TemplatesChangeDirectoryCommand() : base()
    {
      Title = LangString.LocalizeString("Open Templates Directory", 993);
      Description = LangString.LocalizeString("Open and explore directory of template scripts", 994);
    }

    #endregion

    #region · Public methods ·

    public async override Task Execute(Window parent, CancellationToken token)
    {
      // The tray is switched only after the base Execute completes; if the base throws, the
      // exception propagates and the browser state stays unchanged.
      await base.Execute(parent, token);

      m_editor.CurrentBrowser = BrowserTray.Templates;
      m_editor.ShowBrowser = true;
    }

    #endregion

    #region · Protected methods ·

    protected override ContextMenu CreateMenu() => throw new NotSupportedException();
    protected override void AppendOpenNewButton(ContextMenu menu, Action onClick) => throw new NotSupportedException();
    protected override void AppendOpenButton(ContextMenu menu, bool enabled, IStorageSite a, Uri uri, Action onClick) => throw new NotSupportedException();
    protected override void AppendSeparator(ContextMenu menu) => throw new NotSupportedException();
    protected override void ShowMenu(ContextMenu menu) => throw new NotSupportedException();

    /// <summary>
    /// The templates aspect is the site whose directory the base changes.
    /// </summary>
    protected override ISiteAspect GetSiteAspect(TEditor editor) => editor.Templates;
    /// <summary>
    /// The theme comes from the shared ThemeRegistry service, not from the editor instance.
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme() => ThemeRegistry.Service.GetStorageSiteTheme();
    protected override string GetSiteOpenPrompt() => LangString.LocalizeString("Select Templates Directory", 1281);

    protected override string GetActionTitle() => LangString.LocalizeString("Open Templates Directory", 995);
    protected override string GetErrorMessage() => LangString.LocalizeString("Error Opening Directory", 996);

    #endregion

  }
}
