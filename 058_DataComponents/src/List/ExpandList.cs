/*
 * Lengthens a list to a target item count by repeating its items according to a chosen
 * ExpandMethod, which defaults to Wrap. The target count is first passed through RectifyDomain
 * with a range that starts at the list's own length, and then handed to the twig's Expand method
 * together with the method.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-97e9-41db-8ff9-0a49b27bd09c")]
  [Author("ObleDor")]
  public sealed class ExpandList : Component
  {
    #region Constructor

    public ExpandList()
      : base(new Nomen("Expand", "Lengthen a list by repeating its items according to a specified repetition method.", "Data", "List", 1, Rank.Obscure))
    {
    }

    public ExpandList(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric(  "List",   "Li", "List to expand.",       Access.Twig, Requirement.MustExist)
                       .Set(new object[] {"Apricot", "Banana", "Lemon"});
        // The UiInteger starts at 5, but Process still checks the incoming value, because wired
        // data can arrive from outside that slider.
        inputs.AddInteger(  "Target", "Tn", "Number of items after expansion.",    new UiInteger(5, 1, 1_000), Access.Item, Requirement.MustExist);
        inputs.AddEnum<ExpandMethod>("Method", "Me", "Item repetition method.", ExpandMethod.Wrap, Access.Item, Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Result", "Li", "Expanded list with repeated items.", Access.Twig);

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig? twig);
      access.GetItem(     1, out int targetCount);
      access.GetItem(     2, out ExpandMethod method);

      // The range runs from the current leaf count up to one billion. A three-item list with a
      // target of 2 is therefore held to a range that starts at 3, so a target below the list's
      // length is not passed through as given.
      access.RectifyDomain(ref targetCount, (twig.LeafCount, 1_000_000_000), "target count");

      access.SetTwig       (0, twig.Expand(targetCount, method));
      return;
    }
  }
}
