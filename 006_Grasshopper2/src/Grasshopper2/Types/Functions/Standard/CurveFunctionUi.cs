/*
 * Provides the graph editor for a curve-shaped function, showing each NURBS control point of the
 * held curve as a draggable grip. The Curve property is the shared state. The menu handlers pick,
 * rebuild or bake it, then call UpdateGrips to regenerate the grips from its control points and
 * OnFunctionChanged to publish the result. When grips move, CreateFromArguments writes their
 * positions back into a NURBS copy and stores that as the new Curve, so grip count and control
 * point count have to stay in step. DrawGripFlourishes draws the control polygon between
 * consecutive grips.
 */
using System;
using System.Collections.Generic;

using Eto.Forms;

using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.Eto.Forms;

using GrasshopperIO;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-0712-4b8f-9cb3-a26bccdf4802")]
class CurveFunctionUi : FunctionUi<CurveFunction>
  {
  //***************************************************************************
  public CurveFunctionUi(CurveFunction function)
    : base(function, AbstractIcon.FromResource(typeof(CurveFunction)))
    {
    // A function without a curve falls back to CurveFunction.Fallback, so UpdateGrips always has a
    // curve to convert.
    Curve = function.Curve ?? CurveFunction.Fallback;

    // Initialize the vector grips.
    UpdateGrips();
    }

  //***************************************************************************
  public CurveFunctionUi(IReader reader)
    : base(reader)
    {
    // Only the curve is read back here; if the stored common object is not a Curve, the `as` cast
    // leaves Curve null.
    var uiCurve = reader.CommonObject("Curve") as Curve;
    Curve = uiCurve;
    }

  //***************************************************************************
  public override void Store(IWriter writer)
    {
    // Store the base UI stuff...
    base.Store(writer);

    // New stuff...
    writer.CommonObject("Curve",Curve);
    }

  //***************************************************************************
  protected override IEnumerable<Point2d[]> GraphSegments(FunctionGraphics graphics)
    {
    return base.GraphSegments(graphics);
    }

  //***************************************************************************
  public override void PopulateMenu(ContextMenu menu,Point2d coordinate,Argument parameter)
    {
    // base method also decorates menu as necessary...
    base.PopulateMenu(menu,coordinate,parameter);

    // Separates the curve commands from whatever items the base method added above.
    menu.AddSeparator();
    menu.AddItem(Cmd.Create("Pick new Curve","Pick a new curve from the Rhino document.",PickCurveHandler));
    menu.AddItem(Cmd.Create("Bake current Curve","Bake the current curve to the Rhino document.",BakeCurveHandler));

    var rebuild = new SubMenuItem()
      {
      Text = "Rebuild Curve"
      };

    // Each group starts at degree plus one points, the fewest a curve of that degree can have: 2
    // for degree 1, 3 for degree 2, 4 for degree 3.
    foreach(var n in 2.ArrayTo(10))
      {
      var item = Cmd.Create("Degree 1, N=" + n,"Rebuild the curve with " + n + " control points.", RebuildDegree1Handler);
      rebuild.Items.Add(item);
      // The Tag carries the control point count n, which the rebuild handlers cast back to int.
      item.Tag = n;
      }

    rebuild.Items.AddSeparator();
    foreach(var n in 3.ArrayTo(10))
      {
      var item = Cmd.Create("Degree 2, N=" + n,"Rebuild the curve with " + n + " control points.", RebuildDegree2Handler);
      rebuild.Items.Add(item);
      item.Tag = n;
      }

    rebuild.Items.AddSeparator();
    foreach(var n in 4.ArrayTo(10))
      {
      var item = Cmd.Create("Degree 3, N=" + n,"Rebuild the curve with " + n + " control points.", RebuildDegree3Handler);
      rebuild.Items.Add(item);
      item.Tag = n;
      }

    menu.Items.Add(rebuild);
    }

  //***************************************************************************
  void RebuildDegree1Handler(object sender,System.EventArgs e)
    {
    // The sender is the clicked Command, whose Tag holds the point count; e.g. "Degree 1, N=4"
    // calls Curve.Rebuild(4,1,true).
    if(sender is Command cmd)
      {
      // Rebuild returns null when it fails, and the ?? then keeps the current curve unchanged.
      Curve = Curve.Rebuild((int)cmd.Tag,1,true) ?? Curve;
      // Grips must be regenerated before publishing. Otherwise the old grip count survives and the
      // next CreateFromArguments would rebuild the curve back to that count.
      UpdateGrips();
      OnFunctionChanged();
      }
    }

  //***************************************************************************
  void RebuildDegree2Handler(object sender,System.EventArgs e)
    {
    if(sender is Command cmd)
      {
      // Same as the degree 1 handler, with degree 2; e.g. "Degree 2, N=5" yields five grips.
      Curve = Curve.Rebuild((int)cmd.Tag,2,true) ?? Curve;
      UpdateGrips();
      OnFunctionChanged();
      }
    }

  //***************************************************************************
  void RebuildDegree3Handler(object sender,System.EventArgs e)
    {
    if(sender is Command cmd)
      {
      Curve = Curve.Rebuild((int)cmd.Tag,3,true) ?? Curve;
      UpdateGrips();
      OnFunctionChanged();
      }
    }

  //***************************************************************************
  void PickCurveHandler(object sender,System.EventArgs e)
    {
    // The filter accepts curves and brep edges; cancelling or any other non-Success result leaves
    // the function untouched.
    if(RhinoGet.GetOneObject("Curve to convert into function.",false,ObjectType.Curve | ObjectType.EdgeFilter,out ObjRef c)==Rhino.Commands.Result.Success)
      {
      var curve = c.Curve();
      if(curve is not null)
        {
        // The picked curve passes through CurveFunction.ProcessCurve before it becomes the held
        // curve.
        Curve = CurveFunction.ProcessCurve(curve);
        UpdateGrips();
        OnFunctionChanged();
        }
      else
        {
        // When the object reference yields no curve, the edge of a brep is tried instead, with the
        // same processing.
        curve = c.Edge();
        if(curve is not null)
          {
          Curve = CurveFunction.ProcessCurve(curve);
          UpdateGrips();
          OnFunctionChanged();
          }
        }
      }
    }

  //***************************************************************************
  void BakeCurveHandler(object sender,System.EventArgs e)
    {
    // Nothing happens without an active document. Unselecting first leaves only the newly baked
    // curve selected.
    var doc = RhinoDoc.ActiveDoc;
    if(doc is not null)
      {
      doc.Objects.UnselectAll();
      var id = doc.Objects.AddCurve(Curve);
      doc.Objects.Select(id);
      doc.RedrawAndReturnImmediately();
      }
    }

  //***************************************************************************
  Curve Curve { get;set; }

  //***************************************************************************
  public override bool CanInsertVector(Point2d location,out Point2d actualLocation)
    {
    return base.CanInsertVector(location,out actualLocation);
    }

  //***************************************************************************
  protected override bool CanRemoveVector(VectorArgument vector)
    {
    return base.CanRemoveVector(vector);
    }

  //***************************************************************************
  public override bool TryInsertVector(Point2d location)
    {
    return base.TryInsertVector(location);
    }

  //***************************************************************************
  public override bool TryRemoveVectors(VectorArgument[] vectors)
    {
    return base.TryRemoveVectors(vectors);
    }

  //***************************************************************************
  public override void DrawGripFlourishes(FunctionGraphics graphics)
    {
    base.DrawGripFlourishes(graphics);

    // Starting at 1 pairs each grip with its predecessor, so n grips give n−1 segments of the
    // control polygon.
    for(int i = 1;i<Arguments.VectorCount;i++)
      {
      if(Arguments[i-1].AsVector(out var grip0) && Arguments[i].AsVector(out var grip1))
        {
        var tint = TintFor(graphics.Background);
        // A segment turns dark orange when either of its end grips is selected.
        if(grip0.Selected || grip1.Selected)
          tint = global::Eto.Drawing.Colors.DarkOrange;
        graphics.DrawLine(
          grip0.Location,
          grip1.Location,
          graphics.FlourishPen(tint));
        }
      }
    }

  //***************************************************************************
  void UpdateGrips()
    {
    // All arguments are cleared and one vector is added per control point. Grip i is control point
    // i, and its Z coordinate is dropped.
    Arguments.Clear();
    // A curve that is already a NurbsCurve is used as is; any other curve is converted.
    var nurb = Curve as NurbsCurve ?? Curve.ToNurbsCurve();
    var points = nurb.Points;
    for(int i = 0; i < points.Count; i++)
      {
      Arguments.AddVector(
        i,
        int.MinValue,
        new Nomen(
          $"CP[{i}]", 
          $"{(i+1).ToEnglishOrdinal()} NURBS control point."),
        new Point2d(
          points[i].X,
          points[i].Y),
        GripShape.OpenDisc,
        GripFlourish.LineFromParent);
      }
    }

  //***************************************************************************
  protected override CurveFunction CreateFromArguments()
    {
    // Grip positions are gathered by argument index 0..VectorCount−1, the same indices UpdateGrips
    // assigned to control points.
    var points =  new Point3d[Arguments.VectorCount];
    for(int i = 0; i < points.Length; i++)
      {
      var p = Arguments[i].ToVector();
      points[i] = p.To3d();
      }
    // Edits go into a duplicate, so the current Curve stays intact if the point counts cannot be
    // matched.
    var nurb = (Curve as NurbsCurve)?.Duplicate() as NurbsCurve ?? Curve.ToNurbsCurve();

    // On a count mismatch the curve is rebuilt with its own degree to the grip count; e.g. 6
    // control points and 5 grips calls Rebuild(5,degree,true).
    if(nurb.Points.Count!=points.Length)
      nurb = nurb.Rebuild(points.Length,nurb.Degree,true);

    // It's still mismatched so the attempt to match didn't work
    // and we need to bail...
    if(nurb == null || nurb.Points.Count != points.Length)
      return new CurveFunction(Curve);

    // Config match.
    for(int i = 0; i < points.Length; i++)
      nurb.Points.SetPoint(i,points[i]);
    // The edited curve becomes the held curve, so later drags start from this shape; the returned
    // function uses the same instance.
    Curve = nurb;
    return new CurveFunction(nurb);
    }
  }
