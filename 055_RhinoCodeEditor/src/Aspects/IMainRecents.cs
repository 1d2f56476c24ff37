using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Recent files view-model of the main editor.
  /// </summary>
  public interface IMainRecents
    : IRecentsAspect
  {
  }
}
