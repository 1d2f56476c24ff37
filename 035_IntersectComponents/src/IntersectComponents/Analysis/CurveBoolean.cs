/*
 * Converts the curve twig into Rhino curves and the optional seed points into valid points, then
 * passes both to Curve.CreateBooleanRegions on the world XY plane and builds one region for each
 * boundary set it returns. Two index lists record which input leaves survived conversion. Because
 * of them, the curve maps, point maps and attached metadata refer to original input positions
 * rather than positions in the filtered lists. When seeds are present, any region not claimed by a
 * seed is dropped along with its curve map. Finally all three outputs are reordered together by
 * one sort key per region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using IntersectComponents.Regional;
using Rhino.Geometry;

namespace IntersectComponents.Analysis;

[IoId("00000000-4270-48ab-b38e-1abd05934e94")]
[Author("JaneD")]
public sealed class CurveBoolean : Component, IPinCushion
{
  public CurveBoolean() : base(new Nomen("Curve Boolean", "Find regions bounded by curves.", "Intersect", "Operators", 55, Rank.Normal))
  {
  }

  public CurveBoolean(IReader reader) : base(reader)
  { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curves", "Cr", "Boundary curves.", Access.Twig);
    inputs.AddPoint("Points", "Pt", "Optional region seed points. If omitted, all regions will be found.", Access.Twig, Requirement.MayBeMissing);
    inputs.AddBoolean("Combine", "Cb", "True to combine contiguous regions.",
      ("Combine", "Combine regions that share at least one edge."),
      ("Separate", "Keep touching regions separate.")).Set(false);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Regions", "Rg", "Regions based on curve boundaries and seed points.", Access.Twig);
    outputs.AddText("Curve Map", "Mc", "List of curve indices contributing to each region.", Access.Twig);
    outputs.AddText("Point Map", "Mp", "List of point indices contributing to each region.", Access.Twig);
  }

  /// <summary>
  /// Only the absolute tolerance pin is offered here; Process reads the tolerance through
  /// GetTolerance.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetITwig(0, out var curveTwig);
    access.GetTwig<Point3d>(1, out var endPoints);
    access.GetItem<bool>(2, out var combine);
    access.GetTolerance(out double tolerance);

    // nativeCurves and validCurveIndices grow in step, so validCurveIndices[k] is the input leaf
    // index of nativeCurves[k]; for example, if leaf 1 is null, inputs 0, 2 and 3 become native
    // curves 0, 1 and 2.
    var nativeCurves = new List<Curve>(curveTwig.ItemCount);
    var validCurveIndices = new List<int>(curveTwig.ItemCount);
    for (int i = 0; i < curveTwig.LeafCount; i++)
    {
      if (curveTwig.NullAt(i))
        continue;

      object item = curveTwig.ItemAt(i);
      var assistant = TypeAssistantServer.FindCurveAssistant(item);
      // Items with no curve assistant are skipped without a message, whereas items whose
      // conversion fails raise an error.
      if (assistant is null)
        continue;

      var c = assistant.ConvertToRhinoCurve(item);
      if (c is null)
      {
        access.AddError("Invalid Curve", "Input could not be converted to a Rhino compliant curve.");
        continue;
      }

      nativeCurves.Add(c);
      validCurveIndices.Add(i);
    }

    // A missing Points input becomes an empty twig, so the loop below and the metadata call later
    // work on an empty twig instead of null.
    endPoints ??= Garden.TwigEmpty<Point3d>();
    var nativeEndPoints = new List<Point3d>(endPoints.ItemCount);
    var validPointIndices = new List<int>(endPoints.ItemCount);
    for (int i = 0; i < endPoints.LeafCount; i++)
    {
      if (endPoints.NullAt(i))
        continue;

      var pt = endPoints.ItemAt(i);
      if (pt.IsValid)
      {
        nativeEndPoints.Add(pt);
        validPointIndices.Add(i);
      }
      else
      {
        // Invalid points are reported but kept out of both lists, which keeps validPointIndices
        // aligned with nativeEndPoints.
        access.AddError("Invalid Point", "Only valid points may be used as region seeds.");
      }
    }

    // An empty seed list asks for every region, as the Points input description states.
    var crs = Curve.CreateBooleanRegions(nativeCurves, Plane.WorldXY, nativeEndPoints, combine, tolerance);

    var pears = new List<Pear<Region>>(crs.RegionCount);
    var curveMaps = new List<string>();
    var pointMaps = new List<string>();
    var indexSorter = new List<int>();

    // cToX turns each curve index known to the result back into an input leaf index, so cmap lists
    // input positions.
    var cToX = validCurveIndices.ToArray();
    for (int i = 0; i < crs.RegionCount; i++)
    {
      var curves = crs.RegionCurves(i);
      // The first boundary curve is used as the outer edge; any curves after index 0 become inner
      // boundaries, or null if there is only one curve.
      var outer = curves[0];
      var inner = curves.Length > 1 ? curves.RemoveAt(0) : null;
      var cmap = crs.RegionIndices(i, cToX);
      curveMaps.Add(string.Join(" ", cmap));

      int[] pmap = null;
      // Without seeds the region index itself is the sort key, so the result order is kept.
      if (crs.PointCount == 0)
      {
        pointMaps.Add(string.Empty);
        indexSorter.Add(i);
      }
      else
      {
        // Collects the input index of every valid seed that the result assigned to region i,
        // translated through validPointIndices.
        var p_to_x = new List<int>();
        for (int j = 0; j < crs.PointCount; j++)
        {
          if (crs.RegionPointIndex(j) == i)
            p_to_x.Add(validPointIndices[j]);
        }

        // A region with seeds but no matching point is skipped and its curve map is withdrawn.
        if (p_to_x.Count == 0)
        {
          access.AddWarning("Invalid Region", "An invalid region disassociated from any point was returned and will be ignored.");
          // The curve map was added before this check, so it is removed here to keep curveMaps
          // aligned with pears and pointMaps.
          curveMaps.RemoveAt(curveMaps.Count - 1);
          continue;
        }
        else
        {
          // No harm in serializing maps that are more likely human-friendly by index sorting.
          p_to_x.Sort();
          pointMaps.Add(string.Join(" ", p_to_x));
          // The lowest seed index becomes the sort key; for example, seeds 4 and 1 give the map "1
          // 4" and the key 1.
          indexSorter.Add(p_to_x[0]);
          pmap = p_to_x.ToArray();
        }
      }

      // Merges metadata from the contributing points and curves; pmap stays null when there are no
      // seeds.
      var meta = MetaData.Merge(MergeBehaviour.Keep,
        [BooleanMeta.CommonMeta(endPoints, pmap), BooleanMeta.CommonMeta(curveTwig, cmap)]);
      pears.Add(Garden.Pear(Region.CreateFromCurves(outer, inner), meta));
    }

    var ps = pears.ToArray();
    var cs = curveMaps.ToArray();
    var ss = pointMaps.ToArray();
    // SortMap builds one permutation from the keys and applies it to all three arrays, so each
    // index still refers to the same region; for example, keys [3, 0] swap the two entries.
    indexSorter.ToArray().SortMap(out var sm);
    ps = sm.Apply(ps);
    cs = sm.Apply(cs);
    ss = sm.Apply(ss);

    access.SetTwig(0, Garden.TwigFromPears(ps));
    access.SetTwig(1, cs);
    access.SetTwig(2, ss);
  }
}
