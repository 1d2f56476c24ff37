using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Animation;
namespace Grasshopper2.UI.Flex {
    /// <summary>
    /// Define the possible reactions to a user pressing the mouse
    /// down on a control, within its bounding region.
    /// </summary>
  public enum Response {
    /// <summary>
    /// Used when a control ignores button presses.
    /// </summary>
    Ignored,

    /// <summary>
    /// Used when a control has gone through successive 'down-up'
    /// cycles in response to button presses.
    /// </summary>
    Release,

    /// <summary>
    /// Used when a down button press has been handled by a control.
    /// </summary>
    Handled,

    /// <summary>
    /// Used when a control wishes to capture the mouse while
    /// the button is down, regardless of where it goes. 
    /// </summary>
    Capture,

  } // enum Response

    /// <summary>
    /// The normal pattern for user-interactive flex controls.
    /// </summary>
  public interface IResponsive {

    /// <summary>
    /// The machine that decides how user input is handled.
    /// </summary>
    Responses Responder { get; }
  } // IResponsive
}  // Grasshopper2.UI.Flex
namespace Grasshopper2.UI.Flex {

    /// <summary>
    /// Within a ControlPanel (or other flex control) the graphics are not
    /// drawn exactly 'as is'. There are some transforms involved.  This
    /// enumerator indicates the kind of coordinates currently being used
    /// in PanelGraphics.
    /// </summary>
  public enum CoordinateSystem {
    /// <summary>
    /// Coordinates are unmodified screen (i.e. desktop) coordinates.
    /// </summary>
    Screen,
    
    /// <summary>
    /// The default Eto coordinate system, where the top-left of the control
    /// is the origin (0,0).
    /// </summary>
    Control,
    
    /// <summary>
    /// Drawing 'virtual' content that's potentially bigger or smaller than
    /// the space you have to display it, using a scaling transform.
    /// Panels are nominally sized per the 96ppi standard, but the size of pixels
    /// actually depends a lot on the device's display density.
    /// </summary>
    Content,
  } // enum CoordinateSystem

  // Floating buttons' enumerator and delegate types.... 
  public enum FloatingPosition { Anchored, TopLeft, TopRight, BottomLeft, BottomRight };
  /// <summary>
  /// Hiding and Showing are the transitions into Hidden and Normal, and Closing leads to Closed.
  /// </summary>
  public enum FloatingState { Hiding, Hidden, Showing, Normal, Closing, Closed };
  /// <summary>
  /// The returned Response tells the owning control how the press was taken, so returning Capture
  /// keeps the mouse on this button until release.
  /// </summary>
  public delegate Response FloatingButtonHandler(FloatingButton button, MouseEventArgs e);
  //
  // End floating buttons items
}
namespace Grasshopper2.UI.Flex {

    /// <summary>
    /// How the content responds when the panel is resized.
    /// </summary>
  public enum ContentResizeBehaviour {
    /// <summary>
    /// The default, when panel size changes, the upper left corner of the content
    /// retains its current, panel relative position - i.e. top-left remains in
    /// the same 'place'.
    /// </summary>
    RetainOrigin,

    /// <summary>
    /// When panel size changes, the origin of the 'content' is recalibrated so that the 
    /// middle of the content is still situated in the centre of the panel. The top-left
    /// corner of the 'content' will have moved to a new 'place'.
    /// </summary>
    RetainCentre,

    /// <summary>
    /// When panel size changes, the origin of the 'content' is recalibrated so that 
    /// the amount of visible content remains approximately the same, adjusting to 
    /// minimise the gap between content and panel boundaries.
    /// </summary>
    RetainVisible,
  } // ContentResizeBehaviour

  /// <summary>
  /// Most usually used for content positioning, can be used to place content corners,
  /// centre points, etc. Also used for 'a place in the content' and for positioning
  /// buttons and content frames.
  /// </summary>
  public enum ContentPosition {
    /// <summary>
    /// Fit and HundredPercent also change the zoom, while the edge, corner and Centre values only
    /// say where the content sits.
    /// </summary>
    Top,
    Bottom,
    Left,
    Right,
    Centre,
    Fit,
    HundredPercent,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
  } // ContentPosition
}  // Grasshopper2.UI.Flex

namespace Grasshopper2.UI.Flex {
  /// <summary>
  /// Flex control contract: bounds and coordinate mapping, pan and zoom projection, navigation,
  /// mouse responders, floating buttons and drawing services.
  /// </summary>
  public interface IFlexControl {

