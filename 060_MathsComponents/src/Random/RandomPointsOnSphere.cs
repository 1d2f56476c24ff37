/*
 * Scatters pseudo-random points over a sphere's surface. Each point is a unit direction from the
 * engine, scaled by the radius. The result is read as coordinates along the axes of the sphere's
 * equatorial plane, whose origin is the sphere's centre.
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

[GrasshopperIO.IoId("00000000-079f-47fe-893d-964bc75ea31f")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomPointsOnSphere : Component
{
    public RandomPointsOnSphere()
      : base(new Nomen("Random Points On Sphere",
                       "Generate a cloud of random points on the surface of a sphere.",
                       "Maths", "Random", 1))
    {
    }

    #region (de)serialisation

    public RandomPointsOnSphere(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Count", "N", "Number of points to generate.",
        new UiInteger(100, 1, 1000));
      inputs.AddSphere("Sphere", "Sp", "Sphere to cover with random points.")
        .Set(new Sphere(Plane.WorldXY, 1));
      inputs.AddRandom();
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Random Points", "Pt", "Pseudo-random point cloud.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int n);
      access.GetItem(1, out Sphere sphere);
      access.GetItem(2, out Grasshopper2.Types.Random.RandomEngine random);

      access.RectifyNonNegative(ref n, "n");
      // A count of zero or less gives an empty twig, and no engine instance is created.
      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<Point3d>());
        return;
      }

      var engine = random.CreateInstance();
      Point3d[] points = new Point3d[n];
      var plane = sphere.EquatorialPlane;

      for (int i = 0; i < n; i++)
      {
        // For example, a unit vector of (0, 0, 1) on a radius-2 sphere lands 2 units along the
        // plane's normal from the centre, which is the sphere's pole.
        var xyz = sphere.Radius * engine.NextUnitVector3D();
        points[i] = plane.PointAt(xyz.X, xyz.Y, xyz.Z);
      }

      access.SetTwig(0, points);
    }
  }
