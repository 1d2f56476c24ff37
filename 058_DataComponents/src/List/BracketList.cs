/*
 * Adds an optional value before the first item and after the last item of a list, for each input
 * list. Each optional value that is present goes onto the pear array built from the list, and the
 * result is rebuilt as a twig. If neither value is present, the input list is passed through
 * unchanged.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-e15e-43df-a07b-898102e90e1a")]
  [Author("ObleDor")]
  public sealed class BracketList : Component
  {
    #region Constructor

    public BracketList()
      : base(new Nomen("Bracket List", "Insert a value at the start or the end of a list, or both.", "Data", "List", 1, Rank.Obscure))
    {
    }

    public BracketList(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric( "Prepend", "Vs", "Optional value to add to the start of the list.", Access.Item, Requirement.MayBeMissing);
        inputs.AddGeneric (   "List",  "Li", "List to bracket.",                                Access.Twig, Requirement.MustExist).Set(new object?[] { "Banana", "Cherry", "Dewberry" });
        inputs.AddGeneric (  "Append", "Ve", "Optional value to add to the end of the list.",   Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Result", "Li", "Bracketed list.", Access.Twig);

    protected override void Process(IDataAccess access)
    {
      access.GetIPear( 0,     out var prepend);
      access.GetITwig( 1,     out var twig);
      access.GetIPear( 2,     out var append);

      // With neither optional value there is nothing to add, so the incoming twig is output
      // directly and never converted to pears.
      if (prepend is null && append is null)
      {
        access.SetTwig(0, twig);
        return;
      }
      else if (prepend is null)
      {
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray(ToArrayMethod.Always).Append(append)));
        return;
      }
      else if (append is null)
      {
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray(ToArrayMethod.Always).Insert(0, prepend)));
        return;
      }
      else
      {
        // The append runs before the insert at 0, so the appended value still lands after the
        // original last item. For example, Apricot + [Banana, Cherry, Dewberry] + Elderberry gives
        // Apricot, Banana, Cherry, Dewberry, Elderberry.
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray(ToArrayMethod.Always).Append(append).Insert(0, prepend)));
        return;
      }
    }
  }
}
