/*
 * Lists data for every vertex of a SubD in four parallel outputs: control-net points,
 * limit-surface points, tag names and ids. A single walk over the vertex linked list fills all
 * four lists, so index i in each output refers to the same vertex. Inputs that
 * SurfaceBroker.ToSubD cannot convert raise an error and set no outputs.
 */
using System.Collections.Generic;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-1d7f-437f-9929-140c5c161de3")]
  [Author("AlexM")]
  public sealed class SubDVertices : Component
  {
    public SubDVertices() : base(new Nomen("SubD Vertices", "Extract all vertex data from a SubD.", "Surface", "SubD", 10, Rank.Normal)) { }
    public SubDVertices(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default input is a SubD built from a cylinder of radius 2 and height 3 with quad end
      // caps.
      var subD = SubD.CreateFromCylinder(new Cylinder(new Circle(Point3d.Origin, 2), 3), 8, 3, SubDEndCapStyle.Quads, SubDEdgeTag.Smooth, SubDComponentLocation.ControlNet);
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to analyse.", access: Access.Item).Set(subD);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Control Points", "Cp", "Points in the control-polygon corresponding to all vertices.", access: Access.Twig);
      outputs.AddPoint("Surface Points", "Sp", "Points on the subdivision limit surface corresponding to all vertices.", access: Access.Twig);
      outputs.AddText("Vertex Tags", "Tg", "Tag descriptors of all vertices.", access: Access.Twig);
      outputs.AddNumeric("Vertex Ids", "Id", "Identifiers of all vertices.", Access.Twig).ExoticFilter = NumericFilter.All;
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(SubDParam, out object? subD);
      var surface = SurfaceBroker.ToSubD(subD, out string failure);
      if (surface is null) access.AddError("Invalid input surface.", $"The '{access.NameIn(SubDParam)}' input did not contain a shape which could be converted into a subdivision surface: {failure}");
      else
      {
        // vertexCount only sets the list capacities; the loop itself follows First and Next until
        // it reaches null.
        int vertexCount = surface.Vertices.Count;

        var ids = new List<object>(vertexCount);
        var tags = new List<string>(vertexCount);
        var cps = new List<Point3d>(vertexCount);
        var sps = new List<Point3d>(vertexCount);

        for (SubDVertex? vertex = surface.Vertices.First; vertex is not null; vertex = vertex.Next)
        {
          cps.Add(vertex.ControlNetPoint);
          sps.Add(vertex.SurfacePoint());
          // Ids are wrapped as BigInteger, which is why the id list holds objects; the id output
          // uses NumericFilter.All.
          ids.Add(new BigInteger(vertex.Id));
          // Known tags map to lowercase names, and any other tag value becomes "?".
          switch (vertex.Tag)
          {
            case SubDVertexTag.Smooth:
              tags.Add("smooth");
              break;
            case SubDVertexTag.Crease:
              tags.Add("crease");
              break;
            case SubDVertexTag.Corner:
              tags.Add("corner");
              break;
            case SubDVertexTag.Dart:
              tags.Add("dart");
              break;
            default:
              tags.Add("?");
              break;
          }
        }
        // Each list is handed over as an array, one twig per output.
        access.SetTwig(ControlPointsParam, cps.ToArray());
        access.SetTwig(SurfacePointsParam, sps.ToArray());
        access.SetTwig(TagsParam, tags.ToArray());
        access.SetTwig(IdsParam, ids.ToArray());
      }
    }

    const int SubDParam = 0;
    const int ControlPointsParam = 0;
    const int SurfacePointsParam = 1;
    const int TagsParam = 2;
    const int IdsParam = 3;
  }
}
