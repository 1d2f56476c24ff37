using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using IoId = GrasshopperIO.IoIdAttribute;

namespace DataComponents.List
{
  /// <summary>
  /// Adds an optional item before and after a list. Either one, both or neither may be supplied.
  /// </summary>
  [IoId("00000000-e15e-43df-a07b-898102e90e1a")]
  [Author("ObleDor")]
  public sealed class BracketList : Component
  {
    #region Constructor

    public BracketList()
      : base(new Nomen("Bracket List", "Insert a value at the start or the end of a list, or both.", "Data", "List", 1, Rank.Q30_Tertiary))
    {
    }

    public BracketList(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
      => inputs.AddGeneric( "Prepend", "Vs", "Optional value to add to the start of the list.", Access.Item, Requirement.Optional)
               .AddGeneric (   "List",  "Li", "List to bracket.",                                Access.List, Requirement.Required).Set(new object?[] { "Banana", "Cherry", "Dewberry" })
               .AddGeneric (  "Append", "Ve", "Optional value to add to the end of the list.",   Access.Item, Requirement.Optional);

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddGeneric("Result", "Li", "Bracketed list.", Access.List);

    protected override void Process(IDataAccess access)
    {
      access.GetIPear( 0,     out var prepend);
      access.GetITwig( 1,     out var twig);
      access.GetIPear( 2,     out var append);

      // With no values supplied, the input list is passed through as it is.
      if (prepend is null && append is null)
      {
        access.SetTwig(0, twig);
        return;
      }
      else if (prepend is null)
      {
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray().Append(append)));
        return;
      }
      else if (append is null)
      {
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray().Insert(0, prepend)));
        return;
      }
      else
      {
        // Appending first keeps index 0 free for the prepend, so three items become five with the
        // new values at positions 0 and 4.
        access.SetTwig(0, Garden.ITwigFromPears(twig.ToPearArray().Append(append).Insert(0, prepend)));
        return;
      }
    }
  }
}
