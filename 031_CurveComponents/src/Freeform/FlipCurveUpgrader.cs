/*
 * Swaps a legacy curve flip component for FlipCurve, moving both inputs and both outputs
 * one-to-one; each pair names an old slot and then the matching new slot.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;

namespace CurveComponents.Freeform
{
  public sealed class FlipCurveUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("22990b1f-9be6-477c-ad89-f775cd347105");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      FlipCurve replacement = new FlipCurve();

      component.TransferInputs(replacement, (0, 0), (1, 1));
      component.TransferOutputs(replacement, (0, 0), (1, 1));
      return replacement;
    }
  }
}