    //*************************************************
    #region Basic necessities
    //*************************************************

    /// <summary>
    /// Communicate to the IFlexControl when the VisibleFrame changes.
    /// </summary>
    event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;

    /// <summary>
    /// Raised when a window selection is made.
    /// </summary>
    event EventHandler<WindowSelectionEventArgs> WindowSelection;

    /// <summary>
    /// Raised when a context menu is about to be populated.
    /// </summary>
    event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;

    /// <summary>
    /// (Optional) The <see cref="IFlexControl"/> that owns this instance. Usually null, but
    /// can be used to link related IFlexControls - e.g. sidebar-to-payload.
    /// </summary>
    IFlexControl ParentControl { get; set; }

    /// <summary>
    /// Border config.
    /// </summary>
    ControlBorder Border { get; set; }

    /// <summary>
    /// The full <see cref="IFlexControl"/> bounds - upper left corner (0, 0), width and
    /// height equal to control width and height.
    /// </summary>
    RectangleF OuterBounds { get; }

    /// <summary>
    /// The portion of the <see cref="IFlexControl"/> bounds inside the <see cref="Border"/>.
    /// </summary>
    RectangleF InnerBounds { get; }

    /// <summary>
    /// The outer bounds in screen coordinates.
    /// </summary>
    RectangleF ScreenBounds { get; }

    /// <summary>
    /// The inner bounds in screen coordinates.
    /// </summary>
    RectangleF InnerScreenBounds { get; }

    /// <summary>
    /// The projection from control to content space.
    /// </summary>
    IMatrix ControlToContent { get; }

    /// <summary>
    /// The projection from content to control space.
    /// </summary>
    IMatrix ContentToControl { get; }

    /// <summary>
    /// Map point in the given coordinate system to the specified coordinate system.
    /// </summary>
    PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to);

