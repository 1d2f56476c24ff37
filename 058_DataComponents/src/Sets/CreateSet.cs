/*
 * Reduces a list to its distinct values in first-seen order, and outputs a boolean mask marking
 * which input positions were kept. Process reads the whole twig and walks it once with an
 * AgnosticHashSet. For non-empty input it outputs the reduced twig and the mask, and the mask
 * always has the same length as the input.
 */
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;

namespace DataComponents.Sets
{
  [IoId("00000000-8a84-4d0e-acb0-dbd4d5498f30")]
  [Author("JaneQ")]
  public sealed class CreateSet : Component
  {
    public CreateSet()
      : base(new Nomen(
          "Create Set",
          "Create a valid set out of a list of values. Valid sets contain only unique elements.",
          "Data", "Sets", 1, Grasshopper2.UI.Rank.Important))
    { }

    public CreateSet(IReader reader)
      : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
      var param = inputs.AddGeneric(
        "List", "Li", "Source list containing all elements for the set.", Access.Twig);

      // With these defaults the result is Apricot, Banana, Cherry, Lemon, and the mask is true,
      // true, true, false, false, true.
      param.Set(["Apricot", "Banana", "Cherry", "Banana", "Apricot", "Lemon"]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(
        "Set", "St", "Set containing only the unique elements in the input list.", Access.Twig);
      outputs.AddBoolean(
        "Filter", "Fl", "Retention filter applied to the input list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      // Get the data tree from the input parameter.
      access.GetITwig(0, out ITwig tw);

      // If we have 0 or 1 values, lets exit early and output
      // a mask with a the first item retained.
      bool[] mask = new bool[tw.LeafCount];
      if (tw.LeafCount == 0)
      {
        return;
      }
      else if (tw.LeafCount == 1 || tw.NullCount == tw.LeafCount)
      {
        // With one item, or with only nulls, the result is the first item alone, so only index 0
        // is marked in the mask.
        mask[0] = true;
        tw = Garden.ITwigFromPears(new[] { tw[0] });
      }
      else
      {
        // Create a hash set of the items.
        var hashSet = new AgnosticHashSet();
        var unique = new List<IPear>(tw.LeafCount);
        for (int i = 0; i < tw.LeafCount; i++)
        {
          IPear pear = tw[i];
          // Add returns false for a value already seen, so only the first occurrence of each value
          // is marked; for example, the second Banana at index 3 stays false.
          if (hashSet.Add(pear))
          {
            unique.Add(pear);
            mask[i] = true;
          }
        }

        // The twig is rebuilt only when something was dropped; otherwise the input twig is passed
        // through unchanged.
        if (unique.Count < tw.LeafCount)
        {
          tw = Garden.ITwigFromPears(unique);
        }
      }

      // Output the set.
      access.SetTwig(0, tw);
      access.SetTwig(1, mask);
    }
  }
}
