/*
 * Runs an interactive complex-plane editor for the list of complex numbers held by a
 * ComplexPickerObject, drawn inside the object's hosted control area. Each value is mirrored by a
 * ComplexGrip that stores both its rectangular and polar form plus its on-screen handle positions;
 * drawing places those handles every frame, and mouse hit testing reads them, so hit tests use the
 * positions from the most recent draw. Mouse-down picks, adds or selects grips and snapshots them.
 * Each drag event computes one transform from the grabbed handle and applies it to every selected
 * snapshot grip, then writes the values back to the owner and expires the solution. The view
 * origin, scale and snap flag are persisted through the owner's custom values.
 */
using System;
using System.Linq;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Skinning;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Tooltip;
using Eto.Forms;
using Eto.Drawing;
using System.Numerics;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Editor attributes that also take part in nested canvas navigation, so panning and zooming
  /// inside the control move the complex-plane view rather than the canvas.
  /// </summary>
  public sealed class ComplexPickerAttributes : UserInputAttributes<ComplexPickerObject>,
    UI.Canvas.INestedNavigation
  {
    /// <summary>
    /// Cached copies of the persisted view state; write them only through the Origin, Scale and
    /// Snap properties, so the stored custom values stay in step.
    /// </summary>
    PointF _origin;
    float _scale;
    bool _snap;

    /// <summary>
    /// Shared by drawing and mouse handling: DrawHostedControl calls Setup on it, and the mouse
    /// handlers convert through it, so they use the mapping from the last draw.
    /// </summary>
    readonly OrthoGrid _grid = OrthoGrid.DefaultTight;

    /// <summary>
    /// Restores the view state from the owner, falling back to an empty origin, a scale of 20 and
    /// snapping on. Scale is stored as a double and cast back to float.
    /// </summary>
    public ComplexPickerAttributes(ComplexPickerObject owner) : base(owner, 8)
    {
      _origin = Owner.CustomValues.Get("ComplexOrigin", PointF.Empty);
      _scale = (float) Owner.CustomValues.Get("ComplexScale", 20.0);
      _snap = Owner.CustomValues.Get("ComplexSnap", true);
      UpdateGripsFromOwner();
    }

    ComplexGrip[] _grips;
    /// <summary>
    /// Rebuilds every grip from the owner's current values; any existing selection state is
    /// discarded, because new grips start unselected.
    /// </summary>
    public void UpdateGripsFromOwner()
    {
      var values = Owner.Values;
      _grips = new ComplexGrip[values.Length];
      for (int i = 0; i < values.Length; i++)
        _grips[i] = ComplexGrip.FromRI(values[i].Real, values[i].Imaginary);
    }

    public override bool AllowVerticalResize => true;
    public override int MaximumHeightUnits => 20;

    public PointF Origin
    {
      get { return _origin; }
      set
      {
        _origin = value;
        Owner.CustomValues.Set("ComplexOrigin", value);
      }
    }

    /// <summary>
    /// Persisted as a double, matching the cast in the constructor.
    /// </summary>
    public float Scale
    {
      get { return _scale; }
      set
      {
        _scale = value;
        Owner.CustomValues.Set("ComplexScale", (double) value);
      }
    }

    public bool Snap
    {
      get { return _snap; }
      set
      {
        _snap = value;
        Owner.CustomValues.Set("ComplexSnap", value);
      }
    }

    #region INestedNavigation

    MotionType INestedNavigation.MotionTypes => MotionType.PanHorizontal | MotionType.PanVertical | MotionType.Zoom;
    RectangleF INestedNavigation.MotionBoundary => HostingBounds;

    /// <summary>
    /// Captures the origin at the start of the pan as the state passed to later ContinuePan calls.
    /// </summary>
    bool INestedNavigation.BeginPan(PointF from, out object state)
    {
      state = Origin;
      return true;
    }

    /// <summary>
    /// The offsets are added to the origin captured at the start, not to the current one, so each
    /// call replaces the previous result instead of adding to it.
    /// </summary>
    bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
    {
      var origin = (PointF) state;
      Origin = origin.Move(dx, dy);
      InvalidateLayout();
      return true;
    }

    bool INestedNavigation.BeginZoom(PointF from, out object state)
    {
      state = new Projection(Origin, Scale);
      return true;
    }

    /// <summary>
    /// Builds a second point 2×factor pixels below the mouse. Both points are made relative to the
    /// control centre, and the pair is handed to the dolly zoom with zoom limits of 1e-4 to 1e4.
    /// The zoom starts from the origin and scale captured in BeginZoom.
    /// </summary>
    bool INestedNavigation.ContinueZoom(PointF from, float factor, object state)
    {
      var projection = (Projection) state;

      var m = from;
      var d = m.Move(0f, 2f * factor);
      m -= HostingBounds.Center;
      d -= HostingBounds.Center;

      projection = projection.PerformDollyZoom(m, d, 1e-4f, 1e4f);

      Origin = projection.Origin;
      Scale = projection.Zoom;

      return true;
    }
    #endregion

    /// <summary>
    /// Clearing _drag first means a drag can only continue from a grip chosen by this press.
    /// Presses on the snap and remove boxes are only marked handled here, because
    /// HostMouseSingleClick performs those actions.
    /// </summary>
    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      _drag = null;
      if (e.Buttons == MouseButtons.Primary)
      {
        if (SnapBox.Contains(e.ContentLocation))
          return Response.Handled;

        if (RemoveBox.Contains(e.ContentLocation))
          return Response.Handled;

        // The add box appends a value at the mouse's grid position, makes the new grip the only
        // selected one and starts dragging its centre handle (sub-index 0), so one press-and-drag
        // places it.
        if (AddBox.Contains(e.ContentLocation))
        {
          _grid.ControlToGrid(e.ContentLocation.X, e.ContentLocation.Y, out var re, out var im);
          Owner.Values = Owner.Values.Append(new Complex(re, im));

          foreach (var old in _grips)
            old.Selected = false;

          var grip = ComplexGrip.FromRI(re, im);
          grip.Selected = true;
          _grips = _grips.Append(grip);
          _drag = new DragData(_grips.Length - 1, 0, e.ContentLocation, _grips);
          return Response.Capture;
        }


        // Searches from the last grip backwards, so a later grip wins a tie with an earlier one.
        // GripAt reports distance 0 for a direct hit, which ends the search at once.
        float mindist = float.MaxValue;
        int minindex = -1;
        int gripindex = -1;
        for (int i = _grips.Length - 1; i >= 0; i--)
        {
          int gi = _grips[i].GripAt(e.ContentLocation, out float dist);
          if (gi >= 0 && dist < mindist)
          {
            mindist = dist;
            gripindex = gi;
            minindex = i;
            if (dist <= 0f)
              break;
          }
        }

        // A press on empty space: in Promote mode it clears the selection, and it is passed on as
        // ignored only when nothing was selected. Every other mode just marks it handled.
        if (minindex < 0)
        {
          switch (UI.Editor.Instance.Canvas.SelectionMode())
          {
            case SelectionMode.Promote:
              bool handled = false;
              foreach (var grip in _grips)
              {
                if (grip.Selected)
                {
                  handled = true;
                  grip.Selected = false;
                }
              }
              if (!handled)
                return Response.Ignored;
              break;
          }
          return Response.Handled;
        }

        // The drag data takes its own copy of the grips, so every drag event transforms the same
        // starting state instead of compounding earlier steps.
        _drag = new DragData(minindex, gripindex, e.ContentLocation, _grips);

        switch (UI.Editor.Instance.Canvas.SelectionMode())
        {
          case SelectionMode.Promote:
            // Promote keeps an existing multi-selection when the grabbed grip is already in it, so
            // the whole group can be dragged together.
            if (!_grips[minindex].Selected)
            {
              foreach (var grip in _grips)
                grip.Selected = ReferenceEquals(_grips[minindex], grip);
            }
            break;
          case SelectionMode.Include:
            _grips[minindex].Selected = true;
            break;
          case SelectionMode.Exclude:
            _grips[minindex].Selected = false;
            break;
          case SelectionMode.Inverse:
            _grips[minindex].Selected = !_grips[minindex].Selected;
            break;
        }

        return Response.Capture;
      }

      return Response.Ignored;
    }

    DragData _drag = null;
    string _balloonText;
    /// <summary>
    /// Animated visibility of the transform label; drawing shows the label only while its animated
    /// value is above zero.
    /// </summary>
    Animated<float> _balloonUx = Animators.Finished(0f, Duration.Normal, Motion.Bounce);

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      if (_drag != null)
      {
        // Both the press point and the current point are converted to grid units, so the transform
        // describes the full motion since the press.
        _grid.ControlToGrid(_drag.MouseDown.X, _drag.MouseDown.Y, out double rew, out double imw);
        _grid.ControlToGrid(e.ContentLocation.X, e.ContentLocation.Y, out double now, out double nim);

        // The snap step is the average of the grid's two snapping intervals. For example, sx = 1
        // and sy = 0.5 give a step of 0.75; with snapping off it stays 0, which disables snapping
        // in Drag.
        double snap = 0;
        if (Snap && _grid != null && _grid.ResolveSnapping(out double sx, out double sy))
        {
          snap = 0.5 * sx + 0.5 * sy;
        }

        _drag.Transform = _drag.Grips[_drag.GripIndex].Drag(_drag.GripSubIndex,
          new Point2d(rew, imw), // old values
          new Point2d(now, nim), // new values
          snap);

        _balloonUx += 1f;
        _balloonText = _drag.Transform.ToString();

        // Only grips selected in the snapshot move. Each is rebuilt from its snapshot state, and
        // the live array slot is replaced, so unselected grips keep their current objects.
        for (int i = 0; i < _grips.Length; i++)
        {
          if (_drag.Grips[i].Selected)
            _grips[i] = _drag.Grips[i].Transform(_drag.Transform);
        }

        Owner.Values = _grips.Convert(g => new Complex(g.R, g.I));
        Owner.Document?.Solution.DelayedExpire(Owner);

        return Response.Handled;
      }
      return Response.Ignored;
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      // Feeds 0 into the balloon animation, letting the transform label fade after the press ends.
      _balloonUx += 0f;
      if (_drag != null)
      {
        _drag = null;
        return Response.Release;
      }
      return Response.Ignored;
    }

    /// <summary>
    /// A change to some components of a complex value, where NaN at construction means "component
    /// not affected". For example (0.5, NaN, NaN, NaN) sets HasR with ΔR = 0.5, and the other three
    /// deltas become 0.
    /// </summary>
    readonly struct ComplexGripTransform
    {
      public readonly double ΔR, ΔI, ΔM, ΔA;
      public readonly bool HasR, HasI, HasM, HasA;
      public ComplexGripTransform(double r, double i, double m, double a)
      {
        HasR = !double.IsNaN(r);
        HasI = !double.IsNaN(i);
        HasM = !double.IsNaN(m);
        HasA = !double.IsNaN(a);
        ΔR = HasR ? r : 0.0;
        ΔI = HasI ? i : 0.0;
        ΔM = HasM ? m : 0.0;
        ΔA = HasA ? a : 0.0;
      }

      /// <summary>
      /// Real and imaginary deltas take priority over magnitude, and magnitude over angle, matching
      /// the order in ComplexGrip.Transform. For example ΔR = -0.25 alone gives "r:-0.250", and ΔA
      /// = 0.5 rad gives "a:+28.6°".
      /// </summary>
      public override string ToString()
      {
        if (HasR && !HasI)
          return "r:" + F(ΔR);
        if (HasI && !HasR)
          return "i:" + F(ΔI);
        if (HasR && HasI)
          return "r:" + F(ΔR) + " i:" + F(ΔI);
        if (HasM)
          return "m:" + F(ΔM);
        if (HasA)
          return "a:" + A(ΔA);
        return string.Empty;
      }
      static string F(double x) => (x < 0.0 ? "-" : "+") + Math.Abs(x).ToString("0.000");
      static string A(double x)
      {
        x *= RhinoMath.ToDegrees(1.0);
        return (x < 0.0 ? "-" : "+") + Math.Abs(x).ToString("0.0°");
      }
    }

    /// <summary>
    /// One complex value in both rectangular (R, I) and polar (A, M) form, plus the screen
    /// positions of its five handles. The values are immutable; a transform returns a new grip.
    /// </summary>
    class ComplexGrip
    {
      public readonly double R; // real
      public readonly double I; // imaginary
      public readonly double A; // angle
      public readonly double M; // magnitude/modulus/abs
      ComplexGrip(double r, double i, double a, double m)
      {
        R = r;
        I = i;
        A = a;
        M = m;
      }

      /// <summary>
      /// For example real 0 and imaginary 2 give angle π/2 and magnitude 2.
      /// </summary>
      public static ComplexGrip FromRI(double real, double imaginary) => new ComplexGrip(real, imaginary,
        Math.Atan2(imaginary, real),
        Math.Sqrt(real * real + imaginary * imaginary));

      public static ComplexGrip FromAM(double angle, double magnitude) => new ComplexGrip(
        magnitude * Math.Cos(angle), magnitude * Math.Sin(angle),
        angle, magnitude);

      public PointF OGrip { get; private set; }
      public PointF RGrip { get; private set; }
      public PointF IGrip { get; private set; }
      public PointF MGrip { get; private set; }
      public PointF AGrip { get; private set; }

      /// <summary>
      /// Maps handle sub-indices to positions: 0 centre, 1 angle, 2 magnitude, 3 real, 4 imaginary.
      /// Any other index yields a NaN point.
      /// </summary>
      public PointF this[int index]
      {
        get
        {
          switch (index)
          {
            case 0: return OGrip;
            case 1: return AGrip;
            case 2: return MGrip;
            case 3: return RGrip;
            case 4: return IGrip;
            default: return new PointF(float.NaN, float.NaN);
          }
        }
      }
      public bool Selected { get; set; }
      const int OGripRadius = 4;
      const int AGripRadius = 2;
      /// <summary>
      /// Returns the handle sub-index under the point. The centre counts within 5 px, and a direct
      /// hit reports distance 0. The other handles and their shafts are tested only when the grip
      /// is selected, and count within 2 px. Otherwise it returns the nearest candidate accepted by
      /// the minimum search, with its distance, or -1 if none was accepted.
      /// </summary>
      public int GripAt(PointF point, out float distance)
      {
        distance = 0f;
        Maths.MinimumSearch<int> closest = new Maths.MinimumSearch<int>((0.0, 8.0));

        {
          float d = point.Distance(OGrip);
          if (d <= 5f)
          {
            return 0;
          }
          closest.Consider(d, 0);
        }

        if (Selected)
        {
          {
            float d = point.Distance(RGrip);
            if (d <= AGripRadius)
            {
              return 3;
            }
            closest.Consider(d, 3);
          }

          {
            float d = new LineF(OGrip, RGrip).ClosestPoint(point, true).Distance(point);
            if (d <= AGripRadius)
            {
              return 3;
            }
            closest.Consider(d, 3);
          }

          {
            float d = point.Distance(IGrip);
            if (d <= AGripRadius)
            {
              return 4;
            }
            closest.Consider(d, 4);
          }

          {
            float d = new LineF(OGrip, IGrip).ClosestPoint(point, true).Distance(point);
            if (d <= AGripRadius)
            {
              return 4;
            }
            closest.Consider(d, 4);
          }

          {
            float d = point.Distance(AGrip);
            if (d <= AGripRadius)
            {
              return 1;
            }
            closest.Consider(d, 1);
          }

          {
            float d = point.Distance(MGrip);
            if (d <= AGripRadius)
            {
              return 2;
            }
            closest.Consider(d, 2);
          }

          {
            float d = new LineF(OGrip, MGrip).ClosestPoint(point, true).Distance(point);
            if (d <= AGripRadius)
            {
              return 2;
            }
            closest.Consider(d, 2);
          }
        }

        if (closest.HasInstance)
        {
          distance = (float) closest.Boundary;
          return closest.Instance;
        }
        return -1;
      }

      /// <summary>
      /// Turns a mouse move in grid units (from the press point to the current point) into a
      /// component change for the grabbed handle. A negative index yields a transform with no
      /// components, which leaves grips unchanged.
      /// </summary>
      public ComplexGripTransform Drag(int index, Rhino.Geometry.Point2d from, Rhino.Geometry.Point2d to, double snap)
      {
        if (index >= 0)
        {
          double Δw = to.X - from.X;
          double Δt = to.Y - from.Y;
          switch (index)
          {
            //complex
            case 0:
            {
              // The centre handle is absolute: the change moves this grip onto the snapped mouse
              // position, and other selected grips shift by the same amount.
              double r = Snap(to.X, snap);
              double i = Snap(to.Y, snap);
              return new ComplexGripTransform(r - R, i - I, double.NaN, double.NaN);
            }
            //angle
            case 1:
            {
              // The angle change is the difference in polar angle of the two mouse points about
              // zero. When snapping is on, it rounds to 5° steps whatever the grid step is.
              double a0 = Math.Atan2(from.Y, from.X);
              double a1 = Math.Atan2(to.Y, to.X);
              double ΔA = a1 - a0;
              if (snap > 0.0)
                ΔA = Snap(ΔA, RhinoMath.ToRadians(5.0));
              return new ComplexGripTransform(double.NaN, double.NaN, double.NaN, ΔA);
            }
            //magnitude
            case 2:
            {
              // Both mouse points are projected onto the ray from zero through this value. The
              // distance between the projections becomes the magnitude change, made negative when
              // the drag moves back toward zero.
              var axis = new Rhino.Geometry.Line(0.0, 0.0, 0.0, R, I, 0.0);
              double f = axis.ClosestParameter(from.To3d());
              double t = axis.ClosestParameter(to.To3d());
              var f0 = axis.PointAt(f);
              var t0 = axis.PointAt(t);
              double ΔM = Snap(f0.DistanceTo(t0), snap);
              if (t < f)
                ΔM *= -1.0;

              return new ComplexGripTransform(double.NaN, double.NaN, ΔM, double.NaN);
            }
            //real        
            case 3: return new ComplexGripTransform(Snap(Δw, snap), double.NaN, double.NaN, double.NaN);

            //imaginary
            case 4: return new ComplexGripTransform(double.NaN, Snap(Δt, snap), double.NaN, double.NaN);
          }
        }
        return new ComplexGripTransform(double.NaN, double.NaN, double.NaN, double.NaN);

      }
      /// <summary>
      /// Rounds to the nearest multiple of snap. For example x = 0.37 and snap = 0.25 give
      /// round(1.48) = 1, which is 0.25; a step of zero or less returns x unchanged.
      /// </summary>
      static double Snap(double x, double snap)
      {
        if (snap <= 0.0)
          return x;
        x = Math.Round(x / snap);
        return x * snap;
      }

      /// <summary>
      /// Returns a new grip that keeps this grip's selection flag, or this same instance when the
      /// transform has no components.
      /// </summary>
      public ComplexGrip Transform(ComplexGripTransform transform)
      {
        if (transform.HasR || transform.HasI)
        {
          var grip = FromRI(this.R + transform.ΔR, this.I + transform.ΔI);
          grip.Selected = Selected;
          return grip;
        }
        if (transform.HasM || transform.HasA)
        {
          var grip = FromAM(this.A + transform.ΔA, M + transform.ΔM);
          grip.Selected = Selected;
          return grip;
        }
        return this;
      }

      /// <summary>
      /// Must run before GripAt is used, because it sets every handle position. The real handle
      /// sits 16 px right and the imaginary handle 16 px up. The magnitude handle sits 30 px out
      /// along the direction from the grid origin, or on the centre when the value is zero. The
      /// angle handle lies on the way toward the grid origin.
      /// </summary>
      public void PlaceGrips(OrthoGrid grid)
      {
        grid.GridToControl(this.R, this.I, out double x, out double y);
        grid.GridToControl(0.0, 0.0, out double cx, out double cy);

        OGrip = new PointF((float) x, (float) y);
        RGrip = OGrip.Move(16f, 0f);
        IGrip = OGrip.Move(0f, -16f);

        SizeF delta = new SizeF((float) (x - cx), (float) (y - cy));
        if (delta.IsZero)
          MGrip = OGrip;
        else
        {
          delta = delta.Unitize();
          MGrip = OGrip + 30f * delta;
        }
        AGrip = OGrip.MoveTo(new PointF((float) cx, (float) cy), 0.5f);
      }

      /// <summary>
      /// Selected grips also get a dashed line from the view origin, three handle arrows and the
      /// angle dot. The centre is always drawn as a dot inside a larger ring.
      /// </summary>
      public void DrawGrips(Context context, PointF origin, Shade shade)
      {
        if (Selected)
        {
          using (var pen = new Pen(shade.Text.WithA(0.5f), 1f))
          {
            pen.SetDash(new[] { 2f, 2f });
            context.Graphics.DrawLine(pen, origin, OGrip);
          }

          context.Graphics.DrawArrow(shade.Text, 1f, new LineF(OGrip, MGrip), 2f);
          context.Graphics.DrawArrow(shade.Text, 1f, new LineF(OGrip, RGrip), 2f);
          context.Graphics.DrawArrow(shade.Text, 1f, new LineF(OGrip, IGrip), 2f);
          context.Graphics.FillCircle(shade.Text, new CircleF(AGrip, AGripRadius));
        }

        context.Graphics.FillCircle(shade.Edge, new CircleF(OGrip, OGripRadius));
        context.Graphics.FillCircle(shade.Apex, new CircleF(OGrip, AGripRadius));
      }
    }

    /// <summary>
    /// State of one drag: the grabbed grip's array index, its handle sub-index, the press location,
    /// a private copy of the grips, and the latest transform, used for the label.
    /// </summary>
    sealed class DragData
    {
      public readonly int GripIndex;
      public readonly int GripSubIndex;
      public readonly PointF MouseDown;
      public readonly ComplexGrip[] Grips;
      public ComplexGripTransform Transform;

      public DragData(int index, int subIndex, PointF point, ComplexGrip[] grips)
      {
        GripIndex = index;
        GripSubIndex = subIndex;
        MouseDown = point;
        Grips = grips.Duplicate();
      }
    }

    readonly IIcon _addIcon = AbstractIcon.FromName("AddComplexGrip");

    readonly IIcon _snapOnIcon = AbstractIcon.FromName("SnapComplexGripOn");
    readonly IIcon _snapOffIcon = AbstractIcon.FromName("SnapComplexGripOff");

    readonly IIcon _removeOnIcon = AbstractIcon.FromName("RemoveComplexGripOn");
    readonly IIcon _removeOffIcon = AbstractIcon.FromName("RemoveComplexGripOff");


    /// <summary>
    /// Size of the square corner buttons: add at top-left, remove at top-right, snap at
    /// bottom-left.
    /// </summary>
    const int IconSize = 12;
    public override bool ShowTooltipAt(PointF point)
    {
      var add = AddBox;
      if (add.Contains(point))
      {
        Frame.Show(_addIcon, "Add Complex Grip", "Click and drag from here to add a new complex grip.");
        return true;
      }

      var rem = RemoveBox;
      if (rem.Contains(point))
      {
        Frame.Show(_removeOnIcon, "Remove Complex Grips", "Click here to remove all selected grips.");
        return true;
      }

      var snap = SnapBox;
      if (snap.Contains(point))
      {
        if (Snap)
          Frame.Show(_snapOnIcon, "Snap To Grid", "Click here to disable complex grip snapping.");
        else
          Frame.Show(_snapOnIcon, "Snap To Grid", "Click here to enable complex grip snapping.");
        return true;
      }
      return base.ShowTooltipAt(point);
    }

    RectangleF SnapBox => new RectangleF(HostingBounds.BottomLeft.Move(0, -IconSize), new SizeF(IconSize, IconSize));
    RectangleF AddBox => new RectangleF(HostingBounds.TopLeft, new SizeF(IconSize, IconSize));
    RectangleF RemoveBox => new RectangleF(HostingBounds.TopRight.Move(-IconSize, 0), new SizeF(IconSize, IconSize));

    /// <summary>
    /// Performs the snap toggle and the grip removal on a completed click. Removal deletes every
    /// selected grip and writes the remaining values back to the owner.
    /// </summary>
    protected override Response HostMouseSingleClick(ResponseMouseArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        var snap = SnapBox;
        if (snap.Contains(e.ContentLocation))
        {
          Snap = !Snap;
          InvalidateLayout();
          return Response.Handled;
        }

        if (RemoveBox.Contains(e.ContentLocation))
        {
          _grips = _grips.RemoveAll(g => g.Selected);
          Owner.Values = _grips.Convert(g => new Complex(g.R, g.I));
          return Response.Handled;
        }
      }

      return base.HostMouseSingleClick(e);
    }

    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // Nothing is drawn while the hosting area has no size.
      if (HostingBounds.IsEmpty)
        return;

      context.Graphics.SetClip(bounds);

      var icon = skin.Shades[Owner];
      var controlShade = skin.Shades[Owner, selected: false];
      var controlSelectedShade = skin.Shades[Owner, selected: true];

      if (Owner.Selected)
        context.Graphics.FillRectangle(controlShade.Apex, bounds);

      // The grid origin is the stored offset from the control centre, with equal scale on both
      // axes. Grips are placed right after, so their handles match this mapping.
      _grid.Setup(HostingBounds, Origin + bounds.Center, new SizeF(Scale, Scale));
      _grid.Draw(context, GridElements.All);

      foreach (var grip in _grips)
      {
        grip.PlaceGrips(_grid);
        if (grip.Selected)
          grip.DrawGrips(context, Origin + bounds.Center, controlSelectedShade);
        else
          grip.DrawGrips(context, Origin + bounds.Center, controlShade);
      }

      // The clip is reset before the balloon and the icons are drawn, so they are not cut off by
      // the grid area.
      context.Graphics.ResetClip();

      float u = context.Animate(_balloonUx);
      if (u > 0f && !string.IsNullOrEmpty(_balloonText))
      {
        context.Graphics.DrawBalloonLabel(HostingBounds.MiddleTop, _balloonText, StandardFonts.Mono(), skin.Shades[ShadeKind.Normal], null, u);
      }
      DrawAddIcon(context, icon);
      DrawDeleteIcon(context, icon);
      DrawSnapIcon(context, icon);
    }

    /// <summary>
    /// Fills a tab-shaped background in the top-left corner box, then draws the add icon on it.
    /// </summary>
    void DrawAddIcon(Context context, Shade shade)
    {
      using (var path = new GraphicsPath())
      {
        var box = AddBox;
        path.AddArcUpperLeft(box.Right(), 3f, clockwise: false);
        path.AddArcLowerRight(box, 2f, clockwise: true);
        path.AddArcUpperLeft(box.Down(), 3f, clockwise: false);
        path.AddLine(path.CurrentPoint, box.TopLeft);
        path.CloseFigure();
        context.Graphics.FillPath(shade.Edge, path);
      }
      var cxt = new IconContext(context, AddBox, shade.Edge);
      _addIcon.Draw(cxt);
    }
    void DrawDeleteIcon(Context context, Shade shade)
    {
      using (var path = new GraphicsPath())
      {
        var box = RemoveBox;
        path.AddArcUpperRight(box.Down(), 3f, clockwise: false);
        path.AddArcLowerLeft(box, 2f, clockwise: true);
        path.AddArcUpperRight(box.Left(), 3f, clockwise: false);
        path.AddLine(path.CurrentPoint, box.TopRight);
        path.CloseFigure();
        context.Graphics.FillPath(shade.Edge, path);
      }
      var cxt = new IconContext(context, RemoveBox, shade.Edge);
      // The remove icon shows its "on" form only while at least one grip is selected.
      if (_grips.Any(g => g.Selected))
        _removeOnIcon.Draw(cxt);
      else
        _removeOffIcon.Draw(cxt);
    }

    void DrawSnapIcon(Context context, Shade shade)
    {
      using (var path = new GraphicsPath())
      {
        var box = SnapBox;
        path.AddArcLowerLeft(box.Up(), 3f, clockwise: false);
        path.AddArcUpperRight(box, 2f, clockwise: true);
        path.AddArcLowerLeft(box.Right(), 3f, clockwise: false);
        path.AddLine(path.CurrentPoint, box.BottomLeft);
        path.CloseFigure();
        context.Graphics.FillPath(shade.Edge, path);
      }
      var cxt = new IconContext(context, SnapBox, shade.Edge);
      // The snap icon reflects the current snap flag, which a click on this box toggles.
      if (Snap)
        _snapOnIcon.Draw(cxt);
      else
        _snapOffIcon.Draw(cxt);
    }
  }
}
