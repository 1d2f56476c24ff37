/*
 * Maps content to control space as control = Origin + Zoom × content, and derives new projections
 * for panning, zooming, framing and animation. Operations return either a new instance or this
 * when nothing changes, so an unchanged result can be detected by reference.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
namespace Grasshopper.UI.Flex
{
  /// <summary>
  /// Encapsulates the projection of a flex-control. Projections are immutable
  /// and expose a transformation matrix.
  /// All geometry on a flex-control is expressed in content space.
  /// </summary>
  public class Projection
  {
    /// <summary>
    /// A zoom below 1e-6, including zero or negative, throws, which keeps ZoomInverse finite.
    /// </summary>
    public Projection(PointF origin, Single zoom)
    {
      if (zoom < 0.000001f) { throw new ArgumentException("zoom must be bigger than 1e-6"); }
      Origin = origin;
      Zoom = zoom;
      ZoomInverse = 1.0f / zoom;
    }

    /// <summary>
    /// Composes the two projections, applying b first and then a: a.Origin + a.Zoom × (b.Origin +
    /// b.Zoom × p) expands to the origin and zoom below.
    /// </summary>
    public static Projection operator *(Projection a, Projection b)
    {
      if (a is null) { throw new ArgumentNullException(nameof(a)); }
      if (b is null) { throw new ArgumentNullException(nameof(b)); }
      PointF origin = a.Origin + b.Origin * a.Zoom;
      Single zoom = a.Zoom * b.Zoom;
      return new Projection(origin, zoom);
    }

    // Properties
    public PointF Origin { get; }
    public Single Zoom { get; }
    public Single ZoomInverse { get; }
    public Single ContentPixelsPerControlPixel => ZoomInverse;
    public Single ControlPixelsPerContentPixel => Zoom;

    public IMatrix TransformMatrix
    {
      get
      {
        IMatrix zoom = Matrix.FromScale(Zoom, Zoom);
        IMatrix origin = Matrix.FromTranslation(Origin);
        return Matrix.Multiply(zoom, origin);
      }
    }

    // Helper methods
    public Projection SetOrigin(PointF origin)
    {
      if (Origin == origin) { return this; }
      return new Projection(origin, Zoom);
    }

    public Projection SetZoom(Single zoom)
    {
      if (Zoom == zoom) { return this; }
      return new Projection(Origin, zoom);
    }

    /// <summary>
    /// Shifts the origin so the content point centre lands on the middle of frame, keeping the
    /// zoom.
    /// </summary>
    public Projection SetCentre(PointF centre, RectangleF frame)
    {
      Single cx = Zoom * centre.X;
      Single cy = Zoom * centre.Y;
      Single mx = frame.MiddleX - cx;
      Single my = frame.MiddleY - cy;
      return new Projection(new PointF(mx, my), Zoom);
    }

    /// <summary>
    /// Zooms so focus fits inside bounds on both axes, clipped to the limits, then centres it. For
    /// example, bounds 800×600 and focus 400×100 give ratios 2 and 6, so the zoom is 2.
    /// </summary>
    public Projection SetFrame(RectangleF bounds, RectangleF focus, Single minZoom, Single maxZoom)
    {
      if (bounds.Width < 0.000001f || bounds.Height < 0.000001f) { return this; }
      if (focus.Width < 0.00000000000000000000000000000001f) { return this; }
      if (focus.Height < 0.00000000000000000000000000000001f) { return this; }

      Single zx = bounds.Width / focus.Width;
      Single zy = bounds.Height / focus.Height;
      Single zoom = Math.Min(zx, zy).Clip(minZoom, maxZoom);

      Single cx = zoom * focus.MiddleX;
      Single cy = zoom * focus.MiddleY;
      Single mx = bounds.MiddleX - cx;
      Single my = bounds.MiddleY - cy;
      return new Projection(new PointF(mx, my), zoom);
    }

    public Projection PerformPan(PointF start, PointF end)
    {
      return PerformPan(new SizeF(end.X - start.X, end.Y - start.Y));
    }

    public Projection PerformPan(SizeF motion)
    {
      if (motion.IsZero) { return this; }
      return new Projection(Origin + motion, Zoom);
    }

    public Projection PerformZoom(PointF start, PointF end)
    {
      return PerformZoom(start, end, 0.01f, 25.0f);
    }

    /// <summary>
    /// Each 100 pixels of upward drag doubles the zoom, and each 100 pixels down halves it; moves
    /// under 1.5 pixels are ignored. Results near 1 snap to 1: anything within 0.95–1.05, or a step
    /// crossing 1 that lands within 0.1 of it. For example, from 1.3 a 50-pixel downward drag gives
    /// about 0.92, which snaps to 1.
    /// </summary>
    public Projection PerformZoom(PointF start, PointF end, Single minimumZoom, Single maximumZoom)
    {
      Single dy = start.Y - end.Y;
      if (Math.Abs(dy) < 1.5) { return this; }
      Single power = (Single) Math.Pow(2.0, 0.01 * dy);
      Single zoom = Zoom * power;
      zoom = Math.Min(zoom, maximumZoom);
      zoom = Math.Max(zoom, minimumZoom);
      if (zoom == Zoom) { return this; }
      if (zoom > 0.95f && zoom < 1.05f) { zoom = 1.0f; }
      if (zoom < 1.0f && zoom > 0.9f && Zoom > 1.0f) { zoom = 1.0f; }
      if (zoom > 1.0f && zoom < 1.1f && Zoom < 1.0f) { zoom = 1.0f; }
      return new Projection(Origin, zoom);
    }

    public Projection PerformDollyZoom(PointF start, PointF end)
    {
      return PerformDollyZoom(start, end, 0.01f, 25.0f);
    }

    /// <summary>
    /// Zooms about start by scaling its offset from the origin by the zoom ratio, so the content
    /// under start stays under it. This relies on PerformZoom returning this when nothing changes.
    /// </summary>
    public Projection PerformDollyZoom(PointF start, PointF end, Single minimumZoom, Single maximumZoom)
    {
      Projection zoom = PerformZoom(start, end, minimumZoom, maximumZoom);
      if (Equals(zoom, this)) { return this; }

      Rhino.Geometry.Vector2d p = new Rhino.Geometry.Vector2d(start.X - Origin.X, start.Y - Origin.Y) * (zoom.Zoom / Zoom);
      Single x = (Single) (start.X - p.X);
      Single y = (Single) (start.Y - p.Y);
      return new Projection(new PointF(x, y), zoom.Zoom);
    }

    /// <summary>
    /// Acts when the content, mapped to control space, leaves a gap inside the inner bounds. The
    /// origin then moves by the square root of the gap, so a 16-pixel left gap shifts the content 4
    /// pixels left. Gaps on opposite sides partly cancel.
    /// </summary>
    public Projection CushionProjection(IFlexControl control)
    {
      if (control == null) { throw new ArgumentNullException(nameof(control)); }
      RectangleF inner_bounds = control.InnerBounds;
      RectangleF outer_bounds = control.Map(control.ContentBounds, CoordinateSystem.Content, CoordinateSystem.Control);
      if (outer_bounds.IsZero) { return this; }

      Single distance_left = outer_bounds.Left - inner_bounds.Left;
      Single distance_right = inner_bounds.Right - outer_bounds.Right;
      Single distance_top = outer_bounds.Top - inner_bounds.Top;
      Single distance_bottom = inner_bounds.Bottom - outer_bounds.Bottom;
      if (distance_left <= 0.0f && distance_right <= 0.0f && distance_top <= 0.0f && distance_bottom <= 0.0f) { return this; }

      Double change_x = Origin.X;
      if (distance_left > 0.0f) { change_x -= 1.0 * Math.Sqrt(distance_left); }
      if (distance_right > 0.0f) { change_x += 1.0 * Math.Sqrt(distance_right); }

      Double change_y = Origin.Y;
      if (distance_top > 0.0f) { change_y -= 1.0 * Math.Sqrt(distance_top); }
      if (distance_bottom > 0.0f) { change_y += 1.0 * Math.Sqrt(distance_bottom); }

      // The zoom factor is not changed.
      return SetOrigin(new PointF((Single) change_x, (Single) change_y));
    }

    /// <summary>
    /// Factors 0 and 1 return the input instances themselves. Between them the zoom is linear, so
    /// factor 0.25 between zooms 1 and 5 gives 2.
    /// </summary>
    public static Projection Interpolate(Projection a, Projection b, Single factor)
    {
      if (factor.Equals(0.0f)) { return a; }
      if (factor.Equals(1.0f)) { return b; }

      PointF origin = a.Origin.MoveTo(b.Origin, factor);
      Single zoom = ((1.0f - factor) * a.Zoom) + (factor * b.Zoom);
      return new Projection(origin, zoom);
    }
  }
}
