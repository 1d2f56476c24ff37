/*
 * Sets smooth or crease tags on chosen edges of a copy of a SubD. The tag text is parsed first. An
 * unrecognized tag returns the input SubD unchanged with an error, and an empty id list returns it
 * unchanged with no message. Ids are read as text so each one can be checked, and only the valid
 * ids are applied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SubDComponents
{
  public class SubDEdgeTags : GH_Component
  {
    public SubDEdgeTags() : base("SubD Edge Tags", "SubDTags", "Set the edge tags of a SubD shape.", "Surface", "SubD") { }

    public override GH_Exposure Exposure => GH_Exposure.tertiary | GH_Exposure.obscure;
    public override Guid ComponentGuid => new Guid("{048B219E-284A-49F2-AE40-A60465B08447}");
    protected override Bitmap Icon => XformComponents.Properties.Resources.SubDEdgeTags_24x24;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD to modify.", GH_ParamAccess.item);
      pManager.AddTextParameter("Tag", "T", "Edge tag descriptor.", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Ids", "Ei", "Edge identifiers.", GH_ParamAccess.list);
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
      var edgeIds = new List<GH_String>();

      // The tag is checked before the ids are read, so a bad tag passes the input through even
      // when ids are present.
      var tag = ParseEdgeTag(tagged);
      if (tag == SubDEdgeTag.Unset)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Edge tags must either be 'smooth' or 'crease'.");
        access.SetData(0, sd);
        return;
      }

      access.GetDataList(2, edgeIds);
      if (edgeIds.Count == 0)
      {
        access.SetData(0, sd);
        return;
      }

      var ids = new List<int>();
      foreach (var id in edgeIds)
      {
        // Null and blank entries are skipped without a message. Text that is not an integer, or an
        // integer of 0 or below, raises an error but does not stop the remaining ids from being
        // applied.
        if (id is null)
          continue;
        if (string.IsNullOrWhiteSpace(id.Value))
          continue;

        if (int.TryParse(id.Value, out int edgeId) is false || edgeId <= 0)
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"'{id}' is not a valid SubD edge identifier.");
        else
          ids.Add(edgeId);
      }

      // Tags are set on a duplicate, so the SubD instance received from the input is not modified.
      sd = sd.Duplicate() as SubD;
      sd.Edges.SetEdgeTags(ids, tag);
      access.SetData(0, sd);
    }

    /// <summary>
    /// Only the first non-space character matters, and case is ignored. So " crease" gives Crease,
    /// both "smooth" and "sharp" give Smooth, and null, blank or any other first letter gives
    /// Unset.
    /// </summary>
    private static SubDEdgeTag ParseEdgeTag(string descriptor)
    {
      if (string.IsNullOrWhiteSpace(descriptor))
        return SubDEdgeTag.Unset;

      descriptor = descriptor.Trim();
      switch (descriptor[0])
      {
        case 'S':
        case 's':
          return SubDEdgeTag.Smooth;

        case 'C':
        case 'c':
          return SubDEdgeTag.Crease;


        default:
          return SubDEdgeTag.Unset;
      }
    }
  }

}
