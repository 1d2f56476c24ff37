using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// Prompts view model for the main editor, adding nothing to the base.
/// </summary>
public class MainPromptsVM : EditorPromptsVM
{
  public MainPromptsVM()
  {
  }
}
