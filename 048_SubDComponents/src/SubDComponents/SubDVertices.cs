/*
 * Reports the vertices of a SubD as parallel lists of control-net points and ids; the newer
 * component also reports their tags. Both components walk the vertex linked list from First
 * through Next. Each vertex goes into the next slot of arrays sized by the vertex count, so item i
 * of each output describes the same vertex. The obsolete class is hidden from the toolbar and has
 * no tag output.
 */
using System;
using System.Drawing;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SubDComponents
{
  public class SubDVertices_OBSOLETE : GH_Component
  {
    public SubDVertices_OBSOLETE() : base("SubD Vertices", "SubDVerts", "Extract all vertex data from a SubD.", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("{CD9EFA8F-0084-4D52-AB13-AD88FF22DC46}");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddPointParameter("Point", "P", "Vertex location on control net.", GH_ParamAccess.list);
      pManager.AddTextParameter("Id", "I", "Vertex identifier", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD sd = null;
      if (access.GetData(0, ref sd) is false)
        return;

      int count = sd.Vertices.Count;

      var points = new GH_Point[count];
      var ids = new GH_String[count];
      int index = 0;
      // index counts the slots by hand, because the vertices are reached by following Next links
      // rather than by position.
      for (var v = sd.Vertices.First; v != null; v = v.Next)
      {
        // ControlNetPoint is the vertex position on the control net, not on the limit surface.
        points[index] = new GH_Point(v.ControlNetPoint);
        ids[index] = new GH_String(v.Id.ToString());
        index++;
      }

      access.SetDataList(0, points);
      access.SetDataList(1, ids);
    }
  }

  /// <summary>
  /// Performs the same extraction as the obsolete component and adds a Tags output.
  /// </summary>
  public class SubDVertices : GH_Component
  {
    public SubDVertices() : base("SubD Vertices", "SubDVerts", "Extract all vertex data from a SubD.", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.secondary | GH_Exposure.obscure;
    public override Guid ComponentGuid => new Guid("{FC8AD805-2CBF-4447-B41B-50C0BE591FCD}");
    protected override Bitmap Icon => XformComponents.Properties.Resources.SubDVertices_24x24;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddPointParameter("Points", "P", "Vertex locations on control net.", GH_ParamAccess.list);
      pManager.AddTextParameter("Ids", "Vi", "Vertex identifiers.", GH_ParamAccess.list);
      pManager.AddTextParameter("Tags", "T", "Vertex tags type.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD sd = null;
      if (access.GetData(0, ref sd) is false)
        return;

      int count = sd.Vertices.Count;

      var points = new GH_Point[count];
      var ids = new GH_String[count];
      var tags = new GH_String[count];
      int index = 0;
      for (var v = sd.Vertices.First; v != null; v = v.Next)
      {
        points[index] = new GH_Point(v.ControlNetPoint);
        ids[index] = new GH_String(v.Id.ToString());
        // Tag names use words that ParseVertexTag accepts, so these strings can be fed back into
        // the vertex tag component unchanged. Any other tag value, such as Unset, is written as
        // "?".
        switch (v.Tag)
        {
          case SubDVertexTag.Smooth:
            tags[index] = new GH_String("smooth");
            break;

          case SubDVertexTag.Crease:
            tags[index] = new GH_String("crease");
            break;

          case SubDVertexTag.Corner:
            tags[index] = new GH_String("corner");
            break;

          case SubDVertexTag.Dart:
            tags[index] = new GH_String("dart");
            break;

          default:
            tags[index] = new GH_String("?");
            break;

        }
        index++;
      }

      // The three lists are set together, and each has one entry per vertex visited.
      access.SetDataList(0, points);
      access.SetDataList(1, ids);
      access.SetDataList(2, tags);
    }
  }
}
