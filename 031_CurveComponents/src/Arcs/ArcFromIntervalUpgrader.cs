/*
 * Rebuilds a legacy interval arc as two objects. A CircleRadius is fed by old inputs 0 and 1 and
 * feeds input 0 of an ArcFromInterval, which receives old input 2 in slot 1. The result is always
 * the wrapper holding both objects.
 */
using System;
using CurveComponents.Circles;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Arcs
{
  public sealed class ArcFromIntervalUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("bb59bffc-f54c-4682-9778-f6c3fe74fce3");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      CircleRadius circle = new CircleRadius();
      ArcFromInterval replacement = new ArcFromInterval();

      component.TransferInputs(circle, (0, 0), (1, 1));
      component.TransferInputs(replacement, (2, 1));

      MultiObjectWrapper wrapper = new MultiObjectWrapper(component.Name);
      wrapper.Add("circle", circle);
      wrapper.Add("arc", replacement);
      wrapper.Connect("circle[0]", "arc[0]", Fixed.Left, 0);

      // When old output 1 has targets, arc output 0 is extracted to old output 0 and also feeds a
      // new number parameter.
      if (component.Output(1).TargetCount > 0)
      {
        wrapper.Extract("arc[0]", component.Output(0));
        NumberParameter length = new NumberParameter();
        wrapper.Add("length", length);
        wrapper.Connect("arc[0]", "length", Fixed.Left, 30);
      }
      else
      {
        component.TransferOutputs(replacement, (0, 0));
      }

      return wrapper;
    }
  }
}
