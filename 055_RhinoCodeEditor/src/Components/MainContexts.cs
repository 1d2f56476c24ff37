/*
 * Host for the main editor that shows the given control directly as its content and passes focus
 * requests to it.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class MainContexts : EditorContexts<IMainEditor>
    {
        protected override void SetControl(Eto.Forms.Control control)
        {
            Content = control;
        }


        protected override void FocusControl()
        {
            Content?.Focus();
        }
    }
}
