/*
 * Builds an output list from an integer pattern in which entry i chooses which input list supplies
 * the item at position i, so the lists compete for each position instead of being consumed in
 * turn. Input 0 holds the pattern and input k + 1 holds the list for pattern value k. A list
 * shorter than the pattern gives its last item for positions past its end, with a warning. A
 * missing or empty list, a null pattern entry or an out-of-range value yields null at that
 * position.
 */
namespace DataComponents.List
{
  using Grasshopper2;
  using Grasshopper2.Components;
  using Grasshopper2.Data;
  using Grasshopper2.Doc;
  using Grasshopper2.Parameters;
  using Grasshopper2.Parameters.Standard;
  using Grasshopper2.UI;
  using Grasshopper2.Undo;
  using GrasshopperIO;

  [IoId("00000000-3453-4135-9c36-03bdbc547928")]
  [Author("ObleDor")]
  public sealed class PickOrOmit:
    Component
  {
    public PickOrOmit()
    : base(new Nomen(
      "Pick And Omit",
      "Build a list by picking from competing items in two or more input lists.",
      "Data",
      "Filter",
      1,
      Rank.Normal))
    {
    }

    public PickOrOmit(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger(
        "Pattern",
        "Pt",
        "Picking pattern. " +
        "Each integer in this pattern specifies " +
        "from which input list the next item is picked. " +
        "The output will contain as many items " +
        "as there are elements in the pattern.",
        Access.Twig,
        Requirement.MayBeMissing)
        .Set(0, 0, 1, 1);

      inputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Twig,
        Requirement.MayBeNull)
        .Set("Apricot", "Banana", "Cherry", "Dewberry");

      inputs.AddGeneric(
        string.Empty,
        string.Empty,
        string.Empty,
        Access.Twig,
        Requirement.MayBeNull)
        .Set("Lemon", "Lime", "Orange", "Kumquat");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "List",
        "Li",
        "List with individually picked items.",
        Access.Twig);
    }

    public override bool CanCreateParameter(Side side, int index)
    {
      // Slot 0 is the pattern, so lists can only be added after it, on the input side.
      return side == Side.Input && index > 0;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // Removal is refused once only the pattern and one list remain.
      if (Parameters.InputCount < 3) return false;

      return side == Side.Input && index > 0;
    }

    public override void DoCreateParameter(
      Side side, int index, ActionList undo)
    {
      if (side == Side.Input && index > 0)
        Parameters.AddInput(
          new GenericParameter(Nomen.Empty, Access.Twig), index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      // Renames inputs 1 onward so that input i reads as List i-1, matching the pattern value that
      // selects it.
      for (int i = 1; i < Parameters.InputCount; ++i)
      {
        IParameter p = Parameters.Input(i);
        p.Requirement = Requirement.MayBeNull;
        p.ModifyNameAndInfo(
          $"List {i - 1}",
          $"Input list associated with pattern integer {i - 1}.");
        p.FallbackName = $"L{i - 1}";
      }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<int> pattern);

      ITwig[] lists = new ITwig[access.CountIn - 1];
      for (int i = 1; i < access.CountIn; ++i)
      {
        access.GetITwig(i, out ITwig list);
        lists[i - 1] = list;
      }

      var output = new System.Collections.Generic.List<IPear>(pattern.LeafCount);
      for (int i = 0; i < pattern.LeafCount; ++i)
      {
        // Stays null unless a valid pick happens, which keeps exactly one output entry per pattern
        // element.
        IPear pear = null;
        if (!pattern.NullAt(i))
        {
          int index = pattern.ItemAt(i);
          if (index < 0 || index >= lists.Length)
          {
            access.AddWarning(
              "Out of range pattern index.",
              $"The '{access.NameIn(0)}' input contains an " +
              "index which exceeds the collection of input lists.");
          }
          else
          {
            ITwig source = lists[index];
            // An absent or empty list has no last item to fall back on, so the position stays null
            // instead.
            if (source is null || source.LeafCount == 0)
            {
              access.AddWarning(
                "Empty Input",
                $"The '{access.NameIn(index + 1)}' input has no values to pick from.");
            }
            else
            {
              // The item index is the pattern position itself, not a per-list cursor. With the
              // defaults, pattern 0,0,1,1 yields Apricot, Banana, Orange and Kumquat.
              int offset = i;
              if (offset >= source.LeafCount)
              {
                access.AddWarning(
                  "Insufficient Input",
                  $"The '{access.NameIn(index + 1)}' input has run out of items. The last available value will be reused.");
                // Clamps to the last item, so a two-item list picked at position 3 returns its
                // item at index 1.
                offset = source.LeafCount - 1;
              }

              pear = source[offset];
            }
          }
        }

        output.Add(pear);
      }

      access.SetTwig(0, Garden.ITwigFromPears(output));
    }
  }
}
