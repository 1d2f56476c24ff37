using System;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;

namespace MigrationComponents.Core {

  #region type aliases
  #endregion

  /// <summary>
  /// Component which migrates a Grasshopper 1 temporal picker for dates, to
  /// Grasshopper 2 temporal picker for calendar dates.
  /// </summary>
  public sealed class CalendarMigrator : IMigrateParameter {
    /// <summary>
    /// The Grasshopper 1 id of the migrated object.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid("AB898D46-B8B3-4ED5-B28F-4F8047920262");

    /// <summary>
    /// Migrates the wrapped Grasshopper 1 component to a Grasshopper 2 component.
    /// </summary>
    /// <param name="wrapper">The Grasshopper 1 component.</param>
    /// <returns>The migrated Grasshopper 2 component.</returns>
    IDocumentObject IMigrateParameter.Migrate(Grasshopper2.Interop.IGH_Param wrapper) {
      // The local date is read through dynamic, so a missing member throws at run time.
      DateTime date = ((dynamic)wrapper.UnderlyingObject).LocalDate;
      Grasshopper2.Parameters.Special.TemporalPickerObject picker =
        new Grasshopper2.Parameters.Special.TemporalPickerObject {
          Date = date
        };
      // This stores the custom value "VerticalUnits" as 3 on the new picker.
      picker.CustomValues.Set("VerticalUnits", value: 3);
      // This marks the picker so that its persistent data is not migrated again.
      picker.CustomValues.Set("DoNotMigratePersistent",value: true);
      return picker;
    }
  }
}
