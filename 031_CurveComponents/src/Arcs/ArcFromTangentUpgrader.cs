/*
 * Replaces a legacy tangent arc component with ArcFromTangent. Old outputs 1 and 2 decide the
 * shape of the result. With no targets on either, the component is returned alone with output 0.
 * Otherwise it is wrapped together with a DissectArc that is fed from arc output 0 and takes those
 * outputs as its outputs 0 and 1.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Doc.OCD;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using System;

namespace CurveComponents.Arcs
{
  /// <summary>
  /// Rebuilt on ArcFromTangent, so old inputs 1 and 2 swap into new slots 2 and 1.
  /// </summary>
  public sealed class ArcFromTangentUpgrader : IUpgradeGh1Component
  {
    Guid IUpgradeGh1Component.Grasshopper1Id => new Guid("9d2583dd-6cf5-497c-8c40-c9a290598396");

    IDocumentObject? IUpgradeGh1Component.Upgrade(IGH_Component component)
    {
      ArcFromTangent replacement = new ArcFromTangent();

      component.TransferInputs(replacement, (0, 0), (1, 2), (2, 1));
      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(replacement, (0, 0));
        return replacement;
      }

      MultiObjectWrapper wrapper = new MultiObjectWrapper(component.Name);
      wrapper.Add("arc", replacement);
      // Old output 0 is bound to arc output 0 through the wrapper instead of being transferred
      // directly.
      wrapper.Extract($"arc[0]", component.Output(0));

      DissectArc dissect = new DissectArc();
      component.TransferOutputs(dissect, (1, 0), (2, 1));
      wrapper.Add("dissect", dissect);
      wrapper.Connect("arc[0]", "dissect[0]", Fixed.Left, 30);
      return wrapper;
    }
  }
}
