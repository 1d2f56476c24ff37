using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Runtime;

using DrawColor = System.Drawing.Color;
using BCLMath = System.Math;
using RhinoMath = Rhino.RhinoMath;

using Grasshopper2.Types.Assistant;
using eto = global::Eto;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Extension helpers over RhinoCommon types, plus a shared throttle that decides whether a redraw
  /// can run synchronously or must go through each view's own redraw.
  /// </summary>
  public static class RhinoCommonExtensionMethods
  {
    private static long _lastFrame;
    private static bool _frameWatcherAttached;
    /// <summary>
    /// Sixteen milliseconds expressed in stopwatch ticks, roughly one frame at 60 Hz; with a
    /// frequency of 10,000,000 this is 160,000 ticks.
    /// </summary>
    private static readonly long _frameIntervalTicks = Stopwatch.Frequency * 16L / 1000L;
    private static readonly bool _runningOnWindows = HostUtils.RunningOnWindows;

    #region Rhino.Display extensions
    /// <summary>
    /// Invert the front and back facings of a given display material.
    /// </summary>
    /// <param name="material">material to operate on.</param>
    /// <returns>inverted material.</returns>
    public static DisplayMaterial Invert(this DisplayMaterial material)
    {
      // A one-sided material has no back values to swap, so the caller gets a copy instead of a
      // material with its back facings set from defaults.
      if (!material.IsTwoSided)
        return new DisplayMaterial(material);

      return new DisplayMaterial {
          Shine = material.BackShine,
          Diffuse = material.BackDiffuse,
          Emission = material.BackEmission,
          Specular = material.BackSpecular,
          Transparency = material.BackTransparency,
          BackShine = material.Shine,
          BackDiffuse = material.Diffuse,
          BackEmission = material.Emission,
          BackSpecular = material.Specular,
          BackTransparency = material.Transparency,
          IsTwoSided = true
        };
    }

    /// <summary>
    /// Draw a (non-filled) sphere.
    /// </summary>
    /// <param name="display">Custom display.</param>
    /// <param name="sphere">Sphere to draw.</param>
    public static void AddSphere(this CustomDisplay display, Sphere sphere)
    {
      foreach (var circle in SphereCircles(sphere))
        display.AddCircle(circle);
    }

    /// <summary>
    /// Draw a (non-filled) sphere.
    /// </summary>
    /// <param name="display">Custom display.</param>
    /// <param name="sphere">Sphere to draw.</param>
    /// <param name="colour">Colour of sphere.</param>
    /// <param name="thickness">Line thickness in pixels.</param>
    public static void AddSphere(this CustomDisplay display, Sphere sphere, DrawColor colour, int thickness)
    {
      foreach (var circle in SphereCircles(sphere))
        display.AddCircle(circle, colour, thickness);
    }

    /// <summary>
    /// Three great circles: the equator and two meridians a quarter turn apart, which together
    /// outline the sphere as wires.
    /// </summary>
    private static IEnumerable<Circle> SphereCircles(Sphere sphere)
    {
      yield return new Circle(sphere.EquatorialPlane, sphere.Radius);
      // The circle through both poles and the point at longitude zero is a meridian.
      yield return new Circle(sphere.SouthPole, sphere.NorthPole, sphere.PointAt(    0, 0));
      yield return new Circle(sphere.SouthPole, sphere.NorthPole, sphere.PointAt(BCLMath.PI / 2.0, 0));
    }
    #endregion

    #region Rhino.DocObjects extensions
    /// <summary>
    /// Test if any objects of the specified type are selectable.
    /// </summary>
    /// <param name="objects">Object table to search in.</param>
    /// <param name="type">Object type (can be bitwise enumeration).</param>
    /// <returns>True if any objects are both (a) selectable and (b) of the specified type.</returns>
    public static bool HasSelectableObjects(this ObjectTable objects, ObjectType type)
    {
      foreach (var rhObj in objects.FindByObjectType(type))
      {
        // An object that is already selected also counts, even when IsSelectable reports false for
        // it.
        if (rhObj.IsSelected(false) != 0 || rhObj.IsSelectable())
          return true;
      }
      return false;
    }
    #endregion

    #region RhinoDoc extensions
    /// <summary>
    /// Focus the Rhino document main window.
    /// </summary>
    /// <param name="doc">The document to focus the main window of.</param>
    public static void FocusWindowNAH(this RhinoDoc doc)
    {
      try
      {
        if (doc is null)
          RhinoApp.SetFocusToMainWindow();
        else
          RhinoApp.SetFocusToMainWindow(doc);
      }
      catch { /* Essentially yelling into the void, no need to bother user with no result */ }
    }

    /// <summary>
    /// A null document falls back to the active document, and nothing happens when there is none
    /// either.
    /// </summary>
    public static void RedrawAndReturnImmediately(this RhinoDoc document)
    {
      // Rhino's redraw paths require the UI thread.
      if (!eto.Forms.Application.Instance.IsUIThread)
      {
        // The call is queued on the UI thread and this method returns without waiting for the
        // redraw.
        eto.Forms.Application.Instance.AsyncInvoke(() => RedrawAndReturnImmediately(document));
        return;
      }

      if (document is null)
      {
        document = RhinoDoc.ActiveDoc;
        if (document is null) return;
      }

      // When a synchronous redraw was issued, the per-view redraws below are skipped.
      if (RedrawSynchronouslyIfDue(document))
        return;

      foreach (var view in document.Views)
        view.Redraw();
    }

    /// <summary>
    /// Force a synchronous Rhino view redraw when a frame is due, returning
    /// true so the caller skips its async redraw. Returns false when not
    /// running on Windows, or when the last frame was drawn too recently.
    /// </summary>
    private static bool RedrawSynchronouslyIfDue(RhinoDoc document)
    {
      if (!_runningOnWindows) return false;

      // The handler is hooked once, on the first call, and only ever runs on the UI thread, so
      // this flag is not locked.
      if (!_frameWatcherAttached)
      {
        _frameWatcherAttached = true;
        // Every draw of an object pass inside a real view stamps the time, which is what the
        // throttle below compares against.
        DisplayPipeline.PreDrawObjects += (_, e) =>
        {
          if (e.Viewport?.ParentView != null)
            Interlocked.Exchange(ref _lastFrame, Stopwatch.GetTimestamp());
        };
      }

      long now  = Stopwatch.GetTimestamp();
      long last = Interlocked.Read(ref _lastFrame);

      // A zero stamp means no frame has been seen yet, so the first call always redraws
      // synchronously.
      if (last != 0 && (now - last) < _frameIntervalTicks)
        return false;

      document.Views.Redraw();
      return true;
    }
    #endregion

    #region CurveBooleanRegions extensions
    /// <summary>
    /// Return a sorted list of input curve indices which compose a region boundary.
    /// </summary>
    /// <param name="regions">CurveBooleanRegions which you got from <see cref="CurveBooleanXY"/> method.</param>
    /// <param name="regionIndex">Region index to get boundary indices of.</param>
    /// <param name="indexMap">
    /// Defaults to null, for which the resulting array will contain the original input curve indices. 
    /// You can also give a pre-sorted array which has equal length to the input curve array and sorted input curve indices start at 0, and they will be mapped to the indices you give here. 
    /// This might be useful for plugins which have sorted or separated curves from the original input array. 
    /// </param>
    public static int[] RegionIndices(this CurveBooleanRegions regions, int regionIndex, int[] indexMap = null)
    {
      // The result holds distinct indices, because one input curve can supply several segments to
      // the same region.
      var boundaryCount = regions.BoundaryCount(regionIndex);
      List<int> indices = new List<int>();
      int curveIndex;
      Interval t;
      bool forward;
      for (int i = 0; i < boundaryCount; ++i)
      {
        var segmentCount = regions.SegmentCount(regionIndex, i);
        for (int j = 0; j < segmentCount; ++j)
        {
          curveIndex = regions.SegmentDetails(regionIndex, i, j, out t, out forward);
          // Every curve index must be within indexMap, or an IndexOutOfRangeException is thrown.
          if (indexMap != null)
            curveIndex = indexMap[curveIndex];
          if (!indices.Contains(curveIndex))
            indices.Add(curveIndex);
        }
      }
      // Sorting happens after the mapping, so the output is ascending in the mapped indices.
      indices.Sort();
      return indices.ToArray();
    }
    #endregion

    #region Curve extensions
    /// <summary>
    /// Create closed curve using a line.
    /// </summary>
    /// <param name="curve">Curve</param>
    /// <returns>Return input curve if it is closed, otherwise a closed curve using a line between start and end will be returned</returns>
    public static Curve MakeClosedViaLine(this Curve curve)
    {
      if (curve.IsClosed)
        return curve;

      // The closing line runs from end to start so that the appended segment continues the curve's
      // direction.
      var line = new Line(curve.PointAtEnd, curve.PointAtStart);
      PolyCurve result = new PolyCurve();
      result.AppendSegment(curve);
      result.Append(line);
      return result;
    }

    /// <summary>
    /// Creates the arc between the same start and end points, leaving the start point in the opposite tangent direction.
    /// </summary>
    public static Arc Reflex(this Arc arc)
    {
      // The arc starts with the reversed tangent but keeps the same endpoints, so it sweeps the
      // complementary side of the circle.
      return new Arc(arc.StartPoint, -arc.TangentAt(arc.StartAngle), arc.EndPoint);
    }

    /// <summary>
    ///   Given an approximation of the geometric discontinuity of a <see cref="Curve"/> -- one of
    ///   <see cref="DiscontinuityLevel.GInfinity"/>, <see cref="DiscontinuityLevel.G5_Smooth"/>, <see
    ///   cref="DiscontinuityLevel.G4_Yankature"/>, <see cref="DiscontinuityLevel.G3_Jerkature"/>, <see
    ///   cref="DiscontinuityLevel.G2_Curvature"/>, <see cref="DiscontinuityLevel.G1_Tangency"/>, or <see
    ///   cref="DiscontinuityLevel.G0_Position"/> using <see cref="DiscontinuityType.Curvature"/> at a
    ///   specified parameter <paramref name="t"/>.
    /// </summary>
    /// <param name="curve">Curve for geometric discontinuity computation.</param>
    /// <param name="t">The parameter to check.</param>
    /// <param name="angleTolerance">The angle tolerance in radians to use for discontinuity check.</param>
    /// <param name="relativeTolerance">
    ///   The relative tolerance value used for criteria of higher discontinuities as listed below:
    ///   <para>
    ///     <see cref="DiscontinuityLevel.GInfinity"/> &lt; <see cref="DiscontinuityLevel.G5_Smooth"/>: (Cusp) In
    ///     practice, check for singular tangent that's non-zero.
    ///   </para>
    ///   <para>
    ///     <see cref="DiscontinuityLevel.G5_Smooth"/> &lt; <see cref="DiscontinuityLevel.G5_Smooth"/>: Check
    ///     for <code>|yank(t^-) - yank(t^+)| / max(yank(t1),yank(t2)) IsLessThan relativeTolerance</code>
    ///   </para>
    ///   <para>
    ///     <see cref="DiscontinuityLevel.G4_Yankature"/> &lt; <see cref="DiscontinuityLevel.G3_Jerkature"/>: Check
    ///     for <code>|jerk(t^-) - jerk(t^+)| / max(jerk(t1),jerk(t2)) IsLessThan relativeTolerance</code>
    ///   </para>
    ///   <para>
    ///     <see cref="DiscontinuityLevel.G3_Jerkature"/> &lt; <see cref="DiscontinuityLevel.G2_Curvature"/>:
    ///     Check for <code>|curvature(t^-) - curvature(t^+)| / max(curvature(t1),curvature(t2)) IsLessThan relativeTolerance</code>
    ///   </para>
    ///   <para>And similarly for the rest of the continuity lower than <see cref="DiscontinuityLevel.G3_Jerkature"/></para>
    /// </param>
    public static DiscontinuityLevel GetContinuityLevel(this Curve curve, double t, double angleTolerance = 0.01, double relativeTolerance = 0.01)
    {
      double t1 = t;
      double t2 = t;
      CurveEvaluationSide s1 = CurveEvaluationSide.Below;
      CurveEvaluationSide s2 = CurveEvaluationSide.Above;

      // Check if t is at either end of the domain
      if (t.NumbersBetween(curve.Domain.Min) < 16 || t.NumbersBetween(curve.Domain.Max) < 16)
      {
        if (curve.IsClosed)
        {
          // On a closed curve, the end approached from below is compared with the start approached
          // from above, so the seam is measured across the wrap.
          t1 = curve.Domain.Max;
          t2 = curve.Domain.Min;
          s1 = CurveEvaluationSide.Below;
          s2 = CurveEvaluationSide.Above;
        }
        else
        {
          // if open, then comparison shouldn't be evaluated
          return DiscontinuityLevel.G0_Position;
        }
      }
      else
      {
        // Check if t is out of range
        if (t < curve.Domain.Min || t > curve.Domain.Max)
          return DiscontinuityLevel.G0_Position;

        // Check if t is at a knot
        // If there's a knot, then check if t_minus and t_plus are continous
        bool tIsKnot = false;
        // Starting at span 1 means each span's minimum is an interior knot, and the curve's own
        // start is never tested here.
        for (int i = 1; i < curve.SpanCount; i++)
        {
          var spanDomain = curve.SpanDomain(i);
          var knot = spanDomain.Min;
          if (t.NumbersBetween(knot) < 16)
          {
            t1 = knot;
            t2 = knot;
            tIsKnot = true;
            break;
          }
        }
        if (!tIsKnot)
          return DiscontinuityLevel.GInfinity;
      }
      // if both t+ and t- are valid, then check if
      // t+ and t-DerivativeAt(t, 0) are equal
      // t+ and t-DerivativeAt(t, 1) are equal together with angle tolerance check
      // Check for discontinuity from G1_Continuous to G5_Continuous

      var c1 = curve.DerivativeAt(t1, 4, s1);
      var c2 = curve.DerivativeAt(t2, 4, s2);

      // Positions are compared with an absolute tolerance, whereas the higher orders below use
      // relative comparisons.
      if (!c1[0].EpsilonEquals(c2[0], RhinoMath.SqrtEpsilon))
        return DiscontinuityLevel.G0_Position;

      var tangent1 = c1[1];
      var tangent2 = c2[1];
      // A vanishing tangent on either side counts as a tangency break, because its direction
      // cannot be compared.
      if (tangent1.Length < Rhino.RhinoMath.ZeroTolerance || tangent2.Length < Rhino.RhinoMath.ZeroTolerance)
        return DiscontinuityLevel.G1_Tangency;
      tangent1.Unitize();
      tangent2.Unitize();
      if (Vector3d.VectorAngle(tangent1, tangent2) > angleTolerance)
        return DiscontinuityLevel.G1_Tangency;

      var v1 = c1[1];
      var a1 = c1[2];
      var v2 = c2[1];
      var a2 = c2[2];

      var curvature1 = ComputeCurvature(v1, a1);
      var curvature2 = ComputeCurvature(v2, a2);
      if (!VectorEquals(curvature1, curvature2, relativeTolerance))
        return DiscontinuityLevel.G2_Curvature;

      var jerk1 = ComputeJerk(v1, a1, c1[3]);
      var jerk2 = ComputeJerk(v2, a2, c2[3]);
      if (!VectorEquals(jerk1, jerk2, relativeTolerance))
        return DiscontinuityLevel.G3_Jerkature;

      // Yank comes from finite differences of jerk, because DerivativeAt is only asked for up to
      // the fourth derivative here.
      var yank1 = ComputeYank(curve, t1, s1);
      var yank2 = ComputeYank(curve, t2, s2);
      if (!VectorEquals(yank1, yank2, relativeTolerance))
        return DiscontinuityLevel.G4_Yankature;

      return DiscontinuityLevel.G5_Smooth;
    }

    /// <summary>
    /// The curvature vector is ((v × a) × v) / |v|³. For v = (1,0,0) and a = (0,2,0) this gives
    /// (0,2,0).
    /// </summary>
    static Vector3d ComputeCurvature(Vector3d v, Vector3d a)
    {
      double rr_d = BCLMath.Pow(v.Length, 3);

      // At zero speed the value is undefined, so zero is returned; two such zeros then compare as
      // equal in VectorEquals.
      if (rr_d < RhinoMath.ZeroTolerance)
      {
        return Vector3d.Zero;
      }

      return Vector3d.CrossProduct(Vector3d.CrossProduct(v, a), v) / rr_d;
    }

    /// <summary>
    /// This is the derivative of the curvature vector with respect to the parameter. It is built
    /// from velocity, acceleration and the third derivative.
    /// </summary>
    static Vector3d ComputeJerk(Vector3d v, Vector3d acceleration, Vector3d jerk)
    {
      double speed = v.Length;
      if (speed < RhinoMath.ZeroTolerance)
        return Vector3d.Zero;

      double speedCubed = BCLMath.Pow(speed, 3);
      double speedFifth = BCLMath.Pow(speed, 5);

      Vector3d cross_va = Vector3d.CrossProduct(v, acceleration);

      Vector3d term1 = Vector3d.CrossProduct(Vector3d.CrossProduct(v, jerk), v) / speedCubed;
      Vector3d term2 = Vector3d.CrossProduct(cross_va, acceleration) / speedCubed;
      Vector3d term3 = -3 * Vector3d.CrossProduct(cross_va, v) * (v * acceleration) / speedFifth;

      return term1 + term2 + term3;
    }

    static Vector3d ComputeYank(Rhino.Geometry.Curve curve, double t, Rhino.Geometry.CurveEvaluationSide side)
    {
      // The step is fixed in parameter units, so its relative size depends on how long the curve's
      // domain is.
      double h = 1e-6;

      double t_plus = t + h;
      // Clamping at a domain end makes the step one-sided, yet the divisor stays 2h.
      if (t_plus > curve.Domain.Max)
        t_plus = curve.Domain.Max;
      var c_plus = curve.DerivativeAt(t_plus, 3, side);

      double t_minus = t - h;
      if (t_minus < curve.Domain.Min)
        t_minus = curve.Domain.Min;
      var c_minus = curve.DerivativeAt(t_minus, 3, side);

      Vector3d jerk_plus = ComputeJerk(c_plus[1], c_plus[2], c_plus[3]);
      Vector3d jerk_minus = ComputeJerk(c_minus[1], c_minus[2], c_minus[3]);

      return (jerk_plus - jerk_minus) / (2 * h);
    }

    /// <summary>
    /// Two near-zero vectors count as equal. A single near-zero vector never equals a non-zero one,
    /// because no relative difference can be formed.
    /// </summary>
    private static bool VectorEquals(Vector3d v0, Vector3d v1, double relativeTolerance)
    {
      double v0_norm = v0.Length;
      double v1_norm = v1.Length;

      if (v0_norm < RhinoMath.ZeroTolerance && v1_norm < RhinoMath.ZeroTolerance)
        return true;
      if (v0_norm < RhinoMath.ZeroTolerance || v1_norm < RhinoMath.ZeroTolerance)
        return false;

      Vector3d diff = v0 - v1;
      double max_len = BCLMath.Max(v0_norm, v1_norm);
      // The difference is divided by the longer vector. For example, lengths 1.0 and 1.005
      // pointing the same way give 0.005 / 1.005, which is below 0.01.
      return diff.Length / max_len < relativeTolerance;
    }

    /// <summary>
    /// Finds cusps in a given curve's domain. 
    /// Cusps are defined as points where the left/right tangents to the curve are not well defined, 
    /// for example for the left tangent at point S, it's impossible to find a local subdomain U that is left-sided
    /// and where first tangent of U at S is defined for all points.
    /// </summary>
    /// <param name="curve">Curve to analyze</param>
    /// <returns>A list of parameters of cusps for a given curve.</returns>
    public static IEnumerable<double> FindCusps(this Rhino.Geometry.NurbsCurve curve)
    {
      for (int i = 0; i < curve.SpanCount; i++)
      {
        foreach (var param in FindCusps(curve, i))
        {
          yield return param;
        }
      }
    }

    /// <summary>
    /// Finds cusps in a given single-span NURBS curve domain. 
    /// Cusps are defined as points where the left/right tangents to the curve are not well defined, 
    /// for example for the left tangent at point S, it's impossible to find a local subdomain U that is left-sided
    /// and where first tangent of U at S is defined for all points.
    /// </summary>
    /// <param name="curve">Curve to analyze</param>
    /// <param name="spanIndex">Associated span index.</param>
    /// <returns>A list of parameters of cusps for a given curve.</returns>
    public static IEnumerable<double> FindCusps(Rhino.Geometry.NurbsCurve curve, int spanIndex)
    {

      var range = curve.SpanDomain(spanIndex);
      var t0 = range.Min;
      var t1 = range.Max;
      // Spans holding 64 or fewer representable doubles are skipped, since they are too short to
      // be sampled at 64 steps.
      if (t0.NumbersBetween(t1) <= 64)
        yield break;
      int samples = 64;
      double dt = (t1 - t0) / samples;

      // A zero start tangent stays zero, so the first reversal test compares against zero and
      // cannot fire.
      var prev = curve.DerivativeAt(t0, 1)[1];
      if (prev.Length > 0)
        prev.Unitize();

      for (int i = 1; i <= samples; i++)
      {
        double t = t0 + i * dt;
        var tan = curve.DerivativeAt(t, 1)[1];

        // A near-zero speed is a likely cusp; the minimum is then searched one step on each side
        // of the sample.
        if (tan.Length < RhinoMath.SqrtEpsilon)
        {
          // Zero derivative - check for reversal within this segment
          var param = MinimumDerivative(curve, t - dt, t + dt);
          if (!double.IsNaN(param))
          {
            yield return param;
            // Eight samples are skipped so the same cusp is not reported twice from neighbouring
            // samples.
            i += 8; // skip ahead
            if (i <= samples)
            {
              prev = curve.DerivativeAt(t0 + i * dt, 1)[1];
              if (prev.Length > 0)
                prev.Unitize();
            }
          }
        }
        else
        {
          // Non-zero derivative - check for direction reversal
          var t_unit = tan;
          t_unit.Unitize();

          // A dot product below -0.9 between unit tangents means a turn of more than about 154
          // degrees between two samples.
          if (prev * t_unit < -0.9)
          {
            // Direction reversed - minimum speed is within this segment
            var param = MinimumDerivative(curve, t - dt, t + dt);
            if (!double.IsNaN(param))
            {
              yield return param;
            }
            i += 8;
            if (i <= samples)
            {
              prev = curve.DerivativeAt(t0 + i * dt, 1)[1];
              if (prev.Length > 0)
                prev.Unitize();
            }
          }
          else
          {
            prev = t_unit;
          }
        }
      }
    }

    /// <summary>
    /// A ternary search for the parameter of lowest speed. It assumes the speed has a single
    /// minimum on [t0, t1], and it never returns NaN.
    /// </summary>
    static double MinimumDerivative(Rhino.Geometry.NurbsCurve curve, double t0, double t1)
    {
      const int maxRefinements = 32;
      for (int i = 0; i < maxRefinements; ++i)
      {
        // The search stops once the bracket is within 8 representable doubles, or after 32 rounds,
        // each of which keeps two thirds of the bracket.
        if (t0.NumbersBetween(t1) < 8)
          break;

        var t0_third = (2.0 * t0 + t1) * (1.0 / 3.0);
        var t1_third = (t0 + 2.0 * t1) * (1.0 / 3.0);
        var speed0_third = curve.DerivativeAt(t0_third, 1)[1].Length;
        var speed1_third = curve.DerivativeAt(t1_third, 1)[1].Length;

        if (speed0_third < speed1_third)
          t1 = t1_third;
        else
          t0 = t0_third;
      }
      return (t0 + t1) / 2.0;
    }

    #endregion  // Curve
  }

}
