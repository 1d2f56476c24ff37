namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Examples view-model of the mini editor.
  /// </summary>
  public interface IMiniExamples
    : IEditorExamples
  {
  }
}
