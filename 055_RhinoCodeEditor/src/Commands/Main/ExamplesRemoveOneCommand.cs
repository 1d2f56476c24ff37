/*
 * Deletes one example script or folder from the examples library after asking the user to confirm.
 * The inherited site-remove command does the prompting and the removal. This class supplies the
 * editor's Examples aspect, that aspect's Library, and the question and caption text, which differ
 * for a library path and for a code item.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Aspects;

using Localization = Rhino.UI.Localization;

#pragma warning disable CS0108
namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// Remove examples script
  /// </summary>
  [ CommandIdentity( "editor.examplesRemoveOne", CommandExposure.Public ) ]
  public class ExamplesRemoveOneCommand<TEditor> : SiteRemoveOneCommand<TEditor, Window, IMainExamples>, IWindowCommand
    where TEditor : IMainEditor
  {
    /// <summary>
    /// Composite format string with a {0} slot for the name of the item being deleted;
    /// GetRemovePromptQuestion fills it in.
    /// </summary>
    protected string m_areYouSureAboutThis;
    protected string m_areYouSureAbout;

    public ExamplesRemoveOneCommand()
    {
      m_areYouSureAboutThis = Localization.LocalizeString( "Are you sure you want to delete \"{0}\"?", 1416 );
      m_areYouSureAbout = Localization.LocalizeString( "Are you sure you want to delete?", 1417 );

      Title = Localization.LocalizeString( "Delete", 1418 );
      Description = Localization.LocalizeString( "Delete this item", 1419 );
    }
    /// <summary>
    /// Both constructors set the same prompt strings; this one also passes the editor and the
    /// target item to the base.
    /// </summary>
    public ExamplesRemoveOneCommand( TEditor editor, IExampleItem item ) : base( editor, item )
    {
      m_areYouSureAboutThis = Localization.LocalizeString( "Are you sure you want to delete \"{0}\"?", 1416 );
      m_areYouSureAbout = Localization.LocalizeString( "Are you sure you want to delete?", 1417 );

      Title = Localization.LocalizeString( "Delete", 1420 );
      Description = Localization.LocalizeString( "Delete this item", 1421 );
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
    /// A path is named by what GetName returns for its URI, and code is named by its Title; a title
    /// of Hello gives: Are you sure you want to delete "Hello"?
    /// </summary>
    protected override string GetRemovePromptQuestion( ILibraryPath path ) => string.Format( m_areYouSureAboutThis, path.Uri.GetName() );
    protected override string GetRemovePromptCaption( ILibraryPath path ) => Localization.LocalizeString( "Delete Path?", 1422 );
    protected override string GetRemovePromptQuestion( ICode code ) => string.Format( m_areYouSureAboutThis, code.Title );
    protected override string GetRemovePromptCaption( ICode code ) => Localization.LocalizeString( "Delete Template?", 1423 );
    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Deleting Template Script", 1424 );
  }
}
