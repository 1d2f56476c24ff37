/*
 * Lists each face of a SubD as four parallel outputs: its limit-surface center point, its edge
 * count, and its edge ids and vertex ids as comma-separated text. SolveInstance sizes four arrays
 * from the face count and fills one slot per face in enumeration order. Item i of every output
 * therefore describes the same face.
 */
using System;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SubDComponents
{
  public class SubDFaces : GH_Component
  {
    public SubDFaces() : base("SubD Faces", "SubDFaces", "Extract all face data from a SubD.", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.hidden;
    public override Guid ComponentGuid => new Guid("{83C81431-17BC-4BFF-BB85-BE0A846BD044}");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddPointParameter("Points", "P", "Faces centre point", GH_ParamAccess.list);
      pManager.AddIntegerParameter("Count", "C", "Number of edges (and vertices) which surround this face.", GH_ParamAccess.list);
      pManager.AddTextParameter("Edge Ids", "Ei", "Edge identifiers", GH_ParamAccess.list);
      pManager.AddTextParameter("Vertex Ids", "Vi", "Vertex identifiers", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD sd = null;
      if (access.GetData(0, ref sd) is false)
        return;

      int count = sd.Faces.Count;
      GH_Point[] points = new GH_Point[count];
      GH_Integer[] counts = new GH_Integer[count];
      GH_String[] edges = new GH_String[count];
      GH_String[] vertices = new GH_String[count];

      int idx = 0;
      // idx tracks the slot, because the faces are walked with foreach rather than by index.
      foreach (var face in sd.Faces)
      {
        // LimitSurfaceCenterPoint lies on the smooth limit surface, not on the control net.
        points[idx] = new GH_Point(face.LimitSurfaceCenterPoint);
        counts[idx] = new GH_Integer(face.EdgeCount);
        edges[idx] = new GH_String(EdgeIdList(face));
        vertices[idx] = new GH_String(VertexIdList(face));
        idx++;
      }

      access.SetDataList(0, points);
      access.SetDataList(1, counts);
      access.SetDataList(2, edges);
      access.SetDataList(3, vertices);
    }

    /// <summary>
    /// Joins the ids of the face's edges in the face's own edge order. For example, a quad face
    /// gives four ids such as "3, 7, 8, 12".
    /// </summary>
    private static string EdgeIdList(SubDFace face)
    {
      string[] ids = new string[face.EdgeCount];
      for (int i = 0; i < face.EdgeCount; i++)
        ids[i] = face.EdgeAt(i).Id.ToString();

      return string.Join(", ", ids);
    }

    /// <summary>
    /// Builds the vertex list the same way, walking VertexAt in face order and joining the ids with
    /// ", ".
    /// </summary>
    private static string VertexIdList(SubDFace face)
    {
      string[] ids = new string[face.VertexCount];
      for (int i = 0; i < face.VertexCount; i++)
        ids[i] = face.VertexAt(i).Id.ToString();

      return string.Join(", ", ids);
    }
  }
}
