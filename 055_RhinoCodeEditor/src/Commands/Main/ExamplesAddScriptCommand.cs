/*
 * Shows a menu of choices for adding a new example script to the examples library. Binding ties
 * the command's enabled state to two flags on the editor's Examples aspect. Execute builds an
 * EditorMenu from the aspect's add-menu data, styles it with the editor's theme and shows it over
 * the parent window.
 */
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;

using Localization = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// This command adds a new example script to examples directory
  /// </summary>
  [ CommandIdentity( "editor.examplesAddCode", CommandExposure.Public ) ]
  public class ExamplesAddScriptCommand<TEditor> : EditorCommand<TEditor, Window>, IWindowCommand
    where TEditor : IMainEditor
  {

    public ExamplesAddScriptCommand()
    {
      Title = Localization.LocalizeString( "Add New Example", 1408 );
      Description = Localization.LocalizeString( "Add new example script to directory currently set in Examples panel", 1409 );
    }


    /// <summary>
    /// Bind to editor
    /// </summary>
    public override void Bind( TEditor editor )
    {
      base.Bind( editor );
      // Both bindings go to the same handler, so a change in either flag recomputes CanExecute
      // from both flags.
      Bind( OnModelChanged, editor.Examples, nameof( editor.Examples.IsMutable ) );
      Bind( OnModelChanged, editor.Examples, nameof( editor.Examples.IsLibraryChanging ) );
    }


    /// <summary>
    /// Execute command to show add menu
    /// </summary>
    public override Task Execute( Window parent, CancellationToken token )
    {
      // When the aspect gives no add-menu data, nothing is shown and the command still completes;
      // the token is never read.
      if (m_editor.Examples.TryGetAddMenu( out var ds ))
      {
        var menu = new EditorMenu() 
        { 
          DataStore = ds.Menus, 
          Theme = m_editor.Theme, 
        };
        menu.Show( parent );
      }

      return Task.CompletedTask;
    }


    /// <summary>
    /// The command is enabled only while the library is mutable and not changing; e.g. IsMutable
    /// true with IsLibraryChanging true gives false.
    /// </summary>
    protected virtual void OnModelChanged()
      => CanExecute = (m_editor.Examples.IsMutable && !m_editor.Examples.IsLibraryChanging);
    

    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Adding New Example Script", 1410 );
  }
}
