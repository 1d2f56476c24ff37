/*
 * Fills a sphere with pseudo-random points. It draws points inside the unit sphere at the world
 * origin, then moves the whole set onto the given sphere with one transform. That composite
 * transform scales by the radius and then maps the world XY plane onto the sphere's equatorial
 * plane.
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

[GrasshopperIO.IoId("00000000-ed00-4867-b5c0-c1db5c3757ac")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomPointsInSphere : Component
{
    public RandomPointsInSphere()
      : base(new Nomen("Random Points In Sphere",
                       "Generate a cloud of random points inside a sphere.",
                       "Maths", "Random", 1))
    {
    }

    #region (de)serialisation

    public RandomPointsInSphere(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Count", "N", "Number of points to generate.",
        new UiInteger(100, 1, 1000));
      inputs.AddSphere("Sphere", "Sp", "Sphere to fill with random points.")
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
      if (n <= 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<Point3d>());
        return;
      }

      var engine = random.CreateInstance();
      Point3d[] points = new Point3d[n];

      for (int i = 0; i < n; i++)
        points[i] = engine.NextPointInUnitSphere();
      
      var xform = Transform.PlaneToPlane(Plane.WorldXY, sphere.EquatorialPlane);
      // Applied to a point, this product does the right-hand scale before the plane mapping, so
      // scaling happens about the world origin where the unit points sit. For example, a draw of
      // (0.5, 0, 0) on a sphere of radius 2 ends up 1 unit along the equatorial X axis from the
      // centre.
      xform *= Transform.Scale(Point3d.Origin, sphere.Radius);

      access.SetTwig(0, xform.TransformList(points));
    }
  }
