/*
 * Reports one chosen property of a box: Process reads the box and a BoxProp value, and GetProperty
 * switches on that value to return a plane, interval, point, vector, number or count as a plain
 * object for the generic output. Size-based results start from the signed Length of each interval,
 * so the direction of the box intervals affects several answers.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace SurfaceComponents.Boxes
{
  /// <summary>
  /// Select a property of a box
  /// </summary>
  [IoId("00000000-B8D3-41EF-895F-68FBB2A59923")]
  [Author("ObleDor")]
  public sealed class BoxProperty : Component
  {
    /// <summary>
    /// Instance a new <see cref="BoxProperty"/> component.
    /// </summary>
    public BoxProperty()
      : base(new Grasshopper2.UI.Nomen("Box Property", "Compute a requested property of a box, e.g. area, centroid, or degeneracy.",
        "Surface", "Analysis", 2))
    {
    }

    /// <summary>
    /// Instance a new <see cref="BoxProperty"/> component.
    /// Used during de-serialisation.
    /// </summary>
    public BoxProperty(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      Parameter<Box> box = inputs.AddBox(
        "Box", "Bx", "Box to measure.");
      box.Set(new Box(Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1), new Interval(0, 0.5)));

      inputs.AddEnum(
        "Property", "Pr", "Property to measure.",
        BoxProp.Centroid);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Property", "Pr",
        "Requested box property. Could be a boolean, a number, a point, a line, or whatever the type of the requested property is.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Box box);
      access.GetItem(1, out BoxProp property);

      object output = GetProperty(box, property);

      access.SetItem(0, output);
    }

    /// <summary>
    /// Each case returns directly; a value with no case falls through to the exception at the end,
    /// which Process does not catch.
    /// </summary>
    private static object GetProperty(Box b, BoxProp property)
    {
      switch (property)
      {
        case BoxProp.Plane:
          return b.Plane;
        case BoxProp.IntervalX:
          return b.X;
        case BoxProp.IntervalY:
          return b.Y;
        case BoxProp.IntervalZ:
          return b.Z;
        case BoxProp.Centroid:
          return b.Center;
        case BoxProp.Diagonal:
          // Normalised parameters 0 and 1 in every direction pick two opposite corners, so the
          // difference is the diagonal vector; for the default box it is (4, 2, 0.5).
          var p0 = b.PointAt(0, 0, 0);
          var p1 = b.PointAt(1, 1, 1);
          return p1 - p0;
        case BoxProp.Lowest:
          {
            // Starting at positive infinity means the first corner always replaces the start
            // value. Because the test is <=, a later corner at the same height replaces an earlier
            // one, so ties resolve to the last such corner in GetCorners order; the highest search
            // mirrors this.
            var low = new Point3d(0, 0, double.PositiveInfinity);
            foreach (var corner in b.GetCorners())
            {
              if (corner.Z <= low.Z) low = corner;
            }

            return low;
          }
        case BoxProp.Highest:
          {
            var high = new Point3d(0, 0, double.NegativeInfinity);
            foreach (var corner in b.GetCorners())
            {
              if (corner.Z >= high.Z) high = corner;
            }

            return high;
          }
        case BoxProp.Width:
          return b.X.Length;
        case BoxProp.Depth:
          return b.Y.Length;
        case BoxProp.Height:
          return b.Z.Length;
        case BoxProp.SmallestSize:
          {
            // The comparison uses absolute lengths but returns the signed length of the winning
            // axis, so a decreasing interval can yield a negative size.
            double size = b.X.Length;
            if (Math.Abs(b.Y.Length) < Math.Abs(size)) size = b.Y.Length;
            if (Math.Abs(b.Z.Length) < Math.Abs(size)) size = b.Z.Length;
            return size;
          }
        case BoxProp.BiggestSize:
          {
            double size = b.X.Length;
            if (Math.Abs(b.Y.Length) > Math.Abs(size)) size = b.Y.Length;
            if (Math.Abs(b.Z.Length) > Math.Abs(size)) size = b.Z.Length;
            return size;
          }
        case BoxProp.Perimeter:
          {
            // The perimeter sums the twelve edges, four per axis, from absolute lengths; the
            // default box gives 4*4 + 4*2 + 4*0.5 = 26.
            double x = Math.Abs(b.X.Length);
            double y = Math.Abs(b.Y.Length);
            double z = Math.Abs(b.Z.Length);
            return 4 * x + 4 * y + 4 * z;
          }
        case BoxProp.Area:
          {
            // Area and volume use signed lengths; for the default 4 by 2 by 0.5 box the area is 16
            // + 4 + 2 = 22 and the volume is 4.
            double x = b.X.Length;
            double y = b.Y.Length;
            double z = b.Z.Length;
            return 2 * x * y + 2 * x * z + 2 * y * z;
          }
        case BoxProp.Volume:
          {
            double x = b.X.Length;
            double y = b.Y.Length;
            double z = b.Z.Length;
            return x * y * z;
          }
        case BoxProp.Invergency:
          {
            // Counts how many of the three intervals run from high to low, giving a value from 0
            // to 3.
            int x = b.X.IsDecreasing ? 1 : 0;
            int y = b.Y.IsDecreasing ? 1 : 0;
            int z = b.Z.IsDecreasing ? 1 : 0;
            return x + y + z;
          }
        case BoxProp.Degeneracy:
          {
            // Counts the intervals with equal ends: 1 means a flat box, 2 a line-like box and 3 a
            // single point.
            int x = b.X.IsSingleton ? 1 : 0;
            int y = b.Y.IsSingleton ? 1 : 0;
            int z = b.Z.IsSingleton ? 1 : 0;
            return x + y + z;
          }
      }

      throw new ArgumentException("Unknown box property: " + property.ToString());
    }
  }
}
