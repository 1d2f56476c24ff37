/*
 * Twists space around a line segment. Each point is rotated about the axis by an angle blended
 * from Angle0 to Angle1, according to where the point projects onto the axis. A TwistProfile
 * easing curve shapes that blend. The deform stores and restores its axis, angles and profile
 * through the IO reader and writer. CreateMorph passes those values to a private SpaceMorph, which
 * rotates each point using Progression.
 */
using System;
using System.Globalization;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes;

[IoId("00000000-30c4-4fa7-ae99-8f8dd1bd20c2")]
public sealed class TwistDeform : Deform
{
  public TwistDeform(Line line, double angle0, double angle1, TwistProfile profile)
  {
    Axis = line;
    Angle0 = angle0;
    Angle1 = angle1;
    Profile = profile;
  }

  public TwistDeform(IReader reader)
  {
    Axis = reader.Line("Axis");
    Angle0 = reader.Number64("Angle0");
    Angle1 = reader.Number64("Angle1");

    // When no Profile item is present, the Boolean Infinite item chooses between the Infinite
    // profile and the enum's default value.
    if (reader.HasItem("Profile"))
      Profile = (TwistProfile)reader.Integer32("Profile");
    else
      Profile = reader.Boolean("Infinite") ? TwistProfile.Infinite : default;
  }

  public override void Store(IWriter writer)
  {
    writer.Line("Axis", Axis);
    writer.Number64("Angle0", Angle0);
    writer.Number64("Angle1", Angle1);
    writer.Integer32("Profile", (int)Profile);
  }

  public override string ToString() => "Twist";

  /// <summary>
  /// Reports the twist span in degrees with one decimal, followed by the lowercase profile name;
  /// Angle0 0 and Angle1 π/2 give "90.0°" and then the profile.
  /// </summary>
  public override string ToStringDetails() =>
    (180.0 / Math.PI * (Angle1 - Angle0)).ToString("0.0", CultureInfo.InvariantCulture) + "° " +
    Profile.ToString().ToLowerInvariant();

  public override bool IsValid(out string reasonWhyNot)
  {
    if (!Axis.IsValid)
    {
      reasonWhyNot = "Axis is invalid.";
      return false;
    }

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

  public Line Axis { get; }

  public double Angle0 { get; }

  public double Angle1 { get; }

  public TwistProfile Profile { get; }

  /// <summary>
  /// Maps the axis parameter t to a blend factor. Only Infinite passes t through unclamped, so the
  /// twist keeps growing beyond the axis ends; the last arm clamps t to 0..1.
  /// </summary>
  public static double Progression(double t, TwistProfile profile) => profile switch
  {
    TwistProfile.Infinite => t,
    TwistProfile.Smooth => Maths.SmoothStep(t),
    TwistProfile.Smoother => Maths.SmootherStep(t),
    TwistProfile.Smoothest => Maths.SmoothestStep(t),
    TwistProfile.Segmented => Segmented(t),
    _ => Maths.Clip(t, 0, 1)
  };

  private static double Segmented(double t)
  {
    if (t <= 0) return 0;
    if (t >= 1) return 1;
    // The curve is point-symmetric about (0.5, 0.5), so t = 0.7 is computed as 1 − Segmented(0.3).
    if (t > 0.5) return 1 - Segmented(1 - t);
    if (t < 0.2)
    {
      var x = t / 0.2;
      return 0.2380952380952381 * x * x * x * (2 + x * (-2 + x * 0.6));
    }

    // Linear middle section passing through (0.5, 0.5).
    return 0.5 + 1.1904761904761905 * (t - 0.5);
  }

  public override SpaceMorph CreateMorph() => new TwistMorph(Axis, Angle0, Angle1, Profile);

  private sealed class TwistMorph : SpaceMorph
  {
    public TwistMorph(Line axis, double angle0, double angle1, TwistProfile profile)
    {
      _profile = profile;
      _axis = axis;
      _a0 = angle0;
      _a1 = angle1;
    }

    public override Point3d MorphPoint(Point3d point)
    {
      // ClosestParameter gives where the point projects along the axis, 0 at From and 1 at To.
      // With Infinite, t = 0.25, Angle0 0 and Angle1 π give a rotation of π/4 about the axis
      // through its start point.
      var t = Progression(_axis.ClosestParameter(point), _profile);
      var angle = (1 - t) * _a0 + t * _a1;
      var xform = Transform.Rotation(angle, _axis.Direction, _axis.From);
      return xform * point;
    }

    private readonly Line _axis;
    private readonly double _a0;
    private readonly double _a1;
    private readonly TwistProfile _profile;
  }
}
