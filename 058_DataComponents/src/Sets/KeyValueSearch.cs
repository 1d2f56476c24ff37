/*
 * Looks up a search value among a list of keys and outputs the value at the same position in a
 * parallel values list, together with its index. Keys and values must have equal counts, otherwise
 * an error is raised. Keys are compared through AgnosticHashSet.Blob equality, the first matching
 * key wins, and -1 is output when nothing matches.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;

namespace DataComponents.Sets
{
  [IoId("00000000-0b31-4da6-88aa-8e41fc07944b")]
  [Author("JaneQ")]
  public sealed class KeyValueSearch : Component
  {
    public KeyValueSearch()
      : base(new Grasshopper2.UI.Nomen("Key Value Search", "Find a matching key in a list and output the value associated with it.", "Data", "List", 10, Grasshopper2.UI.Rank.Normal))
    {
    }

    public KeyValueSearch(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var keys = inputs.AddGeneric("Keys", "Ks", "List of keys to search in.", Access.Twig);
      keys.Set(
        ["Apricot", "Banana", "Cherry", "Lime", "Lemon"]);
      var values = inputs.AddGeneric("Values", "Vs", "List of associated values, one for each key.", Access.Twig);
      values.Set(
        [
          Colour.FromEto(StandardColours.Apricot),
          Colour.FromEto(StandardColours.Yellow),
          Colour.FromEto(StandardColours.CherryBlossomPink),
          Colour.FromEto(StandardColours.Lime),
          Colour.FromEto(StandardColours.Lemon)
        ]);
      var search = inputs.AddGeneric("Search", "Se", "Key to search for.", Access.Item, Requirement.MustExist);
      // With these defaults Lime is found at index 3, so the output is the Lime colour and index
      // 3.
      search.Set(["Lime"]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Value", "Vl", "Value associated with the found key.", Access.Item);
      outputs.AddInteger("Index", "Ix", "Index of the found key, or -1 if no key matched the search.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig keyTwig);
      access.GetITwig(1, out ITwig valTwig);
      access.GetIPear(2, out IPear? hintPear);

      // The values are matched to keys by index, so any difference in length stops processing with
      // an error and index -1.
      if (keyTwig.LeafCount != valTwig.LeafCount)
      {
        access.AddError("Mismatched Lists", "The key and value lists must be of the same size.");
        access.SetItem(1, -1);
        return;
      }

      // A missing search value matches the first null key, mirroring how non-null values match
      // equal keys.
      if (hintPear is null)
      {
        // search for a null value in the key twig
        // and output the item in valTwig at the same index.
        // Return early once we find a match.
        for (int i = 0; i < keyTwig.LeafCount; i++)
        {
          if (keyTwig.NullAt(i))
          {
            access.SetPear(0, valTwig[i]);
            access.SetItem(1, i);
            return;
          }
        }
      }
      else
      {
        // The search value is wrapped once outside the loop; each non-null key is wrapped per
        // iteration and compared with it.
        var hint = new AgnosticHashSet.Blob(hintPear);
        for (int i = 0; i < keyTwig.LeafCount; i++)
        {
          // Null keys are skipped, so a Blob is only built from present values and a non-null
          // search never matches a null key.
          if (keyTwig.NullAt(i))
          {
            continue;
          }

          var blob = new AgnosticHashSet.Blob(keyTwig[i]);
          if (hint.Equals(blob))
          {
            access.SetPear(0, valTwig[i]);
            access.SetItem(1, i);
            return;
          }
        }
      }

      // if we got this far we didnt find a match.
      access.SetItem(1, -1);
    }
  }
}
