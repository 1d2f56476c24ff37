using System.Collections.Generic;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// Supplies many migrators at once, for plugins that create them from a table.
  /// </summary>
  public interface IMigrationTable
  {
    IEnumerable<IMigrateBase> CreateMigrators();
  }
}
