/*
 * Renames one example script or folder through a themed rename dialog. The inherited site-rename
 * command runs the flow: it gets the editor's Examples aspect and its Library, asks for a
 * ScriptRenameVM view model for the code, opens the dialog through BeginDialog and ends it through
 * EndDialog.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

using Localization = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// This command renames an example script
  /// </summary>
  [ CommandIdentity( "editor.examplesRenameOne", CommandExposure.Public ) ]
  public class ExamplesRenameOneCommand<TEditor> : SiteRenameOneCommand<TEditor, Window, IMainExamples, ScriptRenameVM, EditorRenameDialog>, IWindowCommand
    where TEditor : IMainEditor
  {

    public ExamplesRenameOneCommand() 
    {
      Title = Localization.LocalizeString( "Rename", 1411 );
      Description = Localization.LocalizeString( "Rename this item", 1412 );
    }
    public ExamplesRenameOneCommand( TEditor editor, IExampleItem item ) : base( editor, item )
    {
      Title = Localization.LocalizeString( "Rename", 1413 );
      Description = Localization.LocalizeString( "Rename this item", 1414 );
    }


    /// <summary>
    /// Override to pass in Examples aspect
    /// </summary>
    protected override IMainExamples GetLibraryAspect( TEditor editor )
      => editor.Examples;


    /// <summary>
    /// Overridable way to get library instance
    /// </summary>
    protected override ILibrary GetLibrary( IMainExamples aspect )
      => aspect.Library;


    /// <summary>
    /// The overload that takes a LanguageIdentity passes the language to the view model along with
    /// the code; the other overload builds the view model from the code alone.
    /// </summary>
    protected override ScriptRenameVM CreateScriptRenameAspect( LanguageIdentity id, ICode code ) 
      => new ScriptRenameVM( id, code );
    protected override ScriptRenameVM CreateScriptRenameAspect( ICode code ) 
      => new ScriptRenameVM( code );


    protected override EditorRenameDialog BeginDialog( Window parent, ScriptRenameVM aspect, ICode _ )
    {
      var dialog = new EditorRenameDialog( parent, aspect );
      // The TwoWay binding keeps the dialog's theme and the registry's current theme in step while
      // the dialog is bound.
      dialog.ThemeBinding.Bind( ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.TwoWay );

      return dialog;
    }
    protected override void EndDialog( EditorRenameDialog dialog )
    {
      // DataContext is cleared first so the dialog is detached from the view model before the base
      // cleanup runs.
      dialog.DataContext = null;
      base.EndDialog( dialog );
    }

    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Editing Example Script", 1415 );
  }
}
