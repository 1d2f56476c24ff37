/*
 * Splits one region into its disjoint fragments by calling Region.Explode. The fragments are then
 * emitted as a twig of regions.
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
  [IoId("00000000-e6e5-467d-b13b-0b3444b2486b")]
  [Author("ObleDor")]
  public sealed class ExplodeRegion : Component
  {
    public ExplodeRegion() : base(new Nomen("Explode Region", "Explode a region into all disjoint fragments.", "Intersect", "Region", 20, Rank.Normal)) { }
    public ExplodeRegion(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRegion("Region", "Rg", "Region to explode.", Access.Item);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRegion("Regions", "Rg", "Disjoint fragments of the region.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Region region);

      // Produces one output item for each fragment that Explode returns.
      access.SetTwig(0, Garden.TwigFromList(region.Explode()));
    }
  }
}
