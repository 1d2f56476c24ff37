/*
 * Scatters pseudo-random points over a circular disc. Each draw on the unit disc is scaled by the
 * radius and used as coordinates in the circle's plane.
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

[GrasshopperIO.IoId("00000000-74e8-4b00-869c-54ddb782c2d1")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomPointsOnDisc : Component
{
  public RandomPointsOnDisc()
    : base(new Nomen("Random Points On Disc",
                     "Generate a cloud of random points on a circular disc.",
                     "Maths", "Random", 1))
  {
  }

  #region (de)serialisation

  public RandomPointsOnDisc(GrasshopperIO.IReader reader)
    : base(reader)
  {
  }

  #endregion (de)serialisation

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInteger("Count", "N", "Number of points to generate.",
      new UiInteger(100, 1, 1000));
    inputs.AddCircle("Disc", "Ds", "Circular disc to cover with random points.")
      .Set(new Circle(Plane.WorldXY, 1));
    inputs.AddRandom();
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPoint("Random Points", "Pt", "Pseudo-random point cloud.", Access.Twig);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out int n);
    access.GetItem(1, out Circle disc);
    access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

    access.RectifyNonNegative(ref n, "n");
    if (n <= 0)
    {
      access.SetTwig(0, Garden.TwigEmpty<Point3d>());
      return;
    }

    var engine = random.CreateInstance();
    Point3d[] points = new Point3d[n];
    // Mapping through the circle's plane places each point relative to the circle's centre and
    // axes, so a moved or tilted circle is followed without a separate transform.
    var plane = disc.Plane;

    for (int i = 0; i < n; i++)
    {
      // For a radius of 3, a unit-disc draw of (0.2, -0.5) becomes 0.6 along the plane's X axis
      // and -1.5 along its Y axis, measured from the centre.
      var uv = disc.Radius * engine.NextPointOnUnitDisc();
      points[i] = plane.PointAt(uv.X, uv.Y);
    }

    access.SetTwig(0, points);
  }
}
