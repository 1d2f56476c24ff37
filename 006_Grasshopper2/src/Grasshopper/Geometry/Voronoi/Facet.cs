using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;

namespace Grasshopper.Geometry.Voronoi
{
  public class Facet
  {
    private readonly Plane _plane;
    private readonly Point3d[] _vertices;

    public Facet(Point3d origin, IEnumerable<Point3d> vertices)
    {
      // Throws for fewer than three distinct, non-collinear points.
      if (Plane.FitPlaneToPoints(vertices, out _plane) != PlaneFitResult.Success)
        throw new ArgumentException("vertices must be co-planar, but not co-linear.");
      _plane.Origin = origin;
      _vertices = vertices.ToArray();
      Centroid = ComputeCentre(_vertices);
      // Radius is measured from the given origin, not the centroid.
      Radius = ComputeRadius(origin, _vertices);
    }

    /// <remarks>
    /// Faster specialisation of the above constructor. Used when the origin and vertices are know to be co-planar.
    /// </remarks>
    private Facet(Plane plane, Point3d[] vertices)
    {
      _plane = plane;
      _vertices = vertices;
      Centroid = ComputeCentre(_vertices);
      Radius = ComputeRadius(_plane.Origin, _vertices);
    }

    /// <summary>
    /// Largest origin-to-vertex distance; the square root is taken only once, at the end.
    /// </summary>
    private static double ComputeRadius(Point3d origin, Point3d[] vertices)
    {
      var maxMag2 = 0.0;
      for (var i = vertices.Length - 1; i >= 0; i--)
      {
        var vertex = vertices[i];
        var dx = origin.X - vertex.X;
        var dy = origin.Y - vertex.Y;
        var dz = origin.Z - vertex.Z;
        var mag2 = dx * dx + dy * dy + dz * dz;
        maxMag2 = Math.Max(maxMag2, mag2);
      }
      return Math.Sqrt(maxMag2);
    }

    /// <summary>
    /// Perimeter-weighted centre of the edges, not the area centroid; e.g. edges of length 1 and 3
    /// weigh their midpoints 1:3.
    /// </summary>
    private static Point3d ComputeCentre(Point3d[] vertices)
    {
      var dirSum = 0.0; // Could calculate reciprocal here to reduce the number of divisions required, however testing with an auto-generated voronoi mesh has shown numerical error being introduced as a result of doing this, so don't try it... The robustness is higher if this stays the way it is. 
      var result = Point3d.Origin;
      for (var i = 0; i < vertices.Length; i++)
      {
        var al = i;
        var bl = (i + 1) % vertices.Length;
        var a = vertices[al];
        var b = vertices[bl];
        var midpoint = 0.5 * (a + b);
        var dir = a.DistanceTo(b);
        result += midpoint * dir;
        dirSum += dir;
      }
      result /= dirSum;
      return result;
    }

    public Plane Plane => _plane;

    public Point3d Origin => _plane.Origin;

    public Point3d Centroid { get; }

    public double Radius { get; }

    public Point3d[] Vertices => _vertices.Duplicate();

    public Polyline ToPolyline()
    {
      // One extra slot for the closing vertex.
      var polyline = new Polyline(_vertices.Length + 1);
      polyline.AddRange(_vertices);
      polyline.Add(_vertices[0]); // Continue around to the beginning.
      return polyline;
    }

    /// <remarks>
    /// Creates a new mesh which is a simple fan from the origin to all vertices.
    /// </remarks>
    public Mesh ToMesh(bool includeOrigin)
    {
      // Bounce this request out, this simplifies the main method.
      if (!includeOrigin)
        return Mesh.CreateFromClosedPolyline(ToPolyline());

      // Setup.
      var mesh = new Mesh();

      // Build vertices list.
      var vertices = new Point3d[_vertices.Length + 1];
      vertices[0] = _plane.Origin;
      Array.Copy(_vertices, 0, vertices, 1, _vertices.Length);
      mesh.Vertices.AddVertices(vertices);

      // Build faces list.
      var faces = new MeshFace[_vertices.Length];  // Two vertices from outside.
      // Fan triangles from the origin at index 0; the last one wraps back to vertex 1.
      for (var i = 0; i < _vertices.Length; i++)
      {
        var v1 = i + 1;
        var v2 = i + 2;
        if (v2 >= vertices.Length)
          v2 = 1;
        faces[i] = new MeshFace(0, v1, v2);
      }
      mesh.Faces.AddFaces(faces);

      // Post-process.
      mesh.Normals.ComputeNormals();

      return mesh;
    }

    public Facet Clean(double tolerance)
    {
      // Shortcut if the whole cell is a point.
      if (2 * Radius < tolerance)
        return null;

      // Build clean list.
      var n = _vertices.Length;
      var merge = new HashSet<int>();
      for (var i = 0; i < n; i++)
      {
        var a = _vertices[i];
        // Scans forward around the ring; near vertices are assumed consecutive.
        for (var j = 1; j < n; j++)
        {
          // Once you reach a vertex which is far enough away from the current test vertex, it's not worth testing any of the others.
          var ci = (i + j) % n;
          var b = _vertices[ci];
          if (a.DistanceTo(b) > tolerance)
            break;
          // Adds only the later vertex, keeping i, so at least one of each cluster survives.
          merge.Add(ci);
        } // Exit: found all vertices which are near i.
      } // Exit: finished looping all vertices.

      // Check cleanup was required.
      if (merge.Count == 0)
        return this;

      // Check degeneration.
      if (n - merge.Count < 3)
        return null;

      // Build cleaned list.
      var _verts = new List<Point3d>(n);
      for (var i = 0; i < _vertices.Length; i++)
      {
        if (merge.Contains(i))
          continue;
        _verts.Add(_vertices[i]);
      }

      // Create cleaned solution.
      return new Facet(_plane, _verts.ToArray());
    }
  }
}
