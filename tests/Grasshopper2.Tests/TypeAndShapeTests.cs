using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper2.Types;
using Grasshopper2.Types.ConversionMethods;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Number text, numeric values, notation, curve loci and shapes.</summary>
  public class TypeAndShapeTests
  {
    // A dot is the decimal point whatever the culture; a dot ending a sentence ends the number;
    // the factorial binds before the sign and is refused where factorials are not allowed.
    [Fact]
    public void NumberTextParsesDotsAndFactorials()
    {
      var saved = CultureInfo.CurrentCulture;
      try
      {
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        Assert.True(new Meaning("2.5").Consume(out double half));
        Assert.Equal(2.5, half);
        Assert.True(new Meaning("4^0.5").Consume(out double root));
        Assert.Equal(2.0, root, 9);
      }
      finally { CultureInfo.CurrentCulture = saved; }

      Assert.True(new Meaning("3.").Consume(out double three));
      Assert.Equal(3.0, three);
      Assert.True(new Meaning("-3!").Consume(out double factorial));
      Assert.Equal(-6.0, factorial);
      Assert.False(new Meaning("5!").Consume(out double _, out _, allowFactorial: false));
      Assert.False(new Meaning("5.5!").Consume(out double _, out _, allowFactorial: false));
    }

    // Values compare and hash by value, whatever the sign or scale of their parts.
    [Fact]
    public void NumericValuesCompareAndConvertByValue()
    {
      Assert.True(new Fraction(1, -2) < Fraction.Zero);
      Assert.False(new Fraction(1, -2) > Fraction.Zero);
      Assert.Contains(new Fraction(2, 4), new HashSet<Fraction> { new Fraction(1, 2) });

      PowerMultiple half = 0.5;
      Assert.Equal(10, half.Radix);
      Assert.Equal(0.75, (half + PowerMultiple.FromFloatingPoint(0.25, 6)).ToDouble(), 9);

      var tuple = NTuple.Empty + ("n", 3);
      Assert.True(tuple.Get("n", StringComparison.Ordinal, out double n));
      Assert.Equal(3.0, n);
    }

    // Fragments rebuild the exact text they came from, commas and leading text included.
    [Fact]
    public void NotationKeepsEveryCharacter()
    {
      var values = Notation.TryParse("a,b,c", out _);
      Assert.Equal("a,b,c", values.ToString());
      Assert.Equal(4, values.Elements.Last().to);

      Assert.Equal("x a:1", Notation.TryParse("x a:1", out _).ToString());
      Assert.Equal("a,b", Notation.TryParse("a,b,c", out _, 0, 2).ToString());
    }

    // Polyline parameters run over the segments; arc ratios run over the arc's own span.
    [Fact]
    public void CurveLociMapOntoTheCurveTheyName()
    {
      var polyline = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 1, 0) });
      var curve = new PolylineCurve(polyline);
      Assert.Equal(curve.Domain.Max, CurveLocus.ToRhinoParameter(polyline, null, 3.0, curve), 9);

      var arc = new Arc(new Circle(Plane.WorldXY, 1.0), new Interval(0.5 * Math.PI, Math.PI));
      Assert.True(CurveLocus.FromRatio(0.5).ResolveToParameter(arc, out double angle));
      Assert.Equal(0.75 * Math.PI, angle, 9);
    }

    [Fact]
    public void EquilateralTriangleIsRecognisedAndRoundsFully()
    {
      var triangle = new Triangle(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0.5, Math.Sqrt(3) / 2, 0));
      Assert.True(triangle.IsEquilateral);
      Assert.NotNull(triangle.ToRounded(10.0));
    }

    // A cage converted from an ordinary box (u along x, v along y, w along z) gives a brep whose
    // sides all face outward.
    [Fact]
    public void CageOfABoxGivesOutwardSides()
    {
      var unit = new Interval(0, 1);
      CageConversions.Convert(new Box(Plane.WorldXY, unit, unit, unit), out Cage cage);
      var centre = new Point3d(0.5, 0.5, 0.5);
      foreach (var face in cage.ToBrep().Faces)
      {
        double u = face.Domain(0).Mid, v = face.Domain(1).Mid;
        Assert.True(face.NormalAt(u, v) * (face.PointAt(u, v) - centre) > 0);
      }
    }

    [Fact]
    public void TubeTangentFrameFacesAlongTheNormal()
    {
      var tube = new Tube(Plane.WorldXY, 4.0, 2.0, 1.0);
      var frame = tube.TangentAt(0.3, 0.5);
      Assert.True(frame.ZAxis * tube.NormalAt(0.3, 0.5) > 0.999);
    }

    // A combination with an invalid part is invalid; an infinite or missing (NaN) field distance
    // is valid, the field component passes NaN when Motion is left empty.
    [Fact]
    public void DeformValidityFollowsItsParts()
    {
      var flat = new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 0));
      var cage = new Cage(2, 2, 2, new[]
      {
        new[] { new Point3d(0, 0, 0), new Point3d(0, 0, 1) }, new[] { new Point3d(0, 1, 0), new Point3d(0, 1, 1) },
        new[] { new Point3d(1, 0, 0), new Point3d(1, 0, 1) }, new[] { new Point3d(1, 1, 0), new Point3d(1, 1, 1) },
      });
      Assert.False(new CombinedDeform(new CageDeform(flat, cage), new IdentityDeform()).IsValid(out _));

      Assert.True(new FieldDeform(null, double.PositiveInfinity).IsValid(out _));
      Assert.True(new FieldDeform(null, double.NaN).IsValid(out _));
    }
  }
}
