using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Actions (undo and redo stacks) view-model of the editor.
  /// </summary>
  public interface IEditorActions
    : IActionsAspect
  {
  }
}
