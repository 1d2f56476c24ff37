/*
 * Defines a migration-aide component that takes a twig of regions and returns one flat twig of
 * their boundary curves. Process reads the twig, walks each non-null region and appends the curves
 * for every outer index in order. The second constructor rebuilds the component from an IReader.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2;

namespace IntersectComponents.Regional
{
  [IoId("00000000-7023-402e-a4d1-ff51d649fa07")]
  [Author("PatQ")]
  public sealed class RegionCurvesMigration : MigrationAideComponent
  {
    public RegionCurvesMigration()
    : base("Region Curves", "List the boundary curves of all regions, outer boundaries followed by their holes.", "Intersect", "Region")
    {
    }

    public RegionCurvesMigration(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRegion("Regions", "Rg", "Regions whose boundaries to list.", Access.Twig, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curves", "Cr", "Boundary curves of all regions.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // Region boundaries - outer for each component then its holes
      access.GetTwig(0, out Twig<Region>? regions);
      var list = new List<Curve>();

      // A missing twig leaves the list empty, so an empty twig is still written to the output.
      if (regions is not null)
      {
        foreach (var region in regions.NonNullItems)
        {
          // Example: regions with 1 and 2 outer boundaries give three ToCurves calls, concatenated
          // in order with nothing marking which region each curve came from.
          for (var i = 0; i < region.OuterCount; i++)
          {
            list.AddRange(region.ToCurves(i));
          }
        }
      }

      access.SetTwig(0, Garden.TwigFromList(list));
    }
  }
}
