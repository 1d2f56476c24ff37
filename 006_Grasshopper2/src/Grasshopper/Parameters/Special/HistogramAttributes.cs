/*
 * Draws a resizable canvas object that plots a bundle of histograms over a horizontal value range,
 * either as coloured bars or as one box plot per histogram. Draw lays out the inner frame, bar
 * area and label strip, then resolves the visible range into _domain before drawing labels, bars
 * or boxes, the reset button and the frame. Panning, zooming and the bar and box builders all read
 * those stored bounds and _domain, so they rely on a previous Draw. A custom range is kept as two
 * custom values on the owner, and if either value is absent the range comes from the histogram
 * limits. Clicking the small top-left button deletes the custom range.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

namespace Grasshopper.Parameters.Special
{
    public sealed class HistogramAttributes : ResizableAttributes<HistogramObject>, INestedNavigation, IParameterAttributes
    {
        /// <summary>
        /// Icon drawn inside the range reset button.
        /// </summary>
        private readonly IIcon _addIcon = AbstractIcon.FromName("AddComplexGrip");
        /// <summary>
        /// Visible value range, left then right; recomputed on each Draw and read by panning,
        /// zooming and the bar and box builders.
        /// </summary>
        private (double, double) _domain;

        public HistogramAttributes(HistogramObject owner) : base(owner, new SizeF(64.0f, 64.0f), new SizeF(10000.0f, 10000.0f))
        {
        }

        IParameter IParameterAttributes.Owner => Owner;

        /// <summary>
        /// Data to plot; when null, the bar and box plot areas show placeholder text.
        /// </summary>
        internal HistogramBundle Bundle { get; set; }

        public PointF Inlet => Bounds.MiddleLeft;

        public PointF Outlet => Bounds.MiddleRight;

        public bool HasInlet => true;

        public bool HasOutlet => true;

        /// <summary>
        /// Object bounds inset by 6 on each side; set during Draw and holding both the bar area and
        /// the label strip.
        /// </summary>
        private RectangleF HistogramBounds { get; set; }

        private RectangleF BarBounds { get; set; }

        private RectangleF LabelBounds { get; set; }

        /// <summary>
        /// A 12x12 square at the frame's top-left while both custom limits are stored, and an empty
        /// rectangle otherwise, so the reset button is only drawn for a custom range.
        /// </summary>
        private RectangleF ProjectionBounds
        {
            get
            {
                var bounds = HistogramBounds;
                if (double.IsNaN(X0) || double.IsNaN(X1))
                    return new RectangleF(bounds.TopLeft, SizeF.Empty);

                return new RectangleF(bounds.TopLeft, new SizeF(12, 12));
            }
        }

        public override bool ShowTooltipAt(PointF point)
        {
            if (ProjectionBounds.Contains(point))
            {
                // The documentation says you don't have to dispose the tooltip.
                Frame.Show(null, "Automatic Bounds", "Click here to scale the view to encompass the entire numeric range.", false, false);
                return true;
            }

            return base.ShowTooltipAt(point);
        }

        public override Response RespondToMouseDown(MouseEventArgs args)
        {
            if (args.Buttons == MouseButtons.Primary)
            {
                // Setting both limits to NaN deletes the stored values, so the next Draw falls
                // back to the automatic range.
                if (ProjectionBounds.Contains(args.Location))
                {
                    X0 = double.NaN;
                    X1 = double.NaN;
                    Invalidate();
                    return Response.Handled;
                }
            }
            
            return base.RespondToMouseDown(args);
        }

        #region INestedNavigation interface

        MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal | MotionType.PanVertical | MotionType.Zoom;
        RectangleF INestedNavigation.MotionBoundary => HistogramBounds;

        bool INestedNavigation.BeginPan(PointF from, out object state)
        {
            // The start domain is captured once, so each ContinuePan recomputes from it instead of
            // adding onto the current view.
            state = new[] {_domain.Item1, _domain.Item2};
            return true;
        }

        bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
        {
            if (state is double[] tuple)
            {
                var x0 = tuple[0];
                var x1 = tuple[1];

                // Converts the pixel offset into value units as a fraction of the frame width.
                // With width 200, dx 50 and domain 0..10 the shift is 2.5, so the view becomes
                // -2.5..7.5 and the data moves right with the drag.
                var translation = (dx / HistogramBounds.Width) * (x1 - x0);

                X0 = x0 - translation;
                X1 = x1 - translation;

                return true;
            }

            return false;
        }

        bool INestedNavigation.BeginZoom(PointF from, out object state)
        {
            state = new[] { _domain.Item1, _domain.Item2 };
            return true;
        }

        bool INestedNavigation.ContinueZoom(PointF from, float factor, object state)
        {
            if (state is double[] tuple)
            {
                var x0 = tuple[0];
                var x1 = tuple[1];

                // pt is the cursor's fractional position across the frame and ct the value under
                // it; ct stays fixed while the range scales around it.
                var pt = (from.X - HistogramBounds.Left) / HistogramBounds.Width;
                var ct = (1.0f - pt) * x0 + pt * x1;

                // Every 100 units of factor halve or double the range, so factor 100 gives 2^-1 =
                // 0.5.
                factor = (float)Math.Pow(2.0, 0.01 * -factor);

                // Example: start 0..100 with the cursor at pt 0.25 gives ct 25; at scale 0.5, X0 =
                // 25 - 12.5 = 12.5 and X1 = 25 + 37.5 = 62.5, and 25 stays under the cursor.
                X0 = ct - factor * (ct - x0);
                X1 = ct - factor * (ct - x1);

                return true;
            }
            return false;
        }

        #endregion

        #region persistence

        /// <summary>
        /// Stored left limit, NaN when nothing is stored. The setter deletes the value instead of
        /// storing it when it is NaN, infinite or beyond ±1e8, which puts the view back into
        /// automatic mode.
        /// </summary>
        private double X0
        {
            get => Owner.CustomValues.Get(nameof(X0), double.NaN);
            set
            {
                if (double.IsNaN(value) || double.IsInfinity(value) || value < -100000000 || value > 100000000)
                    Owner.CustomValues.Delete(nameof(X0));
                else
                    Owner.CustomValues.Set(nameof(X0), value);
            }
        }

        /// <summary>
        /// Stored right limit, with the same rules as X0. The two limits are written separately,
        /// but if either one is missing both are ignored.
        /// </summary>
        private double X1
        {
            get => Owner.CustomValues.Get(nameof(X1), double.NaN);
            set
            {
                if (double.IsNaN(value) || double.IsInfinity(value) || value < -100000000 || value > 100000000)
                    Owner.CustomValues.Delete(nameof(X1));
                else
                    Owner.CustomValues.Set(nameof(X1), value);
            }
        }

        #endregion

        /// <summary>
        /// Uses the stored limits when both exist. Otherwise it takes the first state's histogram
        /// limits, which the bundle requires every histogram to share, or 0..10 when there is no
        /// data. Example: limits 0..10 padded by 1% become -0.1..10.1.
        /// </summary>
        private (double, double) ResolveVisibleDomain()
        {
            var x0 = X0;
            var x1 = X1;

            if (double.IsNaN(x0) || double.IsNaN(x1))
            {
                x0 = 0;
                x1= 10;

                var bundle = Bundle;
                if (bundle?.States.IsNullOrEmpty() == false)
                {
                    x0 = bundle.States[0].Histogram.LowerLimit;
                    x1 = bundle.States[0].Histogram.UpperLimit;
                }

                // Add a 1% pad around the limits to make boundary elements stand out more visibly.
                var pad = 0.01 * (x1 - x0);
                x0 -= pad;
                x1 += pad;
            }

            return (x0, x1);
        }

        protected override void Draw(Context context, Skin skin, Capsule capsule)
        {
            var shade = skin.Shades[Owner];

            // Sort our areas out in a way that matches what the base attributes will do; it's easier this way.
            HistogramBounds = capsule.Slab.Apex.AdjustSides(-6.0f);

            // Adding the plug zone item adds an arm's-end plug as we did all those years ago.
            capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
            capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

            // Draw the standard plug area and stadium.
            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);

            // Split the outer bounds of the histogram into two parts.
            HistogramBounds.SplitVertical(HistogramBounds.Bottom - 16.0f, out var histogramBounds, out var labelBounds);
            // The bar area keeps everything except the bottom 16 units, which become the label
            // strip for the number line.
            BarBounds = histogramBounds;
            LabelBounds = labelBounds;

            // Must be resolved before the label, bar and box drawing below, because they all map
            // values through _domain.
            _domain = ResolveVisibleDomain();
            if (double.IsNaN(_domain.Item1) || double.IsNaN(_domain.Item2))
                // Special case.
                context.Graphics.DrawTextInFrame(skin.Shape.FontWord.ToEtoFont(), shade.Text, "No Histogram Data", HistogramBounds, TextAlignment.Center);
            else
            {
                DrawLabels(context, shade);
                // Box plot style draws one row per state; every other style goes through the
                // bundle's bar builder.
                if (Owner.Style == HistogramStyle.BoxPlot)
                    DrawBoxPlot(context, skin, shade);
                else
                    DrawHistograms(context, skin, shade);
            }

            // Drawn after the content so the button and the frame sit on top of it.
            DrawProjectionButton(context, shade);
            DrawFrame(context, shade);
        }


        /// <summary>
        /// Draws a ticked number line along the top of the label strip for the visible domain, then
        /// extends each tick as a faint vertical line up through the bar area.
        /// </summary>
        private void DrawLabels(Context context, Shade shade)
        {
            var bounds = LabelBounds;
            if (bounds.IsEmpty)
                return;

            var rail = new LineF(bounds.TopLeft, bounds.TopRight);
            var min = (decimal)_domain.Item1;
            var max = (decimal)_domain.Item2;

            var font = StandardFonts.Sans(FontSize.Small);

            // The first tick and label settings use the text colour at half opacity; the second
            // ones use it at full opacity.
            var properties = new Numberline.Properties(16.0f, font.Family, Numberline.TickShape.Below, Numberline.LabelPlace.Below,
                new Numberline.TickProperties(2.0f, 1.0f, shade.Text.WithA(0.5f)),
                new Numberline.TickProperties(2.0f, 1.0f, shade.Text),
                new Numberline.LabelProperties(font.Size, shade.Text.WithA(0.5f)),
                new Numberline.LabelProperties(font.Size, shade.Text));

            var layout = Numberline.TickLayout.Create(rail, min, max, properties);

            // Clip drawing here first to the histogram bounds.
            // This part of the drawing is just ticks and text.
            context.Graphics.SetClip(LabelBounds);
            layout.Draw(context.Graphics, null, null, null);
            context.Graphics.ResetClip();

            // Now draw the separation lines across the bars we drew before.
            for (var i = 0; i < layout.TickCount; i++)
            {
                var tick = layout[i];
                var x = tick.TickBox.MiddleX;
                var colour = tick.TickColour;

                // Grid lines take 30% of the tick's own alpha, so half-opacity ticks give even
                // fainter lines.
                context.Graphics.DrawLine(colour.WithA(colour.A * 0.3f), x, BarBounds.Bottom, x, BarBounds.Top);
            }

            // Finally, we draw the rail.
            context.Graphics.DrawLine(shade.Edge, bounds.TopLeft, bounds.TopRight);
        }

        private void DrawHistograms(Context context, Skin skin, Shade shade)
        {
            var bounds = BarBounds;
            if (bounds.IsEmpty)
                return;



            var bundle = Bundle;
            if (bundle == null)
                context.Graphics.DrawTextInFrame(skin.Shape.FontWord.ToEtoFont(), shade.Text, "No Histogram Data", bounds, TextAlignment.Center);
            else
            {
                // Outlines are drawn in a first pass and fills in a second, both clipped to the
                // bar area so bars cut by the visible range end at the frame edge.
                var rectangles = CreateSegments(bundle, bounds);

                context.Graphics.SetClip(bounds);
                for (var i = 0; i < rectangles.Length; i++)
                    context.Graphics.DrawRectangle(rectangles[i].Item4.Darken(0.4f), rectangles[i].Item1);
                for (var i = 0; i < rectangles.Length; i++)
                    context.Graphics.FillRectangle(rectangles[i].Item4, rectangles[i].Item1);
                context.Graphics.ResetClip();
            }
        }

        /// <summary>
        /// Create the collections of rectangles to draw for each histogram bar.
        /// </summary>
        /// <remarks>
        /// The result is a collection of bars, each consisting of collections of rectangles, lowest first.
        /// Clipping ignores outliers outside the frame.
        /// </remarks>
        private (RectangleF, int, int, Color)[] CreateSegments(HistogramBundle bundle, RectangleF frame)
        {
            var style = Owner.Style;

            var bars = bundle.Bars(style);
            if (bars.IsNullOrEmpty())
                return new (RectangleF, int, int, Color)[0];

            var lower = _domain.Item1;
            var upper = _domain.Item2;

            var oneOverRange = 1.0 / (upper - lower);

            // Maps a value linearly onto an x coordinate across the frame, with the left domain
            // limit at frame.X and the right one at the right edge.
            float X(double x)
            {
                x = (x - lower) * oneOverRange;
                x = frame.X + x * frame.Width;
                return (float)x;
            }

            // Counts scale against the tallest stack in stacked style and the tallest single bar
            // otherwise, so the highest bar just reaches the top. Example: HighestBar 20, count 5,
            // frame bottom 100 and height 80 give y = 80.
            float Y(int y)
            {
                var r = (float)y / (float)(style == HistogramStyle.Stacked ? bundle.HighestStack : bundle.HighestBar);
                r = frame.Bottom - r * frame.Height;
                return r;
            }

            var result = new System.Collections.Generic.List<(RectangleF, int, int, Color)>(bars.Length * 3);
            foreach (var bar in bars)
            {
                var left = X(bar.Lower);
                var right = X(bar.Upper);
                // Stops at the first bar that starts past the right edge, which assumes bars come
                // in ascending order along the axis; bars that end before the left edge are
                // skipped.
                if (left > frame.Right)
                    break;
                if (right < frame.Left)
                    continue;

                // Each segment spans from the previous segment's height up to its own, so
                // lowest-first segments tile the bar from the bottom up without overlapping.
                var top = 0;
                for (var j = 0; j < bar.Segments.Length; j++)
                {
                    var segment = bar.Segments[j];
                    var botX = Y(segment.Y);
                    var topY = Y(top);
                    
                    var rect = RectangleF.FromSides(left, botX, right, topY);

                    top = segment.Y;

                    // Each entry holds the rectangle, the segment's histogram index, the bar index
                    // and the colour.
                    result.Add((rect, segment.H, bar.Index, segment.C));
                }
            }

            return result.ToArray();
        }

        private void DrawBoxPlot(Context context, Skin skin, Shade shade)
        {
            var bounds = BarBounds;
            if (bounds.IsEmpty)
                return;

            var bundle = Bundle;
            if (bundle == null)
                context.Graphics.DrawTextInFrame(skin.Shape.FontWord.ToEtoFont(), shade.Text, "No Box Plot Data", bounds, TextAlignment.Center);
            else
            {
                // Each target colour is expanded into three, the background, the box edge, and the fill colour.
                var boxes = CreateBoxes(bundle, bounds);

                context.Graphics.SetClip(bounds);
                foreach (var box in boxes)
                {
                    // Boxes lying wholly left or right of the frame are skipped; the clip trims
                    // boxes that are partly visible.
                    if (box.Item3.Right < bounds.Left)
                        continue;
                    if (box.Item1.Left > bounds.Right)
                        continue;

                    var fillTL = box.Item6.Lighten(0.3f);
                    var fillBR = box.Item6.Darken(0.3f);

                    var edge = fillBR;

           

                    using (var pen = new Pen(edge, 1.0f))
                    using (var thick = new Pen(edge, 2.0f))
                    using (var midPen = new Pen(edge, 1.0f))
                    {
                        thick.LineCap = PenLineCap.Round;
                        midPen.LineCap = PenLineCap.Round;
                        midPen.SetDash(new float[] { 2.0f, 2.0f });

                        // Splits the Q1-to-Q3 box at the median x into two halves, filled slightly
                        // lighter and slightly darker.
                        box.Item2.SplitHorizontal(box.Item4, out var hi, out var lo);

                        context.Graphics.FillRectangle(fillTL.Lighten(0.05f), hi);
                        context.Graphics.FillRectangle(fillTL.Darken(0.05f), lo);

                        context.Graphics.DrawRectangle(pen, box.Item2);

                        // Thick vertical caps at the minimum and maximum, each with a horizontal
                        // whisker at mid height.
                        context.Graphics.DrawLine(thick, box.Item1.TopLeft, box.Item1.BottomLeft);
                        context.Graphics.DrawLine(thick, box.Item1.MiddleLeft, box.Item1.MiddleRight);

                        context.Graphics.DrawLine(thick, box.Item3.TopRight, box.Item3.BottomRight);
                        context.Graphics.DrawLine(thick, box.Item3.MiddleLeft, box.Item3.MiddleRight);

                        // Dashed median line; the triangles after it mark the mean on the box's
                        // bottom and top edges.
                        context.Graphics.DrawLine(midPen, box.Item4, box.Item2.Top, box.Item4, box.Item2.Bottom);

                        // Mean detent.
                        context.Graphics.FillPolygon(edge,
                            new PointF(box.Item5, box.Item2.Bottom - 3.0f),
                            new PointF(box.Item5 + 3.0f, box.Item2.Bottom),
                            new PointF(box.Item5 - 3.0f, box.Item2.Bottom));

                        // Mean detent.
                        context.Graphics.FillPolygon(edge,
                            new PointF(box.Item5, box.Item2.Top + 3.0f),
                            new PointF(box.Item5 + 3.0f, box.Item2.Top),
                            new PointF(box.Item5 - 3.0f, box.Item2.Top));
                    }
                }
                context.Graphics.ResetClip();
            }
        }

        /// <summary>
        /// Gives each state an equal horizontal band of the frame, in state order from top to
        /// bottom, inset by 1 when the band is under 16 units tall and by 2 otherwise. Example:
        /// height 60 with three states gives 20-unit bands inset by 2. Each entry holds the
        /// minimum-to-Q1 whisker, the Q1-to-Q3 box, the Q3-to-maximum whisker, the median x, the
        /// mean x and the colour.
        /// </summary>
        private (RectangleF, RectangleF, RectangleF, float, float, Color)[] CreateBoxes(HistogramBundle bundle, RectangleF frame)
        {
            var lower = _domain.Item1;
            var upper = _domain.Item2;

            var oneOverRange = 1.0 / (upper - lower);

            float X(double x)
            {
                x = (x - lower) * oneOverRange;
                x = frame.X + x * frame.Width;
                return (float)x;
            }

            var result = new (RectangleF, RectangleF, RectangleF, float, float, Color)[bundle.States.Length];
            for (var i = 0; i < result.Length; i++)
            {
                var tB = (int)frame.PointAt(0.0f, (i + 0.0f) / result.Length).Y;
                var bB = (int)frame.PointAt(0.0f, (i + 1.0f) / result.Length).Y;
                if (bB - tB < 16)
                {
                    tB += 1;
                    bB -= 1;
                }
                else
                {
                    tB += 2;
                    bB -= 2;
                }

                var histo = bundle.States[i].Histogram;

                var min = X(histo.Minimum);
                var q1 = X(histo.Q1);
                var q3 = X(histo.Q3);
                var max = X(histo.Maximum);

                var left = RectangleF.FromSides(min, tB, q1, bB);
                var mid = RectangleF.FromSides(q1, tB, q3, bB);
                var right = RectangleF.FromSides(q3, tB, max, bB);
                result[i] = (left, mid, right, X(histo.Median), X(histo.Mean), bundle.States[i].Colour);
            }
            return result;
        }

        private void DrawFrame(Context context, Shade shade)
        {
            context.Graphics.DrawRectangle(shade.Edge, HistogramBounds);
        }

        /// <summary>
        /// Draw the projection button.
        /// </summary>
        /// <see cref="ProjectionAttributes.DrawPlusButton(Context, PointF, Skin, Shade)"/>
        private void DrawProjectionButton(Context context, Shade shade)
        {
            // Fills a tab shape at the frame corner in the edge colour and draws the add icon over
            // it; nothing is drawn while the range is automatic.
            var bounds = ProjectionBounds;
            if (bounds.IsEmpty)
                return;

            using (var path = new GraphicsPath())
            {
                path.AddArcUpperLeft(bounds.Right(), 3.0f);
                path.AddArcLowerRight(bounds, 2.0f, flipCorner: true);
                path.AddArcUpperLeft(bounds.Down(), 3.0f);
                path.AddLine(path.CurrentPoint, bounds.TopLeft);
                path.CloseFigure();

                context.Graphics.FillPath(shade.Edge, path);
            }

            var iconContext = new IconContext(context, ProjectionBounds, shade.Edge);
            _addIcon.Draw(iconContext);
        }
    }
}
