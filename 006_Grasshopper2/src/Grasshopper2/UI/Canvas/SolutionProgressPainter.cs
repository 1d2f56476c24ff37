/*
 * Draws a coloured axis under each active object that intersects the visible canvas frame, once
 * the canvas has painted its objects, with a glyph marking the object's solution phase. Fade state
 * for each object is kept in a dictionary keyed by instance id. Expired, computing, cancelled and
 * faulted phases fade in through ShowState after a grace delay. Completed fades out through
 * HideState, which then drops the entry. Each paint resets per-paint state, then sends every
 * visible object through DrawObjectAxis to a phase-specific drawing method. It asks for another
 * paint when a computing object was drawn.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Skinning;
using System;
using System.Collections.Generic;
using PointF = Eto.Drawing.PointF;
using RectangleF = Eto.Drawing.RectangleF;


namespace Grasshopper2.UI.Canvas
{
    /// <summary>
    /// Paints a state axis under each visible object, showing whether it is expired, computing, completed, cancelled or faulted.
    /// </summary>
    internal sealed class SolutionProgressPainter
    {
        #region construction
        /// <summary>
        /// Time an object must stay in a shown phase before its axis starts to fade in, so a phase
        /// that ends within 750 ms draws nothing.
        /// </summary>
        static readonly TimeSpan GraceDelay = TimeSpan.FromMilliseconds(750);
        static readonly TimeSpan FadeDuration = TimeSpan.FromMilliseconds(750);

        /// <summary>
        /// Since is when the object was first seen in a shown phase. Fade stays null until the
        /// grace delay has passed since then.
        /// </summary>
        sealed class FadeEntry
        {
            public readonly DateTime Since;
            public Animated<float>? Fade;
            public FadeEntry(DateTime since) => Since = since;
        }
        #endregion


        #region fields
        /// <summary>
        /// Set when any computing object is painted and reset at the start of each paint; it
        /// decides whether a follow-up redraw is scheduled.
        /// </summary>
        bool _invalidate;

        /// <summary>
        /// Entries are added by ShowState and removed by HideState or when the document changes.
        /// </summary>
        readonly Dictionary<Guid, FadeEntry> _objCache = [];
        /// <summary>
        /// Holds each drawn axis with its object's id for the current paint only, since it is
        /// cleared at the start of every paint.
        /// </summary>
        readonly List<(Guid id, LineF line)> _axes = [];
        #endregion


        #region construction
        public SolutionProgressPainter(Canvas canvas)
        {
            Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            canvas.AfterPaintObjects += AfterPaintObjectsHandler;
            // Fade entries keyed by the previous document's ids would otherwise linger.
            canvas.DocumentChanged += (_, __) => _objCache.Clear();
        }

        public Canvas Canvas { get; }
        #endregion


        #region visibility state machine
        // Per-object animation state holder. Two distinct states:
        //
        //   Show   — fade in only after the entry is at least GraceDelay old.
        //   Hide   — fade out right away and drop the entry once it has faded to 0.
        //
        // Holds Fade == null until the grace delay has passed; once it has a value it ramps
        // toward 1 (Show) or 0 (Hide). If the existing Fade is heading elsewhere, it is
        // chained towards the new target.
        //
        // Both return the value clipped to [0,1]; callers skip drawing on ~0.
        private float ShowState(Guid id, Context context)
        {
            // The first call for an id starts its grace clock.
            if (!_objCache.TryGetValue(id, out var entry))
            {
                entry = new FadeEntry(DateTime.UtcNow);
                _objCache.Add(id, entry);
            }

            if (entry.Fade == null)
            {
                // Example: an entry created at t=0 returns 0 when asked at t=500 ms. At t=800 ms
                // it gets a 0→1 ramp lasting 750 ms.
                if (DateTime.UtcNow - entry.Since < GraceDelay)
                {
                    // Requests another frame so the grace check runs again without other canvas
                    // activity.
                    context.Invalidate();
                    return 0f;
                }
                entry.Fade = Animated<float>.CreateUnfinished(0f, 1f, FadeDuration, Motion.Linear, Interpolators.Interpolate);
            }
            else if (entry.Fade.Value1 != 1f)
            {
                // For example, a fade that HideState turned toward 0 is turned back toward 1 when
                // the object re-enters a shown phase, continuing from its current value.
                entry.Fade = entry.Fade.Chain(1f);
            }

            return Maths.Clip(context.Animate(entry.Fade), 0f, 1f);
        }

        private float HideState(Guid id, Context context)
        {
            if (_objCache.TryGetValue(id, out var entry))
            {
                // No Fade means the grace delay never passed and nothing was drawn. Removing the
                // entry makes a later shown phase restart its grace clock.
                if (entry.Fade == null)
                {
                    _objCache.Remove(id);
                    return 0f;
                }
                float value = context.Animate(entry.Fade);
                // Once the fade reaches 0 the entry is dropped, so the next shown phase starts
                // fresh with a new grace delay.
                if (value <= 0f)
                    _objCache.Remove(id);
                else if (entry.Fade.Value1 != 0f)
                {
                    entry.Fade = entry.Fade.Chain(0f);
                    context.Invalidate();
                }
                return Maths.Clip(value, 0f, 1f);
            }
            // An object never seen in a shown phase gets no completed axis at all.
            return 0f;
        }
        #endregion


        #region painting
        void AfterPaintObjectsHandler(object? sender, CanvasPaintEventArgs e)
        {
            _axes.Clear();
            _invalidate = false;

            var doc = e.Canvas.Document;
            // An empty document draws nothing and schedules no redraw.
            if (doc.Objects.Count == 0)
                return;

            var frame = e.Canvas.VisibleFrame;
            var data = new PaintData(e.Graphics.ContentContext, e.Skin, frame);
            foreach (var obj in doc.Objects.ActiveObjects)
            {
                var bounds = obj.Attributes.Bounds;
                // Off-screen objects skip ShowState and HideState, so their entries keep their old
                // Since. When scrolled back into view after the grace delay, they fade in right
                // away.
                if (frame.Intersects(bounds))
                    DrawObjectAxis(obj, data);
            }

            // Only DrawComputing sets the flag. The 30 ms redraw keeps the progress bar moving
            // while anything visible is computing.
            if (_invalidate)
                Canvas.ScheduleRedraw(TimeSpan.FromMilliseconds(30));
        }


        /// <summary>
        /// Bundles the drawing context, skin and visible frame so each Draw method receives them as
        /// one value.
        /// </summary>
        readonly struct PaintData
        {
            public readonly Context Context;
            public readonly RectangleF Frame;
            public readonly Skin Skin;
            public PaintData(Context context, Skin skin, RectangleF frame)
            {
                Skin = skin;
                Frame = frame;
                Context = context;
            }
        }

        void DrawObjectAxis(IDocumentObject obj, PaintData data)
        {
            var phase = obj.Phase;

            // computing objects that have not begun solving yet are drawn as expired.
            if (phase == Phase.Computing)
            {
                // Only DocumentObject exposes HasBegunSolving. Other computing implementations are
                // drawn with the progress bar.
                var doObj = obj as DocumentObject;
                if (doObj != null && !doObj.HasBegunSolving)
                    phase = Phase.Expired;
            }

            // Phases outside these five draw nothing and leave their fade entries untouched.
            switch (phase)
            {
                case Phase.Expired:   DrawExpired(obj, data); break;
                case Phase.Computing: DrawComputing(obj, data); break;
                case Phase.Completed: DrawCompleted(obj, data); break;
                case Phase.Cancelled: DrawAborted(obj, data); break;
                case Phase.Faulted:   DrawFaulted(obj, data); break;
            }
        }

        void DrawExpired(IDocumentObject obj, PaintData data)
        {
            float fade = ShowState(obj.InstanceId, data.Context);
            // Values under 0.01 would be practically invisible, so drawing is skipped.
            if (fade < 0.01f)
                return;

            // three dots indicating it will need solving
            var axis = AxisLine(obj);
            using (var pen = AxisPen(OpenColor.Cyan7, fade))
                data.Context.Graphics.DrawLine(pen, axis);
            var middle = axis.PointAt(0.5f);
            // Three dots of radius 2 sit at −6, 0 and +6 px from the axis midpoint.
            data.Context.Graphics.FillCircle(OpenColor.Cyan2.WithA(fade), new CircleF(middle.Move(-6, 0),2));
            data.Context.Graphics.FillCircle(OpenColor.Cyan3.WithA(fade), new CircleF(middle.Move(0, 0), 2));
            data.Context.Graphics.FillCircle(OpenColor.Cyan4.WithA(fade), new CircleF(middle.Move(6, 0), 2));
        }

        void DrawComputing(IDocumentObject obj, PaintData data)
        {
            // Set before the fade check so redraws keep coming during the grace delay too.
            _invalidate = true;

            float fade = ShowState(obj.InstanceId, data.Context);
            if (fade < 0.01f)
                return;

            // progress axis with progress bar
            var axis = AxisLine(obj);
            var colour = data.Skin.Wires[WireKind.Item].Normal.WithA(fade);
            using (var pen = AxisPen(colour, fade))
                data.Context.Graphics.DrawLine(pen, axis);
            var progress = obj.ProgressPercentage;

            // Narrower 8 px bar (12 − 4) over the 12 px axis. Progress is a percentage, so 0.01 ×
            // progress maps 0–100 onto the axis; 40 ends the bar 40% of the way along.
            using (var pen = AxisPen(colour.Contrast(0.6f), fade, 4))
                data.Context.Graphics.DrawLine(pen, axis.Start, axis.PointAt(0.01f * progress));
        }
        void DrawAborted(IDocumentObject obj, PaintData data)
        {
            float fade = ShowState(obj.InstanceId, data.Context);
            if (fade < 0.01f)
                return;

            var axis = AxisLine(obj);
            using (var pen = AxisPen(OpenColor.Orange9, fade))
                data.Context.Graphics.DrawLine(pen, axis);
            var middle = axis.PointAt(0.5f);
            // Twelve-point cross outline centred on the midpoint, reaching 4 px in each direction.
            PointF[] polygon =
            {
                middle.Move(-2, 0),
                middle.Move(-4, -2),
                middle.Move(-2, -4),
                middle.Move(0, -2),
                middle.Move(2, -4),
                middle.Move(4, -2),
                middle.Move(2, 0),
                middle.Move(4, 2),
                middle.Move(2, 4),
                middle.Move(0, 2),
                middle.Move(-2, 4),
                middle.Move(-4, 2),
            };
            data.Context.Graphics.FillPolygon(OpenColor.Yellow7.WithA(fade), polygon);

        }
        void DrawFaulted(IDocumentObject obj, PaintData data)
        {
            float fade = ShowState(obj.InstanceId, data.Context);
            if (fade < 0.01f)
                return;

            // exclamation mark for faulted state
            var axis = AxisLine(obj);
            using (var pen = AxisPen(OpenColor.Red9, fade))
                data.Context.Graphics.DrawLine(pen, axis);
            var middle = axis.PointAt(0.5f);
            // p1 is the 3 px wide stem, from 5 px above the midpoint to 1 px below. p2 is the dot,
            // 2 to 5 px below.
            PointF[] p1 =
            {
                middle.Move(-1, 1),
                middle.Move(-1, -5),
                middle.Move(2, -5),
                middle.Move(2, 1),
            };
            PointF[] p2 =
            {
                middle.Move(-1, 2),
                middle.Move(2, 2),
                middle.Move(2, 5),
                middle.Move(-1, 5),
            };
            data.Context.Graphics.FillPolygon(OpenColor.Red1.WithA(fade), p1);
            data.Context.Graphics.FillPolygon(OpenColor.Red1.WithA(fade), p2);
        }
        void DrawCompleted(IDocumentObject obj, PaintData data)
        {
            // Completed uses HideState, so the axis only shows while fading out after an earlier
            // shown phase.
            float fade = HideState(obj.InstanceId, data.Context);
            if (fade < 0.01f)
                return;

            var axis = AxisLine(obj);
            using (var pen = AxisPen(OpenColor.Lime9, fade))
                data.Context.Graphics.DrawLine(pen, axis);
            var middle = axis.PointAt(0.5f);
            // Six-point check-mark outline around the midpoint.
            PointF[] polygon =
            {
                middle.Move(0, 0),
                middle.Move(4, -4),
                middle.Move(6, -2),
                middle.Move(0, 4),
                middle.Move(-4, 0),
                middle.Move(-2, -2),
            };
            data.Context.Graphics.FillPolygon(OpenColor.Lime5.WithA(fade), polygon);
        }
        #endregion


        /// <summary>
        /// Half of the 12 px pen width. Round caps extend this far past each endpoint, so AxisLine
        /// insets by it to keep the axis within the object's horizontal bounds.
        /// </summary>
        const int AxisRadius = 6;

        /// <summary>
        /// Alpha scales by fade, e.g. alpha 1 at fade 0.5 gives 0.5. Width is 12 minus adjust.
        /// </summary>
        Pen AxisPen(Color colour, float fade, int adjust = 0)
        {
            // fade applies to the colour's alpha.
            return new Pen(colour.WithA(colour.A * fade), 12 - adjust)
            {
                LineCap = PenLineCap.Round,
            };
        }
        LineF AxisLine(IDocumentObject obj)
        {
            var rect = obj.Attributes.Bounds;
            // The line centre sits AxisRadius + 1 below the bounds, so the 12 px stroke's top edge
            // is 1 px under the object. Bounds with left 100, right 200 and bottom 50 give a line
            // from (106, 57) to (194, 57).
            float y = rect.Bottom + AxisRadius + 1;
            float min = rect.Left + AxisRadius;
            float max = rect.Right - AxisRadius;
            var axis = new LineF(min, y, max, y);
            // Records the axis for the current paint alongside the object's id.
            _axes.Add((obj.InstanceId, axis));
            return axis;
        }
    }
}
