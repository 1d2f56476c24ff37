/*
 * Adds a toggle tooltip and an Eto tree grid item collection to breakpoints.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;


namespace RhinoCodeEditor.Aspects
{
    public interface IEditorBreakpoints : IBreakpointsAspect
    {
        string ToggleBreakpointTooltip { get; }

        TreeGridItemCollection Tree { get; }

    }
}
