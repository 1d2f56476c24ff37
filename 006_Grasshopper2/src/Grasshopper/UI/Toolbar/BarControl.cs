/*
 * Hosts a Bar in a FlexControl and wires its painting, hover tooltips, enabled state and focus.
 * Each draw pass copies the control's inner bounds into the bar, runs its layout and renders it,
 * while the bar's invalidate callback repaints the control. Hover tooltips come from
 * TooltipContent handlers when they supply content, and otherwise fall back to a shortcut or plain
 * tooltip.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.UI.Toolbar
{
  public class BarControl : FlexControl
  {
    public BarControl(Bar bar)
    {
      Height = bar.Height;
      Width = bar.MinimumWidth;
      BackgroundColor = SystemColors.WindowBackground;
      Bar = bar ?? throw new ArgumentNullException("bar");

      // Lets style changes and toggle state changes inside the bar request a repaint.
      Bar.InvalidateCallback = () => Invalidate();

      RegisterIResponsive(bar, CoordinateSystem.Control);

      CanFocus = true;

      AllowPan = false;
      AllowZoom = false;
      AutoWindowSelect = false;
      DrawScrollbars = false;
      DrawContentBoundary = false;
      IntegerOrigin = true;

      Draw += DrawHandler;
      MouseHover += HoverHandler;
      EnabledChanged += (sender, e) =>
      {
        Bar.Enabled = Enabled;
        Invalidate();
      };
      LostFocus += LostFocusHandler;
    }

    public Bar Bar { get; }

    /// <summary>
    /// Priority: handler strings, then a handler painter, then a key-code shortcut, then a
    /// key-character shortcut, then name and info only.
    /// </summary>
    private void HoverHandler(object sender, MouseHoverEventArgs e)
    {
      if (!Enabled)
        return;
      if (!Bar.Enabled)
        return;
      var control = Bar.ElementAt(e.ControlPoint);
      if (control == null)
        return;
      if (control is Spacer)
        return;
      if (TooltipContent != null)
      {
        var args = new ToolbarTooltipEventArgs(this, control);
        TooltipContent(this, args);
        if (!args.Strings.IsNullOrEmpty())
        {
          Frame.Show(control.Icon, control.Nomen.Name, control.Nomen.Info, args.Strings);
          return;
        }

        if (args.Painter != null)
        {
          Frame.Show(control.Icon, control.Nomen.Name, control.Nomen.Info, args.Painter);
          return;
        }
      }

      if (control.KeyCode != Keys.None)
      {
        var (painter, size) = Frame.CreateShortcutPainter("Key shortcut: ", control.KeyCode, control.KeyInfo ?? string.Empty);
        Frame.Show(control.Icon, control.Nomen.Name, control.Nomen.Info, painter, size);
      }
      else if (control.KeyChar != 0)
      {
        var (painter, size) = Frame.CreateShortcutPainter("Key shortcut: ", control.KeyChar, control.KeyInfo ?? string.Empty);
        Frame.Show(control.Icon, control.Nomen.Name, control.Nomen.Info, painter, size);
      }
      else
        Frame.Show(control.Icon, control.Nomen.Name, control.Nomen.Info);
    }

    public event EventHandler<ToolbarTooltipEventArgs> TooltipContent;

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      var thing = Bar;

      // Keeps the control as tall as the bar, whose height follows its style and element height.
      if (thing.Height != Height)
        Height = thing.Height;

      // Necessary for some reason...
      var innerBounds = InnerBounds.AdjustSides(0f, 0f, -1f, -1f);

      if (innerBounds.Width <= 1f || innerBounds.Height <= 1f)
        return;

      // Assigning bounds marks the bar dirty only when they change, so Layout recomputes only
      // then, and Render draws only once Layout has cleared the flag.
      thing.Bounds = innerBounds;
      thing.Layout();

      var context = Context.CreateFromControl(e.Graphics);
      thing.Render(context);
    }

    /// <summary>
    /// Clears focus on any text field when the control loses focus, repainting only if one was
    /// focused.
    /// </summary>
    private void LostFocusHandler(object sender, EventArgs e)
    {
      var changed = false;
      foreach (var element in Bar.Elements)
      {
        if (element is TextField && element.HasFocus)
        {
          changed = true;
          element.HasFocus = false;
        }
      }

      if (changed)
        Invalidate();
    }
  }

  /// <summary>
  /// Handlers fill Strings or Painter; non-empty Strings take precedence over Painter.
  /// </summary>
  public sealed class ToolbarTooltipEventArgs : EventArgs
  {
    public ToolbarTooltipEventArgs(BarControl control, BarElement element)
    {
      Control = control;
      Element = element;
    }


    public BarControl Control { get; }

    public BarElement Element { get; }

    public LazyStrings[] Strings { get; set; }

    public Action<Context, Rectangle> Painter { get; set; }
  }
}
