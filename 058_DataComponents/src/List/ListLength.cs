/*
 * Outputs the number of leaves in a list as one integer. A missing list counts as 0 rather than
 * leaving the output empty.
 */
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-d625-472d-b6e9-04aa3c32c5cc")]
  [Author("ObleDor")]
  public sealed class ListLength : Component
  {
    #region Constructor

    public ListLength()
      : base(new Nomen("List Length", "Count the number of items contained in a list, including all null values.", "Data", "List", 0, Rank.Obscure))
    {
    }

    public ListLength(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
      => inputs.AddGeneric("List", "Li", "List whose items to count.", Access.Twig, Requirement.MayBeMissing).Set(new object?[] { "Tangerine", "Mandarin", "Kumquat" });

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddInteger ("Length", "N",  "Total number of values and nulls in the list.", Access.Item);

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out var twig);
      // The input may be missing, so a null twig is answered with a length of 0 rather than with
      // no value.
      if (twig is null)
      {
        access.SetItem(0, 0);
        return;
      }
      access.SetItem(0, twig.LeafCount);
    }
  }
}
