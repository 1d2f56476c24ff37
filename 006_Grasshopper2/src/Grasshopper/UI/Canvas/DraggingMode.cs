/*
 * Modes for dragging: default, planar, ortho or normal.
 */
namespace Grasshopper.UI.Canvas
{
    public enum DraggingMode
    {
        Default,
        Planar,
        Ortho,
        Normal
    }
}
