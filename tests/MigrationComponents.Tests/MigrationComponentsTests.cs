using System;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;
using MigrationComponents.Core;

namespace MigrationComponentsTests
{
  /// <summary>A stand-in for an old-editor boolean toggle, read by the migrator through dynamic binding.</summary>
  public sealed class OldToggle
  {
    public Guid ComponentGuid => new Guid("2E78987B-9DFB-42a2-8B76-3923AC8BD91A");
    public bool Value { get; set; }
  }

  public class MigrationTests
  {
    [Fact]
    public void OldToggleMigratesToToggleObjectKeepingItsState()
    {
      Eto.Headless.Platform.Start();
      // As Plugin.HarvestMigrators registers 056's IMigrateParameter types.
      Assert.True(ObjectProxies.RegisterMigrator(typeof(ToggleMigrator)));

      var migrated = ((IMigrateParameter)new ToggleMigrator()).Migrate(new IGH_Param(new OldToggle { Value = false }));

      var toggle = Assert.IsType<ToggleObject>(migrated);
      Assert.False(toggle.ToggleState);
    }
  }
}
