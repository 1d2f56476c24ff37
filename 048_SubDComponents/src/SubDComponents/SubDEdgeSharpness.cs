/*
 * Reads and writes SubD edge sharpness on a 0..1 scale. The reader lists every edge's id, its two
 * end sharpness values as an interval divided by 4, and its crease tag, all in three lists aligned
 * by index. The writer pairs edge ids with numbers or domains: one value serves every edge, and a
 * short list repeats its last value. It checks each value and aborts with the input SubD unchanged
 * on any bad one. Otherwise it groups ids by identical sharpness and applies each group to a
 * duplicate of the SubD.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace SubDComponents
{
  /// <summary>
  /// Rhino reports edge sharpness from 0 (smooth) to 4 (sharpest); the components present it from
  /// 0 to 1. The two ends of an edge can have different sharpness, so the inputs and outputs present
  /// it as a <see cref="Rhino.Geometry.Interval"/>: an edge with one sharpness is one whose two ends agree.
  /// </summary>
  internal static class SubDSharpnessScale
  {
    /// <summary>Converts a normalized value (0..1) to a SubD sharpness value.</summary>
    internal static double ToSharpness(double normalized)
    {
      return SubDEdgeSharpness.SharpnessFromNormalizedValue(normalized);
    }

    /// <summary>Converts a SubD sharpness value to a normalized value (0..1).</summary>
    internal static double ToNormalized(double sharpness)
    {
      // Rhino's range tops out at 4, so an end with sharpness 3 reports 0.75 and a fully smooth
      // end reports 0.
      return sharpness / 4.0;
    }
  }

  public class SubDEdgeSharpnessComponent : GH_Component
  {
    public SubDEdgeSharpnessComponent()
      : base("SubD Edge Sharpness", "SubDSharp", "Extract the sharpness of every edge of a SubD.", "Surface", "SubD")
    { }

    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.hidden; }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("{7B5A1F3C-9D62-4E18-8C4A-1F0E6B2D93A7}"); }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD to read.", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddIntegerParameter("Ids", "Ei", "Edge identifiers.", GH_ParamAccess.list);
      pManager.AddIntervalParameter(
        "Sharpness", "Sh",
        "Edge sharpness, from 0 (smooth) to 1 (sharpest). The two ends of an edge can have different "
        + "sharpness, so this is a domain: both ends are equal for a constant sharpness. Crease edges "
        + "report 0; use the Crease output to tell them apart.",
        GH_ParamAccess.list);
      pManager.AddBooleanParameter("Crease", "C", "True for crease edges.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD subd = null;
      if (!access.GetData(0, ref subd) || subd == null)
        return;

      // All three arrays share this size and the running index below, so entry k of each output
      // describes the same edge.
      int count = subd.Edges.Count;
      var ids = new GH_Integer[count];
      var sharpness = new GH_Interval[count];
      var creases = new GH_Boolean[count];

      int index = 0;
      foreach (SubDEdge edge in subd.Edges)
      {
        // The two indexed values are the edge's end sharpness values, which become T0 and T1 in
        // that order: ends of 0 and 4 give the interval 0 to 1.
        SubDEdgeSharpness e = edge.GetSharpness(false);
        // The edge Id is cast down to int to fit the integer output.
        ids[index] = new GH_Integer((int)edge.Id);
        sharpness[index] = new GH_Interval(new Interval(
          SubDSharpnessScale.ToNormalized(e[0]),
          SubDSharpnessScale.ToNormalized(e[1])));
        // The tag is read separately because the sharpness interval alone does not show whether an
        // edge is a crease.
        creases[index] = new GH_Boolean(edge.Tag == SubDEdgeTag.Crease);
        index++;
      }

      access.SetDataList(0, ids);
      access.SetDataList(1, sharpness);
      access.SetDataList(2, creases);
    }
  }

  public class SubDSetEdgeSharpnessComponent : GH_Component
  {
    public SubDSetEdgeSharpnessComponent()
      : base("Set SubD Edge Sharpness", "SubDSetSharp", "Set the sharpness of SubD edges.", "Surface", "SubD")
    { }

    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.hidden; }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("{2E9C4D07-5B3A-41F6-9E8B-0A7C5D14F2BE}"); }
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "SubD to modify.", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Ids", "Ei", "Identifiers of the edges to change.", GH_ParamAccess.list);
      pManager.AddGenericParameter(
        "Sharpness", "Sh",
        "Sharpness to apply, from 0 (smooth) to 1 (sharpest). A single number sets the same sharpness at "
        + "both ends of an edge. Passing in a Domain applies a varying sharpness, ramping from the start "
        + "of the edge to its end. Supply one value to use for every edge, or one per edge to pair with "
        + "the identifiers. Use the SubD Edge Tags component to make an edge a crease.",
        GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddSubDParameter("SubD", "S", "Modified SubD.", GH_ParamAccess.item);
    }

    /// <summary>
    /// Turns one sharpness input into a range without checking its bounds; the caller checks 0..1.
    /// A domain is tried first and kept as is, a number becomes a zero-length range (0.3 gives 0.3
    /// to 0.3), and then anything convertible to a domain is used. It returns false for null input
    /// or an invalid range.
    /// </summary>
    private static bool TryGetNormalizedRange(IGH_Goo goo, out Interval range)
    {
      range = Interval.Unset;
      if (goo == null)
        return false;

      // A domain applies a sharpness that varies along the edge.
      var interval = goo as GH_Interval;
      if (interval != null)
      {
        range = interval.Value;
        return range.IsValid;
      }

      // A single number applies the same sharpness at both ends.
      double value;
      if (GH_Convert.ToDouble(goo, out value, GH_Conversion.Secondary))
      {
        range = new Interval(value, value);
        return true;
      }

      // Anything else that converts to a domain is used as well.
      Interval converted = Interval.Unset;
      if (GH_Convert.ToInterval(goo, ref converted, GH_Conversion.Secondary))
      {
        range = converted;
        return range.IsValid;
      }

      return false;
    }

    protected override void SolveInstance(IGH_DataAccess access)
    {
      SubD subd = null;
      if (!access.GetData(0, ref subd) || subd == null)
        return;

      var ids = new List<int>();
      // The return value is ignored; an empty id list is reported just below.
      access.GetDataList(1, ids);

      var values = new List<IGH_Goo>();
      access.GetDataList(2, values);

      // With nothing to change, the input SubD is passed through so downstream components still
      // receive it.
      if (ids.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No edge identifiers supplied, the SubD is unchanged.");
        access.SetData(0, subd);
        return;
      }

      if (values.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No sharpness supplied, the SubD is unchanged.");
        access.SetData(0, subd);
        return;
      }

      // One value applies to every edge. Any other count pairs up with the ids, and a short
      // list repeats its last value over the remaining edges.
      if (values.Count != 1 && values.Count != ids.Count)
      {
        // Processing continues after this error, using the last-value reuse described above.
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
          "Supply either one sharpness for all edges, or one per edge. The last value is reused for the remaining edges.");
      }

      // Edges that take the same sharpness are applied in a single call.
      var byValue = new Dictionary<SubDEdgeSharpness, List<int>>();
      for (int i = 0; i < ids.Count; i++)
      {
        int id = ids[i];
        // Non-positive ids are skipped with a remark while the remaining ids are still processed.
        if (id <= 0)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, id + " is not a valid SubD edge identifier.");
          continue;
        }

        Interval normalized;
        // Clamps the index to the last value: with 3 ids and 2 values, the third id (i = 2) reads
        // values[1].
        var goo = values[Math.Min(i, values.Count - 1)];
        // One bad value stops the whole run and outputs the input SubD, so no edge changes, not
        // even earlier valid ones, because changes are applied only after the loop.
        if (!TryGetNormalizedRange(goo, out normalized))
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Sharpness must be a number or a domain between 0 and 1.");
          access.SetData(0, subd);
          return;
        }

        // Both ends are checked inclusively, so the domain 0.2 to 1.5 is rejected and 0 to 1 is
        // accepted.
        if (normalized.T0 < 0 || normalized.T0 > 1 || normalized.T1 < 0 || normalized.T1 > 1)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
            "Sharpness must be between 0 and 1. Use the SubD Edge Tags component to make an edge a crease.");
          access.SetData(0, subd);
          return;
        }

        var sharpness = new SubDEdgeSharpness(
          SubDSharpnessScale.ToSharpness(normalized.T0),
          SubDSharpnessScale.ToSharpness(normalized.T1));
        // A third check, made on the converted sharpness pair itself.
        if (sharpness.IsNotValid)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Sharpness must be between 0 and 1.");
          access.SetData(0, subd);
          return;
        }

        List<int> edges;
        // A group is created the first time a sharpness is seen; later ids with an equal sharpness
        // join it in input order, so ids 5 and 7 both set to 0.5 end up in one call.
        if (!byValue.TryGetValue(sharpness, out edges))
        {
          edges = new List<int>();
          byValue.Add(sharpness, edges);
        }

        edges.Add(id);
      }

      // Reached when every id was skipped; the input is returned without making a copy.
      if (byValue.Count == 0)
      {
        access.SetData(0, subd);
        return;
      }

      // Changes are made on a duplicate so the input SubD object is not altered, and one
      // SetEdgeSharpness call is made for each distinct sharpness.
      subd = (SubD)subd.Duplicate();
      foreach (KeyValuePair<SubDEdgeSharpness, List<int>> group in byValue)
        subd.SetEdgeSharpness(group.Value, group.Key, false);

      access.SetData(0, subd);
    }
  }
}
