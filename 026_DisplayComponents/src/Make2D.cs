/*
 * Builds a hidden-line drawing of the input shapes as seen through a viewport and maps the result
 * onto a page rectangle. Process adds each supported shape to a HiddenLineDrawingParameters object
 * and tags it with its leaf index. It applies the five boolean settings and the document
 * tolerance, then computes the drawing. For each visible output it splits segments or points by
 * visibility, moves them onto the page, simplifies the curve types and copies back the source meta
 * data found through the tag. The settings are saved by Store, read back by the reader constructor
 * under the same keys, and changed from the input panel with undo records and a delayed expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;

using Rhino.Geometry;
using Rhino.Collections;
using DR = Rhino.Display;
using MD = Grasshopper2.Data.Meta.StandardNames.Display;
using Rhino.DocObjects;

namespace DisplayComponents
{
  [IoId("00000000-a483-4f3e-ac48-3beb6d41c83e")]
  [Author("ObleDor")]
  public sealed class Make2D : ModularComponent, IPinCushion
  {
    /// <summary>
    /// A new instance starts with all five drawing options switched on.
    /// </summary>
    public Make2D() : base(new Nomen("Make 2D", "Create a hidden line drawing of a collection of objects.", "Display", "View", 50, Rank.Important))
    {
      FlattenDrawing = true;
      TangentEdges = true;
      TangentSeams = true;
      StyleHidden = true;
      ClipToView = true;
    }

    /// <summary>
    /// The keys must match those written by Store, or saved files will not restore their options.
    /// </summary>
    public Make2D(IReader reader) : base(reader)
    {
      FlattenDrawing = reader.Boolean("FlattenDrawing");
      TangentEdges = reader.Boolean("TangentEdges");
      TangentSeams = reader.Boolean("TangentSeams");
      StyleHidden = reader.Boolean("StyleHidden");
      ClipToView = reader.Boolean("ClipToView");
    }


    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Boolean("FlattenDrawing", FlattenDrawing);
      writer.Boolean("TangentEdges", TangentEdges);
      writer.Boolean("TangentSeams", TangentSeams);
      writer.Boolean("StyleHidden", StyleHidden);
      writer.Boolean("ClipToView", ClipToView);
    }

    /// <summary>
    /// The defaults pair a 20 by 10 parallel frustum with a 20 by 10 page, so the default drawing
    /// maps onto the page at scale 1. The camera sits at (10,20,10) and looks at (0,0,2).
    /// </summary>
    protected override void AddInputs(ModularInputAdder inputs)
    {
      var ex = new object[]
      {
        new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 5)),
        new Box(Plane.WorldXY, new Interval(2, 4), new Interval(-1, 1), new Interval(0, 3)),
        new Sphere(new Point3d(0, 3, 1), 1),
      };

      var vx = new ViewportInfo() { IsParallelProjection = true };
      vx.SetCameraLocation(new(10, 20, 10));
      vx.TargetPoint = new(0, 0, 2);
      vx.SetCameraDirection(vx.TargetPoint - vx.CameraLocation);
      vx.SetFrustum(-10, 10, -5, 5, 1, 100);
      vx.SetCameraUp(ViewportInfo.CalculateCameraUpDirection(vx.CameraLocation, vx.CameraDirection, 0));

      var p4 = new Rectangle3d(Plane.WorldXY, new Interval(20, 40), new Interval(0, 10));

      // Registration order sets the input indices 0 to 3 that Process reads by number.
      inputs.RegularAdder.AddGeneric("Shapes", "Sh", "Shapes to draw.", Access.Twig).Set(ex);
      inputs.RegularAdder.AddView("View", "Vw", "View of objects.", Access.Item).Set([vx]);
      inputs.RegularAdder.AddPlane("Clipping Planes", "Pl", "Clipping planes to include in the drawing.", Access.Twig, Requirement.MayBeMissing);
      inputs.RegularAdder.AddRectangle("Page", "Pg", "Page for hidden line drawing.", Access.Item).Set([p4]);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // Output indices follow this order: 0 curves, 1 clipped, 2 hidden, 3 silhouette, 4 visible
      // points, 5 hidden points. Process checks visibility by these same numbers, so reordering
      // must be mirrored there.
      outputs.RegularAdder.AddCurve("Curves", "Cr", "Visible curves in the drawing.", Access.Twig);
      outputs.RegularAdder.AddCurve("Clipped Curves", "Cc", "Clipped curves in the drawing.", Access.Twig);

      // The last four outputs are added through the modular adder under the "Curves" and "Points"
      // groups, and each carries an icon key in its CustomValues.
      var items = outputs.AddCurve("Hidden Curves", "Cx", "Hidden curves in the drawing.", "Curves", OpenColor.Yellow2, Access.Twig);
      var items2 = outputs.AddHiddenCurve("Scene Silhouette", "Cs", "Silhouette curves of the entire scene.", "Curves", OpenColor.Yellow3, Access.Twig);
      
      items.CustomValues.Set("__icon", "Make2DHiddenCurves");
      items2.CustomValues.Set("__icon", "Make2DSilhouette");

      var pts = outputs.AddHiddenPoint("Visible Points", "Pt", "Visible points in the drawing.", "Points", OpenColor.Yellow4, Access.Twig);
      var pts2 = outputs.AddHiddenPoint("Hidden Points", "Px", "Hidden points in the drawing.", "Points", OpenColor.Yellow5, Access.Twig);

      pts.CustomValues.Set("__icon", "Make2DVisiblePoints");
      pts2.CustomValues.Set("__icon", "Make2DHiddenPoints");
    }


    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      AppendMake2DInput(panel);

    }
    /// <summary>
    /// Each toggle callback does nothing when the state is unchanged. Otherwise it adds an undo
    /// record ahead of the assignment, sets the property, and asks for a delayed expiry, which is
    /// skipped when Document is null.
    /// </summary>
    private void AppendMake2DInput(InputPanel panel)
    {
      using (panel.BeginCategory("Make 2D"))
      {
        var clip = new Nomen("Clip", "Limit the drawn shapes to the inside of the view frustum.");
        var flat = new Nomen("Flatten", "Project the drawn curves and points onto the paper plane.");
        var tan = new Nomen("Tangents", "Include tangent edges and seams.");
        var bar2 = new Nomen("Style Hidden", "Assign meta styling to hidden output shapes.");

        var tg4 = new RadioToggle(null, clip, ClipToView, state =>
            {
              if (state != ClipToView)
              {
                AddUndoRecord(new VerbNoun("Clip", "Drawing"), new PropertyAction(this, nameof(ClipToView), Effects.ExpireSolution, true));

                ClipToView = state;
                Document?.Solution.DelayedExpire(this);
              }
            }
            );

        var tg1 = new RadioToggle(null, flat, FlattenDrawing, state =>
            {
              if (state != FlattenDrawing)
              {
                AddUndoRecord(new VerbNoun("Flatten", "Drawing"), new PropertyAction(this, nameof(FlattenDrawing), Effects.ExpireSolution, true));

                FlattenDrawing = state;
                Document?.Solution.DelayedExpire(this);
              }
            }
            );

        // This single toggle drives both TangentEdges and TangentSeams, and its shown state is
        // read from TangentEdges.
        var tg2 = new RadioToggle(null, tan, TangentEdges, state =>
            {
              if (state != TangentEdges)
              {
                AddUndoRecord(new VerbNoun("Include", "Tangents"), new PropertyAction(this, nameof(TangentEdges), Effects.ExpireSolution, true));

                TangentEdges = state;
                TangentSeams = state;
                Document?.Solution.DelayedExpire(this);
              }
            }
            );

        var tg5 = new RadioToggle(null, bar2, StyleHidden, state =>
            {
              if (state != StyleHidden)
              {
                AddUndoRecord(new VerbNoun("Style", "Output"), new PropertyAction(this, nameof(StyleHidden), Effects.ExpireSolution, true));

                StyleHidden = state;
                Document?.Solution.DelayedExpire(this);
              }
            }
            );

        panel.AddBar(false, tg4);
        panel.AddBar(false, tg1);
        panel.AddBar(false, tg2);
        panel.AddBar(false, tg5);

        tg4.OnColour = OpenColor.Blue4;
        tg1.OnColour = OpenColor.Cyan4;
        tg2.OnColour = OpenColor.Lime4;
        tg5.OnColour = OpenColor.Yellow5;
        }

        // Places the new category under the panel's "State" category.
        panel.MoveCategoryBelow("Make 2D", "State");

    }


    public bool ClipToView { get; set; }
    public bool StyleHidden { get; set; }
    public bool TangentEdges { get; set; }
    public bool TangentSeams { get; set; }
    public bool FlattenDrawing { get; set; }

    /// <summary>
    /// Only the absolute tolerance pin is supported; Process reads its value through GetTolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }

    protected override void Process(IDataAccess access)
    {
      // Shapes arrive as an untyped twig, so the item type is tested per leaf below.
      access.GetITwig(0, out var src);
      access.GetItem(1, out ViewportInfo view);

      access.GetTwig(2, out Twig<Plane>? clips);
      access.GetItem(3, out Rectangle3d page);

      access.GetTolerance(out double ztol);

      var prog = new Progress<double>();

      var hld = new HiddenLineDrawingParameters();

      // User planes are added first. Null items are skipped, and the input may be absent
      // altogether.
      if (clips != null && clips.ItemCount > 0)
      {
        foreach (var plane in clips.NonNullItems)
          hld.AddClippingPlane(plane);
      }

      // The leaf index i is stored as the geometry tag so that results can later fetch src.MetaAt
      // for the shape they came from. A point is wrapped in a Point object. Meshes, SubDs and
      // surfaces are added directly; anything else is tried as a curve and then as a brep, and it
      // raises a warning only when both conversions return null.
      for (int i = 0; i < src.LeafCount; i++)
      {
        if (src.NullAt(i)) continue;

        var obj = src.ItemAt(i);
        if (obj is Point3d p3)
          hld.AddGeometry(new Rhino.Geometry.Point(p3), i);
        else if (obj is Mesh msh)
          hld.AddGeometry(msh, i);
        else if (obj is SubD sub)
          hld.AddGeometry(sub, i);
        else if (obj is Surface sfx)
          hld.AddGeometry(sfx, i);
        else
        {
          var crv = CurveBroker.ToRhinoCurve(obj);
          if (crv != null)
            hld.AddGeometry(crv, i);
          else
          {
            var brep = SurfaceBroker.ToBrep(obj);
            if (brep != null)
              hld.AddGeometry(brep, i);
            else
              access.AddWarning("Unsupported Type", "Only points, curves, meshes and surfaces are supported in hidden line drawings.");
          }
        }
      }

      hld.Flatten = FlattenDrawing;
      hld.AbsoluteTolerance = ztol;
      hld.IncludeTangentEdges = TangentEdges;
      hld.IncludeTangentSeams = TangentSeams;

      // Only the four side planes of the frustum are added, each with its normal reversed by
      // FlipPlane; the near and far planes are not.
      if (ClipToView)
      {
        hld.AddClippingPlane(FlipPlane(view.FrustumLeftPlane));
        hld.AddClippingPlane(FlipPlane(view.FrustumTopPlane));
        hld.AddClippingPlane(FlipPlane(view.FrustumRightPlane));
        hld.AddClippingPlane(FlipPlane(view.FrustumBottomPlane));
      }

      hld.SetViewport(view);

      // The solution's token lets a running computation be cancelled.
      var hiddenCalc = HiddenLineDrawing.Compute(hld, true, prog, access.Solution.Token);

      // The frustum size at the target becomes a centred rectangle, and xform scales and places it
      // onto the page; every output below applies xform.
      var frust = FrustumBoundary(view);
      var xform = MapToPage(frust, page);

      // Visible and clipped curves share one pass, run only if either output is shown. Duplicate
      // segments count as visible, and hidden segments are ignored here.
      if (ModularOutputs.IsVisible(0) || ModularOutputs.IsVisible(1))
      {
        var curves = new List<IPear>();
        var curves2 = new List<IPear>();

        foreach (var seg in hiddenCalc.Segments)
        {
          // Tag holds the leaf index set in AddGeometry, so the cast to int is what recovers the
          // source meta data.
          var sidx = (int)seg.ParentCurve.SourceObject.Tag;
          var crv = seg.CurveGeometry.DuplicateCurve();
          crv.Transform(xform);

          switch (seg.SegmentVisibility)
          {
            case HiddenLineDrawingSegment.Visibility.Clipped:
              curves2.Add(Garden.IPear(ReduceCurve(crv), src.MetaAt(sidx)));
              break;

            case HiddenLineDrawingSegment.Visibility.Visible:
            case HiddenLineDrawingSegment.Visibility.Duplicate:
              curves.Add(Garden.IPear(ReduceCurve(crv), src.MetaAt(sidx)));
                break;
          }
        }

        access.SetTwig(0, Garden.ITwigFromPears(curves));
        access.SetTwig(1, Garden.ITwigFromPears(curves2));
      }

      // With StyleHidden on, hidden segments get meta data with dashes 3 and stroke 1, merged with
      // the source shape's meta data. With it off, the style is empty and only the source meta
      // data remains.
      if (ModularOutputs.IsVisible(2))
      {
        var curves = new List<IPear>();
        var style = Grasshopper2.Data.Meta.MetaData.Empty;

        if (StyleHidden)
        {
          style = style.Add(MD.Dashes, 3);
          style = style.Add(MD.Stroke, 1);
        }

        foreach (var seg in hiddenCalc.Segments)
        {
          var sidx = (int)seg.ParentCurve.SourceObject.Tag;
          var crv = seg.CurveGeometry.DuplicateCurve();
          crv.Transform(xform);

          switch (seg.SegmentVisibility)
          {
            case HiddenLineDrawingSegment.Visibility.Hidden:
              curves.Add(Garden.IPear(ReduceCurve(crv), style.Merge(src.MetaAt(sidx), Grasshopper2.Data.Meta.MergeBehaviour.Overwrite)));
              break;
          }
        }

        access.SetTwig(2, Garden.ITwigFromPears(curves));
      }

      // Silhouettes are transformed by xform and then projected onto the page plane, since the
      // matrix on the right applies first. They are then joined and carry no source meta data.
      if (ModularOutputs.IsVisible(3))
      {
        var xfpln = Transform.PlanarProjection(page.Plane) * xform;
        var sils = new List<Curve>();

        foreach (var seg in hiddenCalc.Segments)
        {
          if (!seg.IsSceneSilhouette) continue;

          var crv = seg.CurveGeometry.DuplicateCurve();
          crv.Transform(xfpln);
          sils.Add(crv);
        }

        var jn = Curve.JoinCurves(sils);

        var jn2 = jn.Convert(ReduceCurve);
        access.SetTwig(3, Garden.ITwigFromList(jn2));
      }

      // With StyleHidden on, hidden points get symbol 50 turned by 45 degrees and a size of half
      // the standard point size but at least 3. For example, a standard size of 8 gives 4, and a
      // size of 4 gives 3. Visible and duplicate points keep only their source meta data.
      if (ModularOutputs.IsVisible(4) || ModularOutputs.IsVisible(5))
      {
        var pts = new List<Pear<Point3d>>();
        var pts2 = new List<Pear<Point3d>>();

        var astyle = Grasshopper2.Data.Meta.MetaData.Empty;

        if (StyleHidden)
        {
          astyle = astyle.Add(MD.Symbol, 50);
          astyle = astyle.Add(MD.SymbolAngle, Angle.FromDegrees(45));
          astyle = astyle.Add(MD.Size, (double)Math.Max(3f, Grasshopper2.Display.Defaults.PointSizeStandard / 2f));
        }

        foreach (var pt in hiddenCalc.Points)
        {
          var sidx = (int)pt.SourceObject.Tag;
          var location = pt.Location;

          location.Transform(xform);

          switch (pt.PointVisibility)
          {
            case HiddenLineDrawingPoint.Visibility.Hidden:
              pts2.Add(Garden.Pear(location, astyle.Merge(src.MetaAt(sidx), Grasshopper2.Data.Meta.MergeBehaviour.Overwrite)));
              break;

            case HiddenLineDrawingPoint.Visibility.Visible:
            case HiddenLineDrawingPoint.Visibility.Duplicate:
              pts.Add(Garden.Pear(location, src.MetaAt(sidx)));
              break;
          }
        }

        access.SetTwig(4, Garden.TwigFromPears(pts));
        access.SetTwig(5, Garden.TwigFromPears(pts2));
      }
    }

    /// <summary>
    /// Returns the simplest matching type so that outputs can hold Line, Polyline, Arc or Circle
    /// values instead of general curves. Exact curve classes are checked first. A two-point
    /// polyline becomes a Line and a closed arc becomes a Circle. Other curves are tested with
    /// TryGetArc and then TryGetPolyline, and the input curve is returned when neither matches.
    /// </summary>
    public static object ReduceCurve(Curve curve)
    {
      if (curve is LineCurve linecrv)
        return linecrv.Line;


      if (curve is PolylineCurve pcrv)
      {
        var pline = pcrv.ToPolyline();
        if (pline.Count == 2)
          return new Line(pline[0], pline[1]);

        return pline;
      }

      if (curve is ArcCurve arcrv)
      {
        var arc = arcrv.Arc;
        if (arc.IsCircle)
          return new Circle(arc.Plane, arc.Radius);

        return arc;
      }

      if (curve.TryGetArc(out var xarc))
      {
        if (xarc.IsCircle)
          return new Circle(xarc.Plane, xarc.Radius);

        return xarc;
      }

      if (curve.TryGetPolyline(out var pline2))
      {
        if (pline2.Count == 2)
          return new Line(pline2[0], pline2[1]);

        return pline2;
      }


      return curve;
    }

    /// <summary>
    /// For a parallel view the size is the frustum extent itself; the default view gives 20 by 10.
    /// For a perspective view the near-plane half-sizes are scaled out to the target distance. With
    /// near 1, right 0.5 and distance 10, the width is 2·10·tan(atan(0.5)) = 10. Only right and top
    /// are used, so the result is centred on the origin of WorldXY.
    /// </summary>
    public static Rectangle3d FrustumBoundary(ViewportInfo view)
    {
      view.GetFrustum(out var left, out var right, out var bottom, out var top, out var near, out var far);

      double l, h;

      if (view.IsParallelProjection)
      {
        l = right - left;
        h = top - bottom;
      }
      else
      {
        var dist = view.TargetDistance(true);

        var alpha = Math.Atan(right / near);
        var beta = Math.Atan(top / near);

        l = 2 * dist * Math.Tan(alpha);
        h = 2 * dist * Math.Tan(beta);
      }

      return new Rectangle3d(Plane.WorldXY, new Interval(-l / 2, l / 2), new Interval(-h / 2, h / 2));
    }

    /// <summary>
    /// Both rectangles are normalised and their planes moved to their centres. A uniform scale, the
    /// smaller of the two size ratios, keeps the aspect ratio and fits the drawing inside the page.
    /// A 40 by 10 frustum on a 20 by 10 page gives ratios 0.5 and 1, so the scale is 0.5.
    /// </summary>
    private static Transform MapToPage(Rectangle3d bbox, Rectangle3d rect)
    {
      bbox.MakeIncreasing();
      bbox.RecenterPlane(bbox.Center);

      rect.MakeIncreasing();
      rect.RecenterPlane(rect.Center);

      var sodx = rect.Width / bbox.Width;
      var sody = rect.Height / bbox.Height;
      var soin = Math.Min(sodx, sody);

      var abc = bbox.Center;
      var tria = Transform.Translation(-abc.X, -abc.Y, 0);
      var scsi = Transform.Scale(Point3d.Origin, soin);

      var plxf = Transform.PlaneToPlane(Plane.WorldXY, rect.Plane);

      // Applied right to left: the box centre is moved to the origin, the result is scaled, and
      // then it is placed on the page's centred plane.
      return plxf * scsi * tria;
    }

    /// <summary>
    /// Plane is a struct, so Flip swaps the X and Y axes and reverses the normal of this copy only;
    /// the caller's plane is left unchanged.
    /// </summary>
    internal static Plane FlipPlane(Plane plane)
    {
      plane.Flip();
      return plane;
    }

  }
}
