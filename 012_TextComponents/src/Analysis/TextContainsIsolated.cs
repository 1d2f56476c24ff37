/*
 * Tests whether a fragment appears in a text as a separate piece, not flanked by letters or
 * digits, and reports a case-sensitive and a case-insensitive result. ContainsIsolated takes a
 * StringComparison rather than a culture. Process therefore makes the chosen linguistic culture
 * the thread's current culture for a short time, so that the CurrentCulture comparisons follow it,
 * and then puts the previous culture back. As in the other containment checks, the case-sensitive
 * test runs only after the case-insensitive one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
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
  [IoId("00000000-823b-4b1f-a093-460a66e72c43")]
  public sealed class TextContainsIsolated : Component, IPinCushion
  {
    public TextContainsIsolated() : base
      (new Nomen("Contains Isolated",
        "Determine whether a text contains a given isolated fragment. I.e. the fragment is not surrounded by alphanumeric characters.",
        "Text", "Analysis", 10, Rank.Normal))
    { }
    public TextContainsIsolated(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text for containment comparison.", Access.Item)
        .Set("Apricot, banana, cherry, pear.");
      // The two default fragments contrast with each other. "banana" sits between a space and a
      // comma in the sample text. Every "na" has a letter before it, so by the isolation rule in
      // the description only "banana" should count.
      inputs.AddText("Fragment", "Fr", "Textual fragment to match.", Access.Item)
        .Set("na", "banana");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Result", "Rs",
        "True if the text contains the given fragment in a case sensitive way.", Access.Item);
      outputs.AddBoolean("ReSuLt", "rS",
        "True if the text contains the given fragment in a case insensitive way.", Access.Item);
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
      var inf = loc.Info();

      // This code currently sets the thread culture temporarily to the provided linguistic culture, then runs a function for isolation comparison with settings which ignore case and settings which don't. Then it restores the old state and reports the results.

      var currentInfo = Thread.CurrentThread.CurrentCulture;
      // Only the current thread's culture changes. Both ContainsIsolated calls must stay between
      // this assignment and the restore so that they run under the chosen language.
      Thread.CurrentThread.CurrentCulture = inf;

      // CurrentCultureIgnoreCase resolves against the culture set just above, not the culture that
      // was active before Process started.
      if (txt.ContainsIsolated(frag, StringComparison.CurrentCultureIgnoreCase))
      {
        access.SetItem(0, txt.ContainsIsolated(frag, StringComparison.CurrentCulture));
        access.SetItem(1, true);
      }
      else
      {
        access.SetItem(0, false);
        access.SetItem(1, false);
      }

      // Puts back the culture captured before the swap, so later work on this thread runs under
      // its previous culture.
      Thread.CurrentThread.CurrentCulture = currentInfo;
    }
  }
}
