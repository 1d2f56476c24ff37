/*
 * Rewrites an axiom string with symbol replacement rules for a chosen number of iterations.
 * Process first parses the rules into a dictionary from character to replacement. It then calls
 * Maths.LSystemIteration once per iteration with the current string, the dictionary and the
 * solution token, feeding each result into the next pass.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Operators
{
  [IoId("00000000-2c85-43f3-93b8-d2e0cd85f90a")]
  [Author("ObleDor")]
  public sealed class LSystemGrowth : Component
  {
    #region constructors

    public LSystemGrowth() : base(
      new Nomen(
        "L-System Growth",
        "Grow an L-System out of an axiom and a set of rules.",
        "Text", "Operators", 3, Rank.Important))
    { }

    public LSystemGrowth(IReader reader) : base(reader)
    { }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Axiom", "Ax", "L-System axiom.", Access.Item, Requirement.MustExist).Set("L+L+L+L");
      inputs.AddText("Rules", "Ru", "L-System rules to apply. Must be in the form `Symbol->Replacement`.", Access.Twig, Requirement.MustExist).Set("L->L+L-L-LL+L+L-L");
      inputs.AddInteger("Iterations", "It", "Number of iterations.", new UiInteger(3, 1, 25), Access.Item, Requirement.MustExist);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Result", "Rs", "Grown L-System.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string lSys);
      _ = access.GetTwig(1, out Twig<string> rules);
      _ = access.GetItem(2, out int repeat);

      // Build dictionary.
      var dict = new Dictionary<char, string>();
      // Blank rules and rules starting with # are skipped, which lets comment lines sit among the
      // rules.
      foreach (string rule in rules.NonNullItems)
      {
        if (string.IsNullOrWhiteSpace(rule))
          continue;

        if (rule.StartsWith("#"))
          continue;

        // The key is the rule's first character, and the first rule for a character wins. This
        // check comes before format validation, so even a malformed later rule for that character
        // is reported as a collision.
        if (dict.ContainsKey(rule[0]))
        {
          access.AddWarning("Rule collision", "Two rules may not target the same character.");
          continue;
        }

        // Both an ASCII "->" and a single arrow character are accepted. The replacement is
        // everything after the arrow and may be empty.
        if (rule.Length >= 3        &&
            rule[1] == '-'          &&
            rule[2] == '>')
          dict.Add(rule[0], rule.Substring(3));
        else if (rule.Length >= 2   &&
                 rule[1] == '\u2192')
          dict.Add(rule[0], rule.Substring(2));
        else
          access.AddWarning("Faulty rule format", "A valid L-Rule must have a right pointing arrow in the second place.");
      }

      // Each pass rewrites the whole string. With the default rule, every L becomes a 14-character
      // replacement holding eight Ls, so the length grows quickly.
      for (int i = 0; i < repeat; ++i)
      {
        lSys = Maths.LSystemIteration(lSys, dict, access.Solution.Token);
      }

      access.SetItem(0, lSys);
    }
  }
}
