/*
 * Rebuilds Grasshopper 1 In Circle as a Triangle3Points built from the three inputs and feeding an
 * InCircle, always inside a wrapper. When the second and third outputs are unwired, InCircle takes
 * the first output. Otherwise the circle is extracted for the first output, and a DissectArc fed
 * from it takes over the other two outputs.
 */
using CurveComponents.Circles;
using CurveComponents.Polygons;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace CurveComponents.Circles
{
  /// <summary>
  /// Migrate Grasshopper 1 In Circle
  /// </summary>
  public sealed class InCircleMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("28B1C4D4-AB1C-4309-ACCD-1B7A954ED948");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      Triangle3Points triangle = new Triangle3Points();
      component.TransferInputs(triangle, (0, 0), (1, 1), (2, 2));
      wrapper.Add("tri", triangle);

      InCircle circle = new InCircle();
      wrapper.Add("cir", circle);
      wrapper.Connect("tri[0]", "cir[0]", 0, true);

      // dissect the circle only if the second or third output is connected
      if (component.Output(1).TargetCount + component.Output(2).TargetCount == 0)
      {
        component.TransferOutputs(circle, (0, 0));
        // The wrapper is returned even in this simple case, because the triangle and the circle
        // are two separate objects.
        return wrapper;
      }

      wrapper.Extract("cir[0]", component.Output(0));
      CurveComponents.Arcs.DissectArc dissect = new CurveComponents.Arcs.DissectArc();
      // The second and third outputs become DissectArc's first and second outputs respectively.
      component.Output(1).Transfer(dissect.Parameters.Output(0));
      component.Output(2).Transfer(dissect.Parameters.Output(1));
      wrapper.Add("arc", dissect);
      wrapper.Connect("cir[0]", "arc[0]", 70, true);
      return wrapper;
    }
  }
}
