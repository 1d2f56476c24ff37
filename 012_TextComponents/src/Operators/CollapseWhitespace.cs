/*
 * Replaces each run of consecutive whitespace characters in a text with one copy of a replacement
 * string, keeping every other character. A single pass remembers whether the previous character
 * was whitespace.
 */
using System.Text;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Operators
{
  [IoId("00000000-b7d1-4a84-9051-1d9016fd7960")]
  [Author("ObleDor")]
  public sealed class CollapseWhitespace : Component
  {
    #region constructors

    public CollapseWhitespace() :
      base(new Nomen(
        "Collapse Whitespace",
        "Collapse consecutive whitespace characters into a predefined character sequence.",
        "Text", "Operators", 5, Rank.Important))
    { }

    public CollapseWhitespace(IReader reader) :
      base(reader)
    { }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text whose whitespace to collapse.", Access.Item, Requirement.MustExist).Set("Text containing  increasing   amounts     of       spaces.");
      inputs.AddText("Replacement", "Rp", "Text to replace all whitespace sequences.", Access.Item, Requirement.MustExist).Set(" ");
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text with collapsed whitespace.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);
      _ = access.GetItem(1, out string repl);

      // Null or empty text is passed straight through without building a buffer.
      if (string.IsNullOrEmpty(text))
      {
        access.SetItem(0, text);
        return;
      }

      StringBuilder buffer = new StringBuilder();
      // This flag is true while inside a whitespace run, so the replacement is appended only at
      // the run's first character; for example, "a \t\n b" with "_" gives "a_b".
      bool white = false;

      // Runs at the start or end of the text are replaced too, not trimmed away.
      for (int i = 0; i < text.Length; ++i)
      {
        if (char.IsWhiteSpace(text[i]))
        {
          if (!white)
          {
            buffer.Append(repl);
          }
          white = true;
        }
        else
        {
          white = false;
          buffer.Append(text[i]);
        }
      }

      access.SetItem(0, buffer.ToString());
    }
  }
}
