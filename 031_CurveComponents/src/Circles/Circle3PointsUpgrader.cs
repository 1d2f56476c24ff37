/*
 * Upgrades a Grasshopper 1 three-point circle component into a Circle3Points object. If the old
 * second output had connections, the circle is instead wrapped together with a plane parameter.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;

using CurveComponents.Circles;

namespace CurveComponents.Circles;

/// <inheritdoc />
public sealed class Circle3PointsUpgrader : IUpgradeGh1Component
{
  /// <inheritdoc />
  Guid IUpgradeGh1Component.Grasshopper1Id => new("47886835-E3FF-4516-A3ED-1B419F055464");

  /// <inheritdoc />
  IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component component)
  {
    // Regular 3 way mapping
    var circle = new Circle3Points();
    component.TransferInputs(circle, (0, 0), (1, 1), (2, 2));
    // Old output 2 maps to the circle's output 1, while old outputs 0 and 1 are handled below
    // depending on their connections.
    component.TransferOutputs(circle, (2, 1));

    // Handle center output
    if (component.Output(1).TargetCount == 0)
    {
      // With no targets on old output 1, old output 0 maps straight onto the circle and no wrapper
      // is needed.
      component.TransferOutputs(circle, (0, 0));
      return circle;
    }

    // Create wrapper
    var multi = new MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
    multi.Add("cir", circle);
    multi.Extract("cir[0]", component.Output(0));

    // Old output 1 targets move onto a standalone plane parameter, which is fed from the circle's
    // first output.
    var plane = new PlaneParameter();
    component.Output(1).Transfer(plane);
    multi.Add("pln", plane);
    multi.Connect("cir[0]", "pln", Fixed.Left, 30);
    return multi;
  }
}
