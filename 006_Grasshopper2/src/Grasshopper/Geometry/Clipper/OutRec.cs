/*
 * Groups an OutPt chain with index, hole and open flags, a FirstLeft link and a Polygon.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class OutRec
    {
        internal int Idx;
        internal bool IsHole;
        internal bool IsOpen;
        internal OutRec FirstLeft;
        internal OutPt Pts;
        internal OutPt BottomPt; // for implementing joins
        internal Polygon _polygon;
    }
}
