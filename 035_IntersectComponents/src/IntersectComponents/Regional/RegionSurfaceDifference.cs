/*
 * Subtracts one or more surfaces from a planar region and outputs what is left. Process looks at
 * the surface input's access when it runs. With item access it reads one surface. With list access
 * it reads every non-null item. Each surface is converted to a Brep and subtracted from the
 * running result, and that result feeds the next subtraction.
 */
namespace IntersectComponents.Regional;

[Author("ObleDor")]
[IoId("00000000-59e7-4b4b-a1c7-9307e9ca2726")]
public sealed class RegionSurfaceDifference : Component
{
  public RegionSurfaceDifference()
    : base(
      new Nomen(
        "Region Surface Difference",
        "Perform a boolean difference between a region and a surface.",
        "Intersect",
        "Operators",
        55,
        Rank.Normal))
  {
  }

  public RegionSurfaceDifference(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    // The default inputs are a radius-10 disc on world XY with no holes and a radius-4 sphere
    // centred at (4,2,2). The sphere reaches below z=0, so it cuts a piece out of the disc.
    Region region = Region.CreateFromCurves(
      new ArcCurve(new Circle(Plane.WorldXY, 10)),
      []);

    Sphere surface = new(new Point3d(4, 2, 2), 4);

    inputs.AddRegion("Region", "Rg", "Region to intersect.")
      .Set([region]);
    inputs.AddSurface("Surface", "Sf", "Surface to subtract.")
      .Set([surface]);

    inputs[1].AccessVariability = AccessVariability.None;
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Region", "Rg", "Remaining region after subtraction.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Region region);

    List<object?> surfaces = [];
    // Item access gives a single surface, which may be null. Twig access collects only the
    // non-null items.
    if (access.AccessIn(1) == Access.Item)
    {
      access.GetItem(1, out object? surface);
      surfaces.Add(surface);
    }
    else
    {
      access.GetITwig(1, out ITwig surfaceTwig);
      surfaces.AddRange(surfaceTwig.NonNullItems);
    }

    // If the twig has no items, the loop never runs and the input region is passed through
    // unchanged.
    Region result = region;
    foreach (object? surface in surfaces)
    {
      Brep brep = SurfaceBroker.ToBrep(surface);
      result = result.BooleanDifference(brep);
      // Subtracting more cannot restore area, so once no outer boundary remains the rest of the
      // surfaces are skipped.
      if (result.OuterCount == 0)
      {
        break;
      }
    }

    access.SetItem(0, result);
  }
}
