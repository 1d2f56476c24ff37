/*
 * Doubly linked node carrying an index and one integer coordinate.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class OutPt
    {
        internal int Idx;
        internal IntegerCoordinate Pt;
        internal OutPt Next;
        internal OutPt Prev;
    }
}
