// Stand-in for the host SDK: Rhino.Collections.Point3dList (a list of points with geometric helpers).
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
  [Serializable]
  public class Point3dList : RhinoList<Point3d>
  {
    public Point3dList() { }
    public Point3dList(int initialCapacity) : base(initialCapacity) { }
    public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    public Point3dList(params Point3d[] initialPoints) : base(initialPoints) { }

    public BoundingBox BoundingBox => new BoundingBox(this);

    public void Add(double x, double y, double z) => Add(new Point3d(x, y, z));

    public void Transform(Transform xform)
    {
      for (int i = 0; i < Count; i++) this[i] = xform * this[i];
    }

    public void SetAllZ(double z)
    {
      for (int i = 0; i < Count; i++)
      {
        var p = this[i];
        p.Z = z;
        this[i] = p;
      }
    }
  }
}
