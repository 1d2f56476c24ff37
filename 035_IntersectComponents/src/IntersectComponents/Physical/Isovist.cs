using System;
using Grasshopper2;
using Grasshopper2.Data.Meta;
using Rhino.Geometry;

namespace IntersectComponents.Physical;

/// <summary>
/// Helpers shared by the isovist components: closed-form extent
/// integrals, anisotropy metrics, exposure mapping, and the per-point meta
/// vocabulary.
/// </summary>
internal static class Isovist
{
   public static readonly MetaName MetaAngle2D = MetaName.Create("Isovist", "Angle2D");
   public static readonly MetaName MetaAngle3D = MetaName.Create("Isovist", "Angle3D");
   public static readonly MetaName MetaFactor = MetaName.Create("Isovist", "Factor");
   public static readonly MetaName MetaFraction = MetaName.Create("Isovist", "Fraction");

   /// <summary> Number of time constants between the transition and the horizon in exponential weighting. </summary>
   private const double ExponentialEndpointLog = 9.21034037197618;

   /// <summary>
   /// Maps a field metric to its underlying weight family and whether it
   /// is normalised.
   /// </summary>
   public static bool TryResolveExtentMetric(
       IsovistFieldMetric metric,
       out IsovistExtentWeight weight,
       out bool normalised)
   {
      switch (metric)
      {
         case IsovistFieldMetric.Block:
            weight = IsovistExtentWeight.Block; normalised = false; return true;

         case IsovistFieldMetric.BlockNorm:
            weight = IsovistExtentWeight.Block; normalised = true; return true;

         case IsovistFieldMetric.Ramp:
            weight = IsovistExtentWeight.Ramp; normalised = false; return true;

         case IsovistFieldMetric.RampNorm:
            weight = IsovistExtentWeight.Ramp; normalised = true; return true;

         case IsovistFieldMetric.DecaySum:
            weight = IsovistExtentWeight.Decay; normalised = false; return true;

         case IsovistFieldMetric.DecayNorm:
            weight = IsovistExtentWeight.Decay; normalised = true; return true;

         case IsovistFieldMetric.SmoothSum:
            weight = IsovistExtentWeight.Smooth; normalised = false; return true;

         case IsovistFieldMetric.SmoothNorm:
            weight = IsovistExtentWeight.Smooth; normalised = true; return true;

         default:
            weight = IsovistExtentWeight.Block; normalised = false; return false;
      }
   }

   /// <summary>
   /// True if the metric actually uses the transition range: <see
   /// cref="IsovistFieldMetric.Exposure"/> and every extent metric whose weight
   /// is not a hard block.
   /// </summary>
   public static bool MetricUsesTransition(IsovistFieldMetric metric)
   {
      if (metric == IsovistFieldMetric.Exposure) return true;
      return TryResolveExtentMetric(metric, out var w, out _) && w != IsovistExtentWeight.Block;
   }

   /// <summary>
   /// Maps a pointwise distance profile to an exposure score.
   /// 0 for a hemmed-in point (the closest hit lands inside or at the
   /// transition band), rising as the closest hit moves towards the horizon.
   /// </summary>
   public static double ExposureValue(double[] distances, double transition, double horizon)
   {
      // Starting at the horizon means distances beyond the horizon are ignored, and an empty array
      // yields the horizon itself.
      var minDist = horizon;
      for (int i = 0; i < distances.Length; i++)
      {
         if (distances[i] < minDist) minDist = distances[i];
      }

      if (minDist <= transition) return 0.0;

      // Normalise across [transition, horizon], ease with a smooth step over
      // half its range and scale by two.
      var normalised = (minDist - transition) / (horizon - transition);
      return 2.0 * Maths.SmoothStep(0.5 * normalised);
   }

   /// <summary>
   /// Length of the mean distance-weighted direction, divided by the radius.
   /// </summary>
   public static double DriftMagnitude(double[] distances, Vector3d[] directions, double radius)
   {
      double sx = 0.0, sy = 0.0, sz = 0.0;
      for (int i = 0; i < distances.Length; i++)
      {
         var distance = distances[i];
         sx += distance * directions[i].X;
         sy += distance * directions[i].Y;
         sz += distance * directions[i].Z;
      }

      // n is not checked, so empty arrays divide by zero; distances and directions must have the
      // same length.
      var n = distances.Length;
      sx /= n; sy /= n; sz /= n;
      return Math.Sqrt(sx * sx + sy * sy + sz * sz) / radius;
   }

