/*
 * Base class for scroll bars drawn over a nested scrolling object on the canvas. It holds the fade
 * animation, the drag flag, a set of parallel scroller ids with offsets, and the hit region.
 * Subclasses supply the rail, the grip, the drawing and the drag math. A drag runs as BeginDrag,
 * then ContinueDrag once per mouse move, then EndDrag.
 */
using Grasshopper2.Doc;
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas;

public abstract class ScrollBar {
  protected Animated<float> _fade;
  protected readonly IAttributes _atts;

  public ScrollBar(Canvas canvas, INestedScroller target) {
    Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
    Target = target ?? throw new ArgumentNullException(nameof(target));
    // The target must also be an IAttributes; its bounds define ActiveRegion and its owner picks
    // the skin shade when drawing.
    _atts = target as IAttributes ?? throw new ArgumentException("The target must implement the IAttributes interface.");
    // Fades in from 0 to 1 over a brief duration when created.
    _fade = Animators.Unfinished(0f, 1f, Duration.Brief, Motion.Linear);
  }

  /// <summary>
  /// Chains a fade back to 0. Fading becomes true as soon as that end value is 0, and HasFaded also
  /// needs the current value to have reached 0.
  /// </summary>
  public void Fade() => _fade = _fade.Chain(0f, Duration.Normal, Motion.Linear);
  public bool Fading => _fade.Value1 == 0f;
  public bool HasFaded => Fading && _fade.ValueNow == 0f;

  public Canvas Canvas { get; }
  public INestedScroller Target { get; }

  readonly Dictionary<Guid, float> _parallels = [];
  public IEnumerable<(Guid Id, float Offset)> ParallelScrollers {
    get {
      foreach (var kvp in _parallels) {
        yield return (kvp.Key, kvp.Value);
      }
    }
  }

  /// <summary>
  /// A repeated id is ignored, so the first offset given for it is kept.
  /// </summary>
  public void AddParallelScroller(Guid id, float initialOffset) {
    if (!_parallels.ContainsKey(id)) {
      _parallels.Add(id, initialOffset);
    }
  }

  public bool Dragging { get; private set; }
  public void BeginDrag(PointF mouse) {
    Dragging = true;
    BeginDragInternal(mouse);
  }
  public bool ContinueDrag(PointF mouse, out float amount) {
    return ContinueDragInternal(mouse, out amount);
  }
  public void EndDrag() {
    Dragging = false;
  }
  public abstract void BeginDragInternal(PointF mouse);
  public abstract bool ContinueDragInternal(PointF mouse, out float amount);

  public RectangleF ActiveRegion { get {
    // ZoomInverse turns screen pixels into content units, so the sides move by 50 screen pixels at
    // any zoom.
    var smallScreenPixel = Canvas.Projection.ZoomInverse;
    return _atts.Bounds.AdjustSides(smallScreenPixel * 50f);
  }}

  public abstract RectangleF Rail { get; }
  public abstract RectangleF Grip { get; }

  public abstract void Draw(Context context, Skin skin);
}
