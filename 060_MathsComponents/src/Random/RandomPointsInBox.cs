/*
 * Fills a box with pseudo-random points. Each point takes three successive draws from one engine
 * instance. These draws are used as normalised parameters along the box's three intervals.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-4a7c-4a79-9741-87189d468393")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomPointsInBox : Component
{
  public RandomPointsInBox()
    : base(new Nomen("Random Points In Box",
                     "Generate a cloud of random points inside a box.",
                     "Maths", "Random", 1))
  {
  }

  #region (de)serialisation

  public RandomPointsInBox(GrasshopperIO.IReader reader)
    : base(reader)
  {
  }

  #endregion (de)serialisation

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddInteger("Count", "N", "Number of points to generate.",
      new UiInteger(100, 1, 1000));
    inputs.AddBox("Box", "Bx", "Box to fill with random points.")
      .Set(new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 0)));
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

    for (int i = 0; i < n; i++)
    {
      // C# evaluates arguments left to right, so the draws are always taken in the order x, y, z.
      // For example, draws of 0.5, 0.25 and 0 give the point (0, -0.5, 0) in the default box.
      points[i] = box.PointAt(engine.NextDouble(), engine.NextDouble(), engine.NextDouble());
    }

    access.SetTwig(0, points);
  }
}
