using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Grasshopper.Extensions;

/// <summary>
/// Validity checker and describer toolkit for floating-point types.
/// </summary>
public static class ValidityExtensionMethods
{
  /// <summary>
  /// Evaluates whether a floating-point number is finite.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this float value, string identifier = "Number")
  {
    // The float overload treats the single-precision unset marker like NaN.
    if (float.IsNaN(value) || value.Equals(-1.234321000E+38f))
      return string.Format(identifier + " is not real number.");
    if (float.IsInfinity(value))
      return string.Format(identifier + " is infinite.");
    return null;
  }

  /// <summary>
  /// Evaluates whether a floating-point double is finite.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this double value, string identifier = "Number")
  {
    // Both the double and single-precision unset markers count as not a real number, and are
    // checked before infinity.
    if (double.IsNaN(value) || value.Equals(RhinoMath.UnsetValue) || value.Equals(RhinoMath.UnsetSinglePrecisionValue))
      return string.Format(identifier + " is not real number.");
    if (double.IsInfinity(value))
      return string.Format(identifier + " is infinite.");
    return null;
  }

  /// <summary>
  /// Evaluates whether an <see cref="Rhino.Geometry.Interval"/> is valid.
  /// An interval is valid if both its limits are finite, and the minimum
  /// is smaller than or equal to both limits.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Interval value, string identifier = "Interval")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.T0, value.T1) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "limit", invalids, infinites);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Point3d"/> is valid.
  /// Point is valid if all its coordinates are finite.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Point3d value, string identifier = "Point")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.X, value.Y, value.Z) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "coordinate", invalids, infinites);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Point3f"/> is valid.
  /// Point is valid if all its coordinates are finite numbers.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  [CLSCompliant(false)]
  public static string InvalidDescription(this Point3f value, string identifier = "Point")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.X, value.Y, value.Z) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "coordinate", invalids, infinites);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Vector3d"/> is valid.
  /// Point is valid if all its coordinates are finite.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Vector3d value, string identifier = "Vector")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.X, value.Y, value.Z) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "component", invalids, infinites);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Vector3f"/> is valid.
  /// Point is valid if all its coordinates are finite.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  [CLSCompliant(false)]
  public static string InvalidDescription(this Vector3f value, string identifier = "Vector")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.X, value.Y, value.Z) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "component", invalids, infinites);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Plane"/> is valid.
  /// Planes are valid if they have a valid origin, non-zero length,
  /// perpendicular, noncoincident and correctly oriented axes.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Plane value, string identifier = "Plane")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Split axes for easier access:
    Vector3d x = value.XAxis, y = value.YAxis, z = value.ZAxis;
    // Are any entries invalid or infinite?
    {
      // Invalid origin and axes are reported before any geometric test, since the later checks
      // assume finite vectors.
      var invalids = new List<string>(4);
      if (!value.Origin.IsValid)
        invalids.Add("origin");
      if (!x.IsValid)
        invalids.Add("x-axis");
      if (!y.IsValid)
        invalids.Add("y-axis");
      if (!z.IsValid)
        invalids.Add("z-axis");
      int count = invalids.Count;
      // One entry uses singular grammar; several are joined with commas and "and".
      if (count == 1)
        return string.Format("{0} {1} is invalid.", identifier, invalids[0]);
      if (count > 1)
        return string.Format("{0} {1} are invalid.", identifier, ConcatenateList(invalids));
    }
    // Any tiny planar entries?
    {
      // Only effectively zero vectors count as tiny; short but usable axes pass this step.
      const double tolerance = 1e-16;
      var invalids = new List<string>(4);
      if (x.IsTiny(tolerance))
        invalids.Add("x-axis");
      if (y.IsTiny(tolerance))
        invalids.Add("y-axis");
      if (z.IsTiny(tolerance))
        invalids.Add("z-axis");
      int count = invalids.Count;
      if (count == 1)
        return string.Format("{0} {1} has zero length.", identifier, invalids[0]);
      if (count > 1)
        return string.Format("{0} {1} all have zero length.", identifier, ConcatenateList(invalids));
    }
    {
      // This is about 0.1 degrees expressed in radians, the angular tolerance for the parallel
      // test.
      const double tolerance = 0.0017453292519943296;
      // Axes (anti)parallel?
      // x=y?
      if (x.IsParallelTo(y, tolerance) != 0)
        return string.Format("{0} x and y axes are (anti)parallel.", identifier);
      // x=z?
      if (x.IsParallelTo(z, tolerance) != 0)
        return string.Format("{0} x and z axes are (anti)parallel.", identifier);
      // y=z?
      if (y.IsParallelTo(z, tolerance) != 0)
        return string.Format("{0} y and z axes are (anti)parallel.", identifier);
    }
    {
      // The distance from origin+z to the plane spanned by x and y catches a z-axis lying in that
      // plane.
      var baseplane = new Plane(value.Origin, value.XAxis, value.YAxis);
      var pointup = value.Origin + value.ZAxis;
      var projection = baseplane.ClosestPoint(pointup);
      const double tolerance = 1e-16;
      if (pointup.DistanceTo(projection) < tolerance)
        return string.Format("{0} x, y, and z axes are co-planar.", identifier);
    }
    // Axes not orthogonal?
    if (!Vector3d.AreOrthogonal(x, y, z))
      return string.Format("{0} axes are not mutually perpendicular.", identifier);
    // Axes not orthonormal?
    if (!Vector3d.AreOrthonormal(x, y, z))
      return string.Format("{0} axes are not of unit length.", identifier);
    // Axes not right-handed?
    if (!Vector3d.AreRighthanded(x, y, z))
      return string.Format("{0} axes are not oriented in a right-handed fashion.", identifier);
    // Something else?
    return string.Format("{0} is invalid for unknown reasons.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Rhino.Geometry.Line"/> is valid.
  /// Lines are valid if they have a valid start and end point, as well as
  /// a non-zero length.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Line value, string identifier = "Line")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.FromX, value.FromY, value.FromZ, value.ToX, value.ToY, value.ToZ);
    // The return value is unused here; the counts alone decide, which gives the same result as
    // testing the sum.
    if (invalids > 0 || infinites > 0)
      return FormatInvalidAndInfiniteValues(identifier, "coordinate", invalids, infinites);
    // Is start point invalid?
    if (!value.From.IsValid)
      return string.Format("{0} start point is invalid.", identifier);
    // Is end point invalid?
    if (!value.To.IsValid)
      return string.Format("{0} end point is invalid.", identifier);
    // Is the line zero length?
    if (value.From.Equals(value.To))
      return string.Format("{0} has zero length.", identifier);
    // Something else?
    return string.Format("{0} is invalid for an unknown reason.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Circle"/> is valid.
  /// Circles are valid if their radius is finite and non-negative,
  /// and their support plane is valid.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Circle value, string identifier = "Circle")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Is radius invalid or infinite?
    double r = value.Radius;
    // The radius message stays empty when the radius is fine, and its length decides how the plane
    // message is joined.
    string result = string.Empty;
    // NaN, unset, infinite, zero and negative radii are reported.
    if (double.IsNaN(r) || r.Equals(RhinoMath.UnsetValue))
      result = identifier + " radius is not a valid number";
    else if (double.IsInfinity(r))
      result = identifier + " radius is infinite";
    else if (r <= 0.0)
      result = identifier + " radius is zero or negative";
    // Is plane invalid?
    if (value.Plane.IsValid)
      return result + ".";
    else if (result.Length > 0)
      return result + ", and the " + InvalidDescription(value.Plane, " base plane");
    else
      return InvalidDescription(value.Plane, identifier + " base plane");
  }

  /// <summary>
  /// Evaluates whether an <see cref="Rhino.Geometry.Arc"/> is valid.
  /// Arcs are valid if their radius is finite and non-negative,
  /// their angle domain is valid and non-zero length, and their
  /// support plane is valid.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Arc value, string identifier = "Arc")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Is radius invalid or infinite?
    double r = value.Radius;
    // Messages are accumulated so radius, domain and plane faults can all be reported in one
    // sentence.
    string result = string.Empty;
    if (double.IsNaN(r) || r.Equals(RhinoMath.UnsetValue))
      result = identifier + " radius is not a valid number";
    else if (double.IsInfinity(r))
      result = identifier + " radius is infinite";
    // Is domain invalid or zero length?
    if (!value.AngleDomain.IsValid)
      if (result.Length > 0)
        result += ", and the angle domain is invalid";
      else
        result = identifier + " angle domain is invalid";
    else if (value.AngleDomain.IsSingleton)
      if (result.Length > 0)
        result += ", and the angle domain is zero length";
      else
        result = identifier + " angle domain is zero length";
    // Is plane invalid?
    if (value.Plane.IsValid)
      return result + ".";
    else if (result.Length > 0)
      return result + ", and the base plane doesn't add up either.";
    else
      return InvalidDescription(value.Plane, identifier + " base plane");
  }

  /// <summary>
  /// Evaluates whether a <see cref="Rhino.Geometry.NurbsCurve"/> is valid.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this NurbsCurve value, string identifier = "Nurbs curve")
  {
    // The log text from RhinoCommon is matched against known phrases to produce readable messages.
    if (value.IsValidWithLog(out string error))
    {
      // If nothing bad happened, we're done.
      return null;
    }

    // Something bad happened; how bad was it?
    if (string.IsNullOrWhiteSpace(error))
    {
      // An invalid curve with no log text can only be described generically.
      return identifier + " is invalid for unknown reasons.";
    }

    // Specific error cases:
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_dim = *"))
    {
      // Exact patterns are tried before the vague Contains checks below, since the broad field
      // names would also match these messages.
      return identifier + " has an invalid dimension.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_order = *"))
    {
      return identifier + " has an invalid degree.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_cv_count = *"))
    {
      return identifier + " has insufficient control-points for its degree.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_cv_stride = *"))
    {
      return identifier + " has an invalid control-point memory allocation.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_cv is null*"))
    {
      return identifier + " has uninitialised control-points.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_knot is null*"))
    {
      return identifier + " has an uninitialised knot vector.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_knot[] is not a valid knot vector*"))
    {
      return identifier + " has an invalid knot vector.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_cv[] is not valid*"))
    {
      return identifier + " has invalid control-points.";
    }
    if (error.WildcardMatch(
      "*ON_NurbsCurve is a line with no length*"))
    {
      return identifier + " is line-like with no length.";
    }
    // The wildcard also matches text between "has" and "zero".
    if (error.WildcardMatch(
      "*ON_NurbsCurve.m_cv has *zero*"))
    {
      return identifier + " has zero-weight control-points at multiple knots.";
    }
    // Vague failures:
    if (error.Contains("m_dim"))
    {
      return identifier + " probably has an invalid dimension.";
    }
    if (error.Contains("m_order"))
    {
      return identifier + " probably has an invalid degree.";
    }
    // Weight faults are tested before m_cv because weight messages may also mention control
    // points.
    if (error.Contains("weights") ||
      error.Contains("denominator"))
    {
      return identifier + " probably has invalid control-point weights.";
    }
    if (error.Contains("m_cv_count"))
    {
      return identifier + " probably has a wrong number of control-points.";
    }
    // m_cv_count and m_cv_stride come before the bare m_cv check, which would otherwise swallow
    // them.
    if (error.Contains("m_cv_stride"))
    {
      return identifier + " probably has erroneous memory allocation for control-points.";
    }
    if (error.Contains("m_cv"))
    {
      return identifier + " probably has invalid control-points.";
    }
    if (error.Contains("m_knot"))
    {
      return identifier + " probably has an invalid knot vector.";
    }

    // Reached when the log names no recognised field.
    return identifier + " is invalid for unknown reasons.";
  }
  
  /// <summary>
  /// Evaluates whether a <see cref="BoundingBox"/> is valid.
  /// The box is valid if it has a minimum and maximum coordinates,
  /// finite coordinates, and those minimum and maximum coordinates
  /// are in the correct order.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this BoundingBox value, string identifier = "Box")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.Min.X, value.Min.Y, value.Min.Z, value.Max.X, value.Max.Y, value.Max.Z) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "coordinate", invalids, infinites);
    // Something else?
    if (value.Max.X < value.Min.X)
      return identifier + " width (x) is negative.";
    // Axes are checked in x, y, z order and only the first inverted one is reported.
    if (value.Max.Y < value.Min.Y)
      return identifier + " depth (y) is negative.";
    if (value.Max.Z < value.Min.Z)
      return identifier + " height (z) is negative.";
    return string.Format("{0} is invalid for an unknown reason.", identifier);
  }

  /// <summary>
  /// Evaluates whether a <see cref="Rhino.Geometry.Box"/> is valid.
  /// The box is valid if it has a valid plane, the coordinates of its
  /// muliple points on each orthonormal axis are valid, and those
  /// coordinates are ordered from lowest to highest.
  /// </summary>
  /// <param name="value">Value to check.</param>
  /// <param name="identifier">Identifier to use in description, if value is invalid.</param>
  public static string InvalidDescription(this Box value, string identifier = "Box")
  {
    // Nothing wrong?
    if (value.IsValid)
      return null;
    // Box plane is at fault?
    if (!value.Plane.IsValid)
      return InvalidDescription(value.Plane, "Box plane");
    // Any NaNs or infinites?
    if (CountInvalidAndInfiniteValues(out int invalids, out int infinites, value.X.T0, value.X.T1, value.Y.T0, value.Y.T1, value.Z.T0, value.Z.T1) > 0)
      return FormatInvalidAndInfiniteValues(identifier, "limit", invalids, infinites);
    // Something else?
    if (value.X.IsDecreasing)
      return identifier + " width (x) is negative.";
    // Checked only after the plane and limits pass, so a reversed interval is the remaining cause.
    if (value.Y.IsDecreasing)
      return identifier + " depth (y) is negative.";
    if (value.Z.IsDecreasing)
      return identifier + " height (z) is negative.";
    return string.Format("{0} is invalid for an unknown reason.", identifier);
  }

  /// <summary>
  /// Counts how many values are either NaN, represeting RhinoMath.Unset double or
  /// RhinoMath.UnsetSingle Precision, or infinite in the array. The sum is returned.
  /// </summary>
  /// <param name="values">Values to check.</param>
  /// <param name="nans">Number of NaNs and unset values.</param>
  /// <param name="infs">Number of infinites.</param>
  public static int CountInvalidAndInfiniteValues(out int nans, out int infs, params double[] values)
  {
    // Out parameters are reset first so callers always get counts, even for an empty array.
    nans = 0;
    infs = 0;
    foreach (var value in values)
    {
      // A value is counted once: unset markers as invalid, otherwise infinities, never both.
      if (double.IsNaN(value) || value.Equals(RhinoMath.UnsetValue) || value.Equals(RhinoMath.UnsetSinglePrecisionValue))
      {
        nans += 1;
      }
      else if (double.IsInfinity(value))
      {
        infs += 1;
      }
    }
    return nans + infs;
  }

  /// <summary>
  /// Counts how many values are either NaN, represeting RhinoMath.Unset double or
  /// RhinoMath.UnsetSingle Precision, or infinite in the array. The sum is returned.
  /// </summary>
  /// <param name="values">Values to check.</param>
  /// <param name="nans">Number of NaNs and unset values.</param>
  /// <param name="infs">Number of infinites.</param>
  public static int CountInvalidAndInfiniteValues(out int nans, out int infs, params float[] values)
  {
    // The float values are widened to double for the NaN and infinity tests.
    nans = 0;
    infs = 0;
    foreach (var value in values)
    {
      // UnsetSinglePrecisionValue evaluates as -1.234321000E+38F.
      if (double.IsNaN(value) || value.Equals(RhinoMath.UnsetSinglePrecisionValue))
      {
        nans += 1;
      }
      else if (double.IsInfinity(value))
      {
        infs += 1;
      }
    }
    return nans + infs;
  }

  // Chain value validity counts into a string.
  public static string FormatInvalidAndInfiniteValues(string identifier, string element, int nans, int infs)
  {
    // Pluralise the element description.
    string elementS = element;
    // Both forms are prepared because the chosen grammar depends on the counts.
    string elementP = Prose.ToPlural(element);

    // Does the set contain both NaNs and infinites?
    if (nans > 0 && infs > 0)
    {
      // List invalids first, unless there are more invalids than infinites.
      string nansT = IntegerExtensionMethods.ToEnglishNumeral(nans, " ");
      // Counts are spelled out in English words with a space separator.
      string infsT = IntegerExtensionMethods.ToEnglishNumeral(infs, " ");
      // One of each keeps the element singular.
      if (nans == 1 && infs == 1)
      {
        return string.Format(identifier + " contains {0} invalid and {1} infinite {2}.", nansT, infsT, elementS);
      }
      // Equal counts list invalids first; otherwise the larger group, infinities, comes first.
      if (nans <= infs)
      {
        return string.Format(identifier + " contains {0} invalid and {1} infinite {2}.", nansT, infsT, elementP);
      }
      return string.Format(identifier + " contains {0} infinite and {1} invalid {2}.", infsT, nansT, elementP);
    }

    // Does the set contain NaNs?
    if (nans > 0)
    {
      // Invalid item?
      string element2 = nans == 1
        ? elementS
        : elementP;
      // Singular element text is used only when exactly one value is invalid.
      return string.Format(identifier + " contains {0} invalid {1}.", IntegerExtensionMethods.ToEnglishNumeral(nans, " "),
        element2);
    }

    // Does the set contain infinites?
    if (infs > 0)
    {
      // Infinite item?
      string element2 = infs == 1 ? elementS : elementP;
      return string.Format(identifier + " contains {0} infinite {1}.", IntegerExtensionMethods.ToEnglishNumeral(infs, " "),
        element2);
    }

    // Reached when both counts are zero.
    return string.Format("{0} contains no invalid {1}.", identifier, elementP);
  }

  /// <summary>
  /// Joins a list of elements into a more natural construct, placing
  /// a final separator between the penultimate and last element.
  /// </summary>
  /// <param name="elements">Elements to concatenate.</param>
  /// <param name="separator">Separator to place between each element, except the last one.</param>
  /// <param name="finalSeparator">Final separator to place between the penultimate and last elements.</param>
  public static string ConcatenateList(
    IList<string> elements,
    string separator = ", ",
    string finalSeparator = ", and ")
  {
    // Special case zero:
    if (elements.Count == 0)
      return string.Empty;

    // Special case two - x and y:
    if (elements.Count == 2 && finalSeparator.Length > 2)
      if (finalSeparator.StartsWith(","))
        finalSeparator = finalSeparator.Substring(1);

    // Start the text with the first element.
    // This avoids having to remove a trailing separator, or adding a leading one (less efficient).
    string result = elements[0];

    // Now iterate from the second to the last element, placing separators before each one.
    for (int i = 1; i < elements.Count; ++i)
      if (!string.IsNullOrEmpty(elements[i]))
      {
        // The final separator goes before the last list element even if that element is the only
        // one appended, and empty elements are skipped entirely.
        if (i == elements.Count - 1)
          result += finalSeparator;
        else
          result += separator;
        // Skipping empty elements means a trailing empty entry leaves the final separator unused.
        result += elements[i];
      }

    return result;
  }
}
