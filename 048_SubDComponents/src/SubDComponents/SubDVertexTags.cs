/*
 * Sets smooth, crease, corner or dart tags on chosen vertices of a copy of a SubD. It follows the
 * same steps as the edge tag component: parse the tag, then stop on an unknown tag (with an error)
 * or an empty id list, returning the input unchanged in both cases. Otherwise it keeps only
 * positive integer ids. Tag text is matched mostly by its first letter, with a word check that
 * tells corner from crease.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SubDComponents
{
  public class SubDVertexTags : GH_Component
  {
    public SubDVertexTags() : base("SubD Vertex Tags", "SubDVTags", "Set the vertex tags of a SubD shape.", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.tertiary | GH_Exposure.obscure;
    public override Guid ComponentGuid => new Guid("{954A8963-BB2C-4847-9012-69FF34ACDDD5}");
    protected override Bitmap Icon => XformComponents.Properties.Resources.SubDVertexTags_24x24;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD to modify.", GH_ParamAccess.item);
      pManager.AddTextParameter("Tag", "T", "Vertex tag descriptor. (S=smooth, C=crease, L=corner, D=dart)", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Ids", "Vi", "Vertex identifiers.", GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "Modified SubD shape.", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD sd = null;
      if (access.GetData(0, ref sd) is false)
        return;

      string tagged = null;
      access.GetData(1, ref tagged);
      var vertexIds = new List<GH_String>();

      var tag = ParseVertexTag(tagged);
      if (tag == SubDVertexTag.Unset)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Vertex tags must either be 'smooth', 'crease', 'corner', or 'dart'.");
        access.SetData(0, sd);
        return;
      }

      // An empty id list is not an error; the input SubD is passed through unmodified.
      access.GetDataList(2, vertexIds);
      if (vertexIds.Count == 0)
      {
        access.SetData(0, sd);
        return;
      }

      sd = sd.Duplicate() as SubD;
      var ids = new List<int>();
      foreach (var gh in vertexIds)
      {
        if (gh is null)
          continue;

        if (string.IsNullOrWhiteSpace(gh.Value))
          continue;

        // Each rejected entry gets its own error message, and the valid ids are still applied.
        if (int.TryParse(gh.Value, out int vertexId) is false || vertexId <= 0)
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"'{gh}' is not a valid SubD vertex identifier.");
        else
          ids.Add(vertexId);
      }

      // SetVertexTags runs on a duplicate, so the incoming SubD instance is left untouched.
      sd = sd.Duplicate() as SubD;
      sd.Vertices.SetVertexTags(ids, tag);
      access.SetData(0, sd);
    }

    /// <summary>
    /// Matches the trimmed text and ignores case. A leading C means crease unless the text begins
    /// with "corner": "C" and "crease" give Crease, while "Corner" gives Corner. L is the
    /// single-letter form of corner. Null, blank or any other first letter gives Unset.
    /// </summary>
    private static SubDVertexTag ParseVertexTag(string descriptor)
    {
      if (string.IsNullOrWhiteSpace(descriptor))
        return SubDVertexTag.Unset;

      descriptor = descriptor.Trim();
      switch (descriptor[0])
      {
        case 'S':
        case 's':
          return SubDVertexTag.Smooth;

        case 'C':
        case 'c':
          if (descriptor.StartsWith("corner", StringComparison.OrdinalIgnoreCase))
            return SubDVertexTag.Corner;

          return SubDVertexTag.Crease;

        case 'L':
        case 'l':
          return SubDVertexTag.Corner;

        case 'D':
        case 'd':
          return SubDVertexTag.Dart;

        default:
          return SubDVertexTag.Unset;
      }
    }
  }
}
