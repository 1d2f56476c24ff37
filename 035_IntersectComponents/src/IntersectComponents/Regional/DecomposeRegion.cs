/*
 * Splits a region into its boundary curves, one outer curve and its holes for each outer part. For
 * each outer index, the first curve that ToCurves returns is taken as the outer boundary and the
 * remaining curves as holes. The holes are gathered as one array per outer, so the Inner tree has
 * one branch for each outer boundary, in the same order as the Outer twig.
 */
using System.Collections.Generic;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Types;
using Grasshopper2.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Types.Assistant;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
  [IoId("00000000-44f4-49db-8377-a32bdd0ae49e")]
  [Author("ObleDor")]
  public sealed class DecomposeRegion : Component
  {
    public DecomposeRegion() : base(new Nomen("Dissect Region", "Dissect a region into outer and inner boundary curves.", "Intersect", "Region", 20, Rank.Normal)) { }
    public DecomposeRegion(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRegion("Region", "Rg", "Region to dissect.", Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Outer", "Ob", "List of all outer boundary curves.", Access.Twig);
      outputs.AddCurve("Inner", "Ib", "List of all inner boundary, or hole curves.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Region region);
      var outers = new Curve[region.OuterCount];
      // Jagged array with one row of hole curves for each outer loop. Row i lines up with
      // outers[i].
      var inners = new Curve[region.OuterCount][];
      for (int i = 0; i < region.OuterCount; i++)
      {
        var curves = region.ToCurves(i);
        outers[i] = curves[0];
        inners[i] = curves.RemoveAt(0);
      }

      access.SetTwig(0, Garden.TwigFromList(outers));
      access.SetTree(1, Garden.TreeFromArrays(inners));
    }
  }
}
