/*
 * Immutable long-valued box whose constructors take arguments in the order XMin, YMax, XMax, YMin
 * and store them without reordering.
 */
namespace Grasshopper.Geometry.Clipper
{
    public struct IntegerRectangle
    {
        public IntegerRectangle(int x0, int y1, int x1, int y0)
        {
            XMin = x0;
            YMax = y1;
            XMax = x1;
            YMin = y0;
        }

        public IntegerRectangle(long x0, long y1, long x1, long y0)
        {
            XMin = x0;
            YMax = y1;
            XMax = x1;
            YMin = y0;
        }

        public long XMin { get; }
        public long YMax { get; }
        public long XMax { get; }
        public long YMin { get; }
    }
}
