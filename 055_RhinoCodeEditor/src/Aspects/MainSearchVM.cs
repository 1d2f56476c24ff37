using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Search view model for the main editor, adding nothing to the base.
/// </summary>
public class MainSearchVM : EditorSearchVM
{
  public MainSearchVM()
  {
  }
}
