using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a mini search component that extends the EditorSearch class with the IEditorSearch context.
/// </summary>
public class MiniSearch : EditorSearch<IEditorSearch>
{
  /// <summary>
  /// No configuration of its own; the search behavior comes entirely from the base class.
  /// </summary>
  public MiniSearch()
  {
  }
}
