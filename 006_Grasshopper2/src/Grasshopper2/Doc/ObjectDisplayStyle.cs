/*
 * Values are explicit and spaced out; Viewport is -1, so BoundingBox is the zero default.
 */
namespace Grasshopper2.Doc
{
    public enum ObjectDisplayStyle
    {
        Viewport = -1,
        BoundingBox = 0,
        BoundingBoxCorners = 1,
        Wireframe = 10,
        Shaded = 11,
        Debug = 50,
        User = 1000
    }
}
