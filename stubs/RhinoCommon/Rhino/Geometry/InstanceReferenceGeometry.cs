// Stand-in for the host SDK: Rhino.Geometry.InstanceReferenceGeometry, a reference to a block definition
// (by id) placed by a transform, as geometry inside another block definition.
using System;

namespace Rhino.Geometry
{
  public class InstanceReferenceGeometry : GeometryBase
  {
    readonly Guid m_idef_id;
    Transform m_xform;

    public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
    {
      m_idef_id = instanceDefinitionId;
      m_xform = transform;
    }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.InstanceReference;

    public override bool Transform(Transform xform)
    {
      m_xform = xform * m_xform;
      return true;
    }

    /// <summary>The definition's geometry is in the document's table; alone, the reference is its base point.</summary>
    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var p = Point3d.Origin;
      p.Transform(m_xform);
      return new BoundingBox(p, p);
    }

    public override GeometryBase Duplicate()
    {
      var dup = new InstanceReferenceGeometry(m_idef_id, m_xform);
      CopyUserStrings(dup);
      return dup;
    }
  }
}
