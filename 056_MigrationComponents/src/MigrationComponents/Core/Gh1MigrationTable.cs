/*
 * Yields two migrators lazily, in order. The first is a Gh1MigrationRule built from two id strings
 * and two arrays of integer pairs, then configured by WithValue(4, 6). The second comes from
 * Gh1MigrationRule.Identity.
 */
using System.Collections.Generic;

using Grasshopper2.Doc.Migration;

namespace MigrationComponents.Core
{
    /*
      The migration table of this package: each entry maps a Grasshopper 1
      component onto its Grasshopper 2 replacement.
    */
    public sealed class Gh1MigrationTable : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return new Gh1MigrationRule(
              "b8a66384-fc66-4574-a8a9-ad18e610d623",
              "00000000-33d7-4125-90ae-6b7411fbe0a2",
              new[]
              {
                (0, 0),
                (1, 2),
                (2, 3),
                (3, 5),
                (4, 6),
                (5, 7)
              },
              new[] { (0, 0) })
              .WithValue(4, 6);

            yield return Gh1MigrationRule.Identity(
              "6587fcbf-e3cf-480a-b2f5-641794474194",
              "00000000-cce8-4511-a4eb-a4abe46dd150",
              1,
              1);
        }
    }
}
