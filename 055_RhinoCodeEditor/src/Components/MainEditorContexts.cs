/*
 * Places the editor control directly as this container's content, and forwards focus to that
 * content when it is present.
 */
using System.Linq.Expressions;

using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public class MainEditorContexts : EditorContexts
  {
    protected override void SetControl(Control control)
    {
      Content = control;
    }

    protected override void FocusControl()
    {
      Content?.Focus();
    }
  }
}
