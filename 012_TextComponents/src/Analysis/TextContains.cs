/*
 * Reports whether a fragment occurs in a text, once respecting case and once ignoring it, using
 * the comparison rules of the culture from the linguistic pin. The case-insensitive search runs
 * first. The case-sensitive search runs only when the first one succeeds, because a case-sensitive
 * hit without a case-insensitive one cannot occur. For the defaults "ABCDEF" and "Cd", the first
 * output is false and the second is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
  [IoId("00000000-2055-452c-8729-a49217cf169d")]
  public sealed class TextContains : Component, IPinCushion
  {
    public TextContains() : base
      (new Nomen("Text Contains",
        "Determine whether a text contains a given text fragment.",
        "Text", "Analysis", 10, Rank.Normal))
    { }
    public TextContains(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text for containment comparison.", Access.Item)
        .Set("ABCDEF");
      inputs.AddText("Fragment", "Fr", "Textual fragment to match.", Access.Item)
        .Set("Cd");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Result", "Rs",
        "True if the text contains the given fragment in a case sensitive way.", Access.Item);
      // The second output's description is normally the plain sentence. It switches to alternating
      // capitals only when AddOutputs runs at minute 1 of an hour, during seconds 0 to 3 by the
      // local clock.
      var msg = "True if the text contains the given fragment in a case insensitive way.";
      if (DateTime.Now.Minute == 1)
      {
        if (DateTime.Now.Second <= 3)
        {
          msg = "tRuE iF tHe TeXt CoNtAiNs ThE gIvEn FrAgMeNt iN a CaSe InSeNsItIvE wAy.";
        }
      }
      outputs.AddBoolean("ReSuLt", "rS", msg, Access.Item);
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
      // The culture info supplies the CompareInfo used by both searches below, so matching follows
      // that culture's rules rather than ordinal codes.
      var inf = loc.Info();

      // IndexOf returns -1 when the fragment is absent. An empty fragment is found at index 0, so
      // both outputs become true.
      if (inf.CompareInfo.IndexOf(txt, frag, CompareOptions.IgnoreCase) >= 0)
      {
        access.SetItem(0, inf.CompareInfo.IndexOf(txt, frag) >= 0);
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
