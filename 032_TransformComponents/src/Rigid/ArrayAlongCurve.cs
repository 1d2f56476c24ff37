/*
 * Turns a rail curve and a count into rigid motions that carry a shape from the first of several
 * frames along the rail to each of the others, and applies them to a shape when one is supplied.
 * Process divides the rail and asks CreatePlanes for one frame per division point. It then
 * expresses every frame as a plane-to-plane move from frame 0. CreatePlanes first orients each
 * perpendicular frame on its own through OrientPlaneLocal. It then repairs frames that could not
 * be oriented by blending the axes of their nearest good neighbours in ResolveCueAxes and
 * refitting them with OrientPlaneGlobal. CreatePlanes is public and static, and ArrayFromGaps
 * calls it too.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using Transform = Rhino.Geometry.Transform;
using Plane = Rhino.Geometry.Plane;

namespace TransformComponents.Rigid
{


    [IoId("00000000-9dbd-4536-9e89-9a786e1e3579")]
  [Author("ObleDor")]
  public sealed class ArrayAlongCurve : Component
  {
    public ArrayAlongCurve()
    : base(  
        new Nomen("Array Along Curve", 
          "Create an array of transformations along a rail curve. If an input shape is provided, it will be transformed accordingly.",
          "Transform", "Rigid", 11, Rank.Normal, "Array CA") )
    {
    }

    public ArrayAlongCurve(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to array.", Access.Item, Requirement.MayBeMissing);
      inputs.AddCurve("Curve", "Cr", "Rail curve.");
      inputs.AddInteger("Count", "Cn", "Number of transformed elements along the curve.", new UiInteger(10, 1, 100));
      inputs.AddEnum("Orientation", "Or", "Orientation constraint for the arrayed shapes.", ArrayOrientation.Free);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Shapes", "Sh", "Arrayed shapes.", Access.Twig);
      outputs.AddTransform("Transformations", "Tr", "List of transformations applied to each element in the array.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // The returned flag decides whether a Shapes output is produced at all; when it is false
      // only the transformations are written.
      var compoundMode = access.GetIPear(0, out var shapePear);

      if (!access.GetItemWithCurveAssistant(1, out var railValue, out var railAssistant))
        return;

      access.GetItem(2, out int count);
      // RectifyDomain is given the range 0 to int.MaxValue for count, and a count of 0 then
      // returns before either output is set.
      access.RectifyDomain(ref count, (0, int.MaxValue), "count");
      if (count == 0)
        return;

      // A single copy needs no division or orientation: the shape passes through unchanged with an
      // identity transform, and the rail is never even converted.
      if (count == 1)
      {
        if (compoundMode)
        {
          access.SetTwig(0, Garden.TwigFromOneValue(shapePear));
        }

        access.SetTwig(1, Garden.TwigFromOneValue(Transform.Identity));
        return;
      }

      access.GetItem(3, out ArrayOrientation orientation);

      var rail = railAssistant.ConvertToRhinoCurve(railValue);
      if (rail == null)
      {
        access.AddError("Invalid Rail", "Rail curve could not be converted into a Rhino compliant curve.");
        return;
      }

      // count - 1 segments with end points included give count parameters on an open rail, e.g.
      // count 5 yields 5 parameters and so 5 copies.
      var raiLParameters = rail.DivideByCount(count - 1, true);
      if (rail.IsClosed && raiLParameters.Length > 1 &&
          rail.PointAt(raiLParameters[0]).DistanceTo(rail.PointAt(raiLParameters[raiLParameters.Length - 1])) <= Rhino.RhinoMath.ZeroTolerance)
      {
        // On a closed rail the last division point may coincide with the first; if so it is dropped to
        // avoid two copies in one spot; a closed rail therefore gives count - 1 copies.
        raiLParameters = raiLParameters.RemoveAt(raiLParameters.Length - 1);
      }
      

      var planes = CreatePlanes(rail, raiLParameters, orientation);

      // Every motion is relative to frame 0, so the shape is treated as sitting on the first
      // frame: index 0 is the identity and index i maps frame 0 onto frame i.
      var transformations = new Transform[planes.Length];
      transformations[0] = Transform.Identity;
      for (int i = 1; i < transformations.Length; i++)
      {
        transformations[i] = Transform.PlaneToPlane(planes[0], planes[i]);
      }
      

      // Transformations are written first and then reused to move the shape, so both twigs have
      // the same length and order.
      access.SetTwig(1, Garden.TwigFromList(transformations));

      if (compoundMode)
      {
        var shapes = new IPear[transformations.Length];
        for (int i = 0; i < transformations.Length; i++)
        {
          shapes[i] = access.TryTransform(shapePear, transformations[i]);
        }

        access.SetTwig(0, Garden.ITwigFromPears(shapes));
      }

    }


    /// <summary>
    /// Returns one frame per parameter, in parameter order. None and every orientation other than
    /// Road and Stair succeed in the first pass, so only Road and Stair frames can reach the repair
    /// pass.
    /// </summary>
    public static Plane[] CreatePlanes(Curve curve, double[] parameters, ArrayOrientation orientation)
    {
      var planes = curve.GetPerpendicularFrames(parameters);


      // First pass: try to orient all planes locally.
      var needsPatch = new bool[planes.Length];

      for (int i = 0; i < planes.Length; i++)
      {
        var plane = planes[i];
        // On failure the Road and Stair helpers return before touching the plane, so a failed
        // entry keeps its raw perpendicular frame until it is patched.
        needsPatch[i] = !OrientPlaneLocal(ref plane, orientation);
        planes[i] = plane;
      }



      // Second pass: patch failures using neighbour logic.
      for (int i = 0; i < planes.Length; i++)
      {
        // needsPatch is never cleared, so only frames that succeeded in the first pass act as
        // neighbours; a frame repaired here does not guide the next failed one.
        if (!needsPatch[i])
          continue;

        // Find nearest successfully oriented plane to the left.
        var leading = planes[i];
        int leadingIndex = -1;
        for (int j = i - 1; j >= 0; j--)
        {
          if (!needsPatch[j])
          {
            leading = planes[j];
            leadingIndex = j;
            break;
          }
        }

        // Find nearest successfully oriented plane to the right.
        var trailing = planes[i];
        int trailingIndex = -1;
        for (int j = i + 1; j < planes.Length; j++)
        {
          if (!needsPatch[j])
          {
            trailing = planes[j];
            trailingIndex = j;
            break;
          }
        }

        // Work out cue axes.
        if (!ResolveCueAxes(i, leading, leadingIndex, trailing, trailingIndex, out var cueX, out var cueY))
          continue;

        // Try to repair from the cue axes.
        var patched = planes[i];
        // A failed frame with no good neighbour on either side skips this step and stays as its
        // raw perpendicular frame.
        if (OrientPlaneGlobal(ref patched, cueX, cueY, orientation))
          planes[i] = patched;
      }

      return planes;
    }

    public static bool OrientPlaneLocal(ref Plane plane, ArrayOrientation orientation)
    {
      switch (orientation)
      {
        case ArrayOrientation.None:
          // None keeps only the position: every copy gets world X and Y axes, so the
          // plane-to-plane motions become pure translations between origins.
          plane = new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
          return true;

        case ArrayOrientation.Road:
          return OrientRoadLike(ref plane);

        case ArrayOrientation.Stair:
          return OrientStairLike(ref plane);

        default:
          // Free and any other value keep the perpendicular frame exactly as the curve returned
          // it.
          return true;
      }
    }

    private static bool OrientRoadLike(ref Plane plane)
    {
      // The point 100 units above the origin, in frame coordinates, gives the direction of world Z
      // projected into the frame. If both coordinates vanish, world Z is parallel to the frame
      // normal and there is no direction to turn to, so the frame is reported as failed.
      plane.ClosestParameter(plane.Origin + 100 * Vector3d.ZAxis, out var x, out var y);
      if (Math.Abs(x) + Math.Abs(y) < 1e-12)
        return false;

      // Rotating about the frame normal by atan2(y, x) swings the X axis onto that projected up
      // direction; e.g. x = 0 and y = 100 give π/2, turning X onto the former Y.
      double angle = Math.Atan2(y, x);
      plane.Rotate(angle, plane.ZAxis);
      return true;
    }

    private static bool OrientStairLike(ref Plane plane)
    {
      // The frame's Z axis is flattened onto world XY and becomes the new X; a vertical Z axis
      // leaves nothing and fails.
      var xAxis = plane.ZAxis;
      xAxis.Z = 0;
      if (xAxis.Length < 1e-12)
        return false;

      // Y is horizontal and square to X, so the plane normal X × Y = X × (X × Z) = −|X|²·Z points
      // straight down in world terms.
      var yAxis = Vector3d.CrossProduct(xAxis, Vector3d.ZAxis);
      plane = new Plane(plane.Origin, xAxis, yAxis);
      return true;
    }

    /// <summary>
    /// Only Road and Stair have a repair rule; any other orientation reports failure, and the frame
    /// is left as it was.
    /// </summary>
    public static bool OrientPlaneGlobal(ref Plane plane, Vector3d cueX, Vector3d cueY, ArrayOrientation orientation)
    {
      switch (orientation)
      {
        case ArrayOrientation.Road:
          return RepairRoadLike(ref plane, cueX, cueY);

        case ArrayOrientation.Stair:
          return RepairStairLike(ref plane, cueX, cueY);

        default:
          return false;
      }
    }

    private static bool RepairRoadLike(ref Plane plane, Vector3d cueX, Vector3d cueY)
    {
      // Projecting both cues onto the raw frame's plane keeps the repaired frame in that plane
      // while taking its in-plane turn from the neighbours.
      var projection = Transform.PlanarProjection(plane);

      cueX.Transform(projection);
      cueY.Transform(projection);

      plane = new Plane(plane.Origin, cueX, cueY);
      return true;
    }

    private static bool RepairStairLike(ref Plane plane, Vector3d cueX, Vector3d cueY)
    {
        // Same projection as the road repair, with the cues unitized before the plane is built.
        var projection = Transform.PlanarProjection(plane);

        cueX.Transform(projection);
        cueY.Transform(projection);

        cueX.Unitize();
        cueY.Unitize();

        plane = new Plane(plane.Origin, cueX, cueY);
        return true;
    }

    /// <summary>
    /// Yields the axes a failed frame should copy. When only one side has a good neighbour, they
    /// are that neighbour's axes; when both sides do, they are a rotation blended between them by
    /// index distance. Returns false only when neither side has a good frame.
    /// </summary>
    private static bool ResolveCueAxes(int planeIndex, Plane leading, int leadingIndex, Plane trailing, int trailingIndex,
        out Vector3d cueX, out Vector3d cueY)
    {
      if (leadingIndex < 0)
      {
        if (trailingIndex < 0)
        {
          cueX = Vector3d.Zero;
          cueY = Vector3d.Zero;
          return false;
        }

        cueX = trailing.XAxis;
        cueY = trailing.YAxis;
        return true;
      }

      if (trailingIndex < 0)
      {
        cueX = leading.XAxis;
        cueY = leading.YAxis;
        return true;
      }

      // Index distances to each neighbour; e.g. frame 3 between good frames 1 and 4 gives d0 = 2
      // and d1 = 1 before Maths.Normalise rescales them.
      double d0 = planeIndex - leadingIndex;
      double d1 = trailingIndex - planeIndex;

      Maths.Normalise(1.0, ref d0, ref d1);

      var q0 = Quaternion.Identity;
      // q1 is the rotation taking the leading frame's axes onto the trailing frame's.
      var q1 = Quaternion.Rotation(leading, trailing);

      // q and −q stand for the same rotation; keeping the scalar part non-negative makes Slerp
      // follow the shorter arc.
      if (q1.A < 0.0)
      {
        q1 = new Quaternion(-q1.A, -q1.B, -q1.C, -q1.D);
      }

      // Slerp from identity by d0 gives a partial rotation that is applied to the leading axes; a
      // small d0, meaning the frame is near its leading neighbour, keeps the result close to that
      // neighbour.
      var q = Quaternion.Slerp(q0, q1, d0);

      cueX = leading.XAxis;
      cueY = leading.YAxis;

      cueX = q.Rotate(cueX);
      cueY = q.Rotate(cueY);

      cueX.Unitize();
      cueY.Unitize();

      return true;
    }

  }
}
