using System;
using Eto.Drawing;

namespace Grasshopper2.UI.Canvas;

///<summary>Object on the canvas that handles its own panning and zooming.</summary>
public interface INestedNavigation {
  /// <summary>
  /// Pan and zoom calls are only expected for the motion bits given here.
  /// </summary>
  MotionType MotionTypes { get; }
  RectangleF MotionBoundary { get; }
  /// <summary>
  /// The state object returned by a Begin call is handed back unchanged to each Continue call of
  /// the same gesture. Returning false turns the gesture down.
  /// </summary>
  bool BeginPan(PointF from, out object state);
  bool ContinuePan(PointF from, float dx, float dy, object state);
  bool BeginZoom(PointF from, out object state);
  bool ContinueZoom(PointF from, float factor, object state);
}

///<summary>Object on the canvas that contains scrollable content.</summary>
public interface INestedScroller {
  /// <summary>
  /// The scroll offsets move the ScrollContent area inside the ScrollFrame.
  /// </summary>
  RectangleF ScrollFrame { get; }
  SizeF ScrollContent { get; }
  float ScrollOffsetX { get; set; }
  float ScrollOffsetY { get; set; }
}
