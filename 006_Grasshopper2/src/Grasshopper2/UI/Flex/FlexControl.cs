using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Interactions;
using Grasshopper2.UI.Sparkles;
using Grasshopper2.UI.Tooltip;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// A drawable canvas with a projection between control and content
  /// coordinates, floating buttons, responsives, gestures, window selection
  /// and paint scheduling.
  /// </summary>
  public class FlexControl : Drawable, IFlexControl
  {
    #region fields

    static readonly bool IsMacOS = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

    /// <summary>Convenience access to the default dwell delay.</summary>
    public static readonly TimeSpan DefaultDwellDelay = TimeSpan.FromMilliseconds(500);
    ControlBorder _border;
    RectangleF _contentBounds;
    RectangleF _resizeRegion;

    Projection _projection;
    const long ZoomDisplay = 5000000L;
    const long ZoomFade = 1500000L;

    FloatingButtonCollection _buttons;

    readonly FocusStack _focus;
    IResponsive _over;
    readonly Responsives _responsives;

    MouseDwellRecord _dwellRecord;
    Animated<float> _zoomStandard = Animators.Finished(1F, Duration.Normal, Motion.Linear);
    Animated<float> _zoomDetailed = Animators.Finished(0F, Duration.Normal, Motion.Linear);
    DateTime _zoomChanged = DateTime.MinValue;

    /// <summary>The delay before a dwell reports. <see cref="TimeSpan.Zero"/> or less disables dwell.</summary>
    public TimeSpan MouseDwellDelay { get; set; }

    /// <summary>
    /// The button of the last mouse up that looked like a single click,
    /// or <see cref="MouseButtons.None"/>.
    /// </summary>
    MouseButtons _lastClickButton = MouseButtons.None;

    /// <summary>A press and its release count as one click only while the pointer has not travelled further than this.</summary>
    const float ClickDistanceThreshold = 5F;

    ScrollGesture _gestureScroll;
    RotationGesture _gestureTwist;
    MagnificationGesture _gesturePinch;

    /// <summary>The graphics of this draw cycle, or <see langword="null"/> outside one.</summary>
    ControlGraphics _drawingGraphics;
    ISparkle[] _sparkles;
    PipelineSurface _pipelineSurface;

    // Set while the pipeline surface is painting us.
    bool _paintingFromPipelineSurface;

    // Paint scheduling.
    // The soonest the next redraw is owed, the timer that answers it, and
    // the lock that guards scheduling requests.
    TimeSpan _scheduleDelay;
    readonly Timer _scheduleTimer;
    readonly object _lock = new object();

    // Start and end of the last draw; the end is MaxValue while drawing.
    DateTime _drawTime0 = DateTime.MinValue;
    DateTime _drawTime1 = DateTime.MinValue;

    WindowSelection _windowSelection;

    /// <summary>
    /// Gets whether the canvas is currently drawn through a display pipeline surface.
    /// </summary>
    internal bool IsHostedOnDisplayPipeline => _pipelineSurface != null;

    /// <summary>
    /// Gets whether a display pipeline surface can be used at all.
    /// </summary>
    /// <param name="problem">If not, why.</param>
    internal static bool CanHostOnDisplayPipeline(out string problem)
    {
      return PipelineSurface.IsAvailable(out problem);
    }

    /// <summary>
    /// Switches a performer of canvas commands to their display pipeline.
    /// </summary>
    /// <param name="enable"><c>true</c> to hand the canvas to a pipeline
    /// drawable, <c>false</c> to draw it ourselves again.</param>
    /// <param name="problem">If it fails, why.</param>
    /// <returns><c>true</c> if the canvas is now as asked for.</returns>
    internal bool HostOnDisplayPipeline(bool enable, out string problem)
    {
      problem = null;
      // Asking for the current state does nothing and counts as success.
      if (enable == IsHostedOnDisplayPipeline) return true;

      if (enable)
      {
        PipelineSurface surface;
        if (!PipelineSurface.TryCreate(this, out surface, out problem))
          return false;

        // The surface takes over focus if we had it.
        bool hadFocus = HasFocus;

        _pipelineSurface = surface;
        Content = surface.Control;

        if (hadFocus)
          surface.Control.Focus();
        surface.Control.Invalidate();
        return true;
      }

      // The field is cleared before disposal, so any paint arriving meanwhile draws itself instead
      // of redirecting to a dying surface.
      var current = _pipelineSurface;
      _pipelineSurface = null;

      // Read before Content is cleared, for the same reason as when enabling.
      bool surfaceHadFocus = current.Control.HasFocus;
      Content = null;
      current.Dispose();

      if (surfaceHadFocus)
        Focus();
      Invalidate();
      return true;
    }

    /// <summary>Paint becomes a request to paint the surface holding us.</summary>
    bool RedirectPaintToPipelineSurface()
    {
      // While hosted, our own paint turns into an invalidate of the surface. The flag tells apart
      // the paint the surface drives, which must really draw, from a plain one; without it the two
      // would keep invalidating each other.
      var surface = _pipelineSurface;
      if (surface == null || _paintingFromPipelineSurface) return false;

      // While hosted, our own paint is replaced by a request to the surface,
      // which paints us in turn.
      surface.Control.Invalidate();
      return true;
    }

    /// <summary>Paints the canvas through <c>Rhino.UI.Controls.DisplayPipelineDrawable</c>.</summary>
    sealed class PipelineSurface : IDisposable
    {
      const string TypeName = "Rhino.UI.Controls.DisplayPipelineDrawable";

      /// <summary>
      /// The type is looked up by name through reflection, so this builds and runs against a
      /// Rhino.UI without it; every member below may be null.
      /// </summary>
      static readonly Type _type = typeof(global::Rhino.UI.EtoExtensions).Assembly.GetType(TypeName, throwOnError: false);
      static readonly System.Reflection.PropertyInfo _isSupported = _type?.GetProperty("IsSupported",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
      static readonly System.Reflection.EventInfo _paintEvent = _type?.GetEvent("Paint",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
      static readonly System.Reflection.PropertyInfo _canFocus = _type?.GetProperty("CanFocus",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

      readonly FlexControl _owner;
      readonly EventHandler<PaintEventArgs> _paintHandler;

      /// <summary>Whether Rhino.UI on hand carries the pipeline drawable at all.</summary>
      public static bool IsAvailable(out string problem)
      {
        if (_type == null)
        {
          problem = "This Rhino.UI has no " + TypeName + ".";
          return false;
        }

        if (_paintEvent == null || _paintEvent.EventHandlerType !=
          typeof(EventHandler<PaintEventArgs>))
        {
          problem = TypeName + " has no Paint event of type EventHandler<PaintEventArgs>. " +
                    "Has it been renamed?";
          return false;
        }

        if (!typeof(Control).IsAssignableFrom(_type))
        {
          problem = TypeName + " is not an Eto.Forms.Control.";
          return false;
        }

        // IsSupported is optional. Only an explicit false rules the surface out; a missing
        // property counts as supported.
        if (_isSupported?.GetValue(null) is bool supported && !supported)
        {
          problem = "DisplayPipelineDrawable has no handler on this platform yet.";
          return false;
        }

        problem = null;
        return true;
      }

      /// <returns><c>false</c> if it cannot be made, with <paramref name="problem"/> saying why.</returns>
      public static bool TryCreate(FlexControl owner, out PipelineSurface surface, out string problem)
      {
        surface = null;

        if (!IsAvailable(out problem)) return false;

        Control raw;
        try { raw = (Control)Activator.CreateInstance(_type); }
        catch (System.Reflection.TargetInvocationException ex)
        {
          problem = "Creating " + TypeName + " failed: " +
                    (ex.InnerException?.Message ?? ex.Message);
          return false;
        }
        catch (Exception ex)
        {
          problem = "Creating " + TypeName + " failed: " + ex.Message;
          return false;
        }

        surface = new PipelineSurface(owner, raw);
        return true;
      }

      public Control Control { get; }

      private PipelineSurface(FlexControl owner, Control control)
      {
        _owner = owner;
        Control = control;

        _canFocus?.SetValue(control, owner.CanFocus);
        // Match the owner's background.
        control.BackgroundColor = owner.BackgroundColor;

        _paintHandler = SurfacePaint;
        // Paint is attached through reflection because the type is not known at compile time.
        // IsAvailable has already checked its handler type.
        _paintEvent.AddEventHandler(control, _paintHandler);

        control.MouseDown += SurfaceMouseDown;
        control.MouseMove += SurfaceMouseMove;
        control.MouseUp += SurfaceMouseUp;
        control.MouseDoubleClick += SurfaceMouseDoubleClick;
        control.MouseWheel += SurfaceMouseWheel;
        control.MouseEnter += SurfaceMouseEnter;
        control.MouseLeave += SurfaceMouseLeave;
        control.KeyDown += SurfaceKeyDown;
        control.KeyUp += SurfaceKeyUp;
        control.TextInput += SurfaceTextInput;
        control.GotFocus += SurfaceGotFocus;
        control.LostFocus += SurfaceLostFocus;
      }

      /// <summary>
      /// Unhooks everything the constructor hooked before disposing, so no owner handler runs on a
      /// dead control.
      /// </summary>
      public void Dispose()
      {
        var control = Control;
        _paintEvent.RemoveEventHandler(control, _paintHandler);

        control.MouseDown -= SurfaceMouseDown;
        control.MouseMove -= SurfaceMouseMove;
        control.MouseUp -= SurfaceMouseUp;
        control.MouseDoubleClick -= SurfaceMouseDoubleClick;
        control.MouseWheel -= SurfaceMouseWheel;
        control.MouseEnter -= SurfaceMouseEnter;
        control.MouseLeave -= SurfaceMouseLeave;
        control.KeyDown -= SurfaceKeyDown;
        control.KeyUp -= SurfaceKeyUp;
        control.TextInput -= SurfaceTextInput;
        control.GotFocus -= SurfaceGotFocus;
        control.LostFocus -= SurfaceLostFocus;

        control.Dispose();
      }

      void SurfacePaint(object sender, PaintEventArgs e)
      {
        // Copies the owner's background each paint, because the owner's colour may change after
        // the surface was made.
        if (Control.BackgroundColor != _owner.BackgroundColor)
          Control.BackgroundColor = _owner.BackgroundColor;

        // Marks that this paint comes from the surface, so OnPaint draws instead of redirecting.
        // The finally clears it even if drawing throws.
        _owner._paintingFromPipelineSurface = true;
        try { _owner.OnPaint(e); }
        finally { _owner._paintingFromPipelineSurface = false; }
      }

      void SurfaceMouseDown(object sender, MouseEventArgs e) => _owner.OnMouseDown(e);
      void SurfaceMouseMove(object sender, MouseEventArgs e) => _owner.OnMouseMove(e);
      void SurfaceMouseUp(object sender, MouseEventArgs e) => _owner.OnMouseUp(e);
      void SurfaceMouseDoubleClick(object sender, MouseEventArgs e) => _owner.OnMouseDoubleClick(e);
      void SurfaceMouseWheel(object sender, MouseEventArgs e) => _owner.OnMouseWheel(e);
      void SurfaceMouseEnter(object sender, MouseEventArgs e) => _owner.OnMouseEnter(e);
      void SurfaceMouseLeave(object sender, MouseEventArgs e) => _owner.OnMouseLeave(e);
      void SurfaceKeyDown(object sender, KeyEventArgs e) => _owner.OnKeyDown(e);
      void SurfaceKeyUp(object sender, KeyEventArgs e) => _owner.OnKeyUp(e);
      void SurfaceTextInput(object sender, TextInputEventArgs e) => _owner.OnTextInput(e);
      void SurfaceGotFocus(object sender, EventArgs e) => _owner.OnGotFocus(e);
      void SurfaceLostFocus(object sender, EventArgs e) => _owner.OnLostFocus(e);
    }

    #endregion

    public FlexControl()
    : base()
    {
      CanFocus = true;

      AllowPan = false;
      AllowZoom = false;

      // The default zoom range is 1% to 2500%; navigation, resize, wheel and pinch all clamp to
      // these.
      MinimumZoom = 0.01f;
      MaximumZoom = 25.0f;

      IntegerOrigin = true;
      ZoomFeedbackLocation = FeedbackLocation.Bottom;
      ResizeBehaviour = ContentResizeBehaviour.RetainOrigin;

      MouseDwellDelay = DefaultDwellDelay;

      BackgroundColor = SystemColors.Control;

      _scheduleTimer = new Timer(ScheduleTimerCallback);

      Projection = new Projection(PointF.Empty, 1.0f);
      UpdateMapping();

      _focus = new FocusStack(this);
      _responsives = new Responsives(this);

      _resizeRegion = RectangleF.Empty;

      InitialiseGestures();
      CreateFloatingButtons();
    }

    /// <summary>
    /// Virtual method to allow derived classes the opportunity to create their own floating buttons via <see cref="FloatingButtons"/>.
    /// This method is called in the constructor, after responsives are initialised.
    /// </summary>
    protected virtual void CreateFloatingButtons()
    {
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Cleared on load and on load complete, so the next size change takes the view at that
      // moment rather than one from before layout.
      _resizeRegion = RectangleF.Empty;
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      _resizeRegion = RectangleF.Empty;
    }

    /// <summary>
    /// Gets or sets the flex control this control belongs to, if any.
    /// </summary>
    public IFlexControl ParentControl { get; set; }

    #region borders

    /// <summary>
    /// Gets or sets the border of this control.
    /// </summary>
    public ControlBorder Border
    {
      get
      {
        if (_border == null)
          return new ControlBorder(0, Colors.Black);
        else
          return _border;
      }
      set
      {
        _border = value;
        Invalidate();
      }
    }

    /// <summary>
    /// Gets the bounds, in Control CoordinateSystem, of this control.
    /// </summary>
    public RectangleF OuterBounds => Bounds;

    /// <summary>
    /// Gets the bounds, in Control CoordinateSystem, of the interior of this control.
    /// </summary>
    public RectangleF InnerBounds
    {
      get
      {
        RectangleF rectangle = new RectangleF(0, 0, Width, Height);
        rectangle.AdjustSides((float)-Border.Size);
        return rectangle;
      }
    }

    /// <summary>
    /// Gets the bounds, in Screen CoordinateSystem, of this control.
    /// </summary>
    public RectangleF ScreenBounds
    {
      get
      {
        RectangleF rectangle = new Rectangle(0, 0, Width, Height);
        return Map(rectangle, CoordinateSystem.Control, CoordinateSystem.Screen);
      }
    }

    /// <summary>
    /// Gets the inner bounds, in Screen CoordinateSystem, of this control.
    /// </summary>
    public RectangleF InnerScreenBounds => Map(InnerBounds, CoordinateSystem.Control, CoordinateSystem.Screen);

    #endregion

    #region mapping

    /// <summary>
    /// Updates the bidirectional mapping between Control and Content CoordinateSystems.
    /// </summary>
    protected void UpdateMapping()
    {
      // Note the naming: ControlToContent holds the projection matrix itself and ContentToControl
      // its inverse. Map relies on this pairing, so swapping them would invert every mapping.
      var xform   = Projection.TransformMatrix.Clone();
      var inverse = Projection.TransformMatrix.Clone();
      inverse.Invert();
      ControlToContent = xform;
      ContentToControl = inverse;
    }

    /// <summary>
    /// Gets the current transformation matrix from the Control CoordinateSystem to the Content CoordinateSystem.
    /// </summary>
    public IMatrix ControlToContent { get; private set; }

    /// <summary>
    /// Gets the current transformation matrix from the Content CoordinateSystem to the Control CoordinateSystem.
    /// </summary>
    public IMatrix ContentToControl { get; private set; }

    /// <summary>
    /// Maps a point from one coordinate system to another, accounting for position and zoom.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <param name="from">The coordinate system to map from.</param>
    /// <param name="to">The coordinate system to map to.</param>
    public PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to)
    {
      if (from == to)
        return point;

      // Every conversion passes through Control space. Screen and Content sources are first turned
      // into Control and then mapped again.
      if (from == CoordinateSystem.Screen)
      {
        point = PointFromScreen(point);
        return Map(point, CoordinateSystem.Control, to);
      }

      if (from == CoordinateSystem.Content)
      {
        point = ControlToContent.TransformPoint(point);
        return Map(point, CoordinateSystem.Control, to);
      }

      if (to == CoordinateSystem.Screen)
        return PointToScreen(point);

      return ContentToControl.TransformPoint(point);
    }

    /// <summary>
    /// Maps a rectangle from one coordinate system to another, accounting for position and zoom.
    /// </summary>
    /// <param name="rectangle">The rectangle.</param>
    /// <param name="from">The coordinate system to map from.</param>
    /// <param name="to">The coordinate system to map to.</param>
    public RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to)
    {
      if (from == to)
        return rectangle;

      if (from == CoordinateSystem.Screen)
      {
        rectangle = RectangleFromScreen(rectangle);
        return Map(rectangle, CoordinateSystem.Control, to);
      }

      if (from == CoordinateSystem.Content)
      {
        rectangle = Matrix.TransformRectangle(ControlToContent, rectangle);
        return Map(rectangle, CoordinateSystem.Control, to);
      }

      if (to == CoordinateSystem.Screen)
        return RectangleToScreen(rectangle);

      return Matrix.TransformRectangle(ContentToControl, rectangle);
    }

    /// <summary>
    /// Gets the rectangle, in Content CoordinateSystem,
    /// that defines the visible portion of the content.
    /// </summary>
    public RectangleF VisibleFrame => Map(InnerBounds, CoordinateSystem.Control, CoordinateSystem.Content);

    /// <summary>
    /// The rectangle, in Content CoordinateSystem, that defines the
    /// available portion of the content. Used in scrollbar rendering, and in navigation.
    /// </summary>
    public RectangleF ContentBounds
    {
      get => _contentBounds;
      set
      {
        if (value != _contentBounds)
        {
          _contentBounds = value;
          Invalidate();
        }
      }
    }

    #endregion

    /// <summary>
    /// Computes a reasonable bounding rectangle that attempts
    /// to account for non-visible sections of the display.
    /// </summary>
    /// <param name="location">A point, in Control CoordinateSystem,
    /// near which to give a relevant bounding rectangle.</param>
    public RectangleF ComputeWrappingBounds(PointF location)
    {
      Screen screen = Screen.FromPoint(this.Map(location, CoordinateSystem.Control, CoordinateSystem.Screen));
      RectangleF workingArea = this.Map(screen.WorkingArea, CoordinateSystem.Screen, CoordinateSystem.Control);
      RectangleF intersection = RectangleF.Intersect(this.InnerBounds, workingArea);

      if (intersection.IsEmpty) return workingArea;
      return intersection;
    }

    #region resizing

    /// <summary>
    /// Gets or sets whether the projection origin is rounded to whole pixels.
    /// </summary>
    public Boolean IntegerOrigin { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates how to treat projection when the component is resized.
    /// </summary>
    public ContentResizeBehaviour ResizeBehaviour { get; set; }

    /// <summary>
    /// Adapts to changes in component size.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnSizeChanged(EventArgs e)
    {
      // The first resize (or one after OnLoad cleared the region) takes the current view as the
      // region to keep.
      if (_resizeRegion.IsEmpty)
        _resizeRegion = VisibleFrame;

      switch (ResizeBehaviour)
      {
        case ContentResizeBehaviour.RetainCentre:
          if (!_resizeRegion.IsEmpty)
          {
            // Grow/shrink, using centre of region as anchor.
            RectangleF region = _resizeRegion;
            Projection = Projection.SetCentre(region.Center, InnerBounds);
            // Restored because setting Projection overwrites _resizeRegion with the new visible
            // frame; keeping the original stops repeated resizes from drifting.
            _resizeRegion = region;
          }
          break;

        case ContentResizeBehaviour.RetainVisible:
          if (!_resizeRegion.IsEmpty)
          {
            // Grow/shrink, showing the same visible region.
            RectangleF region = _resizeRegion;
            Projection = Projection.SetFrame(InnerBounds, region, MinimumZoom, MaximumZoom);
            _resizeRegion = region;
          }
          break;

        case ContentResizeBehaviour.RetainOrigin:
          // The origin is already anchored - nothing to adjust.
          break;
      }

      base.OnSizeChanged(e);
    }

    #endregion

    #region projection

    /// <summary>
    /// Gets or sets whether the user may pan the content.
    /// </summary>
    public bool AllowPan { get; set; }

    /// <summary>
    /// Gets or sets whether the user may zoom the content.
    /// </summary>
    public bool AllowZoom { get; set; }

    /// <summary>
    /// Gets or sets the smallest zoom factor allowed.
    /// </summary>
    public float MinimumZoom { get; set; }

    /// <summary>
    /// Gets or sets the largest zoom factor allowed.
    /// </summary>
    public float MaximumZoom { get; set; }

    /// <summary>
    /// Fires when the projection origin or zoom changes.
    /// </summary>
    public event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;

    /// <summary>
    /// Gets or sets the projection between Control and Content CoordinateSystems.
    /// Null values are ignored.
    /// </summary>
    public Projection Projection
    {
      get => _projection;
      set
      {
        // Null and the very same instance are ignored. Equal origin and zoom in a new instance is
        // also ignored, but only after the origin rounding below.
        if (value == null) return;
        if (ReferenceEquals(_projection, value)) return;

        // Rounding comes before the equality check, so a sub-pixel move that rounds to the current
        // origin changes nothing and raises no event.
        if (IntegerOrigin)
          value = value.SetOrigin(value.Origin.ToPoint());

        // No event is raised for the very first projection, because there is no old one to report.
        ProjectionChangedEventArgs args = null;
        if (_projection != null)
        {
          if (_projection.Origin.Equals(value.Origin) && _projection.Zoom.Equals(value.Zoom))
            return;
          args = new ProjectionChangedEventArgs(_projection, value);
        }

        // Marks the zoom change time that drives the on-screen zoom percentage; pans do not show
        // it.
        if (_projection != null && !_projection.Zoom.Equals(value.Zoom))
          _zoomChanged = DateTime.UtcNow;

        _projection = value;
        // The matrices must be rebuilt before handlers run, so that Map gives the new result
        // inside ProjectionChanged.
        UpdateMapping();

        if (args != null)
          ProjectionChanged?.Invoke(this, args);

        UpdateZoomAnimators(value.Zoom);
        // Records the new visible region, so that a later resize under RetainCentre or
        // RetainVisible keeps what is shown now.
        _resizeRegion = VisibleFrame;
        Invalidate();
      }
    }

    /// <summary>
    /// Aims the zoom threshold animators at the new zoom factor.
    /// </summary>
    void UpdateZoomAnimators(float zoomNew)
    {
      // Adding a value aims the animator at 1 or 0. The animators start finished at 1 and 0, so a
      // canvas that never zooms reports standard on and detailed off.
      if (zoomNew >= (float)Settings.ZoomThresholdStandard)
        _zoomStandard += 1F;
      else
        _zoomStandard += 0F;

      if (zoomNew >= (float)Settings.ZoomThresholdDetailed)
        _zoomDetailed += 1F;
      else
        _zoomDetailed += 0F;
    }

    /// <summary>
    /// Gets the animated factor, between zero and one, of the specified zoom threshold.
    /// </summary>
    public float AnimatedZoomFactor(ZoomThreshold threshold)
    {
      switch (threshold)
      {
        case ZoomThreshold.Detailed:
          return _zoomDetailed.ValueNow;
        case ZoomThreshold.Standard:
          return _zoomStandard.ValueNow;
        default:
          throw new ArgumentException($"Unknown zoom threshold: '{threshold}'.");
      }
    }

    #endregion

    #region graphics

    /// <summary>
    /// Gets or sets whether to draw the content boundary.
    /// </summary>
    public bool DrawContentBoundary { get; set; }

    /// <summary>
    /// Gets or sets whether to draw scroll-bars.
    /// </summary>
    public bool DrawScrollbars { get; set; }

    /// <summary>
    /// Gets or sets a location to draw zoom change feedback, or set to "<see cref="FeedbackLocation.Nowhere"/>" to disable it.
    /// </summary>
    public FeedbackLocation ZoomFeedbackLocation { get; set; }

    /// <summary>
    /// Draws zoom feedback, if enabled.
    /// </summary>
    private void PaintZoomChangeFeedback()
    {
      // Early out
      if (ZoomFeedbackLocation == FeedbackLocation.Nowhere)
        return;


      // Paint zoom transition for feedback
      long age = (_drawTime0 - _zoomChanged).Ticks;

      // Ticks are 100 ns, so the text shows fully for 0.5 s after a zoom change, then fades over
      // 0.15 s. For example, an age of 5750000 gives an opacity of 0.5.
      float opacity = 0F;
      if (age < ZoomDisplay)
        opacity = 1.0f;
      else if (age < ZoomDisplay + ZoomFade)
        opacity = 1F - (age - ZoomDisplay) / (float)ZoomFade;

      // _zoomChanged starts at MinValue, so before any zoom the age is huge and nothing is drawn.
      if (opacity < 0.01f) return; // Invisible

      // Create the text
      string text;
      // Smaller zooms get more decimals so that small values do not all read as 0%. A zoom of
      // 0.005 shows "0.50%".
      if (Projection.Zoom < 0.01f)
        text = string.Format("{0:0.00}%", Projection.Zoom * 100);
      else if (Projection.Zoom < 0.1f)
        text = string.Format("{0:0.0}%", Projection.Zoom * 100);
      else
        text = string.Format("{0:N0}%", Projection.Zoom * 100);

      float sizef = 20F;
      // The text grows as it fades; at an opacity of 0.5 it is drawn at 30 instead of 20.
      if (opacity < 0.95f)
        sizef = sizef + (1f - opacity)*sizef;
      Font fnt = StandardFonts.Sans(FontSize.Large, FontStyle.Bold).Resize(sizef);
      Color col = new Color(0F, 0F, 0F, 0.5f * opacity);

      // Draw the text
      _drawingGraphics.Control.DrawCenteredText(FeedbackPoint(ZoomFeedbackLocation, 150), fnt, col, text);

      // Keeps frames coming for as long as the feedback is visible; once the opacity drops below
      // 0.01 the early return stops asking.
      ScheduleRedraw();
    }

    /// <summary>
    /// The control point at which to position feedback of the specified size.
    /// </summary>
    private PointF FeedbackPoint(FeedbackLocation location, float width)
    {
      // Far off-screen, so a stray draw is never seen.
      if (location == FeedbackLocation.Nowhere)
        return new PointF(-1000, -1000);

      RectangleF innerBounds = InnerBounds;

      if (location == FeedbackLocation.Centre)
        return innerBounds.Center;

      RectangleF rail = FloatingButtonRail;

      switch (location)
      {
        case FeedbackLocation.Top:
          {
            RectangleF bounds = RectangleF.FromCenter(rail.MiddleTop, new SizeF(width, 24));

            // If a floating button rail is in the way, move down one step.
            if (_buttons != null)
            {
              foreach (var button in _buttons.VisibleButtons)
              {
                if (button.Position is not (FloatingPosition.TopLeft or FloatingPosition.TopRight)) continue;
                if (!bounds.Intersects(button.BoundsUx)) continue;
                // Moves the text one step down (24 high plus a 12 margin) on the first overlap
                // only. It is not checked again, so a second row of buttons may still overlap.
                bounds.Y += 24 + 12f; // Height and margin
                break;
              }
            }

            return bounds.Center;
          }
        case FeedbackLocation.Bottom:
          {
            RectangleF bounds = RectangleF.FromCenter(rail.MiddleBottom, new SizeF(width, 24));

            // If a floating button rail is in the way, move up one step.
            if (_buttons != null)
            {
              foreach (var button in _buttons.VisibleButtons)
              {
                if (button.Position is not (FloatingPosition.BottomLeft or FloatingPosition.BottomRight)) continue;
                if (!bounds.Intersects(button.BoundsUx)) continue;
                bounds.Y -= 24 + 12f; // Height and margin
                break;
              }
            }

            return bounds.Center;
          }
        default:
          throw new ArgumentOutOfRangeException($"Unrecognized feedback location: {location.ToString()}");
      }
    }

    /// <summary>
    /// Draws the fill part of whatever window selection exists currently.
    /// May only be called during paint events.
    /// </summary>
    public void DrawWindowSelectionFill()
    {
      using (var fill = new SolidBrush(OpenColor.Blue4.WithA(0.5f)))
        DrawWindowSelectionFill(fill);
    }

    /// <summary>
    /// Draws the fill part of whatever window selection exists currently.
    /// May only be called during paint events. The mechanical part of
    /// <see cref="DrawWindowSelectionFill()"/>, separated for testing
    /// purposes.
    /// </summary>
    public void DrawWindowSelectionFill(Brush fill)
    {
      // _drawTime1 is MaxValue only between the start and end of OnPaint, so this is the
      // paint-time check; _drawingGraphics is null outside it.
      if (_drawTime1 != DateTime.MaxValue)
        throw new InvalidOperationException($"{nameof(DrawWindowSelectionFill)}() may only be called during paint events.");

      // If window selection is available, display it.
      var selection = _windowSelection;
      if (selection == null
        || selection.Box.IsEmpty)
        return;

      // Tells OnPaint that a Draw handler already painted the selection, so it is not drawn a
      // second time on top.
      selection.IsDrawn = true;
      using (_drawingGraphics.ProjectionState())
        _drawingGraphics.Content.FillRectangle(fill, selection.Box);
    }

    /// <summary>
    /// Draws the edge part of whatever window selection exists currently.
    /// May only be called during paint events.
    /// </summary>
    public void DrawWindowSelectionEdge()
    {
      // If window selection is available, display it.
      var selection = _windowSelection;
      if (selection == null)
        return;

      // The pen width is the inverse of the zoom because the box is drawn in content space, which
      // keeps the line about one pixel wide at any zoom.
      using (var edge = new Pen(OpenColor.Blue7, Projection.ZoomInverse))
      {
        if (selection.IsCrossing)
          edge.DashStyle = new DashStyle(0, 3, 3);

        DrawWindowSelectionEdge(edge);
      }
    }

    /// <summary>
    /// Draws the edge part of whatever window selection exists currently.
    /// </summary>
    public void DrawWindowSelectionEdge(Pen edge)
    {
      if (_drawTime1 != DateTime.MaxValue)
        throw new InvalidOperationException($"{nameof(DrawWindowSelectionEdge)}() may only be called during paint events.");

      // If window selection is available, display it.
      var selection = _windowSelection;
      if (selection == null
        || selection.Box.IsEmpty)
        return;

      selection.IsDrawn = true;
      using (_drawingGraphics.ProjectionState())
        _drawingGraphics.Content.DrawRectangle(edge, selection.Box);
    }

    public void AddSparkle(ISparkle sparkle)
    {
      if (sparkle is null) throw new ArgumentNullException(nameof(sparkle));
      // With animations off, sparkles are dropped and never stored.
      if (Settings.Animations == false) return;

      if (_sparkles is null)
        _sparkles = new[] { sparkle };
      else
        _sparkles = _sparkles.Insert(_sparkles.Length, sparkle);

      Invalidate();
    }

    void PaintSparkles()
    {
      if (_drawingGraphics == null) return;
      if (_sparkles == null) return;
      // An empty array left behind by RemoveAll is turned back into null, one paint later.
      if (_sparkles.Length == 0) { _sparkles = null; return; }

      foreach (var sparkle in _sparkles)
        sparkle.Draw(_drawingGraphics);

      // Finished sparkles are removed after this frame draws them, so each one draws at least
      // once.
      _sparkles = _sparkles.RemoveAll(sparkle => !sparkle.Sparkling);
    }

    #endregion

    #region scheduling

    /// <summary>
    /// Schedules a redraw now. Multiple calls have no effect until the
    /// paint that answers the first.
    /// </summary>
    public void ScheduleRedraw()
    {
      ScheduleRedraw(TimeSpan.Zero);
    }

    /// <summary>
    /// Schedules a redraw at least the given time from now, unless a sooner
    /// one is already arranged.
    /// </summary>
    public void ScheduleRedraw(TimeSpan delay)
    {
      FlexRedrawDiagnostics.Record("redraw requested");

      lock (_lock)
      {
        // Only a sooner request replaces the owed one. _scheduleDelay is TimeSpan.Zero until the
        // first paint sets it to MaxValue, so every request before that first paint returns here.
        if (delay >= _scheduleDelay) return;

        _scheduleDelay = delay;
        StartSchedule();
      }
    }

    /// <summary>
    /// Arms the timer for the redraw owed, unless a draw is under way or
    /// nothing is owed.
    /// </summary>
    void StartSchedule()
    {
      lock (_lock)
      {
        // During a draw the timer is not armed; the paint's finally block calls back in to arm
        // whatever was asked for meanwhile.
        if (_drawTime1 == DateTime.MaxValue) return; // Still in a draw.
        if (_scheduleDelay == TimeSpan.MaxValue) return; // Nothing owed.

        int millis = (int)_scheduleDelay.TotalMilliseconds;
        // The timer fires at least 10 ms out, so a zero delay still waits 10 ms, and it fires once
        // only. Casting to int means a delay over about 24.8 days wraps.
        _scheduleTimer.Change(millis < 10 ? 10 : millis, Timeout.Infinite);
      }
    }

    void ScheduleTimerCallback(object state)
    {
      FlexRedrawDiagnostics.CountTimerRedraw();
      // The timer calls back on a pool thread, so invalidation is marshalled to the UI thread.
      Application.Instance.AsyncInvoke(() => Invalidate());
    }

    #region animation support

    /// <summary>
    /// Reads an animated value at the time of the current draw, and
    /// schedules the redraw its motion needs. A value that is settled
    /// asks for nothing more.
    /// </summary>
    public T Animate<T>(Animated<T> animated)
    {
      DateTime now = _drawTime0;
      // Outside paint _drawTime0 is the start of the last draw, which may be long past, so the
      // current time is used instead.
      if (_drawTime1 != DateTime.MaxValue)
      {
        // Called outside paint, where the draw time is old.
        now = DateTime.UtcNow;
      }

      var value = animated.Evaluate(now);
      // A finished animation asks for nothing, so a settled canvas stops redrawing.
      if (animated.State == State.Finished) return value;
      if (animated.State == State.Busy)
      {
        // Still changing, so another frame is wanted.
        ScheduleRedraw();
        return value;
      }

      // Not yet begun. Wait until it does, unless that is very soon.
      var wait = animated.Time0 - now;
      // A start within 100000 ticks (10 ms) is treated as now, since the timer's 10 ms floor would
      // give the same wait anyway.
      if (wait.Ticks <= 100000L)
        ScheduleRedraw();
      else
        ScheduleRedraw(wait);

      return value;
    }

    /// <summary>The start time of the last exposure.</summary>
    DateTime IFlexControl.DrawStartTime => _drawTime0;

    /// <summary>The end time of the last exposure, or <see cref="DateTime.MaxValue"/> if unfinished.</summary>
    DateTime IFlexControl.DrawEndTime => _drawTime1;

    #endregion

    #endregion

    #region navigation

    /// <summary>Convenience method for a navigate animation using the specified content location.</summary>
    public void Navigate(ContentPosition position, Duration duration = Duration.Normal)
    {
      // An empty content bounds means there is nothing to go to.
      if (ContentBounds.IsEmpty) return;
    }

    /// <summary>Convenience method for a navigate animation.</summary>
    public void Navigate(PointF point, (float Min, float Max) zoomLimits, Duration duration = Duration.Normal)
    {
      var visible = VisibleFrame;
      // Keeps the visible size and moves only the centre onto the point.
      visible = visible.Move(point.X - visible.Center.X, point.Y - visible.Center.Y);
      Navigate(visible, zoomLimits, duration);
    }

    /// <summary>Convenience method for a navigate animation.</summary>
    public void Navigate(RectangleF frame, (float Min, float Max) zoomLimits, Duration duration = Duration.Normal)
    {
      Navigate(frame, zoomLimits, TimeSpan.FromMilliseconds((int)duration));
    }

    /// <summary>Navigate from the current position, to a projection that frames the specified rectangle.</summary>
    /// <param name="frame">The new viewport, specified in Content CoordinateSystem.</param>
    /// <param name="zoomLimits">The minimum and maximum zoom values; values of zero or less keep the current zoom.</param>
    /// <param name="duration">The duration of the animation. If zero, there is no animation, just a direct jump.</param>
    public void Navigate(RectangleF frame, (float Min, float Max) zoomLimits, TimeSpan duration)
    {
      Projection p0 = Projection;
      var projection = p0;

      // A limit of zero or less pins that end to the current zoom; with both unset the zoom stays
      // put and only the centre moves.
      float zoomMin = p0.Zoom, zoomMax = p0.Zoom;
      if (zoomLimits.Min > 0) zoomMin = zoomLimits.Min;
      if (zoomLimits.Max > 0) zoomMax = zoomLimits.Max;

      // Sorting guards against a single given limit ending up on the wrong side of the current
      // zoom.
      Maths.Sort(ref zoomMin, ref zoomMax);
      // Framing uses the full control size, not InnerBounds, unlike the resize code.
      projection = projection.SetFrame(new RectangleF(0, 0, Width, Height), frame, zoomMin, zoomMax);

      if (duration.Ticks <= 0 || Settings.Animations == false)
      {
        Projection = projection;
        return;
      }

      var t0 = DateTime.UtcNow;
      var t1 = t0 + duration;
      DateTime now;
      // A blocking loop that pumps the UI with RunIteration until the end time passes. Input
      // events can run inside it, and its last frame lands at t of 1 or slightly past.
      do
      {
        now = DateTime.UtcNow;
        float t = (float)((now - t0).TotalSeconds / duration.TotalSeconds);

        t = (float)Maths.SmoothStep(t);

        Projection = Projection.Interpolate(p0, projection, t);

        this.InvalidateSafe();
        Application.Instance.RunIteration();

      } while (now < t1);
    }

    /// <summary>
    /// True if this control can accept a drop of an object.
    /// </summary>
    public bool IsDropTarget { get; set; }

    /// <summary>
    /// True if this control can supply a drag object.
    /// </summary>
    public bool IsDragSource { get; set; }
    #endregion

    #region buttons

    /// <summary>
    /// Gets the floating button rail in Control CoordinateSystem units, accounting for projection inset.
    /// </summary>
    protected virtual RectangleF FloatingButtonRail
    {
      get
      {
        RectangleF rail = InnerBounds;
        // A fixed inset of 15 control units. The width and height lose 1 more so that right and
        // bottom edges fall inside the last pixel.
        rail = rail.AdjustSides(-15); // Inset regardless of zoom
        rail.Width -= 1;
        rail.Height -= 1;
        return rail;
      }
    }

    /// <summary>
    /// Gets the floating buttons collection, which provide control-space floating user interface elements.
    /// </summary>
    public FloatingButtonCollection FloatingButtons => _buttons ??= new FloatingButtonCollection(this);

    #endregion

    #region responsives

    /// <summary>
    /// Gets the responsive that is currently focused, or <c>null</c>.
    /// </summary>
    public IResponsive FocusObject => _focus.Head;

    /// <summary>
    /// The responsive the pointer is resting on, while no button is down,
    /// or null. Set and cleared only by pointing.
    /// </summary>
    internal IResponsive OverObject
    {
      get => _over;
      set
      {
        // Leaving is told to the old target only. The new one gets MouseOver from
        // UpdateOverTarget, not here.
        if (ReferenceEquals(_over, value)) return;

        if (_over != null)
        {
          _over.Responder.MouseLeave();
          _over = null;
        }

        _over = value;
      }
    }

    /// <summary>
    /// Pushes focus to the specified responsive - one already in the responsives
    /// collection, or this responsive must be added to the responsives collection
    /// prior to calling.
    /// </summary>
    public void PushFocus(IResponsive responsive)
    {
      _focus.Push(responsive);
    }

    /// <summary>
    /// Releases focus to the specified responsive.
    /// </summary>
    /// <param name="responsive"></param>
    public void PopFocus(IResponsive responsive)
    {
      _focus.Pop(responsive);
    }

    /// <summary>
    /// Adjusts a response from a responsive that had focus - puts focus right
    /// when the responsive pushes or pops it, and gives the report back
    /// shaped the way the caller above is meant to take it.
    /// </summary>
    Response AdjustFocus(IResponsive responsive, Response response)
    {
      switch (response)
      {
        case Response.Ignored:
        case Response.Handled:
          return response;
        case Response.Capture:
          // A Capture from a responsive that is already the head is reported as Handled, so the
          // caller does not push it a second time.
          if (!ReferenceEquals(_focus.Head, responsive))
          {
            PushFocus(responsive);
            return Response.Capture;
          }
          return Response.Handled;
        case Response.Release:
          if (ReferenceEquals(_focus.Head, responsive))
          {
            _focus.Pop(responsive);
            // A release that had no effect reads as Ignored, so the event goes on down the chain
            // as if it had not been taken.
            if (!responsive.Responder.HadEffect)
              return Response.Ignored;

            // Release passes upward only when the focus stack is now empty; otherwise a lower
            // focus remains and the event counts as handled.
            if (_focus.IsEmpty) return Response.Release;
            return Response.Handled;
          }
          return Response.Handled;
      }
      throw new ArgumentOutOfRangeException("Unrecognised response: " + response.ToString());
    }

    /// <summary>
    /// Gets the responsive collection in creation order, from first to last.
    /// </summary>
    public IEnumerable<IResponsive> ResponsivesForwards => _responsives.Forwards;

    /// <summary>
    /// Gets the responsive collection in reverse creation order, from last to first.
    /// </summary>
    public IEnumerable<IResponsive> ResponsivesBackwards => _responsives.Backwards;

    /// <summary>
    /// Registers an object in the responsives collection - an object to whom responsive events will be relayed.
    /// </summary>
    /// <param name="responsive"></param>
    public void RegisterIResponsive(IResponsive responsive)
    {
      if (_responsives.Add(responsive))
        Invalidate();
    }

    /// <summary>
    /// Unregisters an object in the responsives collection - an object to whom responsive events will no longer be relayed.
    /// </summary>
    /// <param name="responsive"></param>
    public void UnregisterIResponsive(IResponsive responsive)
    {
      if (_responsives.Remove(responsive))
        Invalidate();
    }
    #endregion 

    #region mouse handlers

    /// <summary>
    /// Returns true if the control key is currently down.
    /// </summary>
    public static bool ControlKeyDown => Keyboard.Modifiers.HasFlag(Keys.Control);

    /// <summary>
    /// Returns true if the shift key is currently down.
    /// </summary>
    public static bool ShiftKeyDown => Keyboard.Modifiers.HasFlag(Keys.Shift);

    /// <summary>
    /// Returns true if the alt key is currently down.
    /// </summary>
    public static bool AltKeyDown => Keyboard.Modifiers.HasFlag(Keys.Alt);

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Cancel any active window selection with a keyboard shortcut
      if (e.Key == Keys.Escape && _windowSelection != null)
      {
        e.Handled = true;
        EndWindowSelect();
        return;
      }

      if (FocusKeyDown(e) != Response.Ignored)
      {
        e.Handled = true;
        return;
      }

      base.OnKeyDown(e);
    }

    Response FocusKeyDown(KeyEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive == null) return Response.Ignored;

      var response = responsive.Responder.KeyDown(e);
      response = AdjustFocus(responsive, response);
      return response;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (FocusKeyUp(e) != Response.Ignored)
      {
        e.Handled = true;
        return;
      }

      base.OnKeyUp(e);
    }

    Response FocusKeyUp(KeyEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive == null) return Response.Ignored;

      var response = responsive.Responder.KeyUp(e);
      response = AdjustFocus(responsive, response);
      return response;
    }

    protected override void OnTextInput(TextInputEventArgs e)
    {
      if (FocusTextInput(e) != Response.Ignored)
      {
        // Text taken by focus returns before the base class, which is how it is marked handled
        // here.
        return;
      }
      base.OnTextInput(e);
    }

    Response FocusTextInput(TextInputEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive == null) return Response.Ignored;

      var response = responsive.Responder.TextInput(e);
      response = AdjustFocus(responsive, response);
      return response;
    }

    /// <summary>
    /// Fires when the mouse <see cref="MouseDwellDelay"/> expires without having moved from the current location.
    /// The event handler is called back with cursor location in both Control and Content CoordinateSystems,
    /// which can be useful for "snap to object" actions.
    /// </summary>
    public event EventHandler<MouseDwellEventArgs> MouseDwell;

    /// <summary>
    /// Starts a dwell timer from the specified point, if the timer is enabled.
    /// </summary>
    /// <param name="point">The control location at which the cursor resides.</param>
    private void BeginDwellRecord(PointF point)
    {
      // A delay of zero or less turns dwell off, and any running timer is ended.
      if (MouseDwellDelay.Ticks <= 0)
      {
        EndDwellRecord();
        return;
      }

      if (_windowSelection != null)
      {
        EndDwellRecord();
        return;
      }

      var dwellRecord = _dwellRecord;
      if (dwellRecord != null)
      {
        // Any move stops the old timer. A new record is made even at the same point, restarting
        // the wait.
        if (dwellRecord.Point.Distance(point) > 0)
          EndDwellRecord();
      }

      _dwellRecord = new MouseDwellRecord(point, MouseDwellDelay, DwellRecordCallback);
    }

    /// <summary>
    /// Cancels any running mouse dwell timer and frees resources.
    /// </summary>
    private void EndDwellRecord()
    {
      _dwellRecord?.Stop();
      _dwellRecord = null;
    }


    /// <summary>
    /// Called back by the dwell record when the dwell timespan has elapsed.
    /// </summary>
    private void DwellRecordCallback()
    {
      try
      {
        // The record is taken and cleared first, so a second callback or a late one does nothing.
        var record = _dwellRecord;
        EndDwellRecord();

        if (record == null)
          return;

        if (MouseDwellDelay.Ticks <= 0)
          return;

        // No tooltip or dwell event fires while modifier keys are held, to keep them out of the
        // way of keyboard work.
        if (Keyboard.Modifiers != Keys.None)
        {
          Logger.Add(Level.Event, $"Tooltip: dwell ignored, {Keyboard.Modifiers} held down.");
          return;
        }

        // Uses the current pointer position rather than the dwell point, because the callback may
        // come after the pointer has left.
        var button = FloatingButtons.FindByPoint(Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Control));
        if (button != null)
        {
          if (!FloatingButtonTooltipOverride(button))
            Frame.Show(button.Icon, button.Name, button.Info, false, false);
          return;
        }

        var handler = MouseDwell;
        if (handler != null)
        {
          PointF screen = Mouse.Position;
          PointF controlPoint = Map(screen, CoordinateSystem.Screen, CoordinateSystem.Control);
          PointF contentPoint = Map(controlPoint, CoordinateSystem.Control, CoordinateSystem.Content);
          handler(this, new MouseDwellEventArgs(this, controlPoint, contentPoint));
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FlexControl.DwellRecordCallback()");
      }
    }

    /// <summary>A chance for derived classes to alter the FloatingButton tooltip response.</summary>
    protected virtual bool FloatingButtonTooltipOverride(FloatingButton button) => false;

    /// <summary>
    /// Releases mouse capture that is held while no button is down. When another application
    /// receives the mouse up, this control never learns of it and would otherwise keep the capture.
    /// </summary>
    private void ReleaseUnwarrantedMouseCapture()
    {
      // Does nothing while a button is still down, since capture is then held for a reason.
      if (Mouse.Buttons != MouseButtons.None) return;

      try
      {
        if (!IsMouseCaptured) return;
        ReleaseMouseCapture();
        Logger.Add(Level.Event, $"Mouse capture on {GetType().Name} released, it was held with no button down.");
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FlexControl.ReleaseUnwarrantedMouseCapture()");
      }
    }

    protected sealed override void OnMouseDown(MouseEventArgs e)
    {
      // A press outside the client area is not ours; leaving it unhandled lets it reach others.
      if (!(new Rectangle(0, 0, Width, Height)).Contains(e.Location))
      {
        e.Handled = false;
        return;
      }

      EndDwellRecord();
      e.Handled = true;
      // Recorded before any handler runs, so click detection and the floating-button up check see
      // this press.
      _mouseDownState = new MouseState(this, e);

      Invalidate();

      // Order matters: a responsive with focus comes first, then floating buttons, then
      // responsives from topmost to bottom, then the base class, and only then built-in zoom, pan
      // and window selection.
      if (MouseDownFocus(e) != Response.Ignored) return;
      if (MouseDownButtons(e) != Response.Ignored) return;
      if (MouseDownResponsives(e) != Response.Ignored) return;

      e.Handled = false;

      base.OnMouseDown(e);
      if (e.Handled) return;
      e.Handled = true;

      // The Control key with the alternate button zooms and the bare alternate button pans; each
      // interaction takes focus so that later moves and the release go to it.
      if (e.Buttons == MouseButtons.Alternate)
      {
        var keys = Keyboard.Modifiers;

        if (AllowZoom && keys == Keys.Control)
        {
          var zoom = new ZoomInteraction(this, e);
          PushFocus(zoom);
          _mouseDownState.Tag = zoom;
          return;
        }

        if (AllowPan && keys == Keys.None)
        {
          var pan = new PanInteraction(this, e);
          PushFocus(pan);
          _mouseDownState.Tag = pan;
          return;
        }
      }

      if (AutoWindowSelect && e.Buttons == MouseButtons.Primary) // Primary mouse button only
      {
        BeginWindowSelect();
        return;
      }

      // A press nobody took stays unhandled.
      e.Handled = false;
    }

    /// Records time and location of single left mouse down - for single click detection.
    MouseState _mouseDownState = MouseState.Empty;

    Response MouseDownFocus(MouseEventArgs e)
    {
      var focus = FocusObject;
      if (focus == null) return Response.Ignored;

      // Tagged even if focus ignores the press, so _mouseDownState records who was offered it.
      _mouseDownState.Tag = focus;

      var response = new ResponseMouseArgs(this, e);
      var responseStatus = focus.Responder.MouseDown(response);
      return AdjustFocus(focus, responseStatus);
    }

    Response MouseDownButtons(MouseEventArgs e)
    {
      var button = FloatingButtons.FindByPoint(e.Location);
      if (button == null) return Response.Ignored;

      if (button.Enabled)
      {
        _mouseDownState.Tag = button;
        button.RespondToMouseDown?.Invoke(button, e);
      }

      // A button swallows the press even when disabled, so nothing beneath it reacts.
      return Response.Handled;
    }

    Response MouseDownResponsives(MouseEventArgs e)
    {
      if (_responsives.Count == 0) return Response.Ignored;

      var response = new ResponseMouseArgs(this, e);

      // Goes from last to first, so the most recently registered responsive is treated as topmost.
      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];
        if (!responsive.Responder.IsCoincident(response.ControlLocation, response.ContentLocation)) continue;

        var responseStatus = responsive.Responder.MouseDown(response);
        if (responseStatus == Response.Ignored) continue;

        _mouseDownState.Tag = responsive;

        if (responseStatus == Response.Capture)
          PushFocus(responsive);
        else if (responseStatus == Response.Release)
          PopFocus(responsive);

        return responseStatus;
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseMove(MouseEventArgs e)
    {
      e.Handled = true;

      // With no button down, a move only updates hover and dwell and stays unhandled; dragging
      // starts only with a button pressed.
      if (e.Buttons == MouseButtons.None)
      {
        // Mouse capture may still be held from a release in another application; dropping it here
        // stops the control holding the pointer.
        ReleaseUnwarrantedMouseCapture();
        OnMouseOver(e);
        e.Handled = false;
        base.OnMouseMove(e);
        return;
      }

      // Otherwise begin dragging if necessary and applicable
      if (MouseMoveAdjustWindowSelection(e) != Response.Ignored) return;
      if (MouseMoveFocus(e) != Response.Ignored) return;
      e.Handled = false;
      base.OnMouseMove(e);
    }

    void OnMouseOver(MouseEventArgs e)
    {
      BeginDwellRecord(e.Location);
      MouseMoveAdjustFloatingButtons(e);
      UpdateOverTarget(e);
    }

    /// <summary>
    /// Re-poll who the pointer is resting on, with no button down.
    /// </summary>
    void UpdateOverTarget(MouseEventArgs e)
    {
      // While a responsive holds focus, nothing else counts as being under the pointer.
      if (FocusObject != null)
      {
        OverObject = null;
        return;
      }

      var target = FindOverTarget(e.Location);
      OverObject = target;
      if (target != null)
        target.Responder.MouseOver(new ResponseMouseArgs(this, e));
    }

    /// <summary>
    /// The topmost responsive coincident with the point, or null.
    /// </summary>
    IResponsive FindOverTarget(PointF controlLocation)
    {
      var contentPoint = Map(controlLocation, CoordinateSystem.Control, CoordinateSystem.Content);
      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];
        if (responsive.Responder.IsCoincident(controlLocation, contentPoint))
          return responsive;
      }
      return null;
    }

    void MouseMoveAdjustFloatingButtons(MouseEventArgs e)
    {
      var buttons = FloatingButtons.ToArray();
      if (buttons.IsNullOrEmpty()) return;

      foreach (var button in buttons)
      {
        switch (button.State)
        {
          case FloatingState.Hiding:
          case FloatingState.Hidden:
          case FloatingState.Closing:
          case FloatingState.Closed:
            // Let the growth return to zero.
            button.GrowUx += 0F;
            break;

          case FloatingState.Showing:
          case FloatingState.Normal:
            RectangleF buttonBounds = button.BoundsUx;
            float   distance = (float)e.Location.DistanceTo(buttonBounds); // returns 0 if inside point
            // Buttons within 2 units of the pointer grow by 2. Animating only when the target
            // changes stops every move from invalidating.
            float   growBy   = (distance > 2.0F) ? 0.0F : 2.0F;
            if (button.GrowUx.Value1 != growBy)
            {
              button.GrowUx += growBy;
              Invalidate();
            }
            break;

          default:
            throw new ArgumentOutOfRangeException("Unknown floating button state: " + button.State.ToString());
        }
      }
    }

    Response MouseMoveAdjustWindowSelection(MouseEventArgs e)
    {
      if (_windowSelection == null) return Response.Ignored;

      var position = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      _windowSelection = _windowSelection.Adapt(position);
      Invalidate();

      return Response.Handled;
    }

    Response MouseMoveFocus(MouseEventArgs e)
    {
      var focus = FocusObject;
      if (focus == null) return Response.Ignored;

      var response = new ResponseMouseArgs(this, e);
      var responseStatus = focus.Responder.MouseDrag(response);
      if (responseStatus != Response.Ignored)
        Invalidate();
      responseStatus = AdjustFocus(focus, responseStatus);

      return responseStatus;
    }

    Response MouseMoveResponsives(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.None) return Response.Ignored;

      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];

        var response = new ResponseMouseArgs(this, e);
        var responseStatus = responsive.Responder.MouseDrag(response);
        if (responseStatus == Response.Ignored) continue;

        _mouseDownState.Tag = responsive;
        if (responseStatus == Response.Capture)
          PushFocus(responsive);
        if (responseStatus == Response.Release)
          PopFocus(responsive);

        return responseStatus;
      }

      return Response.Ignored;
    }

    /// <summary>
    /// Fires when a <see cref="FlexControl"/> wants to pop up a context menu for the specified mouse event.
    /// </summary>
    public event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;

    protected sealed override void OnMouseUp(MouseEventArgs e)
    {
      EndDwellRecord();

      e.Handled = true;
      ReleaseUnwarrantedMouseCapture();

      // Taken before any handler runs, because handlers and the finally block clear
      // _mouseDownState; a double click that follows is checked against this button.
      _lastClickButton = LooksLikeSingleClick(e) ? e.Buttons : MouseButtons.None;
      try
      {
        if (MouseUpWindowSelection(e) != Response.Ignored) return;
        if (MouseUpFocus(e) != Response.Ignored) return;
        if (MouseUpFloatingButton(e) != Response.Ignored) return;

        // Check for popups
        if (e.Buttons == MouseButtons.Alternate
            && _mouseDownState?.ControlPoint.Distance(e.Location) < ClickDistanceThreshold
            && OnPopulateContextMenu(e))
          return;

        e.Handled = false;
        base.OnMouseUp(e);
      }
      finally
      {
        // After every handler has run, so the click goes to whatever is
        // under the pointer now.
        TryFireSingleClick(e);

        _mouseDownState = MouseState.Empty;
        UpdateOverTarget(e);
      }
    }

    /// <summary>
    /// Whether an up event completed a single click rather than the end of a
    /// click-and-drag : the same buttons as the down, the pointer not
    /// travelled a significant distance, and not held too long.
    /// </summary>
    protected bool LooksLikeSingleClick(MouseEventArgs e)
    {
      var down = _mouseDownState;
      if (down == null || down.IsEmpty) return false;
      if (down.Buttons != e.Buttons) return false;
      if (down.ControlPoint.Distance(e.Location) > ClickDistanceThreshold) return false;
      if (DateTime.UtcNow - down.Time > ClickTimeThreshold) return false;
      return true;
    }

    /// <summary>
    /// Offers a finished click to whatever responsive the pointer is over.
    /// </summary>
    void TryFireSingleClick(MouseEventArgs e)
    {
      if (!LooksLikeSingleClick(e)) return;

      var target = FindOverTarget(e.Location);
      if (target == null) return;

      var args = new ResponseMouseArgs(this, e) { Handled = false };
      target.Responder.MouseSingleClick(args);

      // The click is likely to have changed something it shows.
      Invalidate();
    }

    Response MouseUpWindowSelection(MouseEventArgs e)
    {
      // Only a primary release touches the window selection; other buttons leave a running
      // selection alone.
      if (e.Buttons != MouseButtons.Primary) return Response.Ignored;

      var selection = _windowSelection;
      _windowSelection = null;
      Invalidate();
      if (selection == null) return Response.Ignored;

      // Cleared so that the end of the rubber-band is never also taken as a single click.
      _mouseDownState = MouseState.Empty;

      selection = selection.Adapt(Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content));
      // An empty box after the final adapt ends the selection quietly, with no event.
      if (selection.IsEmpty) return Response.Ignored;

      WindowSelection?.Invoke(this, new WindowSelectionEventArgs(this, selection));
      Invalidate();
      return Response.Release;
    }

    Response MouseUpFocus(MouseEventArgs e)
    {
      var focus = FocusObject;
      if (focus == null) return Response.Ignored;

      Invalidate(); // regardless

      var response = new ResponseMouseArgs(this, e);
      var responseStatus = focus.Responder.MouseUp(response);
      responseStatus = AdjustFocus(focus, responseStatus);
      return responseStatus;
    }

    Response MouseUpFloatingButton(MouseEventArgs e)
    {
      var buttons = FloatingButtons.ToArray();
      if (buttons.IsNullOrEmpty()) return Response.Ignored;

      // did the up-event press-point match a floating button
      var button = _mouseDownState.Tag as FloatingButton;
      // The button fires only when press and release both landed on it, so dragging off a button
      // cancels its click.
      if (button != null && button.BoundsUx.Contains(e.Location, 0F))
      {
        if (button.Enabled)
        {
          button.RespondToMouseUp?.Invoke(button, e);
          button.RespondToMouseClick?.Invoke(button, e);
          _mouseDownState = MouseState.Empty;
          Invalidate();
        }
        return Response.Handled;
      }
      else
        return Response.Ignored;
    }

    protected sealed override void OnMouseDoubleClick(MouseEventArgs e)
    {
      // A double click with another button than the last click is no double
      // click; on macOS it stands in for a mouse down.
      if (e.Buttons != _lastClickButton)
      {
        if (Platform.Instance.IsMac)
          OnMouseDown(e);
        return;
      }

      // If the single-down record has already been cleared, simulate it.
      if (_mouseDownState == null || _mouseDownState.IsEmpty)
        _mouseDownState = new MouseState(this, e);

      e.Handled  = true;

      // Double clicks are ignored for floating buttons
      if (FloatingButtons.FindByPoint(e.Location) != null)
        return;

      if (MouseDoubleClickFocus(e) != Response.Ignored) return;
      if (MouseDoubleClickResponsive(e) != Response.Ignored) return;

      e.Handled = false;
      base.OnMouseDoubleClick(e);
    }

    Response MouseDoubleClickFocus(MouseEventArgs e)
    {
      var focus = FocusObject;
      if (focus == null) return Response.Ignored;

      var response = new ResponseMouseArgs(this, e);
      var responseStatus = focus.Responder.MouseDoubleClick(response);
      responseStatus = AdjustFocus(focus, responseStatus);
      Invalidate();
      return responseStatus;
    }

    Response MouseDoubleClickResponsive(MouseEventArgs e)
    {
      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];

        var response = new ResponseMouseArgs(this, e);
        if (!responsive.Responder.IsCoincident(response.ControlLocation, response.ContentLocation)) continue;

        var responseStatus = responsive.Responder.MouseDoubleClick(response);
        if (responseStatus == Response.Ignored) continue;
        // The adjusted result is thrown away and the raw one returned, unlike the focus path.
        AdjustFocus(responsive, responseStatus);
        Invalidate();
        return responseStatus;
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseWheel(MouseEventArgs e)
    {
      e.Handled = true;

      if (AllowZoom)
      {
        // On macOS the wheel delta is negated unless the system already inverts it. The wheel zoom
        // happens before responsives see the wheel, and they see it even after zooming.
        float delta = e.Delta.Height; // delta.X is always zero in MS Windows
        if (IsMacOS && !e.IsDirectionInverted) delta = -delta;
        float zoomStep = MouseWheelZoom.ZoomStep(delta);
        var location = e.Location;
        var panned = location;
        // The zoom is expressed as a vertical drag from the cursor, 10 units per zoom step, which
        // the projection turns into a zoom about the cursor.
        panned.Y -= (10f * zoomStep);

        if (AllowPan)
          Projection = Projection.PerformDollyZoom(location, panned, MinimumZoom, MaximumZoom);
        else
          Projection = Projection.PerformZoom(location, panned, MinimumZoom, MaximumZoom);
      }

      if (MouseWheelFocus(e) != Response.Ignored) return;
      if (MouseWheelResponsives(e) != Response.Ignored) return;
      e.Handled = false;

      base.OnMouseWheel(e);
    }

    Response MouseWheelFocus(MouseEventArgs e)
    {
      var focus = FocusObject;
      if (focus == null) return Response.Ignored;

      var response = new ResponseMouseArgs(this, e);
      var responseStatus = focus.Responder.MouseWheel(response);
      if (responseStatus != Response.Ignored)
        Invalidate();
      responseStatus = AdjustFocus(focus, responseStatus);

      return responseStatus;
    }

    Response MouseWheelResponsives(MouseEventArgs e)
    {
      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];

        var response = new ResponseMouseArgs(this, e);
        if (!responsive.Responder.IsCoincident(response.ControlLocation, response.ContentLocation)) continue;

        var responseStatus = responsive.Responder.MouseWheel(response);
        if (responseStatus == Response.Ignored) continue;

        return Response.Handled;
      }

      return Response.Ignored;
    }

    #endregion

    /// <summary>
    /// Registers gesture-handling methods so we can intercept, interpret, and filter gestures in a platform-independent manner.
    /// </summary>
    private void InitialiseGestures()
    {
      _gesturePinch = new MagnificationGesture();
      _gesturePinch.Activated += MagnificationGestureActivated;
      Gestures.Add(_gesturePinch);


      _gestureScroll = new ScrollGesture { WheelScrollAmount = 1 };
      _gestureScroll.Activated += ScrollGestureActivated;
      Gestures.Add(_gestureScroll);

      _gestureTwist = new RotationGesture();
      _gestureTwist.Activated += RotationGestureActivated;
      Gestures.Add(_gestureTwist);
    }

    /// <summary>
    /// The setter touches the gesture that InitialiseGestures creates in the constructor;
    /// CreateFloatingButtons runs after it.
    /// </summary>
    protected bool AllowScrollGesture
    {
      get => _gestureScroll.Enabled;
      set => _gestureScroll.Enabled = value;
    }

    private void MagnificationGestureActivated(object sender, EventArgs e)
    {
      float magnification = _gesturePinch.Magnification;
      // Tiny values are noise that would hide tooltips and invalidate for nothing.
      if (Math.Abs(magnification) < 0.0001) return;

      Frame.Hide();

      PointF location = PointFromScreen(Mouse.Position);
      OnPinchGesture(location, magnification);
    }

    protected virtual void OnPinchGesture(PointF cursor, float magnification)
    {
      if (!AllowZoom) return;
      var magnitude = 1 + magnification;
      // Magnification can be at most -1, which would make the logarithm invalid, so such a pinch
      // is skipped.
      if (magnitude <= 0) return; // Logarithm undefined
      // Scaled so that doubling the magnification (a magnitude of 2) acts as a 100-unit vertical
      // drag, the same drag-to-zoom scale the wheel uses.
      var panned = new PointF(cursor.X, cursor.Y - (float)(Math.Log(magnitude, 2) / 0.01));

      if (AllowPan)
        Projection = Projection.PerformDollyZoom(cursor, panned, MinimumZoom, MaximumZoom);
      else
        Projection = Projection.PerformZoom(cursor, panned, MinimumZoom, MaximumZoom);
    }

    private void ScrollGestureActivated(object sender, EventArgs e)
    {
      var motion = _gestureScroll.Delta;

      if (IsMacOS && !_gestureScroll.IsDirectionInverted)
        motion = new SizeF(-motion.Width, -motion.Height);

      if (motion.IsZero) return;

      Frame.Hide();

      OnScrollGesture(motion);
    }

    protected virtual void OnScrollGesture(SizeF motion)
    {
      if (!AllowPan) return;
      Projection = Projection.PerformPan(motion);
    }

    private void RotationGestureActivated(object sender, EventArgs e)
    {
      var rotation = _gestureTwist.Rotation;

      // Ignore negligible rotations.
      if (Math.Abs(rotation) < 0.0001) return;

      Frame.Hide();

      var now = DateTime.UtcNow;
      var previous = _lastRotationActivation;
      _lastRotationActivation = now;

      // Rotations more than 200 ms apart start a new gesture, so the receiver can reset its
      // reference angle.
      var start = now - previous > RotationGestureGap;

      var cursor = PointFromScreen(Mouse.Position);
      var location = Map(cursor, CoordinateSystem.Control, CoordinateSystem.Content);

      var args = new ResponseRotationArgs(this, cursor, location, rotation, start);
      DispatchRotation(args);
    }

    protected virtual Response DispatchRotation(ResponseRotationArgs e)
    {
      var responseStatus = RotationFocus(e);
      if (responseStatus != Response.Ignored) return responseStatus;

      responseStatus = RotationResponsives(e);
      if (responseStatus != Response.Ignored) return responseStatus;

      return Response.Ignored;
    }

    Response RotationFocus(ResponseRotationArgs e)
    {
      var responsive = FocusObject;
      if (responsive == null) return Response.Ignored;

      var response = responsive.Responder.Rotation(e);
      if (response != Response.Ignored)
        Invalidate();
      response = AdjustFocus(responsive, response);

      return response;
    }

    Response RotationResponsives(ResponseRotationArgs e)
    {
      for (int i = _responsives.Count - 1; i >= 0; i--)
      {
        var responsive = _responsives[i];

        if (!responsive.Responder.IsCoincident(e.ControlLocation, e.ContentLocation)) continue;

        var status = responsive.Responder.Rotation(e);
        if (status == Response.Ignored) continue;

        return Response.Handled;
      }

      return Response.Ignored;
    }

    /// <summary>We can use this to tell when two rotations are part of the same overall gesture.</summary>
    DateTime _lastRotationActivation = DateTime.MinValue;

    /// <summary>Maximum time between rotations.</summary>
    static TimeSpan RotationGestureGap => TimeSpan.FromMilliseconds(200);

    protected sealed override void OnMouseLeave(MouseEventArgs e)
    {
      EndDwellRecord();
      OverObject = null;

      var buttons = FloatingButtons.ToArray();
      // Growth shrinks without animation because no further moves will arrive to drive it.
      if (buttons != null)
      {
        foreach (var button in buttons)
        {
          if (button.GrowUx.Value1 != 0F)
          {
            button.GrowUx += 0F; // Unanimated attraction to zero.
            Invalidate();
          }
        }
      }

      base.OnMouseLeave(e);
    }

    protected virtual bool OnPopulateContextMenu(MouseEventArgs e)
    {
      var args = new PopulateContextMenuEventArgs(this, e);
      PopulateContextMenu?.Invoke(this, args);
      if (args.IsMenu) args.Menu.Show(this);
      return args.IsMenu;
    }

    /// <summary>
    /// Fires when the control needs to be redrawn.
    /// </summary>
    public event EventHandler<ControlDrawEventArgs> Draw;

    protected override void OnPaint(PaintEventArgs e)
    {
      // While hosted on a pipeline surface, the surface paints us instead.
      if (RedirectPaintToPipelineSurface()) return;

      // Paint locks the timer object while scheduling locks _lock, so the two do not exclude each
      // other; this block only resets the draw times and the owed delay, and it is the reset of
      // _scheduleDelay to MaxValue that lets the next ScheduleRedraw of any delay get through.
      lock (_scheduleTimer)
      {
        // Stop any pending timer; this paint answers it.
        _scheduleTimer.Change(Timeout.Infinite, Timeout.Infinite);

        _drawTime0 = DateTime.UtcNow;
        _drawTime1 = DateTime.MaxValue;
        _scheduleDelay = TimeSpan.MaxValue;
      }

      var selection = _windowSelection;
      // Cleared before Draw handlers run; they set it when they paint the selection themselves,
      // and otherwise it is drawn after them.
      if (selection != null) selection.IsDrawn = false; // The window selection drawers set this to true

      try
      {
        var graphics = e.Graphics;

        var pe = new ControlDrawEventArgs(this, graphics);
        _drawingGraphics = pe.Graphics;

        pe.Graphics.Control.Clear(BackgroundColor);

        // The zoom animators are read at the draw start so that AnimatedZoomFactor is the same for
        // the whole frame.
        _zoomStandard.Evaluate(_drawTime0);
        _zoomDetailed.Evaluate(_drawTime0);

        if (Draw != null)
        {
          graphics.AntiAlias           = true;
          graphics.PixelOffsetMode     = PixelOffsetMode.Half;
          graphics.ImageInterpolation  = ImageInterpolation.High;

          Draw(this, pe);
        }

        if (selection != null && !selection.IsDrawn)
        {
          DrawWindowSelectionFill();
          DrawWindowSelectionEdge();
        }

        // Buttons, feedback, sparkles and the border come after Draw, so they always sit on top of
        // the content.
        _buttons?.Draw(_drawingGraphics, FloatingButtonRail);

        PaintContentBoundary();
        PaintZoomChangeFeedback();
        PaintScrollBars();
        PaintSparkles();

        PaintBorder();
      }
      finally
      {
        // Redraws requested during this paint are armed now.
        lock (_scheduleTimer)
        {
          _drawingGraphics = null;
          _drawTime1 = DateTime.UtcNow;
          // Runs after _drawTime1 stops being MaxValue, so a redraw asked for during this paint
          // (for example by Animate or the zoom feedback) is armed now instead of being dropped by
          // StartSchedule's in-draw check.
          StartSchedule();
        }
      }
    }

    void PaintContentBoundary()
    {
      if (!DrawContentBoundary) return;
      if (ContentBounds.IsEmpty) return;

      var region = Map(ContentBounds, CoordinateSystem.Content, CoordinateSystem.Control);
      // The boundary is drawn only when part of the view lies outside the content.
      if (region.Contains(InnerBounds)) return;

      _drawingGraphics.Control.DrawOutsideShadow(region, ShadowSize.Medium);

      using (var pen = new Pen(Colors.Black, 1F))
      {
        pen.DashStyle = DashStyles.Dash;
        _drawingGraphics.Control.DrawRectangle(pen, region);
      }
    }

    private void PaintScrollBars()
    {
      if (!DrawScrollbars) return;
      if (ContentBounds.IsEmpty) return;
    }

    private void PaintBorder()
    {
      var border = _border;
      if (border == null) return;
      if (border.Size == 0) return;

      using (var pen = new Pen(border.Colour, border.Size))
      {
        // The width and height are reduced by one so that the right and bottom border lines fall
        // inside the control.
        RectangleF b = new RectangleF(0, 0, Width - 1, Height - 1);
        _drawingGraphics.Control.DrawRectangle(pen, b);
      }
    }

    #region selection

    /// <summary>
    /// Gets or sets whether users can drag a selection window around model elements.
    /// When this property is enabled, ordinary left button drag will be modified to produce a selection window.
    /// </summary>
    public bool AutoWindowSelect { get; set; }

    /// <summary>Called when a window selection of objects has occurred.</summary>
    public event EventHandler<WindowSelectionEventArgs> WindowSelection;

    /// <summary>
    /// The longest a press may be held and still count as a click.
    /// </summary>
    static readonly TimeSpan ClickTimeThreshold = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Begins selecting objects using a "window" selection. A visual rubber-band box will be drawn,
    /// with direction established by the position of the Mouse when pressed.
    /// </summary>
    public void BeginWindowSelect()
    {
      EndDwellRecord();
      EndWindowSelect();
      // A call with no button down only cancels; a selection is never started without a pressed
      // button.
      if (Mouse.Buttons == MouseButtons.None) return;

      // Map the screen position of the mouse into Content CoordinateSystem.
      PointF point = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      _windowSelection = new WindowSelection(point);
      Invalidate();
    }

    /// <summary>
    /// Cancels a window selection currently in progress. If no selection, there is no effect.
    /// </summary>
    public void EndWindowSelect()
    {
      var windowSelection = _windowSelection;
      if (windowSelection == null) return;
      _windowSelection = null;

      Invalidate();
    }

    /// <summary>
    /// This property is really just a convenience property. If not null, it indicates the user is selecting a "window" or "rectangle"
    /// of objects by dragging a mouse, and then releasing the mouse. The idea is conceptually like Rhino model selections, where left
    /// dragging down to the right creates a window, and left drag down to the left creates a crossing selection.
    /// </summary>
    public WindowSelection CurrentWindowSelection => _windowSelection;

    #endregion
  }
}
