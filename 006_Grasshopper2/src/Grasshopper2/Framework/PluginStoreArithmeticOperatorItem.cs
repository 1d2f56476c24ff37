/*
 * Represents one arithmetic operation in the Plugin Store. The row's icon is picked from the
 * operation, and it has one child row per operator signature that Arithmetic.Details reports for
 * that operation. Its button shows the operator count for the operation and carries the operation
 * itself as its data. The copy constructor, used by AsIsolated, carries the stored operation
 * across to the copy.
 */
using System;
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Framework
{
  sealed class PluginStoreArithmeticOperatorItem : PluginStoreStandardItem
  {
    public PluginStoreArithmeticOperatorItem(Arithmetic.Operation op)
    : base(OpToIcon(op), op.ToString(), string.Empty)
    {
      _op = op;
      foreach (var signature in Arithmetic.Details.OperatorSignatures(op))
        Children.Add(new PluginStoreKeyValueItem(null, signature, string.Empty));

      // The operation is passed as the button's Data, whereas the parent "Operators" button passes
      // null.
      CreateButtons(new PluginStoreButton("Operation", $"{Arithmetic.Details.Count(_op)} Operators", OpenColor.Yellow6, op, 100));
    }
    PluginStoreArithmeticOperatorItem(PluginStoreArithmeticOperatorItem source)
    : base(source)
    {
      // _op belongs to this class rather than the base, so the copy constructor sets it
      // explicitly.
      _op = source._op;
    }
    /// <summary>
    /// Maps each of the four operations to a named icon. Any other value returns null, and the row
    /// is then built without an icon.
    /// </summary>
    private static IIcon OpToIcon(Arithmetic.Operation op)
    {
      switch (op)
      {
        case Arithmetic.Operation.Add: return AbstractIcon.FromName("Addition");
        case Arithmetic.Operation.Sub: return AbstractIcon.FromName("Subtraction");
        case Arithmetic.Operation.Mul: return AbstractIcon.FromName("Multiplication");
        case Arithmetic.Operation.Div: return AbstractIcon.FromName("Division");
        default: return null;
      }
    }
    /// <summary>
    /// Creates a copy of this item.  This is used by the Plugin Store in order
    /// to avoid concurrent tree-structure modifications.
    /// </summary>
    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreArithmeticOperatorItem(this);
    }
    readonly Arithmetic.Operation _op;
  }
}
