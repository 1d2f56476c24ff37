/*
 * Lists five rules from Grasshopper 1 component ids to Grasshopper 2 ids, yielded lazily. Two
 * Grasshopper 1 components map onto the 00000000-c6c7 target, and two onto the 00000000-eba6
 * target.
 */
using System.Collections.Generic;

using Grasshopper2.Doc.Migration;

namespace MetaComponents.Migration
{
    /// <summary>
    /// Mapping table from Grasshopper 1 components to their Grasshopper 2 equivalents.
    /// </summary>
    public sealed class Gh1MigrationTable : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return Gh1MigrationRule.Identity("537b0419-bbc2-4ff4-bf08-afe526367b2c", "00000000-c6c7-4dc9-b89a-579fdfe6bcd5", 1, 0);
            // Uses explicit input pairs with an empty output pair array instead of Identity.
            yield return new Gh1MigrationRule("1e345f62-692c-4900-9b65-3885863fd9e4", "00000000-c6c7-4dc9-b89a-579fdfe6bcd5", new[] { (0, 0), (2, 1) }, new (int, int)[0]);
            yield return Gh1MigrationRule.Identity("e6859d1e-2b3d-4704-93ea-32714acae176", "00000000-eba6-4188-af00-967ec7dc04a9", 1, 1);
            yield return Gh1MigrationRule.Identity("62d5ead4-53c4-4d0b-b5ce-6bd6e0850ab8", "00000000-a80d-47e9-b39e-032d0455db1a", 1, 0);
            yield return new Gh1MigrationRule("c74efd0e-7fe3-4c2d-8c9d-295c5672fb13", "00000000-eba6-4188-af00-967ec7dc04a9", new[] { (0, 0) }, new[] { (0, 0) });
        }
    }

}
