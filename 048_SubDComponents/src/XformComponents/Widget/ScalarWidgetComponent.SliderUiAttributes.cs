/*
 * Grasshopper canvas attributes that add a slider strip below a ScalarWidgetComponent, showing and
 * editing the same Parameter the viewport widgets drag. Layout enlarges the component bounds by
 * the strip. GetDisplayParams maps the parameter into canvas coordinates and is shared by
 * rendering and mouse handling, so drawing and hit testing agree. Hovering the dot then pressing
 * the left button starts a drag that writes the parameter from cursor X. A double click on the
 * strip opens Grasshopper's number slider popup on a temporary slider and copies back digits,
 * range and value.
 */
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Rhino.Commands;
using Rhino.Display;
using System;
using System.Drawing;
using System.Linq;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using System.Windows.Forms;
using static Grasshopper.Instances;
using Grasshopper.GUI.Base;
using Rhino;
using Grasshopper.Kernel.Types;
using Rhino.Runtime;



namespace XformComponents.Widget
{
  internal struct ScreenSpaceLine
  {
    public System.Drawing.Point Start;
    public System.Drawing.Point End;
  }

  internal struct SliderDisplayParams
  {
    public System.Drawing.PointF LineStart;
    public System.Drawing.PointF LineEnd;
    public System.Drawing.PointF DragPoint;
    public System.Drawing.RectangleF DragPointBounds;
    /// <summary>
    /// NormalizedT is 0 at the interval start and 1 at its end. It decides which side of the dot
    /// the label goes on.
    /// </summary>
    public double NormalizedT;
  }


  class SliderUiAttributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
  {
    ScalarWidgetComponent widgetComponent;
    bool mouseOver = false;
    bool dragging = false;
    /// <summary>
    /// Sizes are in canvas units. The line is inset by sliderLineOffset from each side of the
    /// bounds.
    /// </summary>
    float sliderHeight = 20;
    float sliderLineOffset = 5;

    float sliderDotRadius = 3.5f;
    float sliderTextPadding = 2;
    System.Drawing.RectangleF sliderBounds = System.Drawing.RectangleF.Empty;


    internal SliderUiAttributes(ScalarWidgetComponent owner) : base(owner)
    {
      this.widgetComponent = owner;
    }


    protected override void Layout()
    {
      base.Layout();
      var bounds = Bounds;
      // The strip is placed just below the base layout, and then the bounds are grown to include
      // it.
      sliderBounds = new System.Drawing.RectangleF(bounds.Left, bounds.Bottom, bounds.Width, sliderHeight);
      bounds.Height += sliderHeight;
      Bounds = bounds;
    }

    SliderDisplayParams GetDisplayParams()
    {
      var lineStartX = Bounds.Left + sliderLineOffset;
      var lineEndX = Bounds.Right - sliderLineOffset;
      var y = sliderBounds.Top + sliderBounds.Height * 0.5f;
      var lineStart = new System.Drawing.PointF(lineStartX, y);
      var lineEnd = new System.Drawing.PointF(lineEndX, y);

      var interval = widgetComponent.ParameterInterval;
      var t = widgetComponent.Parameter;
      // Example: interval 0 to 10 with parameter 2.5 gives 0.25, so the dot sits a quarter of the
      // way along the line. Values outside the interval are not clamped.
      float t_normalized = (float)interval.NormalizedParameterAt( t );

      var dragX = (1-t_normalized) * lineStart.X + t_normalized * lineEnd.X;
      var dragY = (1 - t_normalized) * lineStart.Y + t_normalized * lineEnd.Y;

      var drawPoint = new System.Drawing.PointF(dragX, dragY);

      var drawPointBounds = new System.Drawing.RectangleF(drawPoint.X, drawPoint.Y, 0, 0);
      // Inflating the empty rectangle gives a 7 by 7 box centred on the dot, used for drawing and
      // hover testing.
      drawPointBounds.Inflate(sliderDotRadius, sliderDotRadius);

      return new SliderDisplayParams()
      {
        LineStart = lineStart,
        LineEnd = lineEnd,
        DragPoint = drawPoint,
        DragPointBounds = drawPointBounds,
        NormalizedT = t_normalized
      };
    }

    string GetDisplayValueText()
    {
      // The F format uses SliderDigits decimals. For example, 2 digits shows 0.5 as 0.50, and 0
      // digits shows whole numbers.
      return string.Format(new System.Globalization.NumberFormatInfo() { NumberDecimalDigits = widgetComponent.SliderDigits }, "{0:F}", widgetComponent.Parameter);
    }


    protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
    {
      base.Render(canvas, graphics, channel);

      // The slider is drawn only during the Wires channel pass.
      if (channel == GH_CanvasChannel.Wires)
      {
        var displayParams = GetDisplayParams();

        var linePen = new System.Drawing.Pen(Color.FromArgb(128, Color.DimGray));
        graphics.DrawLine( linePen, displayParams.LineStart, displayParams.LineEnd);
        var dragPointBrush = new System.Drawing.SolidBrush(Color.White);
        graphics.FillEllipse(dragPointBrush, displayParams.DragPointBounds);
        var dragPointToBrush = new System.Drawing.Pen(Color.Black);
        dragPointToBrush.Width = 2.0f;
        graphics.DrawEllipse(dragPointToBrush, displayParams.DragPointBounds);

        var textFont = new System.Drawing.Font(Grasshopper.Kernel.GH_FontServer.FamilyStandard, sliderDotRadius * 2.0f);
        var textString = GetDisplayValueText();
        var textSize = graphics.MeasureString(textString, textFont);
        var textPointX = displayParams.DragPointBounds.Right + sliderTextPadding;
        // Past the midpoint the label moves to the dot's left so it stays over the strip.
        if (displayParams.NormalizedT > 0.5)
        {
          textPointX = displayParams.DragPointBounds.Left - sliderTextPadding - textSize.Width;
        }
        var textRect = new System.Drawing.RectangleF()
        {
          X = textPointX,
          Y = displayParams.DragPointBounds.Top - textSize.Height * 0.25f,
          Width = textSize.Width,
          Height = textSize.Height,
        };
        graphics.DrawString(textString, textFont, Brushes.Black, textRect, Grasshopper.GUI.GH_TextRenderingConstants.NearCenter);
      }
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // A drag starts only if a prior mouse move marked the dot as hovered.
      if (mouseOver && e.Button == MouseButtons.Left)
      {
        dragging = true;
      }

      return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {

      if (dragging && e.Button == MouseButtons.Left)
      {
        dragging = false;
      }

      return base.RespondToMouseUp(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      var displayParams = GetDisplayParams();

      if (dragging)
      {
        // we're dragging, set parameter based on point we're dragging to
        var screenRange = new Interval( displayParams.LineStart.X, displayParams.LineEnd.X );
        // Cursor X is mapped across the line and then into the interval. Example: a line from 105
        // to 195 with the cursor at 150 gives 0.5, which is 5 for 0 to 10.
        var t = screenRange.NormalizedParameterAt(e.CanvasX);
        var u = widgetComponent.ParameterInterval.ParameterAt(t);

        widgetComponent.Parameter = u;
        return GH_ObjectResponse.Handled;
      }
      else if ( displayParams.DragPointBounds.Contains(e.CanvasLocation)  )
      {
        mouseOver = true;
        CursorServer.AttachCursor((System.Windows.Forms.Control)sender, "GH_NumericSlider");
        return GH_ObjectResponse.Capture;
      }
      else if ( mouseOver)
      {
        mouseOver = false;
        CursorServer.ResetCursor((System.Windows.Forms.Control)sender);
        return GH_ObjectResponse.Release;
      }

      return base.RespondToMouseMove(sender, e);
    }

    /// <summary>
    /// The temporary slider only feeds the popup and is not placed on the canvas. Integer type is
    /// chosen when SliderDigits is zero.
    /// </summary>
    GH_NumberSlider CreateDummySlider()
    {
      var slider = new GH_NumberSlider();

      slider.Slider.Maximum = (decimal)widgetComponent.ParameterInterval.Max;
      slider.Slider.Minimum = (decimal)widgetComponent.ParameterInterval.Min;
      slider.Slider.DecimalPlaces = widgetComponent.SliderDigits;
      slider.Slider.Type = widgetComponent.SliderDigits == 0 ? GH_SliderAccuracy.Integer : GH_SliderAccuracy.Float;
      slider.Name = Owner.Name + " Slider";
      slider.Slider.Value = (decimal)widgetComponent.Parameter;
      return slider;
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if ( sliderBounds.Contains(e.CanvasLocation))
      {
        var popout = new GH_NumberSliderPopup();
        var sliderToSetup = CreateDummySlider();
        popout.Setup(sliderToSetup);
        GH_WindowsFormUtil.CenterFormOnCursor(popout, true);
        popout.ShowModal();

        if (popout.Result)
        {
          var digits = sliderToSetup.Slider.DecimalPlaces;
          // Integer accuracy forces zero digits, which also turns on integer hash marks in the
          // linear widget.
          if (sliderToSetup.Slider.Type == GH_SliderAccuracy.Integer)
          {
            digits = 0;
          }

          widgetComponent.SliderDigits = digits;
          // Digits and the interval are set before the value, so the value is applied to the new
          // range.
          Interval parameterInterval = new Interval((double)sliderToSetup.Slider.Minimum, (double)sliderToSetup.Slider.Maximum);
          widgetComponent.ParameterInterval = parameterInterval;
          widgetComponent.Parameter = (double)sliderToSetup.Slider.Value;
        }


        return GH_ObjectResponse.Handled;
      }
      return base.RespondToMouseDoubleClick(sender, e);
    }
  }

}
