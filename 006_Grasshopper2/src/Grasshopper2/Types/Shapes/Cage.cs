using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Represents a 3D cage.
  /// </summary>
  public sealed class Cage : IStorable, IEquatable<Cage>
  {
    /// <summary>
    /// Outer array is indexed by u * VCount + v and each inner array holds the WCount points of one
    /// column along w.
    /// </summary>
    private readonly Point3d[][] _points;
    /// <summary>
    /// Scratch buffers shared by PointAt; they make evaluation stateful, so PointAt locks on
    /// _isoSliceW.
    /// </summary>
    private readonly Point3d[] _isoSliceW;
    private readonly Point3d[] _isoCurveV;
    private readonly Point3d[] _isoCurveU;
    private readonly Point3d[] _casteljau;
    private Brep _brep;
    /// <summary>
    /// Negative means not yet computed; both mass properties are never negative once cached.
    /// </summary>
    private double _area = -1.0;
    private double _volume = -1.0;
    private BoundingBox _boundingBox = BoundingBox.Unset;

    /// <summary>
    /// Initializes a new instance of the <see cref="Cage"/> class.
    /// </summary>
    /// <param name="uCount">The u point count.</param>
    /// <param name="vCount">The v point count.</param>
    /// <param name="wCount">The w point count.</param>
    /// <param name="points">An array of points.</param>
    public Cage(int uCount, int vCount, int wCount, Point3d[][] points)
    {
      if (uCount < 2 || vCount < 2 || wCount < 2)
        throw new ArgumentException("At least two points are required in each direction.");

      if (uCount > 8 || vCount > 8 || wCount > 8)
        throw new ArgumentException("At most eight points are allowed in each direction.");

      if (uCount * vCount != points.Length)
        throw new ArgumentException("Incorrect u,v point counts.");

      for (int i = 0; i < points.Length; i++)
      {
        if (points[i].Length != wCount)
          throw new ArgumentException("Incorrect w point counts.");
      }

      // The caller's arrays are stored, not copied, so later changes by the caller also change
      // this cage and bypass the cached Brep, area, volume and bounds.
      _points = points;
      UCount = uCount;
      VCount = vCount;
      WCount = wCount;
      _isoSliceW = new Point3d[UCount * VCount];
      _isoCurveV = new Point3d[VCount];
      _isoCurveU = new Point3d[UCount];
      // De Casteljau works in place on a copy of the longest row, so the buffer must fit the
      // largest of the three counts.
      _casteljau = new Point3d[Maths.Max(UCount, VCount, WCount)];
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Cage"/> class from a reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    public Cage(IReader reader)
    {
      UCount = reader.Integer32("UCount");
      VCount = reader.Integer32("VCount");
      WCount = reader.Integer32("WCount");

      // Same limits as the point constructor, so a stored cage cannot load with counts that
      // constructor would reject.
      if (UCount < 2 || VCount < 2 || WCount < 2)
        throw new ArgumentException("At least two points are required in each direction.");

      if (UCount > 8 || VCount > 8 || WCount > 8)
        throw new ArgumentException("At most eight points are allowed in each direction.");

      var points = reader.Point3dArray("Points");
      if (points is null || points.Length != UCount * VCount * WCount)
        throw new ArgumentException("Incorrect u,v,w point counts.");

      var counter = 0;
      _points = new Point3d[UCount * VCount][];
      // Points are stored flat with w varying fastest, matching the order Store writes them; 2x3x4
      // gives 24 points, with the points for column m at m*4 to m*4+3.
      for (int m = 0; m < UCount * VCount; m++)
      {
        _points[m] = new Point3d[WCount];
        for (int w = 0; w < WCount; w++)
        {
          _points[m][w] = points[counter++];
        }
      }

      _isoSliceW = new Point3d[UCount * VCount];
      _isoCurveV = new Point3d[VCount];
      _isoCurveU = new Point3d[UCount];
      _casteljau = new Point3d[Maths.Max(UCount, VCount, WCount)];
    }

    /// <summary>
    /// Writes this instance to a <see cref="IWriter"/>.
    /// </summary> 
    /// <param name="writer">The writer to serialize to.</param>
    public void Store(IWriter writer)
    {
      writer.Integer32("UCount", UCount);
      writer.Integer32("VCount", VCount);
      writer.Integer32("WCount", WCount);

      var points = new Point3d[UCount * VCount * WCount];
      var counter = 0;
      for (int m = 0; m < _points.Length; m++)
      {
        for (int n = 0; n < _points[m].Length; n++)
        {
          points[counter++] = _points[m][n];
        }
      }
      writer.Point3dArray("Points", points);
    }

    /// <summary>Serves as the default hash function.</summary>
    /// <returns>A hash code for the current instance.</returns>
    public override int GetHashCode()
    {
      // XOR of point hashes ignores order, so cages whose points differ only by position in the
      // grid hash alike; Equals still tells them apart.
      var hash = 0x11;
      for (int m = 0; m < _points.Length; m++)
      {
        for (int n = 0; n < WCount; n++)
        {
          hash ^= _points[m][n].GetHashCode();
        }
      }
      return hash;
    }

    /// <summary>Determines whether the specified object is equal to the current instance.</summary>
    /// <param name="obj">The specified object.</param>
    /// <returns>true if the specified object is equal to the current instance; otherwise, false.</returns>
    public override bool Equals(object obj) => obj is Cage cage && Equals(cage);

    /// <summary>Determines whether the current <see cref="Cage" /> is equal to the specified <see cref="Cage" />.</summary>
    /// <param name="other">The specified <see cref="Cage" />.</param>
    /// <returns>true if the current <see cref="Cage" /> is equal to the specified <see cref="Cage" />; otherwise, false.</returns>
    public bool Equals(Cage other)
    {
      if (ReferenceEquals(this, other))
        return true;

      if (other is null)
        return false;

      if (UCount != other.UCount)
        return false;

      if (VCount != other.VCount)
        return false;

      if (WCount != other.WCount)
        return false;

      for (int m = 0; m < UCount; m++)
      {
        for (int n = 0; n < VCount; n++)
        {
          for (int w = 0; w < WCount; w++)
          {
            if (!this[m, n, w].Equals(other[m, n, w]))
              return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Gets the u count.
    /// </summary>
    /// <value>
    /// The U count.
    /// </value>
    public int UCount { get; }

    /// <summary>
    /// Gets the v count.
    /// </summary>
    /// <value>
    /// The V count.
    /// </value>
    public int VCount { get; }

    /// <summary>
    /// Gets the w count.
    /// </summary>
    /// <value>
    /// The W count.
    /// </value>
    public int WCount { get; }

    /// <summary>
    /// Maps grid indices to a linear array index.
    /// </summary>
    private bool MapIndex(int u, int v, out int i)
    {
      // Only u and v are checked; an out of range w fails later as an array index error.
      if (u < 0 || u >= UCount || v < 0 || v >= VCount)
      {
        i = -1;
        return false;
      }

      // Example: with VCount 3, u 2 and v 1 map to 7.
      i = u * VCount + v;
      return true;
    }

    /// <summary>
    /// Gets the control point at the specified indices.
    /// </summary>
    /// <value>
    /// The control point.
    /// </value>
    public Point3d this[int u, int v, int w]
    {
      get
      {
        if (!MapIndex(u, v, out int index)) throw new IndexOutOfRangeException();
        return _points[index][w];
      }
    }

    /// <summary>
    /// Gets the surface area. Returns zero if the cage does not define a valid boundary.
    /// </summary>
    /// <value>
    /// The area.
    /// </value>
    public double Area
    {
      get
      {
        var area = _area;
        // The cache is written without a lock; concurrent first reads may each compute the value,
        // which gives the same result.
        if (area < 0)
        {
          var brep = ToBrep();
          // AreaMassProperties.Compute can return null for geometry it cannot measure.
          area = brep is not null ? AreaMassProperties.Compute(brep)?.Area ?? 0 : 0;
          _area = area;
        }

        return area;
      }
    }

    /// <summary>
    /// Gets the volume. Returns zero if the cage does not define a valid boundary.
    /// </summary>
    /// <value>
    /// The volume.
    /// </value>
    public double Volume
    {
      get
      {
        var volume = _volume;
        if (volume < 0)
        {
          var brep = ToBrep();
          volume = brep is not null ? VolumeMassProperties.Compute(brep)?.Volume ?? 0 : 0;
          _volume = volume;
        }

        return volume;
      }
    }

    /// <summary>
    /// Gets the bounding box.
    /// </summary>
    /// <value>
    /// The bounding box.
    /// </value>
    public BoundingBox BoundingBox
    {
      get
      {
        var box = _boundingBox;
        // BoundingBox.Unset is invalid, so the first read computes the box; a cage whose points
        // all fail validity would be recomputed on every read.
        if (!box.IsValid)
        {
          box = BoundingBox.Empty;

          foreach (var face in _points)
          {
            foreach (var pt in face)
            {
              box.Union(pt);
            }
          }

          _boundingBox = box;
        }

        return box;
      }
    }

    /// <summary>
    /// Gets a point along the grid.
    /// </summary>
    /// <param name="u">The u parameter.</param>
    /// <param name="v">The v parameter.</param>
    /// <param name="w">The w parameter.</param>
    /// <returns>
    /// The new point.
    /// </returns>
    public Point3d PointAt(double u, double v, double w)
    {
      // The lock keeps concurrent evaluations from overwriting each other's scratch buffers.
      lock (_isoSliceW)
      {
        // Collapse w first: each u,v column becomes one point, leaving a UCount by VCount grid,
        // then v and finally u are reduced the same way.
        for (int i = 0; i < UCount * VCount; i++)
        {
          _isoSliceW[i] = DeCasteljau(_points[i], w);
        }

        for (int i = 0; i < UCount; i++)
        {
          CreateIsoCurveV(i);
          _isoCurveU[i] = DeCasteljau(_isoCurveV, v);
        }

        return DeCasteljau(_isoCurveU, u);
      }
    }

    private void CreateIsoCurveV(int index)
    {
      for (int i = 0; i < VCount; i++)
      {
        _isoCurveV[i] = _isoSliceW[index * VCount + i];
      }
    }

    /// <summary>
    /// Parameters outside 0..1 extrapolate along the Bezier polynomial rather than clamping.
    /// </summary>
    private Point3d DeCasteljau(Point3d[] points, double t)
    {
      // Exact end parameters return the end point directly, skipping the blend and its rounding.
      if (t.Equals(0.0)) return points[0];
      if (t.Equals(1.0)) return points[points.Length - 1];

      Array.Copy(points, _casteljau, points.Length);

      var n = points.Length - 1;
      for (int k = 1; k <= n; k++)
      {
        for (int i = 0; i <= n - k; i++)
        {
          // Each pass replaces the first n-k+1 entries with linear blends of neighbours; after n
          // passes entry 0 is the curve point. For 3 points at t 0.5 the result is 0.25*P0 +
          // 0.5*P1 + 0.25*P2.
          _casteljau[i] = (1 - t) * _casteljau[i] + (0 + t) * _casteljau[i + 1];
        }
      }

      return _casteljau[0];
    }

    /// <summary>
    /// Creates a new NURBS curve from points in the u direction at a specific v and w parameter.
    /// </summary>
    /// <param name="v">The v parameter.</param>
    /// <param name="w">The w parameter.</param>
    /// <returns>The new NURBS curve.</returns>
    public NurbsCurve ToUCurve(int v, int w)
    {
      if (v < 0 || v >= VCount || w < 0 || w >= WCount)
        throw new ArgumentOutOfRangeException();

      var points = new Point3d[UCount];
      for (int i = 0; i < UCount; i++)
      {
        MapIndex(i, v, out int index);
        points[i] = _points[index][w];
      }

      return ToSingleSpanNurbs(points);
    }

    /// <summary>
    /// Creates a new NURBS curve from points in the v direction at a specific u and w parameter.
    /// </summary>
    /// <param name="u">The u parameter.</param>
    /// <param name="w">The w parameter.</param>
    /// <returns>The new NURBS curve.</returns>
    public NurbsCurve ToVCurve(int u, int w)
    {
      if (u < 0 || u >= UCount || w < 0 || w >= WCount)
        throw new ArgumentOutOfRangeException();

      var points = new Point3d[VCount];
      for (int i = 0; i < VCount; i++)
      {
        MapIndex(u, i, out int index);
        points[i] = _points[index][w];
      }

      return ToSingleSpanNurbs(points);
    }

    /// <summary>
    /// Creates a new NURBS curve from points in the w direction at a specific u and v parameter.
    /// </summary>
    /// <param name="u">The u parameter.</param>
    /// <param name="v">The v parameter.</param>
    /// <returns>The new NURBS curve.</returns>
    public NurbsCurve ToWCurve(int u, int v)
    {
      if (u < 0 || u >= UCount || v < 0 || v >= VCount)
        throw new ArgumentOutOfRangeException();

      var points = new Point3d[WCount];
      MapIndex(u, v, out int index);
      for (int i = 0; i < WCount; i++)
      {
        points[i] = _points[index][i];
      }

      return ToSingleSpanNurbs(points);
    }

    /// <summary>
    /// Creates a new single span NURBS curve.
    /// </summary>
    /// <param name="points">The points. Must have between 2 and 12 values.</param>
    /// <returns>The new NURBS curve.</returns>
    public static NurbsCurve ToSingleSpanNurbs(params Point3d[] points)
    {
      if (points.Length < 2 || points.Length > 12)
        throw new ArgumentException("Too few or too many control points for a single-span NURBS curve.");

      // Degree is one less than the point count, making a single Bezier span; with 8 points at
      // most here, degree 7.
      var curve = new NurbsCurve(points.Length - 1, points.Length);
      for (int i = 0; i < points.Length; i++)
      {
        curve.Points.SetPoint(i, points[i]);
      }

      // With as many points as degree plus one the uniform knots span one interval of length 1, so
      // the curve domain is 0 to 1, matching PointAt.
      curve.Knots.CreateUniformKnots(1.0);
      return curve;
    }

    /// <summary>
    /// Creates a new NURBS surface from a cage side.
    /// </summary>
    /// <param name="faceIndex">
    /// The index of the face to convert: 
    /// 0. WMin
    /// 1. UMin
    /// 2. VMin
    /// 3. UMax
    /// 4. VMax
    /// 5. WMax
    /// </param>
    /// <returns>A new NURBS surface.</returns>
    public NurbsSurface ToNurbsSurface(int faceIndex)
    {
      var points = GetFacePoints(faceIndex, out int s, out int t);

      // Degrees follow the point counts so each side is one Bezier patch agreeing with the lattice
      // edges; the clip bounds the degree to 1..11.
      var k = (s - 1).Clip(1, 11);
      var m = (t - 1).Clip(1, 11);

      return NurbsSurface.CreateFromPoints(points, s, t, k, m);
    }

    /// <summary>
    /// Gets one of the six cage faces as a list of points.
    /// </summary>
    /// <param name="faceIndex">
    /// 0. WMin
    /// 1. UMin
    /// 2. VMin
    /// 3. UMax
    /// 4. VMax
    /// 5. WMax
    /// </param>
    /// <param name="s">The side extent in the first face direction.</param>
    /// <param name="t">The side extent in the second face direction.</param>
    /// <returns>The points that define the face in order.</returns>
    private List<Point3d> GetFacePoints(
      int faceIndex, out int s, out int t)
    {
      switch (faceIndex)
      {
        case 0:
          s = UCount; t = VCount;
          return GetFacePoints((0, UCount - 1), (0, VCount - 1), (0, 0));
        case 1:
          s = VCount; t = WCount;
          return GetFacePoints((0, 0), (0, VCount - 1), (0, WCount - 1));
        case 2:
          s = UCount; t = WCount;
          return GetFacePoints((0, UCount - 1), (0, 0), (0, WCount - 1));
        case 3:
          s = VCount; t = WCount;
          return GetFacePoints((UCount - 1, UCount - 1), (0, VCount - 1), (0, WCount - 1));
        case 4:
          s = UCount; t = WCount;
          return GetFacePoints((0, UCount - 1), (VCount - 1, VCount - 1), (0, WCount - 1));
        case 5:
          s = UCount; t = VCount;
          return GetFacePoints((0, UCount - 1), (0, VCount - 1), (WCount - 1, WCount - 1));
      }

      throw new ArgumentOutOfRangeException(nameof(faceIndex), "Face index must be between 0 and 5.");
    }

    private List<Point3d> GetFacePoints(
      (int Min, int Max) U,
      (int Min, int Max) V,
      (int Min, int Max) W)
    {
      var points = new List<Point3d>();
      // u is outermost and w innermost, so each face lists its points with the second face
      // direction varying fastest, the order CreateFromPoints and SetAllVertices expect.
      for (int u = U.Min; u <= U.Max; u++)
      {
        for (int v = V.Min; v <= V.Max; v++)
        {
          for (int w = W.Min; w <= W.Max; w++)
          {
            MapIndex(u, v, out int index);
            points.Add(_points[index][w]);
          }
        }
      }
      return points;
    }

    /// <summary>
    /// Creates a new morph from source to target.
    /// </summary>
    /// <param name="source">The source.</param>
    public CageDeform ToMorph(Box source) => new CageDeform(source, this);

    /// <summary>
    /// Creates a new mesh.
    /// </summary>
    /// <returns>The new mesh.</returns>
    public Mesh ToMesh()
    {
      // Create a surface mesh from the six sides.
      var mesh = new Mesh();
      for (int i = 0; i < 6; ++i)
      {
        var side = GetFacePoints(i, out var s, out var t);
        // A plane mesh with s-1 by t-1 faces has s*t vertices, so the face points can replace its
        // vertices one to one.
        var m = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), s - 1, t - 1);
        m.Vertices.SetAllVertices(side);
        mesh.Append(m);
      }

      // Rebuild and unify normals.
      mesh.RebuildNormals();
      // The sides are built with mixed orientations; unifying makes adjacent faces agree.
      mesh.UnifyNormals();

      return mesh;
    }

    /// <summary>
    /// Creates a new Brep.
    /// </summary>
    /// <returns>The new Brep.</returns>
    public Brep ToBrep()
    {
      var brep = _brep;
      if (brep is null)
      {
        brep = new Brep();
        for (int i = 0; i < 6; ++i)
        {
          var side = ToNurbsSurface(i);
          if (side.IsValid)
          {
            // These three sides are reversed in the first direction so all six share one outward
            // orientation before joining.
            if (i == 0 || i == 1 || i == 4)
            {
              side = (NurbsSurface)side.Reverse(0);
            }

            brep.Append(side.ToBrep());
          }
        }

        // Sides are joined only where edges coincide within this tolerance; a degenerate lattice
        // may leave the Brep open, giving no meaningful volume.
        brep.JoinNakedEdges(1.0e-8);
        brep.Compact();
        _brep = brep;
      }
      return brep;
    }

    /// <summary>
    /// Transforms the cage by a <see cref="Transform"/>.
    /// </summary>
    /// <param name="matrix">The matrix.</param>
    /// <returns>A new transformed cage.</returns>
    public Cage Transform(Transform matrix)
    {
      var points = new Point3d[_points.Length][];
      for (int i = 0; i < _points.Length; i++)
      {
        points[i] = new Point3d[WCount];
        for (int n = 0; n < WCount; n++)
        {
          var pt = _points[i][n];
          pt.Transform(matrix);
          points[i][n] = pt;
        }
      }

      // The new cage revalidates counts and starts with empty caches.
      return new Cage(UCount, VCount, WCount, points);
    }

    /// <summary>
    /// Deforms the cage by a <see cref="SpaceMorph"/>,
    /// </summary>
    /// <param name="morph">The morph.</param>
    /// <returns>A new transformed cage.</returns>
    public Cage Deform(SpaceMorph morph)
    {
      var points = new Point3d[_points.Length][];
      for (int i = 0; i < _points.Length; i++)
      {
        points[i] = new Point3d[WCount];
        for (int n = 0; n < WCount; n++)
        {
          // MorphPoint is applied to control points only, so the resulting lattice approximates
          // rather than exactly follows a non-linear morph.
          points[i][n] = morph.MorphPoint(_points[i][n]);
        }
      }

      return new Cage(UCount, VCount, WCount, points);
    }
  }
}
