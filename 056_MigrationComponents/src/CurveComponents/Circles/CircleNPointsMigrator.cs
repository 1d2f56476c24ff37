/*
 * Migrates Grasshopper 1 Circle Fit, with the id it answers to supplied by its caller. The circle
 * output always goes to a CircleNPoints. If the dissection or deviation outputs are wired, a
 * wrapper adds a DissectArc, a CircleDeviationMigration, or both. For the deviation, the points
 * reach both the circle and the measurement through one shared point parameter.
 */
using CurveComponents.Arcs;
using CurveComponents.Circles;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace CurveComponents.Circles
{
  /// <summary>Migrates Grasshopper 1 Circle Fit.</summary>
  internal sealed class CircleNPointsMigrator : IMigrateComponent
  {
    internal CircleNPointsMigrator(string gh1Id)
    {
      Grasshopper1Id = new Guid(gh1Id);
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      // Output(1) and Output(2) are read below, so a component with fewer outputs is rejected
      // before anything is transferred.
      if (component.InputCount < 1 || component.OutputCount < 3)
      {
        throw new MigrationException("Grasshopper 1 Circle Fit does not have points and three outputs.");
      }

      CircleNPoints circle = new CircleNPoints();
      // The circle output is moved before any branching, so every path keeps it.
      component.TransferOutputs(circle, (0, 0));
      bool wantsDissection = component.Output(1).TargetCount > 0;
      bool wantsDeviation = component.Output(2).TargetCount > 0;
      if (!wantsDissection && !wantsDeviation)
      {
        // With no extra outputs wired, the points go straight into the circle and no wrapper is
        // needed.
        component.TransferInputs(circle, (0, 0));
        return circle;
      }

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("circle", circle);
      if (wantsDissection)
      {
        DissectArc dissect = new DissectArc();
        // The second Grasshopper 1 output maps to DissectArc's second output, not its first.
        component.TransferOutputs(dissect, (1, 1));
        wrapper.Add("dissect", dissect);
        wrapper.Connect("circle[0]", "dissect[0]", 0, true);
      }
      if (wantsDeviation)
      {
        // The points feed both the circle and the deviation measurement, so they pass through a
        // relay when wired, or through a point parameter of their own otherwise.
        Grasshopper2.Interop.IGH_Param pointsInput = component.Input(0);
        Grasshopper2.Parameters.IParameter points = pointsInput.SourceCount > 0
          ? new Grasshopper2.Parameters.Special.Relay()
          : (Grasshopper2.Parameters.IParameter)new Grasshopper2.Parameters.Standard.Point3Parameter();
        // Both the relay and the point parameter are flagged, whichever one was chosen.
        points.CustomValues.Set("MigrationRelay", true);
        CircleDeviationMigration deviation = new CircleDeviationMigration();
        pointsInput.TransferWiring(points);
        pointsInput.TransferExpression(points);
        // Wiring and expression go to the shared points parameter, but modifiers are copied onto
        // both consumers so each one processes the points the same way.
        pointsInput.TransferModifiers(circle.Parameters.Input(0));
        pointsInput.TransferModifiers(deviation.Parameters.Input(1));

        component.TransferOutputs(deviation, (2, 0));
        wrapper.Add("points", points);
        wrapper.Add("deviation", deviation);
        wrapper.Connect("points", "circle[0]", 0, true);
        // The third argument is 40 when a dissection is also present and 0 otherwise.
        wrapper.Connect("circle[0]", "deviation[0]", wantsDissection ? 40 : 0, true);
        wrapper.Connect("points", "deviation[1]", 0, false);
      }
      else
      {
        // Without the deviation there is no shared points parameter, so the inputs go directly to
        // the circle.
        component.TransferInputs(circle, (0, 0));
      }
      return wrapper;
    }
  }
}
