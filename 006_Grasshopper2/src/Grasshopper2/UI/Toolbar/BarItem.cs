using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using System;

namespace Grasshopper2.UI.Toolbar
{
  /// <summary>
  /// Base for a toolbar entry: it holds state, forwards events, and provides shared drawing
  /// helpers; subclasses supply the drawing and the corner-joining rules.
  /// </summary>
  public abstract class BarItem
  {
    public abstract bool ShowTooltipAt(PointF location);

    public abstract bool AdjacentOnLeftSide { get; }

    public abstract bool AdjacentOnRightSide { get; }

    protected abstract void DrawNormal(Context context);

    protected abstract void DrawHover(Context context);

    protected abstract void DrawFocus(Context context);

    protected abstract void DrawDisabled(Context context);

    /// <summary>
    /// Standard minimum size in pixels for toolbar item width/height.
    /// </summary>
    public const int StandardMinimum = 24;

    /// <summary>
    /// Standard maximum size in pixels for toolbar item width/height.
    /// </summary>
    public const int StandardMaximum = 1073741823; // Max limit for Eto.Forms.Control.MaximumSize. (int.MaxValue / 2)

    protected BarItem(IIcon? icon, Nomen nomen)
    {
      Icon = icon;
      Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
      Enabled = true;
      KeySelectable = true;
      MinimumWidth = StandardMinimum;
      MaximumWidth = StandardMaximum;
    }

    public Bar Bar { get; internal set; }

    public bool Enabled { get; set; }

    /// <summary>
    /// An item not yet added to a bar depends only on its own flag.
    /// </summary>
    public bool IsEnabled() => Bar is null ? Enabled : Enabled && Bar.Enabled;

    public IIcon? Icon { get; }

    public Nomen Nomen { get; private set; }

    public BarShortcut KeyCode { get; set; }

    public void OverrideText(string? newName)
    {
      // A null argument keeps the current value, so passing null never clears the name or the
      // info.
      Nomen = Nomen.WithName(newName ?? Nomen.Name);
      Bar?.Invalidate();
    }

    public void OverrideInfo(string? newInfo)
    {
      Nomen = Nomen.WithInfo(newInfo ?? Nomen.Info);
      Bar?.Invalidate();
    }

    /// <summary>
    /// Overrides the color used to indicate an on active state. Mostly used on toggles.
    /// </summary>
    public Color? OnColour { get; set; }

    /// <summary>
    /// Overrides the color used to indicate an off inactive state. Mostly used on toggles.
    /// </summary>
    public Color? OffColour { get; set; }

    #region Hover and Focus management

    internal bool Hover { get; private set; }

    internal bool Focus { get; private set; }

    internal void SetHoverFocus(bool hover, bool focus)
    {
      // Both flags are compared before assignment so the bar is invalidated only when something
      // actually changed.
      var hoverChanged = Hover != hover;
      var focusChanged = Focus != focus;
      Focus = focus;
      Hover = hover;
      if (hoverChanged || focusChanged)
      {
        // This assumes the item has been added to a bar; Bar is not checked for null here.
        Bar.Invalidate();
      }
    }
    #endregion

    #region Keyboard Selection/Focusing

    /// <summary>
    /// Whether this item implements key selection, whether it can only participate in key selection when it is enabled, etc.
    /// </summary>
    internal bool KeySelectable { get; set; }

    /// <summary>
    /// Keyboard selection needs both opt-in and the effective enabled state, including the bar's
    /// own flag.
    /// </summary>
    internal virtual bool CanKeySelect => KeySelectable && IsEnabled();

    /// <summary>
    /// Keyboard selection sets hover only and leaves focus as it is.
    /// </summary>
    internal virtual void KeySelect(bool selected) => SetHoverFocus(selected, Focus);

    internal virtual bool KeyActivate() => false;

    #endregion

    public virtual Response MouseMove(MouseEventArgs e) => Response.Ignored;

    public virtual Response MouseDown(MouseEventArgs e) => Response.Ignored;

    public virtual Response MouseUp(MouseEventArgs e) => Response.Ignored;

    public virtual Response MouseDoubleClick(MouseEventArgs e) => Response.Ignored;

    public virtual Response MouseLeave(MouseEventArgs e) => Response.Ignored;

    public virtual Response KeyDown(KeyEventArgs e) => Response.Ignored;

    public virtual Response KeyUp(KeyEventArgs e) => Response.Ignored;

    public virtual Response TextInput(TextInputEventArgs e) => Response.Ignored;

    #region Layout

