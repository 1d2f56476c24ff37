/*
 * Implements a toolbar toggle that keeps a boolean State, either on its own or as part of a radio
 * group found through FindGroupBySection. Mouse-down changes state, mouse-up settles the piece to
 * pushed or popped, and each real change of State animates the slab, retargets the icon animation
 * between 0 and 1 and raises StateChanged.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
namespace Grasshopper.UI.Toolbar
{
  public sealed class PushOption : BarElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PushOption"/> class.
    /// </summary>
    public PushOption(IIcon? icon, Nomen nomen, bool state, Action<bool>? callback = null)
      : base(icon, nomen, 1)
    {
      // Since _state starts false, a true argument runs the setter body here; IconUx is still null
      // so its Chain is skipped, and no StateChanged handler is attached yet.
      State = state;
      OnText  = nomen.Name;
      OffText = nomen.Name;
      SetSizeLimits(StandardMinimum, StandardMaximum);
      IconUx = Animators.Finished(state ? 1.0f : 0.0f, Duration.Normal, Motion.Linear);
      Animate(0, state ? Pushed : Popped);
      if (callback is not null)
        StateChanged += (_, e) => callback(e);
    }

    public event EventHandler<bool>? StateChanged;

    void OnStateChanged() => StateChanged?.Invoke(this, State);

    /// <summary>
    /// Recomputed on every access; an empty array means the option is a standalone toggle.
    /// </summary>
    public PushOption[] RadioGroup => this.FindGroupBySection<PushOption>();

    public bool Optional { get; set; }

    public string OnText { get; set; }

    public string OffText { get; set; }

    public bool State
    {
      get => _state; private set
      {
        // Assigning the current value does nothing, so StateChanged fires only on real
        // transitions.
        if (_state == value)
          return;
        _state = value;
        Animate(0, State ? Pushed : Popped);
        IconUx = IconUx?.Chain(value ? 1.0f : 0.0f);
        OnStateChanged();
      }
    }
    private bool _state;

    /// <summary>
    /// Modifies the <see cref="State"/> directly.
    /// </summary>
    public void SetState(bool state)
    {
      State = state;
    }

    protected override Response RespondToMouseDown(MouseEventArgs e, int subElementIndex)
    {
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;

      if (RadioGroup.Length == 0)
      {
        State = !State;
        Animate(0, Pressed);
        return Response.Capture;
      }
      else
      {
        // In a group, clicking a pushed option turns it off only when Optional is set; otherwise
        // the option stays on.
        if (State && Optional)
        {
          State = false;
          Animate(0, Pressed);
          return Response.Capture;
        }
        else
        {
          foreach (var option in RadioGroup)
            if (option != this)
            {
              // Each cleared option raises its own StateChanged if it was on, before this option
              // raises its own.
              option.State = false;
              option.Animate(0, Popped);
            }

          State = true;
          Animate(0, Pressed);
          return Response.Capture;
        }
      }
    }
    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (Bar.Enabled && Enabled && e.Buttons == MouseButtons.Primary)
      {
        if (State)
          Animate(0, Pushed);
        else
          Animate(0, Popped);

        return Response.Release;
      }
      // Non-primary or disabled releases report Handled rather than Release.
      return Response.Handled;
    }

    Animated<float>? IconUx { get; set; }
    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeBackground(slab, shade);
      else
        context.Graphics.DrawShape(slab, shade);

      var rect = slab.Apex.AdjustSides(-2);
      var icon = Icon;
      if (icon is null)
      {
        string label = (State ? OnText : OffText) ?? String.Empty;
        var    font  = StandardFonts.Sans();
        var    meas  = font.MeasureString(label);
        // The label is drawn only if it fits strictly within the inset rectangle; otherwise
        // nothing is shown.
        if (meas.Width < rect.Width && meas.Height < rect.Height)
          context.Graphics.DrawTextInFrame(font, shade.Text, label, rect, TextAlignment.Center);
      }
      else
      {
        if (rect.Height < 12.0f)
          rect = rect.AdjustSides(0, 2);
        icon.SetState(context.Animate(IconUx));
        icon.Draw(new IconContext(context, rect, shade.Apex));
      }

      if (shade.Overlay.IsAssigned)
        context.Graphics.DrawShapeForeground(slab, shade);
    }
  }
}
