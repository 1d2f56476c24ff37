/*
 * Prepares a planar region for slicing into parallel strips. Process reads the region, seed
 * points, direction and the optimal flag, then turns the region into a single-face planar Brep
 * through ValidateRegion. It takes that face's plane and projects the direction into it, rejecting
 * a direction that vanishes after projection. It then starts a list of Slice records holding the
 * whole region with an empty point map.
 */
using System.Collections.Generic;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Operators
{
  [IoId("00000000-4ce4-48d2-bf53-c56a7e6eb7f1")]
  public sealed class CarveRegion : Component
  {
    public CarveRegion() : base
    (
      new Nomen ("Carve Region", "Carve a region into parallel slices using seed points.",
                 "Intersect", "Region", 1, (Rank)(-1))
    ) { }
		
    public CarveRegion(IReader reader) : base(reader) { }
		
    protected override void AddInputs(InputAdder inputs)
    {
      // The default region is a closed 12-segment orthogonal outline in XY that starts and ends at
      // the origin. The default seeds (3,1) and (6,1) both lie in its bottom strip, which runs
      // from x 0 to 9 and y 0 to 2.
      var poly = new Polyline ();
      poly.AddRange (new [] {
        new Point3d (0, 0, 0), new Point3d (9, 0, 0), new Point3d (9, 2, 0), new Point3d (6, 2, 0),
        new Point3d (6, 3, 0), new Point3d (3, 3, 0), new Point3d (3, 6, 0), new Point3d (9, 6, 0),
        new Point3d (9, 9, 0), new Point3d (3, 9, 0), new Point3d (3, 8, 0), new Point3d (0, 8, 0),
        new Point3d (0, 0, 0)
      });
      
      inputs.AddGeneric ("Region"     , "Rg", "Region to carve. Either a planar closed curve, or a planar surface.")
        .Set (new object[] { poly });
      inputs.AddPoint   ("Points"     , "Pt", "Carving points.", Grasshopper.Parameters.Access.List)
        .Set (new [] { new Point3d (3, 1, 0), new Point3d (6, 1, 0) });
      inputs.AddVector  ("Direction"  , "Dr", "Direction of parallel slices.")
        .Set (new [] { Vector3d.YAxis });
      inputs.AddYesNo   ("Optimal"    , "Op", "Only consider seed points which are coincident with each slice.")
        .Set (new [] { true });
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric   ("Slices"   , "Sl", "Resulting slices.", Grasshopper.Parameters.Access.List);
      outputs.AddText      ("Point Map", "Px", "Indices of input seed points which contributed to each output slice.", Grasshopper.Parameters.Access.List);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem (0, out object input);
      access.GetTwig (1, out Twig<Point3d> seeds);
      access.GetItem (2, out Vector3d direction);
      access.GetItem (3, out bool optimal);
      
      // ValidateRegion posts its own error for every rejection it detects. The exception is input
      // that neither broker can convert, which comes back null with no message.
      var region = ValidateRegion (input, access, out var type);
      if (region == null)
        return;
      
      // In the Brep branch, ValidateRegion has already reduced the region to one face, so Faces[0]
      // is that face.
      if (!region.Faces[0].TryGetPlane (out var regionPlane))
      {
        access.AddError ("Non-planar Input", "The region shape is not planar.");
        return;
      }
      
      // Projection removes the direction's component along the plane normal. For the XY plane,
      // (0,1,1) becomes (0,1,0), while (0,0,1) becomes zero and is rejected below.
      var planarProject = Transform.PlanarProjection (regionPlane);
      direction.Transform (planarProject);
      
      // The 1e-16 threshold only catches a direction that projects to essentially exactly zero,
      // that is, one parallel to the plane normal.
      if (direction.IsTiny (1e-16))
      {
        access.AddError ("Perpendicular Direction", "The direction vector may not be perpendicular to the region plane.");
        return;
      }
      
      // Each Slice pairs a Brep piece with indices of seed points. The first entry is the full
      // region with no indices.
      var slices = new List<Slice>();
      slices.Add (new Slice (region, new int[0]));
    }
    
    /// <summary>
    /// Tries the surface broker first and then the curve broker. The out value is set to 2 for a
    /// Brep, 1 for a curve, and 0 when neither conversion succeeds.
    /// </summary>
    static Brep ValidateRegion (object region, IDataAccess access, out int type)
    {
      var brep = SurfaceBroker.ToBrep (region);
      if (brep != null)
      {
        type = 2;
        // Reference equality means the broker returned the caller's own Brep, so it is duplicated
        // to keep the face merge below from altering the input.
        if (region == brep) brep = brep.DuplicateBrep ();
        // A merge is attempted only when there are several faces. The second count check catches a
        // merge that reports success but still leaves more than one face.
        if (brep.Faces.Count > 1 && !brep.MergeCoplanarFaces (1e-3))
        {
          access.AddError ("Invalid Region", "Region polysurface faces could not be merged into a single planar face.");
          return null;
        }
        if (brep.Faces.Count > 1)
        {
          access.AddError ("Invalid Region", "Region polysurface faces could not be merged into a single planar face.");
          return null;
        }
        if (!brep.Faces[0].IsPlanar (1e-3))
        {
          access.AddError ("Invalid Region", "Region surface must be fully planar.");
          return null;
        }
        return brep;
      }
      
      var curve = CurveBroker.ToRhinoCurve (region);
      if (curve != null)
      {
        type = 1;
        if (!curve.IsClosed)
        {
          access.AddError ("Invalid Region", "Region curve must be fully closed.");
          return null;
        }
        if (!curve.IsPlanar (1e-3))
        {
          access.AddError ("Invalid Region", "Region curve must be fully planar.");
          return null;
        }
        // The fill must yield exactly one Brep; a null, empty or multi-piece result is rejected.
        // The 1e-3 tolerance matches the closedness and planarity checks above.
        var fill = Brep.CreatePlanarBreps (curve, 1e-3);
        if (fill.IsNullOrEmpty () || fill.Length > 1)
        {
          access.AddError ("Invalid Region", "Region curve could not be filled.");
          return null;
        }
        return fill[0];
      }
      
      type = default;
      return null;
    }
    
    /// <summary>
    /// Immutable pairing of one piece of the region with the indices of the seed points assigned to
    /// it.
    /// </summary>
    private class Slice
    {
      public readonly Brep Brep;
      public readonly int[] Map;
      
      public Slice (Brep brep, int[] map)
      {
        Brep = brep;
        Map  = map;
      }
    }
  }
}
