/*
 * Measures a text through the Language from the linguistic pin rather than through string.Length,
 * giving the culture-dependent character count that the output description refers to.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace TextComponents.Analysis
{
  [Author("ObleDor")]
  [IoId("00000000-1fea-4c81-a640-ce5ffc2d1f99")]
  public sealed class TextLength : Component, IPinCushion
  {
    public TextLength() : base
      (new Nomen("Text Length",
        "Compute the length of a string of text.",
        "Text", "Analysis", 1, Rank.Normal))
    { }
    public TextLength(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text string", "Tx", "Text to measure.", Access.Item)
        .Set("Abcdef");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddInteger("Length", "Ln",
        "Number of distinct characters according to the specified culture.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return LinguisticCulturePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string txt);
      Language loc = default;
      access.GetLanguage(out loc);
      // StringLength on the Language decides what counts as one character. The result follows the
      // chosen culture rather than being the plain count of UTF-16 code units.
      access.SetItem(0, loc.StringLength(txt));
    }
  }
}
