/*
 * A tree row that shows a label in the type column and a text value in the state column. The value
 * is drawn in a monospaced font when the row is marked code-like, and the detail rows of the other
 * items are built from it.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;

namespace Grasshopper.Framework
{
  internal class PluginStoreKeyValueItem : PluginStoreStandardItem
  {
    public PluginStoreKeyValueItem(IIcon icon, string key, string value, bool codeLike = false) : base(icon, key, null)
    {
      // A null value is stored as an empty string, so painting and AsString always have text to
      // use.
      this.Value = value ?? string.Empty;
      this.CodeLike = codeLike;
    }

    private PluginStoreKeyValueItem(PluginStoreKeyValueItem source) : base(source)
    {
      this.Value = source.Value;
      this.CodeLike = source.CodeLike;
    }

    #region properties

    protected string Value { get; private set; }
    protected bool CodeLike { get; }

    #endregion

    protected void OverrideValue(string value)
    {
      this.Value = value;
    }

    /// <summary>
    /// Overrides the base state-cell painting, so this row draws its value text instead of buttons.
    /// </summary>
    public override void PaintStateCell(CellPaintEventArgs e, Color background)
    {
      var location = e.ClipRectangle.MiddleLeft.Move(2);
      var font = this.CodeLike ? StandardFonts.Mono() : StandardFonts.Sans();
      var color = background.Contrast(0.8f);

      e.Graphics.DrawAnchoredText(font, color, this.Value, TextAnchor.CentreLeft, location);
    }

    public override string AsString()
    {
      return base.AsString() + $" [{Value}]";
    }

    /// <summary>
    /// Subclasses that do not override this method get back a plain key/value copy.
    /// </summary>
    public override PluginStoreAbstractItem AsIsolated()
    {
      return new PluginStoreKeyValueItem(this);
    }
  }
}
