using System;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Defines a location on a curve. Supported inputs are:
  /// <list type="bullet">
  /// <item>Parameter.</item>
  /// <item>Point.</item>
  /// <item>Relative length.</item>
  /// <item>Absolute length.</item>
  /// </list>
  /// </summary>
  [IoId("00000000-11ac-438f-9612-6833666f90d0")]
  public readonly struct CurveLocus : IStorable, IEquatable<CurveLocus>, IComparable<CurveLocus>
  {
    #region constructor
    private CurveLocus(CurveLocusKind kind,
      object value)
    {
      Kind = kind;
      Value = value;
    }

    /// <summary>
    /// Deserialises a new instance of this struct.
    /// </summary>
    /// <param name="reader">The reader that provides data.</param>
    public CurveLocus(IReader reader)
    {
      // The kind is written before the value and must be read first to choose the value's type.
      // Every kind except Point stores a double.
      Kind = (CurveLocusKind)reader.Integer32("Kind");
      if (Kind == CurveLocusKind.Point)
        Value = reader.Point3d("Value");
      else
        Value = reader.Number64("Value");
    }
    #endregion

    #region serialisation
    
    /// <summary>
    /// Serialises this instance to a writer.
    /// </summary>
    /// <param name="writer">The writer that receives data.</param>
    void IStorable.Store(IWriter writer)
    {
      writer.Integer32("Kind", (int)Kind);
      if (Kind == CurveLocusKind.Point)
        writer.Point3d("Value", P);
      else
        writer.Number64("Value", N);
    }
    #endregion
    #region casts
    /// <summary>
    /// Implicitly casts a scalar parameter as a curve locus.
    /// </summary>
    /// <param name="parameter">The parameter value.</param>
    public static implicit operator CurveLocus(double parameter)
    {
      return FromParameter(parameter);
    }

    /// <summary>
    /// Implicitly casts a point as a curve locus.
    /// </summary>
    /// <param name="point">The point value.</param>
    public static implicit operator CurveLocus(Point3d point)
    {
      return FromPoint(point);
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the kind of this locus instance.
    /// </summary>
    public CurveLocusKind Kind { get; }

    /// <summary>
    /// Gets the scalar or point value.
    /// </summary>
    public object Value { get; }

    /// <summary>
    /// Valid only for non-point kinds. The unboxing cast throws when Value holds a point.
    /// </summary>
    private double N
    {
      get
      {
        return (double)Value;
      }
    }

    /// <summary>
    /// Valid only for the Point kind.
    /// </summary>
    private Point3d P
    {
      get
      {
        return (Point3d)Value;
      }
    }
    #endregion

    #region methods
    #region strings
    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    /// <returns>A string representation of this instance.</returns>
    public override string ToString()
    {
      return ToString(NumberFormat.Honest);
    }

    /// <summary>
    /// Returns a string representation of this instance.
    /// </summary>
    /// <returns>A string representation of this instance.</returns>
    public string ToString(NumberFormat format)
    {
      switch (Kind)
      {
        case CurveLocusKind.Parameter:
          return "t:" + format.Format(N);

        case CurveLocusKind.Length:
          return "length:" + format.Format(N);

        case CurveLocusKind.Ratio:
          return "ratio:" + format.Format(N);

        case CurveLocusKind.Point:
          return "point:("
            + format.Format(P.X) + ","
            + format.Format(P.Y) + ","
            + format.Format(P.Z) + ")";

        default:
          throw new ArgumentException("Unknown locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Parses text into a curve locus.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <returns>A parsing result.</returns>
    public static Result<CurveLocus> TryParse(string text)
    {
      // The percent form is tried first. Otherwise a bare number would be accepted before the
      // suffix is seen; "25%" gives a ratio of 0.25.
      text = text.Trim();
      if (text.EndsWith("%")
        && Maths.Parse(text.Substring(0, text.Length - 1).Trim(), out double pctValue))
      {
        return Result<CurveLocus>.Succeed(
          FromRatio(pctValue / 100.0),
          text,
          0,
          int.MaxValue);
      }

      // A bare number with no prefix is a parameter, which matches the implicit cast from double.
      if (Maths.Parse(text, out double value))
      {
        return Result<CurveLocus>.Succeed(
          FromParameter(value),
          text,
          0,
          int.MaxValue);
      }

      if (text.StartsWith("t:", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("parameter:", StringComparison.OrdinalIgnoreCase))
      {
        if (Maths.Parse(text.Substring(":"), out value))
        {
          return Result<CurveLocus>.Succeed(
            FromParameter(value),
            text,
            0,
            int.MaxValue);
        }
      }

      if (text.StartsWith("l:", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("length:", StringComparison.OrdinalIgnoreCase))
      {
        if (Maths.Parse(text.Substring(":"), out value))
        {
          return Result<CurveLocus>.Succeed(
            FromLength(value),
            text,
            0,
            int.MaxValue);
        }
      }

      if (text.StartsWith("r:", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("ratio:", StringComparison.OrdinalIgnoreCase))
      {
        // A ratio with a percent suffix is scaled down. For example, "r:50%" gives 0.5, while
        // "r:0.5" stays 0.5.
        var percentage = text.EndsWith("%");
        // Trimming changes the text that is passed on to the result.
        if (percentage)
          text = text.TrimEnd('%');

        if (Maths.Parse(text.Substring(":"), out value))
        {
          return Result<CurveLocus>.Succeed(
            FromRatio(percentage ? 0.01 * value : value),
            text,
            0,
            int.MaxValue);
        }
      }

      if (text.StartsWith("p:", StringComparison.OrdinalIgnoreCase)
        || text.StartsWith("point:", StringComparison.OrdinalIgnoreCase))
      {
        if (Point3d.TryParse(text.Substring(":"), out var point))
        {
          return Result<CurveLocus>.Succeed(
            FromPoint(point),
            text,
            0,
            int.MaxValue);
        }
      }

      return Result<CurveLocus>.Fail(
          "Invalid curve locus notation.",
          text,
          0,
          int.MaxValue);
    }
    #endregion

    #region hash and equalities
    /// <inheritdoc/>
    public override int GetHashCode()
    {
      // Hashing the formatted text keeps equal loci at equal hashes, provided the Honest format
      // tells apart values that Equals treats as different.
      var key = ToString();
      return key.GetHashCode();
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
      if (obj is CurveLocus locus)
        return Equals(locus);
      else
        return false;
    }

    /// <inheritdoc/>
    public bool Equals(CurveLocus other)
    {
      if (Kind != other.Kind)
        return false;

      switch (Kind)
      {
        case CurveLocusKind.Parameter:
        case CurveLocusKind.Length:
        case CurveLocusKind.Ratio:
          return N.Equals(other.N);

        case CurveLocusKind.Point:
          return P.Equals(other.P);

        default:
          return false;
      }
    }
    #endregion

    #region inequalities
    /// <inheritdoc/>
    public int CompareTo(CurveLocus other)
    {
      // Ordering is by kind first, so parameters, lengths, ratios and points each sort as a group.
      // Values are compared only within the same kind.
      var order = Kind.CompareTo(other.Kind);
      if (order != 0)
        return order;

      switch (Kind)
      {
        case CurveLocusKind.Parameter:
        case CurveLocusKind.Length:
        case CurveLocusKind.Ratio:
          return N.CompareTo(other.N);

        case CurveLocusKind.Point:
          return P.CompareTo(other.P);
      }

      // Reached only for an unknown kind. ToString throws for such a kind, so this comparison
      // fails as well.
      var left = ToString();
      var right = other.ToString();
      return left.CompareTo(right);
    }
    #endregion

    #region resolving
    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="curve">The curve to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Curve curve, out double parameter)
    {
      if (curve is null)
      {
        parameter = 0.0;
        return false;
      }

      switch (Kind)
      {
        case CurveLocusKind.Parameter:
          parameter = N;
          return true;

        case CurveLocusKind.Length:
          // Exact zero skips the length search and returns the domain start directly.
          if (N == 0)
          {
            parameter = curve.Domain.T0;
            return true;
          }
          return curve.LengthParameter(N, out parameter);

        case CurveLocusKind.Ratio:
          // The exact ends 0 and 1 map straight to the domain limits, so the normalised-length
          // search never has to land on an end.
          if (N == 0)
          {
            parameter = curve.Domain.T0;
            return true;
          }
          else if (N == 1)
          {
            parameter = curve.Domain.T1;
            return true;
          }
          return curve.NormalizedLengthParameter(N, out parameter);

        case CurveLocusKind.Point:
          return curve.ClosestPoint(P, out parameter);

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="line">The line to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Line line, out double parameter)
    {
      switch (Kind)
      {
        case CurveLocusKind.Parameter:
        // A line's parameter already runs from 0 to 1 along its length, so a ratio is used as it
        // is.
        case CurveLocusKind.Ratio:
          parameter = N;
          return true;

        case CurveLocusKind.Length:
          if (N == 0)
          {
            parameter = 0.0;
            return true;
          }
          // Divides the length by the line length. For example, 3 on a 12 unit line gives 0.25. A
          // zero-length line gives an infinite or NaN result, but true is still returned.
          parameter = N / line.Length;
          return true;

        case CurveLocusKind.Point:
          parameter = line.ClosestParameter(P);
          return true;

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="polyline">The polyline to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Polyline polyline, out double parameter)
    {
      switch (Kind)
      {
        case CurveLocusKind.Parameter:
          parameter = N;
          return true;

        case CurveLocusKind.Ratio:
          // The ratio becomes an absolute length first. For example, 0.5 on a 20 unit polyline
          // looks up length 10.
          parameter = polyline.ParameterAtLength(polyline.Length * N);
          return true;

        case CurveLocusKind.Length:
          if (N == 0)
          {
            parameter = 0.0;
            return true;
          }
          parameter = polyline.ParameterAtLength(N);
          return true;

        case CurveLocusKind.Point:
          parameter = polyline.ClosestParameter(P);
          return true;

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="rectangle">The rectangle to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Rectangle3d rectangle,
      out double parameter)
    {
      // Rectangles and triangles resolve as their closed polylines, so parameters count corners
      // from the first one.
      return ResolveToParameter(rectangle.ToPolyline(), out parameter);
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="triangle">The triangle to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Triangle triangle, out double parameter)
    {
      return ResolveToParameter(triangle.ToPolyline(), out parameter);
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="circle">The circle to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Circle circle,
      out double parameter)
    {
      switch (Kind)
      {
        case CurveLocusKind.Parameter:
          parameter = N;
          return true;

        case CurveLocusKind.Ratio:
          // Circle parameters are angles in radians, so a ratio of 0.25 gives about 1.5708.
          parameter = Math.PI * 2.0 * N;
          return true;

        case CurveLocusKind.Length:
          if (N == 0)
          {
            parameter = 0.0;
            return true;
          }
          // The length becomes an angle. For example, 5 on a circle of circumference 20 gives a
          // quarter turn, about 1.5708.
          parameter = Math.PI * 2.0 * N / circle.Circumference;
          return true;

        case CurveLocusKind.Point:
          circle.ClosestParameter(P, out parameter);
          return true;

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="curve">The curve to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(Arc curve,
      out double parameter)
    {
      // A ratio or length counts over the arc's own span from its start angle. Other kinds resolve
      // on the arc's full circle.
      switch (Kind)
      {
        case CurveLocusKind.Ratio:
          parameter = curve.AngleDomain.ParameterAt(N);
          return true;

        case CurveLocusKind.Length:
          parameter = curve.AngleDomain.T0 + N / curve.Radius;
          return true;
      }
      var circle = new Circle(curve.Plane, curve.Radius);
      return ResolveToParameter(circle, out parameter);
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="curve">The curve to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(object curve,
      ICurveAssistant assistant,
      out double parameter)
    {
      parameter = 0.0;
      if (curve is null)
        return false;

      // An assistant is looked up by runtime type only when the caller passes none. An unsupported
      // type returns false.
      assistant ??= TypeAssistantServer.FindCurveAssistant(curve.GetType());
      if (assistant is null)
        return false;

      switch (Kind)
      {
        case CurveLocusKind.Parameter:
          parameter = N;
          return true;

        case CurveLocusKind.Length:
          return assistant.ParameterAtLength(curve, N, out parameter);

        case CurveLocusKind.Ratio:
          var length = assistant.GetLength(curve);
          return assistant.ParameterAtLength(curve, N * length, out parameter);

        case CurveLocusKind.Point:
          parameter = assistant.FindClosestParameter(curve, P);
          // The assistant reports failure as NaN rather than through a return flag.
          return !double.IsNaN(parameter);

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Resolves this locus to a parameter.
    /// </summary>
    /// <param name="curve">The curve to resolve against.</param>
    /// <param name="parameter">The resulting parameter.</param>
    public bool ResolveToParameter(object curve,
      ICurveAssistant assistant,
      Curve rhinoCurve,
      out double parameter)
    {
      parameter = 0.0;
      if (curve is null)
        return false;

      if (rhinoCurve is null)
        return false;

      // Length, ratio and point resolve on the Rhino curve alone. Only a raw parameter belongs to
      // the other curve and has to be translated.
      switch (Kind)
      {
        case CurveLocusKind.Length:
          // Values within 1e-16 of 0 or 1 snap to the domain ends, which avoids length-search
          // error at the ends.
          if (Math.Abs(N) < 1e-16)
          {
            parameter = rhinoCurve.Domain.Min;
            return true;
          }
          return rhinoCurve.LengthParameter(N, out parameter);

        case CurveLocusKind.Ratio:
          if (Math.Abs(N) < 1e-16)
          {
            parameter = rhinoCurve.Domain.Min;
            return true;
          }
          else if (Math.Abs(1 - N) < 1e-16)
          {
            parameter = rhinoCurve.Domain.Max;
            return true;
          }
          return rhinoCurve.NormalizedLengthParameter(N, out parameter);

        case CurveLocusKind.Point:
          // Points lying on the start or end snap to the exact domain limits, so closed curves do
          // not resolve their seam point to the wrong end.
          if (P.DistanceTo(rhinoCurve.PointAtStart) < 1e-16)
          {
            parameter = rhinoCurve.Domain.Min;
            return true;
          }
          if (P.DistanceTo(rhinoCurve.PointAtEnd) < 1e-16)
          {
            parameter = rhinoCurve.Domain.Max;
            return true;
          }
          return rhinoCurve.ClosestPoint(P, out parameter);

        case CurveLocusKind.Parameter:
          parameter = ToRhinoParameter(curve, assistant, N, rhinoCurve);
          if (double.IsNaN(parameter))
          {
            parameter = 0.0;
            return false;
          }
          return true;

        default:
          throw new ArgumentException("Unrecognised curve locus kind: " + Kind);
      }
    }

    /// <summary>
    /// Estimates the parameter on a Rhino.Geometry.Curve based on
    /// the parameter on an unknown curve.
    /// </summary>
    /// <param name="unknownCurve">The curve on which specified parameter is used.</param>
    /// <param name="assistant">The assistant to help in the translation.</param>
    /// <param name="parameter">The parameter on the unknown curve.</param>
    /// <param name="rhinoCurve">The Rhino.Geometry.Curve on which to resolve a parameter.</param>
    /// <returns>The resolved parameter or <see cref="Double.NaN"/> on failure.</returns>
    public static double ToRhinoParameter(object unknownCurve,
      ICurveAssistant assistant,
      double parameter,
      Curve rhinoCurve)
    {
      if (rhinoCurve is null)
        return double.NaN;

      if (unknownCurve is null)
        return double.NaN;

      // Reference equality: the same object needs no mapping.
      if (unknownCurve == rhinoCurve)
        return parameter;

      if (unknownCurve is Curve curve)
        return LinearMap(curve.Domain, rhinoCurve.Domain, parameter);

      // Each known value type maps from its own natural domain. For example, a Line runs from 0 to
      // 1, a Circle from 0 to 2π, and a Triangle and a Rectangle from 0 to their segment counts.
      if (unknownCurve is Line && rhinoCurve is LineCurve)
        return LinearMap(new Interval(0, 1), rhinoCurve.Domain, parameter);

      if (unknownCurve is Circle && rhinoCurve is ArcCurve)
        return LinearMap(new Interval(0, Math.PI * 2.0), rhinoCurve.Domain, parameter);

      if (unknownCurve is Arc arc && rhinoCurve is ArcCurve)
        return LinearMap(arc.AngleDomain, rhinoCurve.Domain, parameter);

      if (unknownCurve is Polyline polyline
        && rhinoCurve is PolylineCurve)
      {
        // This range is 0 to the segment count.
        return LinearMap(new Interval(0, polyline.SegmentCount), rhinoCurve.Domain, parameter);
      }

      if (unknownCurve is Triangle && rhinoCurve is PolylineCurve)
        return LinearMap(new Interval(0, 3), rhinoCurve.Domain, parameter);

      if (unknownCurve is Rectangle3d && rhinoCurve is PolylineCurve)
        return LinearMap(new Interval(0, 4), rhinoCurve.Domain, parameter);

      assistant = assistant ?? TypeAssistantServer.FindCurveAssistant(unknownCurve.GetType());
      if (assistant is null)
        return double.NaN;

      // Fallback: evaluate the point on the unknown curve and project it onto the Rhino curve.
      // This is approximate where the curves differ.
      var point = assistant.EvaluatePosition(unknownCurve, parameter);
      if (!rhinoCurve.ClosestPoint(point, out var result))
        return double.NaN;

      return result;
    }

    /// <summary>
    /// Estimates the parameter on an unknown curve based on a parameter on a Rhino.Geometry.Curve.
    /// </summary>
    /// <param name="rhinoCurve">The Rhino.Geometry.Curve providing the parameter.</param>
    /// <param name="parameter">The parameter on the curve.</param>
    /// <param name="unknownCurve">The curve on which to resolve a parameter.</param>
    /// <param name="assistant">The assistant to help in the translation.</param>
    /// <returns>The resolved parameter or <see cref="Double.NaN"/> on failure.</returns>
    public static double FromRhinoParameter(Curve rhinoCurve, 
      double parameter,
      object unknownCurve,
      ICurveAssistant assistant)
    {
      if (rhinoCurve is null)
        return double.NaN;

      if (unknownCurve is null)
        return double.NaN;

      if (unknownCurve == rhinoCurve)
        return parameter;

      if (unknownCurve is Curve unknownRhinoCurve)
        return LinearMap(rhinoCurve.Domain, unknownRhinoCurve.Domain, parameter);

      assistant = assistant ?? TypeAssistantServer.FindCurveAssistant(unknownCurve.GetType());
      if (assistant is null)
        return double.NaN;

      // The reverse fallback matches the arc length from the start, not the position.
      var length = rhinoCurve.GetLength(new Interval(rhinoCurve.Domain.T0, parameter));
      if (!assistant.ParameterAtLength(unknownCurve, length, out var result))
        return double.NaN;

      return result;
    }

    private static double LinearMap(Interval source, Interval target, double value)
    {
      // Equal intervals skip normalising, so values pass through exactly. Otherwise the mapping is
      // linear; for example, 5 in [0,10] becomes 0.5 in [0,1].
      if (source == target)
        return value;
      else
        return target.ParameterAt(source.NormalizedParameterAt(value));
    }
    #endregion
    #endregion
    #region construction
    /// <summary>
    /// Returns a new curve locus based on a parameter.
    /// </summary>
    /// <param name="parameter">The parameter on the curve.</param>
    /// <returns>A curve locus instance.</returns>
    public static CurveLocus FromParameter(double parameter)
    {
      return new CurveLocus(CurveLocusKind.Parameter, parameter);
    }

    /// <summary>
    /// Returns a new curve locus based on a length.
    /// </summary>
    /// <param name="length">The length value.</param>
    /// <returns>A curve locus instance.</returns>
    public static CurveLocus FromLength(double length)
    {
      return new CurveLocus(CurveLocusKind.Length, length);
    }

    /// <summary>
    /// Returns a new curve locus based on a ratio relative to length.
    /// </summary>
    /// <param name="ratio">The ratio, between 0 and 1, relative to the domain.</param>
    /// <returns>A curve locus instance.</returns>
    public static CurveLocus FromRatio(double ratio)
    {
      return new CurveLocus(CurveLocusKind.Ratio, ratio);
    }

    /// <summary>
    /// Returns a new curve locus based on a point.
    /// </summary>
    /// <param name="point">The point on or near the curve.</param>
    /// <returns>A curve locus instance.</returns>
    public static CurveLocus FromPoint(Point3d point)
    {
      return new CurveLocus(CurveLocusKind.Point, point);
    }
    #endregion
  }
}
