/*
 * Rebuilds a Grasshopper 1 arc-by-angle component as a CircleRadius feeding an ArcFromInterval
 * inside a wrapper. The first two inputs build the circle, and the third becomes the arc's
 * interval. The Length output has no counterpart, so migration fails whenever it is wired;
 * otherwise the arc takes over the first output.
 */
using CurveComponents.Arcs;
using CurveComponents.Circles;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace CurveComponents.Arcs
{
  /// <summary>
  /// Migrate Grasshopper 1 Arc By AngleSweep
  /// </summary>
  public sealed class ArcFromIntervalMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("bb59bffc-f54c-4682-9778-f6c3fe74fce3");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      CircleRadius circle = new CircleRadius();
      ArcFromInterval arc = new ArcFromInterval();
      component.TransferInputs(circle, (0, 0), (1, 1));
      // The third input lands on the arc's second input because the arc's first input is fed by
      // the circle.
      component.TransferInputs(arc, (2, 1));
      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("circle", circle);
      wrapper.Add("arc", arc);
      wrapper.Connect("circle[0]", "arc[0]", 0, true);

      if (component.Output(1).TargetCount > 0)
      {
        throw new MigrationException("The Length output of Grasshopper 1 Arc is wired and has no " +
          "Grasshopper 2 equivalent.");
      }
      component.TransferOutputs(arc, (0, 0));
      return wrapper;
    }
  }
}
