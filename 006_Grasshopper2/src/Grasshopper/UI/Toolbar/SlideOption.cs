/*
 * A toolbar on/off switch whose grip slides along a track. The grip position lives in the SlideUx
 * animator: 0 means on (grip at the left) and 1 means off (grip at the right). The position is
 * converted into grip bounds, a blended colour, an icon state and the shown label. Mouse handling
 * uses _mouseMode to tell a click from a drag: a press on the grip sets mode 1, moving more than 2
 * px sets mode 2, and the mouse-up toggles or snaps the grip depending on which mode it finds.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

#pragma warning disable CS1591

namespace Grasshopper.UI.Toolbar
{
  public sealed class SlideOption : BarElement
  {
    /// <summary>
    /// Backing value for State; only the State setter writes it, so StateChanged is raised only on
    /// a real change.
    /// </summary>
    bool _state;
    /// <summary>
    /// Pointer X at the grip press; each drag step is measured from this point.
    /// </summary>
    float _mouseDown;
    /// <summary>
    /// SlideUx position at the grip press; the drag offset is added to it.
    /// </summary>
    float _mouseInit;
    /// <summary>
    /// 0 idle, 1 grip pressed but not moved more than 2 px (a click), 2 dragging.
    /// </summary>
    int _mouseMode;

    public SlideOption(IIcon icon, Nomen nomen, string onText, string offText, bool state, Action<bool> callback = null) : base(icon, nomen, 1)
    {
      State = state;
      OnText = onText ?? "On";
      OffText = offText ?? "Off";
      var font = Font;
      var onSize = font.MeasureString(OnText);
      var offSize = font.MeasureString(OffText);
      // The grip is sized to fit the wider label plus 6 px, so the label does not change width
      // when it switches. Example: labels 30 and 24 px wide give a 36 px grip and size limits of
      // 56 to 72.
      GripWidth = 6 + (int)Math.Max(onSize.Width, offSize.Width);
      SetSizeLimits(GripWidth + 20, 2 * GripWidth);
      // Starts already finished at the end matching the state, so the switch does not animate when
      // first shown.
      SlideUx = Animators.Finished(state ? 0f : 1f, Duration.Brief, Motion.Linear);
      if (callback != null)
        StateChanged += (_, e) => callback(e);
    }

    public event EventHandler<bool> StateChanged;

    void OnStateChanged()
    {
      StateChanged?.Invoke(this, State);
    }

    public static Font Font => StandardFonts.Sans(FontSize.Normal);

    public string OnText { get; }
    public string OffText { get; }
    public int GripWidth { get; set; }

    public bool State
    {
      get => _state;
      private set
      {
        if (_state == value) return;
        _state = value;
        OnStateChanged();
      }
    }

    Animated<float> SlideUx { get; set; }

    protected override CornerRadii SubElementRadii(int subElementIndex, RectangleF globalBounds)
    {
      return new CornerRadii(Bar?.Style.LargeRadius ?? BarStyle.Default.LargeRadius);
    }

    protected override RectangleF SubElementBounds(int subElementIndex, RectangleF globalBounds)
    {
      var x = globalBounds.X + SlideUx.ValueNow * (globalBounds.Width - GripWidth);
      var y = globalBounds.Y;
      var w = (float) GripWidth;
      var h = globalBounds.Height;
      return new RectangleF(x, y, w, h);
    }

    public override Response RespondToMouseDown(MouseEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;
      var response = base.RespondToMouseDown(e);
      if (response == Response.Capture || response == Response.Handled)
        return response;
      // A Capture or Handled response from the base call stands; any other result is treated as a
      // click on the track and toggles the switch.
      State = !State;
      // The target is 0 for on and 1 for off, the same mapping the constructor uses.
      SlideUx += State ? 0f : 1f;
      return Response.Handled;
    }

    protected override Response RespondToMouseDown(MouseEventArgs e, int subElementIndex)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Handled;
      _mouseDown = e.Location.X;
      _mouseInit = SlideUx.ValueNow;
      _mouseMode = 1;
      Animate();
      return Response.Capture;
    }

    public override Response RespondToMouseMove(MouseEventArgs e)
    {
      if (_mouseMode > 0 && e.Buttons == MouseButtons.Primary)
      {
        var dragX = e.Location.X - _mouseDown;
        if (Math.Abs(dragX) > 2)
          _mouseMode = 2; // set dragging mode
        // Track width the grip can cover. Example: width 100 and grip 40 give 60, so a 30 px drag
        // from 0 reaches 0.5, which still counts as on.
        var gripTravel = Bounds.Width - GripWidth;
        var deltaUx = dragX / gripTravel;
        var nextUx = (_mouseInit + deltaUx).Clip(0f, 1f);
        // State follows the grip while it is dragged, so StateChanged can fire several times as
        // the grip crosses the midpoint.
        State = nextUx <= 0.5f;
        SlideUx = Animators.Finished(nextUx, Duration.Fast, SlideUx.Motion);
        return Response.Handled;
      }
      return base.RespondToMouseMove(e);
    }

    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Handled;

      switch (_mouseMode)
      {
        case 0:
          break;
        case 1: // click
          // The pointer never moved more than 2 px, so this is a click and the switch toggles.
          State = !State;
          SlideUx += State ? 0f : 1f;
          break;
        case 2: // drag
          // After a drag the state is already set, so the grip only snaps to the end that matches
          // it.
          SlideUx += State ? 0f : 1f;
          break;
        default:
          throw new ArgumentOutOfRangeException($"Unknown _mouseMode: '{_mouseMode}.");
      }

      _mouseMode = 0;
      Animate(duration: -1);
      return Response.Release;
    }

    protected override void PreDraw(Context context)
    {
      context.Animate(SlideUx);
    }

    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      var onc = OnColour ?? DefaultOnColour;
      var offc = OffColour ?? DefaultOffColour;
      Color c;
      if (SlideUx.ValueNow < .3f)
        c = onc;
      else if (SlideUx.ValueNow > .7)
        c = offc;
      else
      {
        // Colours blend only across the middle 0.3 to 0.7 of the travel. Example: 0.5 maps to t =
        // 0.5, halfway between the on and off colours.
        var t = SlideUx.ValueNow.Map(.3f, .7f, 0, 1);
        c = onc.MoveTo(offc, t);
      }
      // Replaces the incoming shade with one built from the blended colour, with contrasting text.
      shade = new Shade(c, SystemColors.ControlText, c.Contrast());
      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeBackground(slab, shade);
      else
        context.Graphics.DrawShape(slab, shade);
      var icon = Icon;
      if (icon != null)
      {
        var iconBounds = slab.Apex.AdjustSides(-2f);
        // Inverted so the icon state is 1 when on and 0 when off.
        icon.SetState(1 - SlideUx.ValueNow);
        iconBounds.Width = iconBounds.Height;
        var iconContext = new IconContext(context, iconBounds, shade.Apex);
        icon.Draw(iconContext);
      }
      string text;
      // Labels swap over only the narrow 0.45 to 0.55 band, so for most of the travel a single
      // whole label is shown.
      var t2 = SlideUx.ValueNow.Map(.45f, .55f, 0, 1);
      if (t2 <= 0f)
        text = OnText;
      else if (t2 >= 1)
        text = OffText;
      else
      {
        text = Prose.Interpolate(OnText, OffText, t2);
      }
      if (!string.IsNullOrWhiteSpace(text))
        context.Graphics.DrawCenteredText(slab.Apex.Center, Font, shade.Text, text);
      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeForeground(slab, shade);
    }
  }
}
