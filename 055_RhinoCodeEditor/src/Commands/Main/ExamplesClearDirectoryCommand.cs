/*
 * Resets the Examples panel so it no longer lists any folders or files. The inherited site-clear
 * command does all the clearing work. This class only points it at the editor's Examples aspect,
 * gives it the empty storage-site theme and supplies the localized titles and error text.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

using Eto.Forms;

using Localization = Rhino.UI.Localization;

#pragma warning disable CS0618
#pragma warning disable CS0108

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// Command to clear out examples folder
  /// </summary>
  [ CommandIdentity( "editor.examplesClearDir" ) ]
  public class ExamplesClearDirectoryCommand<TEditor> : SiteClearDirectoryCommand<TEditor, Window>, IWindowCommand
  where TEditor : IMainEditor
  {

    public ExamplesClearDirectoryCommand()
    {
      Title = Localization.LocalizeString( "Clear Examples Browser", 1319 );
      Description = Localization.LocalizeString( "Clear folders and files from Examples panel", 1320 );
    }


    /// <summary>
    /// Get library aspect
    /// </summary>
    protected override ISiteAspect GetSiteLibraryAspect( TEditor editor )
      => editor.Examples;


    /// <summary>
    /// Get empty storage site theme
    /// </summary>
    protected override StorageSiteTheme GetStorageSiteTheme()
      => StorageSiteTheme.Empty;


    protected override string GetSiteOpenPrompt() => string.Empty;
    /// <summary>
    /// The action title and error text are looked up from localization each time they are
    /// requested; they are not cached.
    /// </summary>
    protected override string GetActionTitle() => Localization.LocalizeString( "Clear Examples Directory", 1461 );
    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Clearing Examples", 838 );
  }
}
