namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Menu bar view-model of the main editor.
  /// </summary>
  public interface IMainMenuBar
    : IEditorMenuBar<IMainCommands>
  {
  }
}
