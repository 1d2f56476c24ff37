/*
 * Upgrades a legacy span line to LineFromSpan, whose input 1 stands in for the old pair of inputs
 * 1 and 2. When both old inputs are wired identically, only input 1 carries over. Otherwise a
 * proxied component is emitted to combine the two inputs and feed line input 1. If that component
 * cannot be emitted, old input 2 is dropped.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Lines
{
  public sealed class LineFromSpanUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("4c619bc9-39fd-4717-82a6-1e07ea237bbe");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      LineFromSpan replacement = new LineFromSpan();

      var input2 = component.Input(1);
      var input3 = component.Input(2);
      // Identical wiring means equal source counts, equal modifiers and the same ordered source
      // ids. Joined ids "a+b" and "a+b" match, but "a+b" and "b+a" do not.
      if (input2.SourceCount == input3.SourceCount && input2.Modifiers.Equals(input3.Modifiers))
      {
        var source2 = String.Join("+", input2.SourceIds);
        var source3 = String.Join("+", input3.SourceIds);
        if (String.Equals(source2, source3, StringComparison.Ordinal))
        {
          component.TransferInputs(replacement, (0, 0), (1, 1));
          component.TransferOutputs(replacement, (0, 0));
          return replacement;
        }
      }

      var loftfield = ObjectProxies.TryEmit<Component>(new Guid("00000000-8a28-4068-87e4-0f00a3e40e73"));
      if (loftfield is not null)
      {
        component.TransferInputs(replacement, (0, 0));
        component.TransferOutputs(replacement, (0, 0));
        component.TransferInputs(loftfield, (1, 0), (2, 1));
        
        MultiObjectWrapper multi = new MultiObjectWrapper(component.Name);
        multi.Add("line", replacement);
        multi.Add("field", loftfield);
        multi.Connect("field[0]", "line[1]", Fixed.Left, 0);
        return multi;
      }

      component.TransferInputs(replacement, (0, 0), (1, 1));
      component.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }
}
