using System;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Deform along a curl.
  /// </summary>
  [IoId("00000000-e46d-4222-ba69-4603d02a7849")]
  public sealed class CurlDeform : Deform
  {
    #region constructors
    /// <summary>
    /// Instantiates a new instance of this deformation.
    /// </summary>
    /// <param name="axis">The deformation axis.</param>
    /// <param name="angle">The rotation angle.</param>
    /// <param name="degrees">The flag indicating whether the angle is in degrees.</param>
    public CurlDeform(Curve axis,
      Function angle,
      bool degrees)
    {
      Axis = axis;
      // A null angle becomes the constant zero, so Angle is never null and the morph rotates by
      // nothing.
      Angle = angle ?? (Function)0.0;
      Degrees = degrees;
    }

    /// <summary>
    /// Deserialises this instance from a reader.
    /// </summary>
    /// <param name="reader">The reader that provides data.</param>
    public CurlDeform(IReader reader)
    {
      // The cast yields a null axis when the stored object is not a curve; IsValid then reports
      // the axis as invalid instead of this constructor throwing.
      Axis = reader.CommonObject("Axis") as Curve;
      Angle = reader.Storable<Function>("Angle") ?? (Function)0.0;
      Degrees = reader.Boolean("Degrees");
    }
    #endregion

    #region serialisation
    /// <summary>
    /// Serialises this instance to a writer.
    /// </summary>
    /// <param name="writer">The writer that receives data.</param>
    public override void Store(IWriter writer)
    {
      writer.CommonObject("Axis", Axis);
      writer.Storable("Angle", Angle);
      writer.Boolean("Degrees", Degrees);
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the axis of this deformation.
    /// </summary>
    public Curve Axis { get; }

    /// <summary>
    /// Gets the flag indicating whether the angle is in degrees or not.
    /// </summary>
    public bool Degrees { get; }

    /// <summary>
    /// Gets the constant rotation angle.
    /// </summary>
    public Function Angle { get; }
    #endregion

    #region methods
    /// <inheritdoc/>
    public override string ToString()
    {
      return "Curl";
    }

    /// <inheritdoc/>
    public override string ToStringDetails()
    {
      if (Degrees)
        return Angle.Notation + "°";
      else
        return Angle.Notation + " rad";
    }

    /// <inheritdoc/>
    public override bool IsValid(out string reasonWhyNot)
    {
      if (Axis is null || !Axis.IsValid)
      {
        reasonWhyNot = "Axis is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    /// <inheritdoc/>
    public override SpaceMorph CreateMorph()
    {
      // Constant and scalar angles are read once as plain numbers, so the morph skips a function
      // call for every point; any other function is evaluated per point from the arc length.
      if (Angle is ConstantFunction constant)
        return new CurlMorph(Axis, constant.Constant, null, Degrees);
      else if (Angle is ScalarFunction function)
        return new CurlMorph(Axis, function.A, null, Degrees);
      else
        return new CurlMorph(Axis, 0.0, Angle, Degrees);
    }
    #endregion

    /// <summary>
    /// Rotates each point about the axis tangent through its closest axis point. Past the ends of
    /// an open axis, straight tangent extensions carry the twist on.
    /// </summary>
    private sealed class CurlMorph : SpaceMorph
    {
      private readonly Curve _axis;
      private readonly double _angleFactor;
      private readonly double _angleConstant;
      private readonly Function _angleFunction;
      private readonly double _length;
      private readonly Interval _domain;
      private readonly Line _leading;
      private readonly Line _trailing;

      public CurlMorph(Curve axis,
        double angleConstant,
        Function angleFunction,
        bool degrees)
      {
        _axis = axis;
        _angleConstant = angleConstant;
        _angleFunction = angleFunction;
        // Converts degrees to radians once. For example, 90 degrees gives a factor of about
        // 0.01745 and an angle of about 1.5708.
        _angleFactor = degrees ? Math.PI / 180.0 : 1.0;
        _domain = axis.Domain;
        _length = axis.GetLength();
        // The leading line points backwards from the start, so its positive parameters run away
        // from the curve.
        _leading = new Line(axis.PointAtStart, -axis.TangentAtStart);
        _trailing = new Line(axis.PointAtEnd, axis.TangentAtEnd);
      }

      public override Point3d MorphPoint(Point3d point)
      {
        // When no closest point is found the point is returned unmoved.
        if (!_axis.ClosestPoint(point, out var parameter))
          return point;

        // Closed axes have no ends to extend, so their points always use the curve itself.
        if (parameter <= _domain.Min && !_axis.IsClosed)
        {
          parameter = _leading.ClosestParameter(point);
          // The line parameter grows away from the start, so it is negated to give a negative
          // length before the start. A point 2 units behind the start is evaluated at length -2.
          return Rotate(_leading.PointAt(parameter), -_leading.UnitTangent, -parameter, point);
        }
        else if (parameter >= _domain.Max && !_axis.IsClosed)
        {
          parameter = _trailing.ClosestParameter(point);
          // The length after the end keeps adding to the full axis length. A point 3 units beyond
          // the end of a 10 unit axis is evaluated at length 13.
          return Rotate(_trailing.PointAt(parameter), _trailing.UnitTangent, _length + parameter, point);
        }

        // A varying angle is a function of the arc length from the axis start, not of the curve
        // parameter.
        var length = _axis.GetLength(new Interval(_domain.Min, parameter));
        return Rotate(_axis.PointAt(parameter), _axis.TangentAt(parameter), length, point);
      }

      private Point3d Rotate(Point3d centre, Vector3d tangent, double length, Point3d point)
      {
        double angle;
        // The factor applies to both branches, so a function's output shares the Degrees unit with
        // a constant angle.
        if (_angleFunction is not null)
          angle = _angleFactor * _angleFunction.Y(length);
        else
          angle = _angleFactor * _angleConstant;

        var transform = Transform.Rotation(angle, tangent, centre);
        return transform * point;
      }
    }
  }
}
