/*
 * One error row split in half: the left side shows a dot and the title, and the right side a
 * button whose face sinks with an animated press value. A mouse down inside the button arms it,
 * and moving while armed raises or lowers the face as the pointer leaves or returns. Releasing
 * inside the button runs the action. Hovering shows the title, button text and info in a tooltip.
 */
using System;
using System.Drawing.Design;
using System.Linq;

using Grasshopper;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;

namespace Grasshopper.UI.ErrorFeedback
{
  internal sealed class ErrorButton : ErrorControl
  {
    #region fields
    private bool _buttonDown;
    /// <summary>
    /// The press animation value is 0 when raised and 1 when fully pressed; it starts finished at
    /// 0.
    /// </summary>
    private Animated<float> _buttonUx = Animators.Finished(0f, Duration.Brief, Motion.Linear);
    #endregion
    

    #region properties
    public Color ApexColour { get; }

    public string TitleText { get; }

    public string ButtonText { get; }
    public string ButtonInfo { get; }
    public Action ButtonAction { get; }

    public override int IdealHeight => 28;

    private RectangleF TitleBounds => new RectangleF(0, 0, Width / 2, Height);
    private RectangleF ButtonBounds => new RectangleF(Width / 2, 0f, Width / 2, Height);
    #endregion


    #region construction
    public ErrorButton(Color back, Color fore, Color apex,
      string title, string text, string info, Action action)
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
      MouseUp   += MouseUpHandler;
      MouseHover += MouseHoverHandler;
    }
    #endregion

    
    #region handlers
    private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
    {
      Tooltip.Frame.Show(null, TitleText + ": " + ButtonText, ButtonInfo, false, false);
    }
    #endregion

    #region mouse handlers
    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // Only a primary click inside the right half arms the button. Any other press disarms it and
      // raises the face.
      if (e.Buttons == MouseButtons.Primary && ButtonBounds.Contains(e.Location))
      {
        _buttonDown = true;
        _buttonUx += 1f;
      }
      else
      {
        _buttonDown = false;
        _buttonUx += 0f;
      }

      Invalidate();
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      // Tracking happens only while the button is armed, so moving over it without pressing
      // changes nothing.
      if (!_buttonDown) return;

      if (ButtonBounds.Contains(e.Location))
        _buttonUx += 1f;
      else
        _buttonUx += 0f;
      
      Invalidate();
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      // The action runs only when both press and release land inside the button. Exceptions are
      // logged rather than thrown out of the mouse handler, and the button always ends disarmed.
      if (_buttonDown && ButtonBounds.Contains(e.Location))
      {
        try { ButtonAction?.Invoke(); }
        catch (Exception ex) { Logger.Add(ex, "ErrorButton.Action()"); }
      }

      _buttonDown = false;
      _buttonUx += 0f;
      
      Invalidate();
    }
    #endregion

    protected override void DrawContent(ControlGraphics graphics, RectangleF bounds)
    {
      // The first 24 pixels of the left half hold the dot, and the rest holds the title.
      TitleBounds.SplitHorizontal(24, out var iconBounds, out var textBounds);
      graphics.Control.FillCircle(ForeColour, new CircleF(iconBounds.Center, 4));

      graphics.Control.DrawAnchoredText(SystemFonts.Bold(12), ForeColour, TitleText,
        TextAnchor.CentreLeft, textBounds.PointAt(0, 0.5f).Move(4, -1));


      float ux = graphics.AssociatedControl.Animate(_buttonUx);

      // The face is inset by 2 and 1 pixels from the right half. Depress uses the animated value,
      // so the face moves gradually between raised and pressed.
      var buttonShape = new SlabF(ButtonBounds.AdjustSides(-2, -1), 3.0f, new CornerRadii(2));
      buttonShape = buttonShape.Depress(ux);

      var buttonColours = new Shade(ApexColour);
      
      
      graphics.Control.DrawShape(buttonShape, buttonColours);
      graphics.Control.DrawCenteredText(buttonShape.Apex.Center, BodyFont, buttonColours.Text, ButtonText);
    }
  }
}
