/*
 * Adapts some value type T to the untyped ICurveAssistant contract by turning each instance into a
 * Rhino Curve through the single abstract ConvertToRhinoCurve, then answering every curve query
 * from that curve, mostly by handing it to one RhinoCurveCurveAssistant helper. Each explicit
 * interface member casts its object argument to T and forwards to the matching public virtual
 * method, so subclasses override only the typed versions and untyped callers follow. Every virtual
 * method converts first and, when conversion yields null, returns its own fallback (null, NaN, an
 * Unset value, an empty array or the input itself) without calling Rhino. Small value types for
 * discontinuities and end extensions complete the file.
 */
using System;
using static System.Math;
using Rhino;
using Rhino.Geometry;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistants;

namespace Grasshopper2.Types.Assistant
{
   /// <summary>Provides support for using types as curves inside Rhino.</summary>
   public abstract class CurveAssistant<T> : ICurveAssistant
   {
      /// <summary>
      /// Static fields of a generic class exist once per closed type, so each distinct T gets its
      /// own helper instance, shared by all assistants of that T; it performs the real work once
      /// the instance has been turned into a Rhino curve.
      /// </summary>
      static readonly RhinoCurveCurveAssistant _rhino = new RhinoCurveCurveAssistant();

      #region meta + constructor

      /// <summary>
      /// Subclasses get a non-reimplementation assistant: passing null leaves IsReimplementation
      /// false and ReimplementationBase null.
      /// </summary>
      protected CurveAssistant() : this(null) { }

      /// <summary>
      /// A non-null baseAssistant marks this assistant as a reimplementation of it. Type is always
      /// typeof(T), which is the type every explicit interface member casts its argument to.
      /// </summary>
      internal CurveAssistant(ICurveAssistant baseAssistant)
      {
         Type   = typeof(T);
         IsReimplementation   = baseAssistant is not null;
         ReimplementationBase = baseAssistant;
      }

      /// <inheritdoc/>
      public Type Type { get; }

      /// <inheritdoc/>
      public bool IsReimplementation { get; }
      /// <summary>
      /// Null unless the internal constructor received a base assistant.
      /// </summary>
      public ICurveAssistant ReimplementationBase { get; }
      #endregion

      /// <summary>
      /// The one conversion all other members build on; returning null tells each method to take
      /// its fallback path instead of touching Rhino.
      /// </summary>
      public abstract Curve ConvertToRhinoCurve(T instance);
      /// <summary>
      /// The null-conditional carries a null Rhino curve through as a null NURBS result instead of
      /// throwing.
      /// </summary>
      public virtual NurbsCurve ConvertToNurbsCurve(T instance) { return ConvertToRhinoCurve(instance)?.ToNurbsCurve(); }
      /// <summary>
      /// The cast throws InvalidCastException for an object of another type, and unboxing null to a
      /// value-type T throws NullReferenceException; for a reference T, null passes through to the
      /// typed method.
      /// </summary>
      NurbsCurve ICurveAssistant.ConvertToNurbsCurve(object instance) { return ConvertToNurbsCurve((T)instance); }
      Curve      ICurveAssistant.ConvertToRhinoCurve(object instance) { return ConvertToRhinoCurve((T)instance); }

      /// <summary>
      /// Returns null when there is no curve; otherwise the deviation and angle limits are passed
      /// unchanged to the helper.
      /// </summary>
      public virtual Polyline ConvertToPolyline(T instance, double deviation, double angle)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         return _rhino.ConvertToPolyline(curve, deviation, angle);
      }

      Polyline ICurveAssistant.ConvertToPolyline(object instance, double deviation, double angle)
      {
         return ConvertToPolyline((T)instance, deviation, angle);
      }

      /// <summary>
      /// With no curve, the input comes back as the only item, so callers still receive an array
      /// rather than null.
      /// </summary>
      public virtual object[] Explode(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return [instance];

         return _rhino.Explode(curve);
      }

      object[] ICurveAssistant.Explode(object instance) { return Explode((T)instance); }

      /// <summary>
      /// Same fallback as Explode: the unconverted instance is returned as a one-element array.
      /// </summary>
      public virtual object[] ExplodeRecursive(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return [instance];

         return _rhino.ExplodeRecursive(curve);
      }

