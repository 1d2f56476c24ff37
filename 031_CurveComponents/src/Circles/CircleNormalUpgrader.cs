/*
 * Upgrades a Grasshopper 1 circle-by-normal component to CircleNormal by carrying over its three
 * inputs at matching indices and its first output, without creating any wrapper.
 */
using System;

using Grasshopper2.Doc;
using Grasshopper2.Interop;

using CurveComponents.Circles;

namespace CurveComponents.Circles;

/// <inheritdoc />
public sealed class CircleNormalUpgrader : IUpgradeGh1Component
{
  /// <inheritdoc />
  Guid IUpgradeGh1Component.Grasshopper1Id => new("D114323A-E6EE-4164-946B-E4CA0CE15EFA");

  /// <inheritdoc />
  IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component component)
  {
    var circle = new CircleNormal();
    component.TransferInputs(circle, (0, 0), (1, 1), (2, 2));
    component.TransferOutputs(circle, (0, 0));

    return circle;
  }
}
