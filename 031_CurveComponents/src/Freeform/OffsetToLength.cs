namespace CurveComponents.Freeform;

using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;

/// <summary>
/// A component which allows for offsetting a curve until a given length is reached.
/// </summary>
[IoId("00000000-d0c9-421b-9650-aaaf2facddb5")]
[Author("ObleDor")]
public sealed class OffsetToLength : ModularComponent, IPinCushion
{
  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetToLength" /> class.
  /// </summary>
  public OffsetToLength()
    : base(new Nomen("Offset To Length",
                     "Offset a curve until the given curve length is reached.",
                     "Curve",
                     "Freeform",
                     5,
                     Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetToLength" /> class.
  /// </summary>
  /// <param name="reader">Reader with which to read archived data.</param>
  public OffsetToLength(IReader reader)
    : base(reader)
  {
  }

  /// <inheritdoc />
  protected override void AddInputs(ModularInputAdder inputs)
  {
    var defaultLine = new Polyline(new[]
    {
      new Point3d(0, 0, 0),
      new Point3d(0, 1, 0),
      new Point3d(1, 1, 0),
    });
    inputs.RegularAdder.AddCurve("Curve", "Cr",
      "Curve to offset.", Access.Item, Requirement.MustExist).Set(defaultLine);
    inputs.RegularAdder.AddNumber("Length", "Ln",
      "Target length.", Access.Item, Requirement.MustExist).Set(5.0);
    inputs.RegularAdder.AddEnum<OffsetStyle>("Style", "St",
      "Offset style to use.", OffsetStyle.Round, Access.Item, Requirement.MustExist);
    OffsetCurve.AddHiddenPlane(inputs);
  }

  /// <inheritdoc />
  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    outputs.RegularAdder.AddCurve("Curve", "Cr",
      "Offset curve.", Access.Twig);
    outputs.RegularAdder.AddNumber("Distance", "Di",
      "Offset distance used to obtain result.", Access.Item);
  }

  /// <inheritdoc />
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
      yield return AngularTolerancePin.Id;
    }
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetItem<OffsetStyle>(2, out var style);
    // Input 2 holds the style, so the hidden plane added after it sits at index 3.
    PerformOffset(access, 0, 1, 3, style);
  }

  internal static void PerformOffset(
    IDataAccess access,
    int curveIndex,
    int lengthIndex,
    int planeIndex,
    OffsetStyle style)
  {
    // Read inputs
    access.GetItemWithCurveAssistant(curveIndex, out var curve, out var assistant);
    access.GetItem<double>(lengthIndex, out var targetLength);
    // Clamps the target length into (1e-12, 1e+24), so a zero or negative target never reaches the
    // search.
    access.RectifyDomain(ref targetLength, (1e-12, 1e+24), "target length");
    access.GetTolerance(out double absoluteTolerance);
    var angularTolerance = new Angle();
    access.GetTolerance(out angularTolerance);

    var baseCurve = assistant.ConvertToRhinoCurve(curve);
    if (baseCurve is null)
    {
      access.AddError("Invalid Curve",
                      "Curve could not be converted into a Rhino compliant type.");
      return;
    }

    // We project the input curve on the given construction plane.
    if (!OffsetCurve.FindOffsetPlane(access, planeIndex, baseCurve, out var plane))
      return;

    // We intentionally modify the curve - it's been copied anyway.
    if (ReferenceEquals(baseCurve, curve))
      baseCurve = baseCurve.DuplicateCurve();
    // Flattening onto the plane makes the measured length the planar length that the offset works
    // on.
    var xform = Transform.PlanarProjection(plane);
    baseCurve.Transform(xform);

    // Handle invalid cases
    if (HandleInvalidCases(access, baseCurve, style))
      return;

    // Handle analytic cases (circle, arc, rectangle, triangle)
    if (HandleAnalyticCases(access, curve, targetLength, style))
      return;

    // Find the offset distance and perform the operation
    var (offset, final, offsetCrvs) = FindOffsetForLength(baseCurve,
                                                          plane,
                                                          style,
                                                          targetLength,
                                                          absoluteTolerance,
                                                          angularTolerance.Radians);
    // NaN means the bisection never recorded a measurable offset, or the search domain could not
    // be found.
    if (double.IsNaN(offset) || double.IsNaN(final))
    {
      access.AddError("Failed Offset", "The offset operation failed for unknown reasons.");
      return;
    }
    else if (offsetCrvs.IsNullOrEmpty())
    {
      access.AddError("Empty Offset", "The offset operation yielded no curves.");
      return;
    }
    else if (Math.Abs(final - targetLength) > 0.1)
    {
      access.AddError("Incorrect Offset",
                      "No offset could be found which approximates the target length.");
      return;
    }
    else if (Math.Abs(final - targetLength) > absoluteTolerance)
    {
      access.AddWarning(
        "Inaccurate Offset",
        "The target length could only roughly be approximated.");
    }

    // Results are only written once every check has passed, so a failed offset leaves both outputs
    // unset.
    access.SetTwig(0, offsetCrvs);
    access.SetItem(1, offset);
  }

  static bool HandleInvalidCases(IDataAccess access, Curve curve, OffsetStyle style)
  {
    // Offsetting a line gives a line of the same length, so no distance can reach the target.
    if (curve.IsLinear(1e-4))
    {
      access.AddError(
        "Invalid Input",
        "Line offsets always retain the initial length and thus do not allow for a solution.");
      return true;
    }
    else if (style == OffsetStyle.Segment && curve.TryGetPolyline(out _))
    {
      access.AddError(
        "Incompatible Constraints",
        "A per-segment polyline offset always retains the initial length and thus "
        + "does not allow for a solution.");
      return true;
    }

    return false;
  }

  /// <summary>
  /// Solves circles, arcs, rectangles and triangles in closed form and skips the numeric search. It
  /// receives the unflattened input, so these shapes are offset in their own plane.
  /// </summary>
  static bool HandleAnalyticCases(
    IDataAccess access,
    object curve,
    double targetLength,
    OffsetStyle style)
  {
    if (curve is Curve baseCrv)
    {
      // An arc may come back as a full circle, so the arc branch below also covers closed circles.
      if (baseCrv.TryGetArc(out var arc, 1e-3))
        curve = arc;
      else if (baseCrv.TryGetPolyline(out var polyline))
        curve = polyline;
      else
        return false;
    }

    if (curve is Circle circle)
    {
      // Circumference is 2πr, so r = L / 2π. For example, a target of 10 gives a radius of about
      // 1.59.
      var newCircle = new Circle(circle.Plane, targetLength * 0.5 / Math.PI);
      access.SetTwig(0, new[] { newCircle });
      access.SetItem(1, newCircle.Radius - circle.Radius);
      return true;
    }
    else if (curve is Arc arc)
    {
      // This is the number of arc copies that fill a full circle. For example, a 90 degree arc
      // gives 4, so a 5 unit arc needs a circle of circumference 20.
      var circCircumference = Math.Abs(360 / arc.AngleDegrees);
      var fullCircle = new Circle(arc.Plane, circCircumference * targetLength * 0.5 / Math.PI);
      var newArc = new Arc(fullCircle, arc.AngleDomain);
      access.SetTwig(0, new[] { newArc });
      access.SetItem(1, newArc.Radius - arc.Radius);
      return true;
    }
    else if (curve is Rectangle3d rect)
    {
      var perim = rect.Circumference;
      // A sharp offset of a rectangle moves each of its four sides out by d. The perimeter then
      // grows by 8d, so d = (L - P) / 8. Shrinking always uses sharp corners, because rounding
      // cannot shorten the rectangle.
      if (style is OffsetStyle.Sharp or OffsetStyle.Loose || perim > targetLength)
      {
        // For example, a perimeter of 12 and a target of 20 gives an offset of 1.
        var offset = (targetLength - perim) / 8.0;
        var xInt = new Interval(rect.X.Min - offset, rect.X.Max + offset);
        var yInt = new Interval(rect.Y.Min - offset, rect.Y.Max + offset);
        var newRect = new Rectangle3d(rect.Plane, xInt, yInt);
        access.SetTwig(0, new[] { newRect });
        access.SetItem(1, offset);
        return true;
      }
      else if (style == OffsetStyle.Round)
      {
        // Rounded corners add a full circle's worth of arcs, 2πr, on top of the original
        // perimeter, so r = (L - P) / 2π.
        var roundness = (targetLength - perim) / 2.0 / Math.PI;
        rect = rect.Offset(roundness);
        if (rect.ToRounded(roundness) is Curve crv)
        {
          access.SetTwig(0, new[] { crv });
          access.SetItem(1, roundness);
          return true;
        }
      }
    }
    else if (curve is Grasshopper2.Types.Shapes.Triangle tri)
    {
      var perim = tri.Perimeter;
      if (style is OffsetStyle.Sharp or OffsetStyle.Loose || perim > targetLength)
      {
        // Offsetting a triangle by d changes its perimeter by d·P²/(2A), since the inradius is
        // 2A/P. Dividing the length difference by this factor gives d.
        var c = Math.Pow(tri.Perimeter, 2.0) / (2.0 * tri.Area);
        var offset = (targetLength - perim) / c;
        var result = tri.Offset(offset);
        if (result.IsValid)
        {
          access.SetTwig(0, new[] { result });
          access.SetItem(1, offset);
          return true;
        }
      }
      else if (style == OffsetStyle.Round)
      {
        // The triangle is offset sharply by r and then rounded with radius r. This leaves the
        // straight parts at P and adds 2πr of arcs.
        var roundness = (targetLength - perim) / 2.0 / Math.PI;
        tri = tri.Offset(roundness);
        if (tri.ToRounded(roundness) is Curve crv)
        {
          access.SetTwig(0, new[] { crv });
          access.SetItem(1, roundness);
          return true;
        }
      }
    }

    return false;
  }

  // Binary search length - we iterate over distance.
  // While we could get better convergence using length -> distance we don't have the analytic
  // derivative of the length -> distance function, so rely on this instead.
  // Additionally, there may not be equal step lengths between distances.
  static (double Distance, double Length, Curve[]?) FindOffsetForLength(
    Curve baseCurve,
    Plane plane,
    OffsetStyle style,
    double targetLength,
    double absoluteTolerance,
    double angularTolerance)
  {
    // Save a bit of time if the curve already satisfies the constraints.
    var initLength = baseCurve.GetLength();
    // A curve already within tolerance of the target is returned unchanged, with distance 0.
    if (Math.Abs(initLength - targetLength) < absoluteTolerance)
      return (0.0, initLength, new[] { baseCurve });

    // Find a domain which likely contains the sought after offset.
    var (lower, upper, success) = FindSearchDomain(baseCurve,
                                                   plane,
                                                   style,
                                                   targetLength,
                                                   initLength,
                                                   absoluteTolerance,
                                                   angularTolerance);
    // The zero length returned here makes the caller report an inaccurate result rather than a NaN
    // failure.
    if (!success)
      return (0.0, 0.0, null);

    // Save a few operations.
    var lowerLength = MeasureOffset(baseCurve,
                                    plane,
                                    lower,
                                    style,
                                    absoluteTolerance,
                                    angularTolerance)
                        .Length;
    // When the lower bound cannot be measured, the unoffset length stands in for it. The lower
    // bound is usually 0 anyway.
    if (double.IsNaN(lowerLength))
      lowerLength = initLength;

    // The fourth item is the best error seen so far. It starts at infinity so the first measurable
    // midpoint is always kept.
    var tentativeResult = (0.0, 0.0, default(Curve[])!, double.PositiveInfinity);

    // We can reach here with a definite match if our length search bracket is very tight - it may
    // not have been skipped above.
    for (var i = 0; i < 40; i++)
    {
      // Forty halvings shrink the bracket by a factor of about 10^12.
      var mid = (lower + upper) / 2.0;
      var (midLength, result) = MeasureOffset(baseCurve,
                                              plane,
                                              mid,
                                              style,
                                              absoluteTolerance,
                                              angularTolerance);
      if (double.IsNaN(midLength))
      {
        // Since there may be a tiny region where the offset fails to measure, do a small step.
        mid += 0.5 * absoluteTolerance;
        (midLength, result) = MeasureOffset(baseCurve,
                                            plane,
                                            mid,
                                            style,
                                            absoluteTolerance,
                                            angularTolerance);

        if (double.IsNaN(midLength))
        {
          // When the offset fails twice in a row, the failure is assumed to lie beyond mid, so the
          // bracket is pulled back.
          upper = mid;
          continue;
        }
      }

      var error = Math.Abs(midLength - targetLength);
      if (error < tentativeResult.Item4)
        tentativeResult = (mid, midLength, result, error);

      // Our tolerances do not guarantee convergence. We need to exit early in the case of a hit.
      if (tentativeResult.Item4 < 0.01 * absoluteTolerance)
        break;

      // If the target lies between the lengths at lower and mid, the root is in the lower half.
      // This holds whether the length grows or shrinks with distance.
      if ((lowerLength <= targetLength && targetLength <= midLength)
          || (lowerLength >= targetLength && targetLength >= midLength))
      {
        upper = mid;
        continue;
      }

      lower = mid;
      lowerLength = midLength;
    }

    return (tentativeResult.Item1, tentativeResult.Item2, tentativeResult.Item3);
  }

  /// <summary>
  /// Tries ±10×tolerance to choose the direction in which the length moves toward the target. It
  /// then doubles the distance until the target is bracketed or 15 attempts pass.
  /// </summary>
  static (double Lower, double Upper, bool Success) FindSearchDomain(
    Curve baseCurve,
    Plane plane,
    OffsetStyle style,
    double targetLength,
    double initialLength,
    double absoluteTolerance,
    double angularTolerance)
  {
    var guess = absoluteTolerance * 10.0;
    var (positiveLength, _) = MeasureOffset(baseCurve,
                                            plane,
                                            guess,
                                            style,
                                            absoluteTolerance,
                                            angularTolerance);
    var (negativeLength, _) = MeasureOffset(baseCurve,
                                            plane,
                                            -guess,
                                            style,
                                            absoluteTolerance,
                                            angularTolerance);
    var pSuccess = !double.IsNaN(positiveLength);
    var nSuccess = !double.IsNaN(negativeLength);

    if (!pSuccess && !nSuccess)
    {
      // Both measurements failed, no offset by the initial guess in either direction
      // gives a valid geometry.
      return (0.0, 0.0, false);
    }

    // Sometimes the given offset operation fails in one (or both) directions - we need to
    // determine a starting point for iteration.
    var reversed = targetLength > initialLength;
    // If neither direction moves toward the target, any side that measured successfully is used.
    var base_ = pSuccess ? guess : -guess; // Or a failsafe choice.
    // A comparison binds tighter than ==, so this asks whether this direction lengthens the curve
    // exactly when lengthening is needed.
    if (pSuccess && positiveLength > initialLength == reversed)
      base_ = guess;
    else if (nSuccess && negativeLength > initialLength == reversed)
      base_ = -guess;

    var lower = 0.0;
    var upper = base_;
    for (var attempts = 15; attempts > 0; attempts--)
    {
      var measured = MeasureOffset(baseCurve,
                                   plane,
                                   upper,
                                   style,
                                   absoluteTolerance,
                                   angularTolerance)
                       .Length;
      if (double.IsNaN(measured))
      {
        // If we fail before we could locate a candidate offset, our search failed.
        break;
      }

      // The target is bracketed between the unoffset length and the length measured at upper.
      if ((initialLength <= targetLength && targetLength <= measured)
          || (initialLength >= targetLength && targetLength >= measured))
        return (Math.Min(lower, upper), Math.Max(lower, upper), true);

      lower = upper;
      // The distance doubles each time, so 15 attempts reach 2^14 times the first guess. Starting
      // from a guess of 10×tolerance, that is about 163840×tolerance.
      upper *= 2.0;
    }

    // If we failed, there is no guarantee that any of these are properly orientated.
    // This will be managed further above.
    return (Math.Min(lower, upper), Math.Max(lower, upper), true);
  }

  static (double Length, Curve[]? Curves) MeasureOffset(
    Curve baseCurve,
    Plane plane,
    double distance,
    OffsetStyle style,
    double absoluteTolerance,
    double angularTolerance)
  {
    if (baseCurve is null)
      return (double.NaN, null);

    // We don't allow 'offsetting' by zero.
    if (Math.Abs(distance) < 1e-12)
      return (baseCurve.GetLength(), new[] { baseCurve });

    var cornerStyle = OffsetCurve.ToCornerStyle(style);
    var crvs = baseCurve.Offset(plane.Origin,
                                plane.Normal,
                                distance,
                                absoluteTolerance,
                                angularTolerance,
                                style == OffsetStyle.Loose,
                                cornerStyle,
                                CurveOffsetEndStyle.None);
    // A NaN length marks a failed offset for every caller, so none of them needs a separate flag.
    if (crvs.IsNullOrEmpty())
      return (double.NaN, null);

    // An offset can split into several curves. Their summed length is what gets compared with the
    // target.
    var length = 0.0;
    foreach (var crv in crvs)
      length += crv.GetLength();

    return (length, crvs);
  }
}