      object[] ICurveAssistant.ExplodeRecursive(object instance) { return ExplodeRecursive((T)instance); }

      /// <summary>
      /// With no curve this returns null, unlike GetSpans and FindInflections, which return empty
      /// arrays.
      /// </summary>
      public virtual double[] DivideByCount(T instance, int count)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         return _rhino.DivideByCount(curve, count);
      }

      double[] ICurveAssistant.DivideByCount(object instance, int count)
      {
         return DivideByCount((T)instance, count);
      }

      public virtual double[] DivideByLength(T instance, double length)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         return _rhino.DivideByLength(curve, length);
      }

      double[] ICurveAssistant.DivideByLength(object instance, double length)
      {
         return DivideByLength((T)instance, length);
      }

      public virtual double[] DivideByDistance(T instance, double distance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         return _rhino.DivideByDistance(curve, distance);
      }

      double[] ICurveAssistant.DivideByDistance(object instance, double distance)
      {
         return DivideByDistance((T)instance, distance);
      }

      /// <summary>
      /// Returns null rather than an empty array when the instance has no curve form.
      /// </summary>
      public virtual double[] IntersectWith(T instance, Plane plane)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         return _rhino.IntersectWith(curve, plane);
      }

      double[] ICurveAssistant.IntersectWith(object instance, Plane plane)
      {
         return IntersectWith((T)instance, plane);
      }

      /// <summary>
      /// The result type differs between paths: the untouched T instance when there is no curve,
      /// otherwise whatever the helper builds from the Rhino curve.
      /// </summary>
      public virtual object FlipDirection(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return instance;

         return _rhino.FlipDirection(curve);
      }

      object ICurveAssistant.FlipDirection(object instance) { return FlipDirection((T)instance); }

      /// <summary>
      /// The curve is duplicated before its Domain is assigned, so the curve returned by
      /// ConvertToRhinoCurve is left unmodified. The returned value is a Rhino curve, not a T.
      /// </summary>
      public virtual object SetDomain(T instance, Interval domain)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return instance;

         curve        = curve.DuplicateCurve();
         curve.Domain = domain;
         return curve;
      }

      object ICurveAssistant.SetDomain(object instance, Interval domain) { return SetDomain((T)instance, domain); }

      /// <summary>
      /// Returns null when there is no curve, whereas SetDomain, FlipDirection and Extend hand back
      /// the original instance.
      /// </summary>
      public virtual object Trim(T instance, Interval domain)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return null;

         // The domain is tried as given first. If that fails and the interval runs backwards, for
         // example (8, 2), the curve is trimmed to (2, 8) and the piece is reversed. A decreasing
         // interval therefore yields the same segment running the other way.
         var trimmedCurve = curve.Trim(domain);
         if (trimmedCurve is null && domain.T0 > domain.T1)
         {
            trimmedCurve = curve.Trim(new Interval(domain.T1, domain.T0));
            trimmedCurve?.Reverse();
         }

         return trimmedCurve;
      }

      object ICurveAssistant.Trim(object instance, Interval domain) { return Trim((T)instance, domain); }

      /// <summary>
      /// Both halves are null when there is no curve; otherwise the helper assigns both out values.
      /// </summary>
      public virtual void Split(T instance, double parameter, out object below, out object above)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            below = null;
            above = null;
         }
         else _rhino.Split(curve, parameter, out below, out above);
      }

      void ICurveAssistant.Split(object instance, double parameter, out object below, out object above)
      {
         Split((T)instance, parameter, out below, out above);
      }

      /// <summary>
      /// Without a curve the instance is returned unextended, whatever the start and end extensions
      /// ask for.
      /// </summary>
      public virtual object Extend(T instance, CurveExtension start, CurveExtension end)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return instance;

         return _rhino.Extend(curve, start, end);
      }

      object ICurveAssistant.Extend(object instance, CurveExtension start, CurveExtension end)
      {
         return Extend((T)instance, start, end);
      }

      /// <summary>
      /// Rhino's own linearity test is used here, but the out overload below goes through the
      /// helper.
      /// </summary>
      public virtual bool IsLinear(T instance, double tolerance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return false;

         return curve.IsLinear(tolerance);
      }

      bool ICurveAssistant.IsLinear(object instance, double tolerance) { return IsLinear((T)instance, tolerance); }

      /// <summary>
      /// With no curve, callers must check for Line.Unset or a NaN deviation, since no bool result
      /// is returned.
      /// </summary>
      public virtual void IsLinear(T instance, out Line line, out double deviation)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            line      = Line.Unset;
            deviation = double.NaN;
         }
         else _rhino.IsLinear(curve, out line, out deviation);
      }

      void ICurveAssistant.IsLinear(object instance, out Line line, out double deviation)
      {
         IsLinear((T)instance, out line, out deviation);
      }

      public virtual bool IsPlanar(T instance, double tolerance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return false;

         return _rhino.IsPlanar(curve, tolerance);
      }

      bool ICurveAssistant.IsPlanar(object instance, double tolerance) { return IsPlanar((T)instance, tolerance); }

      /// <summary>
      /// With no curve, the results are Plane.Unset and a NaN deviation; otherwise the helper
      /// assigns both out values.
      /// </summary>
      public virtual void IsPlanar(T instance, out Plane plane, out double deviation)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            plane     = Plane.Unset;
            deviation = double.NaN;
         }
         else _rhino.IsPlanar(curve, out plane, out deviation);
      }

      void ICurveAssistant.IsPlanar(object instance, out Plane plane, out double deviation)
      {
         IsPlanar((T)instance, out plane, out deviation);
      }

      /// <summary>
      /// A missing curve reports false here and in IsPeriodic, so "not closed" and "no curve"
      /// cannot be told apart.
      /// </summary>
      public virtual bool IsClosed(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return false;

         return curve.IsClosed;
      }

      bool ICurveAssistant.IsClosed(object instance) { return IsClosed((T)instance); }

      public virtual bool IsPeriodic(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return false;

         return curve.IsPeriodic;
      }

      bool ICurveAssistant.IsPeriodic(object instance) { return IsPeriodic((T)instance); }

      /// <summary>
      /// Interval.Unset marks the missing curve case.
      /// </summary>
      public virtual Interval GetDomain(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Interval.Unset;

         return curve.Domain;
      }

      Interval ICurveAssistant.GetDomain(object instance) { return GetDomain((T)instance); }

      /// <summary>
      /// With no curve this returns an empty array, so the result can be iterated without a null
      /// check.
      /// </summary>
      public virtual Interval[] GetSpans(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return [];

         return _rhino.GetSpans(curve);
      }

      Interval[] ICurveAssistant.GetSpans(object instance) { return GetSpans((T)instance); }

      /// <summary>
      /// The null-conditional combined with "is true" folds a null curve and a failed ClosestPoint
      /// into the same NaN result; t is only returned when ClosestPoint reported success.
      /// </summary>
      public virtual double FindClosestParameter(T instance, Point3d point)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve?.ClosestPoint(point, out var t) is true) return t;

         return double.NaN;
      }

      double ICurveAssistant.FindClosestParameter(object instance, Point3d point)
      {
         return FindClosestParameter((T)instance, point);
      }

      public virtual double FindFurthestParameter(T instance, Point3d point)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return double.NaN;

         return _rhino.FindFurthestParameter(curve, point);
      }

      double ICurveAssistant.FindFurthestParameter(object instance, Point3d point)
      {
         return FindFurthestParameter((T)instance, point);
      }

      public virtual Discontinuity[] FindDiscontinuities(T instance, DiscontinuityLevel order)
      {
         // Discontinuities are found on the Rhino curve. Each one's parameter is then mapped back
         // by evaluating its point on that curve and passing the point to the virtual
         // FindClosestParameter for the instance. The returned parameters therefore follow
         // whatever parameterisation that method, possibly overridden, uses. A failed lookup gives
         // NaN for that entry, and the level is copied unchanged.
         var rhino = ConvertToRhinoCurve(instance);
         if (rhino is null || _rhino is null) return [];

         return _rhino.FindDiscontinuities(rhino, order).Convert(dc =>
                                                                 {
                                                                    var p = rhino.PointAt(dc.Parameter);
                                                                    return new Discontinuity(FindClosestParameter(instance
                                                                                                                , p), dc.Level);
                                                                 });
      }

      Discontinuity[] ICurveAssistant.FindDiscontinuities(object instance, DiscontinuityLevel order)
      {
         return FindDiscontinuities((T)instance, order);
      }

      /// <summary>
      /// Both extremes are NaN when there is no curve; the chained assignment sets them together.
      /// </summary>
      public virtual void FindPositionExtremes(T instance, Plane plane, out double minimum, out double maximum)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            minimum = maximum = double.NaN;
         }
         else _rhino.FindPositionExtremes(curve, plane, out minimum, out maximum);
      }

      void ICurveAssistant.FindPositionExtremes(object instance, Plane plane, out double minimum, out double maximum)
      {
         FindPositionExtremes((T)instance, plane, out minimum, out maximum);
      }

      /// <summary>
      /// Both curvature extremes are NaN when there is no curve; otherwise the helper assigns them.
      /// </summary>
      public virtual void FindCurvatureExtremes(T instance, out double minimum, out double maximum)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            minimum = maximum = double.NaN;
         }
         else _rhino.FindCurvatureExtremes(curve, out minimum, out maximum);
      }

      void ICurveAssistant.FindCurvatureExtremes(object instance, out double minimum, out double maximum)
      {
         FindCurvatureExtremes((T)instance, out minimum, out maximum);
      }

      public virtual double[] FindInflections(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return [];

         return _rhino.FindInflections(curve);
      }

      double[] ICurveAssistant.FindInflections(object instance) { return FindInflections((T)instance); }

      /// <summary>
      /// Without a curve, both end points are Point3d.Unset.
      /// </summary>
      public virtual void GetEndPoints(T instance, out Point3d start, out Point3d end)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            start = Point3d.Unset;
            end   = Point3d.Unset;
         }
         else _rhino.GetEndPoints(curve, out start, out end);
      }

      void ICurveAssistant.GetEndPoints(object instance, out Point3d start, out Point3d end)
      {
         GetEndPoints((T)instance, out start, out end);
      }

      /// <summary>
      /// Without a curve, both end tangents are Vector3d.Unset.
      /// </summary>
      public virtual void GetEndTangents(T instance, out Vector3d start, out Vector3d end)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            start = Vector3d.Unset;
            end   = Vector3d.Unset;
         }
         else _rhino.GetEndTangents(curve, out start, out end);
      }

      void ICurveAssistant.GetEndTangents(object instance, out Vector3d start, out Vector3d end)
      {
         GetEndTangents((T)instance, out start, out end);
      }

      /// <summary>
      /// Passing true to GetBoundingBox asks RhinoCommon for the accurate box rather than a quick
      /// estimate.
      /// </summary>
      public virtual BoundingBox BoundingBox(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Rhino.Geometry.BoundingBox.Unset;
         return curve.GetBoundingBox(true);
      }

      BoundingBox ICurveAssistant.BoundingBox(object instance) { return BoundingBox((T)instance); }

      public virtual Point3d EvaluatePosition(T instance, double parameter)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Point3d.Unset;
         return curve.PointAt(parameter);
      }

      Point3d ICurveAssistant.EvaluatePosition(object instance, double parameter)
      {
         return EvaluatePosition((T)instance, parameter);
      }

      /// <summary>
      /// The default tangent comes from Rhino's TangentAt on the converted curve; Vector3d.Unset
      /// marks a missing curve.
      /// </summary>
      public virtual Vector3d EvaluateTangent(T instance, double parameter, CurveEvaluationSide side)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Vector3d.Unset;

         return curve.TangentAt(parameter);
      }

      Vector3d ICurveAssistant.EvaluateTangent(object instance, double parameter, CurveEvaluationSide side)
      {
         return EvaluateTangent((T)instance, parameter, side);
      }

      public virtual Vector3d EvaluateCurvature(T instance, double parameter, CurveEvaluationSide side)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Vector3d.Unset;

         return _rhino.EvaluateCurvature(curve, parameter, side);
      }

      Vector3d ICurveAssistant.EvaluateCurvature(object instance, double parameter, CurveEvaluationSide side)
      {
         return EvaluateCurvature((T)instance, parameter, side);
      }

      /// <summary>
      /// Plane.Unset marks a missing curve; otherwise the helper builds the plane at the parameter
      /// on the requested side.
      /// </summary>
      public virtual Plane EvaluatePerpendicular(T instance, double parameter, CurveEvaluationSide side)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return Plane.Unset;

         return _rhino.EvaluatePerpendicular(curve, parameter, side);
      }

      Plane ICurveAssistant.EvaluatePerpendicular(object instance, double parameter, CurveEvaluationSide side)
      {
         return EvaluatePerpendicular((T)instance, parameter, side);
      }

      /// <summary>
      /// Even without a curve, the array has count + 1 entries, all Unset; for example, count 2
      /// yields three Unset vectors, so callers can index it the same way on both paths.
      /// </summary>
      public virtual Vector3d[] EvaluateDerivatives(T instance, double parameter, CurveEvaluationSide side, int count)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return ArrayEx.Create(Vector3d.Unset, count + 1);

         return _rhino.EvaluateDerivatives(curve, parameter, side, count);
      }

      Vector3d[] ICurveAssistant.EvaluateDerivatives(object instance, double parameter, CurveEvaluationSide side, int count)
      {
         return EvaluateDerivatives((T)instance, parameter, side, count);
      }

      /// <summary>
      /// NaN marks a missing curve, so a real zero length stays distinguishable.
      /// </summary>
      public virtual double GetLength(T instance)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null) return double.NaN;

         return curve.GetLength();
      }

      double ICurveAssistant.GetLength(object instance) { return GetLength((T)instance); }

      /// <summary>
      /// False with a NaN length when there is no curve; otherwise the helper supplies both the
      /// success flag and the length.
      /// </summary>
      public virtual bool LengthAtParameter(T instance, double parameter, out double length)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            length = double.NaN;
            return false;
         }

         return _rhino.LengthAtParameter(curve, parameter, out length);
      }

      bool ICurveAssistant.LengthAtParameter(object instance, double parameter, out double length)
      {
         return LengthAtParameter((T)instance, parameter, out length);
      }

      /// <summary>
      /// False with a NaN parameter when there is no curve; otherwise the helper supplies the flag
      /// and the parameter.
      /// </summary>
      public virtual bool ParameterAtLength(T instance, double length, out double parameter)
      {
         var curve = ConvertToRhinoCurve(instance);
         if (curve is null)
         {
            parameter = double.NaN;
            return false;
         }

         return _rhino.ParameterAtLength(curve, length, out parameter);
      }

      bool ICurveAssistant.ParameterAtLength(object instance, double length, out double parameter)
      {
         return ParameterAtLength((T)instance, length, out parameter);
      }

      /// <summary>
      /// Accepts a length that lies within a small slack outside [0, total] and clamps it into that
      /// range. The slack is the larger of RhinoMath.SqrtEpsilon and 1e-8 × total. For total 1000
      /// the slack is 1e-5, so 1000.000005 becomes 1000 and returns true, while 1000.1 returns
      /// false and is left unchanged. A NaN length or total, or a negative total, also returns
      /// false.
      /// </summary>
      protected static bool FitToLength(ref double length, double total)
      {
         if (double.IsNaN(length) || double.IsNaN(total) || total < 0) return false;
         var maxEpsilon = Max(RhinoMath.SqrtEpsilon, 1e-8 * total);
         if (length < -maxEpsilon || length > total + maxEpsilon) return false;

         if (length < 0) length = 0;
         else if (length > total) length = total;

         return true;
      }
   }

   /// <summary>
   /// Pairs a parameter with the continuity level found there; FindDiscontinuities sets the
   /// parameter in the instance's own parameterisation.
   /// </summary>
   public readonly struct Discontinuity
   {
      public Discontinuity(double parameter, DiscontinuityLevel level)
      {
         Parameter = parameter;
         Level     = level;
      }

      public double Parameter { get; }

      public DiscontinuityLevel Level { get; }
   }

   /// <summary>
   /// Describes how far and in what style to extend one curve end; Zero means a zero-length
   /// extension in the Line style.
   /// </summary>
   public struct CurveExtension
   {
      public CurveExtension(double length, CurveExtensionStyle style) { Length = length; Style = style; }
      public static CurveExtension Zero => new(0, CurveExtensionStyle.Line);

      public double Length { get; }

      public CurveExtensionStyle Style { get; }
   }
}
