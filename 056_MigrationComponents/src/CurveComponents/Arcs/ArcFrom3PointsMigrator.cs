/*
 * Converts a Grasshopper 1 three-point arc into Grasshopper 2 objects, carrying its three inputs
 * over in the same order. If neither the second nor the third output has targets, a lone
 * ArcFrom3Points is returned. Otherwise the arc is wrapped with a DissectArc that takes over those
 * two outputs, while the first output is extracted from the arc itself.
 */
using CurveComponents.Arcs;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using System;

namespace CurveComponents.Arcs
{
  /// <summary>
  /// Migrate Grasshopper 1 Arc By Points
  /// </summary>
  public sealed class ArcFrom3PointsMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("9fa1b081-b1c7-4a12-a163-0aa8da9ff6c4");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      ArcFrom3Points arcFrom3Points = new ArcFrom3Points();
      component.TransferInputs(arcFrom3Points, (0, 0), (1, 1), (2, 2));
      // The sum is zero only when both outputs are unwired, so wiring either one is enough to need
      // the dissection.
      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(arcFrom3Points, (0, 0));
        return arcFrom3Points;
      }

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("arc", arcFrom3Points);
      wrapper.Extract("arc[0]", component.Output(0));

      DissectArc dissectArc = new DissectArc();
      component.TransferOutputs(dissectArc, (1, 0), (2, 1));
      wrapper.Add("dissect", dissectArc);
      wrapper.Connect("arc[0]", "dissect[0]", 30, true);

      return wrapper;
    }
  }
}