    /// <summary>
    /// Map rectangle in the given coordinate system to the specified coordinate system.
    /// </summary>
    RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to);

    /// <summary>
    /// Get the visible region in content coordinates.
    /// </summary>
    RectangleF VisibleFrame { get; }

    /// <summary>
    /// Bounds of the content as a whole (ignoring clipping).
    /// </summary>
    RectangleF ContentBounds { get; set; }

    /// <summary>
    /// The perimeter of the free space in all directions around the point.
    /// </summary>
    RectangleF ComputeWrappingBounds(PointF location);

    #endregion

    //*************************************************
    #region content display: presentation/projection related.... 
    //*************************************************

    /// <summary>
    /// When turned on (the default) arbitrary float values accumulated in
    /// transform matrices (particularly the pan offset part) are deliberately
    /// degraded to integers to ensure pixel precision, which can be useful when
    /// content is to be drawn at the actuall device size.
    /// </summary>
    bool IntegerOrigin { get; set; }

    /// <summary>
    /// Allows display of the content limits boundary as a red line.
    /// </summary>
    bool DrawContentBoundary { get; set; }

    /// <summary>
    /// Allows visibility toggling of the scrollbars.
    /// </summary>
    bool DrawScrollbars { get; set; }

    /// <summary>
    /// Families wishing to allow panning must set this property during
    /// FlexControl contruction.
    /// </summary>
    bool AllowPan { get; }

    /// <summary>
    /// Families wishing to allow zooming must set this property during
    /// FlexControl contruction.
    /// </summary>
    bool AllowZoom { get; }

    /// <summary>
    /// Allows how content handles panel resizes to be changed. What happens
    /// when changing the size of the content so that it may no longer be fully visible.
    /// </summary>
    ContentResizeBehaviour ResizeBehaviour { get; set; }

    /// <summary>
    /// Where on the control the zoom factor feedback is displayed (can be Off also).
    /// </summary>
    FeedbackLocation ZoomFeedbackLocation { get; set; }

    /// <summary>
    /// Minimum level of zoom, regardless of how it's done.
    /// </summary>
    float MinimumZoom { get; set; }

    /// <summary>
    /// Maximum level of zoom, regardless of how it's done.
    /// </summary>
    float MaximumZoom { get; set; }

    /// <summary>
    /// Both the ControlToContent and ContentToControl matrices come from this projection, so
    /// setting it moves the VisibleFrame and should raise ProjectionChanged.
    /// </summary>
    Projection Projection { get; set; }

    #endregion

    //*************************************************
    #region Navigation services.... 
    //*************************************************

    /// <summary>
    /// Navigate the content to the given position.
    /// </summary>
    void Navigate(ContentPosition position, Duration duration);

    /// <summary>
    /// The content pans and maybe zooms if the given point is not already visible.
    /// </summary>
    /// <param name="point">focal point</param>
    /// <param name="zoomLimits">limit(s) to desired zoom. Either limit may be NaN to use current zoom</param>
    /// <param name="duration">the time in which animation occurs</param>
    void Navigate(PointF point, (float Min, float Max) zoomLimits, Duration duration);

    /// <summary>
    /// The content pans and possibly zooms to the region given.
    /// </summary>
    /// <param name="point">rectangular focus</param>
    /// <param name="zoomLimits">limit(s) to desired zoom. Either limit may be NaN to use current zoom</param>
    /// <param name="duration">the time in which animation occurs</param>
    void Navigate(RectangleF point, (float Min, float Max) zoomLimits, Duration duration);

    /// <summary>
    /// Begin a window selection.
    /// </summary>
    void BeginWindowSelect();

    /// <summary>
    /// End a window selection.
    /// </summary>
    void EndWindowSelect();

    #endregion

    //*************************************************
    #region Responsive services.... 
    //*************************************************  

    /// <summary>
    /// The most recent object that was hit during MouseDown,
    /// and thus the first choice to consider in MouseWheel.
    /// </summary>
    IResponsive FocusObject { get; }

    /// <summary>
    /// All registered responsive objects, in forward order.
    /// </summary>
    IEnumerable<IResponsive> ResponsivesForwards { get; }

    /// <summary>
    /// Register control access for both UiProcess MouseDown and MouseUp handling
    /// of the content item, and for MouseWheel events.
    /// </summary>
    void RegisterIResponsive(IResponsive responsive);

    /// <summary>
    /// Remove the reference to an previously registered IResponsive from both the
    /// UiProcess MouseDown and MouseUp handlers, and the MouseWheel chainup.  Does
    /// not remove the IResponsive from the panel Content.
    /// </summary>
    void UnregisterIResponsive(IResponsive responsive);

    /// <summary>
    /// Buttons that are linked to, and 'float' within the FlexControl
    /// control, but are not part of its content.
    /// </summary>
    FloatingButtonCollection FloatingButtons { get; }

    /// <summary>
    /// Gets or sets whether this control accepts drops.
    /// </summary>
    bool IsDropTarget { get; set; }

    /// <summary>
    /// Gets or sets whether this control can start drags.
    /// </summary>
    bool IsDragSource { get; set; }

    #endregion

    //*************************************************
    #region Draw services.... 
    //*************************************************
    /// <summary>
    /// Event raised during the paint process - always happens in the foreground UI
    /// process.
    /// </summary>
    event EventHandler<ControlDrawEventArgs> Draw;

    /// <summary>
    /// The time DoPaint (OnPaint) began.
    /// </summary>
    DateTime DrawStartTime { get; }

    /// <summary>
    /// The time DoPaint (OnPaint) ended.
    /// </summary>
    DateTime DrawEndTime { get; }

    /// <summary>
    /// Draw a filled window select frame.
    /// </summary>
    void DrawWindowSelectionFill();

    /// <summary>
    /// Draw a filled window select frame.
    /// </summary>
    void DrawWindowSelectionFill(Brush fill);

    /// <summary>
    /// Draw a window select frame.
    /// </summary>
    void DrawWindowSelectionEdge();

    /// <summary>
    /// Draw a window select frame.
    /// </summary>
    void DrawWindowSelectionEdge(Pen edge);

    /// <summary>
    /// Schedule a redraw of the control.
    /// </summary>
    void ScheduleRedraw();

    /// <summary>
    /// Schedule a redraw of the control after the given delay.
    /// </summary>
    void ScheduleRedraw(TimeSpan delay);

    /// <summary>
    /// Control animations while minimising code repetition.
    /// </summary>
    T Animate<T>(Animated<T> animated);

    /// <summary>
    /// Zoom factor tied to the given threshold, read during drawing so that detail can fade in and
    /// out as the zoom crosses Detailed or Standard.
    /// </summary>
    float AnimatedZoomFactor(ZoomThreshold threshold);
    #endregion


  } //interface IFlexControl
} //namespace
