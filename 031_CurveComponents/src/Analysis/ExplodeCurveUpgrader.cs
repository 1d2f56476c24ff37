/*
 * Upgrades the legacy component with the given identifier into an ExplodeCurve, moving old input 0
 * and outputs 0 and 1 onto the same slots of the new component.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;

namespace CurveComponents.Analysis
{
  public sealed class ExplodeCurveUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("afb96615-c59a-45c9-9cac-e27acb1c7ca0");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      ExplodeCurve replacement = new ExplodeCurve();

      component.TransferInputs(replacement, (0, 0));
      component.TransferOutputs(replacement, (0, 0), (1, 1));
      return replacement;
    }
  }
}
