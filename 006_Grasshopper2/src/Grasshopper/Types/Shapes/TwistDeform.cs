using Rhino.Geometry;
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper.Extensions;

namespace Grasshopper.Types.Shapes
{
  /// <summary>
  /// A deformation that twists space around an axis,
  /// interpolating the rotation angle from the start to the end of the axis.
  /// </summary>
  [IoId("00000000-30c4-4fa7-ae99-8f8dd1bd20c2")]
  public sealed class TwistDeform : Deform
  {
    public TwistDeform(Line line, double angle0, double angle1, bool infinite)
    {
      Axis = line;
      Angle0 = angle0;
      Angle1 = angle1;
      Infinite = infinite;
    }

    public TwistDeform(IReader reader)
    {
      Axis = reader.Line("Axis");
      Angle0 = reader.Number64("Angle0");
      Angle1 = reader.Number64("Angle1");
      Infinite = reader.Boolean("Infinite");
    }

    /// <summary>
    /// Serializes this morph.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The keys and their types must match the ones the reading constructor uses.
      writer.Line("Axis", Axis);
      writer.Number64("Angle0", Angle0);
      writer.Number64("Angle1", Angle1);
      writer.Boolean("Infinite", Infinite);
    }

    public override string ToString()
    {
      return "Twist";
    }

    /// <summary>
    /// Creates a description that would fit as part of a larger description.
    /// </summary>
    /// <returns>A piece of text, not necessarily ending with punctuation.</returns>
    public override string ToStringDetails()
    {
      // The text reports the total twist from start to end in degrees. For example, angles of 0
      // and π give 180.0°.
      double a = 180.0 / Math.PI * (Angle1 - Angle0);
      string streak = "finite";
      if (Infinite) streak = "infinite";

      return $"{a:0.0}° {streak}";
    }

    public override bool IsValid(out string reasonWhyNot)
    {
      if (!Axis.IsValid)
      {
        reasonWhyNot = "Axis is invalid.";
        return false;
      }
      // NaN or infinite angles would make every rotation undefined.
      if (double.IsNaN(Angle0) || double.IsInfinity(Angle0))
      {
        reasonWhyNot = "Starting angle is invalid.";
        return false;
      }
      if (double.IsNaN(Angle1) || double.IsInfinity(Angle1))
      {
        reasonWhyNot = "Ending angle is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    /// <summary>
    /// The axis the twist rotates around.
    /// </summary>
    public Line Axis { get; }
    /// <summary>
    /// Angle in radians in the beginning of axis.
    /// </summary>
    public double Angle0 { get; }
    /// <summary>
    ///  Angle in radians at the end of axis.
    /// </summary>
    public double Angle1 { get; }
    /// <summary>
    /// <see langword="true"/> if the twist extends beyond both ends of the axis.
    /// </summary>
    public bool Infinite { get; }

    /// <summary>
    /// Creates the space morph that performs this twist.
    /// </summary>
    public override SpaceMorph CreateMorph() => new TwistMorph(Axis, Angle0, Angle1, Infinite);

    private sealed class TwistMorph : SpaceMorph
    {
      readonly Line _axis;
      readonly double _a0, _a1;
      readonly bool _infinite;

      public TwistMorph(Line axis, double angle0, double angle1, bool infinite)
      {
        _infinite = infinite;
        _axis = axis;
        _a0 = angle0;
        _a1 = angle1;
      }

      public override Point3d MorphPoint(Point3d point)
      {
        // The parameter is 0 at Axis.From and 1 at Axis.To, and it is measured along the infinite
        // line.
        double t = _axis.ClosestParameter(point);
        // For a finite twist, points beyond either end turn by that end's angle instead of
        // continuing to twist.
        if (!_infinite) t = t.Clip(0.0, 1.0);
        // The angle is interpolated linearly. For example, angles 0 and π/2 give π/4 at t = 0.5.
        double interp_a = (1 - t) * _a0 + t * _a1;
        // The rotation is about the axis line through Axis.From, so points on the axis do not
        // move.
        return Transform.Rotation(interp_a, _axis.Direction, _axis.From) * point;
      }
    }
  }
}
