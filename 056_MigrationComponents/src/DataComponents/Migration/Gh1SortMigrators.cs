/*
 * Registers one Gh1SortMigrator per Grasshopper 1 sort component, each paired with a factory that
 * creates the G2 sort component to use.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace DataComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 <c>Sort</c> components.
/// </summary>
public sealed class Gh1SortMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return new Gh1SortMigrator("cacb2c64-61b5-46db-825d-c61d5d09cc08", () => new DataComponents.Order.SortByNumber());
    // Two different G1 ids both map to SortByNumber.
    yield return new Gh1SortMigrator("6f93d366-919f-4dda-a35e-ba03dd62799b", () => new DataComponents.Order.SortByNumber());
    yield return new Gh1SortMigrator("1ff80a00-1b1d-4fb3-926a-0c246261fc55", () => new DataComponents.Order.SortByText());
    // Unlike the other entries, this text variant also passes Gh1Persistent.IsInvariantCulture to
    // its migrator.
    yield return new Gh1SortMigrator("cec16c67-7b8b-41f7-a5a5-f675177e524b", () => new DataComponents.Order.SortByText(), Gh1Persistent.IsInvariantCulture);
  }
}
