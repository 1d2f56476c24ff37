using System;


using Eto.Drawing;

using Grasshopper2.Extensions;

using Vector2d = Rhino.Geometry.Vector2d;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Defines the means to project between canvas-space (or Control Space) and content-space.
  /// Projections are immutable, you need to construct a new object in order to zoom and
  /// pan.
  /// </summary>
  public class Projection
  {
    /// <summary>
    /// Initialises a new projection with a specified origin and zoom.
    /// </summary>
    /// <param name="origin">Location of content (0,0) in control-space.</param>
    /// <param name="zoom">Scaling factor between content and canvas.</param>
    public Projection(PointF origin, Single zoom)
    {
      // Rejects zero and negative zoom, which keeps ZoomInverse finite.
      if (zoom < 0.000001f)
        throw new ArgumentException("zoom must be bigger than 1e-6");

      this.Origin = origin;
      this.Zoom = zoom;
      this.ZoomInverse = 1.0f / zoom;
    }

    public static Projection operator *(Projection a, Projection b)
    {
      if (a is null)
        throw new ArgumentNullException(nameof(a));
      if (b is null)
        throw new ArgumentNullException(nameof(b));

      // Composes b inside a: b's origin is scaled by a's zoom, then offset. For a=(10,10)@2 and
      // b=(5,0)@3 the result is (20,10)@6.
      var origin = a.Origin + (b.Origin * a.Zoom);
      var zoom = a.Zoom * b.Zoom;

      return new Projection(origin, zoom);
    }

    /// <summary>
    /// The origin of the canvas; the location in control-space where content x=0 and y=0.
    ///
    /// To convert from control-space to content-space, do:
    ///
    ///   Point ptControl = GetMousePoint();
    ///   Point ptCanvasOffset = control.ProjectionWithFocus.Origin;
    ///
    ///   Point ptContent = new Point ((ptControl.X - ptCanvasOffset.X) / canvasZoom, (ptControl.Y - ptCanvasOffset.Y) / canvasZoom);
    /// </summary>
    public PointF Origin { get; }

    /// <summary>
    /// Scaling factor between content and control spaces.
    /// </summary>
    public Single Zoom { get; }

    /// <summary>
    /// The inverse of <see cref="Zoom"/>, useful to save costly divisions inside loops.
    /// Otherwise returns '1.0f / Zoom'.
    /// </summary>
    public Single ZoomInverse { get; }

    public Single ContentPixelsPerControlPixel { get { return this.ZoomInverse; } }
    public Single ControlPixelsPerContentPixel { get { return this.Zoom; } }

    public IMatrix TransformMatrix
    {
      get
      {
        // Scale times translation maps content to control as p*Zoom + Origin, matching the mapping
        // described on Origin.
        var mscale = Matrix.FromScale(Zoom, Zoom);
        var mtran = Matrix.FromTranslation(Origin);
        return Matrix.Multiply(mscale, mtran);
      }
    }

    /// <summary>
    /// Creates a projection that uses the same zoom as this one, but
    /// has a new origin.
    /// </summary>
    public Projection SetOrigin(PointF origin)
    {
      // Returns the same instance when nothing changes, so reference checks can detect a no-op.
      if (this.Origin == origin)
        return this;

      return new Projection(origin, this.Zoom);
    }

    /// <summary>
    /// Creates a projection that uses the same origin as this one, but
    /// has a new zoom value.
    /// </summary>
    public Projection SetZoom(Single zoom)
    {
      if (this.Zoom == zoom)
        return this;

      return new Projection(this.Origin, zoom);
    }

    /// <summary>
    /// Creates a projection whose zoom is the same as this one, but whose
    /// origin causes the provided point to be exactly in the centre of the
    /// provided bounds rectangle.
    /// </summary>
    /// <param name="centre">Content-space point that needs to be displayed.</param>
    /// <param name="frame">Control-space bounds to display the content-space point in.</param>
    public Projection SetCentre(PointF centre, RectangleF frame)
    {
      // Content to control is p*Zoom + Origin, so Origin = frameMiddle - Zoom*centre.
      var x = this.Zoom * centre.X;
      var y = this.Zoom * centre.Y;

      var originX = frame.MiddleX - x;
      var originY = frame.MiddleY - y;
      var origin = new PointF(originX, originY);

      return new Projection(origin, this.Zoom);
    }

    /// <summary>
    /// Creates a projection that changes both the zoom, and the origin to use all available canvas-space.
    /// </summary>
    /// <param name="bounds">Bounds of the visible canvas (usually <see cref="FlexControl.InnerBounds"/>).</param>
    /// <param name="focus">Content-space rectangle to focus on (usually <see cref="FlexControl.ContentBounds"/>).</param>
    /// <param name="minZoom">Minimal zoom factor to allow.</param>
    /// <param name="maxZoom">Maximal zoom factor to allow.</param>
    /// <returns>A new projection with a new origin and zoom.</returns>
    public Projection SetFrame(RectangleF bounds, RectangleF focus, Single minZoom, Single maxZoom)
    {
      // Degenerate bounds or focus would divide by zero or give an infinite zoom, so the
      // projection is returned unchanged.
      if (bounds.Width < 0.000001f || bounds.Height < 0.000001f)
        return this;
      if (focus.Width < 0.00000000000000000000000000000001f || focus.Height < 0.00000000000000000000000000000001f)
        return this;

      var zx = bounds.Width / focus.Width;
      var zy = bounds.Height / focus.Height;

      // Uses the smaller ratio so the whole focus rectangle fits. For bounds 200x100 and focus
      // 100x100, zoom is min(2,1)=1.
      var newZoom = FloatingPointExtensionMethods.Clip(Math.Min(zx, zy), minZoom, maxZoom);

      var originX = newZoom * focus.MiddleX;
      var originY = newZoom * focus.MiddleY;

      var newX = bounds.MiddleX - originX;
      var newY = bounds.MiddleY - originY;

      return new Projection(new PointF(newX, newY), newZoom);
    }

    /// <summary>
    /// Creates a new projection that performs a pan operation.
    /// </summary>
    /// <param name="start">Mouse drag start coordinate.</param>
    /// <param name="end">Mouse drag end coordinate.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformPan(PointF start, PointF end)
    {
      return this.PerformPan(new SizeF(end.X - start.X, end.Y - start.Y));
    }

    /// <summary>
    /// Creates a new projection that performs a pan operation.
    /// </summary>
    /// <param name="motion">Mouse drag delta vector.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformPan(SizeF motion)
    {
      if (motion.IsZero)
        return this;

      var origin = this.Origin + motion;
      return new Projection(origin, this.Zoom);
    }

    /// <summary>
    /// Creates a new projection that performs a vertical zoom operation.
    /// </summary>
    /// <param name="start">Mouse drag start coordinate.</param>
    /// <param name="end">Mouse drag end coordinate.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformZoom(PointF start, PointF end)
    {
      return this.PerformZoom(start, end, 0.01f, 25.00f);
    }

    /// <summary>
    /// Creates a new projection that performs a vertical zoom operation.
    /// Resulting values are clipped to [min,max].
    /// </summary>
    /// <param name="start">Mouse drag start coordinate.</param>
    /// <param name="end">Mouse drag end coordinate.</param>
    /// <param name="minimumZoom">Minimal allowed zoom coefficient.</param>
    /// <param name="maximumZoom">Maximal allowed zoom coefficient.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformZoom(PointF start, PointF end, Single minimumZoom, Single maximumZoom)
    {
      // Dragging upward gives a positive value and zooms in; each 100 pixels doubles the zoom, and
      // 2^(0.01*100)=2.
      var vertical = start.Y - end.Y;

      if (Math.Abs(vertical) < 1.5f) return this; //Dead-zone this operation.

      var coefficient = (Single) Math.Pow(2.0, 0.01 * vertical);

      var zoom = this.Zoom * coefficient;

      zoom = Math.Min(zoom, maximumZoom);
      zoom = Math.Max(zoom, minimumZoom);

      // This check comes before snapping, so a zoom clamped to the same value keeps the same
      // instance.
      if (zoom == this.Zoom) return this; // Would actually have no effect.

      // Snaps values near 1 to exactly 1, so a 1:1 view is easy to hit and stays stable.
      if (zoom > 0.95f && zoom < 1.05f)
        zoom = 1.00f; //Dead-zone 1.0 zoom.

      if (zoom < 1.00f && zoom > 0.90f && this.Zoom > 1.00f)
        zoom = 1.00f; // Only dead-zone when going from 0.9 -> 1.1 or 1.1 -> 0.9.
      if (zoom > 1.00f && zoom < 1.10f && this.Zoom < 1.00f)
        zoom = 1.00f;

      return new Projection(this.Origin, zoom);
    }

    /// <summary>
    /// Creates a new projection that performs a vertical dolly-zoom operation.
    /// </summary>
    /// <param name="start">Mouse drag start coordinate.</param>
    /// <param name="end">Mouse drag end coordinate.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformDollyZoom(PointF start, PointF end)
    {
      return this.PerformDollyZoom(start, end, 0.01f, 25.00f);
    }

    /// <summary>
    /// Creates a new projection that performs a vertical dolly-zoom operation.
    /// Resulting values are clipped to [min,max].
    /// </summary>
    /// <param name="start">Mouse drag start coordinate.</param>
    /// <param name="end">Mouse drag end coordinate.</param>
    /// <param name="minimumZoom">Minimal allowed zoom coefficient.</param>
    /// <param name="maximumZoom">Maximal allowed zoom coefficient.</param>
    /// <returns>A new projection.</returns>
    public Projection PerformDollyZoom(PointF start, PointF end, Single minimumZoom, Single maximumZoom)
    {
      var trivialZoom = this.PerformZoom(start, end, minimumZoom, maximumZoom);

      // Projection does not override Equals here, so this compares references; PerformZoom returns
      // this for no-ops.
      if (trivialZoom.Equals(this))
        return this; // Preserve object identity if nothing actually happens.

      // Keeps the content under start fixed on screen: the offset from origin to start is scaled
      // by the zoom ratio.
      var pointRelative = new Vector2d(start.X - this.Origin.X, start.Y - this.Origin.Y);
      pointRelative *= trivialZoom.Zoom / this.Zoom;

      var pointOriginX = (float) (start.X - pointRelative.X);
      var pointOriginY = (float) (start.Y - pointRelative.Y);

      var newOrigin = new PointF(pointOriginX, pointOriginY);
      var newZoom = trivialZoom.Zoom;

      return new Projection(newOrigin, newZoom);
    }

    /// <summary>
    /// Creates a new projection whose origin is shifted along every edge where the
    /// mapped content bounds leave a gap inside the control bounds.
    /// </summary>
    /// <param name="control"></param>
    /// <returns>A new projection.</returns>
    public Projection CushionProjection(IFlexControl control)
    {
      if (control is null)
        throw new ArgumentNullException(nameof(control));

      var bounds = control.InnerBounds;

      // Get the exterior of the outer bounds in control space.
      var outerContent = control.Map(control.ContentBounds, CoordinateSystem.Content, CoordinateSystem.Control);

      // Zero-sized mapped content has no edges to cushion against.
      if (outerContent.IsZero)
        return this;

      // Determine a target origin.
      float cushion_l = outerContent.Left - bounds.Left;
      float cushion_r = bounds.Right - outerContent.Right;
      float cushion_t = outerContent.Top - bounds.Top;
      float cushion_b = bounds.Bottom - outerContent.Bottom;

      // Is there even a cushioning update required?
      if (cushion_l <= 0.0f &&
          cushion_r <= 0.0f &&
          cushion_t <= 0.0f &&
          cushion_b <= 0.0f)
        return this;

      var N = 1.0;
      double targetOriginX = this.Origin.X;
      double targetOriginY = this.Origin.Y;

      // Shifts by the square root of each gap, so repeated calls ease content toward the edges; a
      // 16-pixel gap moves 4 pixels.
      if (cushion_l > 0.0f) targetOriginX -= N * Math.Sqrt(cushion_l);
      if (cushion_r > 0.0f) targetOriginX += N * Math.Sqrt(cushion_r);

      if (cushion_t > 0.0f) targetOriginY -= N * Math.Sqrt(cushion_t);
      if (cushion_b > 0.0f) targetOriginY += N * Math.Sqrt(cushion_b);

      return this.SetOrigin(new PointF((float) targetOriginX, (float) targetOriginY));
    }

    /// <summary>
    /// Creates a new projection that is a linear interpolation between a and b's coordinates.
    /// </summary>
    public static Projection Interpolate(Projection a, Projection b, float factor)
    {
      // Endpoints return the input instances unchanged. Zoom is interpolated linearly, not
      // geometrically.
      if (factor.Equals(0.0f)) return a;
      if (factor.Equals(1.0f)) return b;

      var x = a.Origin.MoveTo(b.Origin, factor);
      var z = (1.0f - factor) * a.Zoom + (factor * b.Zoom);

      return new Projection(x, z);
    }
  }
}
