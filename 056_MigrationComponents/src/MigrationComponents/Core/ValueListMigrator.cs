using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Special;

namespace MigrationComponents.Core
{
  /// <summary>
  /// Migrates a Grasshopper 1 <c>ListParam</c> into a <see cref="ValueListObject"/>. The migrated
  /// instance is marked <c>DoNotMigratePersistent</c>.
  /// </summary>
  public sealed class ValueListMigrator : IMigrateParameter
  {
    #region IMigrateParameter

    /// <inheritdoc/>
    Guid IMigrateBase.Grasshopper1Id => new Guid("00027467-0D24-4FA7-B178-8DC0AC5F42EC");

    /// <summary>
    /// Migrates a Grasshopper 1 <c>ListParam</c>: every list item is carried over with its name,
    /// expression, selection state and parsed <c>Value</c>.
    /// </summary>
    /// <param name="wrapper">The Grasshopper 1 <c>ListParam</c> being migrated.</param>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
    {
      dynamic gh1 = ((IGH_DocumentObject) wrapper).UnderlyingObject;

      var items = new List<ValueListItem>();
      // An empty Grasshopper 1 list yields a value list with no items.
      foreach (dynamic listItem in (IEnumerable) gh1.ListItems)
      {
        string name = listItem.Name;
        string expression = listItem.Expression;

        bool selected = listItem.Selected;
        object gh1Value = null;
        // A value that cannot be converted leaves gh1Value null; the item is still migrated from
        // its expression rather than failing the whole list.
        try { gh1Value = Gh1ExpressionValue.FromGoo(listItem.Value); }
        catch { }

        items.Add(CreateItem(name, expression, selected, gh1Value));
      }

      // Only mode 0 becomes a dropdown; every other Grasshopper 1 mode maps to multiple selection.
      var migrated = new ValueListObject(items.ToArray(), ModeFor((int) gh1.ListMode));

      // Marking the migrated list this way means later migration passes leave it alone.
      migrated.CustomValues.Set("DoNotMigratePersistent", true);

      // A user nickname survives the migration.
      string nickName = ((IGH_DocumentObject) wrapper).UserName;
      // Blank or whitespace-only names are ignored so the value list keeps its default name.
      if (!string.IsNullOrWhiteSpace(nickName)) migrated.UserName = nickName;

      return migrated;
    }
    #endregion
    #region Gh1 value reification

    /// <summary>
    /// Builds the migrated item for a Grasshopper 1 list entry. The entry's expression is resolved
    /// against its parsed value; where the resulting item does not agree with the evaluated value, the
    /// evaluated value is set as the item.
    /// </summary>
    internal static ValueListItem CreateItem(string name, string expression, bool selected, object gh1Value)
    {
      string reified = Gh1ExpressionValue.Resolve(expression, gh1Value, out object evaluated);

      var item = new ValueListItem(name, reified, selected);

      // When the reified text does not reproduce the evaluated value, the evaluated value wins, so
      // the item keeps the value the Grasshopper 1 list actually produced.
      if (!Gh1ExpressionValue.Agree(item.Item, evaluated))
        item = item.WithItem(evaluated);

      return item;
    }

    /// <summary>
    /// Maps a Grasshopper 1 list mode onto a value-list mode.
    /// </summary>
    internal static ValueListMode ModeFor(int gh1Mode) => gh1Mode == 0
      ? ValueListMode.ShowOne
      : ValueListMode.PickAll;

    #endregion
  }
}
