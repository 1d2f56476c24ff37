using System;

using Grasshopper.Extensions;
using Grasshopper.Types.Functions;

using GrasshopperIO;

using Rhino.Geometry;

namespace Grasshopper.Types.Shapes;

/// <summary>
/// Encapsulates a twisting deformation about an axis along a plane.
/// </summary>
[IoId("00000000-548D-4FBA-A927-D8DE3160A37C")]
public sealed class WringDeform : Deform
{
    #region Constructors

    /// <summary>
    /// Initializes a new <see cref="WringDeform"/> based on the specified data.
    /// </summary>
    /// <param name="plane">Base plane of the deformation.</param>
    /// <param name="angle">Twist function. Negative numbers twists counter clockwise, and positive numbers clockwise.</param>
    /// <param name="degrees"><see langword="true"/> to measure the angle in degrees; otherwise <see langword="false"/> to use radians.</param>
    public WringDeform(Plane plane, Function angle, bool degrees)
    {
      Plane = plane;
      // A null twist function falls back to the function converted from 0.0, so the morph never
      // holds a null angle.
      Angle = angle ?? 0.0;
      Degrees = degrees;
    }

    /// <summary>
    /// De-serializes a new <see cref="WringDeform"/> from an archive.
    /// </summary>
    /// <param name="reader">Archive containing the object.</param>
    public WringDeform(IReader reader)
    {
      Plane = reader.Plane("Plane");
      // This uses the same fallback as the constructor, so an archive without a readable angle
      // still produces a usable deform.
      Angle = reader.Storable<Function>("Angle") ?? 0.0;
      Degrees = reader.Boolean("Degrees");
    }

    #endregion

    #region Public Methods

    /// <inheritdoc/>
    public override void Store(IWriter writer)
    {
      writer.Plane("Plane", Plane);
      writer.Storable("Angle", Angle);
      writer.Boolean("Degrees", Degrees);
    }

    /// <inheritdoc/>
    public override string ToString() => "Wring";

    /// <inheritdoc/>
    public override string ToStringDetails()
    {
      if (Degrees)
        return Angle.Notation + "°";

      return Angle.Notation + " rad";
    }

    /// <inheritdoc/>
    public override bool IsValid(out string reasonWhyNot)
    {
      // Only the plane is validated. Any angle function, including one that returns NaN, passes.
      if (!Plane.IsValid)
      {
        reasonWhyNot = "Plane is invalid.";
        return false;
      }

      reasonWhyNot = null;
      return true;
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the base plane of this wring deformation.
    /// </summary>
    public Plane Plane { get; }

    /// <summary>
    /// Gets a boolean value indicating whether the twisting angle is measured in degrees.
    /// </summary>
    public bool Degrees { get; }

    /// <summary>
    /// Gets the <see cref="Angle"/> function.
    /// </summary>
    /// <remarks>
    /// The x-value of this function denotes the distance originating from the <see cref="Plane"/>'s origin.
    /// </remarks>
    public Function Angle { get; }

    #endregion

    #region Morph Specialization

    /// <inheritdoc/>
    public override SpaceMorph CreateMorph() => new WringMorph(Plane, Angle, Degrees);

    /// <summary>
    /// Encapsulates a wring transformation.
    /// </summary>
    private sealed class WringMorph : SpaceMorph
    {
      #region Actual Fields

      private readonly Plane _plane;
      private readonly Function _angle;
      private readonly bool _degrees;

      #endregion

      #region Constructor

      /// <summary>
      /// Plane and flag are struct copies taken at morph creation. The function reference is shared
      /// with the deform.
      /// </summary>
      public WringMorph(Plane plane, Function angle, bool degrees)
      {
        _plane = plane;
        _angle = angle;
        _degrees = degrees;
      }

      #endregion

      #region Public Methods

      public override Point3d MorphPoint(Point3d point)
      {
        // Plane.DistanceTo is signed, so points on opposite sides of the plane read the angle
        // function at opposite x-values.
        var distance = _plane.DistanceTo(point);
        var angle = _angle.Y(distance);
        // Transform.Rotation expects radians. For example, a function value of 90 becomes about
        // 1.5708.
        if (_degrees)
          angle *= Math.PI / 180.0;

        var plane = _plane;
        // The axis is the plane normal through the origin, so each point keeps its distance to the
        // plane and only turns around that axis.
        var xform = Transform.Rotation(angle, plane.ZAxis, plane.Origin);

        return xform * point;
      }

      #endregion
    }

    #endregion
  }