   /// <summary>
   /// Eigenvalue ratio of the second moment matrix restricted to the plane's X
   /// and Y axes, normalised so identical orthogonal extents produce 0 and a
   /// fully elongated radial profile approaches 1. Independent of the plane's
   /// rotation about the normal.
   /// </summary>
   public static double Anisotropy2D(double[] distances, Vector3d[] directions, Plane plane)
   {
      double sxx = 0.0, sxy = 0.0, syy = 0.0;
      double sumX = 0.0, sumY = 0.0;
      for (int i = 0; i < distances.Length; i++)
      {
         var rayDist = distances[i];
         var hitX = rayDist * (directions[i] * plane.XAxis);
         var hitY = rayDist * (directions[i] * plane.YAxis);
         sxx += hitX * hitX;
         sxy += hitX * hitY;
         syy += hitY * hitY;
         sumX += hitX;
         sumY += hitY;
      }

      // Subtracting sum squared over n centres the moments on the mean hit point, so a uniform
      // offset of all hits does not count as elongation.
      var n = distances.Length;
      sxx -= sumX * sumX / n;
      sxy -= sumX * sumY / n;
      syy -= sumY * sumY / n;

      // These are the closed-form eigenvalues of a symmetric 2x2 matrix: half the trace, plus or
      // minus the discriminant.
      var tr = sxx + syy;
      var disc = Math.Sqrt(((sxx - syy) * (sxx - syy)) * 0.25 + sxy * sxy);
      var l1 = tr * 0.5 + disc;
      var l2 = tr * 0.5 - disc;

      // A zero largest eigenvalue means every hit lies at the same point; returning 0 avoids
      // dividing by zero.
      if (l1 <= 0.0) return 0.0;
      return 1.0 - l2 / l1;
   }

   /// <summary>
   /// One minus the ratio of the smallest to the largest eigenvalue of the
   /// second moment matrix of the hit points, taken relative to the observer.
   /// </summary>
   public static double Anisotropy3D(double[] distances, Vector3d[] directions)
   {
      double sxx = 0.0, syy = 0.0, szz = 0.0,
             sxy = 0.0, sxz = 0.0, syz = 0.0;
      double sumX = 0.0, sumY = 0.0, sumZ = 0.0;
      for (int i = 0; i < distances.Length; i++)
      {
         var distance = distances[i];
         var hitX = distance * directions[i].X;
         var hitY = distance * directions[i].Y;
         var hitZ = distance * directions[i].Z;
         sxx += hitX * hitX; syy += hitY * hitY; szz += hitZ * hitZ;
         sxy += hitX * hitY; sxz += hitX * hitZ; syz += hitY * hitZ;
         sumX += hitX; sumY += hitY; sumZ += hitZ;
      }

      var n = distances.Length;
      sxx -= sumX * sumX / n; syy -= sumY * sumY / n; szz -= sumZ * sumZ / n;
      sxy -= sumX * sumY / n; sxz -= sumX * sumZ / n; syz -= sumY * sumZ / n;

      // This residual is the squared Frobenius norm of the deviatoric part, which equals 6q². If
      // it is zero the matrix is isotropic and all eigenvalues are equal.
      var offDiag2 = sxy * sxy + sxz * sxz + syz * syz;
      var meanDiag = (sxx + syy + szz) / 3.0;
      var residual = (sxx - meanDiag) * (sxx - meanDiag) +
                     (syy - meanDiag) * (syy - meanDiag) +
                     (szz - meanDiag) * (szz - meanDiag) +
                     2.0 * offDiag2;
      if (residual <= 0.0) return 0.0;

      var q = Math.Sqrt(residual / 6.0);
      double max, min;
      if (offDiag2 == 0.0)
      {
         // Already diagonal — eigenvalues are the diagonal.
         max = Math.Max(sxx, Math.Max(syy, szz));
         min = Math.Min(sxx, Math.Min(syy, szz));
      }
      else
      {
         // Smith's trigonometric formula, eigenvalues ordered λ1 ≥ λ2 ≥ λ3.
         var b11 = (sxx - meanDiag) / q;
         var b22 = (syy - meanDiag) / q;
         var b33 = (szz - meanDiag) / q;
         double b12 = sxy / q, b13 = sxz / q, b23 = syz / q;
         // det(B)/2 is the cosine of three times phi; rounding can push it slightly outside [-1,
         // 1], so it is clamped before Acos.
         var det = b11 * (b22 * b33 - b23 * b23)
                 - b12 * (b12 * b33 - b23 * b13)
                 + b13 * (b12 * b23 - b22 * b13);
         var c = det / 2.0;
         if (c > 1.0) c = 1.0;
         if (c < -1.0) c = -1.0;
         var phi = Math.Acos(c) / 3.0;
         max = meanDiag + 2.0 * q * Math.Cos(phi);
         // The smallest eigenvalue sits at phi plus 120 degrees; the middle one is not needed
         // here.
         min = meanDiag + 2.0 * q * Math.Cos(phi + 2.0 * Math.PI / 3.0);
      }

      if (max <= 0.0) return 0.0;
      return 1.0 - min / max;
   }

