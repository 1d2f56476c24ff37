/*
 * Two small enums; PathOverlap is byte-backed, so each value takes one byte.
 */
namespace Grasshopper.Data
{
    public enum Overlap
    {
        Unchanged,
        Modified
    }

    public enum PathOverlap : byte
    {
        Identical,
        Different,
    }
}
