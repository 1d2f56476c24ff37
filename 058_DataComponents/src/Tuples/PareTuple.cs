/*
 * Reads a named-value tuple and a text pattern, and outputs the tuple returned by the tuple's
 * PareWildcard method for that pattern.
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
  [IoId("00000000-89D4-4e21-9C8E-361736EDC7B1")]
  [Author("JDoe")]
  public sealed class PareTuple : Component
  {
    public PareTuple()
    : base(new Nomen("Pare Tuple", "Remove from a tuple all elements whose names match the given pattern.", "Data", "Sets", 100))
    { }


    public PareTuple(IReader reader)
    : base(reader)
    { }


    protected override void AddInputs(InputAdder inputs)
    {
      // Two of the four default element names, Citrus and Colour, start with C and so fit the
      // default pattern C*, while Fruit and Berry do not.
      var tmpTuple = new NTuple(("Fruit", Pear<string>.Create("Apricot")),
                                ("Citrus", Pear<string>.Create("Lemon")),
                                ("Colour", Pear<string>.Create("Orange")),
                                ("Berry", Pear<string>.Create("Banana")));
      inputs.AddTuple("Tuple", "Tu", "Tuple to pare down.", Access.Item)
            .Set(tmpTuple);

      inputs.AddText("Name Pattern", "Pt", "Name matching pattern.", Access.Item)
            .Set("C*");
    }


    protected override void AddOutputs(OutputAdder outputs)
    { outputs.AddTuple("Tuple", "Tu", "Pared tuple.", Access.Item); }


    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple tuple);
      access.GetItem(1, out string pattern);


      // -------------------------------------------
      // Action!
      var pared = tuple.PareWildcard(pattern);
      // -------------------------------------------


      access.SetItem(0, pared);
    }
  }
}
