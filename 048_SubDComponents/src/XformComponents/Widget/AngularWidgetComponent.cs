/*
 * Builds one arc per solve iteration from a plane, radius and angle domain, and gives each
 * iteration index its own drag arc, start angle, relative interval, number slider and angular
 * grip. SolveInstance validates inputs, builds the arc, records its relative interval and start
 * angle, then reads the grip's parameter back as the Angle, Distance and Point outputs.
 * AfterSolveInstance then prunes stale indices and pushes intervals and parameters to the sliders.
 * Angles are kept in radians internally and converted through AngleMode, which the context menu
 * sets and which is persisted with the start angles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Runtime;

using GH_IO.Serialization;

namespace XformComponents.Widget
{
  public class AngularWidgetComponent : ScalarWidgetComponent
  {
    public AngularWidgetComponent()
      : base( "Angular Widget",
          "AWidget",
          "Create an angular slider widget along an arc",
          "Transform",
          "Widget" )
    {
      
    }

    #region Privizam elements
    /// <summary>
    /// The expanded bounding box containing the dragArc. 
    /// </summary>
    /// <param name="vp"></param>
    /// <param name="dpiscale"></param>
    /// <returns></returns>
    public override BoundingBox GetBoundingBox(RhinoViewport vp, double dpiscale)
    {
      // The box starts empty, so with no valid arcs the result stays BoundingBox.Empty; it is the
      // plain union of the arcs' boxes.
      var box = BoundingBox.Empty;
      for (int i = 0; i < DragArcCount; i++)
      {
        // An index with no stored arc yields Arc.Unset here, which the IsValid check skips.
        var arc = GetDragArc(i);
        if (arc.IsValid)
        {
          box.Union(arc.BoundingBox());
        }
      }

      return box;
    }

    /// <summary>
    /// The StartAngles.
    /// </summary>
    private Dictionary<int, double> m_startAngles = new Dictionary<int, double>();
    public Dictionary<int, double> StartAngles
    {
      get
      {
        // Returns the live dictionary, so callers that change it change this component's start
        // angles.
        return m_startAngles;
      }
    }

    /// <summary>
    /// The value of the start angle.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public double GetStartAngleValue(int index)
    {
      // A missing index reads as a start angle of 0.0, the same as GetStartAngle.
      if (!m_startAngles.ContainsKey(index))
      {
        return 0.0;
      }

      return m_startAngles[index];
    }

    #region Angle Modes
    /// <summary>
    /// Used by ToRadians and FromRadians for slider ranges, the Domain input and the Angle output;
    /// holds the enum default until ReadData or the menu sets it.
    /// </summary>
    private DimensionStyle.AngleDisplayFormat m_angleMode;
    public DimensionStyle.AngleDisplayFormat AngleMode
    {
      get { return m_angleMode; }
      set
      {
        // Views are redrawn only when the mode actually changes.
        if (m_angleMode != value)
        {
          m_angleMode = value;

          RhinoDoc.ActiveDoc.Views.Redraw();
        }
      }
    }
    #endregion

    #region Grip
    /// <summary>
    /// The GetGrip.
    /// </summary>
    /// <param name="index"></param>
    private new AngularPointGrip GetGrip(int index)
    {
      // Hides the base lookup and yields null when no grip is stored or the stored one is not an
      // AngularPointGrip.
      return base.GetGrip(index) as AngularPointGrip;
    }

    /// <summary>
    /// The SetGrip.
    /// </summary>
    /// <param name="index"></param>
    public void SetGrip(int index)
    {
      // The slider and grip are created only once per index; later range and value changes reach
      // the slider through SetSliderValues in AfterSolveInstance.
      if (base.GetGrip(index) == null)
      {
        var numSlider = new GH_NumberSlider();
        numSlider.NickName = GetSliderName(index);
        numSlider.Name = GetSliderName(index);
        numSlider.Slider.DecimalPlaces = GetDigits(index);
        numSlider.Slider.Type = GetAccuracy(index);
        // Intervals are stored in radians, so the slider shows display units: an interval of 0..π
        // becomes 0..180 in DecimalDegrees.
        numSlider.Slider.Minimum = (decimal)FromRadians(GetInterval(index).Min);
        numSlider.Slider.Maximum = (decimal)FromRadians(GetInterval(index).Max);
        numSlider.Slider.Value = (decimal)FromRadians(GetParameter(index));
        numSlider.Slider.Font = GH_FontServer.StandardAdjusted;
        numSlider.Slider.DrawControlBorder = false;
        numSlider.Slider.DrawControlShadows = false;
        numSlider.Slider.DrawControlBackground = false;
        numSlider.Slider.TickCount = 11;
        numSlider.Slider.TickFrequency = 5;
        numSlider.Slider.RailDarkColour = Color.FromArgb(30, Color.Black);
        numSlider.Slider.TickDisplay = GH_SliderTickDisplay.Labels;
        numSlider.Slider.RailDisplay = GH_SliderRailDisplay.Underlined;
        numSlider.Slider.Padding = new Padding(6, 2, 6, 1);
        numSlider.Slider.GripDisplay = GH_SliderGripDisplay.Triangle;

        SetSlider(index, numSlider, null);

        // The closures capture index, so the grip always reads and writes this index's parameter
        // in radians.
        var grip = new AngularPointGrip(this, index, () => GetParameter(index), (v) =>
        {
          SetParameter(index, v, false);
        }, GetOverrideColor(index));
        if (grip == null) return;

        // Passing the slider's decimal places keeps the grip's display precision matched to the
        // slider.
        grip.SetupGrip(numSlider.Slider.DecimalPlaces);

        SetGrip(index, grip);
      }
    }
    #endregion
    #endregion

    /// <summary>
    /// Both degree formats convert as plain degrees and 200 grads equal π, so 100 grads give π/2;
    /// any other mode passes the value through as radians.
    /// </summary>
    public double ToRadians(double angle)
    {
      switch (AngleMode)
      {
        case DimensionStyle.AngleDisplayFormat.DecimalDegrees:
          return RhinoMath.ToRadians(angle);
        case DimensionStyle.AngleDisplayFormat.DegMinSec:
          return RhinoMath.ToRadians(angle);

        case DimensionStyle.AngleDisplayFormat.Grads:
          return angle * Math.PI / 200;

        default:
          return angle;
      }
    }

    /// <summary>
    /// Inverse of ToRadians: π/2 gives 90 in either degree format and 100 in Grads.
    /// </summary>
    public double FromRadians(double angle)
    {
      switch (AngleMode)
      {
        case DimensionStyle.AngleDisplayFormat.DecimalDegrees:
          return RhinoMath.ToDegrees(angle);
        case DimensionStyle.AngleDisplayFormat.DegMinSec:
          return RhinoMath.ToDegrees(angle);

        case DimensionStyle.AngleDisplayFormat.Grads:
          return angle * 200 / Math.PI;

        default:
          return angle;
      }
    }

    /// <summary>
    /// The DragArcs.
    /// </summary>
    private Dictionary<int, Arc> dragArc = new Dictionary<int, Arc>();
    /// <summary>
    /// Returns Arc.Unset for an index that has no stored arc.
    /// </summary>
    public Arc GetDragArc(int index)
    {
      if (!dragArc.ContainsKey(index))
      {
        return Arc.Unset;
      }

      return dragArc[index];
    }

    public int DragArcCount
    {
      // Counts stored keys, which ClearDragArcs treats as indices 0..Count-1.
      get { return dragArc.Count; }
    }

    private bool IsArcEqual(Arc a1, Arc a2)
    {
      // Comparisons are exact, so any tiny change counts as a new arc, and an invalid arc never
      // equals anything, so it is always replaced.
      if (!a1.IsValid || !a2.IsValid)
      {
        return false;
      }

      if (!a1.Plane.Equals(a2.Plane))
      {
        return false;
      }

      if (a1.Center != a2.Center)
      {
        return false;
      }

      if (a1.Radius != a2.Radius)
      {
        return false;
      }

      if (a1.StartAngle != a2.StartAngle)
      {
        return false;
      }

      if (a1.EndAngle != a2.EndAngle)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// The SetDragArc.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="arc"></param>
    public void SetDragArc(int index, Arc arc)
    {
      // An unset arc leaves any previously stored arc in place.
      if (arc == Arc.Unset)
      {
        return;
      }

      // Work happens only for a new or changed arc, so an unchanged re-solve keeps the grip's
      // cached parts.
      if (!dragArc.ContainsKey(index) || !IsArcEqual(arc, dragArc[index]))
      {
        dragArc[index] = arc;
        m_startAngles[index] = arc.StartAngle;
        SetGrip(index);
        // Runs after the arc is stored because CanEnableUserInterfaceObject reads dragArc.
        EnableDisableUserInterfaceObject();
        var grip = GetGrip(index);
        if (grip != null)
        {
          // Clearing the cache makes the grip rebuild its parts for the new arc.
          grip.ClearPartsCache();
        }
      }
    }

    /// <summary>
    /// The start angle.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public double GetStartAngle(int index)
    {
      // Same lookup as GetStartAngleValue, with 0.0 for a missing index.
      if (!m_startAngles.ContainsKey(index))
      {
        return 0.0;
      }

      return m_startAngles[index];
    }

    public void ClearDragArcs()
    {
      // Walks down from the highest index to ValueCount, dropping arcs and start angles left by
      // earlier solves with more items: with 5 stored and ValueCount 3, indices 4 and 3 are
      // removed.
      for (int i = dragArc.Count - 1; i >= ValueCount; i--)
      {
        dragArc.Remove(i);
        m_startAngles.Remove(i);
      }

      ClearWidgetData();
    }

    #region UI Methods
    /// <summary>
    /// Gets whether the UI can be shown.
    /// </summary>
    /// <returns></returns>
    protected override bool CanEnableUserInterfaceObject()
    {
      // An empty dictionary gives false, so the UI stays disabled until an arc is stored.
      return dragArc.Values.Any(x => x != Arc.Unset);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Sets the normalized interval.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="startAngle"></param>
    /// <param name="endAngle"></param>
    public void SetRelativeInterval(int index, double startAngle, double endAngle)
    {
      // The interval is relative to the start angle: start π/4 and end 3π/4 store 0..π/2 plus a
      // start angle of π/4.
      var interval = new Interval(0, endAngle - startAngle);
      SetInterval(index, interval);

      m_startAngles[index] = startAngle;
    }

    public override Interval GetInterval(int index)
    {
      if (!Intervals.ContainsKey(index))
      {
        // Without a stored interval the default span is 0..π, that is 180 degrees.
        var angle = RhinoMath.ToRadians(180);
        
        return new Interval(0, angle);
      }

      return Intervals[index];
    }

    #endregion

    #region Inputs/Outputs
    protected override void RegisterInputParams(GH_InputParamManager inputParamManager)
    {
      // SolveInstance reads these inputs by position 0..4; Radius has no default and is not
      // optional.
      inputParamManager.AddPlaneParameter("Plane", "P", "Base plane of arc", GH_ParamAccess.item, Plane.WorldXY);
      inputParamManager.AddNumberParameter("Radius", "R", "Radius of arc", GH_ParamAccess.item);
      inputParamManager.AddIntervalParameter("Domain", "D", "Angle domain in radians", GH_ParamAccess.item);
      inputParamManager[2].Optional = true;
      inputParamManager.AddNumberParameter("Size", "S", "A scale factor which effects the size of the widget elements in the viewport", GH_ParamAccess.item, 1.0);
      inputParamManager[3].Optional = true;
      inputParamManager.AddColourParameter("Color", "C", "The color override. If left empty, the default color will be used.", GH_ParamAccess.item);
      inputParamManager[4].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager outputParamManager)
    {
      outputParamManager.AddNumberParameter("Angle", "A", "The dragged angle of rotation relative to the arc's start point", GH_ParamAccess.item);
      outputParamManager.AddNumberParameter("Distance", "D", "The signed distance of the dragged location from the start point", GH_ParamAccess.item);
      var param = new Param_Point();
      param.Hidden = true;
      outputParamManager.AddParameter(param, "Point", "Pt", "The point dragged to on the curve", GH_ParamAccess.item);
    }
    #endregion

    #region Solve
    /// <summary>
    /// Runs once after all iterations, so pruning uses the final value count before the sliders are
    /// updated.
    /// </summary>
    protected override void AfterSolveInstance()
    {
      // Prune the Arcs to match the new count of input arcs
      ClearDragArcs();

      // Update slider values
      SetSliderValues(Intervals.Values, Parameters);

      base.AfterSolveInstance();
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // The message shows the current unit name even when solving stops early.
      Message = GetAngleDisplayModeName(AngleMode);
      // With all five inputs empty there is nothing to build, so solving stops early.
      if (Params.Input[0].DataType == GH_ParamData.@void &&
          Params.Input[1].DataType == GH_ParamData.@void &&
          Params.Input[2].DataType == GH_ParamData.@void &&
          Params.Input[3].DataType == GH_ParamData.@void &&
          Params.Input[4].DataType == GH_ParamData.@void)
      {
        return;
      }

      Plane arcPlane = Plane.Unset;
      DA.GetData(0, ref arcPlane);

      double? arcRadius = default;
      DA.GetData(1, ref arcRadius);

      var dragInterval = default(Interval?);
      DA.GetData(2, ref dragInterval);

      double? uiAdjustFactor = default;
      DA.GetData(3, ref uiAdjustFactor);

      Color? overrideColor = default;
      DA.GetData(4, ref overrideColor);

      if (!arcPlane.IsValid)
      {
        return;
      }

      if (!RhinoMath.IsValidDouble(arcRadius.Value))
      {
        return;
      }

      // Radii within SqrtEpsilon of zero would give a degenerate arc, so they are rejected with an
      // error.
      if (Math.Abs(arcRadius.Value) <= RhinoMath.SqrtEpsilon)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The widget radius must not equal zero");
        return;
      }

      // RunCount - 1 is the current iteration index; without a Domain input the interval stored in
      // the previous solve is reused, or 0..π on the first.
      var interval = GetInterval(RunCount - 1);

      if (dragInterval.HasValue)
      {
        // Domain values are read in the current angle mode, so 0..90 in DecimalDegrees becomes
        // 0..π/2.
        var min = ToRadians(dragInterval.Value.Min);
        var max = ToRadians(dragInterval.Value.Max);
        interval = new Interval(min, max);
      }

      if (!interval.IsValid)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The angle domain is not valid.");
        return;
      }

      // A zero-length domain would leave nothing to drag along, so it is rejected.
      if (Math.Abs(interval.Length) <= RhinoMath.SqrtEpsilon)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The range of the angle domain must be non-zero");
        return;
      }

      double sa = interval.Min;
      double ea = interval.Max;

      Arc dragarc = Arc.Unset;


      if (arcRadius >= 0.0)
      {
        // A non-negative radius builds the arc directly on the plane's circle over the angle
        // domain sa..ea.
        dragarc = new Arc(new Circle(arcPlane, Math.Abs(arcRadius.Value)), new Interval(sa, ea));
      }
      else
      {
        // to make it compatable with the "Arc SED" component
        dragarc = new Arc(arcPlane, arcRadius.Value, 1);
        // For a negative radius the arc is rebuilt from start point, start tangent and end point,
        // so its own start and end angles can differ from sa and ea.
        dragarc.AngleDomain = new Interval(sa, ea);
        var s = dragarc.StartPoint;
        var e = dragarc.EndPoint;
        var td = dragarc.TangentAt(dragarc.StartAngle);
        if (ea < sa)
          td.Reverse();
        dragarc = new Arc(s, td, e);
      }

      // Reads the angles from the built arc rather than sa and ea so that the negative-radius case
      // stores the arc's actual span.
      SetRelativeInterval(RunCount - 1, dragarc.StartAngle, dragarc.EndAngle);

      SetDragArc(RunCount - 1, dragarc);

      if (overrideColor.HasValue)
      {
        SetOverrideColor(RunCount - 1, overrideColor.Value);
      }

      // f1 is the grip parameter in radians, measured from the arc's start angle.
      var f1 = GetParameter(RunCount - 1);

      int digits = GetDigits(RunCount - 1);

      // The output uses the slider's precision: f1 = π/4 with 2 digits in degrees gives 45.
      double scaledValue = FromRadians(f1);
      DA.SetData(0, Math.Round(scaledValue, digits));

      // A Size input overrides the stored factor; without it the previous factor is kept.
      var ui_adjust = GetUiAdjustFactor(RunCount - 1);
      if (uiAdjustFactor.HasValue)
      {
        ui_adjust = uiAdjustFactor.Value;
      }
      SetUiAdjustFactor(RunCount - 1, ui_adjust);
      var grip = GetGrip(RunCount - 1);
      if (grip != null)
      {
        grip.UpdateGripLocation();
        // Sizes scale with the factor but have a floor: a factor of 0.3 gives 1.5, raised to a
        // radius of 2.5, and a stroke of 0.9, raised to 1.5.
        grip.GripRadius = (float)Math.Max((5.0 * ui_adjust), 2.5);
        grip.GripStrokeWidth = (float)Math.Max((3.0 * ui_adjust), 1.5);

        // The absolute angle is start plus relative; ClosestParameter maps the point back into the
        // arc's domain before the arc length is measured.
        var angle = GetStartAngle(RunCount - 1) + f1;

        var cp = dragarc.PointAt(angle);

        var p = dragarc.ClosestParameter(cp);

        var radianDistance = p - dragarc.StartAngle;

        // Arc length is radius times the radian span: radius 2 and a span of π/2 give π.
        var distance = dragarc.Radius * radianDistance;

        if (f1 < 0)
          distance = -distance;

        // Distance and Point are set only when a grip exists.
        DA.SetData(1, distance);
        DA.SetData(2, cp);
      }
    }
    #endregion

    #region Component Properties
    protected override Bitmap Icon
    {
      get
      {
        return Properties.Resources.Widget_Rotation_24x24;
      }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("7682105f-020c-46fc-ae6f-c09e5a4544a0"); }
    }
    #endregion

    #region Read Write
    public override bool WriteData(GH_IWriter writer)
    {
      writer.SetInt32("Angle Mode", (int)m_angleMode);

      writer.SetInt32("Start Angles Count", m_startAngles.Count());
      for (int i = 0; i < m_startAngles.Count(); i++)
      {
        // Start angles are written in enumeration order, and ReadData restores them under keys
        // 0..count-1.
        writer.SetDouble("Start Angle " + i, m_startAngles.ElementAt(i).Value);
      }

      return base.WriteData(writer);
    }

    public override bool ReadData(GH_IReader reader, bool merge)
    {
      int count = 0;
      if (reader.TryGetInt32("Start Angles Count", ref count))
      {
        m_startAngles = new Dictionary<int, double>();
        for (int i = 0; i < count; i++)
        {
          m_startAngles[i] = reader.GetDouble("Start Angle " + i);
        }
      }
      else
      {
        // Without the count the rest is not read, including the base data.
        return false;
      }

      var angle_mode = new int();
      angle_mode = 0;
      if (reader.TryGetInt32("Angle Mode", ref angle_mode))
      {
        // The stored integer is cast through byte back to the enum.
        m_angleMode = (DimensionStyle.AngleDisplayFormat)((byte)angle_mode);
      }
      else
      {
        // Data without an angle mode falls back to DecimalDegrees.
        m_angleMode = DimensionStyle.AngleDisplayFormat.DecimalDegrees;
      }

      return base.ReadData(reader, merge);
    }
    #endregion

    #region Menu Support
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);

      var angleModeMenu = new ToolStripMenuItem("Angle Mode");

      // One item is added for each enum value; clicking one sets the mode, moves the check mark by
      // matching text, and re-solves so the outputs and Message use the new unit.
      foreach (DimensionStyle.AngleDisplayFormat mode in Enum.GetValues(typeof(DimensionStyle.AngleDisplayFormat)))
      {
        string displayName = GetAngleDisplayModeName(mode);

        var item = new ToolStripMenuItem(displayName) { Checked = AngleMode == mode };
        item.Click += (s, e) =>
        {
          AngleMode = mode;
          foreach (ToolStripMenuItem other in angleModeMenu.DropDownItems)
            other.Checked = other.Text == displayName;
          ExpireSolution(true);
        };
        angleModeMenu.DropDownItems.Add(item);
      }

      menu.Items.Add(angleModeMenu);
    }

    private static string GetAngleDisplayModeName(DimensionStyle.AngleDisplayFormat mode)
    {
      // Values without a custom label fall back to the enum name.
      switch (mode)
      {
        case DimensionStyle.AngleDisplayFormat.DegMinSec:
          return "Deg Min Sec";
        case DimensionStyle.AngleDisplayFormat.DecimalDegrees:
          return "Degrees";
        case DimensionStyle.AngleDisplayFormat.Grads:
          return "Gradians";
        default:
          return mode.ToString();
      }
    }
    #endregion
  }
}