    public void SetSizeLimits(int minimum, int maximum)
    {
      if (minimum < 0)
      {
        throw new ArgumentException($"Minimum width limit may not be negative.");
      }
      if (maximum < minimum)
      {
        throw new ArgumentException("Maximum width limit may not be less than Minimum.");
      }
      // int.MaxValue is allowed as a maximum but not as a minimum.
      if (minimum == int.MaxValue)
      {
        throw new ArgumentException("Minimum width limit may not be int.MaxValue.");
      }
      MinimumWidth = minimum;
      MaximumWidth = maximum;
    }

    public int MinimumWidth { get; private set; }

    public int MaximumWidth { get; private set; }

    /// <summary>
    /// Geometry for drawing this item.
    /// </summary>
    public Rectangle Bounds
    {
      get => _bounds;
      internal set
      {
        // Layout runs only on a real change, so the bar can assign bounds on every paint without
        // extra work.
        if (value != _bounds)
        {
          _bounds = value;
          Layout();
        }
      }
    }

    private Rectangle _bounds;

    /// <summary>
    /// Perform relative layout operations to compute item-level layout aspects such as calculating required width.
    /// </summary>
    protected virtual void Layout() { }

    /// <summary>
    /// Finds the immediate neighbour to the left. Skip spacers looks for the item
    /// that would appear to the left of a series of Spacers.
    /// </summary>
    protected BarItem? NeighbourToTheLeft(bool skipSpacers = false)
    {
      var toolbar = Bar;
      if (toolbar is null) return null;

      var index = toolbar.IndexOf(this);
      // Index 0 has no left neighbour, and -1 means the item is not in the bar.
      if (index < 1) return null;

      var candidate = toolbar[index - 1];
      if (skipSpacers)
      {
        // Each step recurses from the spacer itself, so a run of spacers is walked one at a time.
        while (candidate is Spacer)
        {
          candidate = candidate.NeighbourToTheLeft(skipSpacers);
        }
      }
      return candidate;
    }

    /// <summary>
    /// Finds the immediate neighbour to the right. Skip spacers looks for the item
    /// that would appear to the right of a series of Spacers.
    /// </summary>
    protected BarItem? NeighbourToTheRight(bool skipSpacers = false)
    {
      var toolbar = Bar;
      if (toolbar is null) return null;

      var index = toolbar.IndexOf(this);
      // A missing item gives index -1, which is not Count - 1, so the lookup reads element 0.
      if (index == toolbar.Count - 1) return null;

      var candidate = toolbar[index + 1];
      if (skipSpacers)
      {
        while (candidate is Spacer)
        {
          candidate = candidate.NeighbourToTheRight(skipSpacers);
        }
      }
      return candidate;
    }

    /// <summary>
    /// Gets the items of type T in this item's bar that share its section, this item included, or
    /// null when it has no bar, no section, or nothing else in its section.
    /// </summary>
    protected T[]? FindGroupBySection<T>() where T : BarItem
    {
      if (Bar is null || string.IsNullOrEmpty(Nomen.Section))
        return null;

      var group = Bar.Elements.OfType<T>().Where(item => item.Nomen.Section == Nomen.Section).ToArray();
      return group.Length > 1 ? group : null;
    }

    /// <summary>
    /// Returns true if the item immediately to the left is accepting round corners towards this item.
    /// </summary>
    protected bool HasNeighbourToTheLeft()

    {
      // Unlike the neighbour lookups, this assumes Bar is set.
      var index = Bar.IndexOf(this);
      if (index < 1) return false;

      // Only the immediate neighbour counts; spacers are not skipped here.
      return Bar[index - 1].AdjacentOnRightSide;
    }

    /// <summary>
    /// Returns true if the item immediately to the right is accepting round corners towards this item.
    /// </summary>
    protected bool HasNeighbourToTheRight()
    {
      var index = Bar.IndexOf(this);
      if (index >= Bar.Count - 1) return false;

      return Bar[index + 1].AdjacentOnLeftSide;
    }
    #endregion

    #region Drawing

    public void Draw(Context context)
    {
      // Priority order is disabled, then focus, then hover, so a focused but disabled item still
      // draws as disabled.
      if (!IsEnabled()) DrawDisabled(context);
      else if (Focus) DrawFocus(context);
      else if (Hover) DrawHover(context);
      else DrawNormal(context);
    }

