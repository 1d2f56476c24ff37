using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a consoles container used in the main editor,
/// allowing for multiple editor tab views.
/// </summary>
public class MainConsoleSplitter : EditorConsoleSplitter<IMainEditor>
{
  /// <summary>
  /// Passes codesEmpty, which takes the code area whenever no codes are open and no preview is
  /// shown.
  /// </summary>
  public MainConsoleSplitter(MainConsoles consoles, SimplePanel codesAny, SimplePanel codesEmpty)
    : base(consoles, codesAny, codesEmpty)
  {
  }
}
