/*
 * Implements a single-piece toolbar button that raises ButtonPressed when a primary-button click
 * is released inside the element's bounds, animating the piece down on press and back up on
 * release, and drawing either an icon or the Nomen name.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
namespace Grasshopper.UI.Toolbar
{
  public sealed class PushButton : BarElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PushButton"/> class.
    /// </summary>
    public PushButton(IIcon? icon, Nomen nomen, Action? callback = null)
      : base(icon, nomen, 1)
    {
      SetSizeLimits(StandardMinimum, StandardMaximum);
      // The optional callback is just an extra ButtonPressed subscriber, so it runs alongside any
      // other handlers.
      if (callback is not null)
        ButtonPressed += (_, __) => callback();
    }

    /// <summary>
    /// Occurs whenever the button state transitions from Mouse-Down to Mouse-Up with the cursor
    /// still within bounds.
    /// </summary>
    public event EventHandler? ButtonPressed;

    private void OnButtonPressed() => ButtonPressed?.Invoke(this, EventArgs.Empty);

    protected override Response RespondToMouseDown(MouseEventArgs e, int subElementIndex)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        Animate(0, Pressed);
        return Response.Capture;
      }

      return Response.Ignored;
    }
    public override Response RespondToMouseUp(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        // Releasing outside Bounds cancels the press without raising the event, but the piece
        // still pops back up.
        if (Bounds.Contains(e.Location, 0f))
          OnButtonPressed();

        Animate(0, Popped);
        return Response.Release;
      }
      return Response.Ignored;
    }

    protected override void DrawSubElement(Context context, int index, SlabF slab, Shade shade)
    {
      if (Icon is not null)
      {
        // A set overlay, which BarElement assigns when the element or its bar is disabled, is
        // drawn in a separate foreground pass after the icon so the hatching covers it.
        if (shade.Overlay.IsAssigned)
        {
          context.Graphics.DrawShapeBackground(slab, shade);
          Icon.Draw(new IconContext(context, slab.Apex.AdjustSides(-2), shade.Apex));
          context.Graphics.DrawShapeForeground(slab, shade);
          return;
        }
      }
      context.Graphics.DrawShape(slab, shade);
      if (Icon is null)
        context.Graphics.DrawTextInFrame(StandardFonts.Sans(), shade.Text, Nomen.Name, slab.Apex, TextAlignment.Center);
      else
        Icon.Draw(new IconContext(context, slab.Apex.AdjustSides(-2), shade.Apex));
    }
  }
}
