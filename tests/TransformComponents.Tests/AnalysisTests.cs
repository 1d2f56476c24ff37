/*
 * Solves transform-analysis components, each with its inputs set through Solve's helpers. The
 * checks cover the translation kept from a rigid motion, a dilation's centre and factor, a
 * rotation's pivot, an array along a closed circle and a transform applied without its rotation.
 */
using System;
using Rhino.Geometry;
using TransformComponents.Analysis;
using TransformComponents.Rigid;
using TransformComponents.Utility;

namespace TransformComponentsTests
{
  /// <summary>Part 032's analysis, array along curve and transform without rotation.</summary>
  public class AnalysisTests
  {
    [Fact]
    public void DecomposeRigidGivesATranslationTransform()
    {
      var c = new DecomposeRigid();
      // The right-hand factor applies first, so the rotation about the origin comes before the
      // move and the translation part stays (1, 2, 3).
      c.In(0, Transform.Translation(1, 2, 3) * Transform.Rotation(0.5, Vector3d.ZAxis, Point3d.Origin));
      Assert.Equal(Transform.Translation(1, 2, 3), Assert.Single(Solve.Run(c).Out<Transform>(0)));
    }

    [Fact]
    public void ExtractDilationAboutTheWorldOrigin()
    {
      var c = new ExtractDilation();
      c.In(0, Transform.Scale(Point3d.Origin, 2));
      Solve.Run(c);
      Assert.Equal(Point3d.Origin, Assert.Single(c.Out<Point3d>(0)));
      // The factor is compared to nine decimal places.
      Assert.Equal(2.0, Assert.Single(c.Out<double>(1)), 9);
    }

    [Fact]
    public void ExtractRotationOfAHalfTurnFindsThePivot()
    {
      var c = new ExtractRotation();
      c.In(0, Transform.Rotation(Math.PI, Vector3d.ZAxis, new Point3d(5, 0, 0)));
      // A half turn about the Z axis through (5, 0, 0) fixes the points on that axis, so the pivot
      // found must lie within 1e-9 of it.
      Assert.True(Assert.Single(Solve.Run(c).Out<Point3d>(0)).DistanceTo(new Point3d(5, 0, 0)) < 1e-9);
    }

    [Fact]
    public void ArrayOfTwoAlongAClosedRail()
    {
      var c = new ArrayAlongCurve();
      c.InAny(1, new Circle(10));
      c.In(2, 2);
      Solve.Run(c);
      Assert.Null(c.State.FaultException);
      // With a count of 2 on the circle, output 1 must hold exactly one transform, the identity,
      // and the solve must end without a fault.
      Assert.Equal(Transform.Identity, Assert.Single(c.Out<Transform>(1)));
    }

    [Fact]
    public void TransformWithoutRotationScalesThenMoves()
    {
      var c = new TransformWithoutRotation();
      c.InAny(0, new Point3d(1, 0, 0));
      c.In(1, Transform.Translation(10, 0, 0) * Transform.Scale(Point3d.Origin, 2));
      // (1, 0, 0) is scaled by 2 to (2, 0, 0), then moved 10 along X to (12, 0, 0).
      Assert.Equal(new Point3d(12, 0, 0), Assert.Single(Solve.Run(c).Out<Point3d>(0)));
    }
  }
}
