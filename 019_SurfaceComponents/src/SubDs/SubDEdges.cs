/*
 * Lists every edge of a SubD as four parallel twigs: control-net line, NURBS curve, tag text and
 * id. All four arrays are sized to the edge count and filled in one pass over s.Edges with a
 * shared counter, so position k in every output describes the same edge.
 */
using System.Collections.Generic;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-815a-4608-ada1-4f8b8e601f44")]
  [Author("Contributor2")]
  public sealed class SubDEdges : Component
  {
    public SubDEdges () : base(new Nomen("SubD Edges", "Extract all edge data from a SubD.", "Surface", "SubD", 10, Rank.Hidden))
    {
    }


    public SubDEdges (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      // Default input: a cylinder SubD of radius 1 and height 4, with smooth edges and triangle
      // end caps.
      var cylinder = SubD.CreateFromCylinder(new Cylinder(new Circle(Point3d.Origin, 1), 4), 10, 4,
        SubDEndCapStyle.Triangles, SubDEdgeTag.Smooth, SubDComponentLocation.ControlNet);
    
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to analyse.").Set(new object[] { cylinder });
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddLine("Edge Lines", "Ln", "Lines in the control-polygon corresponding to all edges.", Access.Twig);
      outputs.AddCurve("Edge Curves", "Cu", "Curves on the subdivision limit surface corresponding to all edges.", Access.Twig);
      outputs.AddText("Edge Tags", "Tg", "Tag descriptors of all edges.", Access.Twig);
      outputs.AddNumeric("Edge Ids", "Id", "Identifiers of all edges.", Access.Twig).ExoticFilter = NumericFilter.None;
    }


    protected override void Process (IDataAccess access)
    {
      access.GetItem<object>(index: 0, out var g);
      var s = SurfaceBroker.ToSubD(g, out var failure);

      if (s is null)
      {
        access.AddError("Invalid input surface.",
          $"The '{access.NameIn(0)}' input did not contain a shape which could be converted into a subdivision surface: {failure}");
        return;
      }

      var a = s.Edges.Count;
      var ids = new object[a];
      var tags = new string[a];
      var lines = new Line[a];
      var curves = new object[a];
      var i = 0;

      foreach (var e in s.Edges)
      {
        // Any tag other than Crease is reported as "smooth".
        var tag = e.Tag == SubDEdgeTag.Crease ? "crease" : "smooth";
        // Edges with two faces are "interior", edges with more than two are "non-manifold", and
        // all others (one or zero faces) keep "naked". An example result is "crease, naked".
        var type = "naked";

        if (e.FaceCount == 2)
          type = "interior";
        else if (e.FaceCount > 2)
          type = "non-manifold";

        lines[i] = e.ControlNetLine;
        curves[i] = e.ToNurbsCurve(true);
        // Each id is stored as a BigInteger. The output's ExoticFilter is set to None for these
        // values.
        ids[i] = new BigInteger(e.Id);
        tags[i] = $"{tag}, {type}";
        i++;
      }

      access.SetTwig(index: 0, lines);
      access.SetTwig(index: 1, curves);
      access.SetTwig(index: 2, tags);
      access.SetTwig(index: 3, ids);
    }
  }
}
