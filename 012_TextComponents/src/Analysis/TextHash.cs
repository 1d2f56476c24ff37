/*
 * Outputs the value of string.GetHashCode for the input text as an integer.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.Extensions;
using Grasshopper2.Components;
using Grasshopper2.Parameters;

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-6dc3-41f5-bb21-ed3ccd0ead76")]
  public sealed class TextHash : Component
  {
    public TextHash() : base
      (new Nomen("Text Hash",
        "Compute the 32-bit hash of a text.",
        "Text", "Analysis", 1, Rank.Normal))
    { }
    public TextHash(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to hash.", Access.Item)
        .Set("Abcdef");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Hash", "Hs", "Standard 32-bit hash of the input text.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string txt);
      // Equal texts give equal values within the same process. Unequal texts can still share a
      // hash, so a matching value does not prove the texts are equal.
      access.SetItem(0, txt.GetHashCode());
    }
  }
}
