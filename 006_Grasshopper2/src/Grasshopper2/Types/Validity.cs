using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Linq;
using System.Numerics;
using Pln = Rhino.Geometry.Plane;
using Pt = Rhino.Geometry.Point3d;
using Tol = Rhino.RhinoMath;
using Tr = Rhino.Geometry.Transform;
using Vc = Rhino.Geometry.Vector3d;

namespace Grasshopper2.Types
{
  /// <summary>
  /// Provides methods for describing sentences about validity of data.
  /// </summary>
  public static class Validity
  {
    #region simple methods

    #region single numbers

    /// <summary>
    /// Describes if basic real number basicData is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, float data)
    {
      return Describe(sentence, data, "number");
    }

    /// <summary>
    /// Describes if basic real number basicData is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data, "number"))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, float data, string identifier)
    {
      // Infinity is tested before NaN so an infinite value gets the more specific "infinite"
      // clause; the order of the three tests decides which single clause is written.
      if (float.IsInfinity(data))
      {
        sentence.Clause(identifier + " is infinite");
        return true;
      }
      if (float.IsNaN(data))
      {
        sentence.Clause(identifier + " is undefined¹");
        return true;
      }
      // This is reached only for finite, non-NaN values, so RhinoMath's own validity rule gives a
      // second, distinct "undefined²" reason.
      if (!RhinoMath.IsValidSingle(data))
      {
        sentence.Clause(identifier + " is undefined²");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Describes if basic real number basicData is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, double data)
    {
      return Describe(sentence, data, "number");
    }

    /// <summary>
    /// Describes if basic real number basicData is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data, "number"))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, double data, string identifier)
    {
      // Infinity is tested before NaN so an infinite value gets the more specific "infinite"
      // clause; only the first failing test writes a clause.
      if (double.IsInfinity(data))
      {
        sentence.Clause(identifier + " is infinite");
        return true;
      }
      if (double.IsNaN(data))
      {
        sentence.Clause(identifier + " is undefined¹");
        return true;
      }
      // This is reached only for finite, non-NaN values, so RhinoMath's own validity rule gives a
      // second, distinct "undefined²" reason.
      if (!RhinoMath.IsValidDouble(data))
      {
        sentence.Clause(identifier + " is undefined²");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Describes if a complex number is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, Complex data)
    {
      return Describe(sentence, data, "complex");
    }

    /// <summary>
    /// Describes if a complex number is valid.
    /// </summary>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="data">Number data to analyse. Must not be null.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if data is not valid; false if data is valid.</returns>
    /// <example>
    /// <![CDATA[
    /// var sentence = new Sentence();
    /// if (Describe(sentence, data, "number"))
    /// {
    ///   sentence.CopyToClipboard();
    ///   return;
    /// }
    /// spreadSheet["number"] = data;
    /// ]]>
    /// </example>
    public static bool Describe(Sentence sentence, Complex data, string identifier)
    {
      // The non-short-circuiting | runs both checks, so an invalid real part and an invalid
      // imaginary part each add their own clause.
      return Describe(sentence, data.Real, identifier + " real component") | Describe(sentence, data.Imaginary, identifier + " imaginary component");
    }

    #endregion

    #region text

    /// <summary>
    /// Describes whether the <cref name="data"/> string is valid, and why it might not be valid. Validity encompasses the string containing text.
    /// </summary>
    /// <param name="sentence">NonNull sentence in which to build the description of the data.</param>
    /// <param name="data">String to analyse. Can be null, empty or white-space.</param>
    /// <param name="testEmpty">If set, will additionally test for empty strings as being undefined.</param>
    /// <param name="testWhitespace">If set, will also test for an all-white-space string as being undefined.</param>
    /// <returns><cref name="true"/> if the <cref name="data"/> string is not valid, <cref name="false"/> otherwise.</returns>
    public static bool Describe(Sentence sentence, string data, bool testEmpty, bool testWhitespace)
    {
      return Describe(sentence, data, "text", testEmpty, testWhitespace);
    }

    /// <summary>
    /// Describes whether the <cref name="data"/> string is valid, and why it might not be valid. Validity encompasses the string containing text.
    /// </summary>
    /// <param name="sentence">NonNull sentence in which to build the description of the data.</param>
    /// <param name="data">String to analyse. Can be null, empty or white-space.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="testEmpty">If set, will additionally test for empty strings as being undefined.</param>
    /// <param name="testWhitespace">If set, will also test for an all-white-space string as being undefined.</param>
    /// <returns><cref name="true"/> if the <cref name="data"/> string is not valid, <cref name="false"/> otherwise.</returns>
    public static bool Describe(Sentence sentence, string data, string identifier, bool testEmpty, bool testWhitespace)
    {
      // Null always fails, whatever the flags; empty and white-space strings fail only when asked
      // for.
      if (data == null)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      // With testEmpty off, an empty string can still fail the white-space test below, because
      // string.IsNullOrWhiteSpace treats "" as white-space.
      if (testEmpty && data.Length == 0)
      {
        sentence.Clause(identifier + " contains no characters");
        return true;
      }
      if (testWhitespace && string.IsNullOrWhiteSpace(data))
      {
        sentence.Clause(identifier + " contains only whitespace");
        return true;
      }
      return false;
    }
    #endregion

    #region intervals

    /// <summary>
    /// Tests if the interval is valid and if not returns the number and the reason in <cref="sentence"/>.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Interval to analyse.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="testSingleton">Check if the length of the interval is exactly zero.</param>
    /// <param name="testDecreasing">Check if the interval is not decreasing, i.e. has a length of zero or above.</param>
    /// <param name="testInfinite">Check if <cref name="Interval.T0"></cref> or c<cref name="Interval.T1"></cref> are infinite. If not, infinite numbers are replaced by the most extreme <cref name="double"></cref> number available.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Interval data, bool testSingleton, bool testDecreasing, bool testInfinite)
    {
      return Describe(sentence, data, "interval", testSingleton, testDecreasing, testInfinite);
    }

    /// <summary>
    /// Tests if the interval is valid and if not returns the number and the reason in <cref="sentence"/>.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Interval to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="testSingleton">Check if the length of the interval is exactly zero.</param>
    /// <param name="testDecreasing">Check if the interval is not decreasing, i.e. has a length of zero or above.</param>
    /// <param name="testInfinite">Check if <cref name="Interval.T0"></cref> or c<cref name="Interval.T1"></cref> are infinite. If not, infinite numbers are replaced by the most extreme <cref name="double"></cref> number available.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Interval data, string identifier, bool testSingleton, bool testDecreasing, bool testInfinite)
    {
      // Interval.Unset is tested first so the unset marker values are reported as "undefined"
      // rather than as bad start and end numbers.
      if (data == Interval.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      // When infinities are allowed they are clamped to double.MinValue or double.MaxValue, so the
      // number checks below pass; data is a copy, so the caller's interval is never changed.
      if (!testInfinite)
      {
        if (double.IsNegativeInfinity(data.T0))
        {
          data.T0 = double.MinValue;
        }
        if (double.IsPositiveInfinity(data.T0))
        {
          data.T0 = double.MaxValue;
        }
        if (double.IsNegativeInfinity(data.T1))
        {
          data.T1 = double.MinValue;
        }
        if (double.IsPositiveInfinity(data.T1))
        {
          data.T1 = double.MaxValue;
        }
      }
      // The | operator runs both end checks, so a bad start and a bad end each add a clause.
      if (Describe(sentence, data.T0, identifier + " start") | Describe(sentence, data.T1, identifier + " end"))
      {
        return true;
      }
      // The singleton test comes before the decreasing test; a zero-length interval is reported as
      // such even when both flags are set.
      if (testSingleton && data.IsSingleton)
      {
        sentence.Clause(identifier + " has zero length");
        return true;
      }
      if (testDecreasing && data.IsDecreasing)
      {
        sentence.Clause(identifier + " is decreasing");
        return true;
      }
      // Fallback for an interval that fails Interval.IsValid while passing every check above.
      if (!data.IsValid)
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
        return true;
      }
      return false;
    }
    #endregion

    #region point

    /// <summary>
    /// Tests if the point is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Point to analyse.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Point2d data)
    {
      return Describe(sentence, data, "point");
    }

    /// <summary>
    /// Tests if the point is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Point to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Point2d data, string identifier)
    {
      // The Unset marker is matched before the coordinate checks so it gets a single "undefined"
      // clause.
      if (data == Point2d.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // Coordinates are named u and v here, and | lets both add a clause.
      return Describe(sentence, data.X, identifier + " u") | Describe(sentence, data.Y, identifier + " v");
    }

    /// <summary>
    /// Tests if the point is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Point to analyse.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Point3d data)
    {
      return Describe(sentence, data, "point");
    }

    /// <summary>
    /// Tests if the point is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the <cref name="data"/> passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Point to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <returns>True if the <cref name="data"/> is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Point3d data, string identifier)
    {
      // The Unset marker is matched before the coordinate checks so it gets a single "undefined"
      // clause.
      if (data == Pt.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // The | operator evaluates all three coordinates so every bad one adds its own clause.
      return Describe(sentence, data.X, identifier + " x") | Describe(sentence, data.Y, identifier + " y") | Describe(sentence, data.Z, identifier + " z");
    }

    #endregion

    #region vectors

    /// <summary>
    /// Tests if the vector is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the data passes GH input test.
    /// </summary>
    /// <param name="sentence">Sentence to quantify.</param>
    /// <param name="data">Number basicData to analyse.</param>
    /// <returns>True if the basicData is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Vector2d data)
    {
      return Describe(sentence, data, "vector");
    }

    /// <summary>
    /// Tests if the vector is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the data passes GH input test.
    /// </summary>
    /// <param name="data">vector to analyse.</param>
    /// <param name="sentence">Sentence to quantify.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the basicData is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Vector2d data, string identifier)
    {
      if (data == Vector2d.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      return Describe(sentence, data.X, identifier + " x") | Describe(sentence, data.Y, identifier + " y");
    }

    /// <summary>
    /// Tests if the vector is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the data passes GH input test.
    /// </summary>
    /// <param name="sentence">Sentence to quantify.</param>
    /// <param name="data">Number basicData to analyse.</param>
    /// <param name="testZero">Test if the vector contains a zero quantity.</param>
    /// <param name="testTiny">Test if the vector is a tiny quantity.</param>
    /// <param name="testUnit">Test if the vector is a unit quantity.</param>
    /// <returns>True if the basicData is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Vector3d data, bool testZero, bool testTiny, bool testUnit)
    {
      return Describe(sentence, data, "vector", testZero, testTiny, testUnit);
    }

    /// <summary>
    /// Tests if the vector is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the basicData passes GH input test.
    /// </summary>
    /// <param name="sentence">Sentence to quantify.</param>
    /// <param name="data">Number basicData to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="testZero">Test if the vector contains a zero quantity.</param>
    /// <param name="testTiny">Test if the vector is a tiny quantity.</param>
    /// <param name="testUnit">Test if the vector is a unit quantity.</param>
    public static bool Describe(Sentence sentence, Vector3d data, string identifier, bool testZero, bool testTiny, bool testUnit)
    {
      if (data == Vc.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // All three components are checked with | so every bad one is reported before returning.
      if (Describe(sentence, data.X, identifier + " x") | Describe(sentence, data.Y, identifier + " y") | Describe(sentence, data.Z, identifier + " z"))
      {
        return true;
      }

      // The tests run from strictest to loosest reason: exactly zero, then shorter than 1e-12,
      // then not unit length; only the first failure adds a clause.
      if (testZero && data.IsZero)
      {
        sentence.Clause(identifier + " has no length");
        return true;
      }

      // 1e-12 is the tiny-length threshold passed to IsTiny; a vector like (1e-13, 0, 0) fails
      // here when testTiny is set.
      if (testTiny && data.IsTiny(1e-12))
      {
        sentence.Clause(identifier + " is very short");
        return true;
      }

      if (testUnit && !data.IsUnitVector)
      {
        sentence.Clause(identifier + " is not of unit length");
        return true;
      }
      return false;
    }
    #endregion

    #region planes

    /// <summary>
    /// Tests if the plane is valid and returns the number and the reason in sentence.
    /// This should only be used once the plane passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Plane to qualify.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="testUnitAxes">Tests if any of the three axes are not unit vectors.</param>
    /// <param name="testPerpendicularAxes">Tests of any of the axes are linearly dependant, i.e. not orthogonal.</param>
    public static bool Describe(Sentence sentence, Pln data, bool testUnitAxes, bool testPerpendicularAxes)
    {
      return Describe(sentence, data, "plane", testUnitAxes, testPerpendicularAxes);
    }

    /// <summary>
    /// Tests if the plane is valid and returns the number and the reason in sentence.
    /// This should only be used once the plane passes <cref name="IGH_DocumentObject.ValidateInputData"/>.
    /// </summary>
    /// <param name="data">Plane to qualify.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <param name="sentence">Sentence to qualify.</param>
    /// <param name="testUnitAxes">Tests if any of the three axes are not unit vectors.</param>
    /// <param name="testPerpendicularAxes">Tests of any of the axes are linearly dependant, i.e. not orthogonal.</param>
    public static bool Describe(Sentence sentence, Pln data, string identifier, bool testUnitAxes, bool testPerpendicularAxes)
    {
      // Plane.IsValid is checked first so valid planes skip all clause work; every later path
      // returns true.
      if (data.IsValid)
      {
        return false;
      }
      if (data == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // Each axis is always tested for zero length but for unit length only when testUnitAxes is
      // set; | reports the origin and every axis together.
      if (Describe(sentence, data.Origin, identifier + " origin") | Describe(sentence, data.XAxis, identifier + " x axis", true, false, testUnitAxes) | Describe(sentence, data.YAxis, identifier + " y axis", true, false, testUnitAxes) | Describe(sentence, data.ZAxis, identifier + " z axis", true, false, testUnitAxes))
      {
        return true;
      }

      // The tolerance 0.0017453292519943296 is an angle in radians, one tenth of a degree
      // (π/1800).
      if (testPerpendicularAxes)
      {
        if (!data.XAxis.IsPerpendicularTo(data.YAxis, 0.0017453292519943296))
        {
          sentence.Clause(identifier + " x and y axes are not perpendicular");
          return true;
        }
        if (!data.XAxis.IsPerpendicularTo(data.ZAxis, 0.0017453292519943296))
        {
          sentence.Clause(identifier + " x and z axes are not perpendicular");
          return true;
        }
        if (!data.YAxis.IsPerpendicularTo(data.ZAxis, 0.0017453292519943296))
        {
          sentence.Clause(identifier + " y and z axes are not perpendicular");
          return true;
        }

        // The three axes passed every perpendicular test yet the plane is invalid, so the
        // remaining reason given is handedness.
        sentence.Clause(identifier + " axes are not right-hand oriented");
        return true;
      }
      // Reached when perpendicular testing is off and nothing above explained the invalid plane.
      sentence.Clause(identifier + " is invalid for unknown reasons");
      return true;
    }

    #endregion

    #region shapes

    /// <summary>
    /// Tests if the rectangle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Rectangle to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Rectangle3d data)
    {
      return Describe(sentence, data, "rectangle");
    }

    /// <summary>
    /// Tests if the rectangle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Rectangle to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Rectangle3d data, string identifier)
    {
      // Only the plane is compared with Unset; width and height are checked below as intervals.
      if (data.Plane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // Width and height must not be undefined or of zero length and may be infinite; decreasing
      // intervals are allowed. | reports every bad part.
      return Describe(sentence, data.Plane, identifier + " plane", true, true) | Describe(sentence, data.X, identifier + " width", true, false, true) | Describe(sentence, data.Y, identifier + " height", true, false, true);
    }

    /// <summary>
    /// Tests if the triangle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Triangle to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Triangle data)
    {
      return Describe(sentence, data, "triangle");
    }

    /// <summary>
    /// Tests if the triangle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Triangle to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Triangle data, string identifier)
    {
      // Valid triangles return early; every later path returns true.
      if (data.IsValid)
      {
        return false;
      }
      // The clause count before the corner checks shows whether any corner added a reason.
      var i = sentence.Count;
      Describe(sentence, data.A, identifier + " first corner");
      Describe(sentence, data.B, identifier + " second corner");
      Describe(sentence, data.C, identifier + " third corner");
      // No corner gave a reason, so a general clause keeps the sentence from staying silent while
      // the method returns true.
      if (i == sentence.Count)
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
      }
      return true;
    }

    /// <summary>
    /// Tests if the polyline is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Polyline to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Polyline data)
    {
      return Describe(sentence, data, "polyline");
    }

    /// <summary>
    /// Tests if the polyline is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Polyline to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Polyline data, string identifier)
    {
      if (data == null)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      // Zero and one vertex are reported separately because each has its own message.
      if (data.Count == 0)
      {
        sentence.Clause(identifier + " contains no vertices");
        return true;
      }
      if (data.Count == 1)
      {
        sentence.Clause(identifier + " contains only one vertex");
        return true;
      }

      // The first bad vertex stops the scan, so only one vertex is named even if several are bad.
      for (var i = 0; i < data.Count; i++)
      {
        if (Describe(sentence, data[i], identifier + $" vertex {i}"))
        {
          return true;
        }
      }

      // All vertices are compared with vertex 0; a single vertex further away than 1e-32 clears
      // the flag.
      var coincident_vertices = true;
      for (var i = 1; i < data.Count; i++)
      {
        if (data[0].DistanceTo(data[i]) > 1e-32)
        {
          coincident_vertices = false;
          break;
        }
      }
      if (coincident_vertices)
      {
        sentence.Clause(identifier + " contains only coincident vertices");
        return true;
      }

      // Fallback for a polyline that fails Polyline.IsValid while passing every check above.
      if (!data.IsValid)
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Tests if the box is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Box to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, BoundingBox data, bool testPointLike, bool testZeroArea, bool testZeroVolume)
    {
      return Describe(sentence, data, "box", testPointLike, testZeroArea, testZeroVolume);
    }

    /// <summary>
    /// Tests if the box is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Box to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, BoundingBox data, string identifier, bool testPointLike, bool testZeroArea, bool testZeroVolume)
    {
      // Min and Max are compared separately against BoundingBox.Empty; only a box matching both
      // corners counts as empty.
      if (data.Min == BoundingBox.Empty.Min)
      {
        if (data.Max == BoundingBox.Empty.Max)
        {
          sentence.Clause(identifier + " is empty");
          return true;
        }
      }

      // Unset likewise needs both corners to match BoundingBox.Unset.
      if (data.Min == BoundingBox.Unset.Min)
      {
        if (data.Max == BoundingBox.Unset.Max)
        {
          sentence.Clause(identifier + " is undefined");
          return true;
        }
      }
      // Any other box is turned into a Box and checked by the Box overload.
      return Describe(sentence, new Box(data), identifier, testPointLike, testZeroArea, testZeroVolume);
    }

    /// <summary>
    /// Tests if the box is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Box to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Box data, bool testPointLike, bool testZeroArea, bool testZeroVolume)
    {
      return Describe(sentence, data, "box", testPointLike, testZeroArea, testZeroVolume);
    }

    /// <summary>
    /// Tests if the box is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Box to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Box data, string identifier, bool testPointLike, bool testZeroArea, bool testZeroVolume)
    {
      // Only the plane is compared with Unset; the sides are checked below as intervals.
      if (data.Plane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // Sides may be of zero length or decreasing at this step and may be infinite; their
      // degenerate cases are left to the flags below.
      if (Describe(sentence, data.Plane, identifier + " plane", true, true) | Describe(sentence, data.X, identifier + " width", false, false, true) | Describe(sentence, data.Y, identifier + " depth", false, false, true) | Describe(sentence, data.Z, identifier + " height", false, false, true))
      {
        return true;
      }

      if (testPointLike)
      {
        // Point-like needs all three sides to be singletons; a flat or thin box passes this test.
        if (data.X.IsSingleton && data.Y.IsSingleton && data.Z.IsSingleton)
        {
          sentence.Clause(identifier + " is point-like");
          return true;
        }
      }

      // 1e-32 is used here as a practical zero for area.
      if (testZeroArea && Math.Abs(data.Area) < 1e-32)
      {
        sentence.Clause(identifier + " has no area");
        return true;
      }

      // 1e-32 is used here as a practical zero for volume; a box with positive area can still fail
      // this test.
      if (testZeroVolume && Math.Abs(data.Volume) < 1e-32)
      {
        sentence.Clause(identifier + " has no volume");
        return true;
      }

      return false;
    }

    /// <summary>
    /// Tests if the line is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Line to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Line data)
    {
      return Describe(sentence, data, "line");
    }

    /// <summary>
    /// Tests if the line is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Line to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Line data, string identifier)
    {
      // The Unset marker is matched before the endpoint checks so it gets a single "undefined"
      // clause.
      if (data == Line.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      if (Describe(sentence, data.From, identifier + " start") | Describe(sentence, data.To, identifier + " end"))
      {
        return true;
      }

      // Exactly zero length gets its own message; the next test catches lengths up to 1e-12.
      if (data.Length == 0)
      {
        sentence.Clause(identifier + " has no length");
        return true;
      }

      // A line of length 5e-13 is reported as "very short".
      if (data.Length <= 1e-12)
      {
        sentence.Clause(identifier + " is very short");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Tests if the circle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Circle to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Circle data)
    {
      return Describe(sentence, data, "circle");
    }

    /// <summary>
    /// Tests if the circle is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Circle to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Circle data, string identifier)
    {
      // The Unset marker is matched before the plane and radius checks so it gets a single
      // "undefined" clause.
      if (data.Plane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // The plane must have unit, perpendicular axes; | reports plane and radius problems
      // together.
      if (Describe(sentence, data.Plane, identifier + " plane", true, true) | Describe(sentence, data.Radius, identifier + " radius"))
      {
        return true;
      }

      // The radius is finite here; zero and negative are reported separately.
      if (data.Radius == 0)
      {
        sentence.Clause(identifier + " has zero radius");
        return true;
      }

      if (data.Radius < 0)
      {
        sentence.Clause(identifier + " has negative radius");
        return true;
      }
      return false;
    }

    /// <summary>
    /// Tests if the arc is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Arc to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Arc data)
    {
      return Describe(sentence, data, "arc");
    }

    /// <summary>
    /// Tests if the arc is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Arc to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Arc data, string identifier)
    {
      // The Unset marker is matched before the plane, radius and angle checks so it gets a single
      // "undefined" clause.
      if (data.Plane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // The angle domain must not be undefined or of zero length and may be infinite; a decreasing
      // domain is allowed.
      if (Describe(sentence, data.Plane, identifier + " plane", true, true) | Describe(sentence, data.Radius, identifier + " radius") | Describe(sentence, data.AngleDomain, identifier + " angles", true, false, true))
      {
        return true;
      }

      // The radius is finite here; zero and negative are reported separately.
      if (data.Radius == 0)
      {
        sentence.Clause(identifier + " has zero radius");
        return true;
      }

      if (data.Radius < 0)
      {
        sentence.Clause(identifier + " has negative radius");
        return true;
      }

      return false;
    }

    #endregion

    #region transformation matrix

    /// <summary>
    /// Tests if the transform matrix is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the matrix is valid by normal IGH_Input GH tests.
    /// </summary>
    /// <param name="data">Transform to analyse.</param>
    /// <returns>True if the matrix is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Tr data)
    {
      // The identifier "quaternion" or "transform" is picked by the same test the two-argument
      // overload makes.
      if (data.IsQuaternion())
      {
        return Describe(sentence, data, "quaternion");
      }
      return Describe(sentence, data, "transform");
    }

    /// <summary>
    /// Tests if the transform matrix is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the matrix is valid by normal IGH_Input GH tests.
    /// </summary>
    /// <param name="data">Transform to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the matrix is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Tr data, string identifier)
    {
      // Transforms that IsQuaternion matches are checked through their four quaternion parts,
      // before the Unset test below.
      if (data.IsQuaternion())
      {
        var q = data.ToQuaternion();
        // The all-zero case is tested before the part checks; zero parts pass the number checks.
        if (q.A == 0 && q.B == 0 && q.C == 0 && q.D == 0)
        {
          sentence.Clause(identifier + " only contains zeroes.");
          return true;
        }
        // The | operator checks all four parts so every bad one adds a clause.
        return Describe(sentence, q.A, identifier + ":a") | Describe(sentence, q.B, identifier + ":b") | Describe(sentence, q.C, identifier + ":c") | Describe(sentence, q.D, identifier + ":d");
      }

      if (data == Tr.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      // Each entry counts in only one tally, in order: zero, infinite, then NaN or
      // RhinoMath-invalid.
      int n_nan = 0, n_zero = 0, n_inf = 0;
      // The flattened matrix holds 16 entries, so n_zero == 16 below means every entry is zero.
      foreach (var d in data.ToDoubleArray(true))
      {
        if (d == 0)
        {
          n_zero++;
        }
        else if (double.IsInfinity(d))
        {
          n_inf++;
        }
        else if (double.IsNaN(d) || !Tol.IsValidDouble(d))
        {
          n_nan++;
        }
      }

      // An all-zero matrix fails even though none of its entries is undefined.
      if (n_zero == 16)
      {
        sentence.Clause(identifier + " only contains zeroes");
        return true;
      }
      // Singular and plural wording depend on the count; a matrix with both kinds of bad entry
      // gets two clauses.
      if (n_nan == 1)
      {
        sentence.Clause(identifier + $" contains {n_nan} undefined number");
      }
      else if (n_nan > 1)
      {
        sentence.Clause(identifier + $" contains {n_nan} undefined numbers");
      }
      if (n_inf == 1)
      {
        sentence.Clause(identifier + $" contains {n_inf} infinite number");
      }
      else if (n_inf > 1)
      {
        sentence.Clause(identifier + $" contains {n_inf} infinite numbers");
      }
      // Zero entries alone never make the result true unless all 16 are zero.
      return n_nan + n_inf > 0;
    }

    #endregion

    #region mesh

    /// <summary>
    /// Tests if the face is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the face passes GH input test.
    /// </summary>
    /// <param name="data">MeshFace to analyse.</param>
    /// <returns>True if the face is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, MeshFace data)
    {
      return Describe(sentence, data, "facet");
    }

    /// <summary>
    /// Tests if the face is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the face passes GH input test.
    /// </summary>
    /// <param name="data">MeshFace to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the face is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, MeshFace data, string identifier)
    {
      // Negative indices are counted first; when there are any, the duplicate-index tests below
      // are skipped.
      var n_neg = 0;
      if (data.A < 0)
      {
        n_neg++;
      }
      if (data.B < 0)
      {
        n_neg++;
      }
      if (data.C < 0)
      {
        n_neg++;
      }
      if (data.D < 0)
      {
        n_neg++;
      }

      // One negative index and several get different wording.
      if (n_neg == 1)
      {
        sentence.Clause(identifier + " contains one negative index");
        return true;
      }
      if (n_neg > 1)
      {
        sentence.Clause(identifier + $" contains {n_neg} negative indices");
        return true;
      }

      // Only the first duplicate pair found is reported.
      if (data.A == data.B)
      {
        sentence.Clause(identifier + " has identical first and second indices");
        return true;
      }
      if (data.A == data.C)
      {
        sentence.Clause(identifier + " has identical first and third indices");
        return true;
      }
      if (data.A == data.D)
      {
        sentence.Clause(identifier + " has identical first and fourth indices");
        return true;
      }

      if (data.B == data.C)
      {
        sentence.Clause(identifier + " has identical second and third indices");
        return true;
      }
      // The pair C and D is never compared, so a face whose third and fourth indices are equal
      // passes.
      if (data.B == data.D)
      {
        sentence.Clause(identifier + " has identical second and fourth indices");
        return true;
      }

      return false;
    }

    #endregion

    #region complicated geometry

    #region curves

    /// <summary>
    /// Tests if the curve is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the curve passes GH input test.
    /// </summary>
    /// <param name="data">Curve to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Curve data)
    {
      return Describe(sentence, data, "curve");
    }

    /// <summary>
    /// Tests if the curve is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the curve passes GH input test.
    /// </summary>
    /// <param name="data">Curve to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Curve data, string identifier)
    {
      if (data == null)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      // IsValidWithLog gives a text log; the clauses below come from searching that text.
      var rc = data.IsValidWithLog(out var log);
      if (rc)
      {
        return false;
      }

      // An empty or white-space log gives nothing to match, so only the general clause is written.
      if (string.IsNullOrWhiteSpace(log))
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
        return true;
      }
      // The clause count before matching shows whether any pattern added a reason.
      var n = sentence.Count;

      // These exact patterns can all match, so one log may add several clauses.
      if (log.WildcardMatch("*ON_NurbsCurve.m_dim = *"))
      {
        sentence.Clause(identifier + " has an invalid dimension");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_order = *"))
      {
        sentence.Clause(identifier + " has an invalid degree");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_cv_count = *"))
      {
        sentence.Clause(identifier + " has insufficient control-points for its degree");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_cv_stride = *"))
      {
        sentence.Clause(identifier + " has an invalid control-point memory allocation");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_cv is null*"))
      {
        sentence.Clause(identifier + " has uninitialised control-points");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_knot is null*"))
      {
        sentence.Clause(identifier + " has an uninitialised knot vector");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_knot[] is not a valid knot vector*"))
      {
        sentence.Clause(identifier + " has an invalid knot vector");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_cv[] is not valid*"))
      {
        sentence.Clause(identifier + " has invalid control-points");
      }
      if (log.WildcardMatch("*ON_NurbsCurve is a line with no length*"))
      {
        sentence.Clause(identifier + " is line-like with no length");
      }
      if (log.WildcardMatch("*ON_NurbsCurve.m_cv has *zero*"))
      {
        sentence.Clause(identifier + " has zero-weight control-points at multiple knots");
      }

      // The looser substring checks run even after an exact match above, so the same fault may
      // give both a plain and a "probably" clause.
      if (log.Contains("m_dim"))
      {
        sentence.Clause(identifier + " probably has an invalid dimension");
      }
      if (log.Contains("m_order"))
      {
        sentence.Clause(identifier + " probably has an invalid degree");
      }
      if (log.Contains("weights") || log.Contains("denominator"))
      {
        sentence.Clause(identifier + " probably has invalid control-point weights");
      }
      if (log.Contains("m_cv_count"))
      {
        sentence.Clause(identifier + " probably has a wrong number of control-points");
      }
      if (log.Contains("m_cv_stride"))
      {
        sentence.Clause(identifier + " probably has erroneous memory allocation for control-points");
      }
      // "m_cv" also occurs inside "m_cv_count" and "m_cv_stride", so those logs add this clause
      // too.
      if (log.Contains("m_cv"))
      {
        sentence.Clause(identifier + " probably has invalid control-points");
      }
      if (log.Contains("m_knot"))
      {
        sentence.Clause(identifier + " probably has an invalid knot vector");
      }

      // No pattern matched, so a general clause keeps the sentence from staying silent while the
      // method returns true.
      if (sentence.Count == n)
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
      }
      return true;
    }

    #endregion

    #region sphere

    /// <summary>
    /// Tests if the sphere is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Sphere to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Sphere data)
    {
      return Describe(sentence, data, "sphere");
    }

    /// <summary>
    /// Tests if the sphere is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Sphere to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Sphere data, string identifier)
    {
      // The Unset marker is matched before the plane and radius checks so it gets a single
      // "undefined" clause.
      if (data.EquatorialPlane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // The equatorial plane must have unit, perpendicular axes; | reports plane and radius
      // problems together.
      if (Describe(sentence, data.EquatorialPlane, identifier + " plane", true, true) | Describe(sentence, data.Radius, identifier + " radius"))
      {
        return true;
      }

      // The radius is finite here; zero and negative are reported separately.
      if (data.Radius == 0)
      {
        sentence.Clause(identifier + " has zero radius");
        return true;
      }

      if (data.Radius < 0)
      {
        sentence.Clause(identifier + " has negative radius");
        return true;
      }
      return false;
    }

    #endregion

    #region tube

    /// <summary>
    /// Tests if the tube is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the tube passes GH input test.
    /// </summary>
    /// <param name="data">Tube to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Tube data)
    {
      return Describe(sentence, data, "tube");
    }

    /// <summary>
    /// Tests if the tube is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the tube passes GH input test.
    /// </summary>
    /// <param name="data">Tube to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Tube data, string identifier)
    {
      if (data.Plane == Pln.Unset)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }

      // All four parts are checked with |, so each bad one adds a clause.
      if (Describe(sentence, data.Radius1, identifier + " base radius") | Describe(sentence, data.Radius2, identifier + " top radius") | Describe(sentence, data.Height, identifier + " height") | Describe(sentence, data.Plane, identifier + " plane", true, true))
      {
        return true;
      }

      // The wall thickness is checked only for NaN and for being negative; these two clauses use
      // the fixed word "tube" in place of identifier.
      if (double.IsNaN(data.Wall))
      {
        sentence.Clause("tube wall thickness is undefined");
        return true;
      }

      if (data.Wall < 0)
      {
        sentence.Clause("tube wall thickness is negative");
        return true;
      }
      return false;
    }

    #endregion

    #region gui common objects

    /// <summary>
    /// Tests if the surface is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the surface passes GH input test.
    /// </summary>
    /// <param name="data">Surface to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Surface data)
    {
      return Describe(sentence, data, "Surface");
    }

    /// <summary>
    /// Tests if the surface is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the surface passes GH input test.
    /// </summary>
    /// <param name="data">Surface to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Surface data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Tests if the SubD is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">SubD to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, SubD data)
    {
      return Describe(sentence, data, "SubD");
    }

    /// <summary>
    /// Tests if the SubD is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">SubD to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, SubD data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Tests if the face is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Face to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, BrepFace data)
    {
      return Describe(sentence, data, "Face");
    }

    /// <summary>
    /// Tests if the face is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Face to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, BrepFace data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Tests if the brep is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Brep to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Brep data)
    {
      // The null-conditional lets a null brep reach DescribeCommonObject, which reports it; a null
      // brep or one with at most one face is named "Surface".
      return Describe(sentence, data, data?.Faces.Count > 1 ? "Polysurface" : "Surface");
    }

    /// <summary>
    /// Tests if the brep is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Brep to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Brep data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Tests if the mesh is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Mesh to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Mesh data)
    {
      return Describe(sentence, data, "Mesh");
    }

    /// <summary>
    /// Tests if the mesh is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Mesh to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Mesh data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Tests if the extrusion is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Extrusion to analyse.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Extrusion data)
    {
      return Describe(sentence, data, "Extrusion");
    }

    /// <summary>
    /// Tests if the extrusion is valid and if not returns the number and the reason in sentence.
    /// This should only be used once the shape passes GH input test.
    /// </summary>
    /// <param name="data">Extrusion to analyse.</param>
    /// <param name="identifier">Name of the thing to evaluate. Usually a parameter name. Can be null or empty.</param>
    /// <returns>True if the shape is not valid, false otherwise.</returns>
    public static bool Describe(Sentence sentence, Extrusion data, string identifier)
    {
      return DescribeCommonObject(sentence, data, identifier);
    }

    /// <summary>
    /// Shared by the RhinoCommon object types: null is "undefined", and otherwise the object's own
    /// validity log is passed on.
    /// </summary>
    private static bool DescribeCommonObject(Sentence sentence, CommonObject data, string identifier)
    {
      if (data == null)
      {
        sentence.Clause(identifier + " is undefined");
        return true;
      }
      var rc = data.IsValidWithLog(out var log);
      if (rc)
      {
        return false;
      }

      if (string.IsNullOrWhiteSpace(log))
      {
        sentence.Clause(identifier + " is invalid for unknown reasons");
        return true;
      }
      // The log's line breaks are replaced with spaces so the whole log fits into one clause.
      sentence.Clause(identifier + " is invalid because: " + log.Replace(Environment.NewLine, " "));
      return true;
    }

    #endregion

    #endregion

    #endregion
  }
}
