/*
 * Maps a Grasshopper1 boolean toggle to a ToggleObject holding the same value. The result is
 * flagged DoNotMigratePersistent, like the number slider migrator's output.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;

namespace MigrationComponents.Core
{
  public sealed class ToggleMigrator : IMigrateParameter
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("2E78987B-9DFB-42a2-8B76-3923AC8BD91A");

    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      // The value is read through the dynamic UnderlyingObject and converted to bool at runtime.
      bool value = wrapper.UnderlyingObject.Value;
      ToggleObject toggleObject = new ToggleObject(value);
      toggleObject.CustomValues.Set("DoNotMigratePersistent", true);
      return toggleObject;
    }
  }
}
