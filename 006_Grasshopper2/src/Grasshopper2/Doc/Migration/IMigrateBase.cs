using System;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// A migrator from an object of the older node editor, identified by the old object's id.
  /// </summary>
  public interface IMigrateBase
  {
    Guid Grasshopper1Id { get; }
  }
}
