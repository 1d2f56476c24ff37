/*
 * Rotates each plane in a sequence about its own origin so that its X-axis follows a reference
 * plane's X-axis, and reports the rotation applied to each plane. The reference is the optional
 * input, or else the first valid plane in the twig. In Serial mode each aligned result becomes the
 * reference for the next plane, so the alignment propagates down the sequence; any other method
 * aligns every plane to the starting reference. Null and invalid planes keep their positions, so
 * both output twigs stay index-matched to the input.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;

using Rhino.Geometry;

namespace VectorComponents.Planes;

/// <summary>
/// Align a plane with a direction.
/// </summary>
[IoId("00000000-2afe-465f-8a4b-0941212a6c37")]
[Author("MarkT")]
public sealed class AlignPlanes : Component
{
  /// <summary>
  /// Align a plane with a direction.
  /// </summary>
  public AlignPlanes() : base(
    new Nomen("Align Planes", "Align a sequence of planes.", "Vector", "Plane", 2, Rank.Obscure))
  {
  }

  /// <inheritdoc />
  public AlignPlanes(GrasshopperIO.IReader reader) : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default input divides an arc into 8 segments, giving 9 parameters including both ends,
    // and places a plane at each point with the tangent as its normal.
    Arc arc = new Arc(Point3d.Origin, Vector3d.YAxis, new Point3d(5,5,3));
    var curve = new ArcCurve(arc);
    Plane[] planes = curve.DivideByCount(8, true).Convert((t) => new Plane(curve.PointAt(t), curve.TangentAt(t)));
    // The fixed seed makes the random twists the same every time, so the default planes are
    // visibly misaligned but reproducible.
    var r = new Random(2);
    for (int i = 0; i < planes.Length; i++)
    {
      // Plane is a struct, so the copy is rotated by up to half a radian either way about its
      // normal and then written back.
      var p = planes[i];
      p.Rotate(r.NextDouble(-0.5, 0.5), p.Normal);
      planes[i] = p;
    }
    inputs.AddPlane("Planes", "Pl", "Planes to align.", Access.Twig)
      .Set(planes);
    inputs.AddPlane("Reference", "Rf", "Optional reference plane. If omitted, the first valid plane in the sequence is used.", Access.Item, Requirement.MayBeMissing);
    inputs.AddEnum("Method", "Mt", "Alignment method.", PlaneAlignMethod.Serial);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPlane("Planes", "Pl", "Aligned planes.", Access.Twig);
    outputs.AddAngle("Angles", "An", "Applied rotation angles.", Access.Twig);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Plane> planes);
    access.GetItem(2, out PlaneAlignMethod method);

    // A missing or empty twig produces no output and no error.
    if (planes is null || planes.LeafCount == 0)
      return;

    // A missing, invalid or unset reference input falls back to the first valid plane in the
    // sequence.
    if (!access.GetItem(1, out Plane reference) || !reference.IsValid || reference == Plane.Unset)
    {
      reference = Plane.Unset;
      for (int i = 0; i < planes.ItemCount; i++)
      {
        var plane = planes.ItemAt(i);
        if (plane.IsValid)
        {
          reference = plane;
          break;
        }
      }
    }

    // This is reached when no reference was supplied and every input plane is invalid.
    if (!reference.IsValid || reference == Plane.Unset)
    {
      access.AddError("Invalid Reference Plane", "Provide a reference plane or ensure at least one input plane is valid.");
      return;
    }

    var alignedPlanes = new System.Collections.Generic.List<Pear<Plane>>(planes.LeafCount);
    var angles = new System.Collections.Generic.List<Pear<Angle>>(planes.LeafCount);

    for (int i = 0; i < planes.LeafCount; ++i)
    {
      // A null leaf maps to null in both outputs, holding its index so the outputs line up with
      // the input.
      if (planes.NullAt(i))
      {
        alignedPlanes.Add(null);
        angles.Add(null);
        continue;
      }

      var sourcePear = planes[i];
      // An invalid plane passes through unchanged with a zero angle, keeping its meta data.
      if (!sourcePear.Item.IsValid)
      {
        alignedPlanes.Add(sourcePear);
        angles.Add(Garden.Pear(Angle.FromDegrees(0.0), sourcePear.Meta));
        continue;
      }

      var alignedPlane = AlignPlaneTo(reference, sourcePear.Item, out var angle);
      alignedPlanes.Add(sourcePear.WithItem(alignedPlane));
      angles.Add(Garden.Pear(angle, sourcePear.Meta));

      // In Serial mode the next plane aligns to this result rather than to the original reference,
      // so the rotations chain.
      if (method == PlaneAlignMethod.Serial)
        reference = alignedPlane;
    }

    access.SetTwig(0, Garden.TwigFromPears(alignedPlanes));
    access.SetTwig(1, Garden.TwigFromPears(angles));
  }

  /// <summary>
  /// Expresses the tip of the reference X-axis, measured from this plane's origin, in this plane's
  /// (u, v) coordinates, and uses that projected direction as the new X-axis. The angle is atan2(v,
  /// u) from the plane's own X-axis. For example, if the reference X equals the plane's Y-axis,
  /// then u=0 and v=1, giving 90 degrees, and the new X-axis is the old Y-axis.
  /// </summary>
  private static Plane AlignPlaneTo(Plane reference, Plane plane, out Angle angle)
  {
    plane.ClosestParameter(plane.Origin + reference.XAxis, out var u, out var v);

    // When the reference X-axis is perpendicular to the plane, its projection vanishes and there
    // is no direction to follow, so the plane is returned unrotated.
    if (Math.Abs(u) < Rhino.RhinoMath.ZeroTolerance && Math.Abs(v) < Rhino.RhinoMath.ZeroTolerance)
    {
      angle = Angle.FromDegrees(0.0);
      return plane;
    }

    var rad = Math.Atan2(v, u);
    angle = Angle.FromDegrees(rad * (180.0 / Math.PI));

    var projected = plane.PointAt(u, v) - plane.Origin;
    var normal = plane.ZAxis;
    // A tolerance of π/2 sorts the normal by which side of the reference Z it falls on. A normal
    // facing away is flipped, so the result's normal agrees with the reference and may reverse the
    // plane's orientation.
    if (normal.IsParallelTo(reference.ZAxis, 0.5 * Math.PI) < 0)
      normal = -normal;

    // Crossing the normal with the projected X gives a Y-axis within the plane, perpendicular to
    // X, so the chosen normal becomes the new Z-axis.
    return new Plane(plane.Origin, projected, Vector3d.CrossProduct(normal, projected));
  }
}
