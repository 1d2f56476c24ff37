/*
 * Singly linked node pairing a Y value with left and right Edge references, all except Y settable
 * after construction.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class Minimum
    {
        public Minimum(long y, Edge left, Edge right)
        {
            Y = y;
            Left = left;
            Right = right;
        }

        public long Y { get; }
        public Edge Left { get; set; }
        public Edge Right { get; set; }
        public Minimum Next { get; set; }
    }
}
