/*
 * Searches a list for every index that holds a given value and outputs those indices along with
 * their count. When the search value is missing, null entries are searched for; otherwise each
 * non-null item is compared with the value through Blob equality.
 */
using System.Collections.Generic;
using System.Linq;
using DataComponents.Tree;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using static Grasshopper2.Types.AgnosticHashSet;
using GrasshopperIO;

namespace DataComponents.Tree
{
  // The IO attribute guarantees this component's data will remain usable in the future.
  [IoId("00000000-446b-4da6-b077-40eef35d3cb1")]
  [Author("ObleDor")]
  public sealed class FindValues : Component
  {
    public FindValues()
      : base(new Grasshopper2.UI.Nomen("Find Values", "Find all indices where a specific value occurs in a list.", "Data", "List", 10, Grasshopper2.UI.Rank.Obscure))
    {
    }

    public FindValues(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var list = inputs.AddGeneric("List", "Li", "List to search.", Access.Twig);
      list.Set(new object?[] { "Apricot", null, "Cherry", null, "Lime" });

      var find = inputs.AddGeneric("Find", "Fi", "Value to search for.", Access.Item, Requirement.MayBeMissing);
      find.Set(new IPear[] { null! });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Indices", "Ix", "Indices of all items which match the search value.", Access.Twig);
      outputs.AddInteger("Count", "Cn", "Number of matching values.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      access.GetIPear(1, out IPear find);

      // An empty list yields an empty index twig and a count of zero.
      if (list.LeafCount == 0)
      {
        access.SetTwig(0, Garden.TwigEmpty<int>());
        access.SetItem(1, 0);
        return;
      }

      List<Pear<int>> matched = new List<Pear<int>>();

      if (find is null)
      {
        // Look for nulls
        for (int i = 0; i < list.LeafCount; ++i)
          if (list.NullAt(i)) matched.Add(Pear<int>.Create(i));
      }
      else
      {
        // Look for value matches
        Blob key = new Blob(find);
        for (int i = 0; i < list.LeafCount; ++i)
        {
          // Null entries never match a non-null search value.
          if (list.NullAt(i)) continue;
          Blob item = new Blob(list[i]);
          // Each value match carries the list item's meta data onto its index.
          if (key.Equals(item))
            matched.Add(Pear<int>.Create(i, list.MetaAt(i)));
        }
      }


      access.SetTwig(0, Garden.TwigFromPears(matched));
      // The count always equals the number of indices output.
      access.SetItem(1, matched.Count);
    }
  }
}
