/*
 * Draws a stack of number sliders below a widget component's body and keeps each one in step with
 * the component's parameters. Layout grows the bounds by one strip per non-null slider and records
 * the strips in m_sliderBounds, which Render and the mouse handlers walk in the same order. Render
 * pushes current values and intervals into each slider before drawing it. Mouse-down, move, up and
 * typed text push slider values back through SetParameter, converting between radians and display
 * units for angular components. draggingIndex links a press that captured a slider to the moves
 * and release that follow.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace XformComponents.Widget
{
    class SliderUIAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Same object as Owner, held with its widget type so its slider members can be called
        /// without casting.
        /// </summary>
        private ScalarWidgetComponent widgetComponent;

        /// <summary>
        /// Height in canvas units of each slider strip added below the component body.
        /// </summary>
        private float sliderHeight = 22f;
        /// <summary>
        /// One rectangle per non-null slider, in slider order, rebuilt on every Layout; because
        /// nulls are skipped, its indices can differ from slider indices.
        /// </summary>
        private List<RectangleF> m_sliderBounds = new List<RectangleF>();

        /// <summary>
        /// Index of the slider captured by the current drag, or -1 when there is none; set on
        /// mouse-down and cleared on mouse-up.
        /// </summary>
        private int draggingIndex = -1;

        internal SliderUIAttributes(ScalarWidgetComponent owner) : base(owner)
        {

            widgetComponent = owner;
        }

        protected override void Layout()
        {
            // The base layout sizes the component body first, and the strips are then stacked from
            // its bottom edge.
            base.Layout();
            RectangleF outer = Bounds;
            m_sliderBounds.Clear();

            for (int i = 0; i < widgetComponent.SliderCount(); i++)
            {
                GH_NumberSlider slider = widgetComponent.GetSlider(i);
                if (slider != null)
                {
                    // Each strip starts at the current bottom, which then moves down by
                    // sliderHeight; a body ending at y=100 gives strips at 100, 122 and 144 for
                    // three sliders.
                    RectangleF area = new RectangleF(
                        outer.Left,
                        outer.Bottom,
                        outer.Width,
                        sliderHeight);

                    m_sliderBounds.Add(area);

                    outer.Height += sliderHeight;
                    // The slider control draws and hit-tests within its own Bounds, so it gets the
                    // same strip in whole-number canvas coordinates.
                    slider.Slider.Bounds = GH_Convert.ToRectangle(area);
                }
            }
            // Bounds now cover the body plus all strips, so selection and the base hit-test
            // include the sliders.
            Bounds = outer;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            if (channel == GH_CanvasChannel.Objects)
            {
                // boundsIndex advances only for drawn sliders, so it stays aligned with
                // m_sliderBounds, which Layout filled the same way.
                int boundsIndex = 0;
                for (int i = 0; i < widgetComponent.SliderCount(); i++)
                {
                    if (widgetComponent.GetSlider(i) == null) continue;
                    var level = widgetComponent.RuntimeMessageLevel;
                    // The hidden state picks the base palette; a warning or error message level
                    // then overrides it so the strips match the component body.
                    var sliderPalette = widgetComponent.Hidden ? GH_Palette.Hidden : GH_Palette.Normal;
                    if (level == GH_RuntimeMessageLevel.Warning)
                    {
                        sliderPalette = GH_Palette.Warning;
                    }
                    else if (level == GH_RuntimeMessageLevel.Error)
                    {
                        sliderPalette = GH_Palette.Error;
                    }

                    int[] round_corner = new int[] { 1, 1, 1, 1 };

                    // スライダーの最底部かどうかを判断する
                    bool isFinal = (i == widgetComponent.SliderCount() - 1);
                    // Only the last slider index changes the last two corner entries to 3, so only
                    // the bottom strip differs in corner style.
                    if (isFinal)
                    {
                        round_corner[2] = 3;
                        round_corner[3] = 3;
                    }

                    var capsule = GH_Capsule.CreateCapsule(m_sliderBounds[boundsIndex++], sliderPalette, round_corner, 5);
                    capsule.Render(graphics, Selected, Owner.Locked, false);
                    // A new capsule is created for every strip on every frame, so each one is
                    // disposed right after drawing.
                    capsule.Dispose();

                    GH_NumberSlider slider = widgetComponent.GetSlider(i);
                    int digits = widgetComponent.GetDigits(i);

                    double value;

                    // Angular components store radians, so the slider range and value are
                    // converted to display units with FromRadians before assignment.
                    if (Owner is AngularWidgetComponent awc)
                    {
                        value = awc.FromRadians(widgetComponent.GetParameter(i));
                        // Rounding to the component's digit count keeps the slider value at its
                        // shown precision; 1.23456 with 2 digits becomes 1.23.
                        value = Math.Round(value, digits);
                        Interval interval = widgetComponent.GetInterval(i);
                        slider.Slider.Minimum = (decimal)awc.FromRadians(interval.Min);
                        slider.Slider.Maximum = (decimal)awc.FromRadians(interval.Max);
                        slider.Slider.Value = (decimal)value;
                    }
                    else
                    {
                        value = widgetComponent.GetParameter(i);
                        value = Math.Round(value, digits);
                        Interval interval = widgetComponent.GetInterval(i);
                        slider.Slider.Minimum = (decimal)interval.Min;
                        slider.Slider.Maximum = (decimal)interval.Max;
                        slider.Slider.Value = (decimal)value;
                    }

                    decimal dValue = Convert.ToDecimal(value);
                    // The format text keeps at least the given number of decimals plus up to six
                    // optional ones; with 2 digits the pattern is 0.00###### and a value of 1.5
                    // gives 1.50.
                    slider.Slider.FormatMask = dValue.ToString("0." + new string('0', widgetComponent.GetDigits(i)) + "######");

                    // The capsule drawn above already supplies the background, border and shadow,
                    // so the slider's own are turned off.
                    slider.Slider.DrawControlBackground = false;
                    slider.Slider.DrawControlBorder = false;
                    slider.Slider.DrawControlShadows = false;
                    slider.Slider.Padding = new Padding(6, 2, 6, 1);
                    slider.Slider.RailDarkColour = Color.FromArgb(30, 0, 0, 0);
                    // At a fade of 0 the slider is not drawn at all, and any value under 255
                    // leaves it partly covered below.
                    int fade = GH_Canvas.ZoomFadeLow;
                    if (fade > 0)
                    {
                        // Grip edge and text colours depend on the locked and selected states:
                        // greyer when locked, green-tinted when selected.
                        slider.Slider.GripEdgeColour = Owner.Locked ?
                            (Selected ? Color.FromArgb(40, 70, 40) : Color.FromArgb(90, 90, 90)) :
                            (Selected ? Color.FromArgb(0, 50, 0) : Color.FromArgb(0, 0, 0));
                        slider.Slider.TextColour = Owner.Locked ? (Selected ? Color.FromArgb(75, 100, 65) : Color.FromArgb(70, 70, 70)) : (Selected ? Color.FromArgb(0, 25, 0) : Color.FromArgb(0, 0, 0));

                        slider.Slider.Render(graphics);
                        graphics.SmoothingMode = SmoothingMode.HighQuality;
                        // A fill in the normal palette with alpha 255 - fade covers the slider, so
                        // it fades out as zoom drops; a fade of 55 gives an overlay alpha of 200.
                        if (fade < 255)
                        {
                            var palette1 = GH_CapsuleRenderEngine.GetImpliedStyle(GH_Palette.Normal, Selected, Owner.Locked, false);
                            using (SolidBrush brush = new SolidBrush(Color.FromArgb(255 - fade, palette1.Fill)))
                            {
                                // The overlay covers the slider bounds minus padding of 6 on each
                                // side, 2 above and 1 below, so it is 12 narrower and 3 shorter.
                                Rectangle area3 = slider.Slider.Bounds;
                                area3.X += slider.Slider.Padding.Left;
                                area3.Y += slider.Slider.Padding.Top;
                                area3.Width -= slider.Slider.Padding.Horizontal;
                                area3.Height -= slider.Slider.Padding.Vertical;
                                graphics.FillRectangle(brush, area3);
                            }
                        }
                    }
                }
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Locked components ignore all slider input; the same check opens each mouse handler.
            if (Owner.Locked) return GH_ObjectResponse.Ignore;

            // The loop stops when either the slider list or the strip list runs out, and
            // boundsIndex skips null sliders as in Layout and Render.
            for (int j = 0, boundsIndex = 0; j < widgetComponent.SliderCount() && boundsIndex < m_sliderBounds.Count; j++)
            {
                if (widgetComponent.GetSlider(j) == null) continue;
                if (m_sliderBounds[boundsIndex++].Contains(e.CanvasLocation))
                {
                    // The drag starts only when the slider accepts the press: draggingIndex is
                    // recorded, and Capture makes later moves and the release come to this object.
                    if (widgetComponent.GetSlider(j).Slider.MouseDown(e.WinFormsEventArgs, e.CanvasLocation))
                    {
                        draggingIndex = j;
                        sender.Invalidate();
                        GH_NumberSlider slider = widgetComponent.GetSlider(j);
                        var rail = slider.Slider.Rail;
                        // The snap distance is the value span covered by ten units of rail once
                        // scaled by the canvas zoom; a range of 0 to 10 over a 100-unit rail at
                        // zoom 1 gives 10 / 100 * 10 = 1.
                        decimal width = rail.Right - rail.Left;
                        width *= Convert.ToDecimal(sender.Viewport.Zoom);
                        decimal sd = (slider.Slider.Maximum - slider.Slider.Minimum) / width * 10;
                        slider.Slider.SnapDistance = sd;

                        return GH_ObjectResponse.Capture;
                    }
                    else
                        return GH_ObjectResponse.Handled;
                }
            }
            // Outside the strips, presses inside the enlarged bounds go to the base handler, and
            // all others are ignored.
            return Bounds.Contains(e.CanvasLocation) ? base.RespondToMouseDown(sender, e) : GH_ObjectResponse.Ignore;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {

            if (Owner.Locked) return GH_ObjectResponse.Ignore;
            // Only a left-button release ending a drag that mouse-down started is committed; every
            // other release goes to the base handler.
            if (draggingIndex >= 0 && draggingIndex < widgetComponent.SliderCount() && e.Button == MouseButtons.Left)
            {
                GH_NumberSlider slider = widgetComponent.GetSlider(draggingIndex);
                if (slider != null)
                {
                    // The slider applies the release first, and its settled value is then written
                    // back, in radians for angular components.
                    slider.Slider.MouseUp(e.WinFormsEventArgs, e.CanvasLocation);
                    if (Owner is AngularWidgetComponent awc)
                    {
                        widgetComponent.SetParameter(draggingIndex, awc.ToRadians((double)(slider.Slider.Value)), false);
                    }
                    else
                    {
                        widgetComponent.SetParameter(draggingIndex, (double)slider.Slider.Value, false);
                    }

                    // Clearing draggingIndex stops later moves from updating the parameter, and
                    // Release frees the mouse capture taken on mouse-down.
                    draggingIndex = -1;
                    sender.Invalidate();
                    return GH_ObjectResponse.Release;
                }
                else
                    return GH_ObjectResponse.Ignore;
            }
            else
                return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {

            if (Owner.Locked) return GH_ObjectResponse.Ignore;
            if (e.Button == MouseButtons.Left && draggingIndex >= 0 && draggingIndex < widgetComponent.SliderCount())
            {
                GH_NumberSlider slider = widgetComponent.GetSlider(draggingIndex);
                if (slider != null)
                {
                    // Each move updates the slider, writes its value to the component and moves
                    // the matching viewport grip, so the grip follows the drag live.
                    slider.Slider.MouseMove(e.WinFormsEventArgs, e.CanvasLocation);
                    if (Owner is AngularWidgetComponent awc)
                    {
                        widgetComponent.SetParameter(draggingIndex, awc.ToRadians((double)(slider.Slider.Value)), false);
                    }
                    else
                    {
                        widgetComponent.SetParameter(draggingIndex, (double)slider.Slider.Value, false);
                    }
                    widgetComponent.GetGrip(draggingIndex).UpdateGripLocation();
                    return GH_ObjectResponse.Handled;
                }
                else
                    return GH_ObjectResponse.Ignore;
            }
            else if (e.Button == MouseButtons.None)
            {
                // With no button held, hovering over any slider's grip shows the slider cursor.
                for (int i = 0; i < widgetComponent.SliderCount(); i++)
                {
                    if (widgetComponent.GetSlider(i).Slider.Grip.Contains(e.CanvasLocation))
                    {
                        Instances.CursorServer.AttachCursor(sender, "GH_NumericSlider");
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            return base.RespondToMouseMove(sender, e);
        }
        /// <summary>
        /// Receives the text typed into a slider's input box; blank text, or text that does not
        /// convert to a number, changes nothing.
        /// </summary>
        private void TextInputHandler(GH_SliderBase slider, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;

            try
            {
                if (GH_Convert.ToDouble(text, out double value, GH_Conversion.Primary))
                {
                    slider.Value = Convert.ToDecimal(value);
                    slider.FixValue();

                    // The edited slider is found by reference among the component's sliders, so
                    // its index matches GetGrip and SetParameter; a slider not in that list is not
                    // written back.
                    var sliderList = widgetComponent.Sliders.Select(x => x.Slider).ToList();
                    int index = sliderList.IndexOf(slider);
                    if (index >= 0)
                    {
                        if (Owner is AngularWidgetComponent awc)
                        {
                            widgetComponent.SetParameter(index, awc.ToRadians((double)(slider.Value)), false);
                        }
                        else
                        {
                            widgetComponent.SetParameter(index, (double)slider.Value, false);
                        }
                        widgetComponent.GetGrip(index).UpdateGripLocation();
                        // Rhino views are redrawn so the moved grip appears right away.
                        Instances.ActiveRhinoDoc.Views.Redraw();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (Owner.Locked) return GH_ObjectResponse.Ignore;
            for (int i = 0; i < m_sliderBounds.Count; i++)
            {
                // Strips respond to double-clicks only at a canvas zoom of 0.9 or more.
                if (sender.Viewport.Zoom < 0.9) { continue;  }

                if (m_sliderBounds[i].Contains(e.CanvasLocation) && e.Button == MouseButtons.Left)
                {
                    // Holding Shift during a left double-click opens the component's slider popup
                    // instead of the inline text box.
                    if (Control.ModifierKeys.HasFlag(Keys.Shift))
                    {
                        widgetComponent.ShowSliderPopup(i);
                        return GH_ObjectResponse.Handled;
                    }
                    GH_NumberSlider slider = widgetComponent.GetSlider(i);
                    if (slider != null)
                    {
                        // The box opens filled with the slider's current grip text, and its result
                        // goes to TextInputHandler, which writes the typed value back to the
                        // component.
                        string text = slider.Slider.GripTextPure;
                        slider.Slider.TextInputHandlerDelegate = TextInputHandler;
                        // The canvas-to-control matrix places the box over the strip in control
                        // coordinates.
                        slider.Slider.ShowTextInputBox(sender, true, sender.Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl), text);
                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            // Double-clicks outside the strips are ignored rather than passed to the base handler.
            return GH_ObjectResponse.Ignore;
        }
    }
}