   /// <summary>
   /// 2D radial integral for a single at-distance sample: r² · 0.5 up to the
   /// transition, shaped past it.
   /// </summary>
   public static double Radial2D(double r, IsovistExtentWeight weight, double transition, double horizon)
   {
      switch (weight)
      {
         case IsovistExtentWeight.Ramp:
            return LinearRamp2D(r, transition, horizon);

         case IsovistExtentWeight.Decay:
            return Exponential2D(r, transition, horizon);

         case IsovistExtentWeight.Smooth:
            return Smoothstep2D(r, transition, horizon);

         default: // Block
            return r * r * 0.5;
      }
   }

   /// <summary>
   /// 3D volumetric integral for a single at-distance sample.
   /// </summary>
   public static double Radial3D(double r, IsovistExtentWeight weight, double transition, double horizon)
   {
      switch (weight)
      {
         case IsovistExtentWeight.Ramp:
            return LinearRamp3D(r, transition, horizon);

         case IsovistExtentWeight.Decay:
            return Exponential3D(r, transition, horizon);

         case IsovistExtentWeight.Smooth:
            return Smoothstep3D(r, transition, horizon);

         default: // Block
            return r * r * r / 3.0;
      }
   }

   // ------ Closed-form radial integrals ------

   /// <summary>
   /// Radial integral of a weight that is 1 up to r1 and falls linearly to 0
   /// at r2. Distances are clamped at r2.
   /// </summary>
   private static double LinearRamp2D(double r, double r1, double r2)
   {
      // Clamping at r2 means any distance beyond the fade end contributes the same full integral.
      var clampedCoverage = Math.Min(r, r2);
      if (clampedCoverage <= r1) return clampedCoverage * clampedCoverage * 0.5;

      // The antiderivative of r·(r2 - r) is evaluated at both limits. Example: r1=1, r2=3, r=3
      // gives 0.5 + (4.5 - 1.1667)/2 = 2.1667.
      var fadeStart = r2 * r1 * r1 * 0.5 - r1 * r1 * r1 / 3.0;
      var fadeEnd = r2 * clampedCoverage * clampedCoverage * 0.5 - clampedCoverage * clampedCoverage * clampedCoverage / 3.0;
      return r1 * r1 * 0.5 + (fadeEnd - fadeStart) / (r2 - r1);
   }

   /// <summary>3D analogue of <see cref="LinearRamp2D"/>, with r³/3 base term.</summary>
   private static double LinearRamp3D(double r, double r1, double r2)
   {
      var clampedCoverage = Math.Min(r, r2);
      if (clampedCoverage <= r1) return clampedCoverage * clampedCoverage * clampedCoverage / 3.0;

      // The 3D form uses the antiderivative of r²·(r2 - r), namely r2·r³/3 - r⁴/4.
      var fadeStart = r2 * r1 * r1 * r1 / 3.0 - r1 * r1 * r1 * r1 * 0.25;
      var fadeEnd = r2 * clampedCoverage * clampedCoverage * clampedCoverage / 3.0 - clampedCoverage * clampedCoverage * clampedCoverage * clampedCoverage * 0.25;
      return r1 * r1 * r1 / 3.0 + (fadeEnd - fadeStart) / (r2 - r1);
   }

