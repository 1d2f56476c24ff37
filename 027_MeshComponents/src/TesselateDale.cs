/*
 * Builds a triangulated mesh from loose points and from polyline edges whose segments must appear
 * in the result. Process counts the distinct points that the two twig inputs supply, and stops
 * with an error if there are fewer than three. It then uses the given plane or fits one through
 * every point and edge vertex. The points, edges, plane and balance flag go together to Rhino's
 * tessellation, and its mesh becomes the single output.
 */
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Collections;
using Rhino.Geometry;

namespace MeshComponents
{
  [IoId("00000000-4c9a-422d-9914-733ddd2f30ca")]
  public sealed class TesselateDale : Component
  {
    public TesselateDale()
      : base(new Nomen("Tesselate Points And Edges", "Create a mesh by triangulating a set of points.", "Mesh", "Tesselation", 1, Rank.Normal))
    { ;}

    public TesselateDale(IReader reader) : base(reader) { ;}
    
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Ps", "Points to tesselate. May be omitted if there are edges.", Access.Twig, Requirement.MayBeMissing);
      inputs.AddPolyline("Edges", "Es", "Optional additional points with required edge connections.", Access.Twig, Requirement.MayBeMissing);
      inputs.AddPlane("Plane", "Pl", "Triangulation plane or surface.", Access.Item, Requirement.MayBeMissing);
      // Balance defaults to false, so no extra points are inserted unless the user asks for them.
      inputs.AddBoolean("Balance", "Bl", "Balance the result by inserting additional points to reduce the number of thin facets.", Access.Item, Requirement.MustExist).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Tesselation from point and edge collection.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> twigPs);
      access.GetTwig(1, out Twig<Polyline> twigEs);

      var numPs = twigPs?.ItemCount ?? 0;

      var numEsPs = 0;

      // A closed polyline repeats its first vertex at the end, so it adds one fewer distinct
      // point; a closed triangle stored as four vertices counts as three.
      if (twigEs is object)
      {
        foreach (var item in twigEs.NonNullItems)
          if (item.IsClosed) numEsPs += item.Count - 1;
          else numEsPs += item.Count;
      }

      if ((numPs + numEsPs) < 3)
      {
        access.AddError("Insufficient Samples", "The point and edges inputs together must provide at least three distinct points.");
        return;
      }

      var hasPlane = access.GetItem(2, out Plane plane);
      access.GetItem(3, out bool balance);

      IEnumerable<Point3d> pts;
      IEnumerable<Polyline> ess;

      // Either twig may be absent, so an empty collection stands in for it instead of
      // dereferencing a null twig.
      if (numPs == 0) pts = new Point3d[0];
      else pts = twigPs.NonNullItems;

      if (numEsPs == 0) ess = new Polyline[0];
      else ess = twigEs.NonNullItems;

      // Without a plane input, the plane is fitted to the same points the tessellation will see,
      // edge vertices included.
      if (!hasPlane)
      {
        var all = new List<Point3d>(numPs + numEsPs + 10);
        all.AddRange(pts);

        foreach (var item in ess) all.AddRange(item);

        if (Plane.FitPlaneToPoints(all, out plane) == PlaneFitResult.Failure)
        {
          access.AddError("Invalid Input", "No plane could be automatically fitted through the points and edges.");
          return;
        }
      }

      var mesh = Mesh.CreateFromTessellation(pts, ess, plane, balance);
      access.SetItem(0, mesh);
    }
  }
}
