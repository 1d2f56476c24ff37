using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// View-model of the panel that creates a test script.
  /// </summary>
  public interface IEditorTestCreate
    : IScriptCreateAspect
  {
  }
}
