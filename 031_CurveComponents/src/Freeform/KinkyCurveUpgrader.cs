/*
 * Rebuilds a legacy kinky curve component as a wrapper around KinkyCurve and always returns that
 * wrapper. Old input 1 moves to slot 2, while old input 2 reaches slot 1 through an angle
 * conversion that the wrapper adds. If old output 1 has targets, it becomes a number parameter fed
 * by the curve output. If old output 2 has targets, it becomes an interval parameter fed the same
 * way.
 */
using System;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Freeform
{
  public sealed class KinkyCurveUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("6f0993e8-5f2f-4fc0-bd73-b84bc240e78e");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      MultiObjectWrapper multi = new MultiObjectWrapper(component.Name);

      KinkyCurve replacement = new KinkyCurve();
      component.TransferInputs(replacement, (0, 0), (1, 2));
      multi.Add("crv", replacement);
      multi.AddAngle($"crv[{1}]", component.Input(2));

      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(replacement, (0, 0));
      }
      else
      {
        multi.Extract($"crv[{0}]", component.Output(0));

        // The offset grows by 30 for each added parameter. With both present, the number sits at
        // 30 and the domain at 60; the domain sits at 30 when it is alone.
        int offset = 30;
        if (component.Output(1).TargetCount > 0)
        {
          NumberParameter number = new NumberParameter();
          component.Output(1).Transfer(number);
          multi.Add("num", number);
          multi.Connect("crv[0]", "num", Fixed.Left, offset);
          offset += 30;
        }

        if (component.Output(2).TargetCount > 0)
        {
          IntervalParameter domain = new IntervalParameter();
          component.Output(2).Transfer(domain);
          multi.Add("dom", domain);
          multi.Connect("crv[0]", "dom", Fixed.Left, offset);
        }
      }

      return multi;
    }
  }
}
