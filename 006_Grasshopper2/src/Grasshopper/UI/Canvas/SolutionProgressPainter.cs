/*
 * Paints a status bar under each visible active document object to show its solution phase, fading
 * bars in and out across repaints. After each object paint pass, the handler walks the objects
 * whose bounds meet the visible frame and picks a drawing per phase: dots when expired or waiting,
 * a progress fill when computing, and an X, an exclamation mark or a tick when cancelled, faulted
 * or completed. Fade levels live in _objCache, keyed by instance id. ShowState and HideState
 * advance them on each paint, and they are cleared when the canvas changes document. While any
 * object computes, a redraw is scheduled 30 ms later so the progress keeps moving.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Canvas;

internal sealed class SolutionProgressPainter
{
    public SolutionProgressPainter(Canvas canvas)
    {
        Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        canvas.AfterPaintObjects += AfterPaintObjectsHandler;
        // Cached fades belong to the ids of the previous document, so they are dropped when the
        // document changes.
        canvas.DocumentChanged += (_, _) => _objCache.Clear();
    }

    public Canvas Canvas { get; }

    /// <summary>
    /// Fade targets. Values run from -1 to 1 but are clipped to 0..1 when drawn, so the negative
    /// half is spent invisible.
    /// </summary>
    private const float ShowFade = 1.0f;
    private const float HideFade = -1.0f;
    private bool _invalidate;
    private const int AxisRadius = 6;

    /// <summary>
    /// One fade animation per object id. An entry lives from its first ShowState call until a
    /// completed fade reaches zero or the document changes.
    /// </summary>
    private readonly Dictionary<Guid, Animated<float>> _objCache = new();
    /// <summary>
    /// Every axis line drawn during the latest paint, paired with its object id; emptied at the
    /// start of each paint.
    /// </summary>
    private readonly List<(Guid guid, LineF line)> _axes = new();

    /// <summary>
    /// Returns the current opacity for a phase that should be visible. A new entry animates
    /// linearly from -1 to 1 over Duration.Torpid, so after clipping the bar stays hidden for the
    /// first half and then brightens; at three quarters of the duration the raw value is -1 + 2 ×
    /// 0.75 = 0.5.
    /// </summary>
    private float ShowState(Guid id, Context context)
    {
        if (_objCache.TryGetValue(id, out var animated))
        {
            var now = context.Animate(animated);
            // An entry whose Value1 is not ShowFade was turned toward hiding by HideState. Remove
            // and then Add swap in the retargeted animation under the same key.
            if (animated.Value1 != ShowFade)
            {
                _objCache.Remove(id);
                _objCache.Add(id, animated += ShowFade);
            }

            return Maths.Clip(now, 0f, 1f);
        }

        _objCache.Add(id, Animators.Unfinished(HideFade, ShowFade, Duration.Torpid, Motion.Linear));
        context.Invalidate();
        return 0.0f;
    }

    /// <summary>
    /// Returns the opacity for a completed object. An existing entry is faded toward -1 and removed
    /// once it reaches 0 or below. An object with no entry, such as one never drawn in another
    /// phase while on screen, gets 0 and draws nothing.
    /// </summary>
    private float HideState(Guid id, Context context)
    {
        if (_objCache.TryGetValue(id, out var animated))
        {
            var now = context.Animate(animated);
            if (now <= 0.0f)
                _objCache.Remove(id);
            else if (animated.Value1 != HideFade)
            {
                _objCache.Remove(id);
                _objCache.Add(id, animated += HideFade);
                context.Invalidate();
            }

            return Maths.Clip(now, 0f, 1f);
        }

        return 0.0f;
    }

    private void AfterPaintObjectsHandler(object? sender, CanvasPaintEventArgs e)
    {
        // The per-paint state is reset before the early return, so an empty document leaves no
        // stale axes or pending redraw.
        _axes.Clear();
        _invalidate = false;

        var doc = e.Canvas.Document;
        if (doc.Objects.Count == 0)
            return;

        var frame = e.Canvas.VisibleFrame;
        var data = new PaintData(e.Graphics.ContentContext, e.Skin, frame);

        foreach (var obj in doc.Objects.ActiveObjects)
        {
            var bounds = obj.Attributes.Bounds;
            // Off-screen objects are skipped, so their fade entries are not retargeted until they
            // become visible again.
            if (frame.Intersects(bounds))
                DrawObjectAxis(obj, data);
        }

        if (_invalidate)
            Canvas.ScheduleRedraw(TimeSpan.FromMilliseconds(30));
    }

    private void DrawObjectAxis(IDocumentObject obj, in PaintData data)
    {
        var phase = obj.Phase;

        // An object that reports Computing but hasn't begun solving is drawn as waiting, with the
        // expired drawing.
        if (phase == Phase.Computing)
        {
            if (obj is DocumentObject actual && !actual.HasBegunSolving)
                phase = Phase.Expired;
        }

        switch (phase)
        {
            default:
                // No need to draw an axis
                break;

            case Phase.Expired:
                DrawExpired(obj, data);
                break;

            case Phase.Computing:
                DrawComputing(obj, data);
                break;

            case Phase.Completed:
                DrawCompleted(obj, data);
                break;

            case Phase.Cancelled:
                DrawAborted(obj, data);
                break;

            case Phase.Faulted:
                DrawFaulted(obj, data);
                break;
        }
    }

    private void DrawExpired(IDocumentObject obj, in PaintData data)
    {
        var fade = ShowState(obj.InstanceId, data.Context);
        if (fade < 0.01f)
            return;

        var axis = AxisLine(obj);
        using (var pen = AxisPen(OpenColor.Cyan7, fade))
            data.Context.Graphics.DrawLine(pen, axis);

        var centre = axis.PointAt(0.5f);
        data.Context.Graphics.FillCircle(OpenColor.Cyan2.WithA(fade), new CircleF(centre.Move(-AxisRadius, 0), 2));
        data.Context.Graphics.FillCircle(OpenColor.Cyan3.WithA(fade), new CircleF(centre.Move(0, 0), 2));
        data.Context.Graphics.FillCircle(OpenColor.Cyan4.WithA(fade), new CircleF(centre.Move(AxisRadius, 0), 2));
    }

    private void DrawComputing(IDocumentObject obj, in PaintData data)
    {
        // Set before the fade check, so redraws keep coming while the bar is still fading in below
        // the threshold.
        _invalidate = true;

        var fade = ShowState(obj.InstanceId, data.Context);
        if (fade < 0.01f)
            return;

        var axis = AxisLine(obj);
        var colour = data.Skin.Wires[WireKind.Item].Normal.WithA(fade);
        using var pen = AxisPen(colour, fade);
        data.Context.Graphics.DrawLine(pen, axis);

        // ProgressPercentage is scaled to the 0..1 line parameter: 40 percent fills from the start
        // to 0.4 along the axis. The fill pen is 4 units narrower and is drawn over the bar.
        var percent = obj.ProgressPercentage;
        using var fill = AxisPen(colour.Contrast(0.6f), fade, 4);
        data.Context.Graphics.DrawLine(fill, axis.Start, axis.PointAt(0.01f * percent));
    }

    private void DrawAborted(IDocumentObject obj, in PaintData data)
    {
        var fade = ShowState(obj.InstanceId, data.Context);
        if (fade < 0.01f)
            return;

        var axis = AxisLine(obj);
        using (var pen = AxisPen(OpenColor.Orange9, fade))
            data.Context.Graphics.DrawLine(pen, axis);

        var centre = axis.PointAt(0.5f);
        // A twelve-point polygon centred on the bar that traces an X.
        data.Context.Graphics.FillPolygon(OpenColor.Yellow7.WithA(fade), new[]
        {
            centre.Move(-2, 0), centre.Move(-4, -2), centre.Move(-2, -4), centre.Move(0, -2),
            centre.Move(2, -4), centre.Move(4, -2), centre.Move(2, 0), centre.Move(4, 2), centre.Move(2, 4),
            centre.Move(0, 2), centre.Move(-2, 4), centre.Move(-4, 2)
        });
    }

    private void DrawFaulted(IDocumentObject obj, in PaintData data)
    {
        var fade = ShowState(obj.InstanceId, data.Context);
        if (fade < 0.01f)
            return;

        var axis = AxisLine(obj);
        using (var pen = AxisPen(OpenColor.Red9, fade))
            data.Context.Graphics.DrawLine(pen, axis);

        var centre = axis.PointAt(0.5f);
        // A tall bar above a short block, forming an exclamation mark.
        data.Context.Graphics.FillPolygon(OpenColor.Red1.WithA(fade), new[]
        {
            centre.Move(-1, 1), centre.Move(-1, -5), centre.Move(+2, -5), centre.Move(+2, +1)
        });
        data.Context.Graphics.FillPolygon(OpenColor.Red1.WithA(fade), new[]
        {
            centre.Move(-1, 2), centre.Move(+2, +2), centre.Move(+2, +5), centre.Move(-1, +5)
        });
    }

    private void DrawCompleted(IDocumentObject obj, in PaintData data)
    {
        var fade = HideState(obj.InstanceId, data.Context);
        if (fade < 0.01f)
            return;

        var axis = AxisLine(obj);
        using (var pen = AxisPen(OpenColor.Lime9, fade))
            data.Context.Graphics.DrawLine(pen, axis);

        var centre = axis.PointAt(0.5f);
        // A six-point tick centred on the bar.
        data.Context.Graphics.FillPolygon(OpenColor.Lime5.WithA(fade), new[]
        {
            centre.Move(0, 0), centre.Move(4, -4), centre.Move(6, -2), centre.Move(0, 4), centre.Move(-4, 0),
            centre.Move(-2, -2)
        });
    }

    private Pen AxisPen(Color colour, float fade, int adjust = 0)
    {
        // The width is 2 × AxisRadius = 12 minus adjust, and the colour's own alpha is multiplied
        // by fade.
        return new Pen(colour.WithA(colour.A * fade), (2 * AxisRadius) - adjust) { LineCap = PenLineCap.Round };
    }

    private LineF AxisLine(IDocumentObject obj)
    {
        // The line sits AxisRadius + 1 below the bounds and is inset by AxisRadius on each side,
        // so the round caps reach the bounds edges. Bounds spanning x 100..200 with bottom 50 give
        // a line from (106, 57) to (194, 57), whose 12-wide stroke covers x 100..200 and y 51..63.
        var bounds = obj.Attributes.Bounds;
        var y = bounds.Bottom + AxisRadius + 1;
        var l = bounds.Left + AxisRadius;
        var r = bounds.Right - AxisRadius;
        var line = new LineF(l, y, r, y);
        _axes.Add((obj.InstanceId, line));
        return line;
    }

    /// <summary>
    /// Bundles the paint context, skin and visible frame. It is readonly and passed with in, so the
    /// draw methods read it without copying.
    /// </summary>
    private readonly struct PaintData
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
}
