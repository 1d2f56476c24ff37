/*
 * View model for the main editor's actions; it adds nothing beyond EditorActionsVM.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Aspects;

public class MainActionsVM : EditorActionsVM
{
  public MainActionsVM()
  {
  }
}
