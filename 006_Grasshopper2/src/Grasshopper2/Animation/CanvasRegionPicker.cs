/*
 * Shows a pannable, zoomable miniature of a document's canvas (groups, wires, object boxes and
 * scribble lines) and lets the user move, resize or draw the animation's canvas region over it.
 * Setting Document or Animation recomputes the content frame and zooms to fit it; if the control
 * has no size yet, the fit waits until the next size change. Mouse down picks a drag kind from
 * what lies under the pointer, mouse move rewrites the animation's CanvasRegion and raises
 * RegionChanged, and mouse up ends the drag, refreshes the frame and raises RegionCommitted. Hit
 * tests work in control coordinates, while drag anchors and the stored region stay in content
 * coordinates, so the drag maths does not depend on zoom.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Animation
{
  internal sealed class CanvasRegionPicker : FlexControl
  {
    /// <summary>
    /// Half the drawn grip size; HitCorner adds two more pixels, so a press within 6 control pixels
    /// of a corner on both axes grabs that corner.
    /// </summary>
    private const float GripRadius = 4f;
    /// <summary>
    /// Smallest width and height Span allows, in content units, so a click without movement still
    /// yields a 10 by 10 region.
    /// </summary>
    private const float MinimumRegion = 10f;

    private Doc.Document _document;
    private Animation _animation;
    /// <summary>
    /// Content-space bounds of the objects and the region plus a margin; used both as ContentBounds
    /// and as the target of Fit.
    /// </summary>
    private RectangleF _frame;
    /// <summary>
    /// Set when Fit is called before the control has a size, so OnSizeChanged performs the fit
    /// later.
    /// </summary>
    private bool _fitPending;

    private DragKind _drag = DragKind.None;
    /// <summary>
    /// Content point where the drag started; _origin is the region at that moment, and _corner
    /// indexes the Corners order (0 top-left, then clockwise).
    /// </summary>
    private PointF _anchor;
    private RectangleF _origin;
    private int _corner;

    public CanvasRegionPicker()
    {
      Draw += DrawHandler;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseDoubleClick += DoubleClickHandler;
      MouseLeave += (sender, e) =>
      {
        if (_drag == DragKind.None) Cursor = Cursors.Default;
      };

      AllowPan = true;
      AllowZoom = true;
      MinimumZoom = 0.02f;
      MaximumZoom = 16f;
      DrawScrollbars = true;
      DrawContentBoundary = false;
      ZoomFeedbackLocation = UI.FeedbackLocation.Bottom;
    }

    public Doc.Document Document
    {
      get => _document;
      set
      {
        _document = value;
        // Refresh must come before Fit because Fit navigates to the frame that Refresh computes.
        Refresh();
        Fit(Duration.Abrupt);
      }
    }

    public Animation Animation
    {
      get => _animation;
      set
      {
        _animation = value;
        Refresh();
        Fit(Duration.Abrupt);
      }
    }

    public event EventHandler RegionChanged;
    public event EventHandler RegionCommitted;

    public void Refresh()
    {
      UpdateFrame();
      ContentBounds = _frame;
      Invalidate();
    }

    /// <summary>
    /// Falls back from attribute bounds to pivot bounds, joins in the animation region so the
    /// region is not left outside the content, and uses 400 by 300 when nothing has an area.
    /// </summary>
    private void UpdateFrame()
    {
      RectangleF frame = RectangleF.Empty;
      if (_document != null)
      {
        frame = _document.Objects.AttributeBounds;
        if (!Usable(frame)) frame = _document.Objects.PivotBounds;
      }

      if (_animation != null && _animation.HasCanvasRegion)
      {
        frame = Usable(frame) ? RectangleF.Union(frame, _animation.CanvasRegion) : _animation.CanvasRegion;
      }

      if (!Usable(frame)) frame = new RectangleF(0, 0, 400, 300);

      // The margin is 5% of the longer side and at least 20: a 1000 by 600 frame gets 50, a 200 by
      // 100 frame gets 20.
      float margin = Math.Max(20, 0.05f * Math.Max(frame.Width, frame.Height));
      _frame = frame.AdjustSides(margin);
    }

    private static bool Usable(RectangleF rectangle) => rectangle.Width > 0 && rectangle.Height > 0;

    private void Fit(Duration duration = Duration.Normal)
    {
      if (Width < 1 || Height < 1)
      {
        _fitPending = true;
        return;
      }

      _fitPending = false;
      Navigate(_frame, (MinimumZoom, MaximumZoom), duration);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (_fitPending) Fit(Duration.Abrupt);
    }

    private void DoubleClickHandler(object sender, MouseEventArgs e)
    {
      // The frame is recomputed first so the fit includes objects added or moved since the last
      // refresh.
      Refresh();
      Fit();
      e.Handled = true;
    }

    private PointF ToControl(PointF point) => Map(point, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);
    private RectangleF ToControl(RectangleF rectangle) => Map(rectangle, UI.Flex.CoordinateSystem.Content, UI.Flex.CoordinateSystem.Control);
    private PointF ToContent(PointF point) => Map(point, UI.Flex.CoordinateSystem.Control, UI.Flex.CoordinateSystem.Content);

    //  Drawing

    private static Color BackLight => OpenColor.Gray2;
    private static Color BackDark => OpenColor.Gray4;
    private static Color Accent => Colors.DodgerBlue;

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      Skin skin = Skin.Current;
      ControlGraphics graphics = e.Graphics;

      graphics.Control.FillMotif(InnerBounds, new Motif(MotifFlavour.Dots, 0.4f, BackLight, BackDark));

      bool hasRegion = _animation != null && _animation.HasCanvasRegion;
      // Converted to control coordinates once; both the background fill and DrawRegion draw on the
      // control graphics.
      RectangleF region = hasRegion ? ToControl(_animation.CanvasRegion) : RectangleF.Empty;

      if (hasRegion && _animation.CanvasBackground)
      {
        // Clipped to the inner bounds; a region entirely off-screen gives an empty intersection
        // and nothing is filled.
        RectangleF fill = RectangleF.Intersect(region, InnerBounds);
        if (fill.Width > 0 && fill.Height > 0) graphics.Control.FillRectangle(skin.Canvas.Background, fill);
      }

      if (_document != null)
      {
        // Pen width in content units that renders as one control pixel at the current zoom, e.g. 2
        // units at zoom 0.5; the floor keeps a zero zoom from dividing by zero.
        float hairline = 1 / Math.Max(0.000001f, Projection.Zoom);
        // Wires are drawn before the objects so the boxes cover them; with no animation set, wires
        // are shown.
        if (_animation == null || _animation.CanvasWires) DrawWires(graphics, hairline);
        DrawObjects(graphics, skin, hairline);
      }

      // The overlay comes after the content so its dimming covers the objects outside the region.
      if (hasRegion) DrawRegion(graphics, region);

      graphics.Control.DrawInsideShadow(InnerBounds, ShadowEdge.Interior, ShadowSize.Medium);
      graphics.Control.DrawRectangle(BackgroundColor.Contrast(0.35f), InnerBounds.AdjustSides(-0.5f));
    }

    private void DrawWires(ControlGraphics graphics, float hairline)
    {
      ObjectList objects = _document.Objects;
      using (Pen pen = new Pen(new Color(Colors.Gray, 0.7f), hairline))
      {
        foreach (IDocumentObject o in objects.PrimaryAndSecondary)
        {
          IParameterAttributes target = o.Attributes as IParameterAttributes;
          IObjectConnectivity connectivity = o.Connectivity;
          // Only objects whose attributes have an inlet get wires; input ids that do not resolve,
          // or that resolve to sources without an outlet, are skipped.
          if (target == null || connectivity == null || !target.HasInlet) continue;

          foreach (Guid id in connectivity.Inputs)
          {
            IParameterAttributes source = objects.Find(id)?.Attributes as IParameterAttributes;
            if (source != null && source.HasOutlet) WireShape.Create(source, target).Draw(graphics.Content, pen);
          }
        }
      }
    }

    private void DrawObjects(ControlGraphics graphics, Skin skin, float hairline)
    {
      // Objects paint in Forwards order, so later ones cover earlier ones. Groups get a
      // translucent fill and an outline; scribbles with ScribbleAttributes get their text lines;
      // other scribbles and scratch objects get an outline; every other object gets a filled box
      // and, unless it is a user-input object, its icon.
      foreach (IDocumentObject o in _document.Objects.Forwards)
      {
        IAttributes attributes = o.Attributes;
        if (attributes == null) continue;

        RectangleF bounds = attributes.Bounds;
        if (bounds.Width <= 0 || bounds.Height <= 0) continue;

        if (o is GroupObject group)
        {
          graphics.Content.FillRectangle(OpenColor.Create(group.GroupColour, 3).WithA(0.5f), bounds);
          using (Pen pen = new Pen(OpenColor.Create(group.GroupColour, 8), hairline)) graphics.Content.DrawRectangle(pen, bounds);
          continue;
        }

        Shade shade = skin.Shades[o];

        if (o is ScribbleObject scribble && attributes is ScribbleAttributes text)
        {
          DrawScribble(graphics, skin, text, shade, hairline);
          continue;
        }

        if (o is ScribbleObject || o is ScratchObject)
        {
          using (Pen pen = new Pen(shade.Edge, hairline)) graphics.Content.DrawRectangle(pen, bounds);
          continue;
        }

        graphics.Content.FillRectangle(shade.Apex, bounds);
        using (Pen pen = new Pen(shade.Edge, hairline)) graphics.Content.DrawRectangle(pen, bounds);

        if (!IsUserInput(attributes))
        {
          IIcon icon = o.Icon;
          if (icon != null)
          {
            // The icon side is at most 24 content units and leaves 2 units on each side, and the
            // icon is skipped when it would be under 6 pixels on screen: a 40 by 20 box at zoom
            // 0.5 gives side 16, which is 8 pixels, so it is drawn.
            float side = Math.Min(24, Math.Min(bounds.Width, bounds.Height) - 4);
            if (side * Projection.Zoom >= 6)
            {
              RectangleF at = RectangleF.FromCenter(bounds.Center, new SizeF(side, side));
              icon.Draw(new IconContext(graphics.ContentContext, at, shade.Apex));
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws each text line as a round-capped stroke through the middle of its tilted box, with a
    /// width of half the box height, so the text reads as bars at thumbnail scale.
    /// </summary>
    private static void DrawScribble(ControlGraphics graphics, Skin skin, ScribbleAttributes scribble, Shade shade, float hairline)
    {
      Color colour = scribble.ResolveTextColour(skin, shade.Text);
      foreach (TiltBox region in scribble.LineBoxes)
      {
        float thickness = region.UpperLeft.Distance(region.LowerLeft);
        PointF start = new LineF(region.UpperLeft, region.LowerLeft).PointAt(0.5f);
        PointF end = new LineF(region.UpperRight, region.LowerRight).PointAt(0.5f);
        // Lines of near-zero length are skipped.
        if (start.Distance(end) < 0.001f) continue;

        using (Pen pen = new Pen(colour, Math.Max(hairline, 0.5f * thickness)) { LineCap = PenLineCap.Round })
          graphics.Content.DrawLine(pen, start, end);
      }
    }

    private void DrawRegion(ControlGraphics graphics, RectangleF region)
    {
      Graphics g = graphics.Control;
      RectangleF view = InnerBounds;

      // Four strips dim everything outside the region: full-width bands above and below, and
      // region-high bands to the left and right; Math.Max gives a strip zero size when the region
      // reaches past that edge of the view.
      Color hide = new Color(BackgroundColor, 0.5f);
      g.FillRectangle(hide, new RectangleF(view.Left, view.Top, view.Width, Math.Max(0, region.Top - view.Top)));
      g.FillRectangle(hide, new RectangleF(view.Left, region.Bottom, view.Width, Math.Max(0, view.Bottom - region.Bottom)));
      g.FillRectangle(hide, new RectangleF(view.Left, region.Top, Math.Max(0, region.Left - view.Left), region.Height));
      g.FillRectangle(hide, new RectangleF(region.Right, region.Top, Math.Max(0, view.Right - region.Right), region.Height));

      using (Pen pen = new Pen(Accent, 1f))
      {
        g.DrawRectangle(pen, region);
        // A fixed-resolution region can be moved but not resized, so it gets no grips.
        if (_animation.CanvasFixedResolution) return;

        foreach (PointF corner in Corners(region))
        {
          using (GraphicsPath grip = RectangleF.FromCenter(corner, new SizeF(8, 8)).ToRoundedRectangle(2))
          {
            g.FillPath(Colors.White, grip);
            g.DrawPath(pen, grip);
          }
        }
      }
    }

    private static PointF[] Corners(RectangleF rectangle) => new PointF[]
    {
      rectangle.TopLeft, rectangle.TopRight, rectangle.BottomRight, rectangle.BottomLeft
    };

    /// <summary>
    /// Walks the base-type chain because the test is against the open generic
    /// UserInputAttributes&lt;&gt;, which an is-check cannot name.
    /// </summary>
    private static bool IsUserInput(Doc.IAttributes attributes)
    {
      for (Type type = attributes.GetType(); type != null; type = type.BaseType)
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(UserInputAttributes<>)) return true;

      return false;
    }

    //  Interaction

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // The order of the checks below gives corner grips priority over moving, and moving priority
      // over drawing a new region; a fixed-resolution region can only be moved.
      if (!Enabled || _animation == null || e.Buttons != MouseButtons.Primary) return;

      PointF point = e.Location;
      bool adjustable = !_animation.CanvasFixedResolution;
      RectangleF region = _animation.HasCanvasRegion ? ToControl(_animation.CanvasRegion) : RectangleF.Empty;

      if (adjustable && _animation.HasCanvasRegion)
      {
        int corner = HitCorner(region, point);
        if (corner >= 0)
        {
          _drag = DragKind.Corner;
          _corner = corner;
          _origin = _animation.CanvasRegion;
          _anchor = ToContent(point);
          e.Handled = true;
          return;
        }
      }

      if (_animation.HasCanvasRegion && region.Contains(point))
      {
        _drag = DragKind.Move;
        _origin = _animation.CanvasRegion;
        _anchor = ToContent(point);
        e.Handled = true;
        return;
      }

      if (adjustable)
      {
        _drag = DragKind.Draw;
        _anchor = ToContent(point);
        e.Handled = true;
      }
    }

    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (_animation == null) return;

      if (_drag == DragKind.None)
      {
        UpdateCursor(e.Location);
        return;
      }

      PointF at = ToContent(e.Location);
      switch (_drag)
      {
        case DragKind.Move:
          // Shifts the region as it was at press time by the pointer's content offset: origin at
          // (100,50) dragged by (+30,-10) moves to (130,40).
          _animation.CanvasRegion = Animation.ToRegion(_origin.Move(at.X - _anchor.X, at.Y - _anchor.Y));
          break;

        case DragKind.Corner:
          // The opposite corner is two places along the clockwise Corners order, so dragging
          // corner 0 (top-left) keeps corner 2 (bottom-right) fixed.
          PointF opposite = Corners(_origin)[(_corner + 2) % 4];
          _animation.CanvasRegion = Animation.ToRegion(Span(opposite, at));
          break;

        case DragKind.Draw:
          _animation.CanvasRegion = Animation.ToRegion(Span(_anchor, at));
          break;
      }

      e.Handled = true;
      Invalidate();
      // RegionChanged fires on every move of a drag; RegionCommitted fires once, on release.
      RegionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      if (_drag == DragKind.None) return;

      _drag = DragKind.None;
      e.Handled = true;
      // The frame is recomputed so a region dragged past the old content bounds can be scrolled
      // to.
      Refresh();
      RegionCommitted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds a rectangle from a fixed corner towards the pointer in any direction, with each side
    /// at least MinimumRegion: fixed corner (50,50) and pointer (45,80) give width 10, height 30, x
    /// 40, y 50.
    /// </summary>
    private static RectangleF Span(PointF fixedCorner, PointF point)
    {
      float width = Math.Max(Math.Abs(point.X - fixedCorner.X), MinimumRegion);
      float height = Math.Max(Math.Abs(point.Y - fixedCorner.Y), MinimumRegion);
      float x = point.X >= fixedCorner.X ? fixedCorner.X : fixedCorner.X - width;
      float y = point.Y >= fixedCorner.Y ? fixedCorner.Y : fixedCorner.Y - height;
      return new RectangleF(x, y, width, height);
    }

    private static Cursor CornerCursor(int corner)
    {
      switch (corner)
      {
        case 0: return Cursors.SizeTopLeft;
        case 1: return Cursors.SizeTopRight;
        case 2: return Cursors.SizeBottomRight;
        case 3: return Cursors.SizeBottomLeft;
        default: return Cursors.Default;
      }
    }

    private static int HitCorner(RectangleF region, PointF point)
    {
      PointF[] corners = Corners(region);
      for (int i = 0; i < corners.Length; i++)
        if (Math.Abs(corners[i].X - point.X) <= GripRadius + 2 && Math.Abs(corners[i].Y - point.Y) <= GripRadius + 2) return i;

      return -1;
    }

    private void UpdateCursor(PointF point)
    {
      if (!Enabled || _animation == null || !_animation.HasCanvasRegion) { Cursor = Cursors.Default; return; }

      bool adjustable = !_animation.CanvasFixedResolution;
      RectangleF region = ToControl(_animation.CanvasRegion);

      // With a region present, the cursor follows MouseDownHandler's priority: grip, then move,
      // then crosshair for drawing.
      int corner = adjustable ? HitCorner(region, point) : -1;
      if (corner >= 0) { Cursor = CornerCursor(corner); return; }
      if (region.Contains(point)) { Cursor = Cursors.Move; return; }

      Cursor = adjustable ? Cursors.Crosshair : Cursors.Default;
    }

    private enum DragKind
    {
      None,
      Move,
      Corner,
      Draw,
    }
  }
}
