/*
 * Holds two upgraders that follow the same pattern: create a replacement, move the first three
 * inputs to matching slots, and move output 0 across. The first produces Line2CuePlanes and the
 * second Line2CuePoints, each keyed by its own legacy identifier.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using System;

namespace CurveComponents.Lines
{
  public sealed class Line2CuePlanesUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("510c4a63-b9bf-42e7-9d07-9d71290264da");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      Line2CuePlanes replacement = new Line2CuePlanes();

      component.TransferInputs(replacement, (0, 0), (1, 1), (2, 2));
      component.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }

  /// <summary>
  /// Uses the same mapping as the class above, but produces a Line2CuePoints.
  /// </summary>
  public sealed class Line2CuePointsUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("b9fde5fa-d654-4306-8ee1-6b69e6757604");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      Line2CuePoints replacement = new Line2CuePoints();

      component.TransferInputs(replacement, (0, 0), (1, 1), (2, 2));
      component.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }
}
