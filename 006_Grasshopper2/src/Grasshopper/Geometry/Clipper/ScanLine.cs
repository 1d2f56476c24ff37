/*
 * Singly linked node holding one Y value; Next is assigned externally.
 */
namespace Grasshopper.Geometry.Clipper
{
    internal class ScanLine
    {
        public ScanLine(long y)
        {
            Y = y;
        }

        public long Y { get; }
        public ScanLine Next { get; set; }
    }
}
