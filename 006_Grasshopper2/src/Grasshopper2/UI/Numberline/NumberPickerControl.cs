/*
 * Hosts a NumberPicker in an Eto Drawable. It forwards keyboard and mouse input to the picker's
 * Responder and repaints whenever the picker reports a display change. Painting first copies the
 * control's background colour into the picker, then draws through a Context built from the paint
 * Graphics.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Slider;
using GrasshopperIO;

namespace Grasshopper2.UI.Numberline;

/// <summary>
/// A host control for the NumberPicker.
/// </summary>
public sealed class NumberPickerControl : Drawable
{
  /// <summary>
  /// Creates a new NumberPickerControl instance.
  /// </summary>
  public NumberPickerControl()
  {
    Picker = new NumberPicker(new UiNumber(6, 0, -1000000, +1000000));
    // Any display change in the picker invalidates the control, so OnPaint runs again.
    Picker.PickerDisplayChanged += (_, _) => Invalidate();

    MouseDown += MouseDownHandler;
    MouseMove += MouseMoveHandler;
    MouseUp += MouseUpHandler;
    KeyDown += KeyDownHandler;
  }

  /// <summary>
  /// Gets the embedded NumberPicker instance.
  /// </summary>
  public NumberPicker Picker { get; }

  private void KeyDownHandler(object? sender, KeyEventArgs e)
  {
    Picker.Responder.KeyDown(e);
  }

  private void MouseDownHandler(object? sender, MouseEventArgs e)
  {
    Picker.Responder.MouseDown(new ResponseMouseArgs(e, this));
  }

  private void MouseMoveHandler(object? sender, MouseEventArgs e)
  {
    var rm = new ResponseMouseArgs(e, this);
    // Movement with any mouse button held is sent as a drag; movement with no button held is sent
    // as a hover.
    if (e.Buttons != default)
    {
      Picker.Responder.MouseDrag(rm);
    }

    else
    {
      Picker.Responder.MouseOver(rm);
    }
  }

  private void MouseUpHandler(object? sender, MouseEventArgs e)
  {
    Picker.Responder.MouseUp(new ResponseMouseArgs(e, this));
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    // Copies the background colour into the picker only when it differs, before drawing.
    if (Picker.BackColour != BackgroundColor)
    {
      Picker.BackColour = BackgroundColor;
    }

    Picker.Draw(Context.CreateFromGraphics(e.Graphics, BackgroundColor));
    base.OnPaint(e);
  }
}
