/*
 * Breaks a text into words and numbers, optionally reading embedded coordinates as vectors.
 * Prose.Text.Parse produces the fragments. String fragments are split at every character that is
 * not a letter or digit; any other fragment value is passed through as it is, so the output twig
 * can mix text with parsed values.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-937a-4cbc-8ddd-184b378dc8ed")]
  [Author("ObleDor")]
  public sealed class TextSplitWords : Component
  {
    #region constructors

    public TextSplitWords() : base(
      new Nomen(
        "Text Split Words",
        "Split a text into individual words and numbers. All non-alphanumeric characters will be skipped.",
        "Text", "Create"))
    { }

    public TextSplitWords(IReader reader) : base(reader)
    { }
    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to split into words and numbers.", Access.Item, Requirement.MustExist).Set("Point(4, -6, 9.5)");
      inputs.AddBoolean("Vectors", "Vc", "Parse embedded coordinates as vectors.", Access.Item, Requirement.MustExist).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Words", "Wo", "Individual words and numbers.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);
      _ = access.GetItem(1, out bool vect);

      // The vect flag is handed to the parser, which decides whether coordinate groups come back
      // as vectors rather than as separate numbers.
      Prose.Text parsed = Prose.Text.Parse(text, vect);

      List<object> results = new List<object>();
      for (int i = 0; i < parsed.Count; ++i)
      {
        object fragment = parsed.ValueFragment(i);
        switch (fragment)
        {
          case string frag:
            {
              List<int> indices = new List<int>();
              // Separator positions are collected so that SplitAtIndex can return the pieces
              // between them.
              for (int f = 0; f < frag.Length; ++f)
              {
                if (char.IsLetterOrDigit(frag[f]) == false)
                  indices.Add(f);
              }

              SplitOptions opts = SplitOptions.SegmentsBetweenIndices;
              foreach (string word in frag.SplitAtIndex(indices, opts))
              {
                // Pieces that are empty or all whitespace are dropped, as can happen between
                // adjacent separators such as a comma followed by a space.
                if (string.IsNullOrWhiteSpace(word))
                  continue;

                results.Add(word);
              }

              break;
            }

          default:
            results.Add(fragment);
            break;
        }
      }

      access.SetTwig(0, Garden.TwigFromList(results));
    }
  }
}
