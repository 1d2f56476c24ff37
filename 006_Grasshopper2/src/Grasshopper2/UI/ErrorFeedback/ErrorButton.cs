/*
 * Draws one error-bubble row split in half: the left half shows a dot and the title, and the right
 * half shows a pressable slab with the button text. The mouse handlers track whether a press began
 * on the right half and feed 1 or 0 into the animated press value, which DrawContent turns into
 * how far the slab is pressed in. A release over that half runs the action and closes the hosting
 * window. Resting the pointer on the row shows the title, text and info through Frame.
 */
using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;

using System;

namespace Grasshopper2.UI.ErrorFeedback;

internal sealed class ErrorButton : ErrorControl
{
  #region Fields

  /// <summary>
  /// Holds the press animation read in DrawContent; it starts finished at 0, so the slab first
  /// draws raised.
  /// </summary>
  private Animated<float> _buttonUx = Animators.Finished(0.0f, Duration.Brief, Motion.Linear);
  private bool _buttonDown = false;

  #endregion

  public ErrorButton(Color back, Color fore, Color apex, string title, string text, string info, Action action)
    : base(back, fore)
  {
    ApexColour = apex;
    TitleText = title ?? string.Empty;
    ButtonText = text ?? string.Empty;
    ButtonInfo = info ?? string.Empty;
    ButtonAction = action;

    Width = DefaultWidth;
    Height = IdealHeight;

    MouseDown += MouseDownHandler;
    MouseMove += MouseMoveHandler;
    MouseUp += MouseUpHandler;
    MouseDwell += MouseDwellHandler;
  }

  private void MouseDwellHandler(object sender, MouseDwellEventArgs e)
  {
    Frame.Show(null, TitleText + ": " + ButtonText, ButtonInfo, false, false);
  }

  #region Properties

  public Color ApexColour { get; }

  public string TitleText { get; }

  public string ButtonText { get; }

  public string ButtonInfo { get; }

  public Action ButtonAction { get; }

  public override int IdealHeight => 28;

  private RectangleF TitleBounds => new RectangleF(0, 0, Width / 2, Height);

  private RectangleF ButtonBounds => new RectangleF(Width / 2, 0, Width / 2, Height);

  #endregion

  #region Click Handling

  private void MouseDownHandler(object sender, MouseEventArgs e)
  {
    // A press counts only with the primary button inside the right half; at the default width of
    // 450 that is x from 225 to 450. Any other press clears the pressed state.
    if (e.Buttons == MouseButtons.Primary && ButtonBounds.Contains(e.Location, 0.0f))
    {
      _buttonDown = true;
      _buttonUx += 1;
    }
    else
    {
      _buttonDown = false;
      _buttonUx += 0;
    }

    Invalidate();
  }

  private void MouseMoveHandler(object sender, MouseEventArgs e)
  {
    // Only a press that began on the button reacts to movement: dragging off returns the value to
    // 0 and dragging back in restores 1, and _buttonDown stays set throughout.
    if (_buttonDown)
    {
      if (ButtonBounds.Contains(e.Location, 0.0f))
        _buttonUx += 1;
      else
        _buttonUx += 0;

      Invalidate();
    }
  }

  private void MouseUpHandler(object sender, MouseEventArgs e)
  {
    // The action fires only when both the press and the release land on the button, so dragging
    // off before releasing cancels it. An exception from the action is logged rather than leaving
    // the handler, and the parent window is closed in either case.
    if (_buttonDown && ButtonBounds.Contains(e.Location, 0.0f))
    {
      try
      {
        ButtonAction?.Invoke();
      }
      catch (Exception exception)
      {
        Diagnostics.Logger.Add(exception, "ErrorButton.Action()");
      }

      var window = ParentWindow;
      if (window is Dialog dialog)
        dialog.Close();
      else if (window is Form form)
        form.Close();
    }
    // Runs on every release, whether or not the action fired, so the next press starts from the
    // raised state.
    _buttonDown = false;
    _buttonUx += 0;

    Invalidate();
  }

  #endregion

  #region Abstract Class Method Overrides

  protected override void DrawContent(ControlGraphics graphics, RectangleF bounds)
  {
    // Compose title
    TitleBounds.SplitHorizontal(24, out var titleLeft, out var titleRight);
    graphics.Control.FillCircle(ForeColour, new CircleF(titleLeft.Center, 4));
    graphics.Control.DrawAnchoredText(OsFonts.Bold(), ForeColour, TitleText, TextAnchor.CentreLeft, titleRight.PointAt(0.0f, 0.5f).Move(4, -1));

    // Compose button
    float ux = graphics.AssociatedControl.Animate(_buttonUx);

    var slab = new SlabF(ButtonBounds.AdjustSides(-2,-1), 3.0f, 2.0f);
    slab = slab.Depress(ux);

    var drawShade = new Shade(ApexColour);
    graphics.Control.DrawShape(slab, drawShade);
    graphics.Control.DrawCenteredText(slab.Apex.Center, BodyFont, drawShade.Text, ButtonText);
  }

  #endregion
}
