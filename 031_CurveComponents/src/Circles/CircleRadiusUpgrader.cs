/*
 * Upgrades a Grasshopper 1 circle-by-radius component to CircleRadius by carrying over its two
 * inputs at matching indices and its first output, without creating any wrapper.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Interop;

namespace CurveComponents.Circles;

/// <inheritdoc />
public sealed class CircleRadiusUpgrader : IUpgradeGh1Component
{
  /// <inheritdoc />
  Guid IUpgradeGh1Component.Grasshopper1Id => new("807B86E3-BE8D-4970-92B5-F8CDCB45B06B");

  /// <inheritdoc />
  IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component component)
  {
    var circle = new CircleRadius();
    component.TransferInputs(circle, (0, 0), (1, 1));
    component.TransferOutputs(circle, (0, 0));

    return circle;
  }
}
