/*
 * Probes SubD meshing for a concurrency problem. It builds a curved quad-grid SubD and meshes it
 * once serially from an emptied cache to get a reference vertex count, face count and hash. It
 * then runs the requested number of parallel iterations, all calling Mesh.CreateFromSubD on the
 * same SubD instance, optionally clearing its evaluation cache first each time. Each result is
 * classified as invalid (null, not valid, or empty) or divergent (differs from the reference), and
 * exceptions are collected. The outputs are the three counts plus a one-line report.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Components.Standard
{
  /// <summary>
  /// Stress-tests the surface-mesh cache race in Rhino.Geometry.SubD
  /// (RH-96821). Builds a curved N x N surface
  /// SubD, fans out T Parallel.For iterations that each call
  /// Mesh.CreateFromSubD on the SAME SubD instance, and counts how many
  /// errors / exceptions / divergent meshes result.
  /// </summary>
  [IoId("00000000-9682-1000-0000-000000000001")]
  [Author("Robin")]
  public sealed class SubDRaceProbe : Component
  {
    public SubDRaceProbe(IReader reader) : base(reader) { }

    public SubDRaceProbe()
      : base(new Nomen(
        "SubD Race Probe",
        "Stress test for the surface-mesh cache race in ON_SubD. RH-96821.",
        "Surface",
        "SubD",
        1,
        rank: Rank.Hidden))
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Cells",     "C", "Grid cells per side of the SubD (16 is a good default; bigger = wider race window).", Access.Item, Requirement.MustExist).Set(new[] { 16 });
      inputs.AddInteger("Threads",   "T", "Number of parallel Mesh.CreateFromSubD calls to race on the shared SubD.", Access.Item, Requirement.MustExist).Set(new[] { 256 });
      inputs.AddBoolean("Clear per iteration", "Cl", "If true, ClearEvaluationCache() is called at the top of every thread's iteration so the cache-empty race window is re-opened on every call.", Access.Item, Requirement.MustExist).Set(new[] { true });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Divergent count", "D", "Number of parallel calls whose resulting mesh's (vertex-count, face-count, vertex-position-hash) differed from a single-threaded baseline. Non-zero = race caught.", Access.Item);
      outputs.AddInteger("Invalid count",   "I", "Number of parallel calls that returned a null mesh, an IsValid==false mesh, or a mesh with zero vertices / faces.", Access.Item);
      outputs.AddInteger("Exception count", "X", "Number of parallel calls that threw an exception.", Access.Item);
      outputs.AddText   ("Report",          "R", "Human-readable summary line.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out int cells);
      access.GetItem(1, out int threads);
      access.GetItem(2, out bool clearPerIter);
      // After the non-negative rectification, floors of 2 cells and 1 thread apply. For example,
      // Cells = 0 becomes a 2 x 2 grid and Threads = 0 runs a single call.
      access.RectifyNonNegative(ref cells, "Cells");
      access.RectifyNonNegative(ref threads, "Threads");
      if (cells   < 2) cells   = 2;
      if (threads < 1) threads = 1;

      SubD? subd;
      try { subd = MakeCurvedGridSubD(cells); }
      catch (Exception ex)
      {
        access.AddError("SubD construction failed", ex.Message);
        return;
      }
      if (subd is null)
      {
        access.AddError("SubD construction failed", "SubD.CreateFromMesh returned null.");
        return;
      }

      // The baseline is meshed serially from an emptied cache, so it reflects a full evaluation
      // with no other calls running at the same time.
      subd.ClearEvaluationCache();
      Mesh? baseline;
      try
      {
        baseline = Mesh.CreateFromSubD(subd);
      }
      catch (Exception ex)
      {
        access.AddError("Baseline failed", ex.GetType().Name + ": " + ex.Message);
        return;
      }
      if (baseline is null)
      {
        access.AddError("Baseline null", "Serial Mesh.CreateFromSubD returned null.");
        return;
      }
      int baseVerts = baseline.Vertices.Count;
      int baseFaces = baseline.Faces.Count;
      // These three values are the reference that every parallel result is compared against.
      long baseHash = HashMesh(baseline);

      // Re-clear before the parallel pass so the cache is empty at launch.
      subd.ClearEvaluationCache();

      // Each iteration writes only its own slot, so the array needs no locking. A slot stays null
      // when its call threw, so the scan below counts that call as invalid as well as in the
      // exception count.
      var meshes = new Mesh?[threads];
      var exceptions = new ConcurrentBag<(int idx, Exception ex)>();

      // Every iteration uses the same subd instance; sharing it between threads is what the probe
      // exercises.
      System.Threading.Tasks.Parallel.For(0, threads, i =>
      {
        try
        {
          if (clearPerIter)
          {
            // Clearing here, while other iterations may be meshing, keeps reopening the
            // empty-cache window rather than only the first calls seeing it.
            subd.ClearEvaluationCache();
          }
          meshes[i] = Mesh.CreateFromSubD(subd);
        }
        catch (Exception ex)
        {
          exceptions.Add((i, ex));
        }
      });

      int invalidCount = 0;
      int divergentCount = 0;
      for (int i = 0; i < threads; i++)
      {
        var m = meshes[i];
        // Invalid results are counted and skipped first, so no mesh is counted as both invalid and
        // divergent.
        if (m is null || !m.IsValid || m.Vertices.Count == 0 || m.Faces.Count == 0)
        {
          invalidCount++;
          continue;
        }
        // Counts are compared before hashing, and the || stops at the first mismatch, so meshes of
        // a different size skip the full hash.
        if (m.Vertices.Count != baseVerts ||
            m.Faces.Count    != baseFaces ||
            HashMesh(m)      != baseHash)
        {
          divergentCount++;
        }
      }

      var sb = new StringBuilder();
      sb.Append("SubD race probe: ")
        .Append(cells).Append("x").Append(cells).Append(" grid, ")
        .Append(threads).Append(" threads, ")
        .Append("clearPerIter=").Append(clearPerIter).Append(". ")
        .Append("Divergent=").Append(divergentCount).Append(" / ")
        .Append("Invalid=").Append(invalidCount).Append(" / ")
        .Append("Exceptions=").Append(exceptions.Count).Append(".");
      // Any non-zero count marks the run as a race observed.
      if (divergentCount > 0 || invalidCount > 0 || exceptions.Count > 0)
      {
        sb.Append(" RACE OBSERVED.");
      }
      else
      {
        sb.Append(" no race observed this run.");
      }

      // The output order matches AddOutputs: divergent, invalid and exception counts, then the
      // report.
      access.SetItem(0, divergentCount);
      access.SetItem(1, invalidCount);
      access.SetItem(2, exceptions.Count);
      access.SetItem(3, sb.ToString());
    }

    /// <summary>
    /// Build a curved quad grid spanning 10 x 10 units
    /// (z = 0.6 sin(k1 x) cos(k2 y) + 1.2 exp(-((x-5)^2 + (y-5)^2)/6))
    /// and convert it into a SubD.
    /// </summary>
    private static SubD? MakeCurvedGridSubD(int cells)
    {
      // Vertices are stored row by row at index j * verts + i. Each face takes its corners (i,j),
      // (i+1,j), (i+1,j+1), (i,j+1), which run counter-clockwise seen from +Z. Example for cells =
      // 2: verts = 3 and the first face is 0, 1, 4, 3.
      var mesh = new Mesh();
      // For cells = 16 this gives 17 vertices per side (289 in total), a spacing of 0.625 and 256
      // quad faces.
      int verts = cells + 1;
      double dx = 10.0 / cells;
      // k1 gives the sine a period of 5 units in x and k2 gives the cosine a period of 10/3 units
      // in y, so the 10-unit grid holds two and three waves.
      double k1 = 2.0 * Math.PI / 5.0;
      double k2 = 3.0 * Math.PI / 5.0;
      for (int j = 0; j < verts; j++)
      {
        for (int i = 0; i < verts; i++)
        {
          double x = i * dx;
          double y = j * dx;
          double z = 0.6 * Math.Sin(k1 * x) * Math.Cos(k2 * y);
          double dx5 = x - 5.0;
          double dy5 = y - 5.0;
          // A Gaussian bump peaking at 1.2 over the centre (5, 5) adds curvature that does not
          // repeat across the grid.
          z += 1.2 * Math.Exp(-(dx5 * dx5 + dy5 * dy5) / 6.0);
          mesh.Vertices.Add(x, y, z);
        }
      }
      for (int j = 0; j < cells; j++)
      {
        for (int i = 0; i < cells; i++)
        {
          int a = j * verts + i;
          int b = a + 1;
          int c = a + 1 + verts;
          int d = a + verts;
          mesh.Faces.AddFace(a, b, c, d);
        }
      }
      mesh.Normals.ComputeNormals();
      return SubD.CreateFromMesh(mesh);
    }

    /// <summary>
    /// Running polynomial hash of vertex coordinates + face indices.
    /// Order-stable; collisions are improbable for mesh-comparison
    /// purposes.
    /// </summary>
    private static long HashMesh(Mesh m)
    {
      // Each step multiplies by 31 and adds the next value, so the hash depends on order: swapping
      // two vertices or two face indices changes it.
      long h = 17;
      h = h * 31 + m.Vertices.Count;
      h = h * 31 + m.Faces.Count;
      for (int i = 0; i < m.Vertices.Count; i++)
      {
        Point3f p = m.Vertices[i];
        // Each float coordinate is widened to double and hashed by its exact bit pattern, so a
        // one-bit difference in any vertex position changes the hash.
        h = h * 31 + BitConverter.DoubleToInt64Bits(p.X);
        h = h * 31 + BitConverter.DoubleToInt64Bits(p.Y);
        h = h * 31 + BitConverter.DoubleToInt64Bits(p.Z);
      }
      for (int i = 0; i < m.Faces.Count; i++)
      {
        MeshFace f = m.Faces[i];
        h = h * 31 + f.A;
        h = h * 31 + f.B;
        h = h * 31 + f.C;
        h = h * 31 + f.D;
      }
      return h;
    }
  }
}
