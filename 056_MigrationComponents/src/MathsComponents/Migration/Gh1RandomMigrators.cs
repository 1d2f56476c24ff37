/*
 * Registers the random-number migrator for one source id as a single-entry migration table.
 */
using Grasshopper2.Doc.Migration;

namespace MathsComponents.Migration;

public sealed class Gh1RandomMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return new Gh1RandomMigrator("2ab17f9a-d852-4405-80e1-938c5e57e78d");
  }
}
