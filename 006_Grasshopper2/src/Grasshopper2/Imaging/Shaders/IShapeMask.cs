/*
 * A mask made of MaskRow items, read by index or as a sequence, with counts, Eto sample points and
 * a ShapeMaskGeometry.
 */
namespace Grasshopper2.Imaging.Shaders
{
  public interface IShapeMask
  {
    Int32 SampleCount { get; }
    Int32 RowCount { get; }

    MaskRow this[Int32 index] { get; }
    IEnumerable<MaskRow> Rows { get; }
    IEnumerable<global::Eto.Drawing.Point> Samples { get; }
    ShapeMaskGeometry Geometry { get; }
  }
}
