/*
 * Template list for the editor that adds nothing to EditorTemplatesVM.
 */
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class GHTemplatesVM : EditorTemplatesVM
  {
    public GHTemplatesVM() { }
  }
}
