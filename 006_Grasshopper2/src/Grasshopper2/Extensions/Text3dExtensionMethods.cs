using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Extension methods for the <see cref="Text3d" /> class.
  /// </summary>
#pragma warning disable CA1708
  public static class Text3dExtensionMethods
#pragma warning restore CA1708
  {
    // The width of a character including letter-spacing, in em units.
    private const double _advance = 0.9;
    /// <summary>
    /// All metrics are multiples of Text3d.Height, so the estimate scales linearly with text
    /// height.
    /// </summary>
    private const double _ascent = 1.15; // Cap height plus half leading.
    private const double _descent = 0.35; // The dangling part.
    private const double _pitch = 1.7; // The line-to-line distance.
    private const double _slack = 0.15; // Safety on left / right / top / bottom.

    /// <summary>
    /// Approximates the displayable bounding box of rendered Text3d.
    /// Every character is assumed to advance a fixed amount,
    /// so the box is given some slack on all sides.
    /// </summary>
    public static BoundingBox EstimateBoundingBox( this Text3d text )
    {
      // A null text yields an empty box rather than throwing, so callers must check
      // BoundingBox.IsValid.
      if ( text is null ) { return BoundingBox.Empty; }

      Plane plane = text.TextPlane;
      // PointAt on a plane with invalid parts would give meaningless corners, so such text has no
      // box at all.
      if ( !plane.Origin.IsValid || !plane.XAxis.IsValid || !plane.YAxis.IsValid )
      {
        return BoundingBox.Empty;
      }

      double height = text.Height;
      string content = text.Text;
      // Empty text or an unusable height collapses to a zero-size box at the plane origin, which
      // stays valid so unions with it still work.
      if ( string.IsNullOrEmpty( content ) || height <= 0.0 || double.IsNaN( height ) || double.IsInfinity( height ))
      {
        return new BoundingBox( plane.Origin, plane.Origin );
      }

      // Longest line in characters and the number of lines. Tabs count as a single gap.
      int lines = 1;
      // Only '\n' starts a new line and '\r' is skipped, so "ab\r\ncd" counts as 2 lines with 2
      // characters each.
      int longest = 0;
      int current = 0;
      foreach ( char c in content )
      {
        if ( c == '\n' ) { lines++; current = 0; }
        else if ( c != '\r' ) { current++; if ( current > longest ) { longest = current; } }
      }

      // Example: 10 characters at height 2 give 10 * 2 * 0.9 = 18 units of width.
      double width = longest * height * _advance;
      // Distance from the first baseline to the last; zero for single-line text.
      double linePitch = (lines - 1) * height * _pitch;

      double left;
      // Offsets are in plane coordinates relative to the origin; any alignment not listed is
      // treated as Left.
      switch ( text.HorizontalAlignment )
      {
        case TextHorizontalAlignment.Center: left = -0.5 * width; break;
        case TextHorizontalAlignment.Right: left = -width; break;
        default: left = 0.0; break;
      }
      double right = left + width;

      double baseline;
      switch ( text.VerticalAlignment )
      {
        // Baseline is the y of the first line; for Top the origin sits at the ascent line, so the
        // baseline is one ascent below it.
        case TextVerticalAlignment.Top: baseline = -_ascent * height; break;
        case TextVerticalAlignment.MiddleOfTop: baseline = -0.5 * height; break;
        case TextVerticalAlignment.BottomOfTop: baseline = 0.0; break;
        case TextVerticalAlignment.MiddleOfBottom: baseline = linePitch - 0.5 * height; break;
        case TextVerticalAlignment.Bottom: baseline = linePitch; break;
        case TextVerticalAlignment.BottomOfBoundingBox: baseline = linePitch + _descent * height; break;
        // Unlisted vertical alignments centre the block: the midpoint of top and bottom lands on
        // the origin.
        default: baseline = 0.5 * (linePitch - (_ascent - _descent) * height); break;
      }
      double top = baseline + _ascent * height;
      // Bottom runs past the last line by the descent, so descenders on the final line stay inside
      // the box.
      double bottom = baseline - linePitch - _descent * height;

      // Example: at height 2 each side grows by 0.3 units.
      double slack = _slack * height;
      left -= slack;
      right += slack;
      bottom -= slack;
      top += slack;

      // All four plane corners are unioned because a tilted plane puts the extremes at any corner
      // in world space.
      var box = BoundingBox.Empty;
      box.Union( plane.PointAt( left, bottom ));
      box.Union( plane.PointAt( right, bottom ));
      box.Union( plane.PointAt( left, top ));
      box.Union( plane.PointAt( right, top ));
      return box;
    }
  }
}
