/*
 * Computes a 3D Voronoi diagram for one twig of seed points through DelaunayVoronoi3d.Compute,
 * outputting cells as meshes and edges as lines, and requests only the outputs currently visible.
 * An optional, possibly rotated box is handled by mapping the seeds into the box's own plane
 * coordinates, computing against an axis-aligned bound there, and mapping every result back. Cell
 * i stays paired with seed i and with that seed's metadata.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.Delaunay3d;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace MeshComponents
{
  /// <summary>
  /// Represents a component that computes the volumetric Voronoi diagram for a set of 3D points.
  /// </summary>
  [IoId("00000000-2A8F-46F6-8F7A-E9D92B7C530F")]
  [Author("SamK")]
  public sealed class Voronoi3d : ModularComponent, IPinCushion
  {
    public Voronoi3d()
      : base(new Nomen("Voronoi 3D", "Compute the volumetric Voronoi diagram for a set of points.", "Mesh", "Freeform", 0x5, Rank.Normal, null))
    {
    }

    public Voronoi3d(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      // The default seeds are ten random points with x and y in -5 to 5 and z in 0 to 10, drawn
      // when the inputs are registered.
      Point3d[] before_data = new Point3d[10];
      Random rng = RandomEngine.Default.CreateInstance();
      for (int i = 0; i < before_data.Length; i++)
      {
        before_data[i] = new Point3d(rng.NextDouble(-5, 5), rng.NextDouble(-5, 5), rng.NextDouble(0, 10));
      }

      inputs.RegularAdder.AddPoint("Points", "Pt", "Cell seed points for the volumetric Voronoi diagram.", Access.Twig, Requirement.MustExist).Set(before_data);

      inputs.RegularAdder.AddBox("Boundary", "Bn", "Optional bounding box. If omitted, a bounding box is computed from the input points.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      outputs.AddMesh("Voronoi Cells", "Vc", "Voronoi cells as mesh polyhedra.", "Cell Meshes", OpenColor.Red6, Access.Twig);
      outputs.AddLine("Voronoi Edges", "Ve", "Voronoi edges.", "Edge Lines", OpenColor.Lime6, Access.Twig);
    }

    /// <summary>
    /// Declares the absolute tolerance pin as supported. Process reads it through GetTolerance and
    /// falls back to 1e-6 when no value is returned.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }
    
    protected override void Process(IDataAccess access)
    {
      // Get input Twig
      access.GetTwig(0, out Twig<Point3d> pointTwig);
      // if empty Points input, return
      if (pointTwig.ItemCount == 0) return;

      // Optional bounding box
      BoundingBox? bnd_box = null;

      // Both transforms stay identity when no boundary is given, so seeds and results pass through
      // unchanged.
      var boxMapToXY = Transform.Identity;
      var boxMapToBox = Transform.Identity;


      if (access.GetItem(1, out Box bnd))
      {
        // Rotations complicate things; calculate boundary to world XY for computation, 
        // then apply transform back onto world XY boundary box to map
        boxMapToBox = Transform.PlaneToPlane(Plane.WorldXY, bnd.Plane);
        boxMapToXY = Transform.PlaneToPlane(bnd.Plane, Plane.WorldXY);

        // The box's intervals are in its own plane coordinates, so once the seeds are mapped by
        // boxMapToXY, those intervals form an axis-aligned world box. For example, a box rotated
        // 45 degrees with an X interval of -1 to 1 becomes a world box spanning -1 to 1 in X.
        bnd_box = new BoundingBox(bnd.X.Min, bnd.Y.Min, bnd.Z.Min, bnd.X.Max, bnd.Y.Max, bnd.Z.Max);
      }
      
      List<Point3d> timed = new List<Point3d>(pointTwig.LeafCount);
      List<MetaData> recordedMetas = new List<MetaData>(pointTwig.LeafCount);
      for (int i = 0; i < pointTwig.LeafCount; i++)
      {
        var pointsPear = pointTwig[i];
        // The NaN placeholder and the null metadata keep list positions equal to leaf indices, so
        // results can be matched back to seeds by index.
        if (pointsPear is null || !pointsPear.Item.IsValid)
        {
          // Invalid point, need to put in a garbage point to stop indexing
          timed.Add(new Point3d(double.NaN, 0, 0));
          recordedMetas.Add(null);

          continue;
        }
        timed.Add(boxMapToXY * pointsPear.Item);
        recordedMetas.Add(pointsPear.Meta);
      }

      if (!access.GetTolerance(out double tol)) tol = 1e-6;
      
      try
      {
        // Main processing area
        DelaunayVoronoiOutputs flags = 0;
        // Each output's flag is set only when that output is visible, so hidden outputs are not
        // requested from Compute.
        if (ModularOutputs.IsVisible(0))
        {
          flags |= DelaunayVoronoiOutputs.VoronoiCells;
        }
        if (ModularOutputs.IsVisible(1))
        {
          flags |= DelaunayVoronoiOutputs.VoronoiEdges;
        }

        // Compute
        var compute = DelaunayVoronoi3d.Compute(timed, tol, bnd_box, flags, 0.001, access.Solution.Token);

        // output
        if (compute?.VoronoiCells != null)
        {     // Num output to retrieve, compute can potentially return an empty array
          // The array is sized by leaf count and filled by index, so cell i gets seed i's
          // metadata, and a null cell leaves a null entry in its slot.
          var vorOut = new Pear<Mesh>[pointTwig.LeafCount];
          for (int i = 0; i < compute.VoronoiCells.Length; ++i)
          {
            var m = compute.VoronoiCells[i];
            if (m is null) continue;
            m.Transform(boxMapToBox);
            vorOut[i] = Garden.Pear(m, recordedMetas[i]);
          }

          access.SetTwig(0, Garden.TwigFromPears(vorOut));
        }
        if (compute?.VoronoiEdges != null)
        {
          // Edges carry no metadata; each line is mapped back into the box frame before output.
          var line = compute.VoronoiEdges.Convert((l) => { l.Transform(boxMapToBox); return l; });
          access.SetTwig(1, Garden.TwigFromList(line));
        }

      }
      catch (Exception e)
      {
        // Any exception from Compute or from assembling the outputs is reported as an error on the
        // component instead of propagating.
        access.AddError("Failed Computation", e.Message);
      }
    }


  }
}
