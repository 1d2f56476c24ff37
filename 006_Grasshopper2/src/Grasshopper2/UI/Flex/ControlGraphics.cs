using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using JetBrains.Annotations;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// A set of graphics including the Eto graphics target, the associated interactive
  /// control, and the current graphics matrix.
  /// </summary>
  [PublicAPI]
  public class ControlGraphics : IDisposable
  {
    /// <summary>
    /// Projection modes: None after disposal, Control with no extra transform, Content with the
    /// control-to-content matrix multiplied in.
    /// </summary>
    private const int ProjectionNone = 0;
    private const int ProjectionControl = 1;
    private const int ProjectionContent = 2;

    private readonly bool _ownsGraphics;
    private int _projection;
    /// <summary>
    /// Holds the saved transform state only while content space is active; it is null in control
    /// space.
    /// </summary>
    private IDisposable _projectionState;
    private Graphics _graphics;

    /// <summary>
    /// Create a new graphics object for a specific control, projecting onto specific graphics.
    /// </summary>
    /// <param name="control">Associated control.</param>
    /// <param name="graphics">Rendering target.</param>
    public ControlGraphics(IFlexControl control, Graphics graphics)
    {
      if (control is null)
        throw new ArgumentNullException(nameof(control));
      if (graphics is null)
        throw new ArgumentNullException(nameof(graphics));
      // Starts in control space, so the first Content access saves the state and applies the
      // content transform.
      _projection = ProjectionControl;
      _graphics = graphics;
      AssociatedControl = control;
      Zoom = control.Projection.Zoom;
      IsDisposed = false;
      // Control-backed graphics use the primary screen density, while bitmap- and bounds-backed
      // graphics use a scale of 1.
      ScreenScale = Screen.PrimaryScreen.LogicalPixelSize;
    }

    /// <summary>
    /// Convenience method to create graphics that draw onto a bitmap, with no content region.
    /// </summary>
    public ControlGraphics(Bitmap bitmap) : this(bitmap, new RectangleF())
    {
    }

    /// <summary>
    /// Convenience method to create graphics that draw onto a bitmap. If the region is
    /// not empty, content space maps the region onto the bitmap bounds.
    /// </summary>
    public ControlGraphics(Bitmap bitmap, RectangleF region)
    {
      if (bitmap is null)
        throw new ArgumentNullException(nameof(bitmap));
      // Graphics built here on the bitmap belong to this object and are disposed with it; graphics
      // passed in by a caller are not.
      _ownsGraphics = true;
      Setup(new Graphics(bitmap),
            new RectangleF(0f, 0f, bitmap.Width, bitmap.Height),
            region);
    }

    /// <summary>
    /// Convenience method to create graphics for a control with the given bounds and
    /// no content region, so content space equals control space.
    /// </summary>
    public ControlGraphics(Graphics graphics, RectangleF bounds) : this(graphics, bounds, new RectangleF())
    {
    }

    /// <summary>
    /// Convenience method to create graphics for a control with the given bounds. If the
    /// region is not empty, content space maps the region onto the bounds.
    /// </summary>
    public ControlGraphics(Graphics graphics, RectangleF bounds, RectangleF region)
    {
      if (graphics is null)
        throw new ArgumentNullException(nameof(graphics));
      _ownsGraphics = false;
      Setup(graphics, bounds, region);
    }

    private void Setup(Graphics graphics, RectangleF bounds, RectangleF region)
    {
      _projection = ProjectionControl;
      _graphics = graphics;
      var fake = new BlankControl
      {
        AllowPan = false,
        AllowZoom = false,
        Border = new ControlBorder(0, Colors.Black),
        OuterBounds = bounds
      };
      fake.InnerBounds = fake.OuterBounds;
      fake.ContentBounds = fake.OuterBounds;
      var projection = new Projection(PointF.Empty, 1f);
      // A region whose width or height is 1e-6 or less is treated as empty, leaving an identity
      // projection with zoom 1, so content space equals control space.
      if (region.Width > 1e-06 && region.Height > 1e-06)
        projection = projection.SetFrame(fake.OuterBounds, region, 1e-06f, 1e+06f);
      fake.Projection = projection;
      IMatrix ctc;
      // Both matrices are clones, so inverting one leaves the projection's own matrix untouched.
      var clone = projection.TransformMatrix.Clone();
      ctc = clone;
      var clone2 = projection.TransformMatrix.Clone();
      clone2.Invert();
      IMatrix imatrix;
      imatrix = clone2;
      fake.ControlToContent = ctc;
      fake.ContentToControl = imatrix;
      AssociatedControl = fake;
      Zoom = fake.Projection.Zoom;
      IsDisposed = false;
      ScreenScale = 1f;
    }

    public void Dispose()
    {
      // A second Dispose throws instead of being ignored, so each instance must be disposed
      // exactly once.
      if (IsDisposed)
        throw new ObjectDisposedException("Control graphics were already disposed.");
      IsDisposed = true;
      // Any saved transform state is not restored here, so callers should return to control space
      // before disposing.
      _projection = ProjectionNone;
      if (_ownsGraphics)
        _graphics.Dispose();
    }

    /// <summary>
    /// Whether this object has been disposed.
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Interactive control associated with these graphics.
    /// </summary>
    public IFlexControl AssociatedControl { get; private set; }

    /// <summary>
    /// Current zoom value.
    /// </summary>
    public float Zoom { get; private set; }

    /// <summary>
    /// Returns a <see cref="IDisposable"/> object that will reset the graphics matrix
    /// to what it was when this method was called.
    /// </summary>
    /// <remarks>This method should only be used with a <c>using</c> statement.</remarks>
    public IDisposable ProjectionState()
    {
      // Records only the current mode; disposing it switches back to that mode, not to an exact
      // earlier matrix.
      return new ProjectionCache(this);
    }

    private void InstateProjection(int projection)
    {
      // Switching to the current mode does nothing, so repeated Content calls never stack the
      // transform.
      if (_projection == projection)
        return;
      if (projection == ProjectionControl)
      {
        _projection = ProjectionControl;
        // Restores the transform saved on entering content space, which also undoes the multiplied
        // content matrix.
        _projectionState.Dispose();
        _projectionState = null;
      }

      if (projection == ProjectionContent)
      {
        _projection = ProjectionContent;
        // The state must be saved before multiplying, so that leaving content space can undo
        // exactly this multiplication.
        _projectionState = _graphics.SaveTransformState();
        _graphics.MultiplyTransform(AssociatedControl.ControlToContent);
      }
    }

    /// <summary>
    /// Activate <see cref="Eto.Drawing.Graphics"/> for control space.
    /// If content space was active, its transform is removed.
    /// </summary>
    public Graphics Control
    {
      get
      {
        // Switching to control space can discard transforms applied directly to the graphics while
        // content space was active.
        InstateProjection(ProjectionControl);
        return _graphics;
      }
    }

    /// <summary>
    /// Activate <see cref="Eto.Drawing.Graphics"/> for content space.
    /// Content space stays active until <see cref="Control"/> is called.
    /// </summary>
    public Graphics Content
    {
      get
      {
        // Stays in content space until Control is accessed or a ProjectionState scope ends.
        InstateProjection(ProjectionContent);
        return _graphics;
      }
    }

    /// <summary>
    /// Context for drawing in control space.
    /// </summary>
    public Context ControlContext => Context.CreateFromControl(this);

    /// <summary>
    /// Context for drawing in content space.
    /// </summary>
    public Context ContentContext => Context.CreateFromContent(this);

    /// <summary>
    /// Device-independent scale used whilst drawing. This property may affect sizes of
    /// objects measured or drawn with the current <see cref="Control"/> or <see cref="Content"/>.
    /// </summary>
    public float ScreenScale { get; set; }

    /// <summary>
    /// Reset <see cref="ScreenScale"/> to the logical pixel size of the primary screen.
    /// </summary>
    public void ResetScreenScale()
    {
      ScreenScale = Screen.PrimaryScreen.LogicalPixelSize;
    }

    /// <summary>
    /// Scales the argument by <see cref="ScreenScale"/> and rounds the result.
    /// </summary>
    public int Adjust(int value)
    {
      // Rounds to the nearest integer with banker's rounding, e.g. 3 at scale 1.5 gives 4.5, which
      // becomes 4.
      return (int)Math.Round(value * ScreenScale);
    }

    /// <summary>
    /// Scales the argument by <see cref="ScreenScale"/>.
    /// </summary>
    public float Adjust(float value)
    {
      return value * ScreenScale;
    }

    /// <summary>
    /// Scales the argument by <see cref="ScreenScale"/>.
    /// </summary>
    public double Adjust(double value)
    {
      return value * ScreenScale;
    }

    private sealed class BlankControl : IFlexControl
    {
      public event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;
      public event EventHandler<WindowSelectionEventArgs> WindowSelection;

      public IFlexControl ParentControl { get; set; }
      public FloatingButtonCollection FloatingButtons => null;
      public ControlBorder Border { get; set; }
      public RectangleF OuterBounds { get; set; }
      public RectangleF InnerBounds { get; set; }
      public RectangleF ScreenBounds { get; set; }
      public RectangleF InnerScreenBounds { get; set; }
      public IMatrix ControlToContent { get; set; }
      public IMatrix ContentToControl { get; set; }
      public PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to)
      {
        return point;
      }

      public RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to)
      {
        return rectangle;
      }

      public RectangleF VisibleFrame { get; set; }
      public RectangleF ContentBounds { get; set; }
      public RectangleF ComputeWrappingBounds(PointF location)
      {
        return InnerBounds;
      }

      public bool IntegerOrigin { get; set; }
      public bool DrawContentBoundary { get; set; }
      public bool DrawScrollbars { get; set; }
      public bool AllowPan { get; set; }
      public bool AllowZoom { get; set; }
      public ContentResizeBehaviour ResizeBehaviour { get; set; }
      public FeedbackLocation ZoomFeedbackLocation { get; set; }
      public float MinimumZoom { get; set; }
      public float MaximumZoom { get; set; }
      public Projection Projection { get; set; }
      public void Navigate(ContentPosition position, UI.Animation.Duration duration)
      {
      }

      public void Navigate(PointF point, (float Min, float Max) zoomLimits, UI.Animation.Duration duration)
      {
      }

      public void Navigate(RectangleF point, (float Min, float Max) zoomLimits, UI.Animation.Duration duration)
      {
      }

      public void BeginWindowSelect()
      {
      }

      public void EndWindowSelect()
      {
      }

      public IResponsive FocusObject => null;
      public System.Collections.Generic.IEnumerable<IResponsive> ResponsivesForwards { get { yield break; } }
      public void RegisterIResponsive(IResponsive responsive)
      {
      }

      public void UnregisterIResponsive(IResponsive responsive)
      {
      }

      public bool IsDropTarget { get; set; }
      public bool IsDragSource { get; set; }
      public event EventHandler<ControlDrawEventArgs> Draw;
      public event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;
      public DateTime DrawStartTime => DateTime.MinValue;
      public DateTime DrawEndTime => DateTime.MinValue;
      public void DrawWindowSelectionFill()
      {
      }

      public void DrawWindowSelectionFill(Brush fill)
      {
      }

      public void DrawWindowSelectionEdge()
      {
      }

      public void DrawWindowSelectionEdge(Pen edge)
      {
      }

      public void ScheduleRedraw()
      {
      }

      public void ScheduleRedraw(TimeSpan delay)
      {
      }

      public T Animate<T>(UI.Animation.Animated<T> animated)
      {
        // Returns the first value immediately, since nothing is animated without a live control.
        return animated.Value1;
      }

      public float AnimatedZoomFactor(ZoomThreshold threshold)
      {
        return 1.0f;
      }
    }

    private sealed class ProjectionCache : IDisposable
    {
      private readonly int _projection;
      private readonly ControlGraphics _graphics;

      public ProjectionCache(ControlGraphics graphics)
      {
        _graphics = graphics;
        // Captures the mode when the scope opens; disposing a scope opened in mode None does
        // nothing, because that mode is never reinstated.
        _projection = graphics._projection;
      }

      void IDisposable.Dispose()
      {
        _graphics.InstateProjection(_projection);
      }
    }
  }
}
