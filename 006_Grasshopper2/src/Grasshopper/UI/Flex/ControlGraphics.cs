/*
 * Wraps an Eto Graphics object and switches its transform between control space and content space
 * on demand. Reading Control or Content calls InstateProjection, which saves the transform and
 * multiplies by the control's ControlToContent matrix when entering content space, and disposes
 * that saved state to restore it when returning. ProjectionState hands out a disposable that
 * remembers the current space and reinstates it when disposed. The bitmap constructor pairs the
 * Graphics with a private inert control so the same drawing code can target an image, and the
 * Adjust methods scale sizes by ScreenScale.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.UI.Animation;

namespace Grasshopper.UI.Flex
{
  /// <summary>
  /// Provides context for performing graphical operations and keeps track of the projection state.
  /// </summary>
  public class ControlGraphics : IDisposable
  {
    /// <summary>
    /// Inert IFlexControl for bitmap drawing: both Map overloads return their input unchanged,
    /// navigation, registration and redraw calls do nothing, and nothing in this class raises its
    /// events.
    /// </summary>
    private sealed class BlankControl : IFlexControl
    {
      #region interface (trivial)

      public event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;

      public IFlexControl ParentControl
      {
        get; set;
      }
      public event EventHandler<ControlDrawEventArgs> Draw;
      public event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;
      public event EventHandler<WindowSelectionEventArgs> WindowSelection;

      public FloatingButtonCollection FloatingButtons
        => null;

      public ControlBorder Border
      {
        get; set;
      }
      public RectangleF OuterBounds
      {
        get; set;
      }
      public RectangleF InnerBounds
      {
        get; set;
      }
      public RectangleF ScreenBounds
      {
        get; set;
      }
      public RectangleF InnerScreenBounds
      {
        get; set;
      }

      public IMatrix ControlToContent
      {
        get; set;
      }
      public IMatrix ContentToControl
      {
        get; set;
      }

      public PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to)
        => point;

      public RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to)
        => rectangle;


      public RectangleF VisibleFrame
      {
        get; set;
      }
      public RectangleF ContentBounds
      {
        get; set;
      }

      public RectangleF ComputeWrappingBounds(PointF location)
        => InnerBounds;

      public bool IntegerOrigin
      {
        get; set;
      }
      public bool DrawContentBoundary
      {
        get; set;
      }
      public bool DrawScrollbars
      {
        get; set;
      }
      public bool AllowPan
      {
        get; set;
      }
      public bool AllowZoom
      {
        get; set;
      }
      public ContentResizeBehaviour ResizeBehaviour
      {
        get; set;
      }
      public FeedbackLocation ZoomFeedbackLocation
      {
        get; set;
      }
      public float MinimumZoom
      {
        get; set;
      }
      public float MaximumZoom
      {
        get; set;
      }

      public Projection Projection
      {
        get; set;
      }
      public void Navigate(ContentPosition position, Duration duration)
      {
      }
      public void Navigate(PointF point, (float, float) zoomLimits, Duration duration)
      {
      }
      public void Navigate(RectangleF point, (float, float) zoomLimits, Duration duration)
      {
      }
      public void BeginWindowSelect()
      {
      }
      public void EndWindowSelect()
      {
      }
      public IResponsive FocusObject
        => null;
      public IEnumerable<IInteraction> Interactions
      {
        get; set;
      }
      public void PushInteraction(IInteraction interaction)
      {
      }
      public IEnumerable<IResponsive> Responsives
      {
        get { yield break; }
      }
      public void RegisterIResponsive(IResponsive responsive, CoordinateSystem system)
      {
      }
      public void UnregisterIResponsive(IResponsive responsive)
      {
      }
      public bool IsDropTarget
      {
        get; set;
      }
      public bool IsDragSource
      {
        get; set;
      }

      public void DrawWindowSelectionFill() {}
      public void DrawWindowSelectionFill(Brush fill) {}
      public void DrawWindowSelectionEdge() {}
      public void DrawWindowSelectionEdge(Pen edge) {}

      public void ScheduleRedraw() {}
      public void ScheduleRedraw(TimeSpan delay) {}
      /// <summary>
      /// Returns Value1 directly without consulting any clock.
      /// </summary>
      public T Animate<T>(Animated<T> animated)
      {
        return animated.Value1;
      }
      public float AnimatedZoomFactor(ZoomThreshold threshold)
      {
        return 1.0f;
      }

      /// <summary>
      /// Both draw times always report DateTime.MinValue.
      /// </summary>
      public DateTime DrawStartTime
      {
        get
        {
          return DateTime.MinValue;
        }
      }
      public DateTime DrawEndTime
      {
        get
        {
          return DateTime.MinValue;
        }
      }
      #endregion
    }

    /// <summary>
    /// Captures the owner's projection mode at construction and reinstates it on Dispose. Example:
    /// created while in mode 1, the caller reads Content (mode 2), then disposal calls
    /// InstateProjection(1), which restores the saved transform.
    /// </summary>
    private sealed class ProjectionCache : IDisposable
    {
      public ProjectionCache(ControlGraphics owner)
      {
        _graphics = owner;
        _projection = owner._projection;
      }
      private readonly int _projection;
      private readonly ControlGraphics _graphics;

      void IDisposable.Dispose()
      {
        _graphics.InstateProjection(_projection);
      }
    }

    /// <summary>
    /// Projection mode: 1 is control space, 2 is content space, and Dispose sets it to 0.
    /// </summary>
    private int _projection;
    /// <summary>
    /// Saved transform state taken on entering content space; it is disposed and cleared on
    /// returning to control space.
    /// </summary>
    private IDisposable _projectionState;
    private readonly Graphics _graphics;

    public ControlGraphics(IFlexControl control, Graphics graphics)
    {
      if (control == null)
        throw new ArgumentNullException("control");
      if (graphics == null)
        throw new ArgumentNullException("graphics");

      // Starts in control space with no saved transform state.
      _projection = 1; // Control
      _graphics = graphics;

      AssociatedControl = control;
      Zoom = control.Projection.Zoom;
      IsDisposed = false;
      ScreenScale = Eto.Forms.Screen.PrimaryScreen.LogicalPixelSize;
    }

    public ControlGraphics(Bitmap bitmap)
    {
      if (bitmap == null)
        throw new ArgumentNullException("bitmap");

      _projection = 1; // Control
      _graphics = new Graphics(bitmap);

      // Every bounds rectangle matches the bitmap, both matrices are created by Matrix.Create and
      // zoom is 1, so control and content coordinates coincide.
      var fake = new BlankControl()
      {
        AllowPan = false,
        AllowZoom = false,
        Border = new ControlBorder(0, Colors.Black),
        OuterBounds = new Rectangle(0, 0, bitmap.Width, bitmap.Height)
      };
      fake.InnerBounds = fake.OuterBounds;
      fake.ContentBounds = fake.OuterBounds;

      fake.Projection = new Projection(new PointF(0.0f, 0.0f), 1.0f);
      fake.ControlToContent = Matrix.Create();
      fake.ContentToControl = Matrix.Create();

      AssociatedControl = fake;
      Zoom = fake.Projection.Zoom;
      IsDisposed = false;
      // A scale of 1 makes every Adjust overload return its input unchanged in value, so bitmap
      // output is in raw pixels.
      ScreenScale = 1;
    }

    public void Dispose()
    {
      // A second Dispose throws instead of being ignored.
      if (IsDisposed)
        throw new ObjectDisposedException("Control graphics were already disposed.");

      IsDisposed = true;
      _projection = 0;

      _graphics.Dispose();
    }

    public bool IsDisposed { get; private set; }

    public IFlexControl AssociatedControl { get; }
    public float Zoom { get; }

    /// <summary>
    /// Intended for a using block, so that a Control or Content switch inside the block is undone
    /// at its end.
    /// </summary>
    public IDisposable ProjectionState()
    {
      return new ProjectionCache(this);
    }

    /// <summary>
    /// Does nothing when already in the requested mode. Going to 1 disposes the saved state,
    /// restoring the pre-content transform, and going to 2 saves the transform first and then
    /// applies ControlToContent. Any other value leaves everything unchanged.
    /// </summary>
    private void InstateProjection(int projection)
    {
      if (_projection == projection)
        return;

      if (projection == 1)
      {
        _projection = 1;

        _projectionState.Dispose();
        _projectionState = null;
      }

      if (projection == 2)
      {
        _projection = 2;

        _projectionState = _graphics.SaveTransformState();
        _graphics.MultiplyTransform(AssociatedControl.ControlToContent);
      }
    }
    /// <summary>
    /// Returns the same Graphics object as Content, so a reference kept from here draws in content
    /// space after a later Content read.
    /// </summary>
    public Graphics Control
    {
      get
      {
        InstateProjection(1);
        return _graphics;
      }
    }

    public Graphics Content
    {
      get
      {
        InstateProjection(2);
        return _graphics;
      }
    }

    /// <summary>
    /// A new Context is created on each read.
    /// </summary>
    public Context ControlContext
    {
      get { return Context.CreateFromControl(this); }
    }

    public Context ContentContext
    {
      get { return Context.CreateFromContent(this); }
    }

    /// <summary>
    /// Multiplier applied by every Adjust overload; ResetScreenScale reloads it from the primary
    /// screen.
    /// </summary>
    public float ScreenScale { get; set; }

    public void ResetScreenScale()
    {
      ScreenScale = Eto.Forms.Screen.PrimaryScreen.LogicalPixelSize;
    }

    /// <summary>
    /// Rounds with Math.Round's default to-even rule, so 3 at a scale of 1.5 gives 4.5, which
    /// rounds to 4.
    /// </summary>
    public int Adjust(int value)
    {
      return (int)Math.Round(value * ScreenScale);
    }

    public float Adjust(float value)
    {
      return value * ScreenScale;
    }

    public double Adjust(double value)
    {
      return value * ScreenScale;
    }
  }
}
