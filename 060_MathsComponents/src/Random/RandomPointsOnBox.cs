/*
 * Scatters pseudo-random points over a box's surface, choosing a pair of opposite faces for each
 * point in proportion to its area. The three areas are normalised into cumulative thresholds. Each
 * point then draws three coordinates plus a selector, and the selector decides which coordinate is
 * rounded to 0 or 1.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-b4e6-41c0-a6f6-f2663ff8651f")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomPointsOnBox : Component
{
  public RandomPointsOnBox()
    : base(new Nomen("Random Points On Box",
                     "Generate a cloud of random points on the surface of a box.",
                     "Maths", "Random", 1))
  {
  }

  #region (de)serialisation

  public RandomPointsOnBox(GrasshopperIO.IReader reader)
    : base(reader)
  {
  }

  #endregion (de)serialisation

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInteger("Count", "N", "Number of points to generate.",
      new UiInteger(100, 1, 1000));
    inputs.AddBox("Box", "Bx", "Box to cover with random points.")
      .Set(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(-2, 2), new Interval(0, 0.1)));
    inputs.AddRandom();
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Random Points", "Pt", "Pseudo-random point cloud.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out int n);
    access.GetItem(1, out Box box);
    access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

    access.RectifyNonNegative(ref n, "n");
    if (n <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<Point3d>());
      return;
    }

    var engine = random.CreateInstance();
    Point3d[] points = new Point3d[n];

    // xArea is the X by Y face, whose points get z rounded below. In the same way, yArea pairs
    // with a rounded y and zArea with a rounded x.
    var xArea = Math.Abs(box.X.Length * box.Y.Length);
    var yArea = Math.Abs(box.X.Length * box.Z.Length);
    var zArea = Math.Abs(box.Y.Length * box.Z.Length);

    try
    {
      Grasshopper2.Maths.Normalise(1, ref xArea, ref yArea, ref zArea);
    }
    catch
    {
      // If normalising throws, the component warns and outputs every point at the box centre
      // instead of sampling.
      access.AddWarning($"The '{access.NameIn(1)}' input contains a singular box.",
        "Boxes whose edges all equal zero only allow for a single (non-random) distribution.");
      points.SetAll(box.Center);
      access.SetTwig(0, points);
      return;
    }
    // The default 1 by 4 by 0.1 box gives areas 4, 0.1 and 0.4. These normalise to about 0.889,
    // 0.022 and 0.089, so split1 is 0.889 and split2 is 0.911.
    var split1 = xArea;
    var split2 = xArea + yArea;
    for (int i = 0; i < n; i++)
    {
      double x = engine.NextDouble();
      double y = engine.NextDouble();
      double z = engine.NextDouble();
      var split = engine.NextDouble();

      // Math.Round turns a draw between 0 and 1 into 0 or 1, which picks one of the two opposite
      // faces. Under the default to-even rule, an exact 0.5 goes to 0.
      if (split < split1) z = Math.Round(z);
      else if (split < split2) y = Math.Round(y);
      else x = Math.Round(x);

      points[i] = box.PointAt(x, y, z);
    }

    access.SetTwig(0, points);
  }
}
