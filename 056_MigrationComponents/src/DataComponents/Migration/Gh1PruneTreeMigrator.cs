using System;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace DataComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 <c>Prune Tree</c> component.
/// <para>
/// The components do not have the same limits: a zero limit meant no limit in G1. A literal
/// limit is therefore shifted, a zero limit is dropped, and a wired limit cannot be migrated.
/// </para>
/// </summary>
public sealed class Gh1PruneTreeMigrator : IMigrateComponent
{
  Guid IMigrateBase.Grasshopper1Id
  {
    get
    {
      return new Guid("fe769f85-8900-45dd-ba11-ec9cd6c778c6");
    }
  }

  IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    // G1 inputs are tree, minimum and maximum, so fewer than three cannot be mapped onto the G2
    // inputs by position.
    if (component.InputCount < 3)
      throw new MigrationException("Grasshopper 1 Prune Tree does not have a tree and two limits.");
    if (component.OutputCount < 1)
      throw new MigrationException("Grasshopper 1 Prune Tree does not have a tree output.");

    var prune = new DataComponents.Tree.PruneTree();
    component.TransferInputs(prune, (0, 0));
    component.TransferOutputs(prune, (0, 0));

    // A literal G1 minimum becomes one less in G2 and a literal maximum one more; a minimum of 3
    // is written as 2 and a maximum of 5 as 6.
    Limit(component.Input(1), prune, 1, -1, "Minimum");
    Limit(component.Input(2), prune, 2, 1, "Maximum");

    return prune;
  }

  /// <summary>
  /// Takes a G1 limit which is in effect: a zero limit means no limit in G1, so it is dropped
  /// rather than kept, as a zero limit would mean one in G2.
  /// </summary>
  private static void Limit(Grasshopper2.Interop.IGH_Param input, DataComponents.Tree.PruneTree prune, int gh2Input, int shift, string name)
  {
    // Any wired limit stops the migration, even one that never carries zero, because the value is
    // only known at solve time.
    if (input.SourceCount > 0)
    {
      // The shift changes a zero limit's meaning: G1 had no limit where G2 has one, so a
      // wired value cannot be shifted.
      throw new MigrationException("Grasshopper 1 Prune Tree has a wired " + name + ", whose zero meant no limit and cannot be shifted.");
    }

    var target = prune.Parameters.Input(gh2Input);
    // A limit that is unreadable, zero or negative leaves the G2 input with no persistent value,
    // which matches G1's no limit.
    if (Gh1Persistent.TryRead(input, out int limit) && limit > 0)
      Grasshopper2.Interop.IGH_Param.SetPersistent(target, limit + shift);
    else
      Grasshopper2.Interop.IGH_Param.SetPersistent(target);
  }
}
