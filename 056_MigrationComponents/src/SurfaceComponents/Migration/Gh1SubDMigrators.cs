/*
 * Registers the three SubD migrators (From Mesh, Edge Tags and Vertex Tags) as one table, built
 * fresh on each enumeration.
 */
using System.Collections.Generic;

using Grasshopper2.Doc.Migration;

namespace SurfaceComponents.Migration
{
    /// <summary>Grasshopper 1 migrators for the SubD components.</summary>
    public sealed class Gh1SubDMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return new Gh1SubDFromMeshMigrator();
            yield return new Gh1SubDEdgeTagsMigrator();
            yield return new Gh1SubDVertexTagsMigrator();
        }
    }
}
