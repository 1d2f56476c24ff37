/*
 * Reports four counts for one list: total leaves, non-null values, nulls and values that carry
 * metadata. Each count is read directly from the matching twig property, and a missing list yields
 * zero for all four.
 */
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.List
{
  [IoId("00000000-cf88-4daf-97c6-d6c779d81930")]
  [Author("ObleDor")]
  public sealed class ListStatistics : Component
  {
    #region Constructor

    public ListStatistics()
      : base(new Nomen("List Statistics", "Measure various statistics of the items contained in a list.", "Data", "List", 0, Rank.Obscure))
    {
    }

    public ListStatistics(IReader reader)
      : base(reader)
    {
    }

    #endregion

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("List", "Li", "List to analyse.", Access.Twig, Requirement.MayBeMissing);
      // The default data mixes a null and a value carrying a comment in its metadata, so each of
      // the four outputs shows a non-trivial count.
      inputs[0].PersistentDataWeak = Garden.ITreeFromIPears(
          new IPear?[]
          {
          Pear<string?>.Create("Tangerine"),
          Pear<string?>.Create("Mandarin"), null,
          Pear<string?>.Create("Kumquat", MetaData.Empty.Add(StandardNames.Record.Comment, "Small citrus native to South-East Asia."))
          });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Length", "N", "Total number of items in the list.", Access.Item);
        outputs.AddInteger("Values", "V", "Number of actual, non-null values in the list.", Access.Item);
        outputs.AddInteger("Nulls", "Ø", "Number of nulls in the list.", Access.Item);
        outputs.AddInteger("Metas", "M", "Number of values with associated meta data.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out var twig);
      // A missing list sets all four outputs to 0, so downstream components still receive values.
      if (twig is null)
      {
        access.SetItem(0, 0);
        access.SetItem(1, 0);
        access.SetItem(2, 0);
        access.SetItem(3, 0);
        return;
      }
      access.SetItem(0, twig.LeafCount);
      access.SetItem(1, twig.ItemCount);
      access.SetItem(2, twig.NullCount);
      access.SetItem(3, twig.MetaCount);
    }
  }
}
