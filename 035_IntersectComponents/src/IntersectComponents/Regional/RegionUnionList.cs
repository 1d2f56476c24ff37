/*
 * Unions every region of one list into a single region. The input uses twig access, so each
 * Process call receives a whole list rather than one item. Null entries are dropped before the
 * union.
 */
namespace IntersectComponents.Regional;

[Author("ObleDor")]
[IoId("00000000-f576-4380-8efa-1b1722aede62")]
public sealed class RegionUnionList : Component
{
  public RegionUnionList()
    : base(
      new Nomen(
        "Region Union List",
        "Compute the region union of a list of planar regions.",
        "Intersect",
        "Operators",
        50,
        Rank.Normal))
  {
  }

  public RegionUnionList(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddRegion("Regions", "Rg", "Closed, planar regions to combine.", Access.Twig);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Union", "Un", "Combined region.");
  }

  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<Region> regions);
    Region union = Region.BooleanUnion(regions.NonNullItems.ToArray());
    // Only the union geometry is set; no meta data from the inputs is attached here.
    access.SetItem(0, union);
  }
}
