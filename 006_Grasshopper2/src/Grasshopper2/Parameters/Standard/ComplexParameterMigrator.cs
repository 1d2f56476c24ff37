using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="ComplexParameter"/> migrator.
  /// </summary>
  public sealed class ComplexParameterMigrator : IMigrateParameter
  {
    /// <summary>
    /// This id marks the earlier-generation complex parameter. Files that contain it get a new
    /// ComplexParameter.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid(0x476c0cf8, 0xbc3c, 0x4f1c, 0xa6, 0x1a, 0x6e, 0x91, 0xe1, 0xf8, 0xb9, 0x1e);

    /// <summary>
    /// The wrapper is not read, so every migrated instance gets default settings.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      // We don't care about GH1 instance information, so we just need to create a standard GH2 object.
      return new ComplexParameter();
    }
  }
}
