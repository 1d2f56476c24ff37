/*
 * Fills a region by dropping its holes. Outer boundaries nested inside those holes are also
 * removed. The component reports how many holes and how many such outer boundaries were lost.
 */
namespace IntersectComponents.Regional;

[Author("ObleDor")]
[IoId("00000000-eb67-4a8f-a4ad-6b4da7723d22")]
public sealed class RegionWithoutHoles : Component
{
  public RegionWithoutHoles()
    : base(
      new Nomen(
        "Region Without Holes",
        "Remove all holes from a region.",
        "Intersect",
        "Region",
        20,
        Rank.Normal))
  {
  }

  public RegionWithoutHoles(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    ArcCurve[] outers =
    [
      new(new Circle(Plane.WorldXY, 10))
    ];
    // The default holes all lie inside the radius-10 disc. For example, the hole centred at (5,0)
    // with radius 3 reaches x=8, and the hole at (-1,-4) with radius 2 reaches about 6.1 from the
    // origin.
    ArcCurve[] holes =
    [
      new(new Circle(new Point3d(5, 0, 0), 3)),
      new(new Circle(new Point3d(-1, -4, 0), 2)),
      new(new Circle(new Point3d(-2, 3, 0), 1))
    ];
    Region region = Region.CreateFromCurves(outers, holes, requireCoplanar: true);

    inputs.AddRegion("Region", "Rg", "Region with holes to remove.")
      .Set([region]);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Region", "Rg", "Filled region without holes or nested child regions.");
    outputs.AddInteger("Holes", "Hs", "Number of holes removed.");
    outputs.AddInteger("Nested", "Ns", "Number of nested regions removed.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Region region);

    Region filled = region.WithoutHoles();
    access.SetItem(0, filled);
    // Holes is the input's inner boundary count. Nested is the drop in outer boundaries, so 3
    // outers before and 1 after reports 2.
    access.SetItem(1, region.InnerCount);
    access.SetItem(2, region.OuterCount - filled.OuterCount);
  }
}
