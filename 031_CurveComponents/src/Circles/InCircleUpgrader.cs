/*
 * Upgrades a Grasshopper 1 incircle component into a wrapper in which a Triangle3Points object,
 * taking the three old inputs, feeds an InCircle. A DissectArc is added only when old outputs 1 or
 * 2 had targets.
 */
using System;

using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Interop;

using CurveComponents.Arcs;
using CurveComponents.Circles;
using CurveComponents.Polygons;

namespace CurveComponents.Circles;

/// <inheritdoc />
public sealed class InCircleUpgrader : IUpgradeGh1Component
{
  /// <inheritdoc />
  Guid IUpgradeGh1Component.Grasshopper1Id => new("28B1C4D4-AB1C-4309-ACCD-1B7A954ED948");

  /// <inheritdoc />
  IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component component)
  {
    var multi = new MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());

    // Triangle
    var tri = new Triangle3Points();
    component.TransferInputs(tri, (0, 0), (1, 1), (2,2));
    multi.Add("tri", tri);

    // Incircle
    var cir = new InCircle();
    multi.Add("cir", cir);
    multi.Connect("tri[0]", "cir[0]", Fixed.Left);

    // Hook up other outputs
    if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
    {
      // Neither old output 1 nor 2 has targets, so only output 0 transfers, directly onto the
      // incircle.
      component.TransferOutputs(cir, (0, 0));
    }
    else
    {
      multi.Extract("cir[0]", component.Output(0));
      var dissect = new DissectArc();
      // Old outputs 1 and 2 become the dissect's outputs 0 and 1, which are fed from the
      // incircle's first output.
      component.Output(1).Transfer(dissect.Parameters.Output(0));
      component.Output(2).Transfer(dissect.Parameters.Output(1));
      multi.Add("arc", dissect);
      multi.Connect("cir[0]", "arc[0]", Fixed.Left, 70);
    }

    return multi;
  }
}
