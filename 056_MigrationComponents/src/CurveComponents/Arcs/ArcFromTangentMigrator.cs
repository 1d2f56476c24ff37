/*
 * Converts a Grasshopper 1 arc from end points and tangent into an ArcFromTangent. It returns that
 * component alone when the second and third outputs are unwired; otherwise it wraps it with a
 * DissectArc that takes over those outputs, while the arc's own output is extracted for the first
 * output.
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
  /// Migrate Grasshopper 1 Arc By End Points&amp;Tangent
  /// </summary>
  public sealed class ArcFromTangentMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("9d2583dd-6cf5-497c-8c40-c9a290598396");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      ArcFromTangent arcFromTangent = new ArcFromTangent();
      // The second and third inputs swap places, because ArcFromTangent orders those two inputs
      // the other way round.
      component.TransferInputs(arcFromTangent, (0, 0), (1, 2), (2, 1));
      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(arcFromTangent, (0, 0));
        return arcFromTangent;
      }

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("arc", arcFromTangent);
      wrapper.Extract("arc[0]", component.Output(0));

      DissectArc dissectArc = new DissectArc();
      component.TransferOutputs(dissectArc, (1, 0), (2, 1));
      wrapper.Add("dissect", dissectArc);
      wrapper.Connect("arc[0]", "dissect[0]", 30, true);

      return wrapper;
    }
  }
}
