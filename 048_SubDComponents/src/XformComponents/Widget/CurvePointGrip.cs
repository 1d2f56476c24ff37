/*
 * Draws and drives a Rhino viewport grip that slides along a curve supplied by a Grasshopper
 * component, and maps a numeric value in an interval to a point on that curve and back.
 * UpdateGripLocation turns the component's current value into a curve point. OnDrag projects the
 * mouse onto the curve, turns the curve parameter into a value, snaps it to the slider accuracy
 * and pushes it to the component. OnDraw caches per-viewport scale geometry (curve, major and
 * minor ticks, labels) from GetWidgetParts and rebuilds it when the viewport's change counter
 * moves. m_dragValue carries the last value into the hover text and into the double-click text
 * box.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using Eto.Forms;

using Grasshopper.GUI.Base;

using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.Runtime;

namespace XformComponents.Widget
{
  /// <summary>
  /// A grip for one parameter index of the component, kept on that index's drag curve, with a tick
  /// scale drawn along the curve.
  /// </summary>
  internal class CurvePointGrip : WidgetGripBase
  {
    private CurveWidgetComponent m_component;
    /// <summary>
    /// Index passed to every component lookup; a negative value makes location updates, drags and
    /// mouse-up do nothing.
    /// </summary>
    private int m_currentIndex = -1;
    /// <summary>
    /// Read whenever the grip is placed from the component's current value and when the mouse
    /// enters, leaves or presses the grip.
    /// </summary>
    private readonly Func<double> m_get_parameter;
    private readonly Action<double> m_set_parameter;
    private bool m_isOverGrip;
    /// <summary>
    /// Last value set by a drag or read on mouse enter, leave or down; it is what the hover text
    /// and the edit box show.
    /// </summary>
    private double m_dragValue;

    /// <summary>
    /// Viewport id to that viewport's ChangeCounter as of the last cache rebuild.
    /// </summary>
    Dictionary<Guid, uint> viewChangeCounter = new Dictionary<Guid, uint>();
    /// <summary>
    /// Viewport id to its cached scale geometry; an entry may be null when the curve was not
    /// visible at build time.
    /// </summary>
    Dictionary<Guid, CurveWidgetParts> partsCache = new Dictionary<Guid, CurveWidgetParts>();

    public CurvePointGrip(
      CurveWidgetComponent component, 
      int index,
      Func<double> getParameter,
      Action<double> setParameter,
      Color color
    ) : base(Point3d.Origin, color)
    {
      m_component = component;
      m_currentIndex = index;
      m_get_parameter = getParameter;
      m_set_parameter = setParameter;
      // The curve is constrained here only if valid; UpdateGripLocation then places the grip from
      // the current value.
      var curve = m_component.GetDragCurve(index);
      if (curve.IsValid)
        Constrain(curve);
      UpdateGripLocation();
    }
    /// <summary>
    /// Empties both dictionaries, so every viewport rebuilds its parts on its next draw.
    /// </summary>
    public override void ClearPartsCache()
    {
      partsCache.Clear();
      viewChangeCounter.Clear();
    }

    /// <summary>
    /// Maps value to curve linearly: with interval [0,10], value 2.5 gives t = 0.25, and a curve
    /// domain [0,4] gives u = 1. A locked component leaves the grip where it is; a missing or
    /// invalid curve sends it to the origin.
    /// </summary>
    public override void UpdateGripLocation()
    {
      if (m_component == null)
        return;
      if (m_currentIndex < 0)
        return;
      if (m_component.Locked)
        return;

      var curve = m_component.GetDragCurve(m_currentIndex);
      if (curve == null || !curve.IsValid)
      {
        GripLocation = Point3d.Origin;
        return;
      }

      // Constrained again on each update so the grip follows the curve the component returns now.
      Constrain(curve);
      double val = m_get_parameter();
      var interval = m_component.GetInterval(m_currentIndex);
      // An invalid interval leaves the grip at its previous location, though already constrained
      // to the new curve.
      if (!interval.IsValid)
        return;

      var t = (val - interval.Min) / (interval.Max - interval.Min);
      var u = curve.Domain.Min + t * (curve.Domain.Max - curve.Domain.Min);
      GripLocation = curve.PointAt(u);
    }

    /// <summary>
    /// Converts the mouse position into a snapped value, stores it in the component, and moves the
    /// grip to the snapped point rather than to the raw mouse projection.
    /// </summary>
    protected override void OnDrag(Point3d newLocation, MouseState mouseState)
    {
      if (m_component == null)
        return;
      if (m_currentIndex < 0)
        return;
      if (m_component.Locked)
        return;

      var curve = m_component.GetDragCurve(m_currentIndex);
      if (curve == null || !curve.IsValid)
      {
        // With no usable curve, the base drag runs unconstrained and no value is written.
        base.OnDrag(newLocation, mouseState);
        return;
      }

      var interval = m_component.GetInterval(m_currentIndex);
      var accuracy = m_component.GetAccuracy(m_currentIndex);

      double u;
      // If the projection fails, the event is dropped and nothing moves.
      if (!curve.ClosestPoint(newLocation, out u))
        return;

      // Inverse of the mapping in UpdateGripLocation: domain [0,4] and u = 3 give t = 0.75, so
      // interval [10,20] gives value 17.5.
      var t = (u - curve.Domain.Min) / (curve.Domain.Max - curve.Domain.Min);
      var value = interval.Min + t * (interval.Max - interval.Min);

      // accuracy based snapping
      value = SnapToAccuracy(value, interval, accuracy);

      // The snapped value, not the raw one, reaches the component.
      m_component.SetParameter(m_currentIndex, value, false);

      m_dragValue = value;

      // Recomputed from the snapped value so the grip jumps between snap positions instead of
      // sliding freely.
      var newT = (value - interval.Min) / (interval.Max - interval.Min);
      var newU = curve.Domain.Min + newT * (curve.Domain.Max - curve.Domain.Min);
      GripLocation = curve.PointAt(newU);

      // The base class receives the snapped curve point, not the mouse location.
      base.OnDrag(GripLocation, mouseState);
    }

    /// <summary>
    /// Integer, Even and Odd accuracies round to whole numbers and then clamp to the whole numbers
    /// inside the interval, ceiling of Min to floor of Max; any other accuracy returns the value
    /// unchanged and unclamped.
    /// </summary>
    static double SnapToAccuracy(double value, Interval interval, GH_SliderAccuracy accuracy)
    {
      int snappedValue;

      switch (accuracy)
      {
        case GH_SliderAccuracy.Integer:
          // Math.Round defaults to midpoint-to-even rounding, so 2.5 becomes 2 and 3.5 becomes 4.
          snappedValue = (int)Math.Round(value);
          break;

        case GH_SliderAccuracy.Even:
          // Round to nearest integer first, then make it even
          snappedValue = (int)Math.Round(value);
          // If odd, round up if value is closer to upper even number
          if (snappedValue % 2 != 0)
          {
            // Example: 3.4 rounds to 3, which is odd, and 3.4 > 3, so the result is 4; 2.6 rounds
            // to 3 and 2.6 < 3 gives 2.
            if (value > snappedValue) snappedValue += 1;
            else snappedValue -= 1;
          }
          break;

        case GH_SliderAccuracy.Odd:
          // Round to nearest integer first, then make it odd
          snappedValue = (int)Math.Round(value);
          // If even, round up if value is closer to upper odd number
          if (snappedValue % 2 == 0)
          {
            // Example: 4.2 rounds to 4 and moves up to 5; 3.8 rounds to 4 and moves down to 3; an
            // exact 4.0 also moves up because of the >= test.
            if (value >= snappedValue) snappedValue += 1;
            else snappedValue -= 1;
          }
          break;

        default:
          return value;
      }

      // Clamp to interval bounds
      snappedValue = (int)Math.Max(Math.Ceiling(interval.Min), Math.Min(Math.Floor(interval.Max), snappedValue));

      return snappedValue;
    }
    /// <summary>
    /// The value is refreshed from the component so the hover text starts from the stored value,
    /// not a stale drag value.
    /// </summary>
    protected override void OnMouseEnter(MouseState mouse)
    {
      m_isOverGrip = true;
      m_dragValue = m_get_parameter();
      base.OnMouseEnter(mouse);
    }
    protected override void OnMouseLeave(MouseState mouse)
    {
      m_isOverGrip = false;
      m_dragValue = m_get_parameter();
      base.OnMouseLeave(mouse);
    }

    protected override void OnMouseDown(MouseState mouse)
    {
      m_dragValue = m_get_parameter();
      base.OnMouseDown(mouse);
    }
    /// <summary>
    /// After release the grip is re-placed from the component's value; when locked, the base
    /// handler is not called.
    /// </summary>
    protected override void OnMouseUp(MouseState mouse)
    {
      if (m_component == null)
        return;
      if (m_currentIndex < 0)
        return;
      if (m_component.Locked)
        return;

      UpdateGripLocation();
      base.OnMouseUp(mouse);
    }
    /// <summary>
    /// Opens an in-view text box at the grip, prefilled with m_dragValue to at most six decimals;
    /// the value is committed when the box closes.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseState mouse)
    {
      if (m_component == null)
        return;

      // Clears the hover state so the grip stops drawing in feedback colour while the box is open.
      m_isOverGrip = false;

      var parentWindow = RhinoEtoApp.MainWindowForDocument(mouse.View.Document);
      var tb = new DoubleClickTextBox(parentWindow, mouse.View.ActiveViewport, GripLocation);
      tb.UseRhinoStyle();

      var digits = m_component.GetDigits(m_currentIndex);
      tb.Text = m_dragValue.ToString("0.######");
      tb.Closing += Tb_Closing;
      // Selecting all text on show means typing replaces the old value.
      tb.Shown += (sender, e) => ((DoubleClickTextBox)sender).SelectAllText();
      tb.Show();

      base.OnMouseDoubleClick(mouse);
    }

    /// <summary>
    /// Parses the box text with the current culture; unparsable text leaves the parameter
    /// unchanged. A parsed value is neither snapped nor clamped here. The active document's views
    /// redraw either way.
    /// </summary>
    private void Tb_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (m_component == null)
        return;
      if (double.TryParse(((DoubleClickTextBox)sender).Text, out var val))
      {
        m_component.SetParameter(m_currentIndex, val, false);
        UpdateGripLocation();
      }
      RhinoDoc.ActiveDoc.Views.Redraw();
    }

    /// <summary>
    /// Nothing is drawn, not even the base grip, while the component is hidden or locked.
    /// </summary>
    protected override void OnDraw(DrawEventArgs args)
    {
      if (m_component == null)
        return;
      if (m_component.Hidden || m_component.Locked)
        return;

      // update cache if needed
      bool update = false;
      // A viewport seen for the first time only gets a parts entry; its counter is stored on the
      // next draw, which rebuilds once more. After that, a rebuild happens only when the
      // viewport's ChangeCounter differs from the stored one.
      if (!partsCache.ContainsKey(args.Viewport.Id))
        update = true;
      else
      {
        if (!viewChangeCounter.ContainsKey(args.Viewport.Id))
        {
          viewChangeCounter[args.Viewport.Id] = args.Viewport.ChangeCounter;
          update = true;
        }
        else
        {
          if (viewChangeCounter[args.Viewport.Id] != args.Viewport.ChangeCounter)
          {
            viewChangeCounter[args.Viewport.Id] = args.Viewport.ChangeCounter;
            update = true;
          }
        }
      }

      if (update)
        partsCache[args.Viewport.Id] = GetWidgetParts(m_currentIndex, args.Viewport, args.Display.DpiScale);

      // Feedback colour while hovered, otherwise the component's colour for this index; the same
      // colour is also written to the grip object the component returns.
      var color = m_isOverGrip ? Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor : m_component.GetOverrideColor(m_currentIndex);

      var grip = m_component.GetGrip(m_currentIndex);
      if (grip != null)
        grip.GripColor = color;

      // Only the entry for the viewport being drawn is rendered; entries for other viewports stay
      // cached.
      foreach (var kvp in partsCache)
      {
        if (kvp.Key != args.Viewport.Id)
          continue;

        var parts = kvp.Value;
        if (parts == null)
          continue;

        // draw curve
        if (parts.DragCurve != null && parts.DragCurve.IsValid)
          args.Display.DrawCurve(parts.DragCurve, color, 1);

        // draw ticks
        if (parts.MajorTicks != null)
          args.Display.DrawLinesNoClip(parts.MajorTicks, color, 1);

        if (parts.MinorTicks != null)
          args.Display.DrawLinesNoClip(parts.MinorTicks, color, 1);

        // draw text
        if (parts.Labels != null)
        {
          foreach (var label in parts.Labels)
          {
            // Each label is drawn only if its bounding box is visible in this viewport.
            if (args.Display.Viewport.IsVisible(label.GetBoundingBox(false)))
              args.Display.DrawText(label, color);
          }
        }
      }

      if (m_isOverGrip)
      {
        var hoverText = GetHoverText(args);
        if (hoverText != null)
          args.Display.DrawText(hoverText, color);
      }
      
      base.OnDraw(args);
    }

    /// <summary>
    /// Builds the floating value label shown beside the grip while hovered, formatted with the
    /// component's digit count. Pixel sizes become world sizes by dividing by pixels-per-unit and
    /// multiplying by DPI scale: 12 px with adjust factor 1, 4 px per unit and DPI scale 1 gives 3
    /// units, times 1.5 gives 4.5 units. Returns null when no usable curve, projection or normal
    /// exists.
    /// </summary>
    public TextEntity GetHoverText(DrawEventArgs args)
    {
      if (m_component == null)
        return null;

      int numDigits = m_component.GetDigits(m_currentIndex);
      string val = m_dragValue.ToString("F" + numDigits.ToString());

      var curve = m_component.GetDragCurve(m_currentIndex);
      if (curve == null || !curve.IsValid)
        return null;

      double worldToScreen = 1.0;
      // A failed or near-zero scale falls back to 1 so the divisions below stay finite.
      if (!args.Viewport.GetWorldToScreenScale(curve.PointAtMid, out worldToScreen) || worldToScreen < 1e-6)
        worldToScreen = 1.0;

      var uiAdjustFactor = m_component.GetUiAdjustFactor(m_currentIndex);
      var viewport = args.Viewport;
      var up = viewport.CameraUp;
      up.Unitize();
      var direction = viewport.CameraDirection;
      direction.Unitize();

      // scale font height by dpi
      var offset = 12.0 * uiAdjustFactor; // in screen pixels
      var fontHeight = 11.0 * uiAdjustFactor; // in screen pixels

      double t;
      if (!curve.ClosestPoint(base.GripLocation, out t))
        return null;

      var pt = curve.PointAt(t);
      var tangent = curve.TangentAt(t);
      // Crossing the reversed view direction with the tangent gives a vector in the view plane
      // perpendicular to the curve; it is zero when the tangent points along the view, and then no
      // text is made.
      var normal = Vector3d.CrossProduct(-direction, tangent);

      if (normal.IsZero)
        return null;

      if (!normal.Unitize() || normal.IsZero)
        normal = Vector3d.YAxis;

      // Both vectors are unit length, so a dot product under 0.5 means more than 60 degrees from
      // camera up, and the normal is flipped.
      if (normal * up < 0.5)
        normal.Reverse();

      var offsetWorld = offset / worldToScreen * args.Display.DpiScale;
      offsetWorld *= 1.5;

      // This probe line is used only to test whether the offset runs mostly horizontally or
      // vertically on screen.
      var line = new Line(pt, pt - normal * offsetWorld);
      var screenPt0 = viewport.WorldToClient(line.From);
      var screenPt1 = viewport.WorldToClient(line.To);
      var screenVec = screenPt1 - screenPt0;
      var isHorizontal = Math.Abs(screenVec.X) > Math.Abs(screenVec.Y);

      Point3d loc;
      TextHorizontalAlignment halign;
      TextVerticalAlignment valign;
      var tHeight = fontHeight / worldToScreen * args.Display.DpiScale;
      Plane plane;

      // offset text position based on screen orientation
      if (isHorizontal)
      {
        // left or right side
        var isRight = screenVec.X > 0;
        // Text width is estimated as 0.6 of the text height per character. Both branches use the
        // same location; only the horizontal alignment differs.
        var deltaX = tHeight * 0.6 * val.Length;
        if (isRight)
        {
          loc = pt + normal * (offsetWorld + deltaX);
          halign = TextHorizontalAlignment.Left;
        }
        else
        {
          loc = pt + normal * (offsetWorld + deltaX);
          halign = TextHorizontalAlignment.Right;
        }
        valign = TextVerticalAlignment.Middle;
      }
      else
      {
        // above or below
        loc = pt + normal * offsetWorld;
        halign = TextHorizontalAlignment.Center;
        valign = TextVerticalAlignment.Bottom;
      }

      // build final text
      plane = new Plane(loc, -direction);

      // InView orientation keeps the text facing the camera; no background mask is drawn.
      return new TextEntity()
      {
        Plane = plane,
        PlainText = val,
        TextHeight = tHeight,
        TextOrientation = TextOrientation.InView,
        TextHorizontalAlignment = halign,
        TextVerticalAlignment = valign,
        MaskEnabled = false
      };
    }
    /// <summary>
    /// Builds the scale geometry for one index in one viewport, or null when the component, curve
    /// or camera vectors are unusable or the curve's box is not visible. The major step is the
    /// smallest round number at least as large as the digit-limited minimum whose on-screen spacing
    /// is 100 px or more. Example: digits 2 sets the minimum to 0.01; curve length 50, interval 0
    /// to 10 and 4 px per unit give val × 5 × 4 &gt;= 100, so the step is 5.
    /// </summary>
    public CurveWidgetParts GetWidgetParts(int index, RhinoViewport viewport, double dpi)
    {

      var c = m_component;
      if (c == null)
        return null;

      var dragCurve = c.GetDragCurve(index);
      if (dragCurve == null || !dragCurve.IsValid)
        return null;

      if (!viewport.IsVisible(dragCurve.GetBoundingBox(true)))
        return null;

      var interval = c.GetInterval(index);
      var valRange = interval.Max - interval.Min;
      var digits = c.GetDigits(index);
      var accuracy = c.GetAccuracy(index);
      var uiAdjustFactor = c.GetUiAdjustFactor(index);

      // get world to screen scale
      double worldToScreen = 1.0;
      if (!viewport.GetWorldToScreenScale(dragCurve.PointAtMid, out worldToScreen) || worldToScreen < 1e-6)
        worldToScreen = 1.0;

      var up = viewport.CameraUp;
      if (!up.Unitize())
        return null;

      var direction = viewport.CameraDirection;
      if (!direction.Unitize())
        return null;

      // tick settings
      var ticklen = 100.0; // in screen pixels
      var minorTickLen = ticklen / 5;

      // scale label font height by uiAdjustFactor
      var offset = 12.0 * uiAdjustFactor; // in screen pixels
      var minorTickHeight = 7.0 * uiAdjustFactor;
      var tickHeight = 11.0 * uiAdjustFactor; // in screen pixels

      // smallest step allowed by the number of digits
      double maxTickCount = digits == 0 ? 1.0 : Math.Pow(10, -digits);

      // Ascending 1-2-5 series of candidate step sizes.
      double[] roundNumbers = new double[]
      {
          0.000001, 0.000005, 
          0.00001, 0.00002, 0.00005, 
          0.0001, 0.0002, 0.0005, 
          0.001, 0.002, 0.005,
          0.01, 0.02, 0.05,
          0.1, 0.2, 0.5,
          1.0, 2.0, 5.0,
          10.0, 20.0, 50.0,
          100.0, 200.0, 500.0,
          1000.0, 5000.0,10000.0
      };

      // If no candidate reaches 100 px, the step stays at the digit-limited minimum.
      foreach (var val in roundNumbers)
      {
        if (val < maxTickCount)
          continue;

        // Step in value units × curve length per value unit × pixels per world unit is the spacing
        // of two ticks in pixels.
        if (val * (dragCurve.GetLength() / valRange) * worldToScreen >= ticklen)
        {
          maxTickCount = val;
          break;
        }
      }

      // ensure there are not too many ticks
      var intervalLength = interval.Max - interval.Min; // create a local copy of the interval
      var numTicks = (int)Math.Ceiling(intervalLength / maxTickCount);
      // Over 200 ticks, the step becomes the largest candidate no bigger than length/200: length
      // 1000 gives 5. If no candidate is that small, the raw quotient is kept.
      if (numTicks > 200)
      {
        maxTickCount = intervalLength / 200;
        foreach (var val in roundNumbers.Reverse())
        {
          if (val <= maxTickCount)
          {
            maxTickCount = val;
            break;
          }
        }
      }

      // calculate dynamic precision based on step size
      var dynamicPrecision = GetDynamicPrecision(maxTickCount, digits, accuracy);

      // collect parameter values
      var tickParams = new List<double>();
      // The tolerance absorbs floating-point drift in the repeated additions below.
      var tickTol = RhinoMath.SqrtEpsilon;
      // First step multiple at or above Min: Min 0.3 and step 0.5 give ceiling(0.6) × 0.5 = 1 ×
      // 0.5 = 0.5.
      var start = Math.Ceiling((interval.Min - tickTol) / maxTickCount) * maxTickCount;
      // An off-step Min is added so the scale starts at the interval's end.
      if (Math.Abs(interval.Min - start) > tickTol)
        tickParams.Add(interval.Min);
      for (var val = start; val <= interval.Max + tickTol; val += maxTickCount)
      {
        var tickVal = val;
        // A value overshooting Max by less than the tolerance is pulled onto Max.
        if (tickVal > interval.Max && tickVal < interval.Max + tickTol)
          tickVal = interval.Max;

        if (tickVal >= interval.Min - tickTol && tickVal <= interval.Max + tickTol)
          tickParams.Add(tickVal);
      }
      // Max is appended if the last tick falls short. Example: interval 0.3 to 2.2 with step 0.5
      // gives 0.3, 0.5, 1.0, 1.5, 2.0 and 2.2.
      if (tickParams.Count == 0 || tickParams[tickParams.Count - 1] < interval.Max - tickTol)
        tickParams.Add(interval.Max);

      // generate actual tick lines
      var labels = new List<TextEntity>();
      var tickLines = new List<Line>();
      int num = 0;

      foreach (var tickVal in tickParams)
      {
        // convert tick value back to curve parameter
        var normalizedT = (tickVal - interval.Min) / (interval.Max - interval.Min);
        // Same linear value-to-parameter mapping as UpdateGripLocation.
        var curveParam = dragCurve.Domain.Min + normalizedT * (dragCurve.Domain.Max - dragCurve.Domain.Min);

        Point3d pt = dragCurve.PointAt(curveParam);
        Vector3d tangent = dragCurve.TangentAt(curveParam);

        Vector3d majorNormal = Vector3d.CrossProduct(-direction, tangent);
        if (majorNormal.IsZero)
          continue;

        if (!majorNormal.Unitize() || majorNormal.IsZero)
          majorNormal = Vector3d.YAxis;

        if (majorNormal * up < 0.5)
          majorNormal.Reverse();

        // The extra reversal points this normal away from camera up. The tick line below subtracts
        // it, so major ticks extend upward and labels, which add it, sit on the opposite side of
        // the curve.
        majorNormal.Reverse();

        worldToScreen = 1.0;
        // Scale is measured at each tick so ticks keep a constant pixel length under perspective;
        // this overwrites the curve-midpoint scale used for step selection.
        if (!viewport.GetWorldToScreenScale(pt, out worldToScreen) || worldToScreen < 1e-6)
          worldToScreen = 1.0;

        // calculate tick line
        var majortklen = (offset / worldToScreen) * dpi;
        var majortkln = new Line(pt, pt - majorNormal * majortklen);

        if (c.ShowTicks)
          tickLines.Add(majortkln);

        // apply label logic
        if (c.ShowLabels)
        {
          // Only values on a step multiple are labelled, so an off-step Min or Max added above
          // gets a tick but no label.
          if (!IsMultipleOfStep(tickVal, maxTickCount, maxTickCount * 1e-6))
          {
            num++;
            continue;
          }

          var screenPt0 = viewport.WorldToClient(majortkln.From);
          var screenPt1 = viewport.WorldToClient(majortkln.To);
          var screenVec = screenPt1 - screenPt0;
          var isHorizontal = Math.Abs(screenVec.X) > Math.Abs(screenVec.Y);

          // Near-zero values print as zero, avoiding a "-0.00" label.
          var valueToShow = Math.Abs(tickVal) < 1e-8 ? 0 : tickVal;
          var val = String.Format("{0:F" + dynamicPrecision.ToString() + "}", valueToShow);
          var fheight = (tickHeight / worldToScreen) * dpi;

          Point3d loc;
          TextHorizontalAlignment halign;
          TextVerticalAlignment valign;

          // offset text position based on screen orientation
          if (isHorizontal)
          {
            // left or right side
            var isRight = screenVec.X > 0;
            // Label width is estimated as 0.75 of the label height per character.
            var deltaX = fheight * 0.75 * val.Length;
            if (isRight)
            {
              loc = pt + majorNormal * (majortklen + deltaX);
              halign = TextHorizontalAlignment.Left;
            }
            else
            {
              loc = pt + majorNormal * (majortklen + deltaX);
              halign = TextHorizontalAlignment.Right;
            }
            valign = TextVerticalAlignment.Middle;
          }
          else
          {
            // above or below
            loc = pt + majorNormal * majortklen;
            halign = TextHorizontalAlignment.Center;
            valign = TextVerticalAlignment.Top;
          }

          // build final text
          var plane = new Plane(loc, -direction);

          var label = new TextEntity()
          {
            Plane = plane,
            PlainText = val,
            TextHeight = fheight,
            TextOrientation = TextOrientation.InView,
            TextHorizontalAlignment = halign,
            TextVerticalAlignment = valign,
            MaskEnabled = false
          };
          labels.Add(label);
          num++;
        }
      }

      // add minor tick marks
      // tick interval is maxTickCount
      // tick interval should be divided into ~5 sub-ticks for minor ticks
      // major ticks start at interval.Min
      // minor ticks should also start at interval.Min, and end at interval.Max

      var minorTickLines = new List<Line>();
      double unitsToScreen = 1;
      viewport.GetWorldToScreenScale(dragCurve.PointAtMid, out unitsToScreen);
      if (tickParams.Count > 1 && c.ShowTicks)
      {
        // Calculate screen segment length and determine number of subdivisions needed
        var screenLength = minorTickLen / unitsToScreen;

        // Generate minor ticks for each segment between major ticks
        for (int i = 0; i < tickParams.Count - 1; i++)
        {
          var startVal = tickParams[i];
          var endVal = tickParams[i + 1];

          // Convert to curve parameters
          var startNormalizedT = (startVal - interval.Min) / (interval.Max - interval.Min);
          var endNormalizedT = (endVal - interval.Min) / (interval.Max - interval.Min);
          var startCurveParam = dragCurve.Domain.Min + startNormalizedT * (dragCurve.Domain.Max - dragCurve.Domain.Min);
          var endCurveParam = dragCurve.Domain.Min + endNormalizedT * (dragCurve.Domain.Max - dragCurve.Domain.Min);

          // Create subcurve between these major ticks and calculate number of subdivisions
          var subCurve = CreateSubCurveFromDomain(dragCurve, startCurveParam, endCurveParam);
          var curveLength = subCurve.GetLength();
          // Subdivisions aim at one minor tick per 20 screen pixels, clamped to 1..20: a 10-unit
          // segment at 4 px per unit has a 5-unit target spacing, giving 2 parts and one interior
          // tick.
          var numSubdivisions = Math.Min(Math.Max(1, (int)Math.Round(curveLength / screenLength)), 20);
          var subdivisions = subCurve.DivideByCount(numSubdivisions, false);

          // create tick at each subdivision (excluding major tick positions)
          foreach (var subdivParam in subdivisions)
          {
            // Parameters within tolerance of a segment end are skipped so minor ticks never sit on
            // a major tick.
            if (subdivParam > startCurveParam + RhinoMath.SqrtEpsilon && subdivParam < endCurveParam - RhinoMath.SqrtEpsilon)
            {
              var pt = subCurve.PointAt(subdivParam);
              var tangent = subCurve.TangentAt(subdivParam);

              // Calculate normal for drawing ticks with consistent screen-space length
              var minorNormal = Vector3d.CrossProduct(-direction, tangent);
              if (minorNormal.IsZero)
                continue;

              if (!minorNormal.Unitize() || minorNormal.IsZero)
                minorNormal = Vector3d.YAxis;

              if (minorNormal * up < 0.5)
                minorNormal.Reverse();

              if (!viewport.GetWorldToScreenScale(pt, out worldToScreen) || worldToScreen < 1e-6)
                worldToScreen = 1.0;

              var minorTickLength = (minorTickHeight / worldToScreen) * dpi;
              // Minor ticks use the up-aligned normal without the extra reversal, so they point to
              // the same side as the major ticks.
              var minorTick = new Line(pt, pt + minorNormal * minorTickLength);
              minorTickLines.Add(minorTick);
            }
          }
        }
        // Handle final segment if needed (from last major tick to interval.Max)
        var lastTickVal = tickParams[tickParams.Count - 1];
        if (lastTickVal < interval.Max - RhinoMath.SqrtEpsilon)
        {
          // Convert last tick value to curve parameter
          var lastNormalizedT = (lastTickVal - interval.Min) / (interval.Max - interval.Min);
          var lastCurveParam = dragCurve.Domain.Min + lastNormalizedT * (dragCurve.Domain.Max - dragCurve.Domain.Min);
          var endCurveParam = dragCurve.Domain.Max;

          // Create subcurve from last major tick to end of curve domain
          var finalSubCurve = CreateSubCurveFromDomain(dragCurve, lastCurveParam, endCurveParam);
          var finalCurveLength = finalSubCurve.GetLength();
          var finalNumSubdivisions = Math.Min(
            Math.Max(1, (int)Math.Round(finalCurveLength / screenLength)), 20);

          // Generate final subdivision ticks
          var finalSubdivisions = finalSubCurve.DivideByCount(finalNumSubdivisions, false);
          foreach (var subdivParam in finalSubdivisions)
          {
            if (subdivParam > lastCurveParam + RhinoMath.SqrtEpsilon && subdivParam < endCurveParam - RhinoMath.SqrtEpsilon)
            {
              var pt = finalSubCurve.PointAt(subdivParam);
              var tangent = finalSubCurve.TangentAt(subdivParam);

              var normal = Vector3d.CrossProduct(-direction, tangent);
              if (normal.IsZero)
                continue;

              if (!normal.Unitize() || normal.IsZero)
                normal = Vector3d.YAxis;

              if (normal * up < 0.5)
                normal.Reverse();

              if (!viewport.GetWorldToScreenScale(pt, out worldToScreen) || worldToScreen < 1e-6)
                worldToScreen = 1.0;

              var minorTickLength = (minorTickHeight / worldToScreen) * dpi;
              var minorTick = new Line(pt, pt + normal * minorTickLength);
              minorTickLines.Add(minorTick);
            }
          }
        }
      }

      return new CurveWidgetParts(
        dragCurve,
        tickLines,
        minorTickLines,
        labels
      );
    }

    /// <summary>
    /// Odd and Even accuracy always show no decimals. Otherwise the result is the decimal count the
    /// step needs, capped by digits: step 0.05 needs 2, so digits 4 gives 2 and digits 1 gives 1.
    /// </summary>
    static int GetDynamicPrecision(double step, int digits, GH_SliderAccuracy accuracy)
    {
      // For integer intervals, always use 0 decimals
      if (accuracy == GH_SliderAccuracy.Odd || accuracy == GH_SliderAccuracy.Even)
        return 0;

      // Adjust precision based on step size to avoid unnecessary decimals
      int stepPrecision;
      
      if (step >= 1.0)
        stepPrecision = 0;
      else if (step >= 0.1)
        stepPrecision = 1;
      else if (step >= 0.01)
        stepPrecision = 2;
      else if (step >= 0.001)
        stepPrecision = 3;
      else if (step >= 0.0001)
        stepPrecision = 4;
      else if (step >= 0.00001)
        stepPrecision = 5;
      else
        stepPrecision = 6;

      // Use the smaller of the specified digits or what's needed for this step size
      return Math.Min(digits, stepPrecision);
    }

    /// <summary>
    /// Clamps start and end into the curve's domain, made increasing, then trims a duplicate so the
    /// input curve is not modified; a null or invalid curve returns null.
    /// </summary>
    public static Curve CreateSubCurveFromDomain(Curve curve, double start, double end)
    {
      if (curve == null || !curve.IsValid)
        return null;

      var normDomain = curve.Domain;
      normDomain.MakeIncreasing();

      if (start < normDomain.Min)
        start = normDomain.Min;

      if (end > normDomain.Max)
        end = normDomain.Max;

      return curve.DuplicateCurve().Trim(start, end);
    }

    /// <summary>
    /// Holds one viewport's scale geometry as built by GetWidgetParts. The constructor takes major
    /// ticks before minor ticks.
    /// </summary>
    public class CurveWidgetParts
    {
      public Curve DragCurve;
      public List<Line> MinorTicks;
      public List<Line> MajorTicks;
      public List<TextEntity> Labels;

      public CurveWidgetParts(Curve dragCurve, List<Line> majorTicks, List<Line> minorTicks, List<TextEntity> labels)
      {
        DragCurve = dragCurve;
        MajorTicks = majorTicks;
        MinorTicks = minorTicks;
        Labels = labels;
      }
    }
  }
}
