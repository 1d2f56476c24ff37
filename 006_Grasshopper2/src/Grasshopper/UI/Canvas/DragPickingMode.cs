/*
 * Modes for picking objects while dragging on the canvas.
 */
namespace Grasshopper.UI.Canvas
{
    public enum DragPickingMode
    {
        Default,
        SubObject,
        OneObject,
        AllObjects
    }
}
