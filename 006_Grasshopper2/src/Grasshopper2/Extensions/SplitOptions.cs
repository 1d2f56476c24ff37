/*
 * Choices for which split indices the resulting segments keep: neither, the first, the last or
 * both.
 */
namespace Grasshopper2.Extensions
{
  public enum SplitOptions
  {
    SegmentsBetweenIndices,
    SegmentsWithFirstIndex,
    SegmentWithLastIndex,
    SegmentWithBothIndices
  }
}
