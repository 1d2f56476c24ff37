using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// A <see cref="CurveClippingField"/> clips a field using an arbitrary curve.
  /// </summary>
  [IoId("00000000-b9e2-4c1b-ba7e-1009d5962e78")]
  public class CurveClippingField : CachedClippingField
  {
    private readonly Curve _region;
    private readonly Plane _plane;

    /// <summary>
    /// Construct a <see cref="CurveClippingField"/>.
    /// </summary>
    public CurveClippingField(Field field, Curve region, bool invert)
      : base(field, invert, region.GetBoundingBox(true))
    {
      // The curve is duplicated, so later changes to the caller's curve do not affect this field.
      _region = region.DuplicateCurve();
      if (!_region.IsClosed)
        throw new System.ArgumentException("Curve must be closed.");
      // The plane comes from the original curve. A closed but non-planar curve is rejected.
      if (!region.TryGetPlane(out _plane))
        throw new System.ArgumentException("Curve must be planar.");
    }

    /// <summary>
    /// Encode <see cref="CurveClippingField"/> into a file.
    /// </summary>
    public override void Store(IWriter writer)
    {
      // The base state must be written first, because the decoding constructor calls base(reader)
      // before reading these keys.
      base.Store(writer);
      writer.Plane("_plane", _plane);
      writer.CommonObject("_region", _region);
    }

    /// <summary>
    /// Decode <see cref="CurveClippingField"/> from a file.
    /// </summary>
    public CurveClippingField(IReader reader)
      : base(reader)
    {
      _plane = reader.Plane("_plane");
      // If the stored object is missing or is not a curve, the result is null, and decoding fails
      // with an exception.
      _region = reader.CommonObject("_region") as Curve;
      if (_region == null)
        throw new StorableException("Curve could not be deserialised.");
    }

    /// <inheritdoc/>
    public override string Name => "Curve Clip";

    /// <inheritdoc/>
    protected override bool IsInsideExpensive(Point3d point)
    {
      // The containment test uses a tolerance of 1e-6. Points on the curve count as inside.
      PointContainment c = _region.Contains(point, _plane, 1e-6);
      return (c == PointContainment.Inside || c == PointContainment.Coincident);
    }
  }
}
