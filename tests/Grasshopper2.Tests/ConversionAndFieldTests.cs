/*
 * Checks conversions between arcs, circles, polylines, lines and planes, and fields that evaluate
 * edge values or are stored and read back. Each expected number comes from the plain geometry
 * built in the test.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.ConversionMethods;
using Grasshopper2.Types.Fields.Standard;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2Tests
{
  /// <summary>Conversions between curve shapes and fields that evaluate, store and read back.</summary>
  public class ConversionAndFieldTests
  {
    public ConversionAndFieldTests() => Core.Start();

    [Fact]
    public void OnlyAFullArcCurveBecomesACircle()
    {
      // A half arc of radius 2 must be rejected by both conversion classes, not turned into a
      // circle.
      Curve half = new ArcCurve(new Arc(new Circle(2.0), Math.PI));
      Assert.Throws<ConversionException>(() => CircleConversions.Convert(half, out Circle _));
      Assert.Throws<ConversionException>(() => ToCurveConversions.Convert(half, out Circle _));

      Curve full = new ArcCurve(new Circle(2.0));
      CircleConversions.Convert(full, out Circle circle);
      // A full arc converts, and its radius of 2 is kept to nine digits.
      Assert.Equal(2.0, circle.Radius, 9);
      ToCurveConversions.Convert(full, out circle);
      Assert.Equal(2.0, circle.Radius, 9);
    }

    [Fact]
    public void EachPolylineSegmentSpansOneUnitOfDomain()
    {
      // A closed unit square has five points and four segments. Each segment spans one unit, so
      // PointAt(2.0) is the third point, (1,1,0).
      var polyline = new Polyline(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0) });
      CurveConversions.Convert(polyline, out Curve a);
      ToCurveConversions.Convert(polyline, out Curve b);
      foreach (var curve in new[] { a, b })
      {
        Assert.Equal(4.0, curve.Domain.Length, 9);
        Assert.True(curve.PointAt(2.0).DistanceTo(new Point3d(1, 1, 0)) < 1e-9);
      }
    }

    [Fact]
    public void PlaneFromALineHasTheLineAsItsNormal()
    {
      // The line runs from (1,2,0) to (1,2,4). The plane's normal is +z and its origin is the
      // midpoint, (1,2,2).
      FromCurveConversions.Convert(new Line(1, 2, 0, 1, 2, 4), out Plane plane);
      Assert.True((plane.ZAxis - Vector3d.ZAxis).Length < 1e-9);
      Assert.True(plane.Origin.DistanceTo(new Point3d(1, 2, 2)) < 1e-9);
    }

    [Fact]
    public void LimitOfAZeroVectorIsZero()
    {
      // A zero vector has no direction to scale into the 1..2 range, so the test expects it to
      // come back as zero.
      var field = new LimitField(new ConstantVectorField(Vector3d.Zero), new ConstantScalarField(1.0), new ConstantScalarField(2.0));
      Assert.Equal(Vector3d.Zero, field.VectorAt(Point3d.Origin));
    }

    [Fact]
    public void SignOfAnUndefinedFieldValueIsNaN()
    {
      // A NaN input must give NaN, not 0 or ±1.
      Assert.True(double.IsNaN(new SignField(new ConstantScalarField(double.NaN)).ScalarAt(Point3d.Origin)));
    }

    [Fact]
    public void NormalFieldAroundACurveCanBeStored()
    {
      // Only the write is exercised. The test passes if storing a field with a null first argument
      // does not throw.
      var field = new NormalField(null, new LineCurve(new Line(0, 0, 0, 10, 0, 0)));
      IO.WriteStorableToByteArray(field);
    }

    [Fact]
    public void DistanceFieldWithAnEmptyShapeReadsBack()
    {
      // The shape list includes a null entry alongside the point at (1,0,0).
      var field = new DistanceField(null, true, new IPear[] { Garden.Pear(new Point3d(1, 0, 0)), null });
      var restored = IO.ReadStorableFromByteArray<DistanceField>(IO.WriteStorableToByteArray(field));
      var sample = new Point3d(4, 0, 0);
      // The restored field must give the same value at (4,0,0) to nine digits.
      Assert.Equal(field.ScalarAt(sample), restored.ScalarAt(sample), 9);
    }
  }
}
