/*
 * Joins every text fragment in one twig into a single text, with the separator placed between each
 * pair.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-6673-4aa2-9437-e16562938ed5"), Author("MarkT")]
  public sealed class TextJoin : Component
  {
    public TextJoin()
      : base(new Nomen("Text Join", "Join together two or more text fragments with an optional separator.", "Text", "Create", 0, Rank.Important))
    {
    }

    public TextJoin(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      // Twig access gives Process the whole list of fragments in one call, rather than one item
      // per call.
      inputs.AddText("Fragments", "Fr", "Text fragments to join.", Access.Twig, Requirement.MustExist)
            .Set("ABC", "def", "UVW", "xyz");
      // The default separator is empty, so the default fragments join to "ABCdefUVWxyz".
      inputs.AddText("Separator", "Sp", "Separator to place in between the fragments.", Access.Item, Requirement.MustExist)
            .Set(string.Empty);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text consisting of all fragments joined together, interspersed with separators.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig<string>(0, out var fragments);
      access.GetItem<string>(1, out var separator);

      // Null entries become empty strings, so they still receive separators. The fragments "A",
      // null and "B" with separator "-" give "A--B".
      var items = fragments.ToItemArray(ToArrayMethod.Always).Convert(text => text ?? string.Empty);
      access.SetItem(0, string.Join(separator, items));
    }
  }
}
