/*
 * Builds a tree row for the arithmetic operators. It has one child row for each of add, subtract,
 * multiply and divide, and a yellow button that shows how many operator entries those four
 * operations hold in total.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreArithmeticItem : PluginStoreStandardItem
  {
    public PluginStoreArithmeticItem() : base(null, "Arithmetic", string.Empty)
    {
      this.Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Add));
      this.Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Sub));
      this.Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Mul));
      this.Children.Add(new PluginStoreArithmeticOperatorItem(Arithmetic.Operation.Div));

      // Sums Arithmetic.Details.Count over the same four operations. If Add had 5 entries and the
      // others 3 each, the button would read "14 Operators".
      int count = 0;
      count += Arithmetic.Details.Count(Arithmetic.Operation.Add);
      count += Arithmetic.Details.Count(Arithmetic.Operation.Sub);
      count += Arithmetic.Details.Count(Arithmetic.Operation.Mul);
      count += Arithmetic.Details.Count(Arithmetic.Operation.Div);

      this.CreateButtons(
        new PluginStoreButton("Operators", $"{count} Operators", OpenColor.Yellow8)
      );
    }

    private PluginStoreArithmeticItem(PluginStoreArithmeticItem source) : base(source)
    {
    }

    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreArithmeticItem(this);
    }
  }
}
