/*
 * Draws a resizable canvas widget for a histogram parameter: a plot area with histogram bars or
 * box plots over a numeric axis, and a small corner button that restores automatic bounds. The
 * visible x-range is stored in the owner's CustomValues under the names X0 and X1. When either is
 * missing, ResolveVisibleDomain takes the first histogram's limits and pads them by 1%. Draw lays
 * out the rectangles and resolves _domain on each paint, and the helper drawing methods and the
 * pan and zoom starts read those stored values. Pan and zoom snapshot the domain when they begin
 * and write new limits relative to that snapshot.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Numberline;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using static Grasshopper2.Maths;
namespace Grasshopper2.Parameters.Special;

/// <summary>
/// Custom attributes type for the <see cref="HistogramObject"/>.
/// </summary>
public sealed class HistogramAttributes : ResizableAttributes<HistogramObject>, INestedNavigation, IParameterAttributes
{
  IParameter IParameterAttributes.Owner => Owner;
  internal HistogramBundle? Bundle { get; set; } = null;

  public PointF Inlet => Bounds.MiddleLeft;
  public PointF Outlet => Bounds.MiddleRight;
  public bool HasInlet => true;
  public bool HasOutlet => true;

  private RectangleF HistogramBounds { get; set; }
  private RectangleF BarBounds { get; set; }
  private RectangleF LabelBounds { get; set; }
  /// <summary>
  /// A 12x12 square at the top-left of the plot, empty while either limit is unset, so the reset
  /// button exists only after a pan or zoom has stored limits; the tooltip and both mouse hooks
  /// test against it.
  /// </summary>
  private RectangleF ProjectionBounds
  {
    get
    {
      RectangleF r = HistogramBounds;
      if (double.IsNaN(X0) || double.IsNaN(X1))
        return new RectangleF(r.TopLeft, SizeF.Empty);

      return new RectangleF(r.TopLeft, new SizeF(12, 12));
    }
  }

  private (double, double) _domain;
  private readonly IIcon _addIcon = AbstractIcon.FromName("AddComplexGrip");

  public HistogramAttributes(HistogramObject owner)
    : base(owner, new SizeF(64, 64), new SizeF(10000, 10000))
  {
    Responder.MouseDownHook += MouseDownHook;
    Responder.MouseSingleClickHook += MouseSingleClickHook;
  }

  public override bool ShowTooltipAt(PointF point)
  {
    if (ProjectionBounds.Contains(point))
    {
      Frame.Show(null, "Automatic Bounds", "Click here to scale the view to encompass the entire numeric range.", false, false);
      return true;
    }

    return base.ShowTooltipAt(point);
  }

  /// <summary>
  /// Claims primary-button presses that land on the reset button; presses anywhere else are
  /// returned as ignored.
  /// </summary>
  private Response MouseDownHook(ResponseMouseArgs args)
  {
    if (args.Buttons == MouseButtons.Primary)
    {
      if (ProjectionBounds.Contains(args.ContentLocation))
        return Response.Handled;
    }

    return Response.Ignored;
  }

  private Response MouseSingleClickHook(ResponseMouseArgs args)
  {
    if (args.Buttons == MouseButtons.Primary)
    {
      if (ProjectionBounds.Contains(args.ContentLocation))
      {
        // Assigning NaN makes the setters delete both stored keys, so the next paint falls back to
        // automatic bounds.
        X0 = double.NaN;
        X1 = double.NaN;
        InvalidateLayout();
        return Response.Handled;
      }
    }

    return Response.Ignored;
  }

  #region Zoom and Pan

  MotionType INestedNavigation.MotionTypes
    => MotionType.PanHorizontal | MotionType.PanVertical | MotionType.Zoom;

  RectangleF INestedNavigation.MotionBoundary => HistogramBounds;

  bool INestedNavigation.BeginPan(PointF from, out object? state)
  {
    // The domain is captured at the start because ContinuePan and ContinueZoom apply their total
    // motion to this snapshot, not to the current limits.
    state = new[] { _domain.Item1, _domain.Item2 };
    return true;
  }

  bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object? state)
  {
    if (state is double[] z
      && z[0] is double x0
      && z[1] is double x1)
    {
      // Converts the pixel drag into domain units, e.g. a 200-px plot showing 0..10 dragged 20 px
      // right gives k = 1 and a new range of -1..9.
      double k = dx / HistogramBounds.Width * (x1 - x0);
      X0 = x0 - k;
      X1 = x1 - k;
      return true;
    }

    return false;
  }

  bool INestedNavigation.BeginZoom(PointF from, out object? state)
  {
    state = new[] { _domain.Item1, _domain.Item2 };
    return true;
  }

  bool INestedNavigation.ContinueZoom(PointF from, float factor, object? state)
  {
    if (state is double[] z
      && z[0] is double x0
      && z[1] is double x1)
    {
      // f is the cursor's fraction across the plot and mid is the domain value under it, which
      // stays fixed. The factor becomes 2^(-0.01 * factor), e.g. 100 gives 0.5, so 0..10 with the
      // cursor centred (mid = 5) becomes 2.5..7.5; negative input widens the range.
      float f = (from.X - HistogramBounds.Left) / HistogramBounds.Width;
      double mid = (1F - f) * x0 + f * x1;
      factor = (float)Math.Pow(2.0, 0.01 * -factor);
      X0 = mid - factor * (mid - x0);
      X1 = mid - factor * (mid - x1);
      return true;
    }

    return false;
  }

  #endregion

  #region Values

  /// <summary>
  /// Gets or sets the lower limit in the visible domain.
  /// </summary>
  private double X0
  {
    get => Owner.CustomValues.Get(nameof(X0), double.NaN);
    set
    {
      // NaN, infinite or out-of-range values (beyond ±1e8) remove the key instead of storing it,
      // and the getter then yields NaN. Each limit is kept separately, but ResolveVisibleDomain
      // treats the pair as automatic when either one is missing.
      if (double.IsNaN(value) || double.IsInfinity(value) || value < -1e8 || value > 1e8)
        Owner.CustomValues.Delete(nameof(X0));
      else
        Owner.CustomValues.Set(nameof(X0), value);
    }
  }

  /// <summary>
  /// Gets or sets the upper limit in the visible domain.
  /// </summary>
  private double X1
  {
    get => Owner.CustomValues.Get(nameof(X1), double.NaN);
    set
    {
      if (double.IsNaN(value) || double.IsInfinity(value) || value < -1e8 || value > 1e8)
        Owner.CustomValues.Delete(nameof(X1));
      else
        Owner.CustomValues.Set(nameof(X1), value);
    }
  }

  private (double, double) ResolveVisibleDomain()
  {
    double x0 = X0, x1 = X1;
    // Without a bundle or states the range is 0..10. Either range is then widened by 1% of its
    // span on each side, e.g. 0..10 becomes -0.1..10.1.
    if (double.IsNaN(x0) || double.IsNaN(x1))
    {
      x0 = 0;
      x1 = 10;
      HistogramBundle? bundle = Bundle;
      if (bundle is not null && !bundle.States.IsNullOrEmpty())
      {
        x0 = bundle.States[0].Histogram.LowerLimit;
        x1 = bundle.States[0].Histogram.UpperLimit;
      }

      double delta = 0.01 * (x1 - x0);
      x0 -= delta;
      x1 += delta;
    }

    return (x0, x1);
  }

  #endregion

  #region Painting

  protected override void Draw(Context context, Skin skin, Capsule capsule)
  {
    Shade shade = skin.Shades[Owner];
    // The plot is inset 6 px from the capsule; SplitVertical then gives the bottom 16 px to the
    // axis labels and the rest to the bars.
    HistogramBounds = capsule.Slab.Apex.AdjustSides(-6);
    capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
    capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);
    capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
    capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);

    HistogramBounds.SplitVertical(HistogramBounds.Bottom - 16, out RectangleF b, out RectangleF n);
    BarBounds = b;
    LabelBounds = n;

    // Resolved once per paint; DrawLabels, CreateSegments, CreateBoxes and the pan and zoom starts
    // all read this value rather than the stored limits.
    _domain = ResolveVisibleDomain();
    if (double.IsNaN(_domain.Item1) || double.IsNaN(_domain.Item2))
    {
      context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, "No Histogram Data",
        HistogramBounds, TextAlignment.Center);
    }
    else
    {
      // Labels are drawn first so their grid lines sit beneath the bars or boxes.
      DrawLabels(context, shade);

      if (Owner.Style == HistogramStyle.BoxPlot)
        DrawBoxPlot(context, skin, shade);
      else
        DrawHistograms(context, skin, shade);
    }

    DrawProjectionButton(context, shade);
    DrawFrame(context, shade);
  }

  private void DrawLabels(Context context, Shade shade)
  {
    RectangleF a = LabelBounds;
    if (a.IsEmpty)
      return;

    LineF line = new(a.TopLeft, a.TopRight);
    decimal lower = (decimal)_domain.Item1;
    decimal upper = (decimal)_domain.Item2;
    Font font = StandardFonts.Sans(FontSize.Small);
    UI.Numberline.Properties p = new(16, font.Family, TickShape.Below, LabelPlace.Below,
      new TickProperties(2, 1, shade.Text.WithA(0.5F)),
      new TickProperties(2, 1, shade.Text),
      new LabelProperties(font.Size, shade.Text.WithA(0.5F)),
      new LabelProperties(font.Size, shade.Text));

    TickLayout tl = TickLayout.Create(line, lower, upper, p);
    context.Graphics.SetClip(LabelBounds);
    tl.Draw(context.Graphics, null, null, null);
    context.Graphics.ResetClip();

    // Each tick is extended up through the bar area as a grid line at 30% of the tick colour's
    // alpha.
    const float maskOpacity = 0.3F;
    for (int i = 0; i < tl.TickCount; i++)
    {
      Tick t = tl[i];
      float x = t.TickBox.MiddleX;
      Color c = t.TickColour;
      context.Graphics.DrawLine(c.WithA(c.A * maskOpacity),
        x, BarBounds.Bottom,
        x, BarBounds.Top);
    }

    context.Graphics.DrawLine(shade.Edge, a.TopLeft, a.TopRight);
  }

  private void DrawHistograms(Context context, Skin skin, Shade shade)
  {
    RectangleF frame = BarBounds;
    if (frame.IsEmpty)
      return;

    HistogramBundle? bundle = Bundle;
    if (bundle is null)
    {
      context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, "No Histogram Data", frame, TextAlignment.Center);
      return;
    }

    var x = CreateSegments(bundle, frame);
    if (x is null)
      return;

    context.Graphics.SetClip(frame);
    // Outlines for every segment are drawn before any fill, so the fills paint over them.
    for (int i = 0; i < x.Length; i++)
      context.Graphics.DrawRectangle(x[i].Item4.Darken(0.4F), x[i].Item1);

    for (int i = 0; i < x.Length; i++)
      context.Graphics.FillRectangle(x[i].Item4, x[i].Item1);

    context.Graphics.ResetClip();
  }

  /// <summary>
  /// Maps each bar's Lower..Upper to pixels, and each segment's Y count to a height scaled by
  /// HighestStack for Stacked and by HighestBar otherwise. For example, with HighestBar 20, a count
  /// of 5 on a 100-px frame sits 25 px above the bottom. Each segment spans from the previous
  /// segment's Y up to its own. The tuple holds the rectangle, H, the bar index and the colour.
  /// </summary>
  private (RectangleF, int, int, Color)[] CreateSegments(HistogramBundle bundle, RectangleF frame)
  {
    HistogramStyle bundleStyle = Owner.Style;
    BundleBar[] bars = bundle.Bars(bundleStyle);
    // With no bars, null is returned, and DrawHistograms checks for it.
    if (bars.IsNullOrEmpty())
      return null!;

    double lower = _domain.Item1, upper = _domain.Item2, oneOverRange = 1 / (upper - lower);
    float X(double x)
    {
      x = (x - lower) * oneOverRange;
      x = frame.X + x * frame.Width;
      return (float)x;
    }

    float Y(int y)
    {
      float f = (float)y / (bundleStyle == HistogramStyle.Stacked ? bundle.HighestStack : bundle.HighestBar);
      f = frame.Bottom - f * frame.Height;
      return f;
    }

    var outs = new List<(RectangleF, int, int, Color)>(bars.Length * 3);
    foreach (BundleBar bar in bars)
    {
      float d = X(bar.Lower), b = X(bar.Upper);
      // The loop stops at the first bar starting right of the frame and skips bars ending left of
      // it, so bars are taken to be in ascending x order.
      if (d > frame.Right)
        break;

      if (b < frame.Left)
        continue;

      int y0 = 0;
      foreach (BundleBarSegment seg in bar.Segments)
      {
        int y = seg.Y;
        float y1 = Y(y);
        float y2 = Y(y0);
        RectangleF rf = RectangleF.FromSides(d, y1, b, y2);
        y0 = y;
        outs.Add((rf, seg.H, bar.Index, seg.C));
      }
    }

    return outs.ToArray();
  }

  private void DrawBoxPlot(Context context, Skin skin, Shade shade)
  {
    RectangleF frame = BarBounds;
    if (frame.IsEmpty)
      return;

    HistogramBundle? bundle = Bundle;
    if (bundle is null)
    {
      context.Graphics.DrawTextInFrame(skin.Shape.FontWord, shade.Text, "No Box Plot Data", frame, TextAlignment.Center);
      return;
    }

    var x = CreateBoxes(bundle, frame);
    context.Graphics.SetClip(frame);
    foreach (var box in x)
    {
      // Boxes lying wholly outside the frame horizontally are skipped.
      if (box.Item3.Right < frame.Left || box.Item1.Left > frame.Right)
        continue;

      Color a = box.Item6.Lighten(0.3F), b = box.Item6.Darken(0.3F);
      using (Pen outerPen = new(b, 1))
      using (Pen innerPen = new(b, 2))
      using (Pen segmentPen = new(b, 1))
      {
        innerPen.LineCap = PenLineCap.Round;
        segmentPen.LineCap = PenLineCap.Round;
        segmentPen.SetDash([2, 2]);

        // The Q1..Q3 box is split at the median into two slightly different shades. A dashed line
        // marks the median, and small triangles on its top and bottom edges mark the mean.
        box.Item2.SplitHorizontal(box.Item4, out RectangleF lower, out RectangleF upper);
        context.Graphics.FillRectangle(a.Lighten(0.05F), lower);
        context.Graphics.FillRectangle(a.Darken(0.05F), upper);
        context.Graphics.DrawRectangle(outerPen, box.Item2);

        context.Graphics.DrawLine(innerPen, box.Item1.TopLeft, box.Item1.BottomLeft);
        context.Graphics.DrawLine(innerPen, box.Item1.MiddleLeft, box.Item1.MiddleRight);
        context.Graphics.DrawLine(innerPen, box.Item3.TopRight, box.Item3.BottomRight);
        context.Graphics.DrawLine(innerPen, box.Item3.MiddleLeft, box.Item3.MiddleRight);
        context.Graphics.DrawLine(segmentPen, box.Item4, box.Item2.Top, box.Item4, box.Item2.Bottom);
        context.Graphics.FillPolygon(b,
          new PointF(box.Item5, box.Item2.Bottom - 3), new PointF(box.Item5 + 3, box.Item2.Bottom), new PointF(box.Item5 - 3, box.Item2.Bottom));
        context.Graphics.FillPolygon(b,
          new PointF(box.Item5, box.Item2.Top + 3), new PointF(box.Item5 + 3, box.Item2.Top), new PointF(box.Item5 - 3, box.Item2.Top));
      }
    }
    context.Graphics.ResetClip();
  }

  /// <summary>
  /// Each tuple holds the min..Q1 whisker, the Q1..Q3 box, the Q3..max whisker, the median x, the
  /// mean x and the colour.
  /// </summary>
  private (RectangleF, RectangleF, RectangleF, float, float, Color)[] CreateBoxes(HistogramBundle bundle, RectangleF frame)
  {
    double lower = _domain.Item1, upper = _domain.Item2, oneOverRange = 1 / (upper - lower);
    float X(double x)
    {
      x = (x - lower) * oneOverRange;
      x = frame.X + x * frame.Width;
      return (float)x;
    }

    var boxes = new (RectangleF, RectangleF, RectangleF, float, float, Color)[bundle.States.Length];
    for (int i = 0; i < boxes.Length; i++)
    {
      // Each state gets an equal horizontal band of the frame, in state order from the top. The
      // band is inset 1 px per side when under 16 px tall, otherwise 2 px. For example, 100 px
      // split among 4 states gives 25-px bands and 21-px boxes.
      int top = (int)frame.PointAt(0, (i + 0F) / boxes.Length).Y;
      int bot = (int)frame.PointAt(0, (i + 1F) / boxes.Length).Y;
      if (bot - top < 16)
      {
        top++;
        bot--;
      }
      else
      {
        top += 2;
        bot -= 2;
      }

      Histogram h = bundle.States[i].Histogram;
      float xm = X(h.Minimum), x0 = X(h.Q1), x1 = X(h.Q3), xM = X(h.Maximum);
      RectangleF a = RectangleF.FromSides(xm, top, x0, bot), b = RectangleF.FromSides(x0, top, x1, bot), c = RectangleF.FromSides(x1, top, xM, bot);
      boxes[i] = (a, b, c, X(h.Median), X(h.Mean), bundle.States[i].Colour);
    }

    return boxes;
  }

  private void DrawFrame(Context context, Shade shade)
  {
    context.Graphics.DrawRectangle(shade.Edge, HistogramBounds);
  }

  private void DrawProjectionButton(Context context, Shade shade)
  {
    RectangleF p = ProjectionBounds;
    if (p.IsEmpty)
      return;

    using (GraphicsPath gp = new())
    {
      // Builds a rounded tab shape inside the button square and fills it with the edge colour; the
      // add icon is then drawn over it.
      gp.AddArcUpperLeft(p.Right(), 3, false);
      gp.AddArcLowerRight(p, 2, true);
      gp.AddArcUpperLeft(p.Down(), 3, false);
      gp.AddLine(gp.CurrentPoint, p.TopLeft);
      gp.CloseFigure();
      context.Graphics.FillPath(shade.Edge, gp);
    }

    IconContext ic = new(context, ProjectionBounds, shade.Edge);
    _addIcon.Draw(ic);
  }

  #endregion
}
