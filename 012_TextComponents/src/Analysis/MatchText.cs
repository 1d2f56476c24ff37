/*
 * Checks one text against a pattern and reports whether it matches, along with the pieces of text
 * the wildcards captured. The pattern input defaults to "*" in wildcard mode without case
 * sensitivity. Process hands the matching to the pattern parameter itself, so input 1 has to be a
 * TextPatternParameter. If the layout differs, the component reports an error and sets no outputs.
 * The culture comes from the linguistic pin, and falls back to the invariant language when none is
 * available.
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
  [IoId("00000000-219b-4f86-8239-7c0ced1b3e87")]
  public sealed class MatchText : Component, IPinCushion
  {
    public MatchText() : base
      (new Nomen("Match Text",
        "Determine whether a text matches a given pattern.",
        "Text", "Analysis", 10, Rank.Obscure))
    { }
    /// <summary>
    /// Passes the reader to the base class so that a stored component can be rebuilt.
    /// </summary>
    public MatchText(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to match.", Access.Item)
        .Set("ABCDEF");
      // Kind and case sensitivity are stored on this parameter. Process later calls Match on the
      // same parameter, so these settings are the ones that decide the result.
      var pat = inputs.AddTextPattern("Pattern", "Pt", "Pattern to match.", Access.Item);
      pat.Set("*");
      pat.PatternKind = TextPatternKind.Wildcard;
      pat.CaseSensitive = false;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddBoolean("Match", "Mt", "True if the text matches the given pattern.", Access.Item);
      outputs.AddText("Fragments", "Fr", "The substrings which matched the provided or implied wildcards.", Access.Twig);
    }

    /// <summary>
    /// Declares the linguistic culture pin as the only extra pin. Process reads the language it
    /// supplies through GetLanguage.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return LinguisticCulturePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out string txt);
      access.GetItem(1, out string pat);
      Language loc = default;
      // Here the return value of GetLanguage is checked. Without a language, matching uses
      // Language.Invariant.
      if (!access.GetLanguage(out loc)) { loc = Language.Invariant; }

      if (Parameters.Input(1) is TextPatternParameter txpa)
      {
        var match = txpa.Match(txt, pat, loc, out string[] par);
        access.SetItem(0, match);
        // The fragments array goes out as a twig, one item for each captured substring, next to
        // the single boolean.
        access.SetTwig(1, par);
      }
      else
      {
        access.AddError("Faulty Component Layout",
          "This component should have a Text Pattern as the second input. But it doesn't.");
      }
    }
  }
}
