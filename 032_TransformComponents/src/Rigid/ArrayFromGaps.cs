/*
 * Places copies of a shape at frames taken along a rail curve and outputs the motions that put
 * them there. Process samples the rail with CreateSpanParameters and hands the parameters to
 * ArrayAlongCurve.CreatePlanes for oriented frames. It then turns each frame into a move from the
 * first frame. The two FindGap overloads measure a short connecting line between two curves or
 * between two meshes.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Transform = Rhino.Geometry.Transform;
using Line = Rhino.Geometry.Line;
using Plane = Rhino.Geometry.Plane;

namespace TransformComponents.Rigid
{
  [IoId("00000000-d698-49fd-82c5-e6b625cd41d9")]
  [Author("ObleDor")]
  public sealed class ArrayFromGaps : Component
  {
    public ArrayFromGaps()
    : base(
        new Nomen("Array From Gaps",
          "Create a sequence of shapes along a curve with a specific gap size. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 11, Rank.Normal, "Array CB"))
    {
    }

    public ArrayFromGaps(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default box stands on world XY with its base at z = 0 and the default rail is an arc,
      // so the component gives a result without connected inputs.
      Box defaultShape = new Box(Plane.WorldXY, new Interval(-.5, .5), new Interval(-.5, .5), new Interval(0, .25));
      Arc defaultRail = new Arc(Point3d.Origin, Vector3d.XAxis, new Point3d(10, 10, 10));

      inputs.AddGeneric("Shape", "Sh", "Shape to array.").Set(defaultShape);
      inputs.AddCurve("Curve", "Cr", "Rail curve.").Set(defaultRail);
      inputs.AddNumber("Gap", "Gp", "Gap size between objects.").Set(1);
      inputs.AddEnum("Orientation", "Or", "Orientation constraint for arrayed shapes.", ArrayOrientation.Free);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
      outputs.AddTransform("Transformations", "Tr", "Motion transformations.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetIPear(0, out var shapePear);

      if (!access.GetItemWithCurveAssistant(1, out var railValue, out var railAssistant))
        return;


      access.GetItem(2, out double gap);
      access.GetItem(3, out ArrayOrientation orientation);


      var rail = railAssistant.ConvertToRhinoCurve(railValue);
      if (rail == null)
      {
        access.AddError("Invalid Rail", "Rail curve could not be converted into a Rhino compliant curve.");
        return;
      }

      var parameters = rail.CreateSpanParameters(100);
      // On a closed rail the final parameter is removed outright, without the coincidence test
      // ArrayAlongCurve makes, so one fewer copy results.
      if (rail.IsClosed)
      {
        parameters = parameters.RemoveAt(parameters.Length - 1);
      }   

      var planes = ArrayAlongCurve.CreatePlanes(rail, parameters, orientation);

      // As in ArrayAlongCurve, copy 0 stays put and every other copy moves from frame 0 to its own
      // frame.
      var transformations = new Transform[planes.Length];
      transformations[0] = Transform.Identity;
      for (int i = 1; i < transformations.Length; i++)
      {
        transformations[i] = Transform.PlaneToPlane(planes[0], planes[i]);
      }

      // Shapes are produced for every transformation, without the compound-mode check the other
      // array components make.
      var shapes = new IPear[transformations.Length];
      for (int i = 0; i < transformations.Length; i++)
      {
        shapes[i] = access.TryTransform(shapePear, transformations[i]);
      }

      // Here the shapes are written before the transformations; the two twigs still share indices.
      access.SetTwig(0, Garden.ITwigFromPears(shapes));
      access.SetTwig(1, Garden.TwigFromList(transformations));
    }

    /// <summary>
    /// Returns the segment between the closest points of the two curves, or Line.Unset when
    /// ClosestPoints reports failure.
    /// </summary>
    private static Line FindGap(Curve a, Curve b)
    {
      if (a.ClosestPoints(b, out var ptA, out var ptB))
      {
        return new Line(ptA, ptB);
      }
      else
      {
        return Line.Unset;
      }
    }

    /// <summary>
    /// Approximates the closest pair of points between two meshes by alternating projections:
    /// starting from the centre of A's bounding box, project onto B, then back onto A, and repeat.
    /// </summary>
    private static Line FindGap(Mesh a, Mesh b)
    {
      var boxA = a.GetBoundingBox(true);
      var boxB = b.GetBoundingBox(true);

      var testA = boxA.Center;
      var testB = boxB.Center;

      // At most 32 rounds; it stops early once both points move less than 1e-6 in one round,
      // otherwise the last pair is returned unconverged.
      for (int i = 0; i < 32; i++)
      {
        var nextB = b.ClosestPoint(testA);
        var nextA = a.ClosestPoint(nextB);

        // In the first round testB is still B's box centre, so an early stop there needs that
        // centre to already coincide with the projected point on B.
        bool converged =
            testA.DistanceTo(nextA) < 1e-6 && testB.DistanceTo(nextB) < 1e-6;

        if (converged)
        {
          return new Line(nextA, nextB);
        }

        testA = nextA;
        testB = nextB;
      }

      return new Line(testA, testB);

    }

  } // class
} // namespace
