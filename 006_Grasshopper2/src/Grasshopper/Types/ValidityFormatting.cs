/*
 * Builds a readable explanation of why a number, Rhino value type or geometry object is invalid,
 * and returns null when no problem is found. Each shape overload first compares against its Unset
 * sentinel. It then checks its scalar parts through the float and double overloads and merges
 * their messages with Combine. Shape-specific tests such as zero length, unit axes or
 * perpendicularity run only if every part passed. Overloads without an identifier supply a default
 * noun like "Point" that begins every message. Reference-type geometry relies on Rhino's IsValid
 * and IsValidWithLog.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using Grasshopper.Extensions;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Types
{
  public static class ValidityFormatting
  {
    /// <summary>
    /// Joins the non-empty parts with single spaces and returns null when nothing was appended, so
    /// callers can test the result against null to learn whether any component failed. Example:
    /// Combine(null, "Point Y component is not a valid number.¹", "") returns just that one
    /// message.
    /// </summary>
    static string Combine(params string[] parts)
    {
      if (parts.IsNullOrEmpty())
        return null;

      var sb = new StringBuilder();
      // Holds the last character of the previously appended part, so a space is inserted only when
      // that part did not already end in one; starting as a space means no separator goes before
      // the first part.
      var last = ' ';
      foreach (var part in parts)
      {
        if (!string.IsNullOrEmpty(part))
        {
          if (last != ' ') sb.Append(" ");
          sb.Append(part);
          last = part[part.Length - 1];
        }
      }
      // An all-null or all-empty input gives null rather than an empty string, matching the "no
      // problem" result of the Format methods.
      return sb.Length != 0 ? sb.ToString() : null;
    }

    #region scalar

    public static string Format(float data) => Format(data, "Number");

    /// <summary>
    /// The checks run in order and the first match wins, so infinities get their own wording; the
    /// superscript marks keep a NaN message distinct from one for a value rejected only by
    /// RhinoMath.IsValidSingle.
    /// </summary>
    public static string Format(float data, string identifier)
    {
      if (float.IsPositiveInfinity(data)) return identifier + " is equal to positive infinity.";
      if (float.IsNegativeInfinity(data)) return identifier + " is equal to negative infinity.";
      if (float.IsNaN(data)) return identifier + " is not a valid number.¹";
      // Catches values that are neither infinite nor NaN but that RhinoMath still does not accept
      // as a valid single.
      if (!RhinoMath.IsValidSingle(data)) return identifier + " is not a valid number.²";
      return null;
    }

    public static string Format(double data) => Format(data, "Number");

    /// <summary>
    /// Same order as the float overload, but uses RhinoMath.IsValidDouble for the final check.
    /// </summary>
    public static string Format(double data, string identifier)
    {
      if (double.IsPositiveInfinity(data)) return identifier + " is equal to positive infinity.";
      if (double.IsNegativeInfinity(data)) return identifier + " is equal to negative infinity.";
      if (double.IsNaN(data)) return identifier + " is not a valid number.¹";
      if (!RhinoMath.IsValidDouble(data)) return identifier + " is not a valid number.²";
      return null;
    }

    #endregion

    #region complex

    public static string Format(Complex data) => Format(data, "Complex");

    /// <summary>
    /// Each component is checked under its own label, so both failures can appear in one message,
    /// e.g. "Complex real component is equal to positive infinity. Complex imaginary component is
    /// not a valid number.¹".
    /// </summary>
    public static string Format(Complex data, string identifier)
    {
      var re = Format(data.Real, identifier + " real component");
      var im = Format(data.Imaginary, identifier + " imaginary component");
      return Combine(re, im);
    }

    #endregion

    #region rhino types

    public static string Format(Interval data, bool testSingleton, bool testDecreasing)
      => Format(data, "Interval", testSingleton, testDecreasing);

    /// <summary>
    /// The first failing test decides the message: unset, then bad ends, then the optional
    /// singleton and decreasing tests, and finally Rhino's own IsValid as a catch-all.
    /// </summary>
    public static string Format(Interval data, string identifier, bool testSingleton, bool testDecreasing)
    {
      // Testing the sentinel first yields one "is unset." message instead of two complaints about
      // its ends.
      if (data == Interval.Unset) return identifier + " is unset.";
      var t0 = Format(data.T0, identifier + " start");
      var t1 = Format(data.T1, identifier + " end");
      var test1 = Combine(t0, t1);
      if (test1 != null) return test1;
      if (testSingleton && data.IsSingleton) return identifier + " has zero length.";
      if (testDecreasing && data.IsDecreasing) return identifier + " is decreasing.";
      if (!data.IsValid) return identifier + " is invalid for unknown reasons.";
      return null;
    }

    public static string Format(Point2d data) => Format(data, "Point");

    /// <summary>
    /// The components are labelled U and V rather than X and Y.
    /// </summary>
    public static string Format(Point2d data, string identifier)
    {
      if (data == Point2d.Unset) return identifier + " is unset.";
      var u = Format(data.X, identifier + " U component");
      var v = Format(data.Y, identifier + " V component");
      return Combine(u, v);
    }

    public static string Format(Point3d data) => Format(data, "Point");

    public static string Format(Point3d data, string identifier)
    {
      if (data == Point3d.Unset) return identifier + " is unset.";
      var x = Format(data.X, identifier + " X component");
      var y = Format(data.Y, identifier + " Y component");
      var z = Format(data.Z, identifier + " Z component");
      return Combine(x, y, z);
    }

    public static string Format(Vector2d data) => Format(data, "Vector");

    public static string Format(Vector2d data, string identifier)
    {
      if (data == Vector2d.Unset) return identifier + " is unset.";
      var x = Format(data.X, identifier + " X component");
      var y = Format(data.Y, identifier + " Y component");
      return Combine(x, y);
    }

    public static string Format(Vector3d data, bool testZero, bool testTiny, bool testUnit)
      => Format(data, "Vector", testZero, testTiny, testUnit);

    /// <summary>
    /// Each flag enables one check, and these checks run only after all three components pass; the
    /// zero test comes before the tiny test, so an exact zero vector reads "has no length." rather
    /// than "is very short.".
    /// </summary>
    public static string Format(Vector3d data, string identifier, bool testZero, bool testTiny, bool testUnit)
    {
      if (data == Vector3d.Unset) return identifier + " is unset.";
      var x = Format(data.X, identifier + " X component");
      var y = Format(data.Y, identifier + " Y component");
      var z = Format(data.Z, identifier + " Z component");
      var test1 = Combine(x, y, z);
      if (test1 != null) return test1;
      if (testZero && data.IsZero) return identifier + " has no length.";
      // A vector counts as very short here when IsTiny reports it under the 1e-12 tolerance.
      if (testTiny && data.IsTiny(1e-12)) return identifier + " is very short.";
      if (testUnit && !data.IsUnitVector) return identifier + " is not a unit vector.";
      return null;
    }

    public static string Format(Plane data, bool testUnitAxes, bool testPerpendicularAxes)
      => Format(data, "Plane", testUnitAxes, testPerpendicularAxes);

    /// <summary>
    /// A plane Rhino already accepts returns null at once, so the remaining steps only explain an
    /// invalid plane. Each axis is checked with the zero test on and the tiny test off, and for
    /// unit length only when testUnitAxes is set.
    /// </summary>
    public static string Format(Plane data, string identifier, bool testUnitAxes, bool testPerpendicularAxes)
    {
      if (data.IsValid) return null;
      if (data == Plane.Unset) return identifier + " is unset.";
      var o = Format(data.Origin, identifier + " origin");
      var x = Format(data.XAxis, identifier + " X axis", true, false, testUnitAxes);
      var y = Format(data.YAxis, identifier + " Y axis", true, false, testUnitAxes);
      var z = Format(data.ZAxis, identifier + " Z axis", true, false, testUnitAxes);
      var test1 = Combine(o, x, y, z);
      if (test1 != null) return test1;
      if (testPerpendicularAxes)
      {
        // The third argument is the angle tolerance IsPerpendicularTo uses; each axis pair is
        // tested in turn and the first failing pair is named.
        if (!data.XAxis.IsPerpendicularTo(data.YAxis, 0.0017453292519943296)) return identifier + " X and Y axes are not perpendicular.";
        if (!data.XAxis.IsPerpendicularTo(data.ZAxis, 0.0017453292519943296)) return identifier + " X and Z axes are not perpendicular.";
        if (!data.YAxis.IsPerpendicularTo(data.ZAxis, 0.0017453292519943296)) return identifier + " Y and Z axes are not perpendicular.";
        // When every pair is perpendicular but the plane is still invalid, the message blames the
        // axis orientation.
        return identifier + " axes are not right-hand oriented.";
      }
      // With perpendicular tests off, an invalid plane whose parts all pass gets only this generic
      // message.
      return identifier + " is invalid.";
    }

    public static string Format(Rectangle3d data) => Format(data, "Rectangle");

    /// <summary>
    /// The plane is checked with unit and perpendicular tests on. The intervals are checked with
    /// the singleton test on and the decreasing test off, so a reversed side passes but a
    /// zero-width side is reported. Messages for all three parts are merged rather than stopping at
    /// the first.
    /// </summary>
    public static string Format(Rectangle3d data, string identifier)
    {
      if (data.Plane == Plane.Unset) return identifier + " is unset.";
      var pl = Format(data.Plane, identifier + " plane", true, true);
      var x = Format(data.X, identifier + " X interval", true, false);
      var y = Format(data.Y, identifier + " Y interval", true, false);
      return Combine(pl, x, y);
    }

    /// <summary>
    /// The bounding box is converted to a Box so it shares the box checks; messages from this
    /// overload therefore start with "Box".
    /// </summary>
    public static string Format(BoundingBox data, bool testZeroVolume, bool testZeroArea)
      => Format(new Box(data), testZeroVolume, testZeroArea);

    public static string Format(BoundingBox data, string identifier, bool testZeroVolume, bool testZeroArea)
      => Format(new Box(data), identifier, testZeroVolume, testZeroArea);

    public static string Format(Box data, bool testZeroVolume, bool testZeroArea)
      => Format(data, "Box", testZeroVolume, testZeroArea);

    /// <summary>
    /// Part failures are merged and returned first; the volume and area tests then run only on a
    /// box whose plane and intervals passed, treating an absolute value below 1e-128 as zero.
    /// </summary>
    public static string Format(Box data, string identifier, bool testZeroVolume, bool testZeroArea)
    {
      if (data.Plane == Plane.Unset) return identifier + " is unset.";
      var pl = Format(data.Plane, identifier + " plane", true, true);
      var x = Format(data.X, identifier + " X interval", true, false);
      var y = Format(data.Y, identifier + " Y interval", true, false);
      var z = Format(data.Z, identifier + " Z interval", true, false);
      var test1 = Combine(pl, x, y, z);
      if (test1 != null) return test1;
      if (testZeroVolume && Math.Abs(data.Volume) < 1e-128) return identifier + " has no volume.";
      if (testZeroArea && Math.Abs(data.Area) < 1e-128) return identifier + " has no surface area.";
      if (data.X.IsSingleton && data.Y.IsSingleton && data.Z.IsSingleton) return identifier + " has no dimensions.";
      return null;
    }

    public static string Format(Line data) => Format(data, "Line");

    /// <summary>
    /// Zero length is tested before the 1e-12 threshold so an exact zero gets its own message.
    /// Example: a line from (0,0,0) to (0,0,1e-13) yields "Line is very short.".
    /// </summary>
    public static string Format(Line data, string identifier)
    {
      if (data == Line.Unset) return identifier + " is unset.";
      var from = Format(data.From, identifier + " start");
      var to = Format(data.To, identifier + " end");
      var test1 = Combine(from, to);
      if (test1 != null) return test1;
      if (data.Length == 0) return identifier + " has no length.";
      if (data.Length <= 1e-12) return identifier + " is very short.";
      return null;
    }

    public static string Format(Circle data) => Format(data, "Circle");

    /// <summary>
    /// The radius passes the scalar check before its sign is examined. Example: a radius of -2 is
    /// finite, so the result is "Circle has a negative radius.".
    /// </summary>
    public static string Format(Circle data, string identifier)
    {
      if (data.Plane == Plane.Unset) return identifier + " is unset.";
      var pl = Format(data.Plane, identifier + " plane", true, true);
      var r = Format(data.Radius, identifier + " radius");
      var test1 = Combine(pl, r);
      if (test1 != null) return test1;
      if (data.Radius == 0.0) return identifier + " has a zero radius.";
      if (data.Radius < 0.0) return identifier + " has a negative radius.";
      return null;
    }

    public static string Format(Arc data) => Format(data, "Arc");

    /// <summary>
    /// The angle domain is checked with the singleton and decreasing tests on, so a zero or
    /// reversed sweep is reported together with any plane or radius problem.
    /// </summary>
    public static string Format(Arc data, string identifier)
    {
      if (data.Plane == Plane.Unset) return identifier + " is unset.";
      var pl = Format(data.Plane, identifier + " plane", true, true);
      var r = Format(data.Radius, identifier + " radius");
      var a = Format(data.AngleDomain, identifier + " angles", true, true);
      var test1 = Combine(pl, r, a);
      if (test1 != null) return test1;
      if (data.Radius == 0.0) return identifier + " has a zero radius.";
      if (data.Radius < 0.0) return identifier + " has a negative radius.";
      return null;
    }

    #endregion

    #region transform

    public static string Format(Transform data) => Format(data, "Transform");

    /// <summary>
    /// Scans all 16 cells of the 4x4 matrix built from the transform and records the index of every
    /// cell that is NaN, infinite or rejected by RhinoMath. Example: a NaN at row 0, column 3 gives
    /// "Transform contains invalid numbers in cells: [0,3]".
    /// </summary>
    public static string Format(Transform data, string identifier)
    {
      var m = new Matrix(data);
      var allZero = true;
      var invalid = new List<string>();
      for (var i = 0; i < 4; i++)
        for (var j = 0; j < 4; j++)
        {
          var value = m[i, j];
          if (double.IsNaN(value) || !RhinoMath.IsValidDouble(value) || double.IsInfinity(value))
          {
            invalid.Add($"[{i},{j}]");
            // Invalid cells count as non-zero, so zeros plus one NaN are reported by cell rather
            // than as an all-zero matrix.
            allZero = false;
          }
          else if (value != 0.0) allZero = false;
        }

      // The all-zero case is reported before the invalid-cell list; both cannot hold at once
      // because invalid cells clear allZero.
      if (allZero) return identifier + " only contains zero entries.";
      if (invalid.Count > 0) return $"{identifier} contains invalid numbers in cells: {string.Join(", ", invalid)}";
      return null;
    }

    #endregion

    #region mesh

    public static string Format(MeshFace data) => Format(data, "Mesh face");

    /// <summary>
    /// Negative indices are counted first, then corner pairs are compared in a fixed order and the
    /// first match is reported. C and D are never compared, so a face whose third and fourth
    /// indices match passes.
    /// </summary>
    public static string Format(MeshFace data, string identifier)
    {
      var sentinels = 0;
      if (data.A < 0) sentinels++;
      if (data.B < 0) sentinels++;
      if (data.C < 0) sentinels++;
      if (data.D < 0) sentinels++;
      // The count picks singular or plural wording, e.g. two negatives give "Mesh face contains 2
      // negative indices.".
      if (sentinels == 1) return identifier + " contains one negative index.";
      if (sentinels > 1) return identifier + " contains " + sentinels + " negative indices.";
      if (data.A == data.B) return identifier + " first and second corner indices are identical.";
      if (data.A == data.C) return identifier + " first and third corner indices are identical.";
      if (data.A == data.D) return identifier + " first and fourth corner indices are identical.";
      if (data.B == data.C) return identifier + " second and third corner indices are identical.";
      if (data.B == data.D) return identifier + " second and fourth corner indices are identical.";
      return null;
    }

    #endregion

    #region geometries

    #region curve

    public static string Format(Curve data) => Format(data, "Curve");

    /// <summary>
    /// A null reference and a valid curve return early. Otherwise Rhino's validity log supplies the
    /// reason, with a fallback message when the log is blank. The surface, Brep face, Brep, mesh
    /// and extrusion overloads below follow this same sequence.
    /// </summary>
    public static string Format(Curve data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      // Only the log text is used; the returned flag adds nothing because IsValid has already
      // reported false.
      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      // Newlines in the log are replaced with spaces so the whole explanation stays on one line.
      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }
    #endregion

    #region surface

    public static string Format(Surface data) => Format(data, "Surface");

    public static string Format(Surface data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }

    #endregion

    #region polysurface

    public static string Format(BrepFace data) => Format(data, "Brep face");

    public static string Format(BrepFace data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }

    public static string Format(Brep data) => Format(data, "Brep");

    public static string Format(Brep data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }

    #endregion

    #region mesh

    public static string Format(Mesh data) => Format(data, "Mesh");

    public static string Format(Mesh data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }

    #endregion

    #region extrusion

    public static string Format(Extrusion data) => Format(data, "Extrusion");

    public static string Format(Extrusion data, string identifier)
    {
      if (data is null)
        return identifier + " is a null reference.";

      if (data.IsValid)
        return null;

      data.IsValidWithLog(out var log);
      if (string.IsNullOrWhiteSpace(log))
        return identifier + " is invalid for unknown reasons.";

      return identifier + " is invalid because: " + log.Replace(Environment.NewLine, " ");
    }

    #endregion

    #endregion
  }
}
