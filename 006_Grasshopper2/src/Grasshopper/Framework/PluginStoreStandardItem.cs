/*
 * Base class for plug-in store rows, holding an icon, a name, an optional hint and an array of
 * buttons. The type column paints the icon in a 24-unit strip, then the name left-aligned and the
 * hint right-aligned in faded italics. The state column paints the buttons side by side. Painting
 * records each button's bounds, which ButtonAt reads to resolve a click, so hit-testing depends on
 * a paint having happened. AsString flattens the row into bracketed text.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Grasshopper.Extensions;
using Eto.Drawing;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Framework
{
  internal abstract class PluginStoreStandardItem : PluginStoreAbstractItem
  {
    /// <summary>
    /// Stays null until CreateButtons receives at least one button, and every reader checks for
    /// null before use.
    /// </summary>
    private PluginStoreButton[] _buttons;

    protected PluginStoreStandardItem(IIcon icon, string name, string hint)
    {
      Icon = icon;
      // A null name becomes empty. A null hint is kept as null and simply not drawn.
      Name = name ?? string.Empty;
      Hint = hint;
    }

    protected PluginStoreStandardItem(PluginStoreStandardItem source) : this(source.Icon, source.Name, source.Hint)
    {
      if (source._buttons != null)
        _buttons = source._buttons.Duplicate();
    }

    #region properties

    protected IIcon Icon { get; }
    protected string Name { get; }
    protected string Hint { get; }

    #endregion

    public sealed override void PaintTypeCell(CellPaintEventArgs e, Color background)
    {
      var clip = e.ClipRectangle;

      clip.SplitHorizontal(clip.X + 24f, out var icon, out clip);

      icon = icon.AdjustSides(-2, 0);
      clip = clip.AdjustSides(-5, 0, -10);

      Font font;
      Color color;

      if (Icon != null)
      {
        var icx = new IconContext(Context.CreateFromGraphics(e.Graphics), icon, background);

        this.Icon.Draw(icx);
      }

      font = StandardFonts.Sans();
      color = background.Contrast(0.9f);

      if (!string.IsNullOrWhiteSpace(this.Name))
        e.Graphics.DrawAnchoredText(font, color, this.Name, TextAnchor.CentreLeft, clip.MiddleLeft);

      if (!string.IsNullOrWhiteSpace(this.Hint))
      {
        font = StandardFonts.Sans(style: FontStyle.Italic);
        color = background.Contrast(0.9f).WithA(0.6f);
        e.Graphics.DrawAnchoredText(font, color, this.Hint, TextAnchor.CentreRight, clip.MiddleRight);
      }

      this.PaintGradientLine(e);
    }

    public override void PaintStateCell(CellPaintEventArgs e, Color background)
    {
      this.PaintButtons(e);
    }

    private void PaintButtons(CellPaintEventArgs e)
    {
      if (_buttons.IsNullOrEmpty())
        return;

      var clip = e.ClipRectangle.AdjustSides(-2, -1);

      float x = clip.X;
      float y = clip.Y;
      float h = clip.Height;

      for (int i = 0; i < _buttons.Length; i++)
      {
        var button = _buttons[i];
        // The width is the measured text width, truncated, plus 10, but never less than the width
        // the button's bounds already hold. Text measuring 37.6 gives a width of 47. The next
        // button starts 5 units after this one ends.
        int width = (int)e.Graphics.MeasureString(StandardFonts.Sans(), button.Text).Width + 10;

        width = Math.Max(width, (int)_buttons[i].Bounds.Width);

        button.Bounds = new(x, y, width, h);

        var slab = new SlabF(button.Bounds, 2, 2);
        var shade = new Shade(button.Colour);

        e.Graphics.DrawShape(slab, shade);
        e.Graphics.DrawCenteredText(slab.Apex.Center, StandardFonts.Sans(), shade.Text, button.Text);

        x += width + 5;
      }
    }

    protected void CreateButtons(params PluginStoreButton[] buttons)
    {
      if (!buttons.IsNullOrEmpty())
        _buttons = _buttons.Append(buttons);
    }

    /// <summary>
    /// Compares only the horizontal position with the bounds from the last paint. It returns the
    /// first button spanning that position, or null if none does.
    /// </summary>
    public PluginStoreButton ButtonAt(PointF location)
    {
      if (_buttons == null)
        return null;

      foreach (var button in _buttons)
      {
        if (button.Bounds.X <= location.X)
        {
          if (button.Bounds.Right >= location.X)
            return button;
        }
      }

      return null;
    }

    public IEnumerable<PluginStoreButton> Buttons
    {
      get
      {
        if (_buttons is null)
          yield break;

        for (int i = 0; i < _buttons.Length; i++)
          yield return _buttons[i];
      }
    }

    /// <summary>
    /// Produces "[Name] [Hint]" followed by one bracketed entry per button text. A null hint gives
    /// "[]".
    /// </summary>
    public override string AsString()
    {
      var items = new List<string>();

      items.Add($"[{Name}]");
      items.Add($"[{Hint}]");

      if (_buttons != null)
      {
        foreach (var button in _buttons)
          items.Add($"[{button.Text}]");
      }

      return String.Join(" ", items);
    }
  }
}
