#region Header

using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Snap;
using Rhino.Geometry;
using Response = Grasshopper2.UI.Flex.Response;

#endregion Header

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  ///   List of graphics as functions, the main object being interacted with when in create mode.
  /// </summary>
  public sealed class FunctionEditorBase : IResponsive
  {
    #region From Owner

    /// <summary>
    ///   Creates a new editor with a default frame.
    /// </summary>
    public FunctionEditorBase()
      : this(new FrameF(new RectangleF(0f, 0f, 200f, 100f), -5.0, 5.0, -5.0, 5.0))
    {
    }

    /// <summary>
    ///   Creates a new editor with the given frame.
    /// </summary>
    public FunctionEditorBase(FrameF frame)
    {
      AllowCreate = true;
      AllowDelete = true;
      SnapToGrid = false;
      SnapToGrips = false;
      // Normalise() is applied before anything reads the frame, so later range arithmetic can rely
      // on the normalised limits.
      Frame = frame.Normalise();
      // Created last because FunctionResponsive keeps a reference to this owner and the owner's
      // state has to be set up first.
      _responsive = new FunctionResponsive(this);
    }

    /// <summary>
    ///   Raised when something has changed that warrants a reconsideration of functions.
    /// </summary>
    public event EventHandler<FunctionsChangedEventArgs> FunctionsChanged;

    /// <summary>
    /// Called with no arguments when something changed but no particular function was added or
    /// removed; the event args then hold an empty modified array alongside the live list.
    /// </summary>
    void OnFunctionsChanged( params FunctionUi[] modified )
    {
      // The live _functions list is passed rather than a copy, so a handler that adds or removes
      // functions while handling the event changes what it is iterating.
      FunctionsChanged?.Invoke(this, new FunctionsChangedEventArgs(_functions, modified));
    }

    /// <summary>
    ///   Raised when an edit operation begins on any of our functions.
    /// </summary>
    public event EventHandler BeginEdit;

    /// <summary>
    ///   Raised when an edit operation completes on any of our functions.
    /// </summary>
    public event EventHandler CompleteEdit;

    internal void OnBeginEdit()
    {
      BeginEdit?.Invoke(this, EventArgs.Empty);
    }
    
    internal void OnCompleteEdit()
    {
      CompleteEdit?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///   Raised when any display-level visible changes is made.
    /// </summary>
    public event EventHandler<EventArgs> DisplayChanged;

    internal void OnDisplayChanged()
    {
      DisplayChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///   Determines whether the user is allowed to create new functions in this function editor,
    ///   typically via the various Grasshopper2 dialogs. Set this to false if e.g. a file doesn't specifically
    ///   permit the creation of new functions for one reason or another.
    ///
    ///   The default value here is true.
    /// </summary>
    public bool AllowCreate { get; set; }
    
    /// <summary>
    ///   Determines whether the user is allowed to delete functions from this function editor,
    ///   typically via the context menu. Set this to false if e.g. an API doesn't specifically
    ///   permit the deletion of functions for one reason or another.
    ///
    ///   The default value here is true.
    /// </summary>
    public bool AllowDelete { get; set; }

    /// <summary>
    ///   Determines whether grips are shown at all. Functions only show their grips
    ///   if this is true and their own grips are switched on.
    ///
    ///   The default value here is true.
    /// </summary>
    public bool ShowGrips { get; set; } = true;

    /// <summary>
    /// A function's grips count as shown only when the editor-wide switch and the function's own
    /// switch are both on. Hit testing, window selection, snapping and grip drawing all use this
    /// filter.
    /// </summary>
    bool GripsShown(FunctionUi ui)
    {
      return ShowGrips && ui.GripsOn;
    }

    #endregion From Owner

    #region Axes

    GraphConstraints _settings = GraphConstraints.Default;

    /// <summary>
    ///   The current constraint state for the editor, including the orthographic aspect ratio
    ///   (1:1 by default) and the fixed axes, if any.
    /// </summary>
    public GraphConstraints Constraints
    {
      get { return _settings; }
      set
      {
        // Assigning an equal value raises nothing, so listeners only see real changes.
        if (_settings != value)
        {
          _settings = value;
          ConstraintsChanged?.Invoke(this, EventArgs.Empty);
          OnDisplayChanged();
        }
      }
    }

    /// <summary>
    ///   Raised when the constraints are changed.
    /// </summary>
    public event EventHandler ConstraintsChanged;

    /// <summary>
    ///   Applies a set of constraints as a single axis change.
    /// </summary>
    public void ApplyConstraints(GraphConstraints constraints)
    {
      // Returning early means equal constraints produce no AxisChanged event at all, not even one
      // with identical before and after state.
      if (_settings == constraints) return;

      // Bracketing the change captures the frame and constraints from before it, so AxisChanged
      // reports the old state.
      BeginAxisChange();
      Constraints = constraints;
      EndAxisChange();
    }

    /// <summary>
    ///   Raised when an axis change completes, e.g. when the user drags an axis to rescale it.
    /// </summary>
    public event EventHandler<AxisChangeEventArgs> AxisChanged;

    AxisChangeEventArgs _axisArgs;

    /// <summary>
    /// Only the first Begin of a nested or repeated sequence captures state; later calls keep the
    /// original snapshot until EndAxisChange clears it.
    /// </summary>
    void BeginAxisChange()
    {
      _axisArgs ??= new AxisChangeEventArgs(Frame, Constraints);
    }

    /// <summary>
    /// The snapshot is cleared before the event is raised, so a handler that starts another axis
    /// change starts with a fresh snapshot. If no Begin came first, End does nothing.
    /// </summary>
    void EndAxisChange()
    {
      var args = _axisArgs;
      _axisArgs = null;
      if (args != null)
        AxisChanged?.Invoke(this, args);
    }

    /// <summary>
    ///   Event data for axis changes, holding the frame and constraints from before the change.
    /// </summary>
    public sealed class AxisChangeEventArgs : EventArgs
    {
      public AxisChangeEventArgs(FrameF oldFrame, GraphConstraints oldConstraints)
      {
        OldFrame = oldFrame;
        OldConstraints = oldConstraints;
      }

      /// <summary>
      ///   The frame before the change.
      /// </summary>
      public FrameF OldFrame { get; }

      /// <summary>
      ///   The constraints before the change.
      /// </summary>
      public GraphConstraints OldConstraints { get; }
    }

    #endregion Axes

    #region The Frame

    /// <summary>
    /// Non-null only while a ratio snap animation is pending. _uxRatioAnimateX picks which axis the
    /// animation stretches.
    /// </summary>
    Animated<double> _uxRatio;
    bool _uxRatioAnimateX;
    /// <summary>
    /// True right after limits are set explicitly. The next boundary change then fits those limits
    /// to the new boundary instead of keeping the units per pixel.
    /// </summary>
    bool _limitsAreFresh;

    /// <summary>
    ///   The current visible frame in domain-expanded, non-uniform coordinates.
    /// </summary>
    public FrameF Frame { get; set; }

    /// <summary>
    ///   Updates the pixel boundary of the frame, re-projecting the visible long axis.
    /// </summary>
    public void SetFrameBoundary(RectangleF boundary)
    {
      var old = Frame.Boundary;
      // Keeping units per pixel needs both the old and the new boundary to have area; otherwise
      // the ranges are scaled by zero or divided by zero.
      bool zoomByRatio = !_limitsAreFresh
                    && old.Width > 0 && old.Height > 0
                    && boundary.Width > 0 && boundary.Height > 0;

      // Unless the limits were just set explicitly, keep the units per pixel when the boundary
      // changes, so a resize reveals or hides content rather than stretching it.
      double xMid = 0.5 * (Frame.X.Min + Frame.X.Max);
      double yMid = 0.5 * (Frame.Y.Min + Frame.Y.Max);
      double xRange = Frame.X.Max - Frame.X.Min;
      double yRange = Frame.Y.Max - Frame.Y.Min;
      if (zoomByRatio)
      {
        // Example: if the width grows from 200 to 400 pixels, a 10 unit X range becomes 20 units,
        // so the units per pixel stay at 0.05.
        xRange *= boundary.Width * 1.0 / old.Width;
        yRange *= boundary.Height * 1.0 / old.Height;
      }

      // The ratio is only enforced when the units per pixel were kept. Fresh limits pass through
      // as given, apart from locked axes.
      var limits = ProjectLimits(boundary, Constraints, xMid, xRange, yMid, yRange, enforceRatio: zoomByRatio);
      Frame = new FrameF(boundary, limits.X0, limits.X1, limits.Y0, limits.Y1);
      // Freshness only protects against a single boundary change; resizes after that keep the
      // units per pixel again.
      _limitsAreFresh = false;
      OnDisplayChanged();
      // Keeps the mouse responder's hit region in step with the pixel boundary.
      _responsive.RegionBoundary = boundary;
    }

    /// <summary>
    ///   Projects a desired pair of X/Y ranges onto a pixel boundary under the given constraints,
    ///   returning XY limits. A locked axis passes through untouched; an unlocked one may bend
    ///   along with the ratio as needed.
    /// </summary>
    /// <param name="boundary">The target pixel boundary.</param>
    /// <param name="constraints">The constraints to honour.</param>
    /// <param name="xMid">Desired X midpoint (used only for unlocked axes).</param>
    /// <param name="xRange">Desired X range.</param>
    /// <param name="yMid">Desired Y midpoint.</param>
    /// <param name="yRange">Desired Y range.</param>
    /// <param name="enforceRatio">Whether to bend the unlocked axis to meet the ratio target.</param>
    public static (double X0, double X1, double Y0, double Y1) ProjectLimits(
      RectangleF boundary,
      GraphConstraints constraints,
      double xMid, double xRange, double yMid, double yRange,
      bool enforceRatio = true)
    {
      // A locked axis ignores the requested midpoint and range and always returns its stored
      // interval.
      double x0 = constraints.LockX ? constraints.X.T0 : xMid - 0.5 * xRange;
      double x1 = constraints.LockX ? constraints.X.T1 : xMid + 0.5 * xRange;
      double y0 = constraints.LockY ? constraints.Y.T0 : yMid - 0.5 * yRange;
      double y1 = constraints.LockY ? constraints.Y.T1 : yMid + 0.5 * yRange;

      // A ratio that is zero or negative, or a boundary without area, skips bending altogether, so
      // the limits are returned as requested.
      if (enforceRatio && boundary.Width > 0 && boundary.Height > 0 && constraints.Ratio > 0)
      {
        // When both axes are locked nothing bends, and the visible ratio may differ from the
        // target.
        if (!constraints.LockX || !constraints.LockY)
        {
          // When only Y is locked, X is the axis that bends. In every other unlocked case Y bends,
          // including when neither axis is locked.
          if (constraints.LockY)
          {
            // X is unlocked: bend it so the pixels stay square (or to whatever ratio is requested)
            double newXRange = (y1 - y0) / boundary.Height / constraints.Ratio * boundary.Width;
            // X bends around the requested midpoint. If X were locked this branch would not run,
            // because both axes would then be locked.
            x0 = xMid - 0.5 * newXRange;
            x1 = xMid + 0.5 * newXRange;
          }
          else
          {
            // Y is unlocked (or both): bend it to match the target ratio
            double xUpp = (x1 - x0) / boundary.Width;
            // Ratio is Y units per pixel divided by X units per pixel. Example: a 10 unit X range
            // over 200 pixels is 0.05 units per pixel; with ratio 2 and a height of 100 pixels,
            // the Y range is 2 × 0.05 × 100 = 10.
            double newYRange = constraints.Ratio * xUpp * boundary.Height;
            y0 = yMid - 0.5 * newYRange;
            y1 = yMid + 0.5 * newYRange;
          }
        }
      }

      return (x0, x1, y0, y1);
    }

    /// <summary>
    ///   Forces the visible frame to conform to the current constraints given the current boundary.
    ///   Unlocked axes may end up with a non-target ratio; the saved constraints state is unchanged.
    /// </summary>
    public void Reproject()
    {
      // This keeps the current boundary and only snaps locked axes back to their stored intervals.
      var boundary = Frame.Boundary;

      // Preserve the visible region of unlocked axes when re-projecting.
      double xMid = 0.5 * (Frame.X.Min + Frame.X.Max);
      double yMid = 0.5 * (Frame.Y.Min + Frame.Y.Max);
      double xRange = Frame.X.Max - Frame.X.Min;
      double yRange = Frame.Y.Max - Frame.Y.Min;
      // The ratio is not enforced here, so panning and zooming never bend an unlocked axis.
      var limits = ProjectLimits(boundary, Constraints, xMid, xRange, yMid, yRange, enforceRatio: false);

      // Inverted or empty limits are rejected, and the frame is left as it was.
      if (limits.X1 > limits.X0 && limits.Y1 > limits.Y0)
        Frame = Frame.WithLimits(limits.X0, limits.X1, limits.Y0, limits.Y1);
    }

    /// <summary>
    ///   Reads the bounds of another frame (e.g. an embossed preview's) and stores them as our current constraint resulting from
    ///   its X/Y range and boundary size. 
    ///   
    ///   If both axes are locked, the call is a no-op.
    /// </summary>
    public void AdoptProjection(FrameF other)
    {
      // With both axes locked the projection would return the locked intervals unchanged, so even
      // the ratio is not adopted.
      if (Constraints.LockX && Constraints.LockY)
        return;

      var otherBoundary = other.Boundary;
      double widthDomainDiff = other.X.Max - other.X.Min;
      double heightDomainDiff = other.Y.Max - other.Y.Min;

      // Guards the divisions below. A frame without pixel area or without range has no meaningful
      // ratio.
      if (otherBoundary.Width <= 0 || otherBoundary.Height <= 0)
        return;

      if (widthDomainDiff <= 0 || heightDomainDiff <= 0)
        return;

      double widthUpp = widthDomainDiff / otherBoundary.Width;
      double heightUpp = heightDomainDiff / otherBoundary.Height;
      // Example: if the other frame shows 0.05 units per pixel in X and 0.1 in Y, the ratio is 2.
      double ratio = heightUpp / widthUpp;

      // Store the resulting ratio so subsequent re-projection holds aspect.
      Constraints = Constraints.WithRatio(ratio);

      double xMid = 0.5 * (other.X.Min + other.X.Max);
      double yMid = 0.5 * (other.Y.Min + other.Y.Max);
      // The projection targets this editor's own boundary, so the other frame's ranges are bent to
      // fit our pixel size at the adopted ratio.
      var limits = ProjectLimits(Frame.Boundary, Constraints, xMid, widthDomainDiff, yMid, heightDomainDiff);
      if (limits.X1 > limits.X0 && limits.Y1 > limits.Y0)
        SetFrameLimits(limits.X0, limits.X1, limits.Y0, limits.Y1, markFresh: false);
    }

    /// <summary>
    ///   Sets both axis ranges. The outer extrema given will be fixed at the edges of the canvas,
    ///   and the zoom factor recalculated. Redraws.
    /// </summary>
    public void SetFrameLimits(double x0, double x1, double y0, double y1)
    {
      // Explicit limits are marked fresh, so the next boundary change fits them to the new
      // boundary instead of rescaling them.
      SetFrameLimits(x0, x1, y0, y1, markFresh: true);
    }

    /// <summary>
    ///   As above but lets the caller decide whether to mark the new limits as fresh. Fresh limits
    ///   are not rescaled by the next boundary change.
    /// </summary>
    public void SetFrameLimits(double x0, double x1, double y0, double y1, bool markFresh)
    {
      // No check is made here for empty or inverted limits; callers pass ranges that are already
      // ordered.
      Frame = Frame.WithLimits(x0, x1, y0, y1);
      _limitsAreFresh = markFresh;
      OnDisplayChanged();
    }

    /// <summary>
    ///   The average of the X and Y rate of change of domain per on-screen pixel. Useful for setting 
    ///   tolerances for graphing etc.
    /// </summary>
    public double UnitsPerPixel => 0.5 * Frame.X.UnitsPerPixel + 0.5 * Frame.Y.UnitsPerPixel;

    #endregion The Frame

    #region Navigation

    (FrameF Frame, PointF At) _nav;

    void NavigateStart(PointF point)
    {
      // The frame and pointer are captured at button-down. Pan and zoom are then always computed
      // from this snapshot, not cumulatively, so moving back to the start point restores the view.
      _nav = (Frame, point);
    }

    void NavigatePan(PointF point)
    {
      Frame = _nav.Frame.Pan(_nav.At, point);
      // Reprojecting afterwards pulls any locked axis back, so a pan or zoom only moves the
      // unlocked axes.
      Reproject();
      OnDisplayChanged();
    }

    void NavigateZoom(PointF point)
    {
      Frame = _nav.Frame.Zoom(_nav.At, point);
      Reproject();
      OnDisplayChanged();
    }

    /// <summary>
    ///   Pans the canvas in response to wheel / trackpad pan gestures. Computed one-shot rather
    ///   than going through the NavigateStart/Pan/Zoom state machine.
    /// </summary>
    internal void GesturePan(SizeF motion)
    {
      // Zero motion returns early, which avoids an unneeded reprojection and display event.
      if (motion.Width.Equals(0) && motion.Height.Equals(0)) return;
      // The motion is treated as a drag from the origin to the motion vector, so it reuses
      // FrameF.Pan.
      Frame = Frame.Pan(PointF.Empty, new PointF(motion.Width, motion.Height));
      Reproject();
      OnDisplayChanged();
    }

    /// <summary>
    ///   Zooms the canvas around <paramref name="cursor"/> in response to pinch / cmd+wheel zoom
    ///   gestures. Maps the magnification to a vertical "drag point" offset and feeds it
    ///   through the existing FrameF.Zoom().
    /// </summary>
    internal void GestureZoom(PointF cursor, float magnification)
    {
      // Very small magnifications are ignored to avoid sub-pixel jitter and redraws.
      if (Math.Abs(magnification) < 1e-4f) return;
      float factor = 1f + magnification;
      // A magnification of -1 or less would make the logarithm undefined, so it is rejected.
      if (factor <= 0) return;
      const double exponentialK = 0.025;
      // Example: a magnification of 1 gives a factor of 2, log2 = 1, and ydy = -1 / 0.025 = -40
      // pixels of simulated upward drag.
      float ydy = (float)(-Math.Log(factor, 2) / exponentialK);
      Frame = Frame.Zoom(cursor, new PointF(cursor.X, cursor.Y + ydy));
      Reproject();
      OnDisplayChanged();
    }

    #endregion Navigation


    #region Functions and their Arguments

    /// <summary>
    ///   All the functions we have.
    /// </summary>
    public FunctionUi[] All => _functions.ToArray();

    /// <summary>
    ///   Number of functions we have.
    /// </summary>
    public int Count => _functions.Count;

    /// <summary>
    ///   Fetch the function at the given index.
    /// </summary>
    public FunctionUi this[int index] => _functions[index];

    /// <summary>
    ///   Lookup function by ID. Returns null if not found.
    /// </summary>
    public FunctionUi this[Guid id]
    {
      // Null is returned when no function has the id. Duplicate ids resolve to the first match in
      // list order.
      get
      {
        // List is small enough here that a linear search is better than a dictionary
        for (int i = 0; i < _functions.Count; i++)
        {
          if (_functions[i].Id == id) return _functions[i];
        }
        return null;
      }
    }

    /// <summary>
    ///   Constituent function items.
    /// </summary>
    readonly List<FunctionUi> _functions = new List<FunctionUi>();

    /// <summary>
    /// Subscribing before adding ensures every function in the list forwards its changes.
    /// </summary>
    void Add(FunctionUi function)
    {
      function.FunctionChanged += FunctionChangedHandler;
      _functions.Add(function);
    }

    /// <summary>
    ///   Adds one or more functions to the editor.
    /// </summary>
    public void Add(params FunctionUi[] functions)
    {
      // There is no duplicate check, so adding the same instance twice subscribes the handler
      // twice and lists the function twice.
      foreach (var ui in functions)
        Add(ui);

      OnFunctionsChanged(functions);
    }

    /// <summary>
    ///   Removes a function from us.
    /// </summary>
    public void Remove(FunctionUi function)
    {
      int itemIndex = _functions.IndexOf(function);
      // Unknown functions are ignored silently and raise no event.
      if (itemIndex < 0) return;

      // Unsubscribing keeps a removed function from triggering updates in this editor.
      function.FunctionChanged -= FunctionChangedHandler;
      _functions.RemoveAt(itemIndex);
      OnFunctionsChanged(function);
    }
    
    /// <summary>
    ///   Empties out the entire editing area.
    /// </summary>
    public void Clear()
    {
      // A snapshot is taken because the list is cleared before the event, and the event needs to
      // report what was removed.
      var items = _functions.ToArray();
      foreach (var function in items)
      {
        function.FunctionChanged -= FunctionChangedHandler;
      }
      
      _functions.Clear();
      OnFunctionsChanged(items);
    }

    /// <summary>
    ///   Replace all contents with the given functions.
    /// </summary>
    public void ReplaceAll(params FunctionUi[] functions)
    {
      // Every old function is unsubscribed before the list is replaced. Otherwise the removed
      // functions would keep triggering this editor.
      foreach (var it in _functions)
      {
        it.FunctionChanged -= FunctionChangedHandler;
      }

      _functions.Clear();
      foreach (var f in functions)
      {
        f.FunctionChanged += FunctionChangedHandler;
        _functions.Add(f);
      }

      // Only the new functions are reported as modified; the removed ones are not listed.
      OnFunctionsChanged(functions);
    }

    void FunctionChangedHandler(object sender, EventArgs e)
    {
      if (sender is FunctionUi changed)
      {
        // Let all functions update any references they hold to the changed function.
        foreach (var ui in _functions)
        {
          // Every function, including the changed one itself, refreshes references, so chains of
          // references pick up the new definition.
          ui.Arguments.UpdateReferents(changed);
        }
      }
      
      OnFunctionsChanged();
      OnDisplayChanged();
    }

    void DeselectAllGrips()
    {
      foreach (var it in _functions)
      {
        it.Arguments.DeselectAll();
      }
    }

    void DeselectAllFunctions()
    {
      foreach (var it in _functions)
      {
        it.Selected = false;
      }
    }

    /// <summary>
    /// Returns true when ui is the target or reaches it through referenced scalars. There is no
    /// visited set, so a reference cycle that does not contain the target would recurse without
    /// end.
    /// </summary>
    bool IsDownstreamReferent(FunctionUi ui, Guid target)
    {
      // Recurse through any graph reference arguments until we find something
      // matching the given source. Used e.g. to prevent referencing an argument
      // of an existing thing you are creating.
      bool Recurse(FunctionUi u)
      {
        if (u == null) return false;
        if (u.Id == target) return true;
        foreach (var item in u.Arguments.AllScalars)
        {
          // An id that is not found in the list resolves to null, which ends that branch.
          if (item.IsReferenced && Recurse(this[item.ReferentId])) return true;
        }
        return false;
      }

      return Recurse(ui);
    }

    /// <summary>
    ///   Determines what thing is at the given location, based on which different types we are checking for.
    ///
    ///   The filter is used to prevent using the output of a function as the input of the thing being dragged,
    ///   hence preventing obviously cyclical references from occurring.
    /// </summary>
    internal (FunctionUi ui, Argument item) ElementAt(PointF point, bool considerGraphs = true, bool considerVectors = true, bool considerScalars = true, Guid filter = default)
    {
      // print order is reverse of z-order
      var reversed = _functions.Where(GripsShown).Reverse();

      // Scalars are tested before vectors and vectors before graphs, so an argument overlapping a
      // curve always wins the hit test.
      if (considerScalars)
      {
        foreach (var ui in reversed)
        {
          var item = ui.Arguments.FindScalar(point);
          if (item != null) return (ui, item);
        }
      }

      if (considerVectors)
      {
        foreach (var ui in reversed)
        {
          var item = ui.Arguments.FindVector(point);
          if (item != null) return (ui, item);
        }
      }

      if (considerGraphs)
      {
        // All functions are considered here, not just those with grips shown.
        // The nearest graph within the pixel tolerance wins.
        const double pixelTolerance = 7.0;
        FunctionUi best = null;
        double bestDist = pixelTolerance;
        // The loop walks from top to bottom. A later function only replaces the best one when it
        // is strictly nearer, so on equal distance the topmost function wins.
        for (int i = _functions.Count - 1; i >= 0; i--)
        {
          var ui = _functions[i];
          // The filter skips functions that already depend on the filtered id. Linking to them
          // would form a cycle.
          if (filter != Guid.Empty && IsDownstreamReferent(ui, filter))
            continue;
          double d = DistanceToDrawnGraph(ui, point);
          if (d < bestDist) { bestDist = d; best = ui; }
        }

        // When graphs are considered, the result is returned even if nothing was within tolerance;
        // in that case ui is null.
        return (best, null);
      }

      return (null, null);
    }

    /// <summary>
    ///   Pixel-space distance from a pixel point to the latest drawn graph segments of a function. 
    ///   Returns double.MaxValue if there is nothing drawn.
    /// </summary>
    double DistanceToDrawnGraph(FunctionUi ui, PointF pixelPoint)
    {
      double best = double.MaxValue;
      foreach (var segment in ui.LatestGraphSegments)
      {
        // Null or empty segments are skipped. A single-point segment is measured as a point.
        if (segment == null || segment.Length == 0) continue;
        // Content points are converted to pixels, so the tolerance holds in screen space whatever
        // the zoom.
        PointF previous = Frame.ToBoundary(segment[0]);
        if (segment.Length == 1)
        {
          double d = pixelPoint.DistanceTo(previous);
          if (d < best) best = d;
          continue;
        }

        for (int i = 1; i < segment.Length; i++)
        {
          PointF current = Frame.ToBoundary(segment[i]);
          double d = DistanceToSegment(pixelPoint, previous, current);
          if (d < best) best = d;
          previous = current;
        }
      }

      // Stays double.MaxValue when nothing was drawn, which never beats the pixel tolerance.
      return best;
    }

    static double DistanceToSegment(PointF p, PointF a, PointF b)
    {
      float dx = b.X - a.X, dy = b.Y - a.Y;
      float lenSq = dx * dx + dy * dy;
      // Near-zero-length segments would make the projection divide by roughly zero, so they are
      // measured as a point.
      if (lenSq < 1e-9) return p.DistanceTo(a);                       // degenerate segment
      // t is the position of the projection along a→b. Clamping it to 0..1 keeps the nearest point
      // on the segment rather than on the infinite line.
      float t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lenSq;
      if (t < 0) t = 0;
      else if (t > 1) t = 1;
      var projection = new PointF(a.X + t * dx, a.Y + t * dy);
      return p.DistanceTo(projection);
    }

    #endregion Functions and their Arguments

    #region Mouse

    /// <summary>
    ///   An object with responses to mouse interactions.
    /// </summary>
    public Responses Responder => _responsive;

    /// <summary>
    ///   Selects or deselects grips inside a selection window.
    /// </summary>
    public void WindowSelectionHandler(WindowSelectionEventArgs e)
    {
      // Any half-started interaction is cancelled, so the pending mouse-up does not act on it.
      _responsive.Mode = InteractionMode.None;

      var box = e.Window.Box;
      // Pixel Y grows downwards while content Y grows upwards, so MakeValid orders the corners
      // before the box is used.
      var corner0 = Frame.ToContent(box.BottomLeft);
      var corner1 = Frame.ToContent(box.TopRight);
      var region = new BoundingBox(corner0.To3d(), corner1.To3d());
      region.MakeValid();

      foreach (var ui in _functions)
      {
        if (GripsShown(ui))
          ui.Arguments.WindowSelect(region, e.SelectionMode());
      }

      OnDisplayChanged();
    }

    /// <summary>
    ///   Removes all selected functions (only if AllowDelete), and all selected grips of functions with visible grips.
    /// </summary>
    public void DeleteSelection()
    {
      // The loop iterates over a snapshot because Remove changes the list.
      var items = _functions.ToArray();
      var changedUis = new List<FunctionUi>();
      foreach (var ui in items)
      {
        if (ui.Selected && AllowDelete)
        {
          changedUis.Add(ui);
          // Remove raises its own event for each function; the combined event below reports them
          // again together with the functions whose grips were deleted.
          Remove(ui);
        }
        else if (GripsShown(ui) && ui.TryRemoveVectors(ui.Arguments.AllSelectedVectors.ToArray()))
        {
          changedUis.Add(ui);
        }
      }

      OnFunctionsChanged(changedUis.ToArray());
    }

    /// <summary>
    ///   Set of responses to the canvas being interacted with.
    /// </summary>
    readonly FunctionResponsive _responsive;

    /// <summary>
    /// The AboutTo states mean the button is down but no drag has happened yet; the first drag
    /// event switches them to the active state. This is how clicks are told apart from drags.
    /// </summary>
    enum InteractionMode
    {
      None,

      AboutToPan,
      Panning,

      AboutToZoom,
      Zooming,

      AboutToDrag,
      Dragging,

      AboutToLink,
      Linking,

      AboutToScroll,
      Scrolling,

      // Axis-dragging modes: pressing on the X or Y axis label and dragging left/right
      // (or up/down) stretches that axis, holding the other one fixed.
      AboutToScaleX,
      ScalingX,
      AboutToScaleY,
      ScalingY,
    }

    sealed class FunctionResponsive : Responses
    {
      readonly FunctionEditorBase Owner;

      public InteractionMode Mode;
      public Point2d DownPoint;

      // Anchor context for axis-scale drags.
      PointF _axisDown;
      FrameF _axisStart;

      public FunctionResponsive(FunctionEditorBase owner)
        : base(CoordinateSystem.Content)
      {
        Owner = owner;
      }
      /// <summary>
      /// Recorded at button-down and cleared on mouse-up. Drag, link and scroll handlers read it
      /// later.
      /// </summary>
      public (FunctionUi ui, Argument argument) ElementUnderMouseDown;
      public (FunctionUi ui, PointF at) ElementUnderMouseMove;

      public override Response MouseDown(ResponseMouseArgs e)
      {
        // Any hover tooltip is hidden as soon as a button goes down.
        Tooltip.Frame.Hide();

        // Exact equality means chorded buttons fall through to Ignored.
        if (e.Buttons == MouseButtons.Primary)
        {
          return PrimaryMouseDownHandler(e);
        }

        if (e.Buttons == MouseButtons.Alternate)
        {
          return AlternateMouseDownHandler(e);
        }

        return Response.Ignored;
      }

      Response PrimaryMouseDownHandler(ResponseMouseArgs e)
      {
        // Axis-label drags: the X label sits at the bottom edge; the drag distance
        // determines how much the axis stretches.
        if (Owner.XLabelBox.Contains(e.ContentLocation))
        {
          // Handled rather than Ignored, so a click on a locked label does not fall through to
          // deselection.
          if (Owner.Constraints.LockX) return Response.Handled;       // Inert when locked
          _axisDown = e.ContentLocation;
          _axisStart = Owner.Frame;
          Mode = InteractionMode.AboutToScaleX;
          return Response.Capture;
        }

        if (Owner.YLabelBox.Contains(e.ContentLocation))
        {
          if (Owner.Constraints.LockY) return Response.Handled;       // Inert when locked
          _axisDown = e.ContentLocation;
          _axisStart = Owner.Frame;
          Mode = InteractionMode.AboutToScaleY;
          return Response.Capture;
        }

        // Stored in content coordinates; the drag offset is measured from this point.
        DownPoint = Owner.Frame.ToContent(e.ContentLocation);
        ElementUnderMouseDown = Owner.ElementAt(e.ContentLocation);
        // A stale hover target from an earlier link is cleared.
        ElementUnderMouseMove = default;

        if (ElementUnderMouseDown.argument != null)
        {
          if (ElementUnderMouseDown.argument.IsVector)
          {
            return PrimaryMouseDownHandler(e, (VectorArgument)ElementUnderMouseDown.argument);
          }

          if (ElementUnderMouseDown.argument.IsScalar)
          {
            return PrimaryMouseDownHandler(e, (ScalarArgument)ElementUnderMouseDown.argument);
          }
        }
        
        if (ElementUnderMouseDown.ui != null)
        {
          return PrimaryMouseDownHandler(e, ElementUnderMouseDown.ui);
        }
        
        // Nothing hit, deselect all if no modifier keys down
        if (e.SelectionMode() == SelectionMode.Promote)
        {
          Owner.DeselectAllGrips();
          Owner.DeselectAllFunctions();
        }

        Owner.OnDisplayChanged();
        // Ignored lets the host start other behaviour, such as a window selection, from empty
        // space.
        return Response.Ignored;
      }

      Response PrimaryMouseDownHandler(ResponseMouseArgs e, VectorArgument vector)
      {
        switch (e.SelectionMode())
        {
          case SelectionMode.Include:
            vector.Selected = true;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Exclude:
            vector.Selected = false;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Inverse:
            vector.Selected = !vector.Selected;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Promote:
            // Clicking a grip that is already selected keeps the rest of the selection, so several
            // grips can be dragged together.
            if (!vector.Selected)
            {
              Owner.DeselectAllGrips();
              Owner.DeselectAllFunctions();
              
              vector.Selected = true;
            }

            Owner.OnDisplayChanged();
            // Only Promote starts a drag. Modifier clicks only change the selection.
            Mode = InteractionMode.AboutToDrag;
            return Response.Capture;

          default:
            return Response.Ignored;
        }
      }

      Response PrimaryMouseDownHandler(ResponseMouseArgs e, ScalarArgument scalar)
      {
        // link bounds
        if (((RectangleF)scalar.Layout.LinkBounds).Contains(e.ContentLocation, 0f) && scalar.CanBeReferenced)
        {
          Mode = InteractionMode.AboutToLink;
          return Response.Capture;
        }

        // A referenced slider is read-only, so a click on it opens the scalar menu instead of
        // scrolling.
        if (scalar.IsReferenced && ((RectangleF)scalar.Layout.SliderBounds).Contains(e.ContentLocation, 0f))
        {
          Owner.ShowScalarMenu(ElementUnderMouseDown.ui, scalar);
          return Response.Handled;
        }

        // scroll bounds, hand off
        if (!scalar.IsReferenced && scalar.Layout.Slider.Responder.MouseDown(e) == Response.Capture)
        {
          Mode = InteractionMode.AboutToScroll;
          return Response.Capture;
        }

        return Response.Ignored;
      }

      Response PrimaryMouseDownHandler(ResponseMouseArgs e, FunctionUi ui)
      {
        switch (e.SelectionMode())
        {
          case SelectionMode.Include:
            ui.Selected = true;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Exclude:
            ui.Selected = false;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Inverse:
            ui.Selected = !ui.Selected;
            Owner.OnDisplayChanged();
            return Response.Handled;

          case SelectionMode.Promote:
            Owner.DeselectAllGrips();
            Owner.DeselectAllFunctions();

            ui.Selected = true;
            Owner.OnDisplayChanged();
            return Response.Handled;

          default:
            return Response.Ignored;
        }
      }
      
      /// <summary>
      /// With the alternate button, Promote pans and Exclude zooms; other modifier combinations are
      /// ignored.
      /// </summary>
      Response AlternateMouseDownHandler(ResponseMouseArgs e)
      {
        switch (e.SelectionMode())
        {
          case SelectionMode.Promote:
            Owner.NavigateStart(e.ContentLocation);
            Mode = InteractionMode.AboutToPan;
            return Response.Capture;

          case SelectionMode.Exclude:
            Owner.NavigateStart(e.ContentLocation);
            Mode = InteractionMode.AboutToZoom;
            return Response.Capture;

          default:
            return Response.Ignored;
        }

      }

      public override void MouseOver(ResponseMouseArgs args)
      {
      }

      public override Response MouseDrag(ResponseMouseArgs e)
      {
        switch (Mode)
        {
          case InteractionMode.None:
            return Response.Ignored;

          case InteractionMode.AboutToLink:
          case InteractionMode.Linking:
            return MouseMoveLinkHandler(e);

          case InteractionMode.AboutToScroll:
          case InteractionMode.Scrolling:
            return MouseMoveScrollHandler(e);

          case InteractionMode.AboutToDrag:
          case InteractionMode.Dragging:
            return MouseMoveDragHandler(e);

          case InteractionMode.AboutToPan:
          case InteractionMode.Panning:
            return MouseMovePanHandler(e);

          case InteractionMode.AboutToZoom:
          case InteractionMode.Zooming:
            return MouseMoveZoomHandler(e);

          // The axis to scale is chosen by the mode set at button-down. Both the starting and
          // active states route to the same handler.
          case InteractionMode.AboutToScaleX:
          case InteractionMode.ScalingX:
            return MouseMoveScaleAxisHandler(e, xAxis: true);

          case InteractionMode.AboutToScaleY:
          case InteractionMode.ScalingY:
            return MouseMoveScaleAxisHandler(e, xAxis: false);

          default:
            return Response.Ignored;
        }
      }

      Response MouseMoveScaleAxisHandler(ResponseMouseArgs e, bool xAxis)
      {
        var handled = Response.Handled;
        if (Mode == InteractionMode.AboutToScaleX)
        {
          // The axis snapshot is taken on the first drag move, not at press, so a click without
          // dragging raises no AxisChanged.
          Owner.BeginAxisChange();
          Mode = InteractionMode.ScalingX;
          handled = Response.Capture;
        }
        if (Mode == InteractionMode.AboutToScaleY)
        {
          Owner.BeginAxisChange();
          Mode = InteractionMode.ScalingY;
          handled = Response.Capture;
        }

        // The drag distance along the axis stretches its range around the middle of the boundary;
        // the other axis is held fixed. Measured from the drag start, so dragging back undoes the stretch.
        var box = _axisStart.Boundary;
        if (xAxis)
        {
          float dx = e.ContentLocation.X - _axisDown.X;
          // The drag distance is negated for X, so dragging right shrinks the range about the
          // boundary middle and zooms in.
          var xRange = _axisStart.X.Zoom(box.MiddleX, -dx);
          var yRange = _axisStart.Y;
          // Not marked fresh, so resizing during or after the drag keeps the new units per pixel.
          Owner.SetFrameLimits(xRange.Min, xRange.Max, yRange.Min, yRange.Max, markFresh: false);
        }
        else
        {
          float dy = e.ContentLocation.Y - _axisDown.Y;
          var yRange = _axisStart.Y.Zoom(box.MiddleY, dy);
          var xRange = _axisStart.X;
          Owner.SetFrameLimits(xRange.Min, xRange.Max, yRange.Min, yRange.Max, markFresh: false);
        }
        return handled;
      }

      Response MouseMoveScrollHandler(ResponseMouseArgs e)
      {
        var scalar = ElementUnderMouseDown.argument as ScalarArgument;
        if (Mode == InteractionMode.AboutToScroll)
        {
          // The pre-scroll state is saved on the first movement only; an undo handler can then use
          // it on CompleteEdit.
          scalar.UpdateSavedState();
          Owner.OnBeginEdit();
          Mode = InteractionMode.Scrolling;
        }

        scalar.Layout.Slider.Responder.MouseDrag(e);
        return Response.Handled;
      }

      Response MouseMoveDragHandler(ResponseMouseArgs e)
      {
        var vector = ElementUnderMouseDown.argument as VectorArgument;
        if (Mode == InteractionMode.AboutToDrag)
        {
          // Every function saves its state, not only the ones being dragged, so Escape can revert
          // any of them.
          foreach (var f in Owner._functions)
            f.Arguments.UpdateSavedStates();

          Owner.OnBeginEdit();
          Mode = InteractionMode.Dragging;
        }

        // Example: if the press was at (1,1) and the pointer is now at (1.5,2), the offset is
        // (0.5,1) and is added to the grip's state.
        var offset = Owner.Frame.ToContent(e.ContentLocation) - DownPoint;
        var pos = vector.State + offset;
        double x, y;
        // The candidate position is snapped, and the offset is then recomputed from the snapped
        // point so all selected grips move by the same snapped amount.
        Owner.CreateSnapSpace().Snap(pos.X, pos.Y, out x, out y, out Owner._snapText);
        Owner._snapPoint = new Point2d(x, y);
        offset = Owner._snapPoint - vector.State;

        var changedUis = new List<FunctionUi>();
        foreach (var ui in Owner._functions)
        {
          if (!Owner.GripsShown(ui)) continue;
          // AdjustVectors is applied to every function with visible grips; which vectors it moves
          // is decided inside the arguments.
          ui.Arguments.AdjustVectors(offset);
        }
        Owner.OnFunctionsChanged(changedUis.ToArray());
        return Response.Handled;
      }

      Response MouseMoveLinkHandler(ResponseMouseArgs e)
      {
        if (Mode == InteractionMode.AboutToLink)
        {
          Mode = InteractionMode.Linking;
        }

        // The filter leaves out functions that already depend on the source, along with all grips
        // and sliders, so only a non-cyclic graph can be a target.
        var ui = Owner.ElementAt(e.ContentLocation, filter: ElementUnderMouseDown.ui.Id, considerVectors: false, considerScalars: false).ui;
        ElementUnderMouseMove = (ui, e.ContentLocation);
        return Response.Handled;
      }

      Response MouseMoveZoomHandler(ResponseMouseArgs e)
      {
        var handled = Response.Handled;
        if (Mode == InteractionMode.AboutToZoom)
        {
          Mode = InteractionMode.Zooming;
          handled = Response.Capture;
        }

        Owner.NavigateZoom(e.ContentLocation);
        return handled;
      }

      Response MouseMovePanHandler(ResponseMouseArgs e)
      {
        var handled = Response.Handled;
        if (Mode == InteractionMode.AboutToPan)
        {
          Mode = InteractionMode.Panning;
          handled = Response.Capture;
        }

        Owner.NavigatePan(e.ContentLocation);
        return handled;
      }

      public override Response MouseUp(ResponseMouseArgs e)
      {
        switch (Mode)
        {
          case InteractionMode.Linking:
            // A link is only made if the drag really started; a press and release in the link area
            // without moving does nothing.
            var result = MouseUpLinkHandler(e);
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return result;

          case InteractionMode.Dragging:
            Owner.OnCompleteEdit();
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return Response.Release;

          case InteractionMode.Scrolling:
            Owner.OnCompleteEdit();
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return Response.Release;

          case InteractionMode.Panning:
          case InteractionMode.Zooming:
          case InteractionMode.AboutToDrag:
          case InteractionMode.AboutToLink:
          case InteractionMode.AboutToScroll:
          case InteractionMode.AboutToPan:
          case InteractionMode.AboutToZoom:
          case InteractionMode.AboutToScaleX:
          case InteractionMode.AboutToScaleY:
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return Response.Release;

          case InteractionMode.ScalingX:
          case InteractionMode.ScalingY:
            // Store the resulting ratio so subsequent reprojections (e.g. on canvas resize)
            // hold the new aspect rather than reverting.
            Owner.Constraints = Owner.Constraints.WithRatio(Owner.CurrentRatio());
            Owner.EndAxisChange();
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return Response.Release;

          // A mouse-up with nothing pending resets the state and reports Ignored.
          case InteractionMode.None:
          default:
            Mode = InteractionMode.None;
            ElementUnderMouseDown = default;
            return Response.Ignored;
        }
      }

      Response MouseUpLinkHandler(ResponseMouseArgs e)
      {
        var (ui, item) = ElementUnderMouseDown;
        var target = ElementUnderMouseMove.ui;

        // The state is cleared before the early returns, so a failed link never leaves stale
        // targets.
        ElementUnderMouseDown = default;
        ElementUnderMouseMove = default;

        if (ui == null) return Response.Release;
        if (target == null) return Response.Release;

        ui.Arguments.AdjustReferent(item.Index, target);

        // if we are referenced we must always be obscure
        target.Rank = Rank.Obscure;

        return Response.Release;
      }

      public override Response MouseDoubleClick(ResponseMouseArgs e)
      {
        if (e.Buttons == MouseButtons.Primary)
        {
          DownPoint = Owner.Frame.ToContent(e.ContentLocation);
          var (ui, item) = Owner.ElementAt(e.ContentLocation);

          // An argument on a function mutes the show/hide toggling. Only if it misses do we consider 
          // toggling, or even opening the command palette to create a new one.

          if (item != null)
          {
            // Double-clicking a grip or slider is absorbed so the grips are not toggled under it.
            return Response.Handled;
          }

          if (ui != null)
          {
            ui.GripsOn = !ui.GripsOn;
            Owner.OnDisplayChanged();
            return Response.Handled;
          }
          
          // The palette opens only when no function shows grips. Otherwise a double-click on empty
          // space hides all grips.
          if (Owner.ShowSearch != null && Owner.AllowCreate && !Owner._functions.Exists(Owner.GripsShown))
          {
            // With nothing under the pointer and no grips on any function, open the command
            // palette for (constrained) function creation.
            Owner.ShowSearch();
            return Response.Handled;
          }

          foreach (var candidate in Owner._functions)
          {
            candidate.GripsOn = false;
          }
          Owner.OnDisplayChanged();
          return Response.Handled;
        }

        return Response.Ignored;
      }

      public override Response KeyDown(KeyEventArgs e)
      {
        // While a slider is being scrolled, keys are forwarded to it.
        if (Mode == InteractionMode.AboutToScroll || Mode == InteractionMode.Scrolling)
        {
          // If the held argument is not a scalar, the key is still swallowed so no other shortcut
          // fires mid-scroll.
          if (ElementUnderMouseDown.argument.AsScalar(out var held))
            return held.Layout.Slider.Responder.KeyDown(e);
          return Response.Handled;
        }

        switch (e.Key)
        {
          case Keys.Escape:
            return EscapeKeyDownHandler();
          case Keys.Delete:
          case Keys.Backspace:
            return DeleteKeyDownHandler();
        }

        return Response.Ignored;
      }

      Response EscapeKeyDownHandler()
      {
        // Escape before any movement only cancels the pending drag; nothing has moved yet.
        if (Mode == InteractionMode.AboutToDrag)
        {
          Mode = InteractionMode.None;
          return Response.Handled;
        }

        if (Mode == InteractionMode.Dragging)
        {
          Mode = InteractionMode.None;

          var changedUis = new List<FunctionUi>();
          foreach (var ui in Owner._functions)
          {
            if (!Owner.GripsShown(ui)) continue;
            // States saved when the drag started are restored. CompleteEdit is not raised, so the
            // cancelled drag leaves no edit behind.
            ui.Arguments.RevertToSavedStates();
          }
          Owner.OnFunctionsChanged(changedUis.ToArray());
          return Response.Handled;
        }

        // Escape outside a drag clears every selection, including grips on functions whose grips
        // are hidden.
        foreach (var ui in Owner._functions)
        {
          ui.Selected = false;
          ui.Arguments.DeselectAll();
        }
        Owner.OnDisplayChanged();
        return Response.Handled;
      }

      Response DeleteKeyDownHandler()
      {
        Mode = InteractionMode.None;
        Owner.DeleteSelection();
        return Response.Handled;
      }
    }

    #endregion Mouse

    /// <summary>
    ///   Standard (constant) scalar domains offered in the context menu as one-click preset ranges,
    ///   together with the number of decimals to use for each.
    /// </summary>
    static readonly (decimal Lower, decimal Upper, int Decimals)[] StandardDomains =
    {
      (0m, 1m, 3),
      (0m, 10m, 2),
      (0m, 100m, 1),
      (-1m, 1m, 3),
      (-10m, 10m, 2),
      (-100m, 100m, 1),
    };

    /// <summary>
    ///   Formats a pair of numbers as a human-readable "lower to upper" label for menu items.
    /// </summary>
    static string FormatDomain(double lo, double hi)
    {
      // Invariant culture keeps the label parseable by the interval parser whatever the user's
      // locale.
      var ci = System.Globalization.CultureInfo.InvariantCulture;
      // Example: -2.5 and 10 give "-2.5 to 10".
      return lo.ToString("0.###", ci) + " to " + hi.ToString("0.###", ci);
    }

    #region Contextual Menu

    /// <summary>
    ///   Populates a context menu for the given content location.
    /// </summary>
    public void PopulateMenu(PointF location, ContextMenu menu)
    {
      // Opening a context menu cancels a pending alternate-button pan, so the pan does not start
      // when the menu closes.
      if (_responsive.Mode == InteractionMode.AboutToPan) _responsive.Mode = InteractionMode.None;

      // Axis labels take their own menu before any hit test.
      if (XLabelBox.Contains(location) || YLabelBox.Contains(location))
      {
        PopulateAxisMenu(menu);
        return;
      }

      // The right-click point is stored in content coordinates for later grip insertion.
      _responsive.DownPoint = Frame.ToContent(location);
      var (ui, argument) = ElementAt(location);
      if (ui == null)
      {
        PopulateSnappingMenu(menu);
        return;
      }

      if (argument is ScalarArgument scalar)
      {
        PopulateScalarMenu(menu, ui, scalar);
        return;
      }

      PopulateStandardFunctionMenu(menu, ui);
      // The standard items come first, followed by the function's own items.
      ui.PopulateMenu(menu, _responsive.DownPoint, argument);
    }

    /// <summary>
    ///   Populates the axis options: domain and codomain ranges, locks and the X:Y ratio.
    /// </summary>
    public void PopulateAxisMenu(ContextMenu menu)
    {
      menu.AddItem(Cmd.Create("Set Domain…", "Set the visible X range.", (_, __) => SetDomainDialog()));
      menu.AddItem(Cmd.Create("Set Codomain…", "Set the visible Y range.", (_, __) => SetCodomainDialog()));
      menu.AddItem(Cmd.CreateCheck("Lock Domain", "Fix the X range and disable horizontal pan / zoom.", Constraints.LockX, (_, __) => ToggleLockDomain()));
      menu.AddItem(Cmd.CreateCheck("Lock Codomain", "Fix the Y range and disable vertical pan / zoom.", Constraints.LockY, (_, __) => ToggleLockCodomain()));
      menu.AddSeparator();
      menu.AddItem(Cmd.Create("Set X:Y Ratio…", $"Set the ratio of Y units per pixel to X units per pixel. Currently 1:{Constraints.Ratio:0.00}.",
                              (_, __) => SetRatioDialog())).Enabled = !Constraints.LockX || !Constraints.LockY;
      menu.AddItem(Cmd.Create("Adopt Visible Ratio", "Set the target ratio to the currently visible one. Useful before unlocking a locked axis so the visible aspect doesn't snap back.",
                              (_, __) => ApplyConstraints(Constraints.WithRatio(CurrentRatio())))).Enabled = Math.Abs(Math.Log(CurrentRatio() / Constraints.Ratio)) > 0.001;
      menu.AddItem(Cmd.Create("Reset Ratio", "Reset the X:Y ratio to 1:1.",
                              (_, __) => SetRatio(1.0))).Enabled = !Constraints.LockX || !Constraints.LockY;
    }

    void SetDomainDialog()
    {
      string current = FormatDomain(Frame.X.Min, Frame.X.Max);
      if (!Rhino.UI.Dialogs.ShowEditBox("Set X domain", "e.g. '-2 to 2'.", current, false, out var text))
        return;

      var result = Interpret.Interval(Fragments.Create(text, Fragmentation.Intervals));
      // Text that fails to parse cancels the change without a message.
      if (!result.Success) return;

      ApplyDomain(result.Value);
    }

    void SetCodomainDialog()
    {
      string current = FormatDomain(Frame.Y.Min, Frame.Y.Max);
      if (!Rhino.UI.Dialogs.ShowEditBox("Set Y codomain", "e.g. '-1 to 1'.", current, false, out var text))
        return;

      var result = Interpret.Interval(Fragments.Create(text, Fragmentation.Intervals));
      if (!result.Success) return;

      ApplyCodomain(result.Value);
    }

    /// <summary>
    ///   Sets the X range. A locked domain is replaced, otherwise the frame is changed
    ///   and the resulting ratio stored.
    /// </summary>
    internal void ApplyDomain(Interval domain)
    {
      // A locked domain replaces the locked interval; an unlocked one moves the frame and stores
      // the resulting ratio, so later resizes keep it.
      BeginAxisChange();
      if (Constraints.LockX)
      {
        Constraints = Constraints.WithDomain(new Interval(domain.T0, domain.T1), true);
      }
      else
      {
        // This goes through the public overload, so the limits are marked fresh.
        SetFrameLimits(domain.T0, domain.T1, Frame.Y.Min, Frame.Y.Max);
        Constraints = Constraints.WithRatio(CurrentRatio());
      }
      EndAxisChange();
    }

    /// <summary>
    ///   Sets the Y range. A locked codomain is replaced, otherwise the frame is changed
    ///   and the resulting ratio stored.
    /// </summary>
    internal void ApplyCodomain(Interval codomain)
    {
      BeginAxisChange();
      if (Constraints.LockY)
      {
        Constraints = Constraints.WithCodomain(new Interval(codomain.T0, codomain.T1), true);
      }
      else
      {
        SetFrameLimits(Frame.X.Min, Frame.X.Max, codomain.T0, codomain.T1);
        Constraints = Constraints.WithRatio(CurrentRatio());
      }
      EndAxisChange();
    }

    void ToggleLockDomain()
    {
      BeginAxisChange();
      var constraints = Constraints;
      // Unlocking animates the visible ratio back to the target. Locking stores the current
      // visible X range.
      if (constraints.LockX)
      {
        Constraints = constraints.WithLock(false, constraints.LockY);
        // The X axis is the one stretched during the snap.
        StartRatioSnap(true);
      }
      else
      {
        Constraints = constraints.WithDomain(new Interval(Frame.X.Min, Frame.X.Max), true);
      }
      EndAxisChange();
    }

    void ToggleLockCodomain()
    {
      BeginAxisChange();
      var constraints = Constraints;
      if (constraints.LockY)
      {
        Constraints = constraints.WithLock(constraints.LockX, false);
        StartRatioSnap(false);
      }
      else
      {
        Constraints = constraints.WithCodomain(new Interval(Frame.Y.Min, Frame.Y.Max), true);
      }
      EndAxisChange();
    }

    /// <summary>
    ///   Starts animating the visible ratio towards the target ratio, if they differ.
    /// </summary>
    void StartRatioSnap(bool adjustsX)
    {
      double current = CurrentRatio();
      double target = Constraints.Ratio;
      // A target of zero or less has no meaning for the animation, so nothing starts.
      if (target <= 0) return;
      // Differences under about 0.1 percent are not animated.
      if (Math.Abs(Math.Log(current / target)) < 0.001) return;

      _uxRatioAnimateX = adjustsX;
      _uxRatio = Animators.Unfinished(current, target, Duration.Normal, Motion.EaseOut);
      OnDisplayChanged();
    }

    /// <summary>
    ///   Stops any pending ratio snap animation.
    /// </summary>
    public void CancelRatioSnap()
    {
      _uxRatio = null;
    }

    /// <summary>
    ///   Advances any pending ratio snap animation by one frame.
    /// </summary>
    public void TickRatioSnap(Context context)
    {
      if (_uxRatio == null) return;

      // The ratio is applied without storing it as the target or marking the limits fresh, so the
      // animation only changes the view.
      double ratio = context.Animate(_uxRatio);
      AdjustRatio(ratio, _uxRatioAnimateX, storeTarget: false, markFresh: false);
      // Finished frames apply their final value but raise no further display change, which ends
      // the redraw loop.
      if (_uxRatio.State == Animation.State.Finished)
      {
        _uxRatio = null;
        return;
      }

      OnDisplayChanged();
    }

    void SetRatioDialog()
    {
      double ratio = CurrentRatio();
      // A cancelled dialog or a value that is zero or less leaves the ratio unchanged.
      if (Rhino.UI.Dialogs.ShowNumberBox("Set X:Y ratio", "Ratio of Y units per pixel to X units per pixel. 1.0 = square axes.", ref ratio) && ratio > 0)
        SetRatio(ratio);
    }

    void SetRatio(double ratio)
    {
      BeginAxisChange();
      // X is bent only when Y alone is locked; otherwise Y is bent, the same rule ProjectLimits
      // uses.
      AdjustRatio(ratio, Constraints.LockY && !Constraints.LockX, storeTarget: true, markFresh: true);
      EndAxisChange();
    }

    /// <summary>
    ///   Changes the frame so the visible ratio matches the given one, by adjusting either the
    ///   X or the Y range around its middle.
    /// </summary>
    void AdjustRatio(double ratio, bool adjustsX, bool storeTarget, bool markFresh)
    {
      // A ratio of zero or less, or a boundary without area, would give degenerate or
      // divided-by-zero ranges.
      if (ratio <= 0) return;
      var box = Frame.Boundary;
      if (box.Width <= 0 || box.Height <= 0) return;

      double x0, x1, y0, y1;
      if (adjustsX)
      {
        // Example: a Y range of 10 over 100 pixels is 0.1 units per pixel; at ratio 2 and a width
        // of 200 pixels, the X range is 0.1 / 2 × 200 = 10.
        double xRange = (Frame.Y.Max - Frame.Y.Min) / box.Height / ratio * box.Width;
        double xMid = 0.5 * (Frame.X.Min + Frame.X.Max);
        x0 = xMid - 0.5 * xRange;
        x1 = xMid + 0.5 * xRange;
        y0 = Frame.Y.Min;
        y1 = Frame.Y.Max;
      }
      else
      {
        double xUpp = (Frame.X.Max - Frame.X.Min) / box.Width;
        double yRange = ratio * xUpp * box.Height;
        double yMid = 0.5 * (Frame.Y.Min + Frame.Y.Max);
        x0 = Frame.X.Min;
        x1 = Frame.X.Max;
        y0 = yMid - 0.5 * yRange;
        y1 = yMid + 0.5 * yRange;
      }

      Frame = Frame.WithLimits(x0, x1, y0, y1);
      // Fresh limits here keep the next resize from discarding a ratio the user set explicitly.
      if (markFresh) _limitsAreFresh = true;
      if (storeTarget) Constraints = Constraints.WithRatio(ratio);
    }

    /// <summary>
    ///   The currently visible ratio of Y units per pixel to X units per pixel.
    ///   Returns 1 if the frame is degenerate.
    /// </summary>
    internal double CurrentRatio()
    {
      var box = Frame.Boundary;
      // Degenerate frames report 1, so the callers' log and division arithmetic stays finite.
      if (box.Width <= 0 || box.Height <= 0) return 1.0;
      double xUpp = (Frame.X.Max - Frame.X.Min) / box.Width;
      if (Math.Abs(xUpp) < 1e-12) return 1.0;
      // Example: an X range of 10 over 200 pixels and a Y range of 10 over 100 pixels give 0.1 /
      // 0.05 = 2.
      return (Frame.Y.Max - Frame.Y.Min) / box.Height / xUpp;
    }

    void PopulateSnappingMenu(ContextMenu menu)
    {
      if (_responsive.Mode == InteractionMode.AboutToPan) _responsive.Mode = InteractionMode.AboutToPan;
      menu.AddItem(Cmd.CreateCheck("Snap to Grid", "Snap to the visible grid while dragging.", SnapToGrid, (s, args) => SnapToGrid = !SnapToGrid));
      menu.AddItem(Cmd.CreateCheck("Snap to Grips", "Snap to unselected grips while dragging.", SnapToGrips, (s, args) => SnapToGrips = !SnapToGrips));
    }

    const int SwatchSize = 12;

    /// Builds a small swatch in the function's tint, shaded for the control background.
    static Image CreateTintSwatch(FunctionUi ui)
    {
      // The shade is picked against the control background so the swatch stays visible in light
      // and dark themes.
      var colour = OpenColor.PickShade(ui.Tint, SystemColors.ControlBackground);
      var image = new Bitmap(SwatchSize, SwatchSize, PixelFormat.Format32bppRgba);
      using (var g = new Graphics(image))
      {
        g.FillRectangle(colour, 0, 0, SwatchSize, SwatchSize);
      }
      return image;
    }

    /// <summary>
    ///   Populates the context-menu items relevant to a scalar (slider) argument. The vast majority of 
    ///   interaction with sliders happens elsewhere but there are a number of standard actions that the 
    ///   context menu is expected to house.
    /// </summary>
    /// <param name="menu">Menu panel being populated to.</param>
    /// <param name="ui">The function owning the scalar.</param>
    /// <param name="scalar">The scalar being interacted with.</param>
    void PopulateScalarMenu(ContextMenu menu, FunctionUi ui, ScalarArgument scalar)
    {
      if (scalar.IsReferenced)
      {
        var referent = ReferentUi(scalar);
        if (referent != null)
        {
          menu.AddItem(Cmd.Create("De-reference", $"Unlink this parameter from the '{scalar.ReferentName}' function. The nested function remains, but can no longer be edited.",
                                  (sender, e) =>
                                  {
                                    // Assigning with an empty id keeps the referent as a fixed
                                    // value but drops the live link.
                                    scalar.TryAssignValue(scalar.Referent, Guid.Empty);
                                  }));
        }
        else
        {
          // The referent is no longer in the editor, so this offers to insert it again.
          menu.AddItem(Cmd.Create("Re-reference", $"Insert the '{scalar.ReferentName}' function back into the editor so it can be referenced again.",
                                  (sender, e) => RereferenceScalar(ui, scalar)));
        }
      }

      // Referencing is only offered on scalars that can be referenced.
      if (scalar.CanBeReferenced)
      {
        menu.AddSeparator();

        foreach (var item in _functions)
        {
          // The list leaves out the owner itself and any function that already depends on it.
          if (CanReference(ui, item))
          {
            // A copy is captured per iteration so each menu item references its own function.
            var target = item;
            var cmd = Cmd.Create(item.Nomen.Name, $"Reference the '{item.Nomen.Name}' function.", (sender, e) => ReferenceFunction(scalar, target));
            cmd.Image = CreateTintSwatch(item);
            menu.AddItem(cmd);
          }
        }
      }

      // Choose from one of the standard fixed ranges.
      menu.AddSeparator();
      foreach (var (lo, hi, decimals) in StandardDomains)
      {
        // Referenced scalars never show a preset as checked.
        bool isCurrent = !scalar.IsReferenced
                         && scalar.Number.Lower == lo
                         && scalar.Number.Upper == hi;
        // Locals are captured so each menu item assigns its own range.
        var locLo = lo; var locHi = hi; var locDecimals = decimals;
        menu.AddItem(Cmd.CreateCheck(FormatDomain((double)lo, (double)hi),
                                     $"Drive this parameter with a slider over the {FormatDomain((double) lo, (double) hi)} domain.",
                                     isCurrent,
                                     (sender, e) => scalar.TryAssignDomain(locLo, locHi, locDecimals)));
      }
    }

    /// <summary>
    ///   Lets a scalar reference the given function, and marks that function as obscure.
    /// </summary>
    static void ReferenceFunction(ScalarArgument scalar, FunctionUi target)
    {
      // Flag the referenced function as obscure, we typically want it out the way
      target.Rank = Rank.Obscure;

      // Rank is set before assignment, so any change event raised by the assignment already sees
      // the function as obscure.
      scalar.TryAssignValue(target.Function, target.Id);
    }

    FunctionUi ReferentUi(ScalarArgument scalar)
    {
      if (scalar.ReferentId == Guid.Empty)
      {
        return null;
      }

      return _functions.Find(f => f.Id == scalar.ReferentId);
    }

    void RereferenceScalar(FunctionUi ui, ScalarArgument scalar)
    {
      var referent = scalar.Referent;
      if (referent == null) return;

      // Search for an identical function among the ones in the editor.
      foreach (var item in _functions)
      {
        // An existing identical function is reused before a duplicate is added, so repeated
        // re-referencing does not multiply copies.
        if (CanReference(ui, item) && AreIdentical(referent, item.Function))
        {
          ReferenceFunction(scalar, item);
          return;
        }
      }

      // Else insert a duplicate of the referent.
      var man = IO.Duplicate(referent)?.Ui;
      if (man == null) return;

      // We need to pick a colour in some sensible way, we'll use the
      // same policy as for new function creation.
      man.Tint = NextFunctionTint();

      // We also need to make sure we show grips by default so the user knows.
      man.GripsOn = true;

      // Add raises FunctionsChanged before the reference is made.
      Add(man);
      ReferenceFunction(scalar, man);
    }
    
    static bool AreIdentical(Types.Functions.Function a, Types.Functions.Function b)
    {
      if (ReferenceEquals(a, b)) return true;
      if (a == null || b == null) return false;
      if (a.GetType() != b.GetType()) return false;

      // Same type at least. We simply serialize both and compare the bytes.
      try
      {
        // Identity means byte-identical serialised form, so two functions that behave the same but
        // serialise differently count as different.
        var bytesA = IO.WriteStorableToByteArray(a, "Function");
        var bytesB = IO.WriteStorableToByteArray(b, "Function");

        if (bytesA == null || bytesB == null) return false;
        if (bytesA.Length != bytesB.Length) return false;
        for (int i = 0; i < bytesA.Length; i++)
        {
          if (bytesA[i] != bytesB[i])
            return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        // Serialisation failures are logged and treated as not identical, so no match is claimed
        // on error.
        Logger.Add(ex, nameof(FunctionEditorBase) + "." + nameof(AreIdentical));
        return false;
      }
    }

    /// <summary>
    ///   Optional: caller-supplied way to render a context menu. Useful inside a Rhino plugin
    ///   where we need to populate the Rhino host instead.
    /// </summary>
    internal Action<ContextMenu> ShowMenu { get; set; }

    /// <summary>
    ///   Optional hook: invoked on a double-click in empty space to open the command palette
    ///   for (constrained) function creation. Set by the hosting canvas (or API surface).
    /// </summary>
    internal Action ShowSearch { get; set; }

    void ShowScalarMenu(FunctionUi ui, ScalarArgument scalar)
    {
      var menu = new ContextMenu();
      PopulateScalarMenu(menu, ui, scalar);

      // A host-supplied renderer comes first, then the editor canvas, then a free-standing menu.
      if (ShowMenu != null)
      {
        ShowMenu(menu);
        return;
      }

      var canvas = Editor.Instance?.Canvas;
      if (canvas != null)
      {
        menu.Show(canvas);
        return;
      }

      menu.Show();
    }

    bool CanReference(FunctionUi source, FunctionUi target)
    {
      // Walks the referents of the target. If any chain reaches the source, referencing would
      // close a cycle.
      bool IsCyclicalReference(FunctionUi ui)
      {
        if (ui == null) return false;

        foreach (var item in ui.Arguments.AllScalars)
        {
          if (item.CanBeReferenced)
          {
            var refId = item.ReferentId;
            if (refId == source.Id)
            {
              return true;
            }

            // Referents that are not in the editor end the walk for that branch.
            var u = _functions.Find(x => x.Id == refId);
            if (IsCyclicalReference(u))
            {
              return true;
            }
          }
        }

        return false;
      }

      // A function can never reference itself.
      if (ReferenceEquals(source, target)) return false;
      if (IsCyclicalReference(target)) return false;

      return true;
    }

    /// <summary>
    ///   Creates a new function with the given id and inserts it to the editor with a
    ///   distinct tint. Returns false if the type cannot be found or the function
    ///   cannot be created.
    /// </summary>
    public bool InsertNewFunction(Guid id)
    {
      Type type = IO.ResolveType(id);
      if (type == null) return false;

      return InsertNewFunction(type);
    }

    /// <summary>
    ///   Creates a new function of the given type and inserts it to the editor
    ///   with a distinct tint. Returns false if the type is invalid for some reason or 
    ///   there was an error constructing the function.
    /// </summary>
    public bool InsertNewFunction(Type type)
    {
      if (type == null) return false;
      // Types not derived from Function are rejected before the constructor is run.
      if (!type.IsKindOf(typeof(Types.Functions.Function))) return false;

      // The type needs a public parameterless constructor; without one Activator throws rather
      // than returning null.
      var obj = Activator.CreateInstance(type) as Types.Functions.Function;
      var ui = obj?.Ui;
      if (ui == null) return false;

      // Give the new arrival a distinct tint, used by default to plot it 
      // and display its grips from now on.
      ui.Tint = NextFunctionTint();

      // And make sure it the new guy draws its grips as expected
      ui.GripsOn = true;

      // Add already raises FunctionsChanged, so the following call raises it a second time for the
      // same function.
      Add(ui);
      OnFunctionsChanged(ui);
      return true;
    }

    /// <summary>
    ///   Tint families considered for new functions.
    /// </summary>
    static readonly OpenColor.Family[] _families = {
                                                     OpenColor.Family.Red,
                                                     OpenColor.Family.Pink,
                                                     OpenColor.Family.Grape,
                                                     OpenColor.Family.Violet,
                                                     OpenColor.Family.Indigo,
                                                     OpenColor.Family.Blue,
                                                     OpenColor.Family.Cyan,
                                                     OpenColor.Family.Teal,
                                                     OpenColor.Family.Green,
                                                     OpenColor.Family.Lime,
                                                     OpenColor.Family.Yellow,
                                                     OpenColor.Family.Orange
                                                   };

    /// <summary>
    ///   Picks the palette family whose shade is furthest from those of all existing functions,
    ///   ensuring new arrivals stand visibly apart. Pink is used if there are no functions yet.
    /// </summary>
    OpenColor.Family NextFunctionTint()
    {
      if (_functions.Count == 0)
      {
        return OpenColor.Family.Pink;
      }

      // Shade 8 of each family is compared, the same shade used for the menu swatches.
      var existing = _functions.ConvertAll(f => OpenColor.Create(f.Tint, 8));
      var best = _families[0];
      float bestMin = float.NegativeInfinity;
      // Max-min selection: the family whose nearest existing tint is farthest away wins. On a tie
      // the earlier family in the list wins.
      foreach (var family in _families)
      {
        var candidate = OpenColor.Create(family, 8);
        float minDist = float.PositiveInfinity;
        foreach (var c in existing)
        {
          float d = (float)Maths.Distance(Maths.ColourMetric.Sinusoidal, candidate, c);
          minDist = Maths.Min(minDist, d);
        }

        // Yellow is penalised by 25%, so it is picked less eagerly.
        if (family == OpenColor.Family.Yellow)
        {
          // Yellow's distance is scaled down, so it only wins when clearly farther than the other
          // families.
          minDist *= 0.75f;
        }

        if (minDist > bestMin)
        {
          bestMin = minDist;
          best = family;
        }
      }

      return best;
    }

    /// <summary>
    ///   Palette of tints selectable from the function's context menu, ordered to read across the colour
    ///   wheel. Flat is the neutral, desaturated choice.
    /// </summary>
    static readonly OpenColor.Family[] _pickableFamilies =
    {
      OpenColor.Family.Flat,
      OpenColor.Family.Red,
      OpenColor.Family.Pink,
      OpenColor.Family.Grape,
      OpenColor.Family.Violet,
      OpenColor.Family.Indigo,
      OpenColor.Family.Blue,
      OpenColor.Family.Cyan,
      OpenColor.Family.Teal,
      OpenColor.Family.Green,
      OpenColor.Family.Lime,
      OpenColor.Family.Yellow,
      OpenColor.Family.Orange,
    };

    static Image CreateTintSwatch(Color colour)
    {
      var image = new Bitmap(SwatchSize, SwatchSize, PixelFormat.Format32bppRgba);
      using (var g = new Graphics(image))
      {
        g.FillRectangle(colour, 0, 0, SwatchSize, SwatchSize);
      }
      return image;
    }

    /// <summary>
    ///   Adds the standard function items to the menu: grip insertion, rank and tint.
    /// </summary>
    /// <param name="menu">Menu being populated.</param>
    /// <param name="ui">The function the menu is for.</param>
    void PopulateStandardFunctionMenu(ContextMenu menu, FunctionUi ui)
    {
      // A pending pan is cancelled when this menu opens.
      if (_responsive.Mode == InteractionMode.AboutToPan) _responsive.Mode = InteractionMode.None;

      menu.AddSeparator();

      // The grip item appears only when the function accepts a grip near the right-click point.
      if (ui.CanInsertVector(_responsive.DownPoint, out var insertPoint))
      {
        menu.AddItem(new Command(InsertGripHandler)
                     {
                       MenuText = "Insert Grip",
                       ToolTip = "Insert a grip at this approximate location.",
                       Tag = new InsertData(ui, insertPoint)
                     });
        menu.AddSeparator();
      }
      
      menu.AddItem(Cmd.CreateCheck("Important", "Important functions are drawn extra thick.", ui.Rank == Rank.Important, (sender, args) => setRank(Rank.Important)));
      menu.AddItem(Cmd.CreateCheck("Normal",    "Normal functions are drawn with regular width.", ui.Rank == Rank.Normal, (sender, args) => setRank(Rank.Normal)));
      // The "Subsidiary" label corresponds to Rank.Obscure.
      menu.AddItem(Cmd.CreateCheck("Subsidiary", "Subsidiary functions are drawn dashed and are not included in the output.", ui.Rank == Rank.Obscure, (sender, args) => setRank(Rank.Obscure)));

      var tintPanel = new ButtonMenuItem { Text = "Tint" };
      foreach (var family in _pickableFamilies)
      {
        var color = OpenColor.Create(family, 8);
        var name = family.ToString();
        var current = family;
        var item = new ButtonMenuItem(Cmd.CreateCheck(name, $"Set the tint of this function to {name}.",
                                                     ui.Tint == current,
                                                     (s, ea) =>
                                                     {
                                                       // Re-picking the current tint raises no change.
                                                       if (ui.Tint == current) return;
                                                       ui.Tint = current;
                                                       ui.OnFunctionChanged();
                                                       OnDisplayChanged();
                                                     }))
                      {
                        Image = CreateTintSwatch(color)
                      };
        
        tintPanel.Items.Add(item);
      }
      
      menu.Items.Add(tintPanel);

      menu.AddSeparator();

      void setRank(Rank rank)
      {
        // Re-picking the current rank raises no change.
        if (ui.Rank == rank) return;
        ui.Rank = rank;
        ui.OnFunctionChanged();
      }
    }
    
    #endregion Contextual Menu

    #region Grips

    struct InsertData
    {
      public readonly FunctionUi Ui;
      public readonly Point2d Xy;
      public InsertData(FunctionUi ui, Point2d xy) { Ui = ui; Xy = xy; }
    }

    void InsertGripHandler(object sender, EventArgs e)
    {
      if (sender is Command command)
      {
        if (command.Tag is InsertData data)
        {
          // FunctionsChanged is raised only if a grip was really inserted; the display is redrawn
          // either way.
          if(data.Ui.TryInsertVector(data.Xy))
            OnFunctionsChanged(data.Ui);
          OnDisplayChanged();
        }
      }
    }

    /// <summary>
    ///   Whether snapping to the grid should occur when dragging grips.
    /// </summary>
    public bool SnapToGrid
    {
      get { return _snapToGrid; }
      set
      {
        // Equal values raise no event.
        if (value == _snapToGrid) return;
        _snapToGrid = value;
        SnappingContextChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    ///   Whether snapping to other, unselected grips should occur when dragging grips.
    /// </summary>
    public bool SnapToGrips
    {
      get { return _snapToGrip; }
      set
      {
        if (value == _snapToGrip) return;
        _snapToGrip = value;
        SnappingContextChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    ///   Raised when the SnapToGrid or SnapToGrip property value changes.
    /// </summary>
    public event EventHandler<EventArgs> SnappingContextChanged;
    bool _snapToGrid;
    bool _snapToGrip;
    
    Point2d _snapPoint;
    string _snapText;

    SnapSpace CreateGripSnapSpace()
    {
      // Collect all unselected grips of functions with visible grips as snap points.

      var snappables = new List<SnapPoint>();
      // The snap radius is ten pixels converted to content units, so snapping feels the same at
      // every zoom.
      var radius = 10.0 * UnitsPerPixel;
      
      foreach (var ui in _functions)
      {
        if (!GripsShown(ui)) continue;

        foreach (var arg in ui.Arguments.AllVectors)
        {
          // Selected grips are skipped because they are the ones moving; snapping to them would
          // hold them in place.
          if (arg.Selected) continue;
          var x = arg.State.X;
          var y = arg.State.Y;
          var msg = DescribeGrip(arg, ui);
          snappables.Add(new SnapPoint(x, y, radius, msg));
        }
      }

      return SnapSpace.Create(snappables);
    }

    SnapSpace CreateGridSnapSpace()
    {
      float spacing = LineStyle.Default.Spacing;
      
      // Snap to the power of ten nearest to the size of one grid cell along each axis.
      double xdpu = (double)Frame.Boundary.Width  / spacing;
      double ydpu = (double)Frame.Boundary.Height / spacing;
      double xSpacing = (Frame.X.Max - Frame.X.Min) / xdpu;
      double ySpacing = (Frame.Y.Max - Frame.Y.Min) / ydpu;
      xSpacing = Math.Abs(xSpacing);
      ySpacing = Math.Abs(ySpacing);
      // The snap step is rounded to the nearest power of ten. Example: a cell of 0.3 units gives
      // log10 ≈ -0.52, which rounds to -1, so the step is 0.1.
      xSpacing = Math.Round(Math.Log10(xSpacing));
      ySpacing = Math.Round(Math.Log10(ySpacing));
      xdpu = Math.Pow(10.0, xSpacing);
      ydpu = Math.Pow(10.0, ySpacing);
      // The snap lattice is anchored at the content origin.
      return SnapSpace.CreateOrthogonal(0, 0, xdpu, ydpu);
    }

    /// <summary>
    ///   Creates a new snap space consisting of various grid and interesting point data, depending on
    ///   the SnapToGrid and/or SnapToGrips properties.
    /// </summary>
    public SnapSpace CreateSnapSpace()
    {
      // Both on gives grips merged with the grid; one on gives that one alone; neither gives an
      // empty space that snaps nothing.
      return Maths.DoubleIf(SnapToGrid, SnapToGrips,
                            () => CreateGripSnapSpace().Merge(CreateGridSnapSpace()),
                            () => CreateGridSnapSpace(),
                            () => CreateGripSnapSpace(),
                            () => SnapSpace.Empty);
    }

    internal LazyStrings[] DescribeScalar(ScalarArgument scalar)
    {
      if (!scalar.IsReferenced)
          return new[]
                 { new LazyStrings($"value={scalar.Number.FormatValue(scalar.Number.Value)}"),
                   new LazyStrings($"lower={scalar.Number.FormatValue(scalar.Number.Lower)}"),
                   new LazyStrings($"upper={scalar.Number.FormatValue(scalar.Number.Upper)}"),
                 };

      string notation = scalar.Referent.Notation;
      if (string.IsNullOrWhiteSpace(notation)) notation = scalar.ReferentName;
      // A referent missing from the editor is described as static because it can no longer be
      // edited live.
      var info = ReferentUi(scalar) == null ? "static function, cannot be edited"
                                            : $"live reference to the '{scalar.ReferentName}' function";

      return new[]
             { new LazyStrings(notation),
               new LazyStrings(info),
             };
    }

    internal string DescribeGrip(VectorArgument grip, bool includeFunction)
    {
      if (includeFunction)
      {
        foreach (var ui in _functions)
        {
          // Functions are searched in list order; the first one containing the grip names it.
          if (ui.Arguments.Contains(grip))
          {
            return DescribeGrip(grip, ui);
          }
        }
      }
      
      return DescribeGrip(grip, null);
    }
    
    internal string DescribeGrip(VectorArgument grip, FunctionUi ui)
    {
      string name = grip.Nomen?.Name;
      if (string.IsNullOrEmpty(name))
      {
        // Unnamed grips fall back to their index in brackets, for example "[2]".
        name = $"[{grip.Index}]";
      }

      if (ui == null)
      {
        return name;
      }

      return ui.Nomen.Name + "." + name;
    }

    #endregion Grips

    #region Drawing

    public void Draw(Context context)
    {
      Draw(context, null, null);
    }

    public void Draw(Context context, Action WindowSelectionFill, Action WindowSelectionEdge)
    {
      // A frame without area draws nothing, not even the grid.
      if (Frame.Boundary.IsEmpty) return;
      // The ratio animation advances before drawing so this frame shows the updated limits.
      TickRatioSnap(context);               // Advances any pending ratio snap animation.
      DrawGrid(context);                    // Always draw the grid background first
      WindowSelectionFill?.Invoke();        // Then draw any window select fill overlay

      // Set up the function graphics object shared by all drawing below
      var graphics = new FunctionGraphics(context, Frame) { UIs = _functions };

      // First our unobtrusive guys
      DrawGraphs(graphics, ui => !ui.Selected && !ui.GripsOn);

      // Then our current players
      DrawGraphs(graphics, ui => !ui.Selected && ui.GripsOn);

      DrawGraphs(graphics, ui => ui.Selected);

      // Grip related drawing:
      // First some notation flourishes
      DrawFlourishes(graphics);

      // Then our actual grips
      DrawGripShapes(graphics);

      DrawScalarShapes(graphics);

      // Drawn after the grips so the snap label is not hidden by them.
      DrawSnapLabel(graphics);

      // Any referent wire currently being dragged from a scalar source to a function target
      DrawLinkingWire(graphics);
      
      // Axis labels are drawn late so they sit above the graphs; only the window selection edge is
      // drawn over them.
      DrawAxisLabels(context, AxisLabelFillColour, AxisLabelTextColour);
      
      // And lastly the edge of any window selection in progress
      WindowSelectionEdge?.Invoke();
    }

    public const float AxisLabelSize = 14.0f;
    
    public RectangleF XLabelBox
    {
      get
      {
        var box = Frame.Boundary;
        // The 7 offset is half of AxisLabelSize, which centres the box on the bottom edge.
        return new RectangleF(box.MiddleX - 7f, box.Bottom - AxisLabelSize, AxisLabelSize, AxisLabelSize);
      }
    }

    public RectangleF YLabelBox
    {
      get
      {
        var box = Frame.Boundary;
        // Centred vertically on the left edge in the same way.
        return new RectangleF(box.Left, box.MiddleY - 7f, AxisLabelSize, AxisLabelSize);
      }
    }
              
    public Color AxisLabelFillColour = Colors.DimGray;
    public Color AxisLabelTextColour = Colors.White;

    /// <summary>
    ///   Returns the appropriate content cursor for a location. Null falls back to the owner's
    ///   default.
    /// </summary>
    public global::Eto.Forms.Cursor CursorAt(PointF contentLocation)
    {
      if (XLabelBox.Contains(contentLocation))
        return global::Eto.Forms.Cursors.SizeLeft;
      
      if (YLabelBox.Contains(contentLocation))
        return global::Eto.Forms.Cursors.SizeTop;

      // Only scalars are hit tested here, which keeps the cursor query cheap for hover.
      var (_, item) = ElementAt(contentLocation, considerGraphs: false, considerVectors: false, considerScalars: true);
      if (item is ScalarArgument scalar)
      {
        // Available to use as a referent -> hint that a drag here will create one.
        if (scalar.CanBeReferenced && ((RectangleF)scalar.Layout.LinkBounds).Contains(contentLocation, 0f))
          return Canvas.Canvas.CursorWireOut;
        // Referenced -> the slider is read-only, so the normal pointer reads as inert.
        if (scalar.IsReferenced && ((RectangleF)scalar.Layout.SliderBounds).Contains(contentLocation, 0f))
          return global::Eto.Forms.Cursors.Pointer;
      }
      // Null lets the owner choose its default cursor.
      return null;
    }

    /// <summary>
    ///   Shows the axis-label tooltip whilst hovering over one. Returns true if a tooltip is now showing.
    /// </summary>
    public bool ShowAxisTooltipAt(PointF contentLocation)
    {
      if (XLabelBox.Contains(contentLocation))
      {
        if (Constraints.LockX)
          Tooltip.Frame.Show(AbstractIcon.FromName("XAxis"), "Locked X Axis",
            "The function domain is locked and cannot be freely scaled.\nSee the axis options in the context menu.");
        else
          Tooltip.Frame.Show(AbstractIcon.FromName("XAxis"), "X Axis",
            "Drag left or right to rescale the X axis.\nAdditional axis options are available via the context menu.");
        return true;
      }

      if (YLabelBox.Contains(contentLocation))
      {
        if (Constraints.LockY)
          Tooltip.Frame.Show(AbstractIcon.FromName("YAxis"), "Locked Y Axis",
            "The function co-domain is locked and cannot be freely scaled.\nSee the axis options in the context menu.");
        else
          Tooltip.Frame.Show(AbstractIcon.FromName("YAxis"), "Y Axis",
            "Drag up or down to rescale the Y axis.\nAdditional axis options are available via the context menu.");
        return true;
      }

      return false;
    }

    public void DrawAxisLabels(Context context, Color fillColour, Color textColour )
    {
      if (Frame.Boundary.IsEmpty) return;

      var font = StandardFonts.Sans(FontSize.Small, FontStyle.Bold);

      using (var path = new GraphicsPath())
      {
        var xBox = XLabelBox;
        path.AddArcUpperLeft(xBox, 3, clockwise: true);
        path.AddArcUpperRight(xBox, 3, clockwise: true);
        path.AddArcUpperRight(xBox.BottomRight, 3, clockwise: false);
        path.AddArcUpperLeft(xBox.BottomLeft, 3, clockwise: false);
        
        context.Graphics.FillPath(fillColour, path);
        // A locked axis draws its letter at half opacity to show it does not respond.
        if (Constraints.LockX)
          context.Graphics.DrawCenteredText(xBox.Center, font, textColour.WithA(0.5f), "X");
        else
          context.Graphics.DrawCenteredText(xBox.Center, font, textColour, "X");

      }

      using (var path = new GraphicsPath())
      {
        var yBox = YLabelBox;
        path.AddArcUpperRight(yBox, 3, clockwise: true);
        path.AddArcLowerRight(yBox, 3, clockwise: true);
        path.AddArcLowerRight(yBox.BottomLeft, 3, clockwise: false);
        path.AddArcUpperRight(yBox.TopLeft, 3, clockwise: false);
        
        context.Graphics.FillPath(fillColour, path);
        if (Constraints.LockY)
          context.Graphics.DrawCenteredText(yBox.Center, font, textColour.WithA(0.5f), "Y");
        else
          context.Graphics.DrawCenteredText(yBox.Center, font, textColour, "Y");
      }
    }

    /// <summary>
    ///   Debug-only aspect-ratio indicator. Reports the ratio as Y units per pixel relative to 
    ///   X units per pixel, so 1:1 means square pixels, 1:N means 
    ///   Y pixels are N times larger than X pixels. Calls are compiled out of release builds.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    internal void DrawRatioLabel(Context context)
    {
      var box = Frame.Boundary;
      if (box.Width <= 0 || box.Height <= 0) return;
      double xUpp = (Frame.X.Max - Frame.X.Min) / box.Width;
      // Same formula as CurrentRatio, but degenerate frames draw nothing instead of reporting 1.
      double yUpp = (Frame.Y.Max - Frame.Y.Min) / box.Height;
      if (Math.Abs(xUpp) < 1e-12) return;
      double ratio = yUpp / xUpp;
      string label = $"1:{ratio:0.00}";
      var font = StandardFonts.Mono(FontSize.Small, FontStyle.None);
      var size = font.MeasureString(label);
      var origin = new PointF(box.MiddleX - size.Width * 0.5f,
                              box.MiddleY - size.Height * 0.5f);
      using (var brush = new SolidBrush(Colors.DimGray))
        context.Graphics.DrawText(font, brush, origin.X, origin.Y, label);
    }

    void DrawGrid(Context context)
    {
      DrawGrid(context, OrthoGrid.Default.WithAxisColours(Colors.DimGray, Colors.DimGray));
    }

    void DrawGrid(Context context, OrthoGrid grid)
    {
      grid.Setup(Frame.Boundary, (Frame.X.Min, Frame.X.Max), (Frame.Y.Min, Frame.Y.Max));
      grid.Draw(context, GridElements.All);
    }

    internal void DrawGridAndGraphs(Context context, OrthoGrid grid)
    {
      if (Frame.Boundary.IsEmpty) return;

      DrawGrid(context, grid);

      var graphics = new FunctionGraphics(context, Frame) { UIs = _functions };

      DrawGraphs(graphics, _ => true);
    }

    void DrawGraphs(FunctionGraphics graphics, Func<FunctionUi, bool> filter)
    {
      // Every function is solved as it is drawn, so filtered layers each solve only their own
      // members.
      foreach (var ui in _functions)
      {
        if (filter(ui))
        {
          ui.SetupDrawing(graphics, animate: true);

          if (GripsShown(ui))
          {
            ui.DrawHints(graphics);
          }

          ui.DrawGraph(graphics);
        }
      }
    }

    void DrawFlourishes(FunctionGraphics graphics)
    {
      foreach (var ui in _functions)
      {
        if (GripsShown(ui))
        {
          ui.DrawGripFlourishes(graphics);
        }
      }
    }

    void DrawGripShapes(FunctionGraphics graphics)
    {
      foreach (var ui in _functions)
      {
        if (GripsShown(ui))
        {
          ui.DrawGripShapes(graphics);
        }
      }
    }

    void DrawScalarShapes(FunctionGraphics graphics)
    {
      foreach (var ui in _functions)
      {
        if (GripsShown(ui))
        {
          ui.DrawScalarShapes(graphics);
        }
      }
    }

    void DrawSnapLabel(FunctionGraphics graphics)
    {
      // The label is shown only during an active drag, since _snapText is only updated there.
      if (_responsive.Mode != InteractionMode.Dragging) return;
      var text = _snapText;
      if (string.IsNullOrWhiteSpace(text)) return;

      var pixelPoint = Frame.ToBoundary(_snapPoint);
      pixelPoint.Y -= 4.0f;
      graphics.Context.Graphics.DrawBalloonLabel(pixelPoint, text, null, new Shade(Colors.White));
    }

    void DrawLinkingWire(FunctionGraphics graphics)
    {
      if (_responsive.Mode != InteractionMode.Linking) return;

      // The link mode is only entered from a scalar press, so the argument here is a
      // ScalarArgument.
      var sourcePoint = (PointF)((ScalarArgument)_responsive.ElementUnderMouseDown.argument).Layout.LinkBounds.Center;
      var targetPoint = _responsive.ElementUnderMouseMove.at;

      if (_responsive.ElementUnderMouseMove.ui == null)
      {
        // If there is no hovered target function, just draw a wire from source to
        // the mouse position, in grey.
        graphics.DrawReferentWire(sourcePoint, targetPoint, Colors.DimGray, dashed: true);
      }
      else
      {
        // We hovered over an actual function to reference, so grab the closest point on that function to the latest mouse position.
        var target = _responsive.ElementUnderMouseMove.ui.EstimateProjection(Frame.ToContent(targetPoint), radius: Frame.X.UnitsPerPixel * 30);
        targetPoint = Frame.ToBoundary(target);

        graphics.DrawReferentWire(sourcePoint, targetPoint, _responsive.ElementUnderMouseMove.ui.TintFor(graphics.Background), dashed: false);
      }
    }

    #endregion Drawing
  }
}
