/*
 * Splits a value into a two-element tuple, with Item for the value and Meta for its meta data. The
 * optional Meta Data input is used only when the value carries none. These are the names
 * TupleToPear looks for, so its output can be turned back into a value with meta data.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;


namespace DataComponents.Tuples
{
  [IoId("00000000-96FE-4ad4-861B-9A4AC48B7C7C")]
  [Author("JDoe")]
  public sealed class TupleFromPear : Component
  {
    public TupleFromPear()
    : base(new Nomen("Tuple From Pear", "Create a tuple out of a value and its associated meta data.", "Data", "Sets", 101))
    { }


    public TupleFromPear(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      var tmpValue = Pear<string>.Create("Fruit", MetaData.Empty.Add("Type", "Apricot"));
      inputs.AddGeneric("Value", "Vl", "A value with meta data.", Access.Item, Requirement.MustExist)
            .Set(tmpValue);

      inputs.AddMetaData("Meta Data", "Md", "Optional meta data to use in case the value input lacks meta data.", Access.Item, Requirement.MayBeMissing);
    }


    protected override void AddOutputs(OutputAdder outputs)
    { outputs.AddTuple("Tuple", "Tu", "Tuple containing the input value and the meta data.", Access.Item); }


    protected override void Process(IDataAccess access)
    {
      access.GetIPear(0, out IPear value);


      // Input validation.
      if (value is null)
      {
        // A missing value still yields a tuple with both names present, each holding null.
        var nullTuple = new NTuple(("Item", null), ("Meta", null));
        access.SetItem(0, nullTuple);
        return;
      }


      // Apply any meta data.
      var tmpDataTuple = ("Item", Pear.WithMeta(value, null));
      var metaDataTuple = ("Meta", Garden.Pear(value.Meta));
      // The second input is read only after the value's own meta data proved null or empty. Its
      // meta data replaces that only when it is present and itself non-empty.
      if (value.Meta.IsNullOrEmpty() && access.GetItem(1, out MetaData meta) && !meta.IsNullOrEmpty())
      {
        metaDataTuple = ("Meta", Garden.Pear(meta));
      }

      var tuple = new NTuple(tmpDataTuple, metaDataTuple);
      // -------------------------------------------


      // Return the new tuple.
      access.SetItem(0, tuple);
    }
  }
}
