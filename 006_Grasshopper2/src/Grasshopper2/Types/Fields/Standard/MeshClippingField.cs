/*
 * Clips another field by a closed mesh region. An invert flag and the mesh's bounding box are
 * passed to the base class, and this class supplies only the point-in-mesh test.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Fields.Standard
{
  [IoId("00000000-7DFF-4087-8FF9-470A17F9727C")]
  public class MeshClippingField : CachedClippingField
  {
    private readonly Mesh _region;
    public MeshClippingField(Field field, Mesh region, bool invert) : base(field,
      invert, region.GetBoundingBox(true))
    {
      // The mesh is held through DuplicateMesh and is rejected if it is not closed, because the
      // containment test needs a closed mesh.
      _region = region.DuplicateMesh();
      if (!_region.IsClosed)
        throw new ArgumentException("Mesh must be closed.");
    }

    #region IO

    public MeshClippingField(IReader reader)
      : base(reader)
    {
      // A stored object that is not a mesh makes reading fail.
      _region = reader.CommonObject("_region") as Mesh;
      if (_region == null)
        throw new StorableException("Mesh could not be deserialised.");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.CommonObject("_region", _region);
    }

    #endregion

    public override string Name => "Mesh Clip";

    /// <summary>
    /// Uses a tolerance of 0 and false for the strictly-inside flag.
    /// </summary>
    protected override bool IsInsideExpensive(Point3d point) => _region.IsPointInside(point, 0, false);
  }
}
