/*
 * Turns an integer into English ordinal text using the ToEnglishOrdinal extension. The component
 * adds no range checks, so zero and negative values (both among the defaults) pass straight to
 * that extension.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-4fc7-4304-9e4c-3c79ebe9b288"), Author("MarkT")]
  public sealed class TextFromOrdinal : Component
  {
    public TextFromOrdinal()
      : base(new Nomen("Text From Ordinal", "Convert an ordinal integer into English text.", "Text", "Create", 1))
    {
    }

    public TextFromOrdinal(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Integer", "In", "Integer to convert.", Access.Item, Requirement.MustExist)
            .Set(-5, 0, 12, 99);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Text", "Tx", "Text representing the ordinal integer.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem<int>(0, out var value);

      access.SetItem(0, value.ToEnglishOrdinal());
    }
  }
}
