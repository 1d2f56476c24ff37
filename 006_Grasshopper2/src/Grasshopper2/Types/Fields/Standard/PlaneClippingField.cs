/*
 * Clips a field to one side of a plane. A point is inside when its signed distance is zero or
 * positive, so points lying exactly on the plane count as inside.
 */
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Fields.Standard;

[IoId("00000000-8269-4BC1-97C4-84B31DE578D5")]
public class PlaneClippingField : AbstractClippingField
{
  public PlaneClippingField(Field field, Plane plane, bool invert)
    : base(field, invert) => _plane = plane;

  private readonly Plane _plane;

  public PlaneClippingField(GrasshopperIO.IReader reader)
    : base(reader) => _plane = reader.Plane(nameof(_plane));

  public override void Store(GrasshopperIO.IWriter writer)
  {
    base.Store(writer);
    // Written after the base data, matching the order the reader constructor uses.
    writer.Plane(nameof(_plane), _plane);
  }

  public override string Name => "Plane Clip";

  protected override bool IsInside(Point3d point) => _plane.DistanceTo(point) >= 0.0;
}
