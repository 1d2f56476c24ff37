/*
 * Replaces a legacy three-point arc component with ArcFrom3Points, carrying over its three inputs
 * to matching slots. When old outputs 1 and 2 have no targets, the bare component is returned with
 * only output 0. Otherwise a wrapper pairs the arc with a DissectArc that is fed from arc output 0
 * and takes over those two outputs.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Arcs
{
  public sealed class ArcFrom3PointsUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("9fa1b081-b1c7-4a12-a163-0aa8da9ff6c4");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      ArcFrom3Points replacement = new ArcFrom3Points();

      component.TransferInputs(replacement, (0, 0), (1, 1), (2, 2));
      // The sum is zero only when neither output 1 nor output 2 has targets, so no DissectArc is
      // needed.
      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(replacement, (0, 0));
        return replacement;
      }

      MultiObjectWrapper wrapper = new MultiObjectWrapper(component.Name);
      wrapper.Add("arc", replacement);
      wrapper.Extract($"arc[0]", component.Output(0));

      DissectArc dissect = new DissectArc();
      component.TransferOutputs(dissect, (1, 0), (2, 1));
      wrapper.Add("dissect", dissect);
      wrapper.Connect("arc[0]", "dissect[0]", Fixed.Left, 30);
      return wrapper;
    }
  }
}
