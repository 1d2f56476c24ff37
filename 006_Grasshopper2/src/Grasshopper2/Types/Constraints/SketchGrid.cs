using System;
using Grasshopper2.UI.Grid;

namespace Grasshopper2.Types.Constraints
{
  internal static class SketchGrid
  {
    public static double Spacing(float unit)
    {
      var xLines = OrthoGrid.DefaultTight.XLines;
      // The grid's frequency raised to the order of magnitude that is fully visible at this zoom.
      return Math.Pow(xLines.Frequency, xLines.FullyVisibleOrderOfMagnitude(unit));
    }

    /// <summary>
    /// To the nearest grid line, so lines share endpoints and arcs share their centres, instead of coming very
    /// close. Coordinates are also cleaned to the precision supported by the accepted spacing, removing floating point
    /// noise from values such as 2.0000000000000004.
    /// </summary>
    public static double Snap(double value, double spacing)
    {
      // A spacing that is zero, negative, NaN or infinite, or a NaN value, leaves the value
      // untouched.
      if (!(spacing > 0) || double.IsInfinity(spacing) || double.IsNaN(value))
        return value;

      var snapped = Math.Round(value / spacing) * spacing;
      // Decimals the spacing needs: 0.1 gives 1 and 0.25 gives 2; the 1e-9 tolerance absorbs floating
      // point noise in the scaled spacing.
      var decimals = 0;
      var scaled = spacing;
      while (decimals < 15 && Math.Abs(scaled - Math.Round(scaled)) > 1e-9 * scaled)
      {
        decimals++;
        scaled *= 10;
      }

      if (decimals > 0)
        snapped = Math.Round(snapped, Math.Min(decimals, 15));

      // Normalises negative zero.
      return snapped + 0.0;
    }

    public static (double X, double Y) Snap((double X, double Y) at, double spacing)
    {
      return (Snap(at.X, spacing), Snap(at.Y, spacing));
    }

    /// <summary>
    /// The offset from a selection's lead point, with the lead alone snapped to the grid and the rest of the selection
    /// carried along by the same offset. When only one axis is moved along, the other keeps the offset as given rather
    /// than being snapped.
    /// </summary>
    public static (double X, double Y) Offset((double X, double Y) lead, (double X, double Y) offset, double spacing, bool? horizontal)
    {
      // Offsets are snapped by where the lead lands, not by their own size: lead 0.3 and offset
      // 1.0 at spacing 1 give 0.7.
      var x = horizontal == false ? offset.X : Snap(lead.X + offset.X, spacing) - lead.X;
      var y = horizontal == true  ? offset.Y : Snap(lead.Y + offset.Y, spacing) - lead.Y;
      return (x, y);
    }
  }
}
