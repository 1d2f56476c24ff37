/*
 * Derives three cubes from one box, all sharing the box plane and centred on the box centre in
 * that plane: one sized by the shortest side, one by the longest side and one by the cube root of
 * the volume. The offset shrinks the inner cube and enlarges the outer cube by the same amount on
 * each face, while the volume cube ignores it. A cube is written only when its intervals stay
 * increasing; otherwise a warning is raised for that output instead.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Create a cube from a box
  /// </summary>
  [IoId("00000000-1D4F-445D-A30A-E0D17F97DC95")]
  [Author("ObleDor")]
  public sealed class CubeFromBox : Component
  {
    /// <summary>
    /// Instance a new <see cref="CubeFromBox"/> component.
    /// </summary>
    public CubeFromBox()
      : base(new Grasshopper2.UI.Nomen("Cube From Box", "Create the smallest and largest cubes that fit inside and around a box.",
        "Surface", "Primitive"))
    {
    }

    /// <summary>
    /// Instance a new <see cref="CubeFromBox"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public CubeFromBox(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Box> box = inputs.AddBox(
        "Box", "Bx", "Box to encase.");
      box.Set(new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-2, 2), new Interval(0, 1)));

      Parameter<double> offset = inputs.AddNumber(
        "Offset", "Of", "Additional offset to apply to all cube faces.");
      offset.Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBox("Inner Cube", "In",
        "Biggest cube which fits inside the box.");
      outputs.AddBox("Outer Cube", "Ex",
        "Smallest cube which contains the box.");
      outputs.AddBox("Volume Cube", "Vl",
        "Cube with the same volume as the box.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);
      access.GetItem(1, out double offset);

      // Rebuilding each interval from Min and Max puts it in increasing order, so the lengths
      // below are not negative and Mid is the centre either way.
      Interval x = new Interval(box.X.Min, box.X.Max);
      Interval y = new Interval(box.Y.Min, box.Y.Max);
      Interval z = new Interval(box.Z.Min, box.Z.Max);

      Interval rx = x;
      Interval ry = y;
      Interval rz = z;

      Interval sx = x;
      Interval sy = y;
      Interval sz = z;

      double a = x.Length;
      double b = y.Length;
      double c = z.Length;

      // For the default 8 by 4 by 1 box, min = 0.5, max = 4 and vol = cbrt(32) * 0.5, about 1.587,
      // which gives cube sides of 1, 8 and about 3.17 before the offset.
      double min = Maths.Min(a, b, c) * 0.5;
      double max = Maths.Max(a, b, c) * 0.5;
      double vol = Maths.Cbrt(a * b * c) * 0.5;

      x = new Interval(x.Mid - min + offset, x.Mid + min - offset);
      y = new Interval(y.Mid - min + offset, y.Mid + min - offset);
      z = new Interval(z.Mid - min + offset, z.Mid + min - offset);

      rx = new Interval(rx.Mid - max - offset, rx.Mid + max + offset);
      ry = new Interval(ry.Mid - max - offset, ry.Mid + max + offset);
      rz = new Interval(rz.Mid - max - offset, rz.Mid + max + offset);

      sx = new Interval(sx.Mid - vol, sx.Mid + vol);
      sy = new Interval(sy.Mid - vol, sy.Mid + vol);
      sz = new Interval(sz.Mid - vol, sz.Mid + vol);

      // All three inner intervals use the same half width, min - offset, so testing x alone covers
      // y and z; the inner cube becomes decreasing once the offset exceeds min, and the same
      // reasoning applies to the outer cube when the offset is below -max.
      if (x.IsDecreasing)
      {
        access.AddWarning("Degenerate Cube", "The inner cube was degenerate and will be omitted.");
      }
      else
      {
        var inner = new Box(box.Plane, x, y, z);
        access.SetItem(0, inner);
      }

      if (rx.IsDecreasing)
      {
        access.AddWarning("Degenerate Cube", "The outer cube was degenerate and will be omitted.");
      }
      else
      {
        var outer = new Box(box.Plane, rx, ry, rz);
        access.SetItem(1, outer);
      }

      if (sx.IsDecreasing)
      {
        access.AddWarning("Degenerate Cube", "The volume cube was degenerate and will be omitted.");
      }
      else
      {
        var volume = new Box(box.Plane, sx, sy, sz);
        access.SetItem(2, volume);
      }
    }
  }
}
