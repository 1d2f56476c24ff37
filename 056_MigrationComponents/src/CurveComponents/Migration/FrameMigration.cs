/*
 * Migrates the Grasshopper 1 frame components into a small network: a curve holder feeds both a
 * DivideByCount and a G2 frames component, and the division's output 2 drives the frames' second
 * input. Gh1FrameMigrator first checks that only the curve, the count and the first output are in
 * use. It then builds the objects, moves wiring, expressions and modifiers across, and returns
 * them in a MultiObjectWrapper. Gh1FrameMigrators registers one migrator per G1 id, each with a
 * factory for the matching G2 component.
 */
using System;
using System.Collections.Generic;
using CurveComponents.Analysis;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;

namespace CurveComponents.Migration;

internal sealed class Gh1FrameMigrator : IMigrateComponent
{
  /// <summary>
  /// Factory for the G2 frames component; it is invoked once per migration, so each migrated
  /// component gets its own instance.
  /// </summary>
  private readonly Func<Component> _frames;

  internal Gh1FrameMigrator(string gh1Id, Func<Component> frames)
  {
    Grasshopper1Id = new Guid(gh1Id);
    _frames = frames;
  }

  public Guid Grasshopper1Id { get; }

  IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    // Input 0 must be the curve and input 1 the count, so a component with fewer inputs cannot be
    // mapped.
    if (component.InputCount < 2)
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a curve and a count.");
    if (component.OutputCount < 1)
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a frames output.");

    // Inputs after the curve and the count have no G2 equivalent, so they must not be
    // connected.
    for (int i = 2; i < component.InputCount; ++i)
    {
      if (component.Input(i).SourceCount > 0)
        throw new MigrationException($"Input {i} of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");
    }

    // Only output 0 is extracted below, so any further output that still has targets would lose
    // its wires.
    for (int i = 1; i < component.OutputCount; ++i)
    {
      if (component.Output(i).TargetCount > 0)
        throw new MigrationException($"Output {i} of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");
    }

    // The curve feeds both the division and the frames, so a wire is relayed and a literal
    // is held in a curve parameter.
    var curve = component.Input(0);
    Parameter input = curve.SourceCount > 0 ? new Relay() : new CurveParameter();
    var divide = new DivideByCount();
    Component frames = _frames();
    curve.TransferWiring(input);
    curve.TransferExpression(input);
    // Modifiers go onto the curve inputs of both downstream components rather than onto the shared
    // holder, since each receives the curve over its own wire.
    curve.TransferModifiers(divide.Parameters.Input(0));
    curve.TransferModifiers(frames.Parameters.Input(0));
    // The count maps directly onto the division's second input.
    component.TransferInputs(divide, (1, 1));

    var file = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
    file.Add("curve", input);
    file.Add("divide", divide);
    file.Add("frames", frames);

    file.Connect("curve", "divide[0]");

    file.Connect("curve", "frames[0]", 60);

    file.Connect("divide[2]", "frames[1]");

    // The frames component's first output takes over the targets of G1 output 0.
    file.Extract("frames[0]", component.Output(0));

    return file;
  }
}

/// <inheritdoc cref="Gh1FrameMigrator"/>
public sealed class Gh1FrameMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return new Gh1FrameMigrator("0e94542a-2e46-4793-9f98-2200b06b28f4", () => new CurveFrames());       // CurveFrames
    yield return new Gh1FrameMigrator("8d058945-ce47-4e7c-82af-3269295d7890", () => new HorizontalFrames());  // HorizontalFrames
    yield return new Gh1FrameMigrator("983c7600-980c-44da-bc53-c804067f667f", () => new PerpendicularFrames()); // PerpendicularFrames
  }
}
