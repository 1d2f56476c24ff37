/*
 * Builds a surface of revolution by turning a profile curve about the Z axis of a plane, between a
 * start angle and a sweep angle. The start angle is turned into a point in the axial plane and
 * then re-measured as an angle in a frame built around the axis. The sweep is clamped to one full
 * turn, and a negative sweep swaps the limits. AreCoplanar decides whether the result stays a
 * revolution surface or is converted to NURBS, and the axis-only component reuses that test.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
  [Author("JordanP")]
  [IoId("00000000-6863-4795-87a9-51c6adbc9ec0")]
  public sealed class RevSurface
    : Component
  {
    public RevSurface()
      : base(new Nomen(
        "Rev Surface",
        "Create a surface of revolution by sweeping a curve around a plane normal.",
        "Surface", "Freeform",
        3, (Rank)10))
    {
    }

    public RevSurface(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve("Profile Curve", "Pr",
        "Profile curve.",
        Access.Item)
        .Set(new Arc(new Point3d(1, 0, -1), new Point3d(0.6, 0, 0), new Point3d(1, 0, 1)));
      inputs.AddPlane("Axial Plane", "Ax",
        "Axial plane of revolution.",
        Access.Item)
        .Set(Plane.WorldXY);
      inputs.AddAngle("Start Angle", "St",
        "Start angle of revolution within the axial plane.",
        Access.Item)
        .Set(Angle.FromDegrees(90d));
      inputs.AddAngle("Sweep Angle", "Sw",
        "Sweep angle of revolution within the axial plane.",
        Access.Item)
        .Set(Angle.FromDegrees(180d));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Rev Surface", "Sf",
        "Surface of revolution constructed out of the profile curve and the angles.",
        Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object input);
      access.GetItem(1, out Plane axial);
      access.GetItem(2, out Angle start);
      access.GetItem(3, out Angle sweep);

      var curve = CurveBroker.ToRhinoCurve(input);
      if (curve is null)
      {
        access.AddError(
          $"The '{access.NameIn(0)}' input is not a valid curve.",
          "Only data which can be converted into a valid Rhino curve can be used as the profile for a surface of revolution.");
        return;
      }

      // The axis runs from the plane origin, one unit along the plane's Z axis.
      var axis = new Line(axial.Origin, axial.ZAxis);
      var plane = PlaneFromAxis(axis);
      var start0 = start.Radians;
      // PointAt receives the sine first and the cosine second. At the default 90° start this gives
      // origin + X axis of the axial plane.
      var startPoint = axial.PointAt(Math.Sin(start0), Math.Cos(start0));
      plane.ClosestParameter(startPoint, out var _x, out var _y);
      // Atan2 re-expresses the start direction as an angle in the frame from PlaneFromAxis.
      start0 = Math.Atan2(_x, _y);
      // The sweep is clipped to ±2π. For example, start0 = 0 with a 270° sweep gives end = 3π/2,
      // while a -90° sweep gives end = -π/2, and the swap below turns that into start -π/2, end 0.
      var end = start0 + sweep.Radians.Clip(-2 * Math.PI, 2 * Math.PI);
      if (sweep.Radians < 0)
        Maths.Swap(ref start0, ref end);

      Surface surface = Rhino.Geometry.RevSurface.Create(curve, axis, start0, end);
      // When the profile is not coplanar with the axis, the result is converted to a NURBS
      // surface. A null result skips the conversion and reaches the output as null.
      if (surface is not null && !AreCoplanar(axis, curve)) surface = surface.ToNurbsSurface();
      access.SetItem(0, surface);
    }

    /// <summary>
    /// Builds a frame at the axis start whose Z is the axis direction. X is taken perpendicular to
    /// that direction, and Y is the cross product of Z and X.
    /// </summary>
    private static Plane PlaneFromAxis(Line axis)
    {
      var z = axis.Direction;
      var x = Vector3d.XAxis;
      x.PerpendicularTo(z);
      x.Unitize();
      var y = Vector3d.CrossProduct(z, x);
      y.Unitize();
      return new(axis.From, x, y);
    }

    /// <summary>
    /// Returns true only when the profile is planar within 0.001 and both axis end points lie
    /// within 0.001 of that plane.
    /// </summary>
    internal static bool AreCoplanar(Line axis, Curve profile)
    {
      if (!profile.TryGetPlane(out var plane, 0.001)) return false;
      if (Math.Abs(plane.DistanceTo(axis.From)) > 0.001) return false;
      if (Math.Abs(plane.DistanceTo(axis.To)) > 0.001) return false;
      return true;
    }
  }
}
