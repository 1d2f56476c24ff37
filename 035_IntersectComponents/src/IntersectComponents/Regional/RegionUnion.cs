/*
 * Unions a user-adjustable number of region inputs, each of item access and allowed to be missing.
 * Inputs can be added or removed on the input side. VariableParameterMaintenance renames them
 * after every change. Built-in meta data mixing is switched off before each solution and hidden
 * from the input panel. Process instead passes on meta data from only the regions it actually
 * unions.
 */
using Grasshopper2.UI.InputPanel;
using Grasshopper2.Undo;
namespace IntersectComponents.Regional;

[Author("ObleDor")]
[IoId("00000000-4067-4773-b7ac-349ff210fa95")]
public sealed class RegionUnion : Component
{
  public RegionUnion()
    : base(
      new Nomen(
        "Region Union",
        "Compute the boolean union of planar regions.",
        "Intersect",
        "Operators",
        50,
        Rank.Important))
  {
  }

  public RegionUnion(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddRegion("Region A", "Ra", "First region to combine.", requirement: Requirement.MayBeMissing);
    inputs.AddRegion("Region B", "Rb", "Second region to combine.", requirement: Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRegion("Union", "Un", "Combined region.");
  }

  public override bool CanCreateParameter(Side side, int index)
  {
    return side == Side.Input;
  }

  public override void DoCreateParameter(Side side, int index, ActionList undo)
  {
    Parameters.AddInput(new RegionParameter(Nomen.Empty, Access.Item), index, undo);
  }

  public override bool CanRemoveParameter(Side side, int index)
  {
    // Only inputs can be removed, and only while more than one exists, so at least one input
    // always remains.
    return side == Side.Input && Parameters.InputCount > 1;
  }

  public override void VariableParameterMaintenance()
  {
    Parameters.AutoInputMaintenance(
      "{ordinal} Region",
      "{ordinal} region for union.",
      "R{index}",
      i => i + 1,
      Requirement.MayBeMissing);
  }

  public override void AppendToInputPanel(InputPanel panel)
  {
    base.AppendToInputPanel(panel);
    panel.RemoveCategory("Meta Data Mixing");
  }

  protected override void BeforeProcess(Solution solution)
  {
    // With mixing off, the output meta comes only from BooleanMeta.CommonMeta over the regions
    // that contributed.
    Parameters.MetaMixingBehaviour = MixingBehaviour.None;
  }

  protected override void Process(IDataAccess access)
  {
    List<IPear> pears = new(access.CountIn);
    List<Region> regions = new(access.CountIn);
    for (int i = 0; i < access.CountIn; i++)
    {
      access.GetPear(i, out Pear<Region>? pear);
      // Missing inputs, null items and regions with no outer boundary are skipped. Such regions
      // add nothing to the union and their meta data is ignored.
      if (pear?.Item is not null && pear.Item.OuterCount != 0)
      {
        pears.Add(pear);
        regions.Add(pear.Item);
      }
    }

    if (pears.Count == 0)
    {
      access.AddError("Insufficient Inputs", "At least one region is required for a union.");
      return;
    }

    // A single usable region is passed through as its pear, keeping its item and meta data,
    // without a boolean call.
    if (pears.Count == 1)
    {
      access.SetPear(0, pears[0]);
      return;
    }

    // For example, three inputs where one is missing and one has zero outers leave one region,
    // which is passed through. Two usable regions get unioned.
    Region union = Region.BooleanUnion(regions.ToArray());
    access.SetItem(0, union, BooleanMeta.CommonMeta(pears));
  }
}
