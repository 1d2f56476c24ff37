/*
 * Looks up one tuple element by name and outputs its value, trying an exact match first and a
 * case-insensitive one second. A case-only match still returns the value but adds a warning. With
 * no match the warning is added and the output is left unset.
 */
using System;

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
  [IoId("00000000-220F-454a-AD5C-84CBE5FF5B56")]
  [Author("JDoe")]
  public sealed class PeekTuple : Component
  {
    public PeekTuple()
    : base(new Nomen("Peek Tuple", "Find a single element in a tuple of named values using the element's name.", "Data", "Sets", 100))
    { }


    public PeekTuple(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddTuple("Tuple", "Tu", "Tuple to examine.", Access.Item);
      inputs.AddText("Element Name", "Nm", "Name of element to search for.", Access.Item);
    }


    protected override void AddOutputs(OutputAdder outputs)
    { outputs.AddGeneric("Value", "Vl", "Value of found element, or null if no element is found.", Access.Item); }


    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple tuple);
      access.GetItem(1, out string name);
      

      // -------------------------------------------
      // Action!

      // Try matching names with case.
      for (int i = 0; i < tuple.Count; ++i)
      {
        if (string.Equals(tuple.Name(i), name, StringComparison.Ordinal))
        {
          access.SetPear(0, tuple.Pear(i));
          return;
        }
      }

      // Try matching names without case.
      for (int i = 0; i < tuple.Count; ++i)
      {
        if (string.Equals(tuple.Name(i), name, StringComparison.OrdinalIgnoreCase))
        {
          // Searching for fruit finds an element named Fruit here, and the warning is added.
          access.AddWarning("Missing element.", $"The tuple does not contain an element named '{name}', but it does occur with a different casing.");
          access.SetPear(0, tuple.Pear(i));
          return;
        }
      }

      // No match by name.
      access.AddWarning("Missing element.", $"The tuple does not contain an element named '{name}'.");
      // -------------------------------------------
    }
  }
}
