/*
 * Wraps a 3D Delaunay tetrahedralisation as a modular component. Process gathers the valid points
 * from the input twig and records each kept point's twig index. It then asks the Delaunay engine
 * only for the result kinds whose outputs are currently visible. The engine's topology indices
 * refer to merged vertices, so they are translated back to twig indices before being written to
 * the integer outputs. Any exception during computation becomes a component warning instead of
 * ending the solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using RhinoDataAccess = Grasshopper2.Components.IDataAccess;
using DelaunayGeometry = Grasshopper2.Geometry.Delaunay3d;

namespace MeshComponents
{
  [IoId("00000000-5682-4F24-AD1B-8BA39584CDBE")]
  [Author("JohnD")]
  public sealed class Delaunay3d : ModularComponent, IPinCushion
  {
    #region member fields

    #endregion

    #region public interface

    public Delaunay3d() 
      : base(new Nomen
      (
        "Delaunay 3D",
        "Compute the Delaunay tetrahedralisation for a set of points in 3d space.",
        "Mesh", "Freeform", 5, (Rank)21
      ) )
      {
      
    }

    /// <summary>
    /// Restores a stored component through the base reader constructor; the parameterless
    /// constructor supplies the display metadata for a newly placed component.
    /// </summary>
    public Delaunay3d(IReader reader)
      : base(reader)
    {

    }

    #endregion

    #region protected interface

    protected override void AddInputs(ModularInputAdder inputs)
    {
      // Ten random default points fill a box with x and y in [-5, 5] and z in [0, 10], so the
      // input holds data before any points are connected.
      var defPoints = new Point3d[10];
      var random = RandomEngine.Default.CreateInstance();
      for (var i = 0; i < defPoints.Length; i++)
      {
        defPoints[i] = new Point3d(random.NextDouble(-5, 5), random.NextDouble(-5, 5), random.NextDouble(0, 10));
      }

      inputs.RegularAdder.AddPoint("Points", "Pt", "Points to tetrahedralise.", Access.Twig)
        .Set(defPoints);

      // The UI bounds this value to 0..1; Process passes it unchanged to the Delaunay engine as
      // the quality cutoff.
      inputs.RegularAdder.AddNumber("Quality Threshold", "Qt", "Minimum quality threshold for tetrahedra ranging from 0 to 1. Tetrahedra with quality below this value will be removed from the output.",
        new UiNumber(3, 0.01m, 0.0m, 1.0m), Access.Item);
        
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // Output order fixes the indices used by IsVisible, SetTwig and SetTree in Process and by
      // the icon assignments below, so reordering these calls means updating all of them.
      outputs.AddMesh("Tetrahedra", "Ts", "Delaunay tetrahedra meshes.", "Geometry", OpenColor.Orange6, Access.Twig);
      outputs.AddLine("Edges", "Ed", "Delaunay edges as lines.", "Geometry", OpenColor.Orange5, Access.Twig); 
      // Hidden topology outputs make Process leave the matching flag out of the request, so the
      // engine does not compute that data.
      outputs.AddHiddenInteger("Edge Indices", "Ei", "Indices of the edge ends in the input point list.", "Topology", OpenColor.Cyan6, Access.Tree);
      outputs.AddHiddenInteger("Vertex Neighbours", "Vn", "Indices of the neighbouring vertices for each vertex in the input point list.", "Topology", OpenColor.Cyan5, Access.Tree);
      outputs.AddHiddenInteger("Tetrahedron Vertex Indices", "Ti", "Indices of the vertices of each tetrahedron in the input point list.", "Topology", OpenColor.Cyan4, Access.Tree);
      outputs.AddHiddenInteger("Tetrahedron Neighbours", "Tn", "For each tetrahedron, the indices of the four neighbouring tetrahedra, or -1 if it is a boundary face.", "Topology", OpenColor.Cyan3, Access.Tree);
      
      // Icon keys are attached by output index, matching outputs 2 to 5 as added above.
      outputs[2].CustomValues.Set("__icon", "DelaunayEdgeIndices");
      outputs[3].CustomValues.Set("__icon", "DelaunayVertexNeighbours");
      outputs[4].CustomValues.Set("__icon", "DelaunayTetVertices");
      outputs[5].CustomValues.Set("__icon", "DelaunayTetNeighbours");
      
    }

    /// <summary>
    /// Advertises absolute-tolerance pin support; Process reads it through GetTolerance and falls
    /// back to 1e-6 when none is available.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(RhinoDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> pts);

      var input_point_list = new List<Point3d>(pts.ItemCount);
      var input_index_list = new List<int>(pts.ItemCount);
      // Null or invalid points are skipped, so the compacted list can be shorter than the twig.
      // The topology outputs are mapped back to twig indices through input_index_list.
      for(var i = 0; i < pts.LeafCount; i++)
      {
        var pt = pts[i];
        if (pt is null) continue;
        if (!pt.Item.IsValid) continue;
        input_point_list.Add(pt.Item);
        // Entry k holds the twig index of the k-th kept point; for example, a twig [A, null, B]
        // gives points [A, B] and indices [0, 2].
        input_index_list.Add(i);
      }

      access.GetItem(1, out double quality_threshold);

      try
      {
        if (!access.GetTolerance(out double tolerance)) tolerance = 1.0e-6;
        // Flags are combined from output visibility; the Tets flag serves both outputs 4 and 5, so
        // it is requested if either is shown.
        var outputs = DelaunayGeometry.DelaunayVoronoiOutputs.None;

        if (ModularOutputs.IsVisible(0)) outputs = outputs | DelaunayGeometry.DelaunayVoronoiOutputs.DelaunayMeshes;
        if (ModularOutputs.IsVisible(1)) outputs = outputs | DelaunayGeometry.DelaunayVoronoiOutputs.DelaunayEdges;
        if (ModularOutputs.IsVisible(2)) outputs = outputs | DelaunayGeometry.DelaunayVoronoiOutputs.DelaunayEdgeTopology;
        if (ModularOutputs.IsVisible(3)) outputs = outputs | DelaunayGeometry.DelaunayVoronoiOutputs.Adjacency;
        if (ModularOutputs.IsVisible(4) || ModularOutputs.IsVisible(5)) outputs = outputs | DelaunayGeometry.DelaunayVoronoiOutputs.Tets;
        
        // The solution's token is passed through, and any exception Compute raises, whatever its
        // cause, is handled in the catch below.
        var result = DelaunayGeometry.DelaunayVoronoi3d.Compute(input_point_list, tolerance,
          default, outputs, quality_threshold, access.Solution.Token);

        // Topology indices refer to merged points; each maps to the twig index of its first point.
        var twig_indices = new int[result.Vertices.Length];
        // Walking backwards means the lowest original index is written last for each merged
        // vertex; for example, OriginalToMerged [0, 1, 0] with indices [0, 2, 5] sets slot 0 to 5
        // and then to 0.
        for (var i = result.OriginalToMerged.Length - 1; i >= 0; i--)
          twig_indices[result.OriginalToMerged[i]] = input_index_list[i];

        // Each output is written only when it is visible and the engine returned data for it;
        // otherwise it stays unset.
        if(ModularOutputs.IsVisible(0) && result.DelaunayMeshes != null)
        {
          access.SetTwig(0, Garden.TwigFromList(result.DelaunayMeshes)); // Delaunay meshes
        }

        if (ModularOutputs.IsVisible(1) && result.DelaunayEdges != null)
        {
          access.SetTwig(1, Garden.TwigFromList(result.DelaunayEdges)); // Delaunay edges
        }
        
        if(ModularOutputs.IsVisible(2) && result.DelaunayEdgeTopology != null)
        {
          // Each edge becomes a pair of twig indices, its two ends as the engine ordered them.
          var start_indices = Array.ConvertAll(result.DelaunayEdgeTopology, item => 
            new int[] { twig_indices[item[0]], twig_indices[item[1]] });
          var tree = Garden.TreeFromArrays(start_indices);
          access.SetTree(2, tree); // Delaunay edge start indices
        }
        
        if(ModularOutputs.IsVisible(3) && result.Adjacency != null)
        {
          // One path is made per merged vertex, named by that vertex's twig index, and its branch
          // holds the neighbours' twig indices; a vertex at twig index 7 with neighbours 0 and 3
          // yields path {7} containing 0 and 3.
          var tree = Garden.TreeFromArrays(new Paths(twig_indices.Select(i => new Path(i))),
            Array.ConvertAll(result.Adjacency, item => Array.ConvertAll(item, i => twig_indices[i])));
          access.SetTree(3, tree); // Vertex neighbours
        }
        
        if (ModularOutputs.IsVisible(4) && result.Tets != null)
        {
          // The four corners A to D of each tetrahedron are mapped from merged vertex indices to
          // twig indices.
          var start_indices = Array.ConvertAll(result.Tets, item =>
            new int[] { twig_indices[item.A], twig_indices[item.B], twig_indices[item.C], twig_indices[item.D] });
          var tree = Garden.TreeFromArrays(start_indices);
          access.SetTree(4, tree); // Tetrahedron vertex indices
        }

        if (ModularOutputs.IsVisible(5) && result.Tets != null)
        {
          // Neighbour entries are tetrahedron indices, not point indices, so they are not passed
          // through twig_indices; -1 marks a boundary face.
          var tet_neighbours = Array.ConvertAll(result.Tets, item =>
            new int[] { item.N0, item.N1, item.N2, item.N3 });
          var tree = Garden.TreeFromArrays(tet_neighbours);
          access.SetTree(5, tree); // Tetrahedron neighbours
        }
      }
      catch (Exception ex)
      {
        // The exception message is reported as a warning, with an empty string as the second
        // argument when the message is null.
        access.AddWarning("Error computing Delaunay tetrahedralization: " + ex.Message,
          ex.Message ?? "");
      }
    }

    #endregion
  }
}
