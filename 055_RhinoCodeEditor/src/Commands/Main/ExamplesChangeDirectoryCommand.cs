/*
 * Lets the user pick a new examples directory, then brings the Examples browser into view. The
 * inherited site command does the directory selection; this class points it at the editor's
 * Examples aspect and supplies the storage-site theme and the localized prompt, title and error
 * text. The context-menu hooks from that base are not supported here, so this command works only
 * through Execute.
 */
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Localization = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{

  /// <summary>
  /// Property Command for features to manage examples
  /// </summary>
  [ CommandIdentity( "editor.examplesChangeDir" ) ]
  public class ExamplesChangeDirectoryCommand<TEditor> : SiteChangeDirectoryCommand<TEditor, Window, ContextMenu>, IWindowCommand
    where TEditor : IMainEditor
  {

    public ExamplesChangeDirectoryCommand()
    {
      Title = Localization.LocalizeString( "Open Examples Directory", 1233 );
      Description = Localization.LocalizeString( "Open and explore directory of examples scripts", 1279 );
    }


    /// <summary>
    /// Execute Command
    /// </summary>
    public override async Task Execute( Window parent, CancellationToken token )
    {
      // The browser is switched only after the base finishes, so if the base throws, the panel
      // stays as it was.
      await base.Execute( parent, token );

      //Show panel after changing directory
      m_editor.CurrentBrowser = BrowserTray.Examples;
      m_editor.ShowBrowser = true;
    }

    #region Button Menu

    /// <summary>
    /// Every menu hook throws NotSupportedException, so any base flow that tries to build or show a
    /// context menu fails instead of showing one.
    /// </summary>
    protected override ContextMenu CreateMenu() { throw new System.NotSupportedException(); }
    protected override void AppendOpenNewButton( ContextMenu menu, System.Action onClick ) { throw new System.NotSupportedException(); }
    protected override void AppendOpenButton( ContextMenu menu, bool enabled, IStorageSite a, System.Uri uri, System.Action onClick ) { throw new System.NotSupportedException(); }
    protected override void AppendSeparator( ContextMenu menu ) { throw new System.NotSupportedException(); }
    protected override void ShowMenu( ContextMenu menu ) { throw new System.NotSupportedException(); }

    #endregion


    /// <summary>
    /// Get site aspect from editor
    /// </summary>
    protected override Rhino.Runtime.Code.Editor.Aspects.ISiteAspect GetSiteAspect( TEditor editor )
      => editor.Examples;

    /// <summary>
    /// Get storage site theme
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme()
      => ThemeRegistry.Service.GetStorageSiteTheme();

    protected override string GetSiteOpenPrompt() => Localization.LocalizeString( "Select Examples Directory", 833 );
    protected override string GetActionTitle() => Localization.LocalizeString( "Open Examples Directory", 1280 );
    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Opening Directory", 1282 );
  }
}
