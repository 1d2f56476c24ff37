/*
 * Moves the seam (start and end point) of a closed curve to a chosen locus and outputs the
 * adjusted curve with its new seam point. Open curves are rejected before the locus is read.
 * Circles and arcs are rotated about their centre using the resolved parameter. Rectangles and
 * triangles become polylines, whose vertex list is then rotated. Any other shape is converted to a
 * Rhino curve, its seam is changed in place, and its domain is restored afterwards.
 */
using System;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;
using RhinoMath = Rhino.RhinoMath;
using Rhino;
using Rhino.Geometry;

using Params = Grasshopper2.Parameters;

namespace CurveComponents.Freeform
{
  /// <summary>
  /// G2 curve component to change the seam of a closed curve.
  /// </summary>
  [IoId("00000000-F1B1-4B80-BC96-832F52438027")]
  [Author("EvvaLia")]
  public sealed class MoveSeam : Component
  {
    public MoveSeam()
      :base (new Nomen("Move Seam", "Move the seam of a closed curve.",
                       "Curve", "Freeform", slot:30))
    { }

    public MoveSeam(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
       // The default input is a unit circle in the world XY plane.
       inputs.AddCurve("Curve", "Cr", "Curve to adjust.").Set(new Circle(Plane.WorldXY, 1.0));

      var tickParam = inputs.AddCurveLocus("Locus", "Lc", "Curve locus for the new seam.");
      // The default locus lies halfway along the curve.
      tickParam.Set(CurveLocus.FromRatio(0.5));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Adjusted curve.");
      outputs.AddPoint("Seam",  "Pt", "Seam point.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object? inObj,
                                       out var assistant);
      if(!assistant.IsClosed(inObj))
      {
        access.AddError("Open curve.","The curve must be closed to adjust its seam.");
        return;
      }

      access.GetItem(1, out CurveLocus locus);
      if(inObj is Circle circle)
      {
        // The resolved parameter is used directly as a rotation angle about the normal, so the
        // point that was at parameter t moves to the seam at parameter 0.
        locus.ResolveToParameter(circle, out double raw);
        circle.Transform(Transform.Rotation(raw, circle.Normal, circle.Center));

        access.SetItem(0, circle);
        // After the rotation, parameter 0 is the new seam point.
        access.SetItem(1, circle.PointAt(0.0));
        return;
      }

      if(inObj is Arc arc)
      {
        locus.ResolveToParameter(arc, out double raw);
        arc.Transform(Transform.Rotation(raw, arc.Plane.Normal, arc.Center));

        access.SetItem(0, arc);
        access.SetItem(1, arc.StartPoint);
        return;
      }

      // Rectangles and triangles are turned into polylines so they share the vertex-rotation
      // branch below.
      if(inObj is Rectangle3d rect)
      {
        inObj = rect.ToPolyline();
      }
      else if(inObj is Triangle tri)
      {
        inObj = tri.ToPolyline();
      }

      if(inObj is Polyline polyline)
      {
        locus.ResolveToParameter(polyline, out double raw);
        var newPoly = new Polyline();
        // The polyline parameter's integer part is a segment index. Example: a closed square
        // P0..P4 (P4=P0) at raw 1.5 gives roundedUp 2 and the midpoint M of segment 1. The loops
        // add P2, P3, P4, then P1, giving [M,P2,P3,P0,P1], and the closing M is appended. At raw 2
        // no extra point is inserted.
        int roundedUp = (int)Math.Ceiling(raw);

        if(roundedUp != raw)
          newPoly.Add(polyline.PointAt(raw));

        for(int i = roundedUp; i < polyline.Count; i++)
          newPoly.Add(polyline[i]);
        // Starting at 1 skips vertex 0, which duplicates the last vertex of the closed input.
        for(int i = 1; i < roundedUp; i++)
          newPoly.Add(polyline[i]);
        if(!newPoly.IsClosed)
          newPoly.Add(newPoly[0]);

        access.SetItem(0, newPoly);
        access.SetItem(1, newPoly[0]);
        return;
      }

      //Try to convert underlying object into a Rhino-compliant curve.
      var convert = CurveBroker.ToRhinoCurve(inObj);
      // If the broker hands back the input object itself, it is duplicated so that the seam change
      // below does not alter the input in place.
      if(inObj == convert)
        convert = convert.DuplicateCurve();

      // The seam change can alter the domain, so the domain is captured first.
      var originalDomain = convert.Domain;
      if(!locus.ResolveToParameter(inObj, assistant, convert, out double t))
      {
        access.AddError(CommonMessages.InvalidCurveLocusText(Parameters.Input(1)),
                        CommonMessages.InvalidCurveLocusInfo(Parameters.Input(1), locus));
        return;
      }

      // A parameter at either end of the domain already lies on the seam, so the input is returned
      // unchanged.
      if(RhinoMath.EpsilonEquals(t, convert.Domain.T0, RhinoMath.SqrtEpsilon) ||
         RhinoMath.EpsilonEquals(t, convert.Domain.T1, RhinoMath.SqrtEpsilon))
      {
        access.SetItem(0, inObj);
        access.SetItem(1, convert.PointAtStart);
        return;
      }

      // On failure, the unchanged input and its current start point are output along with a
      // warning.
      if(!convert.ChangeClosedCurveSeam(t))
      {
        access.AddWarning("Seam Adjustment Fail", "Curve seam adjustment failed for unknown reasons.");
        access.SetItem(0, inObj);
        access.SetItem(1, convert.PointAtStart);
        return;
      }

      //Restore original domain.
      convert.Domain = originalDomain;

      access.SetItem(0, convert);
      access.SetItem(1, convert.PointAtStart);
    }
  }
}
