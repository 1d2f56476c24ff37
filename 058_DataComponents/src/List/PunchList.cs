/*
 * Removes an inclusive run of items between two indices from a list and outputs the rest. Both
 * indices are checked against the list length, and every failing index raises its own error before
 * the component stops, so the user sees all indexing problems at once. The two indices may arrive
 * in either order.
 */
namespace DataComponents.List
{
  using Grasshopper2;
  using Grasshopper2.Components;
  using Grasshopper2.Data;
  using Grasshopper2.Doc;
  using Grasshopper2.Parameters;
  using Grasshopper2.UI;
  using GrasshopperIO;

  [IoId("00000000-d49a-4752-89b2-23007f9126c2")]
  [Author("ObleDor")]
  public sealed class PunchList:
    Component
  {
    public PunchList()
    : base(new Nomen(
      "Punch List",
      "Exclude a contiguous set of items from a list.",
      "Data",
      "List",
      2,
      Rank.Normal))
    {
    }

    public PunchList(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric(
        "List",
        "Li",
        "List to punch.",
        Access.Twig)
        .Set("Apricot", "Banana", "Lemon", "Kumquat");

      inputs.AddIndex(
        "First Index",
        "Ia",
        "Index of first value to be excluded.",
        Access.Item)
        .Set(1);

      inputs.AddIndex(
        "Second Index",
        "Ib",
        "Index of last value to be excluded.",
        Access.Item)
        .Set(2);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "Punched List",
        "Li",
        "List containing only the items before and after the excluded range.",
        Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      int count = list.LeafCount;

      access.GetIndex(1, count, out int start);
      access.GetIndex(2, count, out int end);

      // Collects failures instead of returning at the first one, so an error on the first index
      // does not hide one on the second.
      bool earlyExit = false;
      if (start < 0)
      {
        IParameter p = Parameters.Input(1);
        access.AddError(
          CommonMessages.IndexTooLowText(p),
          CommonMessages.IndexTooLowInfo(p),
          CommonMessages.IndexingActions(p));
        earlyExit = true;
      }
      else if (start >= count)
      {
        // An empty list always fails here or in the negative branch, because count is 0.
        IParameter p = Parameters.Input(1);
        access.AddError(
          CommonMessages.IndexTooHighText(p),
          CommonMessages.IndexTooHighInfo(p),
          CommonMessages.IndexingActions(p));
        earlyExit = true;
      }

      if (end < 0)
      {
        IParameter p = Parameters.Input(2);
        access.AddError(
          CommonMessages.IndexTooLowText(p),
          CommonMessages.IndexTooLowInfo(p),
          CommonMessages.IndexingActions(p));
        earlyExit = true;
      }
      else if (end >= count)
      {
        IParameter p = Parameters.Input(2);
        access.AddError(
          CommonMessages.IndexTooHighText(p),
          CommonMessages.IndexTooHighInfo(p),
          CommonMessages.IndexingActions(p));
        earlyExit = true;
      }
      // Leaves without setting any output whenever either index was rejected.
      if (earlyExit) return;

      // Orders the pair so reversed inputs work. With four items, indices 2 and 1 become 1 and 2,
      // and the count (2 - 1) + 1 removes two items, leaving Apricot and Kumquat.
      Maths.Sort(ref start, ref end);
      access.SetTwig(0, list.RemoveRange(start, (end - start) + 1));
    }
  }
}
