/*
 * Downloads the Rhino script examples library and opens it in the Examples panel through the
 * editor's Examples aspect. The command is enabled only while no Rhino examples are present and
 * the library is not changing. Any failure during the download is logged and added to the editor's
 * message list instead of being thrown to the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

using RhinoCodeEditor.Aspects;

using Localization = Rhino.UI.Localization;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// This command is for users to get script examples on computer.
  /// </summary>
  [ CommandIdentity( "editor.getRhinoExamples" ) ]
  public class ExamplesDownloadCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
  {

    /// <summary>
    /// Download Rhino Examples
    /// </summary>
    public ExamplesDownloadCommand() 
    {
      Title = Localization.LocalizeString( "Download Rhino Examples", 827 );
      Description = Localization.LocalizeString( "Download and browse Rhino script examples library", 828 );
    }


    /// <summary>
    /// Bind to editor
    /// </summary>
    public override void Bind( TEditor editor )
    {
      base.Bind( editor );
      // Each binding receives its own property's value as v and reads the other flag from the
      // aspect, so CanExecute is true only when both flags are false; e.g. HasRhinoExamples false
      // with IsLibraryChanging true gives false.
      Bind<bool>( v => CanExecute = (!v && !editor.Examples.IsLibraryChanging), editor.Examples, nameof( editor.Examples.HasRhinoExamples ) );
      Bind<bool>( v => CanExecute = (!v && !editor.Examples.HasRhinoExamples), editor.Examples, nameof( editor.Examples.IsLibraryChanging ) );
    }


    /// <summary>
    /// Download and show examples panel
    /// </summary>
    public override async Task Execute( CancellationToken token )
    {
      try { await m_editor.Examples.ExploreRhinoExamples(); }
      catch (Exception _)
      {
        RhinoCode.Logger.Error( $"Error opening rhino examples library | {_}" );
        m_editor.Messages.Push( new Rhino.Runtime.Code.Editor.Models.Message( m_msgId, GetErrorMessage(), MessageKind.Error ) );
      }
    }


    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Downloading Examples", 830 );
  }
}
