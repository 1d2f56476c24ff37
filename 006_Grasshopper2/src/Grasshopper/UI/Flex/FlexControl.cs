using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Collections;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex.Buttons;
using Grasshopper.UI.Interactions;
using Grasshopper.UI.Sparkles;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Grasshopper.UI.Flex
{
  /// <summary>
  /// FlexControl will be the base class for all interactive zoomable/pannable derived classes.
  /// </summary>
  public class FlexControl : Drawable, IFlexControl
  {
    #region state

    ControlBorder _border;
    RectangleF _contentBounds;
    RectangleF _resizeRegion;
    Projection _projection;

    private DateTime _zoomChanged = DateTime.MinValue;
    private Animated<float> _zoomStandard = Animators.Finished(1f, Duration.Normal, Motion.Linear);
    private Animated<float> _zoomDetailed = Animators.Finished(0f, Duration.Normal, Motion.Linear);
    private const long ZoomDisplay = 5000000L; // 500 milliseconds
    private const long ZoomFade = 1500000L; // 150 milliseconds

    FloatingButtonCollection _buttons;

    readonly FocusStack _focus;
    readonly DualArray<IResponsive, CoordinateSystem> _responsives;

    MouseState _cacheMouseDown = MouseState.Empty;
    MouseHoverRecord _hoverRecord;

    ControlGraphics _drawingGraphics;

    ISparkle[] _sparkles;

    DateTime _drawTime0 = DateTime.MinValue;
    DateTime _drawTime1 = DateTime.MinValue;
    TimeSpan _scheduleDelay;
    readonly Timer _scheduleTimer;

    private WindowSelection _windowSelection;

    public static readonly TimeSpan DefaultHoverDelay = TimeSpan.FromMilliseconds(500);

    #endregion state

    /// <summary>
    /// Create a new FlexControl instance.
    /// </summary>
    public FlexControl()
    {
      CanFocus = true;
      IntegerOrigin = true;
      AllowPan = false;
      AllowZoom = false;
      MinimumZoom = 0.01f;
      MaximumZoom = 25.00f;
      ZoomFeedbackLocation = FeedbackLocation.Bottom;

      ResizeBehaviour = ContentResizeBehaviour.RetainOrigin;
      MouseHoverDelay = DefaultHoverDelay;

      BackgroundColor = SystemColors.Control;

      _scheduleTimer = new Timer(ScheduleTimerCallback);

      Projection = new Projection(PointF.Empty, 1.0f);
      UpdateMapping();

      _focus = new FocusStack(this);
      _responsives = new DualArray<IResponsive, CoordinateSystem>();
      _resizeRegion = RectangleF.Empty;

      CreateFloatingButtons();
    }



    protected virtual void CreateFloatingButtons()
    {
      return;
    }

    /// <summary>Raises the <see cref="Control.Load" /> event.</summary>
    /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Cleared on load so the first size change captures a fresh frame instead of one from before
      // layout.
      _resizeRegion = RectangleF.Empty;
    }



    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      _resizeRegion = RectangleF.Empty;
    }

    #region geometry

    public IFlexControl ParentControl { get; set; }

    public ControlBorder Border
    {
      get { return _border ?? new ControlBorder(0, Colors.Black); }
      set { _border = value; Invalidate(); }
    }

    /// <summary>
    /// Gets the complete area of this <see cref="FlexControl"/> in <see cref="CoordinateSystem.Control"/> coordinates.
    /// </summary>
    public RectangleF OuterBounds => base.Bounds;

    /// <summary>
    /// Gets the complete area of this <see cref="FlexControl"/>, in <see cref="CoordinateSystem.Control"/> coordinates.
    /// </summary>
    public RectangleF InnerBounds
    {
      get
      {
        var bb = new RectangleF(0, 0, Width, Height);
        bb = bb.AdjustSides(-Border.Size);
        return bb;
      }
    }

    /// <summary>
    /// Gets the area of this <see cref="FlexControl"/> in <see cref="CoordinateSystem.Screen"/> coordinates.
    /// </summary>
    public RectangleF ScreenBounds
    {
      get
      {
        var bb = (RectangleF) new Rectangle(0, 0, Width, Height);
        return Map(bb, CoordinateSystem.Control, CoordinateSystem.Screen);
      }
    }

    /// <summary>
    /// Gets the inner area of this <see cref="FlexControl"/> in <see cref="CoordinateSystem.Screen"/> coordinates.
    /// </summary>
    public RectangleF InnerScreenBounds => Map(InnerBounds, CoordinateSystem.Control, CoordinateSystem.Screen);

    /// <summary>
    /// Update <see cref="ControlToContent"/> and <see cref="ContentToControl"/>.
    /// </summary>
    protected void UpdateMapping()
    {
      // ControlToContent is the projection matrix itself and ContentToControl is its inverse, yet
      // Map uses ControlToContent when going from content to control. The two names are therefore
      // the reverse of the direction each matrix is used in.
      var ctc = Projection.TransformMatrix.Clone();
      var cvt = Projection.TransformMatrix.Clone();
      cvt.Invert();

      ControlToContent = ctc;
      ContentToControl = cvt;
    }

    /// <summary>
    /// Gets a copy of the forward projection transformation matrix.
    /// </summary>
    public IMatrix ControlToContent { get; private set; }

    /// <summary>
    /// Gets a copy of the backward projection transformation matrix.
    /// </summary>
    public IMatrix ContentToControl { get; private set; }



    public PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to)
    {
      // Screen and content inputs are always routed through control coordinates first, so each
      // branch only ever handles one step of the conversion.
      if (from == to) return point;

      if (from == CoordinateSystem.Screen) // Convert to control system first.
      {
        point = PointFromScreen(point);
        return Map(point, CoordinateSystem.Control, to);
      }

      if (from == CoordinateSystem.Content) // First transform to control coordinates.
      {
        point = ControlToContent.TransformPoint(point);
        return Map(point, CoordinateSystem.Control, to);
      }
      // At this point we're in 'control' system and need to convert to the target sytem.

      if (to == CoordinateSystem.Screen) return PointToScreen(point);

      // The only left over system is 'content'.
      return ContentToControl.TransformPoint(point);
    }

    public RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to)
    {
      if (from == to) return rectangle;

      if (from == CoordinateSystem.Screen) // Convert to control system first.
      {
        rectangle = RectangleFromScreen(rectangle);
        return Map(rectangle, CoordinateSystem.Control, to);
      }

      if (from == CoordinateSystem.Content) // First transform to control coordinates.
      {
        rectangle = Matrix.TransformRectangle(ControlToContent, rectangle);
        return Map(rectangle, CoordinateSystem.Control, to);
      }
      // At this point we're in 'control' system and need to convert to the target sytem.

      if (to == CoordinateSystem.Screen) return RectangleToScreen(rectangle);

      // The only left over system is 'content'.
      return Matrix.TransformRectangle(ContentToControl, rectangle);
    }

    /// <summary>
    /// Gets the area of <see cref="InnerBounds"/> mapped to <see cref="CoordinateSystem.Content"/> coordinates.
    /// </summary>
    public RectangleF VisibleFrame => Map(InnerBounds, CoordinateSystem.Control, CoordinateSystem.Content);



    public RectangleF ContentBounds
    {
      get { return _contentBounds; }
      set
      {
        if (value == _contentBounds) return;
        _contentBounds = value;
        Invalidate();
      }
    }



    /// <summary>
    /// Get a rectangle in which an object should be wrapped.
    /// </summary>
    /// <param name="location">The location that is to be included in the wrapping bounds.</param>
    /// <returns>The rectangle to wrap the point in.</returns>
    public RectangleF ComputeWrappingBounds(PointF location)
    {
      // Clips the control area to the working area of the monitor under the point; if the two do
      // not overlap, the whole working area is used instead.
      var screen = Screen.FromPoint(Map(location, CoordinateSystem.Control, CoordinateSystem.Screen));
      var locl = Map(screen.WorkingArea, CoordinateSystem.Screen, CoordinateSystem.Control);
      var union = RectangleF.Intersect(InnerBounds, locl);
      if (union.IsEmpty) return locl;

      return union;
    }

    public bool IntegerOrigin { get; set; }

    public ContentResizeBehaviour ResizeBehaviour { get; set; }

    /// <summary>
    /// _resizeRegion is captured before the size changes, so RetainCentre and RetainVisible work
    /// from the pre-resize view. The Projection setter overwrites _resizeRegion, so it is restored
    /// afterwards to prevent drift across repeated resize steps.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      if (_resizeRegion.IsEmpty) _resizeRegion = VisibleFrame;

      switch (ResizeBehaviour)
      {
        case ContentResizeBehaviour.RetainCentre:
          if (!_resizeRegion.IsEmpty)
          {
            var frame = _resizeRegion;
            Projection = Projection.SetCentre(frame.Center, InnerBounds);
            _resizeRegion = frame;
          }

          break;
        case ContentResizeBehaviour.RetainVisible:
          if (!_resizeRegion.IsEmpty)
          {
            var frame = _resizeRegion;
            Projection = Projection.SetFrame(InnerBounds, frame, MinimumZoom, MaximumZoom);
            _resizeRegion = frame;
          }

          break;
        case ContentResizeBehaviour.RetainOrigin:
          break;
      }



      base.OnSizeChanged(e);
    }

    #endregion

    #region Scrollbars

    public bool DrawContentBoundary { get; set; }

    public bool DrawScrollbars { get; set; }

    #endregion

    #region pxref

    public FeedbackLocation ZoomFeedbackLocation { get; set; }

    /// <summary>
    /// Gets or sets whether panning is allowed in this viewport.
    /// If set to false this limits <see cref="Projection"/>.Origin to Zero.
    /// Set to false to disable right-click and ctrl-left-click panning.
    /// </summary>
    public bool AllowPan { get; set; }

    /// <summary>
    /// Gets or sets whether zooming is allowed in this viewport.
    /// If set to false this limits <see cref="Projection"/>.Zoom to <see cref="MinimumZoom"/> and <see cref="MaximumZoom"/>.
    /// Set to false to disable ctrl-right-click zooming, ctrl-mousewheel zooming and shift-right-click dolly zooming.
    /// </summary>
    public bool AllowZoom { get; set; }

    public float MinimumZoom { get; set; }
    public float MaximumZoom { get; set; }

    public event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;

    public Projection Projection
    {
      get { return _projection; }
      set
      {
        if (value == null)
          return;
        if (ReferenceEquals(_projection, value))
          return;

        if (IntegerOrigin)
          value = value.SetOrigin(value.Origin.ToPoint());

        ProjectionChangedEventArgs args = null;
        if (_projection != null)
        {
          // If neither origin nor zoom changed, nothing is updated and no event is raised, even
          // though the instance is different.
          if (_projection.Origin.Equals(value.Origin))
          {
            if (_projection.Zoom.Equals(value.Zoom))
              return;
          }

          args = new ProjectionChangedEventArgs(_projection, value);
        }

        if (_projection != null)
        {
          // Only a zoom change restarts the zoom feedback label; pure pans leave it alone.
          if (!_projection.Zoom.Equals(value.Zoom))
            _zoomChanged = DateTime.UtcNow;
        }

        _projection = value;
        // The matrices must be rebuilt before handlers run, because ProjectionChanged listeners
        // and VisibleFrame both rely on Map.
        UpdateMapping();

        if (args != null)
          ProjectionChanged?.Invoke(this, args);

        UpdateZoomAnimators(value.Zoom);

        // Records the frame the user currently sees, so the next resize can keep its centre or its
        // extent.
        _resizeRegion = VisibleFrame;

        Invalidate();
      }
    }

    /// <summary>
    /// Each Animated&lt;float&gt; is retargeted to 1 above its threshold and 0 below; += sets the
    /// new target value rather than adding to it.
    /// </summary>
    private void UpdateZoomAnimators(float zoomNew)
    {
      if (zoomNew >= Settings.ZoomThresholdStandard)
        _zoomStandard += 1.0f;
      else
        _zoomStandard += 0.0f;

      if (zoomNew >= Settings.ZoomThresholdDetailed)
        _zoomDetailed += 1.0f;
      else
        _zoomDetailed += 0.0f;
    }

    /// <summary>
    /// Gets the animated zoom factor value for a certain zoom threshold.
    /// At <see cref="ZoomThreshold.Standard"/> this value will go from 0.0 (hidden) to 1.0 (normal) after a threshold is reached.
    /// At <see cref="ZoomThreshold.Detailed"/> this value will go from 0.0 (normal) to 1.0 (enhanced) after a threshold is reached.
    /// </summary>
    public float AnimatedZoomFactor(ZoomThreshold threshold)
    {
      switch (threshold)
      {
        case ZoomThreshold.Detailed:
          return _zoomDetailed.ValueNow;
        case ZoomThreshold.Standard:
          return _zoomStandard.ValueNow;
      }

      throw new ArgumentException($"Unknown zoom threshold: '{threshold}'.");
    }

    public void Navigate(ContentPosition position, Duration duration = Duration.Normal)
    {
      var bounds = ContentBounds;
      if (bounds.IsEmpty)
        return;
    }

    public void Navigate(PointF point, (float min, float max) zoomLimits, Duration duration = Duration.Normal)
    {
      var visb = VisibleFrame;
      // Recentres the current visible frame on point and keeps its size, so the zoom is only
      // changed if the limits force it.
      visb = visb.Move(point.X - visb.Center.X, point.Y - visb.Center.Y);

      Navigate(visb, zoomLimits, duration);
    }

    public void Navigate(RectangleF frame, (float min, float max) zoomLimits, Duration duration = Duration.Normal)
    {
      Navigate(frame, zoomLimits, TimeSpan.FromMilliseconds((long)duration));
    }

    /// <summary>
    /// Zoom limits at or below zero mean "keep the current zoom"; Sort guarantees min &lt;= max
    /// even if both limits were given reversed.
    /// </summary>
    public void Navigate(RectangleF frame, (float min, float max) zoomLimits, TimeSpan duration)
    {
      var proj0 = Projection;
      var minZ = proj0.Zoom;
      var maxZ = proj0.Zoom;
      if (zoomLimits.min > 0) minZ = zoomLimits.min;
      if (zoomLimits.max > 0) maxZ = zoomLimits.max;
      Maths.Sort(ref minZ, ref maxZ);
      // The target frame is fitted into the full control rectangle, not InnerBounds, so the border
      // is ignored here.
      var proj1 = proj0.SetFrame(new RectangleF(0, 0, Width, Height), frame, minZ, maxZ);
      if (duration.Ticks <= 0)
      {
        // Set new projection directly without animation.
        Projection = proj1;
        return;
      }

      // Animate navigation.
      var time0 = DateTime.UtcNow;
      var time1 = time0 + duration;

      // Runs a blocking loop that pumps the message loop with RunIteration until the duration has
      // elapsed. Input events are therefore processed re-entrantly during the animation, and the
      // final frame uses a ratio of at least 1.
      DateTime time;
      do
      {
        time = DateTime.UtcNow;
        var ratio = (float)(((time - time0).TotalSeconds) / duration.TotalSeconds);
        ratio = (float)Maths.SmoothStep(ratio);

        var p = Projection.Interpolate(proj0, proj1, ratio);
        Projection = p;
        this.InvalidateSafe();
        Application.Instance.RunIteration();
      } while (time < time1);
    }

    #endregion

    #region Drop target

    public bool IsDropTarget { get; set; }

    public bool IsDragSource { get; set; }

    #endregion

    #region buttons

    protected virtual RectangleF FloatingButtonRail
    {
      get
      {
        var rail = InnerBounds;
        // The rail is inset 15 pixels from the inner area; removing 1 from width and height keeps
        // right and bottom-aligned buttons on whole pixels inside it.
        rail = rail.AdjustSides(-15);
        rail.Width -= 1;
        rail.Height -= 1;
        return rail;
      }
    }

    public FloatingButtonCollection FloatingButtons
    {
      get
      {
        if (_buttons == null) _buttons = new FloatingButtonCollection(this);
        return _buttons;
      }
    }

    #endregion

    #region Focus

    /// <summary>
    /// Gets the current target of any keyboard activity.
    /// </summary>
    public IResponsive FocusObject => _focus.Head;

    /// <summary>
    /// Establish a new focus object. This will move the entire focus stack so
    /// that only <paramref name="responsive"/> may respond to keyboard activity.
    /// If the object is already part of the focus stack, the stack will be truncated
    /// so that <paramref name="responsive"/> is the focus object.
    /// </summary>
    /// <param name="responsive"></param>
    private void PushFocus(IResponsive responsive)
    {
      _focus.Push(responsive);
    }

    private void PopFocus(IResponsive responsive)
    {
      _focus.Pop(responsive);
    }

    /// <summary>
    /// Translates a responder's reply into focus stack changes. Capture pushes the responder, and
    /// repeated capture by the current head becomes Handled. Release pops it, and an interaction
    /// that had no effect is reported as Ignored so the event can fall through.
    /// </summary>
    private Response AdjustFocus(IResponsive responsive, Response response)
    {
      switch (response)
      {
        case Response.Ignored:
        case Response.Handled:
          return response;

        case Response.Capture:
          if (!ReferenceEquals(FocusObject, responsive))
          {
            PushFocus(responsive);
            return Response.Capture;
          }

          return Response.Handled;

        case Response.Release:
          if (ReferenceEquals(FocusObject, responsive))
          {
            _focus.Pop(responsive);
            var interaction = responsive as IInteraction;
            // A release from an interaction with no effect, such as a click with no drag, is
            // turned into Ignored so later handlers, like the context menu, can still act on it.
            if (interaction is not null && !interaction.HadEffect)
              return Response.Ignored;
            return Response.Release;
          }

          return Response.Handled;
      }

      throw new ArgumentOutOfRangeException("Unrecognised response: " + response.ToString());
    }

    /// <summary>
    /// Gets all <see cref="IInteraction"/>s currently in progress. These
    /// will all have been pushed by the user.
    /// </summary>
    public IEnumerable<IInteraction> Interactions => _focus.Interactions;

    public void PushInteraction(IInteraction interaction)
    {
      if (interaction == null) throw new ArgumentNullException(nameof(interaction));
      _focus.Push(interaction);
      Invalidate();
    }

    #endregion

    #region IResponsive Registration

    /// <summary>
    /// Gets all registered <see cref="IResponsive"/> instances.
    /// </summary>
    public IEnumerable<IResponsive> Responsives
    {
      // Iterates newest first, matching the hit-testing priority, where the last registered object
      // wins.
      get { for (int i = _responsives.Count - 1; i >= 0; --i) yield return _responsives.A[i]; }
    }

    public void RegisterIResponsive(IResponsive responsive, CoordinateSystem system)
    {
      if (responsive == null) throw new ArgumentNullException(nameof(responsive));

      // Registering the same object twice is a no-op, and an object bound to another control is
      // rejected, so every responsive belongs to at most one control.
      if (_responsives.ContainsA(responsive)) return;

      if (responsive.Control != null)
        throw new ArgumentException("Responsive objects may at most be part of one control.");

      responsive.Bind(this);
      // Append to the end of the list so that it has higher priority.
      _responsives.Add(responsive, system);
      Invalidate();
    }

    public void UnregisterIResponsive(IResponsive responsive)
    {
      if (responsive == null) throw new ArgumentNullException(nameof(responsive));

      var indx = _responsives.FindA(responsive);
      if (indx < 0) return;
      if (!ReferenceEquals(responsive.Control, this))
        throw new ArgumentException("This IResponsive state has been corrupted.");

      // Removes the object from the focus stack too, so a stale object cannot keep receiving
      // keyboard input after it is unregistered.
      _responsives.Remove(indx);
      _focus.Pop(responsive);
      responsive.Release(this);
      Invalidate();
    }

    private CoordinateSystem ResponsiveSystem(IResponsive responsive)
    {
      for (int i = 0; i < _responsives.Count; ++i)
        if (ReferenceEquals(_responsives.A[i], responsive))
          return _responsives.B[i];

      // An object not in the list, such as a pushed interaction, gets events in control
      // coordinates.
      return CoordinateSystem.Control; // Just a default value.
    }

    #endregion

    #region keyboard events

    /// <summary>Gets a value indicating whether the CTRL key is currently down.</summary>
    public static bool ControlKeyDown => Keyboard.Modifiers.HasFlag(Keys.Control);
    /// <summary>Gets a value indicating whether the shift key is currently down.</summary>
    public static bool ShiftKeyDown => Keyboard.Modifiers.HasFlag(Keys.Shift);
    /// <summary>Gets a value indicating whether the alt key is currently down.</summary>
    public static bool AltKeyDown => Keyboard.Modifiers.HasFlag(Keys.Alt);

    protected override void OnKeyDown(KeyEventArgs e)
    {
      // Escape cancels an active rubber-band selection before the focus object sees the key.
      if (e.Key == Keys.Escape && _windowSelection != null)
      {
        // Dodgy Eto winform hack.
        e.Handled = true;
        EndWindowSelect();
        return;
      }
      if (FocusKeyDown(e) != Response.Ignored) return;

      base.OnKeyDown(e);
    }

    private Response FocusKeyDown(KeyEventArgs e)
    {
      var responder = FocusObject;
      if (responder == null) return Response.Ignored;

      var response = responder.RespondToKeyDown(e);
      response = AdjustFocus(responder, response);
      return response;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (FocusKeyUp(e) != Response.Ignored) return;

      base.OnKeyUp(e);
    }

    private Response FocusKeyUp(KeyEventArgs e)
    {
      var responder = FocusObject;
      if (responder == null) return Response.Ignored;

      var response = responder.RespondToKeyUp(e);
      response = AdjustFocus(responder, response);
      return response;
    }

    #endregion

    #region text input

    protected override void OnTextInput(TextInputEventArgs e)
    {
      if (FocusTextInput(e) != Response.Ignored) return;

      base.OnTextInput(e);
    }

    private Response FocusTextInput(TextInputEventArgs e)
    {
      var responder = FocusObject;
      if (responder == null) return Response.Ignored;

      var response = responder.RespondToTextInput(e);
      response = AdjustFocus(responder, response);
      return response;
    }

    #endregion

    #region mouse hover

    /// <summary>
    /// Occurs whenever the primary mouse cursor remains at a fixed position for some amount of time.
    /// </summary>
    public event EventHandler<MouseHoverEventArgs> MouseHover;

    /// <summary>
    /// Gets or sets the hover delay before a hover event is raised.
    /// Use <see cref="TimeSpan.Zero"/> to disable mouse hover events.
    /// </summary>
    public TimeSpan MouseHoverDelay { get; set; }

    private void BeginHoverRecord(PointF point)
    {
      if (MouseHoverDelay.Ticks <= 0)
      {
        EndHoverRecord();
        return;
      }

      if (_windowSelection != null)
      {
        EndHoverRecord();
        return;
      }

      var record = _hoverRecord;
      // A record already running at the same point is kept; any move to a different point
      // restarts it.
      if (record is not null && record.Point.Distance(point) <= 0)
        return;

      EndHoverRecord();
      _hoverRecord = new MouseHoverRecord(point, MouseHoverDelay, HoverRecordCallback);
    }

    private void EndHoverRecord()
    {
      _hoverRecord?.Stop();
      _hoverRecord = null;
    }

    private void HoverRecordCallback()
    {
      EndHoverRecord();

      if (MouseHoverDelay.Ticks <= 0)
        return;
      // Tooltips are suppressed while any modifier key is held.
      if (Keyboard.Modifiers != Keys.None)
        return;

      var chit = Mouse.Position;
      var fhit = Map(chit, CoordinateSystem.Screen, CoordinateSystem.Control);
      var button = FloatingButtons.FindByPoint(fhit);
      if (button is not null)
      {
        if (!FloatingButtonTooltipOverride(button))
          Tooltip.Frame.Show(button.Icon, button.Name, button.Info, false, false);
        return;
      }

      var handler = MouseHover;
      if (handler is not null)
      {
        var sloc = Mouse.Position;
        var cloc = Map(sloc, CoordinateSystem.Screen, CoordinateSystem.Control);
        var wloc = Map(cloc, CoordinateSystem.Control, CoordinateSystem.Content);

        var outargs = new MouseHoverEventArgs(this, cloc, wloc);
        handler(this, outargs);
      }
    }

    protected virtual bool FloatingButtonTooltipOverride(FloatingButton button) => false;

    #endregion mouse hover

    #region mouse events

    protected sealed override void OnMouseDown(MouseEventArgs e)
    {
      // Presses outside the control area are left unhandled, which can happen while the mouse is
      // captured.
      if (!new Rectangle(0, 0, Width, Height).Contains(e.Location))
      {
        e.Handled = false;
        return;
      }

      EndHoverRecord();
      e.Handled = true;
      // The press is cached so that mouse up can detect single clicks, through Tag, and short
      // right clicks, through distance.
      _cacheMouseDown = new MouseState(this, e);
      Invalidate();

      // Order is important, it is imperitive that the Focus object
      // is the last object that will capture the mouse here. Also,
      // we need to check whether a floating button has been used
      // before passing this message to the responsives, since it
      // does NOT implement IResponsive.

      if (MouseDownFocus(e) != Response.Ignored) return;
      if (MouseDownButtons(e) != Response.Ignored) return;
      if (MouseDownResponsives(e) != Response.Ignored) return;

      // Panning and zooming start only if no focus object, floating button or responsive claimed
      // the right-click.
      if (e.Buttons == MouseButtons.Alternate)
      {
        var keys = Keyboard.Modifiers;
        if (AllowZoom && keys == Keys.Control) // Zoom.
        {
          var interaction = new ZoomInteraction(this, e);
          PushInteraction(interaction);
          _cacheMouseDown.Tag = interaction;
          return;
        }

        if (AllowPan && keys == Keys.None) // Pan.
        {
          var interaction = new PanInteraction(this, e);
          PushInteraction(interaction);
          _cacheMouseDown.Tag = interaction;
          return;
        }
      }

      if (AutoWindowSelect && e.Buttons == MouseButtons.Primary)
      {
        BeginWindowSelect();
        return;
      }

      e.Handled = false;
      base.OnMouseDown(e);
    }

    private Response MouseDownFocus(MouseEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive is null)
        return Response.Ignored;

      _cacheMouseDown.Tag = responsive;

      var reframed = e.Map(this, ResponsiveSystem(responsive));
      var response = responsive.RespondToMouseDown(reframed);
      return AdjustFocus(responsive, response);
    }

    private Response MouseDownButtons(MouseEventArgs e)
    {
      var button = FloatingButtons.FindByPoint(e.Location);
      if (button is null)
        return Response.Ignored;

      if (button.Enabled)
      {
        _cacheMouseDown.Tag = button;
        button.RespondToMouseDown?.Invoke(button, e);
      }

      return Response.Handled;
    }

    private Response MouseDownResponsives(MouseEventArgs e)
    {
      // Goes from last to first, so the most recently registered object gets first chance at the
      // event.
      for (int i = _responsives.Count - 1; i >= 0; --i)
      {
        var responsive = _responsives.A[i];
        var system = _responsives.B[i];
        var reframed = e.Map(this, system);
        var response = responsive.RespondToMouseDown(reframed);

        if (response != Response.Ignored)
        {
          _cacheMouseDown.Tag = responsive;

          if (response == Response.Capture)
            PushFocus(responsive);
          if (response == Response.Release)
            PopFocus(responsive);

          return response;
        }
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseMove(MouseEventArgs e)
    {
      e.Handled = true;
      // Hover tracking only runs while no button is held.
      if (e.Buttons == 0) BeginHoverRecord(e.Location);

      // Order is important since an Eto control may only capture and release the mouse once.
      // Both IResponsive.OnMouseMove and IFloatingButton.OnMouseMove require mouse capture,
      // but can only capture the mouse at mutually exclusive times. Pressing a floating
      // button means that no IResponsive will respond to mouse movement, and vice versa. If
      // the focus responsive mouse event handler captured the mouse, then there is no need
      // to look at any other IResponsive or floating buttons.
      MouseMoveAdjustFloatingButtons(e);
      if (MouseMoveAdjustWindowSelection(e) != Response.Ignored) return;
      if (MouseMoveFocus(e) != Response.Ignored) return;
      if (MouseMoveResponsives(e) != Response.Ignored) return;
      e.Handled = false;
      base.OnMouseMove(e);
    }

    private void MouseMoveAdjustFloatingButtons(MouseEventArgs e)
    {
      var buttons = FloatingButtons.ToArray();
      if (buttons.IsNullOrEmpty()) return;

      // Perform grow/shrink animations for floating buttons in the
      // classic 'rail' at the side of the canvas.
      foreach (var button in buttons)
      {
        switch (button.State)
        {
          case FloatingState.Hiding:
          case FloatingState.Hidden:
          case FloatingState.Closing:
          case FloatingState.Closed:
            // += sets the grow target to 0, so buttons that are hidden or closing shrink back.
            button.GrowUx += 0;
            break;
          case FloatingState.Showing:
          case FloatingState.Normal:
            {
              float value;
              var bounds = button.BoundsUx;
              // A button grows when the cursor is within 2 pixels of its bounds; Invalidate is
              // called only when the target actually changes, to avoid needless repaints.
              float distance = (float)e.Location.DistanceTo(bounds);
              if (distance <= 2)
              {
                value = 2;
              }
              else
              {
                value = 0.0f;
              }

              var oldValue = button.GrowUx.Value1;
              if (!oldValue.Equals(value))
              {
                button.GrowUx += value;
                Invalidate();
              }

              break;
            }
          default: throw new ArgumentOutOfRangeException("Unknown floating button state: " + button.State.ToString());
        }
      }
    }

    private Response MouseMoveAdjustWindowSelection(MouseEventArgs e)
    {
      var sel = _windowSelection;
      if (sel == null)
        return Response.Ignored;

      var point = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
      _windowSelection = sel.Adapt(point);
      Invalidate();
      return Response.Handled;
    }

    private Response MouseMoveFocus(MouseEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive is null)
        return Response.Ignored;

      var reframed = e.Map(this, ResponsiveSystem(responsive));
      var response = responsive.RespondToMouseMove(reframed);
      if (response != Response.Ignored) Invalidate();

      response = AdjustFocus(responsive, response);
      return response;
    }

    private Response MouseMoveResponsives(MouseEventArgs e)
    {
      // Without a held button, unfocused responsives never receive moves; they only get drags.
      if (e.Buttons == MouseButtons.None)
        return Response.Ignored;

      for (int i = _responsives.Count - 1; i >= 0; --i)
      {
        var responsive = _responsives.A[i];
        var system = _responsives.B[i];
        var reframed = e.Map(this, system);
        var response = responsive.RespondToMouseMove(reframed);

        if (response != Response.Ignored)
        {
          _cacheMouseDown.Tag = responsive;

          if (response == Response.Capture)
            PushFocus(responsive);
          if (response == Response.Release)
            PopFocus(responsive);

          return response;
        }
      }

      return Response.Ignored;
    }

    public event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;

    protected sealed override void OnMouseUp(MouseEventArgs e)
    {
      // Mouse up always cancels a pending hover.
      EndHoverRecord();
      e.Handled = true;

      // Always end window selections on mouse up, regardless of previous focus/button state.
      if (MouseUpWindowSelection(e) != Response.Ignored) return;

      if (MouseUpFocus(e) != Response.Ignored) return;

      if (MouseUpFloatingButton(e) != Response.Ignored) return;

      // At this point we know that the mouse up was NOT from a floating button.
      // The standard stuff is already out of the way:
      //  - no window selection
      //  - no focus
      //  - not from a floating button
      // In an ideal world this is where all context menu events would originate.

      if (e.Buttons == MouseButtons.Alternate
          && _cacheMouseDown?.ControlPoint.Distance(e.Location) < 5
          && OnPopulateContextMenu(e)) return;

      e.Handled = false;
      base.OnMouseUp(e);
      // The cached press is only cleared on this fall-through path; the earlier returns reset it
      // themselves where they need to.
      _cacheMouseDown = MouseState.Empty;
    }

    private Response MouseUpWindowSelection(MouseEventArgs e)
    {
      // Only the primary button ends a selection. The selection is cleared before the check, so
      // even an empty or zero-size box is discarded instead of lingering.
      if (e.Buttons != MouseButtons.Primary)
        return Response.Ignored;

      var sel = _windowSelection;
      _windowSelection = null;
      Invalidate();

      if (sel == null)
        return Response.Ignored;

      _cacheMouseDown = MouseState.Empty;
      sel = sel.Adapt(Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content));
      if (sel.IsEmpty)
        return Response.Ignored;

      WindowSelection?.Invoke(this, new WindowSelectionEventArgs(this, sel));
      Invalidate();
      return Response.Release;
    }

    private Response MouseUpFocus(MouseEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive is null)
        return Response.Ignored;

      Invalidate();
      var reframed = e.Map(this, ResponsiveSystem(responsive));
      var response = responsive.RespondToMouseUp(reframed);

      // Handle all possible responses.
      response = AdjustFocus(responsive, response);
      if (response == Response.Release) return response;

      // Check for singleclick requirement.
      if (_cacheMouseDown.IsTag(responsive))
      {
        reframed.Handled = false;
        var singleClickResponse = responsive.RespondToMouseSingleClick(reframed);
        Invalidate();
        if (singleClickResponse == Response.Release)
          return AdjustFocus(responsive, singleClickResponse);

        singleClickResponse = AdjustFocus(responsive, singleClickResponse);
        if ((int)singleClickResponse > (int)response)
          response = singleClickResponse;
      }

      return response;
    }

    private Response MouseUpFloatingButton(MouseEventArgs e)
    {

      if (FloatingButtons.ToArray().IsNullOrEmpty())
        return Response.Ignored;

      var button = _cacheMouseDown.Tag as FloatingButton;
      // A floating button fires only if the mouse-down also started on it and the release is still
      // inside its bounds, so dragging off the button cancels the click.
      if (button != null && button.BoundsUx.Contains(e.Location, 0f))
      {
        if (button.Enabled)
        {
          button.RespondToMouseUp?.Invoke(button, e);
          button.RespondToMouseClick?.Invoke(button, e);
          _cacheMouseDown = MouseState.Empty;
          Invalidate();
        }

        return Response.Handled;
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseDoubleClick(MouseEventArgs e)
    {
      e.Handled = true;

      if (FloatingButtons.FindByPoint(e.Location) != null) return;

      if (MouseDoubleClickFocus(e) != Response.Ignored) return;

      if (MouseDoubleClickResponsive(e) != Response.Ignored) return;

      e.Handled = false;
      base.OnMouseDoubleClick(e);
    }

    private Response MouseDoubleClickFocus(MouseEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive is null)
        return Response.Ignored;

      var reframed = e.Map(this, ResponsiveSystem(responsive));
      var response = responsive.RespondToMouseDoubleClick(reframed);
      response = AdjustFocus(responsive, response);
      Invalidate();
      return response;
    }

    private Response MouseDoubleClickResponsive(MouseEventArgs e)
    {
      for (int i = _responsives.Count - 1; i >= 0; --i)
      {
        var responsive = _responsives.A[i];
        var system = _responsives.B[i];
        var reframed = e.Map(this, system);
        var response = responsive.RespondToMouseDoubleClick(reframed);

        if (response != Response.Ignored)
        {
          // The adjusted response is discarded here, unlike in MouseDoubleClickFocus, so the raw
          // response is what gets returned.
          AdjustFocus(responsive, response);
          Invalidate();
          return response;
        }
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseWheel(MouseEventArgs e)
    {
      e.Handled = true;

      if (AllowZoom)
      {
        var pivot0 = e.Location;
        var pivot1 = pivot0;
        // The wheel is turned into a vertical zoom drag of 15 pixels per delta unit, pivoting on
        // the cursor. Zooming happens before the responsives see the event and does not stop them
        // from receiving it.
        pivot1.Y -= 15.0f * e.Delta.Height;

        if (AllowPan)
          Projection = Projection.PerformDollyZoom(pivot0, pivot1, MinimumZoom, MaximumZoom);
        else
          Projection = Projection.PerformZoom(pivot0, pivot1, MinimumZoom, MaximumZoom);
      }

      if (MouseWheelFocus(e) != Response.Ignored) return;

      if (MouseWheelResponsives(e) != Response.Ignored) return;

      e.Handled = false;
      base.OnMouseWheel(e);
    }

    private Response MouseWheelFocus(MouseEventArgs e)
    {
      var responsive = FocusObject;
      if (responsive is null) return Response.Ignored;

      var reframed = e.Map(this, ResponsiveSystem(responsive));
      var response = responsive.RespondToMouseWheel(reframed);
      if (response != Response.Ignored) Invalidate();

      response = AdjustFocus(responsive, response);
      return response;
    }

    private Response MouseWheelResponsives(MouseEventArgs e)
    {
      for (int i = _responsives.Count - 1; i >= 0; --i)
      {
        var responsive = _responsives.A[i];
        var system = _responsives.B[i];
        var reframed = e.Map(this, system);
        var response = responsive.RespondToMouseWheel(reframed);
        // Any reply from an unfocused responsive is reduced to Handled, so a wheel event never
        // changes focus.
        if (response != Response.Ignored) return Response.Handled;
      }

      return Response.Ignored;
    }

    protected sealed override void OnMouseLeave(MouseEventArgs e)
    {
      EndHoverRecord();

      var buttons = FloatingButtons.ToArray();
      if (buttons != null)
      {
        foreach (var button in buttons)
        {
          // Any grown button gets a shrink target when the pointer leaves, since no further moves
          // will arrive to reset it.
          if (!button.GrowUx.Value1.Equals(0.0f))
          {
            button.GrowUx += 0;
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

    #endregion

    #region drawing

    public event EventHandler<ControlDrawEventArgs> Draw;

    /// <summary>
    /// Paint stops the schedule timer and marks drawing as in progress by setting _drawTime1 to
    /// MaxValue; ScheduleRedraw calls made while painting only lower _scheduleDelay, and the
    /// finally block restarts the timer once drawing ends.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      lock (_scheduleTimer)
      {
        // Change(-1, -1) disables the timer so a pending redraw cannot fire in the middle of this
        // paint.
        _scheduleTimer.Change(-1, -1);
        _drawTime0 = DateTime.UtcNow;
        // MaxValue in _drawTime1 is the "currently drawing" marker checked by StartSchedule,
        // Animate and the DrawWindowSelection methods.
        _drawTime1 = DateTime.MaxValue;
        // MaxValue means no redraw is requested; any ScheduleRedraw during painting will lower it
        // and be honoured afterwards.
        _scheduleDelay = TimeSpan.MaxValue;
      }

      var selection = _windowSelection;
      if (selection != null)
        selection.IsDrawn = false;

      try
      {
        var g = e.Graphics;
        var args = new ControlDrawEventArgs(this, g);
        _drawingGraphics = args.Graphics;

        args.Graphics.Control.Clear(BackgroundColor);

        _zoomStandard.Evaluate(_drawTime0);
        _zoomDetailed.Evaluate(_drawTime0);

        var handler = Draw;
        if (handler != null)
        {
          // Prepare control graphics.
          g.AntiAlias = true;
          g.PixelOffsetMode = PixelOffsetMode.HighQuality;
          g.ImageInterpolation = ImageInterpolation.High;

          // Allow users to paint to this control, using IResponsive and control coordinate systems.
          handler(this, args);
        }

        if (selection != null && !selection.IsDrawn)
        {
          // User did not draw the window selection.
          DrawWindowSelectionFill();
          DrawWindowSelectionEdge();
        }

        // Paint all floating buttons.
        _buttons?.Draw(_drawingGraphics, FloatingButtonRail);

        // Paint additional chrome.
        PaintContentBoundary();
        PaintZoomChangeFeedback();
        PaintScrollBars();
        PaintSparkles();
        PaintBorder();
      }
      finally
      {
        // Runs even if a Draw handler throws, so the drawing marker is always cleared and any
        // redraw requested during the paint is still started.
        lock (_scheduleTimer)
        {
          _drawingGraphics = null;
          _drawTime1 = DateTime.UtcNow;
          StartSchedule();
        }
      }
    }

    DateTime IFlexControl.DrawStartTime => _drawTime0;

    DateTime IFlexControl.DrawEndTime => _drawTime1;

    private void PaintContentBoundary()
    {
      if (!DrawContentBoundary) return;

      var content = ContentBounds;
      if (content.IsEmpty) return;

      var rectangle = Map(content, CoordinateSystem.Content, CoordinateSystem.Control);
      // No shadow or outline is drawn when the content fully surrounds the view, because the
      // boundary would be off-screen.
      if (rectangle.Contains(InnerBounds)) return;

      var gg = _drawingGraphics.Control;
      gg.DrawOutsideShadow(rectangle, 50, 0.2f);
      using var pen = new Pen(Colors.Black, 1.0f);
      pen.DashStyle = DashStyles.Dash;
      _drawingGraphics.Control.DrawRectangle(pen, rectangle);
    }

    private void PaintScrollBars()
    {
      if (!DrawScrollbars) return;

      var content = ContentBounds;
      if (content.IsEmpty) return;
    }

    private void PaintBorder()
    {
      var b = _border;
      if (b == null) return;
      if (b.Size == 0) return;
      using var pen = new Pen(b.Colour, b.Size);
      // Width and height are reduced by 1 so the right and bottom edges of the outline fall inside
      // the control.
      var rect = new RectangleF(0, 0, Width - 1, Height - 1);
      _drawingGraphics.Control.DrawRectangle(pen, rect);
    }

    private void PaintZoomChangeFeedback()
    {
      if (ZoomFeedbackLocation == FeedbackLocation.None) return;

      // Ticks are 100 ns each. The label stays fully opaque for 500 ms after the last zoom change,
      // then fades out linearly over 150 ms; for example, at 575 ms the opacity is 1 - 75/150 =
      // 0.5.
      var time = (_drawTime0 - _zoomChanged).Ticks;
      var opacity = 0.0f;
      if (time < ZoomDisplay) opacity = 1.0f;
      else if (time < (ZoomDisplay + ZoomFade)) opacity = 1.0f - ((time - ZoomDisplay) / ((float)ZoomFade));
      if (opacity < 0.01f) return;

      string text;
      // More decimals are shown at tiny zooms so the label does not round to 0%; for example, a
      // zoom of 0.005 reads 0.50%.
      if (Projection.Zoom < 0.01f)
        text = $"{Projection.Zoom * 100.0f:0.00}%";
      else if (Projection.Zoom < 0.1f)
        text = $"{Projection.Zoom * 100.0f:0.0}%";
      else
        text = $"{Projection.Zoom * 100.0f:N0}%";

      var fontSize = 20.0f;
      // The font grows as the label fades; at opacity 0.5 the size is 20 + 0.5 * 20 = 30.
      if (opacity < 0.95f) fontSize += (1.0f - opacity) * fontSize;
      var font = Fonts.Sans(fontSize, FontStyle.Bold);
      var color = new Color(0, 0, 0, 0.5f * opacity);
      _drawingGraphics.Control.DrawCenteredText(FeedbackPoint(ZoomFeedbackLocation, 150), font, color, text);
      // Keeps repainting while the label is visible, so the fade advances without further input.
      ScheduleRedraw();
    }

    private PointF FeedbackPoint(FeedbackLocation location, float width)
    {
      if (location == FeedbackLocation.None) return new PointF(-1000, -1000);

      if (location == FeedbackLocation.Centre)
      {
        var bb = InnerBounds;
        return bb.Center;
      }

      var rail = FloatingButtonRail;
      switch (location)
      {
        case FeedbackLocation.Top:
          var bbt = RectangleF.FromCenter(rail.MiddleTop, new SizeF(width, 24));
          if (_buttons != null)
            foreach (var button in _buttons.VisibleButtons)
            {
              if (button.Position != FloatingPosition.TopLeft
                  && button.Position != FloatingPosition.TopRight) continue;
              if (!bbt.Intersects(button.BoundsUx)) continue;
              // Moves the label down by one button row if it collides with a top-rail button; only
              // the first collision is checked.
              bbt.Y += 36;
              break;
            }

          return bbt.Center;

        case FeedbackLocation.Bottom:
          var bbb = RectangleF.FromCenter(rail.MiddleBottom, new SizeF(width, 24));
          if (_buttons != null)
            foreach (var button in _buttons.VisibleButtons)
            {
              if (button.Position != FloatingPosition.BottomLeft
                  && button.Position != FloatingPosition.BottomRight) continue;
              if (!bbb.Intersects(button.BoundsUx)) continue;
              bbb.Y -= 36;
              break;
            }

          return bbb.Center;
      }

      throw new ArgumentOutOfRangeException("Unrecognized feedback location: " + location.ToString());
    }

    /// <summary>
    /// Draws the current <see cref="WindowSelection.Box"/> using a filled brush.
    /// The fill color is defined by <see cref="OpenColor.Blue4"/>. This method may only
    /// be called during <see cref="OnPaint"/> invocations, and cannot be called outside.
    /// </summary>
    public void DrawWindowSelectionFill()
    {
      using var brush = new SolidBrush(OpenColor.Blue4.WithA(0.5f));
      DrawWindowSelectionFill(brush);
    }

    /// <summary>
    /// Draws the current <see cref="WindowSelection.Box"/> using a filled brush.
    /// This method may only be called during <see cref="OnPaint"/> invocations,
    /// and cannot be called outside.
    /// </summary>
    /// <param name="fill">The brush to fill the selection box with.</param>
    public void DrawWindowSelectionFill(Brush fill)
    {
      // _drawTime1 is MaxValue only inside OnPaint, so this check is the only thing that makes
      // _drawingGraphics non-null here.
      if (_drawTime1 != DateTime.MaxValue) throw new InvalidOperationException($"{nameof(DrawWindowSelectionFill)}() may only be called during paint events.");

      var sel = _windowSelection;
      if (sel == null)
        return;
      if (sel.Box.IsEmpty)
        return;

      // Marking the selection as drawn stops OnPaint from drawing the default fill and edge on top
      // of a custom one.
      sel.IsDrawn = true;
      using var _ = _drawingGraphics.ProjectionState();
      _drawingGraphics.Content.FillRectangle(fill, sel.Box);
    }

    /// <summary>
    /// Draws the current <see cref="WindowSelection.Box"/> using an outline pen.
    /// The outline color is defined by <see cref="OpenColor.Blue7"/>. This method may only
    /// be called during <see cref="OnPaint"/> invocations, and cannot be called outside.
    /// </summary>
    public void DrawWindowSelectionEdge()
    {
      var sel = _windowSelection;
      if (sel == null)
        return;

      // The pen width is one over the zoom, so the edge stays about one pixel wide in content
      // space at any zoom.
      using var pen = new Pen(OpenColor.Blue7, Projection.ZoomInverse);
      if (sel.IsCrossing) pen.DashStyle = new DashStyle(0f, new[] { 3.0f, 3.0f });
      DrawWindowSelectionEdge(pen);
    }

    /// <summary>
    /// Draws the current <see cref="WindowSelection.Box"/> using an outline pen.
    /// This method may only be called during <see cref="OnPaint"/> invocations,
    /// and cannot be called outside.
    /// </summary>
    /// <param name="edge">The pen used to draw the window selection's edge with.</param>
    public void DrawWindowSelectionEdge(Pen edge)
    {
      if (_drawTime1 != DateTime.MaxValue)
        throw new InvalidOperationException($"{nameof(DrawWindowSelectionEdge)}() may only be called during paint events.");

      var sel = _windowSelection;
      if (sel == null)
        return;
      if (sel.Box.IsEmpty)
        return;

      sel.IsDrawn = true;
      using var _ = _drawingGraphics.ProjectionState();
      _drawingGraphics.Content.DrawRectangle(edge, sel.Box);
    }

    #endregion

    #region sparkles

    public void AddSparkle(ISparkle sparkle)
    {
      if (sparkle == null)
        throw new ArgumentNullException(nameof(sparkle));

      if (_sparkles == null)
        _sparkles = new[] { sparkle };
      else
        _sparkles = _sparkles.Insert(_sparkles.Length, sparkle);
      Invalidate();
    }

    private void PaintSparkles()
    {
      if (_drawingGraphics == null)
        return;
      if (_sparkles == null)
        return;
      // An empty array is dropped back to null so later paints can return early.
      if (_sparkles.Length == 0)
      {
        _sparkles = null;
        return;
      }

      foreach (var sparkle in _sparkles)
        sparkle.Draw(_drawingGraphics);

      _sparkles = Array.FindAll(_sparkles, sparkle => sparkle.Sparkling);
    }

    #endregion

    #region draw schedule

    public void ScheduleRedraw()
    {
      ScheduleRedraw(TimeSpan.Zero);
    }

    public void ScheduleRedraw(TimeSpan delay)
    {
      lock (_scheduleTimer)
      {
        // Only a sooner request replaces the pending one; a later or equal delay is ignored, so
        // the earliest requested redraw always wins.
        if (delay >= _scheduleDelay) return;
        _scheduleDelay = delay;
        StartSchedule();
      }
    }

    /// <summary>
    /// Called under the lock both from ScheduleRedraw and from the end of OnPaint; the Monitor lock
    /// is re-entrant, so the nested lock is harmless.
    /// </summary>
    private void StartSchedule()
    {
      lock (_scheduleTimer)
      {
        if (_drawTime1 == DateTime.MaxValue) return; // Currently drawing.
        if (_scheduleDelay == TimeSpan.MaxValue) return; // Not scheduling.

        var delayms = (int)_scheduleDelay.TotalMilliseconds;
        // The delay is clamped to at least 10 ms, so a zero-delay request still waits one short
        // tick and cannot trigger back-to-back paints.
        _scheduleTimer.Change(Math.Max(delayms, 10), -1);
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread, so invalidation must go through InvalidateSafe rather than
    /// Invalidate.
    /// </summary>
    private void ScheduleTimerCallback(object state)
    {
      this.InvalidateSafe();
    }

    /// <summary>
    /// Evaluates an animation against the paint start time, so all animations in one frame share a
    /// single clock, and schedules the next frame while the animation is still pending.
    /// </summary>
    public T Animate<T>(Animated<T> animated)
    {
      var time = _drawTime0;
      // Outside a paint _drawTime0 would be the stale start of the last frame, so the current time
      // is used instead.
      if (_drawTime1 != DateTime.MaxValue)
      {
        // We're trying to animate outside of a OnPaint invocation.
        // It is best to pretend like we're moving forward in time.
        time = DateTime.UtcNow;
      }

      var value = animated.Evaluate(time);

      if (animated.State == State.Finished)
        return value; // All animations are finished.

      if (animated.State == State.Busy)
      {
        ScheduleRedraw();
        return value;
      }

      // If we're heading into the next frame, just invalidate.
      // Otherwise, reschedule a Redraw with some delay.
      var wait = animated.Time0 - time;
      // 100000 ticks is 10 ms, the same as the minimum timer delay, so an animation starting that
      // soon is simply redrawn on the next tick.
      if (wait.Ticks <= 100000) // 0.01 seconds.
        ScheduleRedraw();
      else
        ScheduleRedraw(wait);

      return value;
    }

    #endregion

    #region zoom extents

    public bool AutoWindowSelect { get; set; }

    public event EventHandler<WindowSelectionEventArgs> WindowSelection;

    public void BeginWindowSelect()
    {
      // Disable hover tooltips.
      EndHoverRecord();
      // Cancel any current scheduled select actions.
      EndWindowSelect();
      // Mouse must be pressed down.
      if (Mouse.Buttons == MouseButtons.None) return;

      // Convert mouse location to zoom selection box corner.
      var cloc = Map(Mouse.Position, CoordinateSystem.Screen, CoordinateSystem.Content);
      _windowSelection = new WindowSelection(cloc);
      Invalidate();

      // The rest is done in the OnMouseMove method.
    }

    public void EndWindowSelect()
    {
      if (_windowSelection == null) return;
      _windowSelection = null;
      Invalidate();
    }

    public WindowSelection CurrentWindowSelection => _windowSelection;

    #endregion
  }
}
