/*
 * Registers two Circle Fit migrators that run the same CircleNPointsMigrator logic and differ only
 * in the Grasshopper 1 id each one claims.
 */
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using System.Collections.Generic;

namespace CurveComponents.Circles
{
  /// <summary>Migrator table for Grasshopper 1 Circle Fit.</summary>
  public sealed class CircleNPointsMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      yield return new CircleNPointsMigrator("BE52336F-A2E1-43b1-B5F5-178BA489508A");
      yield return new CircleNPointsMigrator("84d51a61-1eb5-426f-8d9a-224ff1f7932c");
    }
  }
}
