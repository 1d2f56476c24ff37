/*
 * Adds one named value to a tuple, dealing with any existing element of that name before the new
 * one is appended. The name is checked first. Each rejected character is reported as an error,
 * while processing goes on under the name that IsValidName returns.
 */
using System;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;

namespace DataComponents.Tuples
{
  [IoId("00000000-1c34-4b53-8b4c-b59b0f69892c")]
  [Author("ObleDor")]
  public sealed class GrowTuple : Component
  {
    public GrowTuple()
        : base(new Nomen("Grow Tuple", "Add or overwrite a single element to a tuple of named values.", "Data", "Sets", 100, Rank.Obscure))
    { }

    public GrowTuple(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var nt = new NTuple(("A", Pear<string>.Create("Apricot")), ("B", Pear<string>.Create("Banana")));
      inputs.AddTuple("Tuple", "Tu", "Tuple to add to.").Set(nt);
      inputs.AddText("Element Name", "Nm", "Name of element to add.").Set("C");
      inputs.AddGeneric("Element Value", "Vl", "Value of element to add.").Set("Cherry");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTuple("Tuple", "Tu", "Grown tuple.");
    }

    protected override void Process(IDataAccess access) {

      access.GetItem(0, out NTuple nt);
      access.GetItem(1, out string name);
      access.GetIPear(2, out var pear);

      NTuple.IsValidName(name, out name, out var bad_chars);
      if(bad_chars != null)
      {
        foreach(string bad_char in bad_chars)
          access.AddError("Invalid element name.", bad_char);
      }

      // Pare receives the name with a case-insensitive ordinal comparison, so "c" and "C" match at
      // this step. Grow then adds the pear under the name as returned by IsValidName.
      nt = nt.Pare(name, StringComparison.OrdinalIgnoreCase);
      nt = nt.Grow(name, pear);
      access.SetItem(0, nt);
    }
  }
}
