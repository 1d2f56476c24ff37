using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// An immutable planar region: one or more closed outer boundaries in a plane, each with the
  /// closed holes that lie inside it.
  /// </summary>
  [IoId("00000000-2c6f-4d8a-b1e4-7a3f95d0c618")]
  public sealed partial class Region : IStorable
  {
    private const double Tolerance = 1e-6;

    private readonly Curve[] _outer;
    private readonly Curve[][] _inner;

    private Region(Plane plane, Curve[] outer, Curve[][] inner)
    {
      Plane = plane;
      _outer = outer;
      _inner = inner;
    }

    #region creation
    /// <summary>
    /// A region bounded by a single closed planar curve, or null if the curve is not closed or not
    /// planar.
    /// </summary>
    public static Region CreateFromCurves(Curve curve)
    {
      if (curve is null || !curve.IsClosed) return null;
      if (!curve.TryGetPlane(out Plane plane, Tolerance)) return null;
      return new Region(plane, new[] { curve.DuplicateCurve() }, new[] { Array.Empty<Curve>() });
    }

    /// <summary>
    /// A region in the given plane. Every curve is pulled onto the plane; every hole goes to the
    /// first outer boundary that contains it, and holes outside all boundaries are dropped.
    /// </summary>
    public static Region CreateFromCurves(Plane plane, Curve outer, IEnumerable<Curve> inner = null)
    {
      if (outer is null) return null;
      return Create(plane, new[] { outer }, inner);
    }

    /// <summary>
    /// A region from outer boundaries and holes. With a common plane demanded, every curve must lie
    /// in the plane of the first outer boundary; otherwise curves are pulled onto it.
    /// </summary>
    public static Region CreateFromCurves(IEnumerable<Curve> outer, IEnumerable<Curve> inner, bool requireCoplanar)
    {
      var outerCurves = outer?.Where(c => c is not null).ToArray() ?? Array.Empty<Curve>();
      if (outerCurves.Length == 0) return null;
      if (!outerCurves[0].TryGetPlane(out Plane plane, Tolerance)) return null;

      if (requireCoplanar)
      {
        foreach (var curve in outerCurves.Concat(inner ?? Array.Empty<Curve>()))
          if (curve is not null && !curve.IsInPlane(plane, Tolerance))
            return null;
      }

      return Create(plane, outerCurves, inner);
    }

    /// <summary>
    /// A region in the plane of a closed planar boundary, with holes pulled onto that plane.
    /// </summary>
    public static Region CreateFromCurves(Curve outer, IEnumerable<Curve> inner)
    {
      if (outer is null || !outer.TryGetPlane(out Plane plane, Tolerance)) return null;
      return Create(plane, new[] { outer }, inner);
    }

    /// <summary>
    /// A region in the given plane from outer boundaries and holes. With a common plane demanded,
    /// every curve must lie in that plane; otherwise curves are pulled onto it.
    /// </summary>
    public static Region CreateFromCurves(Plane plane, IEnumerable<Curve> outer, IEnumerable<Curve> inner, bool requireCoplanar)
    {
      var outerCurves = outer?.Where(c => c is not null).ToArray() ?? Array.Empty<Curve>();
      if (outerCurves.Length == 0) return null;
      if (requireCoplanar)
      {
        foreach (var curve in outerCurves.Concat(inner ?? Array.Empty<Curve>()))
          if (curve is not null && !curve.IsInPlane(plane, Tolerance))
            return null;
      }
      return Create(plane, outerCurves, inner);
    }

    private static Region Create(Plane plane, Curve[] outer, IEnumerable<Curve> inner)
    {
      var outerCurves = new List<Curve>();
      foreach (var curve in outer)
      {
        if (curve is null || !curve.IsClosed) return null;
        outerCurves.Add(ProjectToPlane(curve, plane));
      }

      var holes = outerCurves.Select(_ => new List<Curve>()).ToArray();
      foreach (var curve in inner ?? Array.Empty<Curve>())
      {
        if (curve is null || !curve.IsClosed) continue;
        var hole = ProjectToPlane(curve, plane);
        var sample = hole.PointAtStart;
        for (int i = 0; i < outerCurves.Count; i++)
          if (outerCurves[i].Contains(sample, plane, Tolerance) != PointContainment.Outside)
          {
            holes[i].Add(hole);
            break;
          }
      }

      return new Region(plane, outerCurves.ToArray(), holes.Select(h => h.ToArray()).ToArray());
    }

    private static Curve ProjectToPlane(Curve curve, Plane plane)
    {
      if (curve.IsInPlane(plane, Tolerance)) return curve.DuplicateCurve();
      return Curve.ProjectToPlane(curve, plane) ?? curve.DuplicateCurve();
    }

    /// <summary>
    /// The region of the planar faces of a brep: one boundary per face with that face's holes.
    /// Null if the brep has no planar faces.
    /// </summary>
    public static Region CreateFromBrep(Brep brep)
    {
      if (brep is null) return null;

      var outer = new List<Curve>();
      var inner = new List<Curve>();
      Plane plane = Plane.Unset;
      foreach (var face in brep.Faces)
      {
        if (!face.IsPlanar(Tolerance)) continue;
        if (!plane.IsValid) face.TryGetPlane(out plane, Tolerance);
        foreach (var loop in face.Loops)
        {
          var curve = loop.To3dCurve();
          if (curve is null) continue;
          if (loop.LoopType == BrepLoopType.Outer) outer.Add(curve);
          else if (loop.LoopType == BrepLoopType.Inner) inner.Add(curve);
        }
      }

      if (outer.Count == 0 || !plane.IsValid) return null;
      return Create(plane, outer.ToArray(), inner);
    }
    #endregion

    #region io
    public Region(IReader reader)
    {
      Plane = reader.Plane("Plane");
      int count = reader.Integer32("OuterCount");
      _outer = new Curve[count];
      _inner = new Curve[count][];
      for (int i = 0; i < count; i++)
      {
        _outer[i] = (Curve)reader.CommonObject(new Name("Outer", i));
        int holes = reader.Integer32(new Name("InnerCount", i));
        _inner[i] = new Curve[holes];
        for (int j = 0; j < holes; j++)
          _inner[i][j] = (Curve)reader.CommonObject(new Name($"Inner{i}", j));
      }
    }

    public void Store(IWriter writer)
    {
      writer.Plane("Plane", Plane);
      writer.Integer32("OuterCount", _outer.Length);
      for (int i = 0; i < _outer.Length; i++)
      {
        writer.CommonObject(new Name("Outer", i), _outer[i]);
        writer.Integer32(new Name("InnerCount", i), _inner[i].Length);
        for (int j = 0; j < _inner[i].Length; j++)
          writer.CommonObject(new Name($"Inner{i}", j), _inner[i][j]);
      }
    }
    #endregion

    #region properties
    /// <summary>
    /// The plane all boundaries lie in.
    /// </summary>
    public Plane Plane { get; }

    public int OuterCount => _outer.Length;
    public int InnerCount => _inner.Sum(h => h.Length);

    public double OuterLength => _outer.Sum(c => c.GetLength());
    public double InnerLength => _inner.Sum(h => h.Sum(c => c.GetLength()));
    public double OuterArea => _outer.Sum(Area);
    public double InnerArea => _inner.Sum(h => h.Sum(Area));

    private static double Area(Curve curve) => AreaMassProperties.Compute(curve)?.Area ?? 0.0;
    #endregion

    #region geometry
    /// <summary>
    /// A copy of an outer boundary.
    /// </summary>
    public Curve ToCurve(int index) => _outer[index].DuplicateCurve();

    /// <summary>
    /// Copies of an outer boundary followed by its holes.
    /// </summary>
    public Curve[] ToCurves(int index) => new[] { _outer[index] }.Concat(_inner[index]).Select(c => c.DuplicateCurve()).ToArray();

    /// <summary>
    /// A planar surface for an outer boundary and its holes, or null if none can be made.
    /// </summary>
    public Brep ToBrep(int index) => Brep.CreatePlanarBreps(ToCurves(index), Tolerance)?.FirstOrDefault();

    /// <summary>
    /// A mesh of the whole region, or null if no boundary can be meshed.
    /// </summary>
    public Mesh ToMesh(double tolerance)
    {
      Mesh result = null;
      for (int i = 0; i < _outer.Length; i++)
      {
        var brep = Brep.CreatePlanarBreps(ToCurves(i), Math.Max(tolerance, Tolerance))?.FirstOrDefault();
        if (brep is null) continue;
        var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Default);
        if (meshes is null) continue;
        foreach (var mesh in meshes)
        {
          if (result is null) result = mesh;
          else result.Append(mesh);
        }
      }
      return result;
    }

    /// <summary>
    /// The box of all boundaries after the transform.
    /// </summary>
    public BoundingBox BoundingBox(Transform transform)
    {
      var box = Rhino.Geometry.BoundingBox.Empty;
      foreach (var curve in _outer)
        box.Union(curve.GetBoundingBox(transform));
      return box;
    }

    /// <summary>
    /// The region with every boundary and its plane transformed.
    /// </summary>
    public Region Transform(Transform transform)
    {
      Curve Moved(Curve curve)
      {
        var copy = curve.DuplicateCurve();
        copy.Transform(transform);
        return copy;
      }

      var plane = Plane;
      plane.Transform(transform);
      return new Region(plane, _outer.Select(Moved).ToArray(), _inner.Select(h => h.Select(Moved).ToArray()).ToArray());
    }

    /// <summary>
    /// Where a point lies relative to the region, with the point projected onto the region plane.
    /// </summary>
    public RegionRelation Contains(Point3d point, double tolerance)
    {
      point = Plane.ClosestPoint(point);
      for (int i = 0; i < _outer.Length; i++)
      {
        var outer = _outer[i].Contains(point, Plane, tolerance);
        if (outer == PointContainment.Coincident) return RegionRelation.OnOuter;
        if (outer != PointContainment.Inside) continue;

        foreach (var hole in _inner[i])
        {
          var inner = hole.Contains(point, Plane, tolerance);
          if (inner == PointContainment.Coincident) return RegionRelation.OnInner;
          if (inner == PointContainment.Inside) return RegionRelation.InHole;
        }
        return RegionRelation.Inside;
      }
      return RegionRelation.Outside;
    }

    /// <summary>
    /// Where a point given in the coordinates of the region plane lies relative to the region.
    /// </summary>
    public RegionRelation Contains(Point2d point, double tolerance) => Contains(Plane.PointAt(point.X, point.Y), tolerance);

    /// <summary>
    /// Where a point lies relative to the region, at the region's own tolerance.
    /// </summary>
    public RegionRelation Contains(Point3d point) => Contains(point, Tolerance);

    /// <summary>
    /// Whether a point in the coordinates of the region plane lies strictly inside the region.
    /// </summary>
    public bool ContainsFast(Point2d point) => Contains(point, Tolerance) == RegionRelation.Inside;

    /// <summary>
    /// The map from region plane coordinates to world coordinates.
    /// </summary>
    public Transform PlaneToWorld3 => Rhino.Geometry.Transform.PlaneToPlane(Rhino.Geometry.Plane.WorldXY, Plane);

    /// <summary>
    /// The extents of an outer boundary in the coordinates of the region plane.
    /// </summary>
    public (Interval u, Interval v) OuterBounds(int index)
    {
      var box = _outer[index].GetBoundingBox(Rhino.Geometry.Transform.PlaneToPlane(Plane, Rhino.Geometry.Plane.WorldXY));
      return (new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y));
    }
    #endregion

    #region display
    /// <summary>
    /// Adds the boundaries of the region to the display, and with fill also its surface.
    /// </summary>
    public static void AddToDisplayBag(DisplayBag bag, Pear<Region> pear, bool fill)
    {
      if (bag is null || pear is null) return;
      var region = pear.Item;
      if (fill)
      {
        var mesh = region.ToMesh(Tolerance);
        if (mesh is not null) bag.AddMesh(Garden.Pear(mesh, pear.Meta), false);
      }
      for (int i = 0; i < region.OuterCount; i++)
        foreach (var curve in region.ToCurves(i))
          bag.AddCurve(Garden.Pear(curve, pear.Meta));
    }
    #endregion

    public override string ToString()
    {
      int holes = InnerCount;
      string text = OuterCount == 1 ? "Region" : $"Region ({OuterCount} boundaries)";
      return holes == 0 ? text : $"{text} with {holes} {(holes == 1 ? "hole" : "holes")}";
    }
  }
}
