/*
 * Runs a fixed gradient descent on two 2D vectors so that the signed angle from perpLine to line
 * approaches an entered angle. It then returns Success without showing or storing the result.
 */
using Rhino.Commands;
using System;

namespace ConstraintsUI.Commands
{
  [CommandStyle(Style.Hidden)]
  public class TestConstraints : Command
  {
    public TestConstraints()
    {
      Instance = this;
    }

    public static TestConstraints Instance { get; private set; }

    public override string EnglishName => "TestConstraints";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var deg = 45.0;
      Rhino.Input.RhinoGet.GetNumber("Enter angle", false, ref deg);

      var angle = Rhino.RhinoMath.ToRadians(deg);
      // Atan2 of the sine and cosine wraps the target into the same range that Atan2 gives for x.
      // For example, 270° becomes -π/2.
      angle = System.Math.Atan2(System.Math.Sin(angle), System.Math.Cos(angle));

      var line = new Rhino.Geometry.Point2d(-1.0, 1.0);
      var perpLine = new Rhino.Geometry.Point2d(1.0, 0.0);

      var stepSize = 0.01;

      // The loop always runs 1001 steps of size 0.01, with no convergence test.
      for(int i = 0; i <= 1000; i++)
      {
        var l1x = line.X;
        var l1y = line.Y;

        var pl1x = perpLine.X;
        var pl1y = perpLine.Y;

        var crossdot = line.Y * perpLine.X - line.X * perpLine.Y;
        var dot = line.X * perpLine.X + line.Y * perpLine.Y;

        // m is the tangent of the current angle x.
        var m = crossdot / dot;

        var x = System.Math.Atan2(crossdot, dot);

        // fPrime is the derivative of (angle - x) with respect to m, so gradComp is the derivative
        // of the squared angle error with respect to m.
        var fPrime = -1.0 / (1.0 + m * m);

        var gradComp = 2.0 * (angle - x) * fPrime;

        var denom = System.Math.Pow(pl1x * l1x + l1y * pl1y, 2.0);

        // Each bracket is the partial derivative of m with respect to one coordinate, taken over
        // the squared dot product. Multiplied by gradComp, it gives that coordinate's gradient.
        var dl1x = gradComp * ((-l1y * pl1x * pl1x - l1y * pl1y * pl1y) / denom);
        var dl1y = gradComp * ((pl1x * pl1x * l1x + l1x * pl1y * pl1y) / denom);

        var dpl1x = gradComp * ((l1y * l1y * pl1y + l1x * l1x * pl1y) / denom);
        var dpl1y = gradComp * -(pl1x * (l1x * l1x + l1y * l1y) / denom);

        line.X -= dl1x * stepSize;
        line.Y -= dl1y * stepSize;

        perpLine.X -= dpl1x * stepSize;
        perpLine.Y -= dpl1y * stepSize;
      }

      return Result.Success;
    }
  }
}
