/*
 * Counts how often a fragment occurs in a text. The Count extension receives the CompareInfo of
 * the culture from the linguistic pin, so occurrences are found by that culture's comparison rules
 * instead of by raw character codes. The single integer output carries the result, and the
 * component has no error or fallback path of its own.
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

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-6ecd-4447-b6bc-899b45ccf38f")]
  public sealed class TextCount : Component, IPinCushion
  {
    public TextCount() : base
      (new Nomen("Fragment Count",
        "Count how often a given fragment appears in a text.",
        "Text", "Analysis", 2, Rank.Normal))
    { }
    public TextCount(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to search in.", Access.Item)
        .Set("Apricot, banana, lemon.");
      inputs.AddText("Fragment", "Fr", "Text fragment to find.", Access.Item)
        .Set("a");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Count", "Cn",
        "Number of times the fragment appears in the text.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return LinguisticCulturePin.Id; }
    }

    /// <summary>
    /// The return value of GetLanguage is not checked, so loc keeps whatever that call leaves in
    /// it.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string txt);
      access.GetItem(1, out string frag);
      Language loc = default;
      access.GetLanguage(out loc);

      // Count and the CompareInfo it receives decide how occurrences are identified, including
      // whether case differences or overlapping hits count. This line only chooses the culture.
      access.SetItem(0, txt.Count(frag, loc.Info().CompareInfo));
    }
  }
}
