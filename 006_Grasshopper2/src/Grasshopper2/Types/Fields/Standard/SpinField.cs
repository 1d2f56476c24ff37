/*
 * Builds a swirl vector field around the normal axis of a plane: each point is projected to
 * in-plane coordinates, and the result is a vector tangent to the circle through that point about
 * the plane origin. Its length is the radial function of the in-plane distance times the
 * perpendicular function of the distance to the plane. Modifier text can only rebuild the field
 * when the radial function is a DecayFunction, and it keeps the plane and the perpendicular
 * function.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A spin vector field.
  /// </summary>
  [IoId("D1580471-4DAD-471D-9218-66B23F25732B")]
  public class SpinField : VectorField
  {
    /// <summary>The metadata selectors for modifier text.</summary>
    static readonly ArgumentSyntax[] _syntax = [
      ArgumentSyntax.Optional("spin strength", "strength", "s"),
      ArgumentSyntax.Optional("half-life radius", "radius", "r")];

    /// <summary>
    /// The cached plane.
    /// </summary>
    readonly Plane _plane;

    /// <summary>
    /// The cached radial function.
    /// </summary>
    readonly Function _radial;

    /// <summary>
    /// The cached perpendicular function.
    /// </summary>
    readonly Function _perp;

    /// <summary>Initialises a new field.</summary>
    /// <param name="plane">The plane of the spinning axis.</param>
    /// <param name="radial">The radial decay function.</param>
    /// <param name="perpendicular">The perpendicular offset function.</param>
    public SpinField(Plane plane, Function? radial = null, Function? perpendicular = null)
    {
      _plane = plane;
      // The default radial function uses the same argument order that TryModify uses for origin,
      // strength and radius, so it gives strength 1 and radius 1.
      _radial = radial ?? new DecayFunction(0, 1, 1);
      _perp = perpendicular ?? new ConstantFunction(1);
    }

    /// <inheritdoc />
    public SpinField(IReader reader) : this(reader.Plane("_plane"), reader.Storable<Function>("_radial"), reader.Storable<Function>("_perp"))
    {
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Plane("_plane", _plane);
      writer.Storable("_radial", _radial);
      writer.Storable("_perp", _perp);
    }

    #region accessors
    /// <inheritdoc />
    public override string Name => "Spin";

    /// <summary>
    /// Gets the strength and half-life of the default decay field, or NaN/NaN values if unavailable.
    /// </summary>
    private (double strength, double radius) DecayExtents
    {
      get
      {
        // NaN marks a custom radial function. Format and TryModify both test the strength for NaN
        // to detect this case.
        if (_radial is DecayFunction fun) return new ValueTuple<double, double>(fun.Y0, fun.HalfLife);
        return new ValueTuple<double, double>(double.NaN, double.NaN);
      }
    }
    #endregion

    #region methods
    /// <inheritdoc />
    public override string Format()
    {
      var (strength, falloff) = DecayExtents;
      if (double.IsNaN(strength)) return FormatLabel;
      var format = NumberFormat.Honest.Modify(null, null, null, null, null, null, 5);
      var pressureStr = format.Format(strength);
      var radiusStr = format.Format(falloff);
      return $"{FormatLabel} strength:{pressureStr} radius:{radiusStr}";
    }

    /// <inheritdoc />
    public override string ToString() => Format();

    /// <inheritdoc />
    public override Result<Field> TryModify(string text)
    {
      var (strength, falloff) = DecayExtents;
      // This refusal comes before any parsing, so a custom falloff is rejected whatever the text
      // holds.
      if (double.IsNaN(strength)) return Result<Field>.Fail($"This {Name} field has a custom radial falloff which text cannot modify.", text, 0, int.MaxValue);
      if (!Interpret.Bind<Field>(ModifierArguments(text), _syntax, out var args, out var fail)) return fail;
      if (args[0] != null)
      {
        var s = Interpret.Number(args[0].Value);
        if (!s.Success) return s.WithValue<Field>(this);
        strength = s.Value;
      }
      if (args[1] != null)
      {
        var f = Interpret.Number(args[1].Value);
        if (!f.Success) return f.WithValue<Field>(this);
        if (f.Value <= 0) return Result<Field>.Fail("Spin radius must be positive.", text, 0, int.MaxValue);
        falloff = f.Value;
      }
      // This cast cannot fail, because the NaN check above has already returned for any other
      // radial function.
      var fun = (DecayFunction)_radial;
      return Result<Field>.Succeed(new SpinField(_plane, new DecayFunction(fun.X0, strength, falloff), _perp), text, 0, int.MaxValue);
    }
    #endregion

    #region overrides
    /// <inheritdoc />
    public override Vector3d VectorAt(Point3d point)
    {
      _plane.ClosestParameter(point, out var u, out var v);
      var δ = u * u + v * v;
      // Points on or very near the spin axis (distance under 1e-16) return zero, which avoids
      // dividing by δ below.
      if (δ < 1e-32) return Vector3d.Zero;
      δ = Math.Sqrt(δ);
      var φr = _radial.Y(δ);
      var φp = _perp.Y(_plane.DistanceTo(point));
      // Dividing by δ normalises (u, v), so the vector's length is φr·φp. For example, u=3, v=4,
      // φr=2 and φp=1 give δ=5 and φq=0.4, hence x=-1.6, y=1.2 and a length of 2.
      var φq = φr * φp / δ;
      // Using (-v, u) turns the radial direction 90° within the plane, so the field circulates
      // about the plane normal.
      var x = -v * φq;
      var y = +u * φq;
      // Subtracting the origin turns the plane-space offset into a world-space vector.
      return _plane.PointAt(x, y) - _plane.Origin;
    }
    #endregion
  }
}
