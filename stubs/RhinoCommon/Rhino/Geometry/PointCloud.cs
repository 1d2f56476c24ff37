// Stand-in for the host SDK: Rhino.Geometry.PointCloud, a list of points with optional colours and normals.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
  public class PointCloud : GeometryBase, IEnumerable<PointCloudItem>
  {
    readonly List<Point3d> _points = new List<Point3d>();
    readonly List<Color> _colors = new List<Color>();
    readonly List<Vector3d> _normals = new List<Vector3d>();

    public PointCloud() { }
    public PointCloud(IEnumerable<Point3d> points) { _points.AddRange(points); }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.PointSet;
    public int Count => _points.Count;
    public bool ContainsColors => _colors.Count == _points.Count && _colors.Count > 0;
    public bool ContainsNormals => _normals.Count == _points.Count && _normals.Count > 0;

    public void Add(Point3d point) => _points.Add(point);
    public void Add(Point3d point, Color color)
    {
      while (_colors.Count < _points.Count) _colors.Add(Color.Black);
      _points.Add(point);
      _colors.Add(color);
    }
    public void Add(Point3d point, Vector3d normal)
    {
      while (_normals.Count < _points.Count) _normals.Add(Vector3d.Zero);
      _points.Add(point);
      _normals.Add(normal);
    }
    public void AddRange(IEnumerable<Point3d> points) => _points.AddRange(points);
    public void Merge(PointCloud other)
    {
      if (other == null) return;
      if (ContainsColors || other.ContainsColors)
      {
        while (_colors.Count < _points.Count) _colors.Add(Color.Black);
        _colors.AddRange(other.ContainsColors ? other._colors : Enumerable.Repeat(Color.Black, other.Count));
      }
      _points.AddRange(other._points);
    }

    public PointCloudItem this[int index]
    {
      get
      {
        if (index < 0 || index >= _points.Count) throw new System.ArgumentOutOfRangeException(nameof(index));
        // Each call builds a new item, so changing it does not reach the cloud. In RhinoCommon the
        // item refers back to its cloud, and its Location and Color setters change that point.
        return new PointCloudItem(ContainsColors ? _colors[index] : Color.Empty) { Location = _points[index] };
      }
    }

    public IEnumerator<PointCloudItem> GetEnumerator()
    {
      for (int i = 0; i < _points.Count; i++)
        yield return this[i];
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public Point3d[] GetPoints() => _points.ToArray();
    public Color[] GetColors() => ContainsColors ? _colors.ToArray() : new Color[0];
    public Vector3d[] GetNormals() => ContainsNormals ? _normals.ToArray() : new Vector3d[0];

    public int ClosestPoint(Point3d testPoint)
    {
      int best = -1;
      double d = double.MaxValue;
      for (int i = 0; i < _points.Count; i++)
      {
        var di = _points[i].DistanceToSquared(testPoint);
        if (di < d) { d = di; best = i; }
      }
      return best;
    }

    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < _points.Count; i++) { var p = _points[i]; p.Transform(xform); _points[i] = p; }
      for (int i = 0; i < _normals.Count; i++) { var n = _normals[i]; n.Transform(xform); n.Unitize(); _normals[i] = n; }
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate) => _points.Count == 0 ? BoundingBox.Empty : new BoundingBox(_points);

    public override GeometryBase Duplicate()
    {
      var dup = new PointCloud(_points);
      dup._colors.AddRange(_colors);
      dup._normals.AddRange(_normals);
      CopyUserStrings(dup);
      return dup;
    }
  }
}
