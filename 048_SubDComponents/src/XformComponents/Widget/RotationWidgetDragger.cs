/*
 * Edits an angle by dragging around a circle lying in a plane given to a Grasshopper component.
 * RotationWidgetComponent takes the plane and outputs the angle. RotationWidgetUiObject rebuilds
 * RotationWidgetDisplayParts on each draw and mouse event: a circle of fixed screen size, a radius
 * line to the current angle, and hash marks. On a left click over the circle it starts a
 * RotationWidgetDragger constrained to that circle. The dragger adds the change between successive
 * mouse positions to the parameter rather than setting the angle directly, so crossing the zero
 * seam is handled.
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
using Rhino.Input.Custom;
using Rhino.UI;

namespace XformComponents.Widget
{
  class RotationWidgetDragger : GetPoint
  {
    RotationWidgetUiObject uiObject;
    double lastParam; // last parameter on the arc curve

    public RotationWidgetDragger(RotationWidgetUiObject uiObject, ArcCurve curve, double clickParam)
    {
      this.uiObject = uiObject;
      this.lastParam = clickParam;

      // Picked points stay on the circle; picking off the curve is disallowed.
      Constrain(curve, false);
    }

    public Result Drag()
    {
      uiObject.Dragging = true;
      var res = Get(true);
      uiObject.Dragging = false;

      if (res != Rhino.Input.GetResult.Point) return CommandResult();
      else return Rhino.Commands.Result.Success;
    }

    /// <summary>
    /// The thresholds treat a move from the last quarter turn to the first, or the reverse, as
    /// crossing zero. Example: last 6.1, current 0.2 gives 2π − 6.1 + 0.2 ≈ 0.383. Last 0.2,
    /// current 6.1 gives about −0.383.
    /// </summary>
    void DoDelta(Curve curve, double currentT)
    {
      double delta = 0;
      // are we crossing over 0
      if (lastParam > (Math.PI * 1.5 ) && currentT < (Math.PI * 0.5))
      {
        // we're rotating clockwise
        delta += Math.PI * 2 - lastParam;
        delta += currentT;
      }
      else if (lastParam < (Math.PI * 0.5) && currentT > (Math.PI * 1.5))
      {
        // rotating anit-clockwise
        delta -= lastParam;
        delta -= Math.PI * 2 - currentT;
      }
      else
      {
        // nothing is crossing over
        delta += currentT - lastParam;
      }

      uiObject.Component.Parameter += delta;
      // Storing the current parameter makes each mouse move add only its own step.
      lastParam = currentT;
    }

    protected override void OnMouseMove(GetPointMouseEventArgs e)
    {
      // PointOnCurve returns null when the point is not on the constraint curve; the parameter is
      // then left unchanged.
      var curve = PointOnCurve(out double currentT);
      if (curve is object)
      {
        DoDelta(curve, currentT);
      }

      base.OnMouseMove(e);

    }
  }


  class RotationWidgetDisplayParts
  {
    /// <summary>
    /// Radius in pixels, converted to world units at the plane origin so the circle keeps a
    /// constant on-screen size.
    /// </summary>
    const double ArcScreenRadius = 75.0;

    public ArcCurve Arc;
    public Polyline ArcPolyline;
    public System.Drawing.Point RotationLineFrom = System.Drawing.Point.Empty;
    public System.Drawing.Point RotationLineTo = System.Drawing.Point.Empty;

    public ScreenSpaceLine[] HashMarks;

    private RotationWidgetDisplayParts()
    {
    }

    /// <summary>
    /// Each segment is projected to screen points and drawn in 2D, giving one-pixel lines
    /// regardless of depth.
    /// </summary>
    static void DrawScreenSpacePline(Rhino.Display.DrawEventArgs args, Polyline pline, Color drawColor, int thickness)
    {
      for (int i = 0; i < pline.SegmentCount; ++i)
      {
        var s = pline.SegmentAt(i);
        var sa = s.From.ToScreenPoint(args.Viewport);
        var sb = s.To.ToScreenPoint(args.Viewport);
        args.Display.Draw2dLine(sa, sb, drawColor, 1f);
      }
    }

    public void Draw(Rhino.Display.DrawEventArgs args, System.Drawing.Color drawColor)
    {

      DrawScreenSpacePline(args, ArcPolyline, drawColor, 1);
      args.Display.Draw2dLine(RotationLineFrom, RotationLineTo, drawColor, 1f);
      foreach (var s in HashMarks)
      {
        args.Display.Draw2dLine(s.Start, s.End, drawColor, 1f);
      }
    }

    public static RotationWidgetDisplayParts GetDisplayParts(RotationWidgetComponent component, RhinoViewport viewport, bool generatePline = true)
    {
      var rhinoViewPort = viewport;
      if (!rhinoViewPort.GetWorldToScreenScale(component.RotationPlane.Origin, out var screenSpaceFactor))
        return null;

      var radius = ArcScreenRadius / screenSpaceFactor;


      ArcCurve arc = new ArcCurve(new Circle(component.RotationPlane, radius));
      // Setting the domain to 0 to 2π makes curve parameters equal angles in radians. This matches
      // Parameter, the dragger's thresholds and the click parameter.
      arc.Domain = new Interval(0, Math.PI * 2);

      var pline = (generatePline) ? arc.MeshCurveForDisplay() : null;

      // A missing polyline is a failure only when one was requested.
      if (generatePline && pline == null) return null;

      var arcPart = arc.Arc;
      var center = arcPart.Center;

      var centerScreen = center.ToScreenPoint(viewport);

      var currentArcPoint = arc.PointAt(component.Parameter);
      var currentArcPointScreen = currentArcPoint.ToScreenPoint(viewport);

      List<AngleAmount> angleAmounts = new List<AngleAmount>();
      // Regular marks: 24 at 15-degree steps, each 15% of the radius long.
      for (int i = 0; i < 24; ++i)
      {
        var angle = Rhino.RhinoMath.ToRadians(i * 15);
        angleAmounts.Add(new AngleAmount()
        {
          Angle = angle,
          LineAmount = 0.15
        });
      }

      // always include min and max
      var screenSpaceParamInterval = new Interval(0, Math.PI * 2);
      // The interval's ends get longer 25% marks when they lie within 0 to 2π, inclusive.
      if (screenSpaceParamInterval.IncludesParameter(component.ParameterInterval.T0, true))
        angleAmounts.Add(new AngleAmount()
        {
          Angle = component.ParameterInterval.T0,
          LineAmount = 0.25
        });
      if (screenSpaceParamInterval.IncludesParameter(component.ParameterInterval.T1, true))
        angleAmounts.Add(new AngleAmount()
        {
          Angle = component.ParameterInterval.T1,
          LineAmount = 0.25
          
        });

      var hashMarks = new List<ScreenSpaceLine>();
      foreach (var angleAmount in angleAmounts)
      {
        // Only angles inside the component's interval are marked. Example: 0 to π gives 13 regular
        // marks plus both end marks.
        if (component.ParameterInterval.IncludesParameter(angleAmount.Angle))
        {
          var strutMarkPoint = arc.PointAt(angleAmount.Angle);
          var centerLine = new Line(center, strutMarkPoint);
          // Each mark runs from the given fraction of the radius inward from the circle out to the
          // circle itself.
          var hashMarkScreenPoint = centerLine.PointAt(1.0 - angleAmount.LineAmount);
          hashMarks.Add(new ScreenSpaceLine()
          {
            Start = hashMarkScreenPoint.ToScreenPoint( viewport ),
            End = strutMarkPoint.ToScreenPoint( viewport )
          });
          
        }
      }


      var retVal = new RotationWidgetDisplayParts()
      {
        Arc = arc,
        ArcPolyline = pline,
        RotationLineFrom = centerScreen,
        RotationLineTo = currentArcPointScreen,
        HashMarks = hashMarks.ToArray()
      };

      return retVal;
    }

    private struct AngleAmount
    {
      public double Angle; // radians
      public double LineAmount; // how long is the line, remapped from 0 to 1
    }

  }

  class RotationWidgetUiObject : ComponentUiObject
  {
    public RotationWidgetComponent RotationWidgetComponent { get { return Component as RotationWidgetComponent; } }

    public RotationWidgetUiObject(RotationWidgetComponent component) : base( component )
    {

    }


    protected override void OnDraw(Rhino.Display.DrawEventArgs args)
    {
      var displayParts = RotationWidgetDisplayParts.GetDisplayParts(RotationWidgetComponent, args.Viewport);
      if (!(displayParts is null))
      {
        displayParts.Draw(args, DrawColor);
      }
    }


    protected override void OnMouseDown(MouseState args)
    {
      if ( args.Button == MouseButton.Left )
      {
        var displayParts = RotationWidgetDisplayParts.GetDisplayParts(RotationWidgetComponent, args.View.ActiveViewport, false);

        // u is the circle parameter under the click, which equals the angle. It seeds the
        // dragger's last parameter.
        if ( !(displayParts is null) && args.IsMouseOver(displayParts.Arc, out var u))
        {
          var dragger = new RotationWidgetDragger(this, displayParts.Arc, u);
          var res = dragger.Drag();
          if (res == Result.Success)
            return;
        }
      }

      base.OnMouseDown(args);
    }


    protected override void OnMouseMove(MouseState args)
    {
      var displayPart = RotationWidgetDisplayParts.GetDisplayParts(RotationWidgetComponent, args.View.ActiveViewport, false);

      if ( !(displayPart is null))
      {
        // Hover is true when the mouse is over the circle anywhere, not just near the radius line.
        MouseOver = args.IsMouseOver(displayPart.Arc, out var t);
      }
    }
  }


  public class RotationWidgetComponent : ScalarWidgetComponent
  {
    /// <summary>
    /// Unset until SolveInstance receives a plane; while unset the widget is disabled.
    /// </summary>
    Plane rotationPlane = Plane.Unset;
    RotationWidgetUiObject widgetUiObject;

    /// <summary>
    /// Starts at angle 0 with the interval of a full turn in radians.
    /// </summary>
    public RotationWidgetComponent() : base(
          0.0,
          new Rhino.Geometry.Interval( 0, Math.PI * 2.0 ),
        "RotationWidget",
        "RWidget",
        "Creates a rotation widget",
        "Transform",
        "Widget"
        )
    {
      widgetUiObject = new RotationWidgetUiObject(this);
    }

    public Plane RotationPlane
    {
      get { return this.rotationPlane; }
      set
      {
        this.rotationPlane = value;
        EnableDisableUserInterfaceObject();
      }
    }

    protected override bool CanEnableUserInterfaceObject()
    {
      return rotationPlane != Plane.Unset;
    }

    protected override Rhino.UI.UserInterfaceControl ComponentUserInterfaceObject()
    {
      return widgetUiObject;
    }

    protected override void RegisterInputParams(GH_InputParamManager inputParamManager)
    {
      inputParamManager.AddPlaneParameter("Plane", "P", "The plane of rotation", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager outputParamManager)
    {
      outputParamManager.AddNumberParameter("Angle", "A", "The dragged angle of rotation", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Plane plane = Plane.Unset;
      // A failed read leaves the plane Unset, which disables the widget through RotationPlane.
      DA.GetData(0, ref plane);
      this.RotationPlane = plane;

      DA.SetData(0, this.Parameter);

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
      get { return new Guid("A2C79FAD-7CC0-498A-9316-6A103D749E1C"); }
    }

  }

}
