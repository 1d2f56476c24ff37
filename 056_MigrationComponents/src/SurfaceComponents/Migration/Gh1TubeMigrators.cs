/*
 * Supplies two tube rules. The first targets the same tube id as the Cylinder migrator, fixes
 * inputs 3 and 4 at zero and routes output 0 through a surface parameter. The second rule drops
 * input 4.
 */
using System.Collections.Generic;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters.Standard;

namespace SurfaceComponents.Migration
{
    public sealed class Gh1TubeMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return new Gh1MigrationRule("03e331ed-c4d1-4a23-afa2-f57b87d2043c", "00000000-aef9-49ba-bace-8210d6b9c2e2", new[] { (0, 0), (1, 2), (2, 1) }, new[] { (0, 0) }).WithValue(3, 0.0).WithValue(4, 0.0).ViaOutput(0, () => new SurfaceParameter());
            yield return new Gh1MigrationRule("3e6bb383-d3dc-4bd2-b44d-d47b5a5d3e45", "00000000-488e-4c1a-9907-1d2be114e0be", new[] { (0, 0), (1, 1), (2, 2), (3, 3) }, new[] { (0, 0) }).Dropping(4);
        }
    }
}
