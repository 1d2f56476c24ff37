/*
 * Clipping field whose region is a closed Brep. The Brep does the inside test, the base class
 * caches the results, and the Brep's bounding box serves as the base's quick reject.
 */
using System;
using System.Numerics;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using Grasshopper2.Extensions;
using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-6200-4CA8-9298-E2A74A459C34")]
  public class BrepClippingField : CachedClippingField
  {
    private readonly Brep _region;

    public BrepClippingField(Field field, Brep region, bool invert) : base(field, invert, region.GetBoundingBox(true))
    {
      // The Brep is copied, so later edits to the caller's Brep do not change the region.
      _region = region.DuplicateBrep();
      // Only a closed solid has an inside, so an open Brep throws.
      if (!_region.IsSolid)
        throw new ArgumentException("Brep must be closed.");
    }

    public BrepClippingField(IReader reader) : base(reader)
    {
      _region = reader.CommonObject("_region") as Brep;
      if (_region == null)
        throw new StorableException("Brep could not be deserialised.");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.CommonObject("_region", _region);
    }

    public override string Name => "Surface Clip";
    /// <summary>
    /// The tolerance is zero, and the false argument lets points lying on the surface count as
    /// inside.
    /// </summary>
    protected override bool IsInsideExpensive(Point3d point) => _region.IsPointInside(point, 0, false);
  }
}
