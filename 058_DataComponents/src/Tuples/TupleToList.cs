/*
 * Splits a tuple into two parallel lists: its element values and its element names, both in
 * element order.
 */
using System;
using System.Collections.Generic;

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
  [IoId("00000000-4BA4-46ac-9FF7-FEA685FA17AE")]
  [Author("JDoe")]
  public sealed class TupleToList : Component
  {
    public TupleToList()
    : base(new Nomen("Tuple To List", "Create a list out of all the elements in a tuple.", "Data", "Sets", 101))
    { }


    public TupleToList(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTuple("Tuple", "Tu", "Tuple to convert to a list.", Access.Item);
    }


    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Items", "Li", "List of items matching the tuple elements.", Access.Twig);
      outputs.AddText("Names", "Nm", "List of tuple element names.", Access.Twig);
    }


    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple tuple);


      // Collect element names and items.
      var tmpItems = new IPear[tuple.Count];
      var tmpNames = new string[tuple.Count];
      // i starts at -1 and is incremented before use, so the first element fills slot 0. The
      // arrays are sized by tuple.Count, and the loop writes one slot per element of
      // tuple.Elements.
      int i = -1;
      foreach (var (name, value) in tuple.Elements)
      {
        ++i;
        tmpItems[i] = value;
        tmpNames[i] = name;
      }


      // Make a List from the collected items and names.
      access.SetTwig(0, Garden.ITwigFromPears(tmpItems));
      access.SetTwig(1, Garden.TwigFromList(tmpNames));
    }
  }
}
