/*
 * Builds the Plugin Store tree node for arithmetic. It adds one child item for each of the Add,
 * Sub, Mul and Div operations, and a single "Operators" button whose label is the sum of the
 * operator counts for those four operations. The private copy constructor, reached through
 * AsIsolated, gives the store a separate instance built from an existing one.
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
  sealed class PluginStoreArithmeticItem : PluginStoreStandardItem
  {
    public PluginStoreArithmeticItem()
    : base(null, "Arithmetic", string.Empty)
    {
      Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Add));
      Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Sub));
      Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Mul));
      Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Div));

      // The button label totals the four operations. For example, counts of 5, 3, 3 and 3 give "14
      // Operators".
      var total = 0;
      total += Arithmetic.Details.Count(Arithmetic.Operation.Add);
      total += Arithmetic.Details.Count(Arithmetic.Operation.Sub);
      total += Arithmetic.Details.Count(Arithmetic.Operation.Mul);
      total += Arithmetic.Details.Count(Arithmetic.Operation.Div);
      // Unlike the per-operation buttons, this button carries no data. Its kind is "Operators" and
      // its width is 100.
      CreateButtons(new PluginStoreButton("Operators", $"{total} Operators", OpenColor.Yellow8, null, 100));
    }
    /// <summary>
    /// This class has no fields of its own, so the base copy is all that needs to happen here.
    /// </summary>
    PluginStoreArithmeticItem(PluginStoreArithmeticItem source)
    : base(source)
    {
    }
    /// <summary>
    /// Creates a copy of this item.  This is used by the Plugin Store in order
    /// to avoid concurrent tree-structure modifications.
    /// </summary>
    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreArithmeticItem(this);
    }
  }
}
