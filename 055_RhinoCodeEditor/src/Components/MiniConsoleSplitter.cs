using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a consoles container used in the mini-editor,
/// allowing for multiple editor tab views.
/// </summary>
public class MiniConsoleSplitter : EditorConsoleSplitter<IMiniEditor>
{
  /// <summary>
  /// No empty-state panel is passed, so with no codes the code area is left blank.
  /// </summary>
  public MiniConsoleSplitter(MiniConsoles consoles, SimplePanel codesAny)
    : base(consoles, codesAny)
  {
  }
}
