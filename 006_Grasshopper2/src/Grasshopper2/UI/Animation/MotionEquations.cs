/*
 * Maps normalised animation time to normalised progress through fixed curves: cubic splines with
 * set end slopes for the ease, bounce and twang shapes, and a rational interpolant for snapping.
 * Blend pins inputs at or beyond the ends to 0 and 1. It turns an odd Motion value into a paused
 * form of the even value below it and then evaluates the chosen curve.
 */
using MathNet.Numerics.Interpolation;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Animation
{
  /// <summary>
  /// Provides the underlying equations for various predefined <see cref="Motion"/> values.
  /// </summary>
  public static class MotionEquations
  {
    #region Splines

    /// <summary>
    /// Slope 0 at the start and 1 at the end, passing 0.3 at the midpoint, so progress starts
    /// slowly and speeds up.
    /// </summary>
    internal static readonly IInterpolation EaseIn = CubicSpline.InterpolateBoundariesSorted
    (
      new double[] { 0.0, 0.5, 1.0 },
      new double[] { 0.0, 0.3, 1.0 },
      SplineBoundaryCondition.FirstDerivative, 0.0,
      SplineBoundaryCondition.FirstDerivative, 1.0
    );

    /// <summary>
    /// Mirror of EaseIn: slope 1 at the start, 0 at the end, and 0.7 at the midpoint.
    /// </summary>
    internal static readonly IInterpolation EaseOut = CubicSpline.InterpolateBoundariesSorted
    (
      new double[] { 0.0, 0.5, 1.0 },
      new double[] { 0.0, 0.7, 1.0 },
      SplineBoundaryCondition.FirstDerivative, 1.0,
      SplineBoundaryCondition.FirstDerivative, 0.0
    );

    internal static readonly IInterpolation EaseInOut = CubicSpline.InterpolateBoundariesSorted
    (
      new double[] { 0.0, 0.4, 0.6, 1.0 },
      new double[] { 0.0, 0.3, 0.7, 1.0 },
      SplineBoundaryCondition.FirstDerivative, 0.0,
      SplineBoundaryCondition.FirstDerivative, 0.0
    );

    /// <summary>
    /// Reaches 1 by parameter 0.4 and is held there by three more knots; Blend does not clip this
    /// curve, so any overshoot between knots is returned as is.
    /// </summary>
    internal static readonly IInterpolation Bounce = CubicSpline.InterpolateBoundariesSorted
    (
      new double[] { 0.0, 0.2, 0.4, 0.6, 0.8, 1.0 },
      new double[] { 0.0, 0.2, 1.0, 1.0, 1.0, 1.0 },
      SplineBoundaryCondition.FirstDerivative, 0.0,
      SplineBoundaryCondition.FirstDerivative, 0.0
    );

    /// <summary>
    /// Flat at 0 up to 0.3, then climbs to 1 by 0.7 and stays there.
    /// </summary>
    internal static readonly IInterpolation Twang = CubicSpline.InterpolateBoundariesSorted
    (
      new double[] { 0.0, 0.3, 0.7, 1.0 },
      new double[] { 0.0, 0.0, 1.0, 1.0 },
      SplineBoundaryCondition.FirstDerivative, 0.0,
      SplineBoundaryCondition.FirstDerivative, 0.0
    );

    /// <summary>
    /// Rational interpolant that already reaches 0.2 at parameter 0.01 and 1 at 0.8, giving an
    /// almost immediate jump followed by a slow finish.
    /// </summary>
    internal static readonly IInterpolation Snap = BulirschStoerRationalInterpolation.InterpolateSorted
    (
      new double[] { 0.0, 0.01, 0.8, 1.0 },
      new double[] { 0.0, 0.2, 1.0, 1.0 }
    );
    #endregion

    #region Blend
     
    /// <summary>
    /// Blends a single value.
    /// </summary>
    /// <param name="motion"></param>
    /// <param name="parameter">D[0;1]</param>
    public static double Blend(Motion motion, double parameter)
    {
      if (parameter <= 0.0)
      {
        return 0.0; // All equations begin at 0 and end at 1.
      }

      if (parameter >= 1.0)
      {
        return 1.0;
      }
      int motionInt = (int)motion;
      // An odd value selects the paused variant: for parameter 0.6 the rescaled parameter is (0.6
      // - 0.2) / 0.8 = 0.5, which is then blended with the even motion one below.
      if (motionInt % 2 == 1)
      {
        // In this case we include an initial pause where 0.0 is returned for the first 20% of the parameter.
        // We also need to recompute the parameter for the subsequent blend.
        if (parameter <= 0.2)
        {
          return 0.0;
        }

        parameter = (parameter - 0.2) / (1.0 - 0.2);
        motion = (Motion)(motionInt - 1);
      }

      switch (motion)
      {
        case Motion.EaseIn:
          return EaseIn.Interpolate(parameter).Clip(0.0, 1.0);

        case Motion.EaseOut:
          return EaseOut.Interpolate(parameter).Clip(0.0, 1.0);

        case Motion.EaseInOut:
          return EaseInOut.Interpolate(parameter).Clip(0.0, 1.0);

        case Motion.Bounce:
          return Bounce.Interpolate(parameter);

        case Motion.Twang:
          return Twang.Interpolate(parameter);

        case Motion.SnapIn:
          return Snap.Interpolate(parameter).Clip(0.0, 1.0);

        case Motion.SnapOut:
          // SnapOut mirrors Snap on both axes; at parameter 0.99 it evaluates Snap at 0.01, which
          // is 0.2, and returns 0.8.
          return 1.0 - Snap.Interpolate(1.0 - parameter).Clip(0.0, 1.0);

        default:
          // Any motion value without a case returns the parameter unchanged, giving linear
          // progress.
          return parameter;
      }
    }
    #endregion
  }
}
