// Stand-in for the host SDK: Rhino.Geometry.SpaceMorph, a deformation of space given by MorphPoint;
// Morph moves the points that hold a geometry's shape (mesh vertices, control points, point locations).
using System.Linq;

namespace Rhino.Geometry
{
  public abstract class SpaceMorph
  {
    protected SpaceMorph() { }

    public double Tolerance { get; set; }
    public bool QuickPreview { get; set; }
    public bool PreserveStructure { get; set; }

    public abstract Point3d MorphPoint(Point3d point);

    /// <summary>False for morphs whose point mapping needs the kernel (they morph nothing).</summary>
    internal virtual bool Supported => true;

    public bool Morph(GeometryBase geometry)
    {
      if (!Supported) return false;
      switch (geometry)
      {
        case Mesh mesh:
          for (int i = 0; i < mesh._v.Count; i++) mesh._v[i] = MorphPoint(mesh._v[i]);
          mesh.Changed();
          if (mesh._n.Count > 0) mesh.RebuildNormals();
          return true;
        case NurbsCurve nc:
          for (int i = 0; i < nc.PointCount; i++) nc.SetCV(i, MorphPoint(nc.Location(i)), nc.Weight(i));
          return true;
        case PolylineCurve pc:
          for (int i = 0; i < pc.PointCount; i++) pc.SetPoint(i, MorphPoint(pc.Point(i)));
          return true;
        case LineCurve lc:
          lc.Line = new Line(MorphPoint(lc.Line.From), MorphPoint(lc.Line.To));
          return true;
        case Point p:
          p.Location = MorphPoint(p.Location);
          return true;
        case NurbsSurface ns:
          for (int u = 0; u < ns._countU; u++)
            for (int v = 0; v < ns._countV; v++)
              ns.SetCV(u, v, MorphPoint(ns.Location(u, v)), ns.Weight(u, v));
          return true;
        default:
          return false;
      }
    }

    public bool Morph(ref Plane plane)
    {
      if (!Supported) return false;
      var o = MorphPoint(plane.Origin);
      var x = MorphPoint(plane.Origin + plane.XAxis) - o;
      var y = MorphPoint(plane.Origin + plane.YAxis) - o;
      plane = new Plane(o, x, y);
      return plane.IsValid;
    }
  }
}
