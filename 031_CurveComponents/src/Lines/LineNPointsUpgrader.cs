/*
 * Swaps a legacy component for LineNPoints, carrying only input 0 and output 0; no other legacy
 * inputs or outputs are transferred.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;

namespace CurveComponents.Lines
{
  public sealed class LineNPointsUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("1f798a28-9de6-47b5-8201-cac57256b777");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      LineNPoints replacement = new LineNPoints();

      component.TransferInputs(replacement, (0, 0));
      component.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }
}
