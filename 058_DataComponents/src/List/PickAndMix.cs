/*
 * Builds an output list by walking an integer pattern and, for each entry, taking the next unused
 * item from the input list that the entry names. Input 0 holds the pattern and every later input
 * is a list, so pattern value k reads input k + 1. Each list keeps its own read cursor, which
 * advances only when that list is picked. The variable-parameter overrides keep the pattern fixed
 * at slot 0 and renumber the list inputs after every change, so their names match the pattern
 * values.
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

  [IoId("00000000-0744-40a0-a3ab-110e04ff705d")]
  [Author("ObleDor")]
  public sealed class PickAndMix:
    Component
  {
    public PickAndMix()
    : base(new Nomen(
      "Pick And Mix",
      "Build a list by picking items one at a time from two or more input lists.",
      "Data",
      "Filter",
      1,
      Rank.Normal))
    {
    }

    public PickAndMix(IReader reader)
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
      // Slot 0 is the pattern, so new lists can only be inserted after it, on the input side.
      return side == Side.Input && index > 0;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // Removal is refused once only the pattern and a single list are left, so at least one list
      // input always remains.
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
      // Input i is named List i-1 because pattern value i-1 reads it; for example, the third input
      // becomes List 1 with fallback name L1.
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

      // There is one cursor per list, and each starts at 0. With the defaults, pattern 0,0,1,1
      // yields Apricot and Banana from list 0, then Lemon and Lime from list 1.
      int[] offsets = new int[lists.Length];

      var output = new System.Collections.Generic.List<IPear>(pattern.LeafCount);
      for (int i = 0; i < pattern.LeafCount; ++i)
      {
        // Stays null for a null pattern entry, an out-of-range index or an exhausted list, so the
        // output has exactly one entry per pattern element.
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
            int offset = offsets[index];
            if (offset >= source.LeafCount)
            {
              access.AddWarning(
                "Input too short.",
                $"The '{access.NameIn(index + 1)}' input has run out of items.");
            }
            else
            {
              pear = source[offset];
              // Only a successful pick moves this list's cursor, so a failed pick does not skip an
              // item.
              offsets[index] += 1;
            }
          }
        }

        output.Add(pear);
      }

      access.SetTwig(0, Garden.ITwigFromPears(output));
    }
  }
}
