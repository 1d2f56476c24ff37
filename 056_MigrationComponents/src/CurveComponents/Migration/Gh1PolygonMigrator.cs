/*
 * Migrates Grasshopper 1 Polygon to a PolygonRadius built from the first three inputs. When the
 * fillet radius input is wired, or stores a non-zero value, a FilletEntireCurve is chained after
 * the polygon and supplies the output. Missing inputs or outputs, or a wired Length output, abort
 * the migration with a MigrationException.
 */
using CurveComponents.Freeform;
using CurveComponents.Polygons;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;
using System;

namespace CurveComponents.Migration
{
  public sealed class Gh1PolygonMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("845527a6-5cea-4ae9-a667-96ae1667a4e8");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 4)
      {
        throw new MigrationException("Grasshopper 1 Polygon does not have a plane, a radius, " +
          "a segment count and a fillet radius.");
      }
      if (component.OutputCount < 2)
      {
        throw new MigrationException("Grasshopper 1 Polygon does not have a polygon and a length output.");
      }
      // Length has no counterpart here, so a wired Length output fails instead of silently losing
      // its connections.
      if (component.Output(1).TargetCount > 0)
      {
        throw new MigrationException("The Length output of Grasshopper 1 Polygon is wired and has no " +
          "Grasshopper 2 equivalent.");
      }

      PolygonRadius polygon = new PolygonRadius();
      component.TransferInputs(polygon, (0, 0), (1, 1), (2, 2));
      IGH_Param filletRadiusInput = component.Input(3);
      // Only an unwired radius that reads exactly 0.0 skips filleting: 0 returns the bare polygon,
      // while 0.5, or even -0.5, takes the fillet branch.
      if (filletRadiusInput.SourceCount == 0 && Gh1Persistent.Read<double>(filletRadiusInput, 0.0) == 0.0)
      {
        component.TransferOutputs(polygon, (0, 0));
        return polygon;
      }

      FilletEntireCurve fillet = new FilletEntireCurve();
      // The radius input moves onto the fillet's second input, and its first input is fed from the
      // polygon below.
      filletRadiusInput.Transfer(fillet.Parameters.Input(1));
      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("polygon", polygon);
      wrapper.Add("fillet", fillet);
      wrapper.Connect("polygon[0]", "fillet[0]", 0, true);
      // Extracting from the fillet means downstream objects receive the rounded curve, not the raw
      // polygon.
      wrapper.Extract("fillet[0]", component.Output(0));
      return wrapper;
    }
  }
}
