/*
 * Cuts a substring out of a text, given a start index and an optional length. Both ends are
 * clipped into the text, so values out of range give a shorter or empty fragment instead of an
 * exception.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-f0bf-46af-b5b3-ff0e30c74759"), Author("MarkT")]
  public sealed class TextFragment : Component
  {
    public TextFragment()
      : base(new Nomen("Text Fragment", "Extract a fragment from a larger text.", "Text", "Create", 0, Rank.Obscure))
    {
    }

    public TextFragment(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text to extract from.", Access.Item, Requirement.MustExist)
            .Set("Bananas");
      inputs.AddIndex("Start", "St", "Index of first character to include in the fragment.", Access.Item, Requirement.MustExist)
            .Set(1);
      inputs.AddInteger("Length", "Ln", "Optional length of fragment to extract. Leave blank to consume the entire remainder of the text.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Fragment", "Fr", "Fragment from the input text.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<string>(0, out var text);
      access.GetIndex(1, text.Length, out var start);
      // GetItem's result tells whether a length was supplied. Without one, the fragment runs to
      // the end of the text.
      var fragClipped = access.GetItem<int>(2, out var length);

      var begin = start.Clip(0, text.Length);

      if (fragClipped)
      {
        // The end is clipped to no less than begin, so a negative length gives an empty fragment.
        // For example, "Bananas" with start 1 and length 10 gives begin 1 and end 7, which yields
        // "ananas".
        var end = (start + length).Clip(begin, text.Length);
        access.SetItem(0, text.Substring(begin, end - begin));
      }

      else
        access.SetItem(0, text.Substring(begin));
    }
  }
}
