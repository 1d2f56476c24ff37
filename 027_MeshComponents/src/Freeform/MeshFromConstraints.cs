/*
 * Tesselates points in a plane, subject to optional boundary, hole and edge constraints, and
 * returns a mesh in 3D. Process first collects the constraints, because point constraints append
 * extra points to the input twig. It then flattens the valid points into p3 and fits a plane if
 * none was given. Next it projects the points into that plane, merging near-duplicates in 2D. The
 * two index maps, twig to p3 and p3 to 2D, are composed so that constraint indices, which refer to
 * twig positions, can be turned into 2D index pairs. After the 2D tesselation, each vertex gets
 * back its out-of-plane height and the mesh is moved from WorldXY into the plane.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.UI;

using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;

using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Geometry.SpatialTree;
using static Grasshopper2.Maths;

namespace MeshComponents.Freeform
{
  [IoId("00000000-B8DF-4D84-A931-4FAB6CF5C73C")]
  [Author("ObleDor")]
  public sealed class MeshFromConstraints : Component, IPinCushion
  {
    public MeshFromConstraints()
      : base(new Nomen("Mesh From Constraints", "Construct a constrained tesselation out of points and optional boundaries.", "Mesh", "Freeform", 4, Rank.Normal))
    { }

    public MeshFromConstraints(IReader reader) : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Pt", "Points to tesselate.", Access.Twig, Requirement.MayBeMissing).Set(new Point3d[]
      {
       new Point3d(0, 0, 0),
       new Point3d(1, 0, 0),
       new Point3d(2, 0, 0),
       new Point3d(0, 1, 0),
       new Point3d(1.25, 1.1, 0),
       new Point3d(2, 1, 0),
       new Point3d(0, 2, 0),
       new Point3d(1, 2, 0),
       new Point3d(2, 2, 0)
      });
      inputs.AddPlane("Plane", "Pl", "Optional override for tesselation plane. If omitted, the best fit plane is used.", Access.Item, Requirement.MayBeMissing);
      inputs.AddBoolean("Balance", "Bl", "Insert additional vertices to balance the output mesh.", ("Balance", "Add vertices to break extreme facets into nicer ones."), ("Strict", "Do not add any unspecified vertices."), Access.Item).Set(new bool[1]);
      inputs.AddTuple("Constraints", "Cs", "Optional tesselation constraints such as boundaries, holes and hard edges. These must be created using dedicated components.", Access.Twig, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Tesselated mesh.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      // Only the absolute tolerance pin is offered, and GetTolerance reads it during the solve.
      get { yield return AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> twig);
      access.GetItem(1, out Plane plane );
      access.GetItem(2, out bool balance);
      access.GetTolerance(out double tol);

      // An empty twig stands in for missing points so that later LeafCount and ItemCount calls
      // work. Only constraints that supply their own points can then reach the three-point
      // minimum.
      twig = twig ?? Garden.TwigEmpty<Point3d>();

      //Constraints may add more points, so they need to be determined here.
      var limits = HarvestLimits(access, ref twig);


      //Compute best fit plane.
      HarvestPoints(access, twig, out var p3, out var map3);
      // This count is taken after null and invalid points are dropped but before 2D merging.
      if (p3.Length < 3)
      {
        access.AddError("Insufficient Points", "At least three points are required for a tesselation.");
        return;
      }
      // An invalid plane means none was supplied, so a best-fit plane is used. If fitting fails,
      // HarvestPlane has already reported an error.
      if (!plane.IsValid)
      {
        plane = HarvestPlane(access, p3);
        if (!plane.IsValid) return;
      }


      //Project into plane for Tesselation.
      ProjectPoints(access, plane, p3, out var p2, out var map2, out var e2);
      // The result maps each twig position straight to a 2D point index, or to a negative value
      // for a dropped point.
      var map = MultiplyMaps(map3, map2);

      ConvertLimits(access, limits, map, out var outer, out var inner, out var edges);

      // The tesselator receives a tenth of the document tolerance. The single Balance flag is
      // passed for both boolean arguments.
      var mesh = Tesselation.Tesselate(p2.ToArray(), outer.ToArray(), inner.ToArray(), edges.ToArray(), balance, balance, 0.1 * tol, out var shortTitle, out var shortDesc);
      if (mesh == null)
      {
        access.AddError(shortTitle, shortDesc);
        return;
      }

      //Create 3D mesh by expanding the 2D mesh back into 3D.
      ExtrudeMesh(mesh, p2, e2);
      // The tesselation is built in WorldXY coordinates, so the plane-to-plane transform puts it
      // back in the fitting or supplied plane.
      mesh.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));

      access.SetItem(0, mesh);
    }


    #region Solver

    /// <summary>
    /// Collects the usable points into p3 and records, for every twig leaf, the index each one
    /// received in p3, or -1 for a null or invalid point. For example, leaves [A, null, B] give idx
    /// [0,-1,1] and p3 [A,B]. Dropped points keep their slot, so constraint indices still refer to
    /// the original twig positions.
    /// </summary>
    private static void HarvestPoints(IDataAccess access, Twig<Point3d> twig, out Point3d[] p3, out int[] idx)
    {
      //Pre-allocate.
      p3 = new Point3d[twig.ItemCount];

      //Index (flatten) and remove duplicates and null entries.
      idx = new int[twig.LeafCount];
      int count = 0;
      for (int i = 0; i < twig.LeafCount; i++)
      {
        idx[i] = -1;
        if (twig.NullAt(i))
        {
          access.AddWarning("Null Point", "Null points are ignored during the tesselation but they still affect constraint indexing.");
          continue;
        }

        var p = twig.ItemAt(i);
        if (!p.IsValid)
        {
          access.AddWarning("Invalid Point", "Invalid points are ignored during the tesselation but they still affect constraint indexing.");
          continue;
        }

        idx[i] = count;
        p3[count] = p;
        count++;
      }

      // p3 is trimmed to the number of points actually kept.
      Array.Resize(ref p3, count);
    }

    /// <summary>
    /// Converts each tuple in input 3 into a TesselationLimit and returns only the ones that pass.
    /// A non-null limit whose conversion produced an error is still used after its warning. An
    /// index constraint is discarded if any index is negative, past the original leaf count, or
    /// refers to a null or invalid point. A point constraint appends its valid points to the twig,
    /// which is passed by ref so the caller sees the longer twig, and is rebuilt as an index
    /// constraint over the new positions.
    /// </summary>
    private static TesselationLimit[] HarvestLimits(IDataAccess access, ref Twig<Point3d> p3)
    {
      access.GetTwig(3, out Twig<NTuple> tw);
      if (tw == null || tw.ItemCount == 0) return new TesselationLimit[0];


      var limits = new TesselationLimit[tw.ItemCount];
      // Because count is read once here, an index constraint can never refer to points appended by
      // a point constraint, even one processed earlier.
      var count = p3.LeafCount; //This may expand due to point constraints.
      int j = 0;
      foreach (var tuple in tw.NonNullItems)
      {
        var limit = TesselationLimit.TryConvert(tuple, out var error);
        if (!string.IsNullOrWhiteSpace(error))
        {
          access.AddWarning("Invalid Constraint", error);
        }
        if (limit == null) continue;

        //Validate indices (breaks with point constraints).
        if (limit.Indices != null)
        {
          foreach (var ix in limit.Indices)
          {
            if (ix < 0)
            {
              access.AddWarning("Invalid Constraint Index", "Indices in tesselation constraints may not be negative.");
              limit = null;
              break;
            }
            if (ix >= count)
            {
              access.AddWarning("Invalid Constraint Index", "Indices in tesselation constraints may not exceed the number of points.");
              limit = null;
              break;
            }
            if (p3.NullAt(ix))
            {
              access.AddWarning("Invalid Constraint", "Indices in tesselation constraints may not refer to null entries.");
              limit = null;
              break;
            }
            if (!p3.ItemAt(ix).IsValid)
            {
              access.AddWarning("Invalid Constraint", "Indices in tesselation constraints may not refer to invalid entries.");
              limit = null;
              break;
            }
          }
        }
        //If point constraint, expand input twig and edit indices.
        else if (limit.Points != null)
        {
          // Invalid points are dropped before appending, so the new indices cover only the points
          // that are actually added.
          var points = limit.Points.RemoveAll(p => !p.IsValid);
          int i0 = p3.LeafCount;
          int[] indices = Grasshopper2.Extensions.IntegerExtensionMethods.ArrayTo(i0, i0 + points.Length);
          p3 = p3.AddRange(points);
          limit = new TesselationLimit(limit.Type, indices);
        }

        if (limit == null) continue;
        limits[j++] = limit;
      }

      // j counts only the limits that were kept, so the array is trimmed to them.
      Array.Resize(ref limits, j);
      return limits;
    }

    private static Plane HarvestPlane(IDataAccess access, Point3d[] points)
    {
      // On failure, Plane.Unset is returned, and Process stops when it sees the invalid plane.
      if (Plane.FitPlaneToPoints(points, out var plane) == PlaneFitResult.Failure)
      {
        access.AddError("Invalid Points", "No valid plane could be fitted through all points and constraints.");
        return Plane.Unset;
      }

      return plane;
    }

    /// <summary>
    /// Moves each p3 point into WorldXY coordinates of the plane and keeps its X and Y in a spatial
    /// tree. Points within tolerance of an existing 2D point are merged. i3 maps each p3 index to
    /// its 2D index, and e2 stores the Z height for each kept 2D point.
    /// </summary>
    private static void ProjectPoints(IDataAccess access, Plane plane, Point3d[] p3, out SpatialTree<Point2d> p2, out int[] i3, out double[] e2)
    {
      access.GetITwig(0, out var points);
      // The duplicate warning is limited to indices below the input's own leaf count, so merges
      // among points appended from constraints stay silent.
      var originalCount = points?.LeafCount ?? 0;

      access.GetTolerance(out double tol);

      //Align and project points.
      i3 = new int[p3.Length];
      e2 = new double[p3.Length];
      // cf supplies the tree's coordinates, with z set to zero.
      p2 = new SpatialTree<Point2d>(cf);
      var t = Transform.PlaneToPlane(plane, Plane.WorldXY);
      int count = 0;
      for (int i = 0; i < p3.Length; i++)
      {
        access.Solution.Token.ThrowIfCancellationRequested();

        var p = p3[i];
        p.Transform(t);

        //Find near duplicates in 2D.
        var q = new Point2d(p.X, p.Y);
        // A non-negative result is an existing 2D point within tol. The new point reuses that
        // index, and its height is discarded, so the first point's Z wins.
        var c = p2.NearestItem(q, 0, tol);
        if (c >= 0)
        {
          if (i < originalCount)
          {
            access.AddWarning("Duplicate Point", "The point input data contains coincident points.");
          }
          i3[i] = c;
          // Each merge removes one unused slot, so e2 ends with exactly one entry per kept 2D
          // point.
          e2 = e2.RemoveAt(count);
          continue;
        }

        i3[i] = count;
        p2.Add(q);
        e2[count] = p.Z;
        count++;
      }
    }

    /// <summary>
    /// Maps each constraint's twig indices to 2D indices and splits the consecutive index pairs
    /// into outer, inner and edge lists. Edge constraints stay open. Boundary and hole constraints
    /// are closed if needed. For example, outer [0,1,2] gives (0,1) and (1,2), and then (2,0) with
    /// a warning.
    /// </summary>
    private static void ConvertLimits(IDataAccess access, TesselationLimit[] limits, int[] map, out List<IndexPair> outer, out List<IndexPair> inner, out List<IndexPair> edges)
    {
      outer = new List<IndexPair>();
      inner = new List<IndexPair>();
      edges = new List<IndexPair>();

      foreach (var limit in limits)
      {
        //Apply point map to indices.
        var inds = limit.Indices.Convert(i => map[i]);

        //Check for null entries, e.g. indices pointing to degenerate points.
        if (inds.TrueForSome(i => i < 0))
        {
          // A negative mapped index means the constraint touches a point that was dropped, so the
          // whole constraint is skipped.
          access.AddError("Invalid Constraint", "A constraint indexes an invalid or null point.");
          continue;
        }

        var index = new List<IndexPair>(inds.Length);
        for (int j = 0; j < inds.Length - 1; j++)
        {
          index.Add(new IndexPair(inds[j], inds[j + 1]));
        }


        if (limit.Type == LimitType.Edges)
        {
          edges.AddRange(index);
          continue;
        }

        //Validate closedness.
        if (inds[0] != inds.Last())
        {
          access.AddWarning("Open Boundary", "A boundary or hole constraint had to be closed automatically.");
          index.Add(new IndexPair(inds.Last(), inds[0]));
        }

        if (limit.Type == LimitType.Outer)
        {
          outer.AddRange(index);
        }
        else
        {
          inner.AddRange(index);
        }
      }
    }

    /// <summary>
    /// Composes two index maps and passes negative entries through unchanged. For example, twigToP3
    /// [0,-1,1] with p3ToP2 [0,0] gives [0,-1,0], where two twig points were merged in 2D.
    /// </summary>
    private static int[] MultiplyMaps(int[] twigToP3, int[] p3ToP2)
    {
      var maps = new int[twigToP3.Length];
      for (int i = 0; i < twigToP3.Length; i++)
      {
        int m = twigToP3[i];
        if (m<0)
        {
          maps[i] = m;
          continue;
        }
        maps[i] = p3ToP2[m];
      }
      return maps;
    }

    /// <summary>
    /// Gives each vertex of the 2D mesh the height of its nearest projected point. Vertices for
    /// which the lookup returns a negative index are given an inverse-distance weighted average of
    /// the heights of their connected, already-lifted neighbours. For example, neighbours at 2D
    /// distances 1 and 2 with Z values 0 and 3 have weights 1 and 0.5, which gives (0 + 1.5) / 1.5
    /// = 1.
    /// </summary>
    private static void ExtrudeMesh(Mesh mesh, SpatialTree<Point2d> p2, double[] e2)
    {
      mesh.Vertices.UseDoublePrecisionVertices = true;
      var expand = new HashSet<int>();
      for (int i = 0; i < mesh.Vertices.Count; i++)
      {
        //Lift 2D mesh point to 3D.
        var p = mesh.Vertices.Point3dAt(i);
        int ix = p2.NearestItem(p.To2d()); 
        if (ix < 0)
        {
          //Mark for expansion.
          expand.Add(i);
          continue;
        }

        p.Z = e2[ix];
        mesh.Vertices.SetVertex(i, p);
      }

      foreach (var i in expand)
      {
        var p = mesh.Vertices.Point3dAt(i);
        var ix = mesh.Vertices.GetConnectedVertices(i);
        double sn = 0;
        double sd = 0;
        foreach(var j in ix)
        {
          // Only neighbours lifted in the first pass contribute, so expanded vertices never read
          // one another's unfinished heights.
          if (expand.Contains(j)) continue;
          var q = mesh.Vertices.Point3dAt(j);
          var dx = q.X - p.X;
          var dy = q.Y - p.Y;
          var d = Math.Sqrt(dx * dx + dy * dy);
          var w = 1.0 / d;
          sd += w;
          sn += w * q.Z;
        }
        p.Z = sn / sd;
        mesh.Vertices.SetVertex(i, p);
      }

      // Normals are rebuilt because every vertex height may have changed.
      mesh.RebuildNormals();
    }
    /// <summary>
    /// The coordinate function for the 2D spatial tree places every point at z = 0.
    /// </summary>
    internal static void cf(Point2d point, out double x, out double y, out double z)
    {
      x = point.X;
      y = point.Y;
      z = 0;
    }
    #endregion
  }
}
