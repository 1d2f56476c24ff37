/*
 * Splits one text into fragments on one or more separators and outputs them as a twig. The
 * separator input can take either an item or a twig, so Process checks that parameter's current
 * access to choose between a single separator and a set of them.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Create
{
  [IoId("00000000-10a7-47d1-98e4-dd6981462548")]
  [Author("ObleDor")]
  public sealed class TextSplit : Component
  {
    #region constructors

    public TextSplit() : base(
      new Nomen(
        "Text Split",
        "Split a text into fragments using a separator.",
        "Text", "Create", 0, Rank.Normal))
    { }

    public TextSplit(IReader reader) : base(reader)
    { }
    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddText("Text", "Tx", "Text block to split.", Access.Item, Requirement.MustExist).Set("ABC.def.UVW.xyz");
      inputs.AddText("Separator", "Sp", "Separator used for splitting.", Access.Item, Requirement.MustExist).Set(".").AccessVariability = AccessVariability.ItemsAndTwigs;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddText("Fragments", "Fr", "Fragments of the input text without the separator.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      _ = access.GetItem(0, out string text);

      // StringSplitOptions.None keeps empty fragments; for example, "a..b" split on "." gives a,
      // an empty string and b.
      if (Parameters.Input(1).Access == Access.Item)
      {
        _ = access.GetItem(1, out string sep);
        string[] array = text.Split(new[] { sep }, StringSplitOptions.None);
        access.SetTwig(0, array);
      }
      else
      {
        _ = access.GetTwig(1, out Twig<string> twig);
        // An empty separator twig leaves the text whole as a single fragment. Null entries are
        // left out when several separators are used.
        if (twig.ItemCount == 0)
        {
          access.SetTwig(0, Garden.TwigFromOneValue(text));
          return;
        }

        string[] array = text.Split(twig.NonNullItems.ToArray(), StringSplitOptions.None);
        access.SetTwig(0, array);
      }
    }
  }
}
