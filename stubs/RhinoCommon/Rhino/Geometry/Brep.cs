// Stand-in for the host SDK: Rhino.Geometry.Brep, a boundary representation. A brep keeps its faces
// (a surface each, untrimmed or trimmed by planar boundary curves) and builds edges, vertices, loops
// and trims from them by matching coincident boundaries; joining, capping planar holes, planar breps,
// boxes, corner-point faces and lofts through sections alike in structure are real. Kernel algorithms
// (booleans, splitting, other lofts, sweeps, pipes,
// patches, fillets, offsets, point containment, meshing, solids from pieces, copying trims, adding
// surfaces) are a plain stand-in returning null, false, -1 or an empty array.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public class Brep : GeometryBase
  {
    /// <summary>What a face is made from: its surface and, for trimmed planar faces, the boundary curves.</summary>
    internal sealed class FaceRecipe
    {
      public Surface Surface;
      public List<Curve> Outer;          // null: the surface's own boundary
      public List<List<Curve>> Inner = new List<List<Curve>>();
      public bool Reversed;

      public FaceRecipe Copy() => new FaceRecipe
      {
        Surface = (Surface)Surface.Duplicate(),
        Outer = Outer?.Select(c => c.DuplicateCurve()).ToList(),
        Inner = Inner.Select(l => l.Select(c => c.DuplicateCurve()).ToList()).ToList(),
        Reversed = Reversed,
      };
    }

    /// <summary>A curve a variational patch passes through, with the continuity it keeps to the surface next to it.</summary>
    public class CurveConstraint
    {
      public CurveConstraint(Curve curve) : this(curve, Continuity.C0_continuous) { }
      public CurveConstraint(Curve curve, Continuity continuity) { Curve = curve; Continuity = continuity; }
      public Curve Curve { get; }
      public Continuity Continuity { get; }
    }

    /// <summary>A point a variational patch passes through.</summary>
    public class PointConstraint
    {
      public PointConstraint(Point3d point) { Point = point; }
      internal Point3d Point { get; }
    }

    internal readonly List<FaceRecipe> _recipes = new List<FaceRecipe>();
    internal readonly List<BrepFace> _faces = new List<BrepFace>();
    internal readonly List<BrepEdge> _edges = new List<BrepEdge>();
    internal readonly List<BrepVertex> _vertices = new List<BrepVertex>();
    internal readonly List<BrepLoop> _loops = new List<BrepLoop>();
    internal readonly List<BrepTrim> _trims = new List<BrepTrim>();

    public Brep() { }

    public override DocObjects.ObjectType ObjectType => DocObjects.ObjectType.Brep;
    public override bool HasBrepForm => true;

    public BrepFaceList Faces => new BrepFaceList(this);
    public BrepEdgeList Edges => new BrepEdgeList(this);
    public BrepVertexList Vertices => new BrepVertexList(this);
    public BrepLoopList Loops => new BrepLoopList(this);
    public BrepTrimList Trims => new BrepTrimList(this);
    public BrepSurfaceList Surfaces => new BrepSurfaceList(this);

    public override bool IsValid => !Disposed && _faces.Count > 0;
    public bool IsSolid => _edges.Count > 0 && _edges.All(e => e._faces.Count == 2);
    public bool IsManifold => _edges.All(e => e._faces.Count <= 2);
    public bool IsSurface => _recipes.Count == 1 && _recipes[0].Outer == null;
    /// <summary>
    /// Reports Outward for every solid in this stub, while RhinoCommon works out the orientation
    /// and can also report Inward or Unknown.
    /// </summary>
    public BrepSolidOrientation SolidOrientation => IsSolid ? BrepSolidOrientation.Outward : BrepSolidOrientation.None;

    #region building
    internal void AddRecipe(FaceRecipe recipe) => _recipes.Add(recipe);

    /// <summary>Rebuilds faces, edges, vertices, loops and trims from the face recipes.</summary>
    internal void Build()
    {
      _faces.Clear(); _edges.Clear(); _vertices.Clear(); _loops.Clear(); _trims.Clear();
      var tol = 1e-6 * Math.Max(1.0, _recipes.Count == 0 ? 1.0 : _recipes.Select(r => r.Surface.GetBoundingBox(false).Diagonal.Length).Max());
      foreach (var r in _recipes)
      {
        var face = new BrepFace(this, _faces.Count, r);
        _faces.Add(face);
        AddLoop(face, r.Outer ?? SurfaceBoundary(r.Surface), BrepLoopType.Outer, tol);
        foreach (var inner in r.Inner) AddLoop(face, inner, BrepLoopType.Inner, tol);
      }
    }

    static List<Curve> SurfaceBoundary(Surface s)
    {
      var du = s.Domain(0); var dv = s.Domain(1);
      var list = new List<Curve>
      {
        s.IsoCurve(0, dv.T0),                       // south, along u
        s.IsoCurve(1, du.T1),                       // east, along v
        Reversed(s.IsoCurve(0, dv.T1)),             // north, against u
        Reversed(s.IsoCurve(1, du.T0)),             // west, against v
      };
      return list;
    }

    static Curve Reversed(Curve c) { c?.Reverse(); return c; }

    void AddLoop(BrepFace face, List<Curve> curves, BrepLoopType type, double tol)
    {
      var loop = new BrepLoop(this, _loops.Count, face, type);
      _loops.Add(loop);
      face._loops.Add(loop);
      foreach (var c in curves)
      {
        if (c == null) continue;
        var singular = c.PointAtStart.DistanceTo(c.PointAtEnd) <= tol && c.GetLength() <= tol;
        BrepEdge edge = null;
        if (!singular)
        {
          edge = _edges.FirstOrDefault(e => SameCurve(e, c, tol));
          if (edge == null)
          {
            var v0 = FindVertex(c.PointAtStart, tol);
            var v1 = FindVertex(c.PointAtEnd, tol);
            edge = new BrepEdge(this, _edges.Count, c.DuplicateCurve(), v0, v1);
            _edges.Add(edge);
            v0._edges.Add(edge.EdgeIndex);
            if (v1 != v0) v1._edges.Add(edge.EdgeIndex);
          }
          edge._faces.Add(face.FaceIndex);
        }
        var trim = new BrepTrim(this, _trims.Count, loop, edge, ToUv(face, c), singular ? BrepTrimType.Singular : BrepTrimType.Boundary);
        _trims.Add(trim);
        loop._trims.Add(trim);
        edge?._trims.Add(trim.TrimIndex);
      }
      foreach (var e in _edges)
        foreach (var t in e._trims.Select(i => _trims[i])) t.TrimType = e._faces.Count > 1 ? (e._faces.Distinct().Count() == 1 ? BrepTrimType.Seam : BrepTrimType.Mated) : BrepTrimType.Boundary;
    }

    static Curve ToUv(BrepFace face, Curve c)
    {
      var pts = c.SamplePoints(8).Select(p => { face.UnderlyingSurface().ClosestPoint(p, out var u, out var v); return new Point3d(u, v, 0); }).ToList();
      return new PolylineCurve(pts);
    }

    BrepVertex FindVertex(Point3d p, double tol)
    {
      var v = _vertices.FirstOrDefault(x => x.Location.DistanceTo(p) <= tol);
      if (v != null) return v;
      v = new BrepVertex(this, _vertices.Count, p);
      _vertices.Add(v);
      return v;
    }

    static bool SameCurve(BrepEdge e, Curve c, double tol)
    {
      bool ends = (e.PointAtStart.DistanceTo(c.PointAtStart) <= tol && e.PointAtEnd.DistanceTo(c.PointAtEnd) <= tol) ||
                  (e.PointAtStart.DistanceTo(c.PointAtEnd) <= tol && e.PointAtEnd.DistanceTo(c.PointAtStart) <= tol);
      if (!ends) return false;
      foreach (var s in new[] { 0.25, 0.5, 0.75 })
      {
        var p = c.PointAt(c.Domain.ParameterAt(s));
        if (!e.ClosestPoint(p, out var t) || e.PointAt(t).DistanceTo(p) > tol) return false;
      }
      return true;
    }

    internal static Brep FromRecipes(IEnumerable<FaceRecipe> recipes)
    {
      var b = new Brep();
      foreach (var r in recipes) b._recipes.Add(r);
      b.Build();
      return b;
    }
    #endregion

    #region real constructors and queries
    public static Brep CreateFromSurface(Surface surface)
    {
      if (surface == null) return null;
      if (surface is BrepFace bf) return bf.DuplicateFace(false);
      return FromRecipes(new[] { new FaceRecipe { Surface = (Surface)surface.Duplicate() } });
    }

    public static Brep CreateFromRevSurface(RevSurface surface, bool capStart, bool capEnd)
    {
      var b = CreateFromSurface(surface);
      // Either flag caps every planar hole in this stub, while RhinoCommon caps the start and the
      // end separately as asked.
      if (b != null && (capStart || capEnd)) b = b.CapPlanarHoles(1e-6) ?? b;
      return b;
    }

    public static Brep CreateFromBox(BoundingBox box) => box.IsValid ? CreateFromBox(box.GetCorners()) : null;
    public static Brep CreateFromBox(Box box) => box.IsValid ? CreateFromBox(box.GetCorners()) : null;

    /// <summary>Six quadrilateral faces from eight corners (bottom four counter-clockwise, then the top four).</summary>
    public static Brep CreateFromBox(IEnumerable<Point3d> corners)
    {
      var c = corners?.ToArray();
      if (c == null || c.Length != 8) return null;
      int[][] quads = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
      return FromRecipes(quads.Select(q => new FaceRecipe { Surface = NurbsSurface.CreateFromCorners(c[q[0]], c[q[1]], c[q[2]], c[q[3]]) }));
    }

    /// <summary>
    /// The tolerance is ignored in this stub, while RhinoCommon uses it for collapsing short edges.
    /// </summary>
    public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
      => CreateFromSurface(NurbsSurface.CreateFromCorners(corner1, corner2, corner3));

    public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
      => CreateFromSurface(NurbsSurface.CreateFromCorners(corner1, corner2, corner3, corner4));

    public static Brep CreateTrimmedPlane(Plane plane, Curve curve) => CreateTrimmedPlane(plane, new[] { curve });

    public static Brep CreateTrimmedPlane(Plane plane, IEnumerable<Curve> curves)
    {
      var list = curves?.Where(c => c != null && c.IsClosed).ToList();
      if (list == null || list.Count == 0) return null;
      return PlanarFace(plane, list[0], list.Skip(1).ToList());
    }

    static Brep PlanarFace(Plane plane, Curve outer, List<Curve> holes)
    {
      var box = outer.GetBoundingBox(plane);
      var srf = new PlaneSurface(plane, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y));
      var recipe = new FaceRecipe { Surface = srf, Outer = outer.DuplicateSegments().ToList() };
      foreach (var h in holes) recipe.Inner.Add(h.DuplicateSegments().ToList());
      return FromRecipes(new[] { recipe });
    }

    public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);
    public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) => CreatePlanarBrepsWithIndexMap(inputLoops, tolerance, out _);

    /// <summary>A planar face per outer closed planar curve; curves inside another become its holes. The map
    /// lists, per brep, the indices of the input curves it was made from.</summary>
    public static Brep[] CreatePlanarBrepsWithIndexMap(IEnumerable<Curve> inputLoops, double tolerance, out int[][] indexMap)
    {
      indexMap = null;
      var loops = inputLoops?.Select((c, i) => (c, i)).Where(x => x.c != null && x.c.IsClosed && x.c.TryGetPlane(out _, Math.Max(tolerance, 1e-9))).ToList();
      if (loops == null || loops.Count == 0) return null;
      var result = new List<Brep>();
      var map = new List<int[]>();
      var used = new HashSet<int>();
      foreach (var (outer, index) in loops.OrderByDescending(x => x.c.GetBoundingBox(false).Diagonal.Length))
      {
        if (used.Contains(index)) continue;
        outer.TryGetPlane(out var plane, Math.Max(tolerance, 1e-9));
        if (outer.ClosedCurveOrientation(plane) == CurveOrientation.Clockwise) plane.Flip();
        used.Add(index);
        var holes = loops.Where(x => !used.Contains(x.i) && Curve.PlanarClosedCurveRelationship(x.c, outer, plane, tolerance) == RegionContainment.AInsideB).ToList();
        foreach (var h in holes) used.Add(h.i);
        result.Add(PlanarFace(plane, outer, holes.Select(h => h.c).ToList()));
        map.Add(new[] { index }.Concat(holes.Select(h => h.i)).ToArray());
      }
      indexMap = map.ToArray();
      return result.ToArray();
    }

    /// <summary>
    /// The trimmedTriangles flag is ignored in this stub, and each triangle becomes a surface made
    /// from three corners.
    /// </summary>
    public static Brep CreateFromMesh(Mesh mesh, bool trimmedTriangles)
    {
      if (mesh == null || mesh.Faces.Count == 0) return null;
      var recipes = new List<FaceRecipe>();
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        var f = mesh.Faces[i];
        var a = mesh.Vertices.Point3dAt(f.A); var b = mesh.Vertices.Point3dAt(f.B); var c = mesh.Vertices.Point3dAt(f.C); var d = mesh.Vertices.Point3dAt(f.D);
        recipes.Add(new FaceRecipe { Surface = f.IsQuad ? NurbsSurface.CreateFromCorners(a, b, c, d) : NurbsSurface.CreateFromCorners(a, b, c) });
      }
      return FromRecipes(recipes);
    }

    /// <summary>Puts all faces together and splits them into connected pieces along shared edges.</summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
    {
      var all = FromRecipes(brepsToJoin.Where(b => b != null).SelectMany(b => b._recipes.Select(r => r.Copy())));
      if (all._faces.Count == 0) return new Brep[0];
      return all.Pieces();
    }

    /// <summary>
    /// The angle tolerance is ignored in this stub, and so is the join tolerance. Edges are matched
    /// only by the fixed relative tolerance in Build, while RhinoCommon uses the tolerances it is
    /// given.
    /// </summary>
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance, double angleTolerance) => JoinBreps(brepsToJoin, tolerance);

    /// <summary>
    /// Returns true even when no edge gets joined, and ignores tolerance and compact. RhinoCommon
    /// reports whether any edges were joined.
    /// </summary>
    public bool Join(Brep otherBrep, double tolerance, bool compact)
    {
      if (otherBrep == null) return false;
      foreach (var r in otherBrep._recipes) _recipes.Add(r.Copy());
      Build();
      return true;
    }

    /// <summary>
    /// Does nothing and reports false in this stub, unlike RhinoCommon, which joins naked edges
    /// within the tolerance.
    /// </summary>
    public bool JoinNakedEdges(double tolerance) => false;

    Brep[] Pieces()
    {
      var group = new int[_faces.Count];
      for (int i = 0; i < group.Length; i++) group[i] = i;
      int Find(int x) { while (group[x] != x) x = group[x] = group[group[x]]; return x; }
      foreach (var e in _edges)
        for (int k = 1; k < e._faces.Count; k++) group[Find(e._faces[k])] = Find(e._faces[0]);
      return Enumerable.Range(0, _faces.Count).GroupBy(Find)
        .Select(g => FromRecipes(g.Select(i => _recipes[i].Copy()))).ToArray();
    }

    public void Append(Brep other)
    {
      if (other == null) return;
      foreach (var r in other._recipes) _recipes.Add(r.Copy());
      Build();
    }

    /// <summary>Caps each closed planar loop of naked edges with a planar face.</summary>
    public Brep CapPlanarHoles(double tolerance)
    {
      var naked = _edges.Where(e => e._faces.Count == 1).Select(e => e.DuplicateCurve()).ToList();
      if (naked.Count == 0) return null;
      var loops = Curve.JoinCurves(naked, Math.Max(tolerance, 1e-9)).Where(c => c.IsClosed).ToList();
      var caps = CreatePlanarBreps(loops, tolerance);
      if (caps == null || caps.Length == 0) return null;
      return FromRecipes(_recipes.Select(r => r.Copy()).Concat(caps.SelectMany(c => c._recipes)));
    }

    /// <summary>JSON of the faces: surface, outer and inner trimming curves, orientation.</summary>
    internal override string JsonData()
    {
      string Curves(IEnumerable<Curve> curves) => "[" + string.Join(",", curves.Select(c => c.JsonData())) + "]";
      return "{\"type\":\"Brep\",\"faces\":[" + string.Join(",", _recipes.Select(r =>
        $"{{\"surface\":{r.Surface.JsonData()},\"reversed\":{(r.Reversed ? "true" : "false")},\"outer\":{(r.Outer == null ? "null" : Curves(r.Outer))},\"inner\":[{string.Join(",", r.Inner.Select(Curves))}]}}")) + "]}";
    }

    public Brep DuplicateBrep()
    {
      var b = FromRecipes(_recipes.Select(r => r.Copy()));
      CopyUserStrings(b);
      return b;
    }

    public override GeometryBase Duplicate() => DuplicateBrep();

    public override bool Transform(Transform xform)
    {
      foreach (var r in _recipes)
      {
        r.Surface.Transform(xform);
        foreach (var c in r.Outer ?? Enumerable.Empty<Curve>()) c.Transform(xform);
        foreach (var l in r.Inner) foreach (var c in l) c.Transform(xform);
      }
      Build();
      return true;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var box = BoundingBox.Empty;
      foreach (var f in _faces) box.Union(f.GetBoundingBox(accurate));
      return box;
    }

    public void Flip()
    {
      foreach (var r in _recipes) r.Reversed = !r.Reversed;
      Build();
    }

    public Point3d ClosestPoint(Point3d testPoint)
    {
      ClosestPoint(testPoint, out var p, out _, out _, out _, 0.0, out _);
      return p;
    }

    public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
    {
      closestPoint = Point3d.Unset; ci = ComponentIndex.Unset; s = t = 0; normal = Vector3d.Unset;
      double best = double.MaxValue;
      foreach (var f in _faces)
      {
        if (!f.ClosestPointOnFace(testPoint, out var p, out var u, out var v)) continue;
        var d = p.DistanceTo(testPoint);
        if (d < best) { best = d; closestPoint = p; s = u; t = v; ci = new ComponentIndex(ComponentIndexType.BrepFace, f.FaceIndex); normal = f.NormalAt(u, v); }
      }
      return best < double.MaxValue && (maximumDistance <= 0 || best <= maximumDistance);
    }

    public Curve[] DuplicateEdgeCurves() => DuplicateEdgeCurves(false);
    public Curve[] DuplicateEdgeCurves(bool nakedOnly) => _edges.Where(e => !nakedOnly || e._faces.Count == 1).Select(e => e.DuplicateCurve()).ToArray();
    public Curve[] DuplicateNakedEdgeCurves(bool outer, bool inner)
      => _edges.Where(e => e._faces.Count == 1 && e._trims.Any(i => _trims[i].Loop.LoopType == BrepLoopType.Outer ? outer : inner)).Select(e => e.DuplicateCurve()).ToArray();
    public Point3d[] DuplicateVertices() => _vertices.Select(v => v.Location).ToArray();

    public bool IsBox() => IsBox(RhinoMath.ZeroTolerance);
    public bool IsBox(double tolerance) => IsSolid && _faces.Count == 6 && _faces.All(f => f.IsPlanar(Math.Max(tolerance, 1e-9))) && _vertices.Count == 8;

    /// <summary>
    /// Compacts nothing in this stub and always reports success.
    /// </summary>
    public bool Compact() => true;
    /// <summary>
    /// Repairs nothing in this stub. It only echoes IsValid.
    /// </summary>
    public bool Repair(double tolerance) => IsValid;
    /// <summary>
    /// Never merges faces in this stub, while RhinoCommon merges coplanar neighbours.
    /// </summary>
    public bool MergeCoplanarFaces(double tolerance) => false;
    public bool MergeCoplanarFaces(double tolerance, double angleTolerance) => false;
    #endregion

    #region kernel stand-ins (null, false or an empty array)
    /// <summary>
    /// Always false in this stub, so no point is ever inside, while RhinoCommon tests containment
    /// for solids.
    /// </summary>
    public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => false;
    /// <summary>
    /// This stub has an empty body, while RhinoCommon recomputes tolerances, bounding boxes and
    /// flags.
    /// </summary>
    public void SetTolerancesBoxesAndFlags() { }
    /// <summary>
    /// Every Split and Trim here returns an empty array, while RhinoCommon cuts the brep into
    /// pieces.
    /// </summary>
    public Brep[] Split(Brep cutter, double intersectionTolerance) => new Brep[0];
    public Brep[] Split(Brep cutter, double intersectionTolerance, out bool toleranceWasRaised) { toleranceWasRaised = false; return new Brep[0]; }
    public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance) => new Brep[0];
    public Brep[] Split(IEnumerable<Curve> cutters, double intersectionTolerance) => new Brep[0];
    public Brep[] Split(IEnumerable<Curve> cutters, Vector3d normal, bool planView, double intersectionTolerance) => new Brep[0];
    public Brep[] Trim(Brep cutter, double intersectionTolerance) => new Brep[0];
    public Brep[] Trim(Plane cutter, double intersectionTolerance) => new Brep[0];
    /// <summary>
    /// Every boolean here returns null, as RhinoCommon does only when the operation fails.
    /// </summary>
    public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance) => null;
    public static Brep[] CreateBooleanUnion(IEnumerable<Brep> breps, double tolerance, bool manifoldOnly) => null;
    public static Brep[] CreateBooleanIntersection(Brep firstBrep, Brep secondBrep, double tolerance) => null;
    public static Brep[] CreateBooleanIntersection(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance) => null;
    public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) => null;
    public static Brep[] CreateBooleanDifference(IEnumerable<Brep> firstSet, IEnumerable<Brep> secondSet, double tolerance) => null;
    public static Brep[] CreateBooleanSplit(Brep firstBrep, Brep secondBrep, double tolerance) => null;
    /// <summary>Open lofts through sections alike in structure (see Loft); other lofts need the kernel: null.</summary>
    public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
    {
      // Any start point, end point or closed loft gives null in this stub, while RhinoCommon
      // supports them.
      var surface = start.IsValid || end.IsValid || closed ? null : Loft.Create(curves, loftType);
      return surface == null ? null : new[] { CreateFromSurface(surface) };
    }
    public static Brep[] CreateFromLoftRebuild(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed, int rebuildPointCount) => null;
    public static Brep[] CreateFromLoftRefit(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed, double refitTolerance) => null;
    public static Brep[] CreateDevelopableLoft(Curve crv0, Curve crv1, bool reverse0, bool reverse1, int density) => null;
    public static Brep[] CreateFromSweep(Curve rail, Curve shape, bool closed, double tolerance) => null;
    public static Brep[] CreateFromSweep(Curve rail, IEnumerable<Curve> shapes, bool closed, double tolerance) => null;
    public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, Curve shape, bool closed, double tolerance) => null;
    public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes, bool closed, double tolerance) => null;
    public static Brep[] CreateFromSweep(Curve rail, IEnumerable<Curve> crossSections, Point3d startPoint, Point3d endPoint, SweepFrame frameType, Vector3d roadlikeNormal, bool closed, SweepBlend blendType, SweepMiter miterType, double tolerance, SweepRebuild rebuildType, int rebuildPointCount, double refitTolerance) => null;
    public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes, Point3d start, Point3d end, bool closed, double tolerance, SweepRebuild rebuild, int rebuildPointCount, double refitTolerance, bool preserveHeight) => null;
    public static Brep[] CreateFromSweep(Curve rail1, Curve rail2, IEnumerable<Curve> shapes, Point3d start, Point3d end, bool closed, double tolerance, SweepRebuild rebuild, int rebuildPointCount, double refitTolerance, bool preserveHeight, bool autoAdjust) => null;
    public static Brep[] CreateFromSweepSegmented(Curve rail, Curve shape, bool closed, double tolerance) => null;
    public static Brep[] CreateFromSweepSegmented(Curve rail, IEnumerable<Curve> crossSections, Point3d startPoint, Point3d endPoint, SweepFrame frameType, Vector3d roadlikeNormal, bool closed, SweepBlend blendType, SweepMiter miterType, double tolerance, SweepRebuild rebuildType, int rebuildPointCount, double refitTolerance) => null;
    public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians) => null;
    public static Brep[] CreatePipe(Curve rail, IEnumerable<double> railRadiiParameters, IEnumerable<double> radii, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians) => null;
    public static Brep CreatePatch(IEnumerable<GeometryBase> geometry, Surface startingSurface, double tolerance) => null;
    public static Brep CreatePatch(IEnumerable<GeometryBase> geometry, int uSpans, int vSpans, double tolerance) => null;
    public static Brep CreatePatch(IEnumerable<GeometryBase> geometry, Surface startingSurface, int uSpans, int vSpans, bool trim, bool tangency, double pointSpacing, double flexibility, double surfacePull, bool[] fixEdges, double tolerance) => null;
    public static Brep CreateVariationalPatch(IEnumerable<CurveConstraint> boundary, IEnumerable<CurveConstraint> interior, IEnumerable<PointConstraint> points,
      VariationalPatchSettings settings, bool cancelAndProgress, System.Threading.CancellationToken cancel, IProgress<double> progress, out VariationalPatchResult results)
    { results = null; return null; }
    public static Brep CreateEdgeSurface(IEnumerable<Curve> curves) => null;
    public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii, BlendType blendType, RailType railType, double tolerance) => null;
    public static Brep[] CreateFilletEdges(Brep brep, IEnumerable<int> edgeIndices, IEnumerable<double> startRadii, IEnumerable<double> endRadii, BlendType blendType, RailType railType, bool setbackFillets, double tolerance, double angleTolerance) => null;
    public static Brep[] CreateFilletEdgesVariableRadius(Brep brep, IEnumerable<int> edgeIndices, IDictionary<int, IList<BrepEdgeFilletDistance>> edgeDistances, BlendType blendType, RailType railType, bool setbackFillets, double tolerance, double angleTolerance) => null;
    public static Brep[] CreateOffsetBrep(Brep brep, double distance, bool solid, bool extend, double tolerance, out Brep[] outBlends, out Brep[] outWalls)
    { outBlends = null; outWalls = null; return null; }
    /// <summary>
    /// Returns null in this stub, while RhinoCommon builds the capped or open cylinder.
    /// </summary>
    public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop) => null;
    public static Brep CreateBaseballSphere(Point3d center, double radius, double tolerance) => null;
    public static Brep CreateQuadSphere(Sphere sphere) => null;
    public static Brep[] CreateSolid(IEnumerable<Brep> breps, double tolerance) => null;
    public static Brep TryConvertBrep(GeometryBase geometry) => geometry switch
    {
      Brep b => b.DuplicateBrep(),
      Surface s => CreateFromSurface(s),
      _ => null,
    };
    public static Brep CopyTrimCurves(BrepFace trimSource, Surface surfaceSource, double tolerance) => null;
    /// <summary>
    /// Adds nothing and returns -1 in this stub, while RhinoCommon returns the index of the added
    /// surface.
    /// </summary>
    public int AddSurface(Surface surface) => -1;
    #endregion
  }
}
