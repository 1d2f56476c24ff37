using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Aspects;

using Localization = Rhino.UI.Localization;

namespace RhinoCodeEditor.Commands.Main
{
  /// <summary>
  /// This command opens selected examples in new temporary doc
  /// </summary>
  [ CommandIdentity( "editor.examplesOpenSelected", CommandExposure.Public ) ]
  public class ExamplesOpenSelectedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ExamplesOpenSelectedCommand<TEditor, IMainExamples>
    where TEditor : IMainEditor
  {

    /// <summary>
    /// Open selected scripts from examples
    /// </summary>
    public ExamplesOpenSelectedCommand() : base(AddOptions.Temporary()) 
    {
      // The title and description ids here are the same as in ExamplesOpenOneCommand, so both
      // commands show the same text.
      Title = Localization.LocalizeString( "New Script From Example", 1321 );
      Description = Localization.LocalizeString( "Create new script from selected example", 1322 );
    }


    /// <summary>
    /// Override to pass in Examples aspect
    /// </summary>
    protected override IMainExamples GetLibraryAspect( TEditor editor ) => editor.Examples;

    /// <summary>
    /// Error text for when the selected examples fail to open.
    /// </summary>
    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Opening Example", 796 );
  }


  /// <summary>
  /// This command opens one example in new doc
  /// </summary>
  [ CommandIdentity( "editor.examplesOpenOne", CommandExposure.Public ) ]
  public class ExamplesOpenOneCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ExamplesOpenOneCommand<TEditor, IMainExamples>
    where TEditor : IMainEditor
  {

    /// <summary>
    /// Opening a single example uses default add options, unlike the selected-examples command,
    /// which opens temporary documents.
    /// </summary>
    public ExamplesOpenOneCommand( TEditor editor, IExampleItem item) : base( editor, AddOptions.Default(), item )
    {
      Title = Localization.LocalizeString( "New Script From Example", 1321 );
      Description = Localization.LocalizeString( "Create new script from selected example", 1322 );
    }

    /// <summary>
    /// The overload with index passes that index on to the base command together with the item.
    /// </summary>
    public ExamplesOpenOneCommand( TEditor editor, IExampleItem item, int index ) : base( editor, AddOptions.Default(), item, index )
    {
      Title = Localization.LocalizeString( "New Script From Example", 1321 );
      Description = Localization.LocalizeString( "Create new script from selected example", 1322 );
    }

    /// <summary>
    /// Override to pass in Examples aspect
    /// </summary>
    protected override IMainExamples GetLibraryAspect( TEditor editor ) => editor.Examples;

    protected override string GetErrorMessage() => Localization.LocalizeString( "Error Opening Example", 796 );
  }
}
