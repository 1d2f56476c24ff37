using System;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;

namespace MigrationComponents.Core {
  #region type aliases
  #endregion

  /// <summary>
  /// Component which migrates a G1 button specials.
  /// </summary>
  public sealed class ButtonMigrator : IMigrateParameter {
    /// <summary>
    /// The Grasshopper 1 id of the migrated object.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid("a8b97322-2d53-47cd-905e-b932c3ccd74e");

    /// <summary>
    /// Migrates the wrapped Grasshopper 1 component to a Grasshopper 2 component.
    /// </summary>
    /// <param name="wrapper">The Grasshopper 1 component.</param>
    /// <returns>The migrated Grasshopper 2 component.</returns>
    IDocumentObject IMigrateParameter.Migrate(
      Grasshopper2.Interop.IGH_Param wrapper) {
      // The old object is only reachable through dynamic, so a member missing on it fails at run
      // time here rather than at compile time.
      dynamic gh1 = wrapper.UnderlyingObject;
      string normalExpression = gh1.ExpressionNormal;
      string pressedExpression = gh1.ExpressionPressed;
      object gh1Normal = null;
      object gh1Pressed = null;
      // If evaluating or reading the values throws, both values stay null and the trees are built
      // from the expression text alone.
      try {
        gh1.EvaluateExpressions();
        object gh1Button = gh1;
        // The evaluated values are read by reflection because they may not be public. A missing
        // property yields null instead of throwing.
        gh1Normal = Gh1ExpressionValue.FromGoo(ReadInternal(gh1Button, "ValueNormal"));
        gh1Pressed = Gh1ExpressionValue.FromGoo(ReadInternal(gh1Button, "ValuePressed"));
      }
      catch { }
      // The up tree comes from the normal expression and the down tree from the pressed
      // expression.
      var button = new Grasshopper2.Parameters.Special.ButtonObject {
        Action = Grasshopper2.Parameters.Special.ButtonAction.Double,
        UpTree = TreeFor(normalExpression, gh1Normal),
        DownTree = TreeFor(pressedExpression, gh1Pressed)
      };
      var userName = wrapper.UserName;
      // A blank or whitespace user name keeps the default up and down captions.
      if (!string.IsNullOrWhiteSpace(userName)) {
        button.UpText = userName;
        button.DownText = userName;
      }
      // This marks the new object so that its persistent data is not migrated again.
      button.CustomValues.Set("DoNotMigratePersistent",value: true);
      return button;
    }

    /// <summary>
    /// Gets a G1 button expression, if it exists.
    /// </summary>
    private static object ReadInternal(object obj, string property) {
      // Public and non-public instance properties are both searched, so internal members of the
      // old type are found.
      var propertyInfo = obj.GetType().GetProperty(
        property,
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.Public |
        System.Reflection.BindingFlags.NonPublic);
      return propertyInfo?.GetValue(obj);
    }

    /// <summary>
    /// Generates the tree of values from the parameters of the Grasshopper 1 button.
    /// </summary>
    private static Grasshopper2.Data.ITree TreeFor(string expression, object gh1Value) {
      var str = Gh1ExpressionValue.Resolve(expression, gh1Value, out object g2);
      // An unresolved value gives an empty tree, not a tree holding null.
      if (g2 == null) {
        return Grasshopper2.Data.Garden.ITreeEmpty();
      }
      // The resolved text is kept as user text metadata on the single value in the tree.
      var metaData = Grasshopper2.Data.Meta.MetaData.Empty
        .Add(Grasshopper2.Data.Meta.StandardNames.Record.UserText, str);
      return Grasshopper2.Data.Garden.ITreeFromIPears(new[] {
        Grasshopper2.Data.Garden.IPear(g2, metaData)
      });
    }
  }
}
