/*
 * Migrates the Grasshopper 1 Stream Gate components to a single Dispatch. The stream input carries
 * over, the two outputs are swapped, and the gate becomes the dispatch's second input, either
 * rewired or converted from a literal. Gh1StreamGateMigrators registers one migrator per G1 id.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace DataComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 <c>Stream Gate</c> components to the G2 <c>Dispatch</c>.
/// </summary>
internal sealed class Gh1StreamGateMigrator : IMigrateComponent
{
  internal Gh1StreamGateMigrator(string gh1Id)
  {
    Grasshopper1Id = new Guid(gh1Id);
  }

  public Guid Grasshopper1Id { get; }

  IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    if (component.InputCount < 2)
      throw new MigrationException("Grasshopper 1 Stream Gate does not have a stream and a gate.");
    // Exactly two outputs are required, so a component with fewer outputs also fails this check.
    if (component.OutputCount != 2)
      throw new MigrationException("Grasshopper 1 Stream Gate has more than two outputs, which a single Dispatch cannot reproduce.");

    var dispatch = new DataComponents.Filter.Dispatch();
    component.TransferInputs(dispatch, (0, 0));
    // G1 has the false output first; G2 has the true output first.
    component.TransferOutputs(dispatch, (0, 1), (1, 0));

    var gate = component.Input(1);
    // A wired gate keeps its wires; otherwise a readable integer literal becomes a boolean, so 0
    // gives false and 2 gives true.
    if (gate.SourceCount > 0)
    {
      component.TransferInputs(dispatch, (1, 1));
    }
    else if (Gh1Persistent.TryRead(gate, out int literal))
    {
      // If the literal cannot be read, the dispatch's gate input is left untouched.
      Grasshopper2.Interop.IGH_Param.SetPersistent(dispatch.Parameters.Input(1), literal != 0);
    }

    return dispatch;
  }
}

/// <inheritdoc cref="Gh1StreamGateMigrator"/>
public sealed class Gh1StreamGateMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return new Gh1StreamGateMigrator("71fcc052-6add-4d70-8d97-cfb37ea9d169"); // Stream Gate
    yield return new Gh1StreamGateMigrator("d6313940-216b-487f-b511-6c8a5b87eae7");
  }
}
