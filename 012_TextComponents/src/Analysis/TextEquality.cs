/*
 * Compares two texts ordinally, code unit by code unit, with no culture, case folding or
 * normalisation. The defaults "ABCDEF" and "Abcdef" are therefore reported as unequal.
 */
using System;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Parameters;

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-9edc-4c9c-b06f-aab09d111745")]
  public sealed class TextEquality : Component
  {
    public TextEquality() : base
      (new Nomen("Text Equality",
        "Determine whether two texts are equal in a language unspecific way.",
        "Text", "Analysis", 1, Rank.Obscure))
    { }
    public TextEquality(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("First Text", "Ta", "First text for equality comparison.", Access.Item)
        .Set("ABCDEF");
      inputs.AddText("Second Text", "Tb", "Second text for equality comparison.", Access.Item)
        .Set("Abcdef");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Equality", "Eq", "True if the texts are equal character by character. QQ", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string ta);
      access.GetItem(1, out string tb);

      // The static string.Equals does not throw on null: two nulls are equal, and null against a
      // non-null text is not. Precomposed and decomposed spellings of the same letter count as
      // different here.
      access.SetItem(0, string.Equals(ta, tb, StringComparison.Ordinal));
    }
  }
}