    protected GraphicsPath CreateOutline(bool roundedOnLeft, bool roundedOnRight)
    {
      if (!roundedOnLeft && !roundedOnRight)
      {
        var corner = new GraphicsPath();
        corner.AddRectangle(Bounds);
        return corner;
      }

      // A radius of 2 is the fallback when the item has no bar; otherwise the style's clipped
      // radius is used.
      var cornerRadius = 2F;
      if (Bar is not null)
      {
        cornerRadius = Bar.Style.Radius;
      }
      // The left pair of radii rounds both left corners and the right pair rounds both right
      // corners.
      var tl = roundedOnLeft ? cornerRadius : 0F;
      var tr = roundedOnRight ? cornerRadius : 0F;
      return Bounds.ToRoundedRectangle(new CornerRadii(tl, tl, tr, tr));
    }

    protected GraphicsPath CreateOutline()
    {
      // A side joined to an adjacent item stays square so the two outlines meet flush; only open
      // ends are rounded.
      var callToLeft = HasNeighbourToTheLeft();
      var callToRight = HasNeighbourToTheRight();
      return CreateOutline(!callToLeft, !callToRight);
    }

    protected bool DrawIcon(Context context, Rectangle frame, Color background)
    {
      return DrawIcon(context, Icon, frame, background);
    }

    protected bool DrawIcon(Context context, IIcon? icon, Rectangle frame, Color background)
    {
      if (icon is null) return false;
      // A 2-pixel inset on every side, so a 24-wide frame becomes 20.
      frame = frame.AdjustSides(-2);

      if (frame.Width < 2 || frame.Height < 2) return false;
      var iconContext = new IconContext(context, frame, background);
      if (!IsEnabled())
      {
        iconContext = iconContext.WithDisabledFilter();
      }
      icon.Draw(iconContext);
      return true;
    }

    protected bool DrawText(Context context, Rectangle frame, string text, Color background)
    {
      if (string.IsNullOrWhiteSpace(text)) return false;
      frame = frame.AdjustSides(-2);

      if (frame.Width < 2 || frame.Height < 2) return false;
      // Text contrast drops from 0.8 to 0.3 for disabled items.
      var foreground = background.Contrast(0.8F);
      if (!IsEnabled())
      {
        foreground = background.Contrast(0.3F);
      }
      context.Graphics.DrawTextInFrame(OsFonts.Label(), foreground, text!, frame, TextAlignment.Center);
      return true;
    }

    protected bool DrawIconAndText(Context context, IconTextStyle style, string? text, Color background)
    {
      if (Bounds.Width < 2 || Bounds.Height < 2) return false;

      if (Icon is null && string.IsNullOrWhiteSpace(text)) return false;
      // A requested style falls back to whichever of icon or text is present; both being absent
      // has already returned false.
      switch (style)
      {
        case IconTextStyle.None:
          return false;

        case IconTextStyle.Icon:
          if (Icon is null) style = IconTextStyle.Text;
          break;

        case IconTextStyle.Text:
          if (string.IsNullOrWhiteSpace(text)) style = IconTextStyle.Icon;
          break;

        case IconTextStyle.Both:
          if (Icon is null) style = IconTextStyle.Text;
          else if (string.IsNullOrWhiteSpace(text)) style = IconTextStyle.Icon;
          break;
      }

      switch (style)
      {
        case IconTextStyle.Icon:
          return DrawIcon(context, Icon!, Bounds, background);

        case IconTextStyle.Text:
          return DrawText(context, Bounds, text!, background);

        case IconTextStyle.Both:
          var iconSize = Math.Min(Bounds.Width, Bounds.Height);
          // The 4 pixels of slack cover the 2-pixel inset applied on each side by DrawText.
          var textSize = (int)Math.Ceiling(OsFonts.Label().MeasureString(text!).Width) + 4;
          var strip = Bounds.Width - (iconSize + textSize);
          if (strip <= 0)
          {
            // With no spare width the icon sits left and the text fills the rest; a
            // non-short-circuit | makes sure both parts draw.
            return DrawIcon(context, new Rectangle(Bounds.Left, Bounds.Top, iconSize, Bounds.Height), background)
                 | DrawText(context, Rectangle.FromSides(Bounds.Left + iconSize, Bounds.Top, Bounds.Right, Bounds.Bottom), text!, background);
          }
          else
          {
            // Up to 5 spare pixels separate icon and text and the pair is centred; for example
            // width 100, icon 24 and text 40 give strip 36, nudge 5, composite 69.
            var nudge = strip.Clip(0, 5);
            var composite = iconSize + nudge + textSize;
            var iconBounds = new Rectangle(Bounds.MiddleX - (composite / 2), Bounds.Top, iconSize, Bounds.Height);
            var textBounds = new Rectangle(iconBounds.Right + nudge, Bounds.Top, textSize, Bounds.Height);
            return DrawIcon(context, iconBounds, background)
                 | DrawText(context, textBounds, text!, background);
          }

        default:
          return false;
      }
    }
    #endregion
  }
}
