/*
 * Plain holder linking two OutPt nodes with an offset coordinate.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class Join
    {
        internal OutPt OutPt1;
        internal OutPt OutPt2;
        internal IntegerCoordinate OffPt;
    }
}
