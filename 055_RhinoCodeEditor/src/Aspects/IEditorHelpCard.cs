using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Help card view-model of the editor.
  /// </summary>
  public interface IEditorHelpCard
    : IHelpCardAspect
  {
  }
}
