using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="ColourParameter"/> migrator.
  /// </summary>
  public sealed class ColourParameterMigrator : IMigrateParameter
  {
    /// <summary>
    /// This id marks the earlier-generation colour parameter. Files that contain it get a new
    /// ColourParameter.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid("203A91C3-287A-43b6-A9C5-EBB96240A650");

    /// <summary>
    /// The wrapper is not read, so every migrated instance gets default settings.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      // We don't care about GH1 instance information, so we just need to create a standard GH2 object.
      return new ColourParameter();
    }
  }
}
