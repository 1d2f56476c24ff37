/*
 * Converts a Grasshopper 1 three-point circle into a Circle3Points, moving the third output into
 * the second output slot. If the second output has no targets, the component is returned alone.
 * Otherwise a wrapper extracts the circle output and hands the second output to a PlaneParameter
 * fed from the circle.
 */
using CurveComponents.Circles;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Standard;
using System;

namespace CurveComponents.Circles
{
  /// <summary>
  /// Migrate Grasshopper 1 Circle 3Points
  /// </summary>
  public sealed class Circle3PointsMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("47886835-E3FF-4516-A3ED-1B419F055464");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      Circle3Points circle3Points = new Circle3Points();
      component.TransferInputs(circle3Points, (0, 0), (1, 1), (2, 2));

      // move the plane output from the end to the middle
      component.TransferOutputs(circle3Points, (2, 1));
      // This test runs after the third output has moved, so it looks only at the second output's
      // own targets.
      if (component.Output(1).TargetCount == 0)
      {
        component.TransferOutputs(circle3Points, (0, 0));
        return circle3Points;
      }

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("cir", circle3Points);
      wrapper.Extract("cir[0]", component.Output(0));

      PlaneParameter plane = new PlaneParameter();
      // The plane parameter takes over the second output's wiring, and the wrapper then feeds it
      // from the circle's first output.
      component.Output(1).Transfer(plane);
      wrapper.Add("pln", plane);
      wrapper.Connect("cir[0]", "pln", 30, true);
      return wrapper;
    }
  }
}
