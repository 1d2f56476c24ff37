/*
 * Custom object getter that turns a curve pick into the single arc, line or NURBS piece under the
 * cursor. ProcessPreselect gathers several curves and sorts them into line and arc pairs. GetOne
 * and TryGetOne take one fresh pick, read the curve parameter at the pick point and pass it to
 * FindSubObject. That method simplifies the curve, or finds which polyline or polycurve segment
 * holds the parameter, and swaps the object reference for one naming that segment by component
 * index. The stored document supplies tolerances and the document for those new references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  class GetCurveSegment : GetObject
  {
    /// <summary>
    /// Document used for tolerances and for building segment object references in FindSubObject.
    /// </summary>
    private RhinoDoc doc;

    public GetCurveSegment(RhinoDoc doc)
    {
      this.doc = doc;
    }

    #region Public Methods
    /// <summary>
    /// Executes a get operation.
    /// </summary>
    /// <param name="min">The minimum number of objects to get.</param>
    /// <param name="max">The maximum number of objects to get.</param>
    /// <param name="linePairs">Lines found among the selected curves.</param>
    /// <param name="arcPairs">Arcs found among the selected curves.</param>
    /// <returns>true if the command was successful, false otherwise.</returns>
    public bool ProcessPreselect(int min, int max, out LinePair[] linePairs, out ArcPair[] arcPairs)
    {
      // Accepts curves, allows preselection and subobject picks, so a single segment of a joined
      // curve can be chosen.
      this.GeometryFilter = ObjectType.Curve;
      this.EnablePreSelect(true, true);
      this.SubObjectSelect = true;
      // Outputs start as empty arrays, so callers never get null even when the get fails.
      linePairs = new LinePair[0];
      arcPairs = new ArcPair[0];

      var newLinePairs = new List<LinePair>();
      var newArcPairs = new List<ArcPair>();
      if (GetResult.Object == GetMultiple(min, max))
      {
        var objRefs = Objects().ToArray();
        foreach (var objRef in objRefs)
        {
          if (objRef == null)
            continue;

          var curve = objRef.Curve();
          if (curve == null)
            continue;

          // Lines are tested first, so a curve that passes both tests goes to the line list;
          // curves that are neither are dropped, and true can return with both arrays empty.
          if (Utils.TryGetLine(curve, out var line))
            newLinePairs.Add(new LinePair() { Line = line, ObjRef = objRef });
          else if (curve.TryGetArc(out var arc))
            newArcPairs.Add(new ArcPair() { Arc = arc, ObjRef = objRef });
        }
        linePairs = newLinePairs.ToArray();
        arcPairs = newArcPairs.ToArray();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Executes a get operation.
    /// </summary>
    /// <param name="curve">curve selected</param>
    /// <param name="rhObj">object reference of the selected curve or segment</param>
    /// <returns>true if the command was successful, false otherwise.</returns>
    public bool GetOne(out Curve curve, out ObjRef rhObj)
    {
      // Nothing is not accepted and preselection is off, so a fresh pick is always required;
      // highlighting is off as well.
      AcceptNothing(false);
      this.EnablePreSelect(false, false);
      this.SubObjectSelect = false;
      this.EnableHighlight(false);

      curve = null;
      rhObj = null;
      if (Get() != GetResult.Object)
        return false;

      rhObj = Object(0);
      if (rhObj == null)
        return false;
      // Gives the whole picked curve plus the parameter at the pick point, which FindSubObject
      // uses to locate the segment.
      var curve1 = rhObj.CurveParameter(out var t);
      return FindSubObject(curve1, t, doc, ref curve, ref rhObj);
    }

    /// <summary>
    /// Executes a get operation.
    /// </summary>
    /// <param name="curve">curve selected</param>
    /// <param name="rhObj">object reference of the selected curve or segment</param>
    /// <returns>the result of the get operation.</returns>
    public GetResult TryGetOne(out Curve curve, out ObjRef rhObj)
    {
      // Unlike GetOne, Enter is accepted and the raw GetResult is returned, so callers can tell
      // Nothing from Cancel.
      AcceptNothing(true);
      this.EnablePreSelect(false, false);
      this.SubObjectSelect = false;
      this.EnableHighlight(false);

      curve = null;
      rhObj = null;
      var getResult = Get();

      if (getResult == GetResult.Object)
      {
        rhObj = Object(0);
        if (rhObj != null)
        {
          var curve1 = rhObj.CurveParameter(out var t);
          // The success flag is ignored: if FindSubObject fails, curve stays null while the result
          // is still Object, so callers must check curve.
          FindSubObject(curve1, t, doc, ref curve, ref rhObj);
        }
      }
      return getResult;
    }

    //searches for sub objects within poly-curves and creates new curves if polycurve, ploy line or nurbs curve
    public static bool FindSubObject(Curve curve, double t, RhinoDoc doc, ref Curve curveOut, ref ObjRef rhObj)
    {
      // On every false return curveOut and rhObj are left as passed in.
      if (curve == null)
        return false;

      //Attempt to Simplify the curve
      if (curve.Simplify(CurveSimplifyOptions.SplitAtFullyMultipleKnots | CurveSimplifyOptions.RebuildArcs |
        CurveSimplifyOptions.RebuildRationals | CurveSimplifyOptions.AdjustG1, doc.ModelAbsoluteTolerance,
        doc.ModelAngleToleranceRadians) is Curve simpleCurve)
      {
        // Simplify gives null when it cannot simplify, and the original curve is then kept.
        curve = simpleCurve;
      }

      //For arcs
      if (curve is ArcCurve)
      {
        // Arcs, lines and NURBS curves are returned whole, and rhObj still names the picked
        // object.
        curveOut = curve;
        return true;
      }

      //For lines
      if (curve is LineCurve)
      {
        curveOut = curve;
        return true;
      }

      //Nurbs Curves
      if (curve is NurbsCurve)
      {
        curveOut = curve;
        return true;
      }

      //Polylines
      if (curve is PolylineCurve polyline && polyline.TryGetPolyline(out var subCurves))
      {
        // A one-segment polyline becomes a line between its ends, and rhObj is left unchanged.
        if (subCurves.SegmentCount == 1)
        {
          curveOut = new LineCurve(curve.PointAtStart, curve.PointAtEnd);
          return true;
        }

        // Adds segment lengths in order, converts each running total to a curve parameter, and
        // stops at the first segment whose end parameter reaches t. Example: end parameters 1, 2,
        // 3 and t = 1.5 give i = 1, the second segment.
        var crvLength = 0.0;
        var lines = subCurves.GetSegments();
        var i = 0;

        if (lines.Length > 1)
        {
          for (var u = 0; u < lines.Length; u++)
          {
            crvLength += lines[u].Length;
            polyline.LengthParameter(crvLength, out var actualT);
            if (actualT >= t) break;
            i++;
          }
        }

        // The reference is rebuilt to name segment i of the same object as a polycurve-segment
        // component.
        rhObj = new ObjRef(doc, rhObj.ObjectId, new ComponentIndex(ComponentIndexType.PolycurveSegment, i));
        curveOut = new LineCurve(lines[i]);
        return true;
      }

      //Poly Curve
      if (curve is PolyCurve pc)
      {
        // Counts segments before the picked one in a flattened list: simple pieces count 1 and
        // nested polylines count their spans. A line, then a 3-span polyline, then a picked arc
        // gives offset 4.
        var pointOffest = 0;
        // SegmentIndex finds the segment holding t; SegmentCurveParameter turns t into that
        // segment's own parameter, which the nested polyline search needs.
        var segmentIndex = pc.SegmentIndex(t);
        var segmentPoint = pc.SegmentCurveParameter(t);

        for (var i = 0; i < segmentIndex; i += 1)
        {
          var c = pc.SegmentCurve(i);
          switch (c)
          {
            case ArcCurve _:
            case LineCurve _:
            case NurbsCurve _:
              pointOffest += 1;
              break;
            case PolylineCurve pl:
              pointOffest += pl.SpanCount;
              break;
          }
        }

        var segmentCurve = pc.SegmentCurve(segmentIndex);
        // A simple segment is returned as is, with the reference naming its flattened index.
        if (segmentCurve is ArcCurve || segmentCurve is LineCurve || segmentCurve is NurbsCurve)
        {
          curveOut = segmentCurve;
          rhObj = new ObjRef(doc, rhObj.ObjectId, new ComponentIndex(ComponentIndexType.PolycurveSegment, pointOffest));
          return true;
        }

        // A nested polyline is searched as in the top-level case but with the segment-local
        // parameter, and each skipped span also advances the flattened index.
        if (segmentCurve is PolylineCurve pLine && pLine.TryGetPolyline(out var pLines))
        {
          var crvLength = 0.0;
          var lines = pLines.GetSegments();
          var i = 0;

          if (lines.Length > 1)
          {
            for (var u = 0; u < lines.Length; u++)
            {
              crvLength += lines[u].Length;
              pLine.LengthParameter(crvLength, out var actualT);
              if (actualT >= segmentPoint) break;
              pointOffest += 1;
              i++;
            }
          }

          curveOut = new LineCurve(lines[i]);
          rhObj = new ObjRef(doc, rhObj.ObjectId, new ComponentIndex(ComponentIndexType.PolycurveSegment, pointOffest));
          return true;
        }
      }
      // Reached for curves not handled above, including a polycurve whose picked segment is
      // neither a simple piece nor a polyline.
      return false;
    }
    #endregion
  }
}
