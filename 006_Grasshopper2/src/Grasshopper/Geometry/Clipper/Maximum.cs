/*
 * Node of a doubly linked list of X values; links are assigned externally.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class Maximum
    {
        public Maximum(long x)
        {
            X = x;
        }

        public long X { get; }
        public Maximum Next { get; set; }
        public Maximum Prev { get; set; }
    }
}
