/*
 * Decides whether two texts are equal under adjustable rules. Whitespace can be collapsed, case
 * can be ignored, and width differences are always ignored. The options are combined into a
 * CompareOptions value and passed, with both texts, to the StringComparison method of the Language
 * from the linguistic pin. A zero result means equal. With the defaults, "ABCDEF" and "Abcdef"
 * compare equal because case is ignored.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using System.Globalization;

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-9864-4a3b-8a58-152dd1f4714a")]
  public sealed class TextEqualityComplex : Component, IPinCushion
  {
    public TextEqualityComplex() : base
      (new Nomen("Text Equality Funky",
        "Determine whether two texts are equal given certain comparison rules.",
        "Text", "Analysis", 1, Rank.Normal))
    { }
    public TextEqualityComplex(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("First Text", "Ta", "First text for equality comparison.", Access.Item)
        .Set("ABCDEF");
      inputs.AddText("Second Text", "Tb", "Second text for equality comparison.", Access.Item)
        .Set("Abcdef");
      inputs.AddBoolean("Ignore Case", "Ic", "Ignore differences in casing.", Access.Item)
        .Set(true);
      inputs.AddBoolean("Ignore Whitespace", "Iw",
        "Ignore differences in whitespace. If enabled, differences in width and type of whitespace are ignored.",
        Access.Item)
        .Set(true);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Equality", "Eq", "True if the texts are equal based on given linguistic rules. QQ", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return LinguisticCulturePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string ta);
      access.GetItem(1, out string tb);
      access.GetItem(2, out bool ignoreCase);
      access.GetItem(3, out bool ignoreSpaces);
      Language loc = default;
      access.GetLanguage(out loc);

      if (ignoreSpaces)
      {
        // Both texts go through CollapseWhiteSpace with the same replacement character, so each
        // side's whitespace is rewritten the same way. Changing only one side would make otherwise
        // equal texts differ.
        ta = ta.CollapseWhiteSpace(' ');
        tb = tb.CollapseWhiteSpace(' ');
      }

      // IgnoreWidth is always on, so full-width and half-width forms of a character match even
      // when both toggles are off.
      var opts = CompareOptions.IgnoreWidth;
      if (ignoreCase) { opts |= CompareOptions.IgnoreCase; }

      // Zero is the only result that maps to true. Any positive or negative ordering value means
      // the texts differ.
      access.SetItem(0, loc.StringComparison(ta, tb, opts) == 0);
    }
  }
}
