/*
 * Lists the triangle migrators, stating for each old component which ports are angles and which
 * are edges, each paired with its new index.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using MathsComponents.Trigonometry;

namespace MathsComponents.Migration
{
  public sealed class Gh1TrigMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // Edge pairs reorder ports: here old 3 and 4 swap, while for TriangleTrig 3, 4, 5 rotate to
      // 4, 5, 3. Angle indices stay the same.
      yield return new Gh1TriangleTrigMigrator("e75d4624-8ee2-4067-ac8d-c56bdc901d83", () => new RightTriangleTrig(),
        new[] { (0, 0), (1, 1) }, // angle inputs
        new[] { (2, 2), (3, 4), (4, 3) }, // edge inputs
        new[] { (0, 0), (1, 1) }, // angle outputs
        new[] { (2, 2), (3, 4), (4, 3) }); // edge outputs
      yield return new Gh1TriangleTrigMigrator("92af1a02-9b87-43a0-8c45-0ce1b81555ec", () => new TriangleTrig(),
        new[] { (0, 0), (1, 1), (2, 2) }, // angle inputs
        new[] { (3, 4), (4, 5), (5, 3) }, // edge inputs
        new[] { (0, 0), (1, 1), (2, 2) }, // angle outputs
        new[] { (3, 4), (4, 5), (5, 3) }); // edge outputs
    }
  }
}
