/*
 * Turns each item of a list into a tuple element named by a shared base name plus the item's
 * index, keeping list order.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;


namespace DataComponents.Tuples
{
  [IoId("00000000-A871-4799-AED4-ACCC91A96525")]
  [Author("JDoe")]
  public sealed class TupleFromList : Component
  {
    public TupleFromList()
    : base(new Nomen("Tuple From List", "Create a tuple out of all the items in a list.", "Data", "Sets", 101))
    { }


    public TupleFromList(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      var tmpList = new object[] { "apple", "banana" };
      inputs.AddGeneric("List", "Li", "List to convert into a tuple.", Access.Twig)
            .Set(tmpList);

      inputs.AddText("Element Name", "Nm", "Name for all elements. The index will be appended as a suffix to ensure uniqueness.", Access.Item)
            .Set("Item");
    }


    protected override void AddOutputs(OutputAdder outputs)
    { outputs.AddTuple("Tuple", "Tu", "Tuple containing all list items.", Access.Item); }


    protected override void Process(IDataAccess access)
    {
      access.GetITwig(0, out ITwig list);
      access.GetItem(1, out string baseName);

      // Ensure a valid base name for the elements.
      string[] issues = null;
      // IsValidName hands back a usable name through baseName and lists any problems in issues.
      // Each problem is reported as an error, yet the tuple is still built with the returned name.
      NTuple.IsValidName(baseName, out baseName, out issues);
      if (issues != null)
        foreach (string issue in issues)
          access.AddError("Invalid element name.", issue);


      // Ensure all element names are unique.
      var elements = new List<(string, IPear)>();
      int i = 0;
      // Suffixes start at 0 and rise by one per item, so the defaults apple and banana become
      // Item0 and Item1. Distinct numbers after the same base keep every name distinct, and an
      // empty list yields a tuple with no elements.
      foreach (var pear in list.Pears)
        elements.Add(($"{baseName}{i++}", pear));


      // Build the tuple.
      var tuple = new NTuple(elements.ToArray());
      access.SetItem(0, tuple);
    }
  }
}
