/*
 * Contract for a pannable, zoomable drawing surface. Its Projection and the two matrices relate
 * control space to content space, and Map converts points or rectangles between screen, control
 * and content coordinates. Navigate moves the view over a Duration. Input is passed to registered
 * IResponsive objects and to pushed IInteraction objects, which are responsives themselves.
 * Controls can nest through ParentControl, and they expose floating buttons, drag-and-drop flags,
 * redraw scheduling and animation.
 */
using Grasshopper.UI.Animation;
using Grasshopper.UI.Snap;
using Eto.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Primitives;
using Eto.Forms;
using Grasshopper.Types.Graphics;
using Grasshopper.UI.ContentBrowser;
using Grasshopper.Expressions;
using Grasshopper.Undo;
using Grasshopper.UI.EntryGrid;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Rhino.Geometry;

namespace Grasshopper.UI.Flex
{
  public interface IFlexControl
  {
    event EventHandler<ProjectionChangedEventArgs> ProjectionChanged;
    event EventHandler<WindowSelectionEventArgs> WindowSelection;
    event EventHandler<PopulateContextMenuEventArgs> PopulateContextMenu;

    IFlexControl ParentControl { get; set; }
    ControlBorder Border { get; set; }
    RectangleF OuterBounds { get; }
    RectangleF InnerBounds { get; }
    RectangleF ScreenBounds { get; }
    RectangleF InnerScreenBounds { get; }

    /// <summary>
    /// ControlToContent and ContentToControl map in opposite directions between control and content
    /// space.
    /// </summary>
    IMatrix ControlToContent { get; }
    IMatrix ContentToControl { get; }
    PointF Map(PointF point, CoordinateSystem from, CoordinateSystem to);
    RectangleF Map(RectangleF rectangle, CoordinateSystem from, CoordinateSystem to);
    RectangleF VisibleFrame { get; }
    RectangleF ContentBounds { get; set; }
    RectangleF ComputeWrappingBounds(PointF location);

    bool IntegerOrigin { get; set; }
    bool DrawContentBoundary { get; set; }
    bool DrawScrollbars { get; set; }
    bool AllowPan { get; }
    bool AllowZoom { get; }

    ContentResizeBehaviour ResizeBehaviour { get; set; }
    FeedbackLocation ZoomFeedbackLocation { get; set; }
    /// <summary>
    /// These are the control's zoom bounds; the Navigate overloads that take a point or rectangle
    /// also carry their own minimum and maximum as a tuple.
    /// </summary>
    float MinimumZoom { get; set; }
    float MaximumZoom { get; set; }

    Projection Projection { get; set; }
    void Navigate(ContentPosition position, Duration duration);
    void Navigate(PointF point, (float minimum, float maximum) zoomLimits, Duration duration);
    void Navigate(RectangleF point, (float minimum, float maximum) zoomLimits, Duration duration);
    /// <summary>
    /// BeginWindowSelect and EndWindowSelect bracket a window selection.
    /// </summary>
    void BeginWindowSelect();
    void EndWindowSelect();

    IResponsive FocusObject { get; }
    IEnumerable<IInteraction> Interactions { get; }
    /// <summary>
    /// An IInteraction is also an IResponsive, so a pushed interaction gets the same input calls as
    /// a registered responsive.
    /// </summary>
    void PushInteraction(IInteraction interaction);
    IEnumerable<IResponsive> Responsives { get; }
    /// <summary>
    /// Each responsive is registered together with the coordinate system it works in.
    /// </summary>
    void RegisterIResponsive(IResponsive responsive, CoordinateSystem system);
    void UnregisterIResponsive(IResponsive responsive);

    FloatingButtonCollection FloatingButtons { get; }
    bool IsDropTarget { get; set; }
    bool IsDragSource { get; set; }

    event EventHandler<ControlDrawEventArgs> Draw;
    DateTime DrawStartTime { get; }
    DateTime DrawEndTime { get; }

    void DrawWindowSelectionFill();
    void DrawWindowSelectionFill(Brush fill);
    void DrawWindowSelectionEdge();
    void DrawWindowSelectionEdge(Pen edge);
    void ScheduleRedraw();
    void ScheduleRedraw(TimeSpan delay);
    T Animate<T>(Animated<T> animated);
    float AnimatedZoomFactor(ZoomThreshold threshold);
  }
}
