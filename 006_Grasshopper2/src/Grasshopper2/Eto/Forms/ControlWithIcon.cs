using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;

using EtoControl = Eto.Forms.Control;

namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Provides a control consisting of an icon (always present)
/// and an optional control to the left or to the right.
/// </summary>
public sealed class ControlWithIcon : StackLayout
{
  public ControlWithIcon(IIcon icon, EtoControl control, bool leadingIcon = true)
  {
    Icon = icon;
    Control = control;

    Orientation = Orientation.Horizontal;
    VerticalContentAlignment = VerticalAlignment.Stretch;
    HorizontalContentAlignment = HorizontalAlignment.Stretch;
    Spacing = 5;
    Padding = 0;

    // 26 pixels gives a 1-pixel margin around the 24-pixel icon drawn in the paint handler.
    IconPanel = new Drawable { Width = 26, Height = 26 };
    IconPanel.Paint += IconPanelPaintHandler;

    if (control is null)
    {
      // With no companion control the icon panel alone takes all the space.
      Items.Add(new StackLayoutItem(IconPanel, true));
    }
    else
    {
      StackLayoutItem leadingItem = new StackLayoutItem(IconPanel, false);
      StackLayoutItem trailingItem = new StackLayoutItem(control, true);

      if (leadingIcon)
      {
        Items.Add(leadingItem);
        Items.Add(trailingItem);
      }
      else
      {
        Items.Add(trailingItem);
        Items.Add(leadingItem);
      }
    }
  }

  /// <summary>
  /// Gets the icon which is displayed on the control.
  /// </summary>
  public IIcon Icon { get; }

  /// <summary>
  /// Gets the icon 'panel', it's a 'dumb' drawable.
  /// </summary>
  private Drawable IconPanel { get; }

  /// <summary>
  /// Gets the control adjacent to the icon.
  /// </summary>
  public EtoControl Control { get; }

  private void IconPanelPaintHandler(object sender, PaintEventArgs e)
  {
    // The panel is cleared even when Icon is null, so it shows as empty.
    e.Graphics.Clear(SystemColors.Control);

    if (Icon is not null)
    {
      RectangleF rect = new RectangleF(0, 0, IconPanel.Width, IconPanel.Height);
      rect = RectangleF.FromCenter(rect.Center.ToPoint(), new SizeF(24, 24));

      IconContext context = new IconContext(Context.CreateFromGraphics(e.Graphics, SystemColors.Control),
                                            rect,
                                            SystemColors.Control);
      Icon.Draw(context);
    }
  }
}
