/*
 * Swaps a legacy curve join component for JoinCurves and carries only output 0 across. Old input 1
 * lands in new slot 2, so the transfer leaves new input 1 untouched.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;

namespace CurveComponents.Freeform
{
  public sealed class JoinCurvesUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("8073a420-6bec-49e3-9b18-367f6fd76ac3");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      JoinCurves replacement = new JoinCurves();

      component.TransferInputs(replacement, (0, 0), (1, 2));
      component.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }
}
