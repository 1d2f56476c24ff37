/*
 * Finds the closed regions bounded by a set of planar curves and outputs them as planar surfaces
 * with index maps back to the inputs. Process filters curves and seed points into parallel lists
 * of item, metadata and original index, then resolves a common plane. It asks RhinoCommon's
 * CreateBooleanRegions for the regions, passing seeds only when there are any. For each region it
 * builds a planar Brep, gathers the bounding curves and contained seeds, merges their metadata
 * onto all three outputs, and writes sorted, duplicate-free, comma-separated index lists.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Operators
{
  [IoId("00000000-2cef-417e-98db-28f7e9feb1fd")]
  public sealed class RegionsFromCurves : Component
  {
    public RegionsFromCurves() : base
    (
      new Nomen ("Regions From Curves", "Find regions delineated by a collection of curves.",
                 "Intersect", "Region", 1, (Rank)10)
    ) { }
		
    public RegionsFromCurves(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCurve  ("Curves", "Cr", "Potential region boundaries.", Access.List)
        .Set (new object[] { new Circle (Point3d.Origin, 3), new Line (-1, -4, 0, 2, 4, 0) });
      inputs.AddPoint  ("Points", "Pt", "Optional seed points for region growth. If omitted, all regions are outputted.", Access.List, Requirement.Optional)
        .Set (new [] { new Point3d (1, 1, 0) });
      inputs.AddYesNo  ("Merge", "Mg", "Merge adjacent regions.")
        .Set (new [] { false });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface ("Result"   , "Rg", "Resulting regions.", Access.List);
      outputs.AddText    ("Curve Map", "Cx", "List of input curve indices for each output region.", Access.List);
      outputs.AddText    ("Point Map", "Px", "Index of input seed point for each output region.", Access.List);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetITwig    (0, out var curveInput);
      access.GetTwig (1, out Twig<Point3d> seedInput);
      access.GetItem (2, out bool merge);
      access.GetTolerance (out var tolerance);
      
      // A missing optional seed input becomes an empty twig, so the counts below can be read
      // without null checks.
      if (seedInput == null) seedInput = Garden.TwigEmpty<Point3d>();
      
      var curves = new List<Curve> (curveInput.ItemCount);
      var meta   = new List<MetaData> (curveInput.ItemCount);
      var cmap   = new List<int> (curveInput.ItemCount);
      
      // cmap stores the input position of each curve kept. Region results refer to the filtered
      // list, so if item 1 fails conversion, filtered index 1 maps back to input 2.
      for (int i = 0; i < curveInput.LeafCount; i++)
      {
        var pear   = curveInput[i];
        var curve  = CurveBroker.ToRhinoCurve (pear.Item);
        if (curve == null) continue;
        
        curves.Add (curve);
        meta.Add (pear.Meta);
        cmap.Add (i);
      }
      
      var points = new List<Point3d> (seedInput.ItemCount);
      var pmeta  = new List<MetaData> (seedInput.ItemCount);
      var pmap   = new List<int> (seedInput.ItemCount);
      
      for (int i = 0; i < seedInput.LeafCount; i++)
      {
        var pear = seedInput[i];
        // Invalid points are skipped, and pmap tracks original seed positions the same way cmap
        // does for curves.
        if (!pear.Item.IsValid) continue;
        
        points.Add (pear.Item);
        pmeta.Add (pear.Meta);
        pmap.Add (i);
      }
      
      if (curves.Count == 0)
      {
        access.AddError ("No Curves", "There are no valid input curves.");
        return;
      }
      // The first curve is both the main curve and a member of the rest. If it is planar, its own
      // plane is used for every curve.
      if (!RegionDifference.ResolvePlane (curves[0], curves, out var plane))
      {
        access.AddError ("Non-planar Inputs", "There is no unambiguous plane through all the input curves.");
        return;
      }
      
      CurveBooleanRegions result = null;
      
      // With seeds, only regions containing at least one seed are produced; with none, every
      // region the curves delimit is produced.
      if (seedInput != null && seedInput.ItemCount > 0)
        result = Curve.CreateBooleanRegions (curves, plane, points, merge, tolerance);
      else
        result = Curve.CreateBooleanRegions (curves, plane, merge, tolerance);
      
      var surf = new List<Pear<Brep>> (result.RegionCount);
      var cont = new List<Pear<string>> (result.RegionCount);
      var contp = new List<Pear<string>> (result.RegionCount);
      
      // These receive each segment's sub-domain and reversal flag from SegmentDetails; only the
      // returned curve index is used.
      Interval p  = default (Interval);
      bool     rf = default (bool);
      for (int i = 0; i < result.RegionCount; i++)
      {
        var curveIdx = new List<int>();
        var pointIdx = new List<int>();
        var surfMeta = (MetaData) null;
        
        // Only the first Brep of the planar fill of the region's boundary curves is kept.
        var brep     = Brep.CreatePlanarBreps (result.RegionCurves (i), tolerance)[0];
        
        // Visits every segment of every boundary of region i. Each segment comes from one filtered
        // curve, and cmap translates its index to the input position.
        for (int j = 0; j < result.BoundaryCount (i); j++)
        for (int k = 0; k < result.SegmentCount (i, j); k++)
        {
          var idx = result.SegmentDetails (i, j, k, ref p, ref rf);
          var map = cmap[idx];
          curveIdx.Add (map);
          // The first non-empty metadata becomes surfMeta, and each later non-empty one is merged
          // with CopyFront, with the accumulated value as the front argument.
          if (!meta[idx].IsNullOrEmpty ())
          {
            if (surfMeta == null)
              surfMeta = meta[idx];
            else
              surfMeta = MetaData.Merge (MergeBehaviour.CopyFront, surfMeta, meta[idx]);
          }
        }
        
        for (int j = 0; j < result.PointCount; j++)
        {
          // RegionPointIndex(j) gives the region that seed j falls in, so only seeds inside region
          // i are recorded.
          if (result.RegionPointIndex (j) != i) continue;
          var map = pmap[j];
          pointIdx.Add (map);
          if (!pmeta[j].IsNullOrEmpty ())
          {
            if (surfMeta == null)
              surfMeta = pmeta[j];
            else
              surfMeta = MetaData.Merge (MergeBehaviour.CopyFront, surfMeta, pmeta[j]);
          }
        }
        
        surf.Add (Garden.Pear (brep, surfMeta));
        
        // A curve can bound a region with several segments, so indices repeat. Sorting and then
        // removing from the back drops the duplicates without disturbing the unvisited indices,
        // turning [2,0,2,1] into [0,1,2] and the text "0,1,2".
        curveIdx.Sort();
        for (int j = curveIdx.Count-1; j > 0; j--)
        {
          if (curveIdx[j] == curveIdx[j-1])
            curveIdx.RemoveAt (j);
        }
        
        pointIdx.Sort();
        for (int j = pointIdx.Count-1; j > 0; j--)
        {
          if (pointIdx[j] == pointIdx[j-1])
            pointIdx.RemoveAt (j);
        }
        
        // Both map outputs carry the same merged metadata as the surface, and all three lists grow
        // once per region, so their items line up by index.
        cont.Add (Garden.Pear (String.Join (",", curveIdx), surfMeta));
        contp.Add (Garden.Pear (String.Join (",", pointIdx), surfMeta));
      }
      
      access.SetTwig (0, Garden.TwigFromPears (surf));
      access.SetTwig (1, Garden.TwigFromPears (cont));
      access.SetTwig (2, Garden.TwigFromPears (contp));
    }
  }
}