   /// <summary>
   /// Inside the transition the result is the block-weight r²/2. Past it the
   /// weight decays exponentially, with a time constant derived from the
   /// distance between the transition and the horizon.
   /// </summary>
   private static double Exponential2D(double r, double t, double horizon)
   {
      // Exponential decay is not clamped at the horizon; the tail past it is only about 1e-4 of
      // full weight.
      if (r <= t) return r * r * 0.5;

      var timeConstant = (horizon - t) / ExponentialEndpointLog;
      var elapsed = r - t;
      // This is the closed form of t²/2 plus the integral of s·exp(-(s - t)/τ) from t to r; at r =
      // t it reduces to t²/2, so it is continuous with the block branch.
      return t * t * 0.5
           + timeConstant * timeConstant
           + t * timeConstant
           - timeConstant * Math.Exp(-elapsed / timeConstant) * (r + timeConstant);
   }

   /// <summary>3D analogue of <see cref="Exponential2D"/>.</summary>
   private static double Exponential3D(double r, double t, double horizon)
   {
      if (r <= t) return r * r * r / 3.0;

      var timeConstant = (horizon - t) / ExponentialEndpointLog;
      var elapsed = r - t;
      var tauSq = timeConstant * timeConstant;
      var tauCb = tauSq * timeConstant;
      // This is the closed form of the integral of s²·exp(-(s - t)/τ); all terms except t³/3
      // cancel at r = t.
      return t * t * t / 3.0
           + 2.0 * tauCb
           + 2.0 * t * tauSq
           + t * t * timeConstant
           - Math.Exp(-elapsed / timeConstant)
             * (timeConstant * r * r + 2.0 * tauSq * r + 2.0 * tauCb);
   }

   /// <summary>
   /// Hermite S-curve falloff from 1 at the transition to 0 at the horizon.
   /// Distances are clamped at the horizon.
   /// </summary>
   private static double Smoothstep2D(double r, double t, double horizon)
   {
      if (r <= t) return r * r * 0.5;

      var rc = Math.Min(r, horizon);
      var fade = horizon - t;
      var advance = rc - t;
      var fadeSq = fade * fade;
      var fadeCb = fadeSq * fade;
      var advSq = advance * advance;
      var advCb = advSq * advance;
      var advQuad = advCb * advance;
      var advQuint = advQuad * advance;
      // The series is the integral, in terms of advance a = s - t, of (t + a)·(1 - 3u² + 2u³) with
      // u = a/fade; horizon must exceed t or fade is zero.
      var seriesTerm = t * advance + advSq * 0.5
                 - t / fadeSq * advCb
                 + (2.0 * t - 3.0 * fade) / (4.0 * fadeCb) * advQuad
                 + 2.0 / (5.0 * fadeCb) * advQuint;
      return t * t * 0.5 + seriesTerm;
   }

   /// <summary>3D analogue of <see cref="Smoothstep2D"/>.</summary>
   private static double Smoothstep3D(double r, double t, double horizon)
   {
      if (r <= t) return r * r * r / 3.0;

      var rc = Math.Min(r, horizon);
      var fade = horizon - t;
      var advance = rc - t;
      var fadeSq = fade * fade;
      var fadeCb = fadeSq * fade;
      var tSq = t * t;
      var advSq = advance * advance;
      var advCb = advSq * advance;
      var advQuad = advCb * advance;
      var advQuint = advQuad * advance;
      var advSext = advQuint * advance;
      var advSep = advSext * advance;
      // The same expansion for (t + a)² times the smoothstep weight, giving polynomial terms up to
      // a⁶/… in the series.
      var seriesTerm = tSq * advance + t * advSq + (1.0 / 3.0 - tSq / fadeSq) * advCb
                 + (-1.5 * t / fadeSq + 0.5 * tSq / fadeCb) * advQuad
                 + (-0.6 / fadeSq + 0.8 * t / fadeCb) * advQuint
                 + 1.0 / (3.0 * fadeCb) * advSext;
      return t * t * t / 3.0 + seriesTerm;
   }
}
