using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="CircleParameter"/> migrator.
  /// </summary>
  public sealed class CircleParameterMigrator : IMigrateParameter
  {
    /// <summary>
    /// This id marks the earlier-generation circle parameter. Files that contain it get a new
    /// CircleParameter.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid(0xd1028c72, 0xff86, 0x4057, 0x9e, 0xb0, 0x36, 0xc6, 0x87, 0xa4, 0xd9, 0x8c);

    /// <summary>
    /// The wrapper is not read, so every migrated instance gets default settings.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      // We don't care about GH1 instance information, so we just need to create a standard GH2 object.
      return new CircleParameter();
    }
  }
}
