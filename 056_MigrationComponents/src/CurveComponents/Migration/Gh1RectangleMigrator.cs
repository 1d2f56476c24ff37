/*
 * Migrates three Grasshopper 1 rectangle variants with a single class; a factory chooses the
 * Grasshopper 2 rectangle to build. The first three inputs go to that rectangle, and the fourth
 * becomes a FilletEntireCurve when it is wired or stores a positive radius. A wired length output
 * adds a MeasureLength. The pieces are chained rectangle to fillet to length, and the first output
 * is extracted from whichever curve comes last.
 */
using AnnotationComponents.Analysis;
using CurveComponents.Freeform;
using CurveComponents.Polygons;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using GrasshopperIO;
using MigrationComponents.Core;
using System;
using System.Collections.Generic;

namespace CurveComponents.Migration
{
  internal sealed class Gh1RectangleMigrator : IMigrateComponent
  {
    /// <summary>
    /// The factory is called once per Migrate, so each migration gets its own new component.
    /// </summary>
    private readonly Func<Component> factory;

    internal Gh1RectangleMigrator(string gh1Id, Func<Component> factory)
    {
      Grasshopper1Id = new Guid(gh1Id);
      this.factory = factory;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 4)
      {
        // The message names the id, because this one class stands in for several Grasshopper 1
        // components.
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have three " +
          "construction inputs and a radius.");
      }
      if (component.OutputCount < 1)
      {
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a " +
          "rectangle output.");
      }

      Component rectangle = factory();
      component.TransferInputs(rectangle, (0, 0), (1, 1), (2, 2));
      IGH_Param filletRadiusInput = component.Input(3);
      bool connected = filletRadiusInput.SourceCount > 0;
      // A fillet is only independent when it is unwired and TryRead succeeds with a value above
      // zero, so a stored value of 0, a negative value or an unreadable value all mean no fillet.
      bool independent = !connected && Gh1Persistent.TryRead(filletRadiusInput, out double fillet) && fillet > 0.0;
      // The OutputCount test guards Output(1) for variants that have only one output.
      bool measured = component.OutputCount > 1 && component.Output(1).TargetCount > 0;
      if (!connected && !independent && !measured)
      {
        component.TransferOutputs(rectangle, (0, 0));
        return rectangle;
      }

      Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("rectangle", rectangle);

      // This tracks the component whose first output carries the final curve; adding a fillet
      // switches it to "fillet", so the extraction and the measurement both use the rounded shape.
      string extractFrom = "rectangle";
      if (connected || independent)
      {
        FilletEntireCurve filleter = new FilletEntireCurve();
        // The fourth input moves onto the fillet's radius input, whether it is wired or only holds
        // a stored value.
        component.TransferInputs(filleter, (3, 1));
        wrapper.Add("fillet", filleter);
        wrapper.Connect("rectangle[0]", "fillet[0]", 0, true);
        extractFrom = "fillet";
      }
      wrapper.Extract($"{extractFrom}[0]", component.Output(0));

      if (measured)
      {
        MeasureLength length = new MeasureLength();
        wrapper.Add("length", length);
        // Because the length connects to extractFrom, it measures the filleted curve whenever a
        // fillet exists.
        wrapper.Connect($"{extractFrom}[0]", "length[0]", 40, true);
        component.Output(1).Transfer(length.Parameters.Output(0));
      }

      return wrapper;
    }
  }

  /// <summary>
  /// Registers three ids: the first two build RectangleFromIntervals and the third builds
  /// RectangleFrom2Points.
  /// </summary>
  public sealed class Gh1RectangleMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      yield return new Gh1RectangleMigrator("d93100b6-d50b-40b2-831a-814659dc38e3",
        () => new RectangleFromIntervals());
      yield return new Gh1RectangleMigrator("0ca0a214-396c-44ea-b22f-d3a1757c32d6",
        () => new RectangleFromIntervals());
      yield return new Gh1RectangleMigrator("575660b1-8c79-4b8d-9222-7ab4a6ddb359",
        () => new RectangleFrom2Points());
    }
  }
}
