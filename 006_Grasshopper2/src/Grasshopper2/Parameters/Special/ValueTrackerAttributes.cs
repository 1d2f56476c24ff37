using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using System;
using System.Collections.Generic;
using DrawColor = Eto.Drawing.Color;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Parameters.Special
{
    // Paints the value-tracker's chart into the component's central box. The chart body occupies the
    // box inset by a small padding, with a Y grip on its left edge and a resize grip in its bottom-right
    // corner. The chart paints directly in DrawContent and schedules its own redraw every pass;
    // interaction runs through event hooks (MouseDownHook / MouseDragHook / MouseUpHook).
    public sealed partial class ValueTrackerAttributes : ComponentAttributes, ICursorAwareAttributes
    {
        private enum Drag
        {
            None,
            Resize,
            YAxis
        }

        private const string SizeKey = "VT.Size";
        private const double RefreshMs = 25d;
        private const float TagCorner = 3f;
        private const float GraphPadding = 6f;
        private const float ResizeHandle = 14f;
        private const float GripSize = 14f;
        private const float DragScalePixels = 150f;
        private const double ShrinkSeconds = 0.2;

        // The span actually drawn on the last pass, and the drag state of the current gesture.
        private double _shownMin;
        private double _shownMax;
        private Drag _drag;
        private PointF _down;
        private SizeF _startSize;
        private PointF _startCorner;
        private double _startMin;
        private double _startMax;
        private CustomValueAction _undoCustom;
        private PivotAction _undoPivot;
        private bool _dragMoved;

        public ValueTrackerAttributes(ValueTrackerObject owner)
            : base(owner)
        {
            Owner = owner;
            // Catch presses / drags / the final release ourselves rather than leaving them to the host,
            // so dragging the box, a trace or the Y-grip cannot also drag the component on the canvas.
            Responder.MouseDownHook += MouseDownHook;
            Responder.MouseDragHook += MouseDragHook;
            Responder.MouseUpHook += MouseUpHook;
        }

        public ValueTrackerObject Owner { get; }

        /// <summary>The user-set chart size, kept in the component's custom values so it round-trips
        /// with the rest of the object. Reading falls back to the default when the component has none
        /// saved; an empty size is never stored.</summary>
        private SizeF StoredSize
        {
            get => Owner.CustomValues.Get(SizeKey, DefaultSize);
            set
            {
                // Ignoring an empty size keeps a degenerate value from replacing a saved size.
                if (!value.IsEmpty)
                    Owner.CustomValues.Set(SizeKey, value);
            }
        }

        // Lay the box out at the stored size (240x120 by default), never smaller than the minimum,
        // centred on the node's pivot.
        protected override void LayoutCentralBox(Font font)
        {
            int inputCount = Owner.Parameters.InputCount;
            int outputCount = Owner.Parameters.OutputCount;

            SizeF size = SizeF.Max(MinimumSize, StoredSize);

            // Grow the box vertically to hold whichever side is longer: the box must be at least tall
            // enough for the input column and for the output column.
            float stackedHeight = 20 * Math.Max(inputCount, outputCount);
            float height = Math.Max(size.Height, stackedHeight);
            float width = size.Width;

            // Keep the box anchored on the pivot, so it expands about its centre rather than running
            // off to one side.
            Point pivot = Pivot.ToPoint();
            // The corner is floored to whole pixels so the box edges stay crisp.
            float left = (float)Math.Floor(pivot.X - width / 2f);
            float top = (float)Math.Floor(pivot.Y - height / 2f);
            CentralBox = new RectangleF(left, top, width, height);

            // ContentBox is a fixed 24x24 square at the centre, whatever size the chart is.
            ContentBox = RectangleF.FromCenter(CentralBox.Center, new SizeF(24f, 24f));
        }

        // The chart's graph area: the central box inset by the graph padding.
        private RectangleF GraphBounds => CentralBox.AdjustSides(-GraphPadding);

        // ---- Rendering --------------------------------------------------------------

        protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            RectangleF frame = GraphBounds;

            // Fill the plot area with the component's apex colour, then clip to it before laying down
            // the grids and traces, so nothing bleeds outside.
            context.Graphics.FillRectangle(shade.Apex, frame);
            context.Graphics.SetClip(frame);
            DrawScope(context, frame, shade);
            context.Graphics.ResetClip();

            // Shade the graph's edges so it reads as recessed.
            context.Graphics.DrawInsideShadow(frame, ShadowEdge.Interior, ShadowSize.Medium);

            // Stroke the plot area's own border on top of the shadow, using the edge pen for this shade.
            context.Graphics.DrawRectangle(shade.EdgePen, frame);

            // The current-time markers, drawn over the plot when enabled.
            if (Owner.ShowTimeMarker)
            {
                long nowTicks = DateTime.UtcNow.Ticks;
                long t0live = nowTicks - (long)(Owner.PeriodSeconds * TimeSpan.TicksPerSecond);
                DrawTimeMarker(context, frame, t0live, nowTicks, shade);
            }

            // Y grip on the left edge and the resize handle in the bottom-right corner. The "Y" label
            // dims while the Y axis is locked.
            DrawYGrip(context, shade, YGripBox(frame), Owner.LockY);
            DrawResizeHandle(context, shade, frame);

            // Repaint again shortly, so the chart keeps scrolling with time.
            context.Control?.ScheduleRedraw(TimeSpan.FromMilliseconds(RefreshMs));
        }

        // The scope: value grid, time grid and traces. The value axis is either the fixed domain or a
        // fit of the visible data (0..1 when the window holds nothing), widened to +/-1 around its
        // middle when it has no extent.
        //
        // The auto-scaled axis eases rather than jumping: the domain GROWS immediately (jumping short of
        // a new extreme would clip the trace) and relaxes back toward the fit with a 0.2 s time constant.
        private void DrawScope(Context context, RectangleF frame, Shade shade)
        {
            // The snapshot is taken once per paint, so the range fit and the traces are drawn from
            // the same data.
            ValueTrackerObject.TrackData[] tracks = Owner.Snapshot();

            // The window is the last PeriodSeconds of wall-clock time.
            bool anyPoints = false;
            foreach (ValueTrackerObject.TrackData track in tracks)
            {
                anyPoints |= track.Points.Length > 0;
            }

            long nowTicks = DateTime.UtcNow.Ticks;
            // Both the window and the easing clock use UTC ticks, so local clock changes do not
            // shift the scroll.
            long t0 = nowTicks - (long)(Owner.PeriodSeconds * TimeSpan.TicksPerSecond);

            double v0, v1;
            if (!Owner.AutoDomain)
            {
                v0 = Owner.DomainMinimum;
                v1 = Owner.DomainMaximum;
            }
            else if (!VisibleRange(tracks, t0, nowTicks, out v0, out v1))
            {
                // No data in the window.
                v0 = 0.0;
                v1 = 1.0;
            }

            if (v0 >= v1)
            {
                // No variance (a flat line, or a zero-width fixed domain): widen around the middle.
                double mid = 0.5 * (v0 + v1);
                // For example, a flat trace at 3 becomes 2..4, and a fixed domain of 5..5 becomes
                // 4..6. An inverted fixed domain (min above max) is also recentred here.
                v0 = mid - 1.0;
                v1 = mid + 1.0;
            }
            if (Owner.AutoDomain)
            {
                // Breathing room above the peak and below the minimum, so a trace sits a margin inside
                // the axis rather than on top of it.
                double margin = 0.05 * (v1 - v0);
                v0 -= margin;
                v1 += margin;
            }
            // NaN/Infinity samples would poison the transform; fall back to a sane range.
            if (double.IsNaN(v0) || double.IsNaN(v1) || double.IsInfinity(v0) || double.IsInfinity(v1) || v0 >= v1)
            {
                v0 = 0.0;
                v1 = 1.0;
            }
            if (Owner.AutoDomain)
                EaseDomain(nowTicks, ref v0, ref v1);
            else
                _easedTicks = 0;
            // Record what was actually drawn (after easing and fallback), so a Y drag starts from it.
            _shownMin = v0;
            _shownMax = v1;

            DrawValueGrid(context, frame, v0, v1);
            DrawTimeGrid(context, frame, t0, nowTicks);

            if (anyPoints)
            {
                DrawTraces(context, frame, tracks, t0, nowTicks, v0, v1);
            }
        }

        // Easing state for the auto-scaled value axis: the span actually drawn last pass, and when
        // that pass happened. Always touched on the UI thread.
        private long _easedTicks;
        private double _easedMin, _easedMax;

        // Eases the drawn axis toward the target fit: it expands at once when the fit demands, and
        // relaxes with a 0.2 s time constant otherwise. The elapsed time is measured in ticks since the
        // last pass, so the decay keeps its real-time rate even when paints arrive slowly.
        private void EaseDomain(long nowTicks, ref double v0, ref double v1)
        {
            // Zero marks "no eased span yet". DrawScope writes it whenever the domain is fixed, so
            // switching back to auto starts from the fresh fit rather than easing from a stale
            // span.
            if (_easedTicks == 0)
            {
                // First pass after a reset or a manual domain: take the target as-is.
                _easedMin = v0;
                _easedMax = v1;
                _easedTicks = nowTicks;
                return;
            }

            double dt = (nowTicks - _easedTicks) / (double)TimeSpan.TicksPerSecond;
            _easedTicks = nowTicks;
            // A zero or negative interval (clock stepped back, or two paints in the same tick)
            // leaves the span where it was instead of producing a negative or undefined factor.
            double relax = dt > 0 ? 1.0 - Math.Exp(-dt / ShrinkSeconds) : 0.0;
            // Growth is immediate and shrinking is eased. For example, with _easedMax 10, a target
            // of 6 and 25 ms elapsed, relax is 1 - e^-0.125, about 0.118, so the top moves to
            // about 9.53.
            _easedMin = v0 < _easedMin ? v0 : _easedMin + (v0 - _easedMin) * relax;
            _easedMax = v1 > _easedMax ? v1 : _easedMax + (v1 - _easedMax) * relax;
            v0 = _easedMin;
            v1 = _easedMax;
        }

        // The min/max across the tracks within the window - interpolating each trace's value at the
        // window's left edge from the last point before it. False when the window holds no points.
        private static bool VisibleRange(ValueTrackerObject.TrackData[] tracks, long t0, long t1, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;

            foreach (ValueTrackerObject.TrackData track in tracks)
            {
                long prevTicks = 0;
                double prevValue = 0;
                bool hadPoint = false;
                bool inWindow = false;
                foreach (ValueTrackerObject.Point point in track.Points)
                {
                    double v = point.Value;
                    if (double.IsNaN(v))
                    {
                        // Dropping the remembered pre-window point here means a NaN gap before the
                        // window keeps a stale value from widening the range.
                        hadPoint = false; // a break: nothing to interpolate from
                        continue;
                    }
                    // Points are taken to be in time order. Everything after the first point past
                    // t1 is skipped, so in-window points stored out of order would be ignored.
                    if (point.Ticks > t1)
                    {
                        break;
                    }

                    if (point.Ticks < t0)
                    {
                        // Remember the latest pre-window point.
                        prevTicks = point.Ticks;
                        prevValue = v;
                        hadPoint = true;
                        continue;
                    }

                    if (hadPoint)
                    {
                        // First in-window point: interpolate the value at t0 from the pre-window point.
                        double span = point.Ticks - prevTicks;
                        // When the pre-window point and the in-window point share a tick, the span
                        // is zero, and the pre-window value is used directly instead of dividing
                        // by zero.
                        double frac = span > 0 ? (t0 - prevTicks) / span : 0.0;
                        Include(prevValue + frac * (v - prevValue), ref min, ref max);
                        hadPoint = false; // consumed
                    }

                    Include(v, ref min, ref max);
                    inWindow = true;
                }

                // A trace with no points inside the window still counts its last value before it.
                if (!inWindow && hadPoint)
                {
                    Include(prevValue, ref min, ref max);
                }
            }

            // This is false only when no value was included for any track.
            return min <= max;
        }

        private static void Include(double value, ref double min, ref double max)
        {
            if (value < min) min = value;
            if (value > max) max = value;
        }

        // Horizontal value lines at a "nice" step of about a fifth of the range, optionally labelled,
        // plus a stronger zero baseline when the range straddles zero.
        private void DrawValueGrid(Context context, RectangleF frame, double v0, double v1)
        {
            double range = v1 - v0;
            // For example, a range of 0..10 asks for 2, which gives a step of 2 and lines at 0, 2,
            // 4, 6, 8 and 10.
            double step = NiceStep(range / 5.0);
            if (step <= 0.0)
            {
                return;
            }

            Font gridFont = StandardFonts.Sans(FontSize.Small);
            DrawColor label = new(0.5f, 0.5f, 0.5f, 0.95f);
            bool showValues = Owner.ShowValues;

            using (Pen gridPen = new(new DrawColor(0.5f, 0.5f, 0.5f, 0.22f), 1f))
            {
                // Starting at the first multiple of step at or above v0 keeps the lines on round
                // values, for example 2, 4, 6 rather than 1.3, 3.3. Floating-point accumulation
                // can drop the final line when it falls exactly on v1.
                for (double value = Math.Ceiling(v0 / step) * step; value <= v1; value += step)
                {
                    float y = frame.Bottom - (float)((value - v0) / range) * frame.Height;
                    context.Graphics.DrawLine(gridPen, new PointF(frame.Left, y), new PointF(frame.Right, y));
                    if (showValues)
                        context.Graphics.DrawAnchoredText(gridFont, label, value.ToString("0.###"),
                            TextAnchor.LowerLeft, new PointF(frame.Left + 2f, y - 1f));
                }
            }

            if (v0 < 0.0 && v1 > 0.0)
            {
                // Without this check, the baseline would be drawn on the frame edge whenever the
                // range stops at zero.
                float zeroY = frame.Bottom - (float)((0.0 - v0) / range) * frame.Height;
                using (Pen zeroPen = new(new DrawColor(0.25f, 0.25f, 0.25f, 0.75f), 1f))
                {
                    context.Graphics.DrawLine(zeroPen, new PointF(frame.Left, zeroY), new PointF(frame.Right, zeroY));
                }
            }
        }

        // Vertical lines at tenths of a period around the latest period boundary (measured in UTC),
        // textless.
        private void DrawTimeGrid(Context context, RectangleF frame, long t0, long t1)
        {
            long period = (long)(Owner.PeriodSeconds * TimeSpan.TicksPerSecond);
            if (period <= 0)
            {
                return;
            }

            long firstLine = LatestBoundary(t1, period);
            double span = t1 - t0;
            using (Pen gridPen = new(new DrawColor(0.5f, 0.5f, 0.5f, 0.16f), 1f))
            {
                for (int i = -10; i <= 10; i++)
                {
                    // This covers a full period either side of the latest boundary. The loop steps
                    // through tenths, so a window one period long always has its grid lines on
                    // offer; lines outside t0..t1 are skipped.
                    long time = firstLine + (long)(0.1 * i * period);
                    if (time < t0 || time > t1)
                    {
                        continue;
                    }

                    float x = frame.Left + (float)((time - t0) / span) * frame.Width;
                    context.Graphics.DrawLine(gridPen, new PointF(x, frame.Top), new PointF(x, frame.Bottom));
                }
            }
        }

        // The time markers: lines on the latest period boundary and the ones a period either side, each
        // tagged with its local clock time.
        private void DrawTimeMarker(Context context, RectangleF frame, long t0, long t1, Shade shade)
        {
            long period = (long)(Owner.PeriodSeconds * TimeSpan.TicksPerSecond);
            if (period <= 0)
            {
                return;
            }

            double span = t1 - t0;
            if (span <= 0.0)
            {
                return;
            }

            long marker = LatestBoundary(t1, period);
            // The marker at i = 1 lies one period after the latest boundary, which is past t1.
            // Without the clip its line would be drawn outside the plot to the right.
            context.Graphics.SetClip(frame); // the next boundary lies past t1
            using (Pen timePen = new(MarkerColour, 1f))
            {
                for (int i = -1; i <= 1; i++)
                {
                    long time = marker + i * period;
                    float x = frame.Left + (float)((time - t0) / span) * frame.Width;
                    context.Graphics.DrawLine(timePen, new PointF(x, frame.Top), new PointF(x, frame.Bottom));

                    // The boundaries are aligned in UTC but labelled in local time, so the labels
                    // can show local minutes that are not round.
                    string timeText = new DateTime(time, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    DrawTag(context, frame, x, timeText, shade);
                }
            }
            context.Graphics.ResetClip();
        }

        // The marker's time on a small rounded pill at the bottom of the plot, skipped when the marker
        // has scrolled off. Mono so the ticking digits don't jitter; the pill is filled with the marker
        // colour and the text is drawn in the node's apex colour.
        private void DrawTag(Context context, RectangleF frame, float markerX, string text, Shade shade)
        {
            const float padX = 5f, padY = 2f, corner = 3f;
            Font font = StandardFonts.Mono(FontSize.Small);
            SizeF size = font.MeasureString(text);
            float tw = size.Width + 2f * padX;
            float th = size.Height + 2f * padY;

            // Skip the tag when the pill would lie wholly outside the plot.
            if (markerX + tw * 0.5f < frame.Left || markerX - tw * 0.5f > frame.Right)
            {
                return;
            }

            RectangleF pill = new RectangleF(markerX - tw * 0.5f, frame.Bottom - th - 3f, tw, th);
            using (GraphicsPath path = pill.ToRoundedRectangle(corner))
            {
                context.Graphics.FillPath(MarkerColour, path);
            }
            context.Graphics.DrawAnchoredText(font, shade.Apex, text, TextAnchor.CentreLeft, new PointF(pill.Left + padX, pill.Top + th * 0.5f));
        }

        // Every connected run of each trace; a NaN value breaks a run. The polylines are built once per
        // frame and shared by the gradient fills and the strokes.
        private void DrawTraces(Context context, RectangleF frame, ValueTrackerObject.TrackData[] tracks, long t0, long t1, double v0, double v1)
        {
            double span = t1 - t0;
            double range = v1 - v0;
            if (span <= 0 || range <= 0)
            {
                return;
            }
            bool fill = Owner.ShowGradientFill;
            List<TraceGeometry> traces = new(tracks.Length);
            // Reused across traces and runs: FlushRun copies each finished run out via ToArray, so the
            // scratch list can be cleared and refilled rather than reallocated per trace.
            List<PointF> current = new List<PointF>();
            foreach (ValueTrackerObject.TrackData track in tracks)
            {
                ValueTrackerObject.Point[] points = track.Points;
                if (points.Length == 0)
                {
                    continue;
                }

                // runs is allocated fresh for each trace because TraceGeometry keeps it after the
                // loop. Only current is shared.
                List<PointF[]> runs = new(1);
                current.Clear();
                double prevValue = double.NaN;

                foreach (ValueTrackerObject.Point point in points)
                {
                    double value = point.Value;
                    if (double.IsNaN(value))
                    {
                        // A break: end the current run.
                        FlushRun(current, runs);
                        prevValue = double.NaN;
                        continue;
                    }
                    // x is not clamped. Points older than t0 are placed left of the frame, so a
                    // run enters from the left edge and the clip trims it.
                    float x = (float)(frame.Left + (point.Ticks - t0) / span * frame.Width);
                    float y = (float)(frame.Bottom - (value - v0) / range * frame.Height);
                    current.Add(new PointF(x, y));
                    prevValue = value;
                }

                // Hold the trace's last value flat out to the window's right edge.
                if (!double.IsNaN(prevValue))
                {
                    float y = (float)(frame.Bottom - (prevValue - v0) / range * frame.Height);
                    current.Add(new PointF(frame.Right, y));
                }

                FlushRun(current, runs);
                if (runs.Count == 0)
                {
                    continue;
                }

                // Gradient fill starts at the trace's peak.
                float yTop = fill ? GradientTop(points, frame, v0, range) : frame.Top;

                traces.Add(new TraceGeometry(track.ColourIndex, yTop, runs));
            }

            if (fill)
            {
                foreach (TraceGeometry trace in traces)
                {
                    using (Brush brush = MakeFillBrush(TrackFillColour(trace.ColourIndex), trace.YTop, frame))
                    {
                        foreach (PointF[] run in trace.Runs)
                        {
                            FillBeneath(context, brush, run, frame);
                        }
                    }
                }
            }

            foreach (TraceGeometry trace in traces)
            {
                using (Pen pen = new(TrackColour(trace.ColourIndex), 2f) { LineJoin = PenLineJoin.Round })
                {
                    foreach (PointF[] run in trace.Runs)
                    {
                        StrokeRun(context, pen, run);
                    }
                }
            }
        }

        private static void FlushRun(List<PointF> run, List<PointF[]> runs)
        {
            if (run.Count > 0)
            {
                runs.Add(run.ToArray());
            }
            run.Clear();
        }

        // The trace's peak at graph height: the top of its gradient fill. Clamped to the frame, so the
        // gradient never starts above or below the plot area.
        private static float GradientTop(ValueTrackerObject.Point[] pts, RectangleF frame, double v0, double vspan)
        {
            double max = double.NegativeInfinity;
            foreach (ValueTrackerObject.Point p in pts)
            {
                if (!double.IsNaN(p.Value) && p.Value > max)
                {
                    max = p.Value;
                }
            }

            // Infinity here means the trace has only NaN values. An infinite sample would also
            // land here.
            if (double.IsInfinity(max))
            {
                return frame.Top;
            }

            float yTop = (float)(frame.Bottom - (max - v0) / vspan * frame.Height);
            // At most one pixel above the bottom edge, so the gradient keeps a non-zero height.
            return Math.Max(frame.Top, Math.Min(yTop, frame.Bottom - 1f));
        }

        // Colour and shade by index: distinct families first, then the same families again in the next
        // shade, until the last shade is reached.
        private static OpenColor.Family TrackFamily(int index)
        {
            int count = TrackFamilies.Length;
            // The double modulo keeps negative indices inside the table. For example, with 12
            // families, -1 maps to 11.
            return TrackFamilies[(index % count + count) % count];
        }

        /// <summary>
        /// For example, with 12 families, indices 0..11 use shade 8, 12..23 use shade 5, and every
        /// index from 24 up stays on shade 3. Negative indices use the first shade.
        /// </summary>
        private static int ShadeCycle(int index) => Math.Min(Math.Max(0, index) / TrackFamilies.Length, LineShades.Length - 1);

        private static DrawColor TrackColour(int index) => OpenColor.Create(TrackFamily(index), LineShades[ShadeCycle(index)]);

        // The gradient's colour: the same family in a lighter shade.
        private static DrawColor TrackFillColour(int index) => OpenColor.Create(TrackFamily(index), FillShades[ShadeCycle(index)]);

        // The fill gradient: more opaque at the trace's peak height (yTop), fainter at the floor, padded
        // beyond both ends.
        private static Brush MakeFillBrush(DrawColor colour, float yTop, RectangleF frame) => new LinearGradientBrush(colour.WithA(0.35f), colour.WithA(0.1f), new PointF(0f, yTop), new PointF(0f, frame.Bottom)) { Wrap = GradientWrapMode.Pad };

        // Fills the area between a run and the floor of the frame; single points have nothing to fill.
        private static void FillBeneath(Context context, Brush fill, PointF[] run, RectangleF frame)
        {
            if (run.Length < 2)
            {
                return; // no horizontal extent to fill
            }

            PointF[] polygon = new PointF[run.Length + 2];
            run.CopyTo(polygon, 0);
            polygon[run.Length] = new PointF(run[run.Length - 1].X, frame.Bottom);
            polygon[run.Length + 1] = new PointF(run[0].X, frame.Bottom);
            context.Graphics.FillPolygon(fill, polygon);
        }

        // Multi-point runs stroke as lines, and a lone point draws as a small circle.
        private static void StrokeRun(Context context, Pen pen, PointF[] run)
        {
            if (run.Length > 1)
            {
                context.Graphics.DrawLines(pen, run);
            }
            else if (run.Length == 1)
            {
                context.Graphics.DrawCircle(pen, new CircleF(run[0], pen.Thickness));
            }
        }

        // The most recent period boundary at or before the given instant, counted in whole periods from
        // the start of the instant's UTC hour.
        private static long LatestBoundary(long time, long period)
        {
            DateTime dt = new DateTime(time, DateTimeKind.Utc);
            // The date and hour are kept and the minutes and seconds are dropped, so this is the
            // start of the UTC hour despite the variable's name.
            long dayStart = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, DateTimeKind.Utc).Ticks;
            // For example, with a 7 s period at 12:00:20 UTC, the index is 2, and the boundary is
            // 12:00:14. Periods that do not divide an hour restart their count at each hour,
            // giving an uneven last interval.
            long index = (time - dayStart) / period;
            return dayStart + index * period;
        }

        // A "nice" axis step near the requested one: 1, 2, 5 or 10 x 10^n, so the grid lands on
        // readable values.
        private static double NiceStep(double raw)
        {
            if (raw <= 0.0 || double.IsNaN(raw) || double.IsInfinity(raw))
            {
                return 0.0;
            }

            // For example, a raw value of 0.37 gives a magnitude of 0.1 and a normalized value of
            // 3.7, which rounds to 5, so the step is 0.5.
            double magnitude = Math.Pow(10.0, Math.Floor(Math.Log10(raw)));
            double normalized = raw / magnitude;
            // The cut-offs at 1.5, 3 and 7 choose the nice value nearest on a log scale.
            double nice = normalized < 1.5 ? 1.0 : normalized < 3.0 ? 2.0 : normalized < 7.0 ? 5.0 : 10.0;
            return nice * magnitude;
        }

        // Small rects for the Y grip (left, vertically centred) and the resize grip (bottom-right).
        private RectangleF YGripBox(RectangleF frame) => new RectangleF(frame.Left, frame.Center.Y - 0.5f * GripSize, GripSize, GripSize);

        private RectangleF ResizeHandleBox(RectangleF frame) => new RectangleF(frame.Right - ResizeHandle, frame.Bottom - ResizeHandle, ResizeHandle, ResizeHandle);

        // A vertical-resize cursor over the Y grip.
        Cursor? ICursorAwareAttributes.CursorAt(PointF point)
        {
            RectangleF band = YGripBox(GraphBounds);
            // This hit test does not consult LockY, so the cursor still changes over a locked
            // grip, even though a press there will not start a drag.
            return band.Contains(point) ? (Cursor) Cursors.SizeTop : null;
        }

        // The corner's grip is its bottom-right half, cut on the box's diagonal.
        private bool IsInsideResizeHandle(RectangleF frame, PointF p)
        {
            RectangleF box = ResizeHandleBox(frame);
            if (!box.Contains(p))
            {
                return false;
            }

            float dx = p.X - box.Left;
            float dy = p.Y - box.Top;
            // Only points on or below the diagonal from top-right to bottom-left count, so a press
            // in the corner's upper-left half does not start a resize.
            return dx + dy >= ResizeHandle;
        }

        // A rounded tab on the frame's left edge with a bold "Y" label. While locked, the label dims.
        private void DrawYGrip(Context context, Shade shade, RectangleF box, bool locked)
        {
            using (GraphicsPath grip = new GraphicsPath())
            {
                grip.AddArcUpperRight(box, 3f, true);
                grip.AddArcLowerRight(box, 3f, true);
                grip.AddArcLowerRight(box.BottomLeft, 3f, false);
                grip.AddArcUpperRight(box.TopLeft, 3f, false);
                context.Graphics.FillPath(shade.Edge, grip);
            }

            Font font = StandardFonts.Sans(FontSize.Small, FontStyle.Bold);
            DrawColor textColour = locked ? shade.Apex.WithA(0.5f) : shade.Apex;
            context.Graphics.DrawCenteredText(box.Center, font, textColour, "Y");
        }

        // A filled triangle in the bottom-right corner, crossed by three diagonal hairlines in the apex
        // colour so it reads as a resize grip.
        private void DrawResizeHandle(Context context, Shade shade, RectangleF frame)
        {
            RectangleF box = ResizeHandleBox(frame);

            context.Graphics.FillPolygon(shade.Edge, new[]
            {
                box.TopRight, box.BottomRight, box.BottomLeft
            });

            using (Pen pen = new Pen(shade.Apex.WithA(0.7f), 1f) { LineCap = PenLineCap.Square })
            {
                context.Graphics.DrawLine(pen, box.TopRight.Move(-1f, 4f), box.BottomLeft.Move(4f, -1f));
                context.Graphics.DrawLine(pen, box.TopRight.Move(-1f, 7f), box.BottomLeft.Move(7f, -1f));
                context.Graphics.DrawLine(pen, box.TopRight.Move(-1f, 10f), box.BottomLeft.Move(10f, -1f));
            }
        }

        // ---- Interaction (Responder hooks) ------------------------------------------

        // A primary press on a grip starts that drag, captured for the gesture. Other buttons stay with
        // the host. Returns Ignored when the press isn't on a grip, so the host's default behaviour
        // still applies.
        private Response MouseDownHook(ResponseMouseArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return Response.Ignored;

            RectangleF frame = GraphBounds;
            PointF p = e.ContentLocation;

            // The resize grip is checked first, so where the two grips might overlap on a small
            // chart, the press resizes.
            if (IsInsideResizeHandle(frame, p))
            {
                _drag = Drag.Resize;
                _down = p;
                _dragMoved = false;
                _startSize = CentralBox.Size;
                // The undo actions are created at the press, so they capture the state from before
                // the gesture.
                _startCorner = CentralBox.TopLeft.Round();
                _undoCustom = new CustomValueAction(Owner, "*", Effects.ExpireLayout);
                _undoPivot = new PivotAction(Owner);
                return Response.Capture;
            }

            if (!Owner.LockY && YGripBox(frame).Contains(p))
            {
                _drag = Drag.YAxis;
                _down = p;
                _dragMoved = false;
                // Drag from the span currently shown, whichever source is in play.
                if (Owner.AutoDomain)
                {
                    // In auto mode the drag starts from the eased span that was drawn last, not
                    // from the raw fit, so the axis does not jump when the drag begins.
                    _startMin = _shownMin;
                    _startMax = _shownMax;
                }
                else
                {
                    _startMin = Owner.DomainMinimum;
                    _startMax = Owner.DomainMaximum;
                }
                _undoCustom = null;
                _undoPivot = null;
                return Response.Capture;
            }

            return Response.Ignored;
        }

        // A resize drag follows the pointer from the press point, keeping the top-left corner in
        // place. A Y-grip drag scales the value span about its middle, doubling it for every
        // DragScalePixels the pointer moves down.
        private Response MouseDragHook(ResponseMouseArgs e)
        {
            if (_drag == Drag.None)
                return Response.Ignored;

            PointF p = e.ContentLocation;
            if (p != _down)
                _dragMoved = true;

            switch (_drag)
            {
                case Drag.Resize:
                    SizeF size = SizeF.Max(MinimumSize, new SizeF(_startSize.Width + p.X - _down.X, _startSize.Height + p.Y - _down.Y));
                    StoredSize = size;
                    Pivot = new PointF(_startCorner.X + 0.5f * size.Width, _startCorner.Y + 0.5f * size.Height);
                    InvalidateLayout();
                    break;

                case Drag.YAxis:
                    double factor = Math.Pow(2.0, (p.Y - _down.Y) / DragScalePixels);
                    double mid = 0.5 * (_startMin + _startMax);
                    double half = 0.5 * (_startMax - _startMin) * factor;
                    Owner.SetDomain(mid - half, mid + half);
                    break;
            }

            return Response.Handled;
        }

        // Resolves the active drag on release: a Resize gesture (with an actual size change) lands as
        // one undo step, both the custom values and the node's pivot riding it. Ignored when no capture
        // was live, so unrelated releases pass straight through to the host.
        private Response MouseUpHook(ResponseMouseArgs e)
        {
            if (_drag == Drag.None)
                return Response.Ignored;

            Drag released = _drag;
            // The drag state is cleared before anything else runs, so a later release without a
            // capture falls through as Ignored.
            _drag = Drag.None;

            // An undo step is added only when the gesture actually moved a Resize drag. A click on
            // the grip, or a Y-axis drag, adds nothing to the undo stack.
            if (_dragMoved && released == Drag.Resize && _undoCustom is not null)
                Owner.AddUndoRecord(new Record(new VerbNoun("Resize", "Value Tracker"), _undoCustom, _undoPivot!));

            _undoCustom = null;
            _undoPivot = null;
            _dragMoved = false;
            return Response.Release;
        }

        private static readonly SizeF DefaultSize = new SizeF(240f, 120f);
        private static readonly SizeF MinimumSize = new SizeF(120f, 60f);
        private static readonly DrawColor MarkerColour = new DrawColor(0.62f, 0.06f, 0.06f, 1f);

        private static readonly OpenColor.Family[] TrackFamilies =
        {
            OpenColor.Family.Cyan,
            OpenColor.Family.Red,
            OpenColor.Family.Grape,
            OpenColor.Family.Lime,
            OpenColor.Family.Pink,
            OpenColor.Family.Blue,
            OpenColor.Family.Yellow,
            OpenColor.Family.Orange,
            OpenColor.Family.Violet,
            OpenColor.Family.Green,
            OpenColor.Family.Teal,
            OpenColor.Family.Indigo
        };

        private static readonly int[] LineShades = { 8, 5, 3 };
        private static readonly int[] FillShades = { 3, 2, 1 };

        // One trace's polylines with its colour index and gradient top.
        private readonly struct TraceGeometry
        {
            public TraceGeometry(int colourIndex, float yTop, List<PointF[]> runs)
            {
                ColourIndex = colourIndex;
                YTop = yTop;
                Runs = runs;
            }

            public int ColourIndex { get; }

            public float YTop { get; }

            public List<PointF[]> Runs { get; }
        }
    }
}
