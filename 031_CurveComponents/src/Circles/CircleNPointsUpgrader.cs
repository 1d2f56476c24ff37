/*
 * Upgrades a Grasshopper 1 circle-through-points component into CircleNPoints. If the old second
 * output was connected, a DissectArc is added inside a wrapper to serve it.
 */
using System;

using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Interop;

using CurveComponents.Arcs;
using CurveComponents.Circles;

namespace CurveComponents.Circles;

/// <inheritdoc />
public sealed class CircleNPointsUpgrader : IUpgradeGh1Component
{
  /// <inheritdoc />
  Guid IUpgradeGh1Component.Grasshopper1Id => new("BE52336F-A2E1-43b1-B5F5-178BA489508A");

  /// <inheritdoc />
  IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component component)
  {
    var circle = new CircleNPoints();
    component.TransferInputs(circle, (0, 0));
    // Old outputs 0 and 2 map to circle outputs 0 and 1, and old output 1 is left for the dissect
    // step.
    component.TransferOutputs(circle, (0, 0), (2, 1));

    // Handle center output
    if (component.Output(1).TargetCount == 0)
    {
      return circle;
    }

    // A DissectArc fed from the circle's first output takes over old output 1 as its own output 1.
    var dissect = new DissectArc();
    component.TransferOutputs(dissect, (1, 1));

    var multi = new MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
    multi.Add("circle", circle);
    multi.Add("dissect", dissect);
    multi.Connect("circle[0]", "dissect[0]", Fixed.Left);

    return multi;
  }
}
