/*
 * Clips a field to a planar region by testing the point's X and Y against it and ignoring Z. The
 * cached base class calls the expensive test. It is given a bounding box covering the full double
 * range rather than one derived from the region.
 */
using Grasshopper2.Types.Shapes;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-e5db-4340-a276-9fa55350ec2f")]
public class Region2ClippingField : CachedClippingField
{
  public Region2ClippingField(Field field, Region region, bool invert)
    : base(field, invert, new BoundingBox(double.MinValue, double.MinValue, double.MinValue, double.MaxValue, double.MaxValue, double.MaxValue)) => _region = region;

  private readonly Region _region;

  public Region2ClippingField(GrasshopperIO.IReader reader)
    : base(reader)
  {
    _region = reader.Storable<Region>(nameof(_region));
    // A stored region that cannot be read fails the load here instead of failing later, during
    // containment tests.
    if (_region is null)
      throw new GrasshopperIO.StorableException("Region could not be deserialised.");
  }

  public override void Store(GrasshopperIO.IWriter writer)
  {
    base.Store(writer);
    writer.Storable(nameof(_region), _region);
  }

  public override string Name => "Region Clip";

  protected override bool IsInsideExpensive(Point3d point)
  {
    var relation = _region.Contains(new Point2d(point.X, point.Y), 1e-6);
    // Only Outside and InHole reject the point. Any other relation returned by Contains with the
    // 1e-6 tolerance counts as inside.
    if (relation == RegionRelation.Outside || relation == RegionRelation.InHole)
      return false;

    return true;
  }
}
