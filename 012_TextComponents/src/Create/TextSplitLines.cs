/*
 * Breaks a text block into its separate lines using the SplitLines extension and outputs them as a
 * twig.
 */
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
  [IoId("00000000-d622-4eba-aedd-65b52677d9ad")]
  [Author("ObleDor")]
  public sealed class TextSplitLines : Component
  {
    #region constructors

    public TextSplitLines() : base(
      new Nomen(
        "Text Split Lines",
        "Split a text into individual lines.",
        "Text", "Create", 0, Rank.Normal))
    { }

    public TextSplitLines(IReader reader) : base(reader)
    { }
    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text block to split.", Access.Item, Requirement.MustExist).Set("Apricot\r\nBanana\r\nCherry\r\nPear");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Lines", "Ln", "Individual lines of text.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);

      // The default input uses CRLF line endings and is meant to give four lines: Apricot, Banana,
      // Cherry and Pear.
      string[] array = text.SplitLines();
      access.SetTwig(0, Garden.TwigFromList(array));
    }
  }
}
