/*
 * Maps a pixel range [Lower, Upper] linearly onto a parameter range [Min, Max] for a view that can
 * pan, zoom and animate. Every operation returns a new value, and the constructor recomputes
 * UnitsPerPixel each time. Pan and Zoom move the parameter range while the pixel limits stay
 * fixed. Interpolate blends two domains for smooth transitions. Limit pulls the range back with a
 * soft, bounded overshoot past the given limits.
 */
using static System.Math;

namespace Grasshopper2.Eto.Forms;

/// <summary>
/// Represents a one dimensional space which can both smoothly transition and resize.
/// </summary>
public readonly struct DomainF : IEquatable<DomainF>
{
  public DomainF(float lower, float upper, double min, double max)
  {
    Lower = lower;
    Upper = upper;
    Min = min;
    Max = max;
    // Example: pixels 0..200 and parameters 10..60 give 50/200 = 0.25 units per pixel.
    UnitsPerPixel = Abs((max - min) / (upper - lower));
  }

  public double Min { get; }

  public double Max { get; }

  public double Mid => 0.5 * Min + 0.5 * Max;

  public float Lower { get; }

  public float Upper { get; }

  /// <summary>
  /// Gets the number of 'units' per pixel. This is always positive.
  /// </summary>
  public double UnitsPerPixel { get; }

  public double ParameterAt(float pixel)
  {
    // t is 0 at Lower and 1 at Upper. With pixels 0..200 and parameters 10..60, pixel 50 gives t =
    // 0.25, and 0.75*10 + 0.25*60 = 22.5.
    float t = (pixel - Lower) / (Upper - Lower);
    return (1 - t) * Min + t * Max;
  }

  public float PixelAt(double parameter)
  {
    double t = (parameter - Min) / (Max - Min);
    return (float)((1 - t) * Lower + t * Upper);
  }

  public bool IsVisible(double parameter)
  {
    return parameter >= Min && parameter <= Max;
  }

  public DomainF WithLimits(float lower, float upper)
  {
    return new DomainF(lower, upper, Min, Max);
  }

  public DomainF WithDomain(double min, double max)
  {
    return new DomainF(Lower, Upper, min, max);
  }

  public DomainF Pan(float motion)
  {
    if (motion.Equals(0)) return this;

    // Both ends drop by du, so any given parameter moves motion pixels along. At 0.25 units per
    // pixel, a 20 pixel motion subtracts 5 from Min and Max.
    double du = UnitsPerPixel * motion;
    return new DomainF(Lower, Upper, Min - du, Max - du);
  }

  public DomainF Zoom(float anchor, float motion)
  {
    if (motion.Equals(0)) return this;

    // Every 40 units of motion doubles the scale: motion 40 gives 2 and -40 gives 0.5. Both ends
    // are scaled about the parameter under the anchor, so that parameter stays at the same pixel.
    float scale = (float)Pow(2.0, 0.025 * motion);

    double mid = ParameterAt(anchor);

    double lo = Min - mid;
    double hi = Max - mid;

    double min = mid + scale * lo;
    double max = mid + scale * hi;

    return new DomainF(Lower, Upper, min, max);
  }

  public DomainF Interpolate(DomainF other, double factor)
  {
    // The shortcuts return the exact end domains instead of values blended with rounding.
    if (factor.Equals(0)) return this;
    if (factor.Equals(1)) return other;

    double alpha = 1 - factor;

    float lower = (float)alpha * Lower + (float)factor * other.Lower;
    float upper = (float)alpha * Upper + (float)factor * other.Upper;
    double min = alpha * Min + factor * other.Min;
    double max = alpha * Max + factor * other.Max;

    // Where both domains share a bound, the original is copied back so blending adds no rounding
    // drift to that bound.
    if (Lower.Equals(other.Lower)) lower = Lower;
    if (Upper.Equals(other.Upper)) upper = Upper;
    if (Min.Equals(other.Min)) min = Min;
    if (Max.Equals(other.Max)) max = Max;

    return new DomainF(lower, upper, min, max);
  }

  public DomainF Limit(double softMin, double softMax, double hardMin, double hardMax)
  {
    double minClip = Min;
    double maxClip = Max;

    // A bound past its soft limit is pulled back so it never passes the soft limit by more than
    // the distance to the hard limit.
    if (minClip < softMin)
      minClip = softMin - ComputeOvershoot(softMin - minClip, softMin - hardMin);

    if (maxClip > softMax)
      maxClip = softMax + ComputeOvershoot(maxClip - softMax, hardMax - softMax);

    return new DomainF(Lower, Upper, minClip, maxClip);
  }

  private static double ComputeOvershoot(double actualOvershoot, double allowedOvershoot)
  {
    // A near-zero allowance is returned directly, which avoids dividing by it.
    if (Abs(allowedOvershoot) < 1.0E-24) return Abs(allowedOvershoot);

    // Dividing the arctangent by pi/2 maps any overshoot into 0..1. For example, an actual
    // overshoot equal to the allowed one gives 0.5, which is half the allowance.
    double atan = Atan(actualOvershoot / allowedOvershoot) / (PI / 2);

    return allowedOvershoot * atan;
  }

  #region equality

  public override int GetHashCode()
  {
    // Each field gets a different multiplier before the xor, so swapping for example Min and Max
    // changes the hash.
    return (Min.GetHashCode() * Maths.NthPrime(2))
            ^ (Max.GetHashCode() * Maths.NthPrime(12))
            ^ (Lower.GetHashCode() * Maths.NthPrime(72))
            ^ (Upper.GetHashCode() * Maths.NthPrime(102));
  }

  public override bool Equals(object obj)
  {
    if (obj is DomainF domainF) return Equals(domainF);
    return false;
  }

  public bool Equals(DomainF other)
  {
    return Min == other.Min && Max == other.Max && Lower == other.Lower && Upper == other.Upper;
  }

  #endregion
}
