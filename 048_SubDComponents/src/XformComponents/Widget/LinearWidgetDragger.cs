/*
 * Lets a Grasshopper component's scalar be edited by dragging a point along an input line in Rhino
 * viewports. LinearWidgetComponent stores the line from its input and outputs the line parameter,
 * signed distance and point. LinearWidgetUiObject rebuilds LinearWidgetDisplayParts from the
 * component's current state on every draw and mouse move, so nothing is cached between frames. On
 * a left click over the drag point it runs a LinearWidgetDragger, a GetPoint constrained to the
 * line, which writes a new parameter on each mouse move.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino.UI;

namespace XformComponents.Widget
{
  class LinearWidgetDragger : GetPoint
  {
    LinearWidgetUiObject uiObject;
    /// <summary>
    /// startParam is the component parameter when the drag began, and clickParam is the drag-line
    /// parameter under the click. Their difference keeps the grab offset, so the widget does not
    /// jump to the cursor.
    /// </summary>
    double startParam;
    double clickParam;

    public LinearWidgetDragger(LinearWidgetUiObject uiObject, double clickParam)
    {
      this.uiObject = uiObject;
      this.clickParam = clickParam;
      startParam = uiObject.Component.Parameter;

      // The constraint line passes through the clicked point along the unit drag direction, so
      // picked points move along the drag line's direction.
      var tangent = this.uiObject.LinearWidgetComponent.DragLine.Direction;
      tangent.Unitize();
      var pt = this.uiObject.LinearWidgetComponent.DragLine.PointAt(clickParam);
      var line = new Line(pt, pt + tangent);
      Constrain( line );
    }

    public Result Drag()
    {
      uiObject.Dragging = true;
      // Passing true picks on mouse up, so OnMouseMove keeps updating the parameter while the
      // button is held. The Dragging flag is cleared afterwards so DrawColor returns to normal.
      var res = Get(true);
      uiObject.Dragging = false;

      // Cancel and any other non-point result map to the command result; only a picked point
      // counts as success.
      if (res != Rhino.Input.GetResult.Point) return CommandResult();
      else return Rhino.Commands.Result.Success;
    }

    protected override void OnMouseMove(GetPointMouseEventArgs e)
    {
      // The cursor is projected onto the drag line and shifted by the grab offset. For example,
      // with start 0.5, click at 0.3 and cursor at 0.6, the parameter becomes 0.8. No clamping
      // happens here.
      var t = uiObject.LinearWidgetComponent.DragLine.ClosestParameter(e.Point);

      uiObject.Component.Parameter = startParam + t - clickParam;
      base.OnMouseMove(e);
    }
  }



  /// <summary>
  /// Per-viewport drawing pieces of the linear widget: the screen-space drag line, drag-point
  /// circles and integer hash marks. They are built by GetDisplayParts and drawn by Draw.
  /// </summary>
  class LinearWidgetDisplayParts
  {
    /// <summary>
    /// Radii are in pixels. They are converted to world size by dividing by the viewport's
    /// pixels-per-unit scale at the drag point.
    /// </summary>
    const double OuterCircleScreenRadius = 6;
    const double InnerCirlceScreenRadius = 3;
    public System.Drawing.Point ScreenLineStart = System.Drawing.Point.Empty;
    public System.Drawing.Point ScreenLineEnd = System.Drawing.Point.Empty;
    public Point3d WorldDragPoint = Point3d.Unset;
    public System.Drawing.Point ScreenDragPoint = System.Drawing.Point.Empty;
    public Polyline OuterDragCircle;
    public Polyline InnerDragCircle;
    public ScreenSpaceLine[] HashMarks;


    private LinearWidgetDisplayParts()
    {

    }

    public void Draw(Rhino.Display.DrawEventArgs args, System.Drawing.Color drawColor)
    {
      args.Display.Draw2dLine(ScreenLineStart, ScreenLineEnd, drawColor, 1f);
      args.Display.DrawPolygon(OuterDragCircle, System.Drawing.Color.Black, true);
      args.Display.DrawPolygon(InnerDragCircle, System.Drawing.Color.White, true);
      foreach (var s in HashMarks)
      {
        args.Display.Draw2dLine(s.Start, s.End, drawColor, 1f);
      }
    }

    public static LinearWidgetDisplayParts GetDisplayParts(LinearWidgetComponent component, RhinoViewport viewport, bool generateDisplayPlines = true)
    {
      var interval = component.ParameterInterval;
      var dragLine = component.DragLine;
      var direction = dragLine.Direction;
      // A zero-length drag line cannot be unitized, so null is returned and callers draw nothing.
      if (!direction.Unitize()) return null;


      // ends of the draglines in screen coordinates
      var start = dragLine.PointAt(interval.Min).ToScreenPoint(viewport);
      var end = dragLine.PointAt(interval.Max).ToScreenPoint(viewport);

      // position of the widget in 3d world and screen ccordinated
      var worldDragPoint = dragLine.PointAt(component.Parameter);
      var screenDragPoint = worldDragPoint.ToScreenPoint(viewport);

      // calculate the up and direction of the viewport camera so we can make right angles
      var viewUp = viewport.CameraUp;
      if (!viewUp.Unitize()) return null;
      var viewDir = viewport.CameraDirection;
      if (!viewDir.Unitize()) return null;
      // This plane faces the camera, so circles built on it appear round on screen.
      var dragPointPlane = new Plane(worldDragPoint, -viewDir);

      Polyline outPline = null;
      Polyline inPline = null;
      // Hit-testing callers pass false because they only need WorldDragPoint, which skips building
      // the circles.
      if (generateDisplayPlines)
      {
        double screenScale;
        if (!viewport.GetWorldToScreenScale(worldDragPoint, out screenScale)) return null;

        // Example: at 2 pixels per unit, the outer radius is 6 / 2 = 3 world units.
        var outCircleSize = OuterCircleScreenRadius / screenScale;
        var inCircleSize = InnerCirlceScreenRadius / screenScale;
        var outCir = new Circle(dragPointPlane, outCircleSize);
        var inCir = new Circle(dragPointPlane, inCircleSize);
        var outCurve = outCir.ToNurbsCurve();
        var inCurve = inCir.ToNurbsCurve();
        if (outCurve is null || inCurve is null) return null;
        outPline = outCurve.MeshCurveForDisplay();
        inPline = inCurve.MeshCurveForDisplay();
        if (outPline is null || inPline is null) return null;
      }

      var hashMarks = new List<ScreenSpaceLine>();
      // Hash marks appear only in integer mode (zero digits), one at each whole-number line
      // parameter inside the interval. Because PointAt is a line parameter, the marks fall at
      // whole multiples of the line's length from its start.
      if (component.SliderDigits == 0)
      {
        // Min is truncated and Max is rounded, and IncludesParameter then drops out-of-range
        // values. Example: interval -0.5 to 3.6 loops 0 to 4 and keeps marks 0 through 3.
        var start_Index = (int)component.ParameterInterval.Min;
        var end_Index = (int)Math.Round( component.ParameterInterval.Max, 0 );
        for (int index = start_Index; index <= end_Index; ++index)
        {
          var number = (double)index;
          if (component.ParameterInterval.IncludesParameter(number))
          {
            var worldPointAtNumber = dragLine.PointAt(number);
            double screenScale;
            if (viewport.GetWorldToScreenScale(worldPointAtNumber, out screenScale))
            {
              var horzAxis = Vector3d.CrossProduct(dragPointPlane.Normal, direction);
              if (horzAxis.Unitize())
              {
                if ((horzAxis * viewUp) < 0)
                {
                  horzAxis.Reverse();
                }
                // pad the hash marks so they don't end inside the slider circles
                double circleOffset = OuterCircleScreenRadius / screenScale;
                Point3d worldPointAtNumberWithPadding = worldPointAtNumber + horzAxis * circleOffset;

                hashMarks.Add(new ScreenSpaceLine()
                {
                  Start = worldPointAtNumber.ToScreenPoint(viewport),
                  End = worldPointAtNumberWithPadding.ToScreenPoint(viewport)
                });
              }
            }
          }
        }
      }

      var retVal = new LinearWidgetDisplayParts()
      {
        ScreenLineStart = start,
        ScreenLineEnd = end,
        WorldDragPoint = worldDragPoint,
        ScreenDragPoint = screenDragPoint,
        OuterDragCircle = outPline,
        InnerDragCircle = inPline,
        HashMarks = hashMarks.ToArray()
      };

      return retVal;
    }

  }

  /// <summary>
  /// Viewport control for a LinearWidgetComponent. It draws the widget and starts drags when the
  /// drag point is clicked.
  /// </summary>
  class LinearWidgetUiObject : ComponentUiObject
  {
    public LinearWidgetComponent LinearWidgetComponent { get { return Component as LinearWidgetComponent; } }

    public LinearWidgetUiObject(LinearWidgetComponent component) : base( component )
    {

    }


    protected override void OnDraw(Rhino.Display.DrawEventArgs args)
    {
      var displayParts = LinearWidgetDisplayParts.GetDisplayParts( LinearWidgetComponent, args.Viewport );
      if ( !(displayParts is null))
      {
        displayParts.Draw(args, DrawColor);
      }

      base.OnDraw(args);
    }


    protected override void OnMouseDown(MouseState args)
    {
      double u, v;
      // A drag starts only when hovering with the left button and the drag line meets the mouse's
      // frustum line. u is the drag-line parameter at that closest point.
      if (this.MouseOver && args.Button == MouseButton.Left && Intersection.LineLine(LinearWidgetComponent.DragLine, args.FrustumLine, out u, out v))
      {
        // drag the point
        var dragger = new LinearWidgetDragger(this, u);
        var res = dragger.Drag();
        // A successful drag consumes the click. Otherwise the event goes to the base handler.
        if (res == Result.Success)
          return;
      }

      base.OnMouseDown(args);
    }


    protected override void OnMouseMove(MouseState args)
    {
      // Hover is tested against the drag point only, rebuilding display parts without circles for
      // the active viewport.
      var displayPart = LinearWidgetDisplayParts.GetDisplayParts(LinearWidgetComponent, args.View.ActiveViewport, false);

      if (displayPart != null)
      {
        MouseOver = args.IsMouseOver(displayPart.WorldDragPoint);
      }
    }
  }


  public class LinearWidgetComponent : ScalarWidgetComponent
  {
    /// <summary>
    /// Unset until SolveInstance receives a line. While unset, CanEnableUserInterfaceObject keeps
    /// the viewport widget disabled.
    /// </summary>
    Line dragLine = Line.Unset;
    LinearWidgetUiObject widgetUiObject;

    public LinearWidgetComponent() :
      base(0.5,
          new Rhino.Geometry.Interval(0, 1),
        "LinearWidget",
        "LWidget",
        "Creates a linear widget",
        "Transform",
        "Widget"
        )
    {
      widgetUiObject = new LinearWidgetUiObject(this);
    }


    public Line DragLine
    {
      get { return this.dragLine; }
      set
      {
        this.dragLine = value;
        // Every assignment re-evaluates whether the widget is enabled, so an unset line turns it
        // off.
        EnableDisableUserInterfaceObject();
      }
    }


    protected override bool CanEnableUserInterfaceObject()
    {
      return dragLine != Line.Unset;
    }

    protected override Rhino.UI.UserInterfaceControl ComponentUserInterfaceObject()
    {
      return widgetUiObject;
    }

    protected override void RegisterInputParams(GH_InputParamManager inputParamManager)
    {
      inputParamManager.AddLineParameter("Line", "L", "The line being dragged on", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager outputParamManager)
    {
      outputParamManager.AddNumberParameter("Line Parameter", "LP", "The parameter of the line that's been dragged to", GH_ParamAccess.item);
      outputParamManager.AddNumberParameter("Distance", "D", "The signed distance dragged", GH_ParamAccess.item);
      outputParamManager.AddPointParameter("Point", "P", "The point dragged to", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Line line = Line.Unset;

      // If no line is available, line stays Unset and the widget is disabled through DragLine.
      DA.GetData(0, ref line);

      this.DragLine = line;

      DA.SetData(0, Parameter);

      // The distance is taken from the line's start and its sign comes from the parameter.
      // Example: for a line of length 10 and parameter -0.25, D is -2.5.
      var dragPoint = DragLine.PointAt(Parameter);
      var distance = dragPoint.DistanceTo(DragLine.From);
      if (Parameter < 0)
      {
        distance = -distance;
      }

      DA.SetData(1, distance);
      DA.SetData(2, dragPoint);
    }

    protected override System.Drawing.Bitmap Icon
    {
      get
      {
        return null;
      }
    }

    public override Guid ComponentGuid
    {
      get { return new Guid("461601EA-5330-4938-9152-B0D77116DCE4"); }
    }

    /// <summary>
    /// Empty preview overrides mean the component draws no preview geometry of its own; only the
    /// widget is shown.
    /// </summary>
    public override void DrawViewportWires(IGH_PreviewArgs args)
    {
    }

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
    }
  }

}
