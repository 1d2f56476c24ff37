namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Menu bar view-model of the mini editor.
  /// </summary>
  public interface IMiniMenuBar
    : IEditorMenuBar<IMiniCommands>
  {
  }
}
