/*
 * Maps a legacy component onto Line2Points, carrying inputs 0 and 1 and output 0 straight across;
 * the argument named wrapper is the legacy component being upgraded.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;

namespace CurveComponents.Lines
{
  public sealed class Line1PointsUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("4C4E56EB-2F04-43f9-95A3-CC46A14F495A");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component wrapper)
    {
      Line2Points replacement = new Line2Points();

      wrapper.TransferInputs(replacement, (0, 0), (1, 1));
      wrapper.TransferOutputs(replacement, (0, 0));
      return replacement;
    }
  }
}
