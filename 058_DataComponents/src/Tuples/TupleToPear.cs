/*
 * Rebuilds a value with meta data from a tuple, reversing TupleFromPear. The value comes from an
 * element named Item or Value, and the meta data from one named Meta, MetaData or Meta Data, all
 * compared without case. A tuple lacking a usable value element gives an error and no output.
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
  [IoId("00000000-2B06-4bb8-8832-6D628986D29E")]
  [Author("JDoe")]
  public sealed class TupleToPear : Component
  {
    public TupleToPear()
    : base(new Nomen("Tuple To Pear", "Extract the value and meta data from a correctly formatted tuple.", "Data", "Sets", 101))
    { }


    public TupleToPear(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      var apple = Garden.Pear("Fruit");
      var metaData = Garden.Pear(MetaData.Empty.Add("Type", "Banana"));
      var tmpTuple = Pear<NTuple>.Create(new NTuple(("Item", apple), ("Meta", metaData)));
      inputs.AddTuple("Tuple", "Tu", "A tuple containing a value and a meta data element.", Access.Item)
            .Set(tmpTuple);
    }


    protected override void AddOutputs(OutputAdder outputs)
    { outputs.AddGeneric("Value", "Vl", "Value with meta data.", Access.Item); }


    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple tuple);


      // Input validation = none.
      IPear value = null;
      MetaData meta = null;
      // Every element is examined, so when several names qualify the last one seen wins.
      foreach (var (name, item) in tuple.Elements)
      {
        if (string.Equals(name, "Item", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Value", StringComparison.OrdinalIgnoreCase))
        {
          value = item;
        }
        else if (string.Equals(name, "Meta", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(name, "MetaData", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(name, "Meta Data", StringComparison.OrdinalIgnoreCase))
        {
          // The meta element counts only when its pear holds MetaData; a null pear or another type
          // leaves meta unset. The ?. operator keeps a null element from throwing.
          if (item?.Type == typeof(MetaData))
            meta = item.Item as MetaData;
        }
      }


      if (value is null)
      {
        access.AddError("Invalid Tuple", "Tuple does not contain an elements with an 'Item' name.");
        return;
      }


      // Apply any meta data.
      if (value is not null && !meta.IsNullOrEmpty())
        value = Pear.WithMeta(value, meta);
      // -------------------------------------------


      // Return Pear.
      access.SetPear(0, value);
    }
  }
}
