/*
 * Turns curves into point runs and back. Curves are first split where their tangent direction
 * jumps (CurveDisDiscontinuityParas, BreakCurve and BreakCurve2), and each piece is divided into
 * points at roughly a target spacing. The points go through Utility.GetMappedPointsOnTarget, and
 * degree-3 interpolated curves are rebuilt from the mapped points and joined. Closed and periodic
 * flags are recorded per piece before division, so closed point runs can loop back to their first
 * point and periodic pieces get periodic knots. The plural methods work on nested lists (curve,
 * then pieces, then points) and fill pre-sized outer lists from Parallel.For, with each iteration
 * writing only its own index.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using System.Threading.Tasks;

namespace ShapeMap
{
  public class CurveUtility
  {
    internal static List<List<Point3d>> DivideCurves(List<Curve> curves, double length)
    {
      // Slots are added before the parallel loop because the List indexer can only replace
      // existing items; assigning index i on an empty list would throw.
      var curvesPoints = new List<List<Point3d>>(curves.Count);
      for (int i = 0; i < curves.Count; i++)
      {
        curvesPoints.Add(new List<Point3d>());
      }

      // Each iteration reads curves[i] and writes only curvesPoints[i], so output order matches
      // input order whatever the thread scheduling.
      Parallel.For(0, curves.Count, i =>
      {
        List<Point3d> ptemp2 = DivideCurveToPointsByLength(curves[i], length);
        curvesPoints[i] = ptemp2;
      });

      return curvesPoints;
    }

    internal static List<Point3d> DivideCurveToPointsByLength(Curve curve, double length)
    {
      // Convert.ToInt32 rounds to nearest, with halves going to even. A 10-unit curve with length
      // 3 gives 3.33, so 3 segments; with length 4 it gives 2.5, so 2, which the floor below lifts
      // to 3. A zero length makes the quotient infinite, and Convert.ToInt32 then throws.
      int count = Convert.ToInt32(curve.GetLength() / length);
      if (count < 3)
      {
        count = 3;
      }

      // The parameters include the curve ends; a failed division gives an empty point list rather
      // than null.
      double[] divPoints = curve.DivideByCount(count, true);
      if (divPoints == null)
      {
        return new List<Point3d>();
      }

      var pts = new List<Point3d>();
      foreach (double t in divPoints)
      {
        pts.Add(curve.PointAt(t));
      }

      return pts;
    }

    // Break a curve and return a list of the broken apart segments.
    internal static List<Curve> BreakCurve2(Curve curve)
    {
      // For an open curve the list holds Domain.Min plus any kink parameters. For a closed curve
      // it holds the kinks and ends with Domain.Max, with Domain.Min first only when the seam is a
      // kink. A single entry therefore means no interior break; an open smooth curve, for example,
      // gives just Min.
      List<double> breakTemp = CurveDisDiscontinuityParas(curve);
      var brokenCurves = new List<Curve>();

      if (breakTemp.Count == 1)
      {
        brokenCurves.Add(curve);
      }
      else
      {
        if (!curve.IsClosed)
        {
          // Closed curves already end with Domain.Max; open ones need it added so the last pair
          // covers the tail. Example: an open domain 0 to 3 with a kink at 1 gives parameters 0
          // and 1, then 0, 1, 3, so the pieces are 0 to 1 and 1 to 3.
          breakTemp.Add(curve.Domain.Max);
        }

        for (int i = 0; i < breakTemp.Count - 1; i++)
        {
          // 对曲线进行修剪、切开，或从曲线的某范围复制
          // 参数
          // t0 	Type: System.Double
          // 修剪参数值之一。
          // t1 	Type: System.Double
          // 修剪参数值之一。
          brokenCurves.Add(curve.Trim(breakTemp[i], breakTemp[i + 1]));
        }
      }

      return brokenCurves;
    }

    internal static List<Curve> BreakCurve(Curve curve)
    {
      List<double> breakTemp = CurveDisDiscontinuityParas(curve);
      if (breakTemp.Count == 0)
      {
        return null;
      }

      double min = curve.Domain.Min;
      double max = curve.Domain.Max;
      // Remove break params that may not be in the domain
      breakTemp.RemoveAll(delegate(double d) { return d < min || d > max; });
      // No end parameter is appended here, unlike BreakCurve2; the curve is split at every kept
      // parameter, including the start parameter that CurveDisDiscontinuityParas puts first for
      // open curves.
      return new List<Curve>(ShatterCurve(curve, breakTemp));
    }

    public static Curve[] ShatterCurve(Curve crv, IEnumerable<double> ts)
    {
      // A null curve gives an empty array. Null parameters give a one-element array holding a
      // duplicate, so in that case the result does not hand back the input instance.
      if (crv == null)
        return new Curve[0];
      if (ts == null)
        return new Curve[] { crv.DuplicateCurve() };
      return crv.Split(ts);
    }

    internal static List<List<Curve>> BreakCurves(List<Curve> curves)
    {
      // There is one entry per input curve, in order; each entry is whatever BreakCurve returned
      // for that curve, null included.
      var brokenCurves = new List<List<Curve>>();
      foreach (Curve curve in curves)
      {
        // Break a curve and return a list of the broken apart segments.
        List<Curve> broken = BreakCurve(curve);
        brokenCurves.Add(broken);
      }

      return brokenCurves;
    }

    // Find curve's discontinuity data
    internal static List<double> CurveDisDiscontinuityParas(Curve curve)
    {
      // The angle tolerance is read from the active Rhino document, so a document must be open
      // when this runs.
      double angleTolerance = RhinoDoc.ActiveDoc.ModelAngleToleranceRadians;
      double start = curve.Domain.Min;
      double end = curve.Domain.Max;
      double d = start;
      var DisContinueParam = new List<double>();
      // For a closed curve the seam counts as a break only when the start and end tangents are not
      // parallel. IsParallelTo returns 1 only for same-direction vectors within tolerance, so a
      // reversal at the seam also counts.
      if (curve.IsClosed)
      {
        Vector3d vector3dTempStart = curve.TangentAt(start);
        Vector3d vector3dTempEnd = curve.TangentAt(end);
        if (vector3dTempStart.IsParallelTo(vector3dTempEnd, angleTolerance) != 1)
        {
          DisContinueParam.Add(start);
        }
      }
      else
      {
        // Open curves always begin with their start parameter, which BreakCurve2 uses as its first
        // trim bound.
        DisContinueParam.Add(start);
      }

      while (true)
      {
        double discontinuity;
        // The search stops when no further C1 break exists or when the break found sits at the
        // domain end (within the fixed threshold), so the end is never recorded in this loop.
        // start moves forward each pass so the next search begins past the previous break.
        if (!curve.GetNextDiscontinuity(Continuity.C1_continuous, start, end, out discontinuity) || Math.Abs(end - discontinuity) < 4.9407e-320)
        {
          break;
        }

        d = discontinuity;
        start = d;
        // Index 1 of DerivativeAt is the first derivative, evaluated here on each side of the
        // break.
        Vector3d tangentBelow = curve.DerivativeAt(d, 1, CurveEvaluationSide.Below)[1];
        Vector3d tangentAbove = curve.DerivativeAt(d, 1, CurveEvaluationSide.Above)[1];
        // A C1 break whose one-sided tangents still point the same way (only their length differs)
        // keeps its direction and is skipped; only direction changes become break parameters.
        bool parallel = tangentBelow.IsParallelTo(tangentAbove, angleTolerance) == 1;
        if (!parallel)
        {
          DisContinueParam.Add(d);
        }
      }

      if (curve.IsClosed)
      {
        // This closing entry lets the last piece of a closed curve reach its domain end.
        DisContinueParam.Add(end);
      }

      return DisContinueParam;
    }

    internal static void CurvePeriodicity(List<Curve> curveSubCurves, out List<bool> periodicStatus, out List<bool> closedStatus)
    {
      // Both lists run parallel to the input: index j holds the flags of curveSubCurves[j].
      periodicStatus = new List<bool>();
      closedStatus = new List<bool>();
      foreach (Curve curve in curveSubCurves)
      {
        periodicStatus.Add(curve.IsPeriodic);
        closedStatus.Add(curve.IsClosed);
      }
    }

    internal static void CurvesSubCurvesPeriodicity(List<List<Curve>> curvesSubCurves, out List<List<bool>> periodicStatus, out List<List<bool>> closedStatus)
    {
      periodicStatus = new List<List<bool>>();
      closedStatus = new List<List<bool>>();

      // The output mirrors the input's nested shape, so periodicStatus[i][j] and
      // closedStatus[i][j] match curvesSubCurves[i][j]. The later division and rebuild methods
      // rely on that indexing.
      foreach (List<Curve> subCurveList in curvesSubCurves)
      {
        CurvePeriodicity(subCurveList, out List<bool> periodicList, out List<bool> closedSubCurveList);
        periodicStatus.Add(periodicList);
        closedStatus.Add(closedSubCurveList);
      }
    }

    internal static List<List<List<Point3d>>> DivideCurvesToPoints(List<List<Curve>> curvesSubCurvesList, List<List<bool>> curvesSubCurvesClosedStatus, double length)
    {
      var curvesSubCurvesPoints = new List<List<List<Point3d>>>(curvesSubCurvesList.Count);
      for (int i = 0; i < curvesSubCurvesList.Count; i++)
      {
        curvesSubCurvesPoints.Add(new List<List<Point3d>>());
      }

      // The outer loop runs in parallel per curve, and DivideCurves runs its own parallel loop per
      // piece inside it.
      Parallel.For(0, curvesSubCurvesList.Count, (int i) =>
      {
        List<Curve> subCurvesList = curvesSubCurvesList[i];
        List<List<Point3d>> tempPointList = DivideCurves(subCurvesList, length);
        curvesSubCurvesPoints[i] = tempPointList;

        for (int j = 0; j < subCurvesList.Count; j++)
        {
          // curvesSubCurvesClosedStatus must have the same nested shape as curvesSubCurvesList. A
          // closed piece gets its first point appended so the run ends where it began; points A,
          // B, C, D become A, B, C, D, A.
          if (curvesSubCurvesClosedStatus[i][j])
          {
            tempPointList[j].Add(tempPointList[j][0]);
          }
        }
      });

      return curvesSubCurvesPoints;
    }

    internal static List<List<Point3d>> DivideCurveToPoints(List<Curve> subCurvesList, List<bool> subCurvesClosedStatus, double length)
    {
      // Same as DivideCurvesToPoints, but for one curve's pieces and without the outer parallel
      // loop.
      List<List<Point3d>> pointsList = DivideCurves(subCurvesList, length);

      for (int j = 0; j < subCurvesList.Count; j++)
      {
        if (subCurvesClosedStatus[j])
        {
          pointsList[j].Add(pointsList[j][0]);
        }
      }

      return pointsList;
    }

    internal static List<List<List<Point3d>>> MapPointsOnCurvesToTarget(List<List<List<Point3d>>> curvesSubCurvesPoints, string guid, bool pull, bool from3dTo2d)
    {
      var curvesSubCurvesPointsOn3d = new List<List<List<Point3d>>>(curvesSubCurvesPoints.Count);
      for (int i = 0; i < curvesSubCurvesPoints.Count; i++)
      {
        curvesSubCurvesPointsOn3d.Add(new List<List<Point3d>>());
      }

      Parallel.For(0, curvesSubCurvesPoints.Count, (int i) =>
      {
        List<List<Point3d>> subCurvesPoints = curvesSubCurvesPoints[i];
        List<List<Point3d>> tmpList2 = new List<List<Point3d>>();
        foreach (List<Point3d> subPointList in subCurvesPoints)
        {
          // The normal vectors and the return code are discarded, and both domain bounds are
          // passed as 0; MapPointsOnCurveToTarget forwards them instead.
          Utility.GetMappedPointsOnTarget(guid, subPointList.ToArray(), out Point3d[] pointsOn3d, out Vector3d[] _, pull, from3dTo2d, 0, 0);
          tmpList2.Add(new List<Point3d>(pointsOn3d));
        }

        curvesSubCurvesPointsOn3d[i] = tmpList2;
      });

      return curvesSubCurvesPointsOn3d;
    }

    internal static List<List<Point3d>> MapPointsOnCurveToTarget(List<List<Point3d>> subCurvesPoints, string guid, bool pull, bool from3dTo2d, double nsDomainMin = 0, double nsDomainMax = 0)
    {
      var tmpList2 = new List<List<Point3d>>();

      foreach (List<Point3d> subPointList in subCurvesPoints)
      {
        // Sequential form for one curve's pieces; the caller's domain bounds are forwarded to
        // every call.
        Utility.GetMappedPointsOnTarget(guid, subPointList.ToArray(), out Point3d[] pointsOn3d, out Vector3d[] _, pull, from3dTo2d, nsDomainMin, nsDomainMax);
        tmpList2.Add(new List<Point3d>(pointsOn3d));
      }

      return tmpList2;
    }

    internal static List<Curve> CreateCurvesFromPoints(List<List<List<Point3d>>> curvesSubCurvesPointsOn3d, List<List<bool>> curvesSubCurvesPeriodicStatus)
    {
      var curvesSubCurvesOn3d = new List<List<Curve>>();
      for (int i = 0; i < curvesSubCurvesPointsOn3d.Count; i++)
      {
        curvesSubCurvesOn3d.Add(new List<Curve>());
      }

      Parallel.For(0, curvesSubCurvesPointsOn3d.Count, (int i) =>
      {
        List<List<Point3d>> ptListList = curvesSubCurvesPointsOn3d[i];
        var thisCurvesOn3d = new List<Curve>();

        for (int j = 0; j < ptListList.Count; j++)
        {
          List<Point3d> pts = ptListList[j];
          // Empty point runs are skipped while j keeps counting, so each periodic flag stays
          // aligned with its own piece.
          if (pts.Count == 0)
          {
            continue;
          }

          CurveKnotStyle extraKnotStyle = CurveKnotStyle.Uniform;
          // Periodic pieces are rebuilt with periodic knots so the interpolated curve closes
          // smoothly.
          if (curvesSubCurvesPeriodicStatus[i][j])
          {
            extraKnotStyle = CurveKnotStyle.UniformPeriodic;
          }

          Curve pCurveTemp = Curve.CreateInterpolatedCurve(pts, 3, extraKnotStyle);
          thisCurvesOn3d.Add(pCurveTemp);
        }

        curvesSubCurvesOn3d[i] = thisCurvesOn3d;
      });

      var curvesOn3d = new List<Curve>();
      foreach (List<Curve> subCurves in curvesSubCurvesOn3d)
      {
        // Pieces are joined only within their own source curve, using the document's absolute
        // tolerance and without preserving direction. The results are flattened, so the returned
        // count need not equal the number of input curves.
        Curve[] joinedCurves = Curve.JoinCurves(subCurves, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, false);
        curvesOn3d.AddRange(joinedCurves);
      }

      return curvesOn3d;
    }

    internal static Curve[] CreateCurveFromPoints(List<List<Point3d>> subCurvesPointsListOn3d, List<bool> subCurvesPeriodicStatus)
    {
      var curvesOn3dIsCircleList = new List<Curve>();
      for (int i = 0; i < subCurvesPointsListOn3d.Count; i++)
      {
        List<Point3d> curvePt3ds = subCurvesPointsListOn3d[i];
        // An exception while building one piece, a missing periodic flag included, is swallowed;
        // only that piece is left out of the join.
        try
        {
          if (curvePt3ds.Count == 0)
          {
            continue;
          }

          CurveKnotStyle knotStyle = CurveKnotStyle.Uniform;
          if (subCurvesPeriodicStatus[i])
          {
            knotStyle = CurveKnotStyle.UniformPeriodic;
          }

          Curve tempCurve = Curve.CreateInterpolatedCurve(curvePt3ds, 3, knotStyle);
          curvesOn3dIsCircleList.Add(tempCurve);
        }
        catch (Exception)
        {

        }
      }

      // All surviving pieces are joined using the document's absolute tolerance, with direction
      // not preserved.
      return Curve.JoinCurves(curvesOn3dIsCircleList, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, false);
    }
  }
}
