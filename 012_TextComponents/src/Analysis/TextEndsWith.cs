/*
 * Checks whether a text ends with a fragment under the culture from the linguistic pin, and gives
 * a case-sensitive and a case-insensitive answer. The case-insensitive EndsWith runs first, and
 * the case-sensitive one runs only on success. So the first output can never be true while the
 * second is false. With the defaults "ABCDEF" and "Ef", the first output is false and the second
 * is true.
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
  [IoId("00000000-5714-4aa4-be60-c9c99ea36814")]
  public sealed class TextEndsWith : Component, IPinCushion
  {
    public TextEndsWith() : base
      (new Nomen("Text Ends With",
        "Determine whether a text ends in a specific way.",
        "Text", "Analysis", 10, Rank.Normal))
    { }
    public TextEndsWith(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text whose ending to check.", Access.Item)
        .Set("ABCDEF");
      inputs.AddText("Fragment", "Fr", "Textual fragment to match.", Access.Item)
        .Set("Ef");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Result", "Rs",
        "True if the text ends with the given fragment in a case sensitive way.", Access.Item);
      outputs.AddBoolean("ReSuLt", "rS",
        "True if the text ends with the given fragment in a case insensitive way.", Access.Item);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return LinguisticCulturePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string txt);
      access.GetItem(1, out string frag);
      Language loc = default;
      access.GetLanguage(out loc);

      // The boolean argument is ignoreCase: true here and false on the next call, and loc.Info()
      // supplies the culture for each test. An empty fragment ends every text, so it makes both
      // outputs true.
      if (txt.EndsWith(frag, true, loc.Info()))
      {
        access.SetItem(0, txt.EndsWith(frag, false, loc.Info()));
        access.SetItem(1, true);
      }
      else
      {
        access.SetItem(0, false);
        access.SetItem(1, false);
      }
    }
  }
}
