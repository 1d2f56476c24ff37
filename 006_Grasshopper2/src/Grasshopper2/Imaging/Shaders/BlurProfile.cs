using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace Grasshopper2.Imaging.Shaders
{
  /// <summary>
  /// Represents a discrete blur profile.
  /// </summary>
  [SuppressMessage("Minor Code Smell", "S4035:Classes implementing \"IEquatable<T>\" should be sealed", Justification = "Too many child classes to seal.")]
  public sealed class BlurProfile
  {
    /// <summary>
    /// Cache for box profiles.
    /// </summary>
    private static readonly ConcurrentDictionary<float, BlurProfile> _cacheBox = new ConcurrentDictionary<float, BlurProfile>();

    /// <summary>
    /// Cache for triangle profiles.
    /// </summary>
    private static readonly ConcurrentDictionary<float, BlurProfile> _cacheTri = new ConcurrentDictionary<float, BlurProfile>();

    /// <summary>
    /// Cache for Gaussian profiles.
    /// </summary>
    private static readonly ConcurrentDictionary<float, BlurProfile> _cacheGauss = new ConcurrentDictionary<float, BlurProfile>();

    /// <summary>
    /// Array containing the blur profile weights themselves.
    /// </summary>
    private readonly float[] _profile;

    /// <summary>
    /// The centre weight index.
    /// </summary>
    private readonly int _centre;

    /// <summary>
    /// The radius of this profile.
    /// </summary>
    public float Radius { get; }

    /// <summary>
    /// Gets the number of samples stored in this profile.
    /// </summary>
    public int Count => _profile.Length;

    /// <summary>
    /// Constructs a new blur profile with a desired radius.
    /// </summary>
    private BlurProfile(float radius, float[] profile, int centre)
    {
      // The centre index anchors every sample offset, so it must address an existing weight in the
      // profile array.
      if (centre < 0 || centre >= profile.Length)
      {
        throw new ArgumentException("The centre index must be within the profile array index space.");
      }

      Radius = radius;
      _profile = profile;
      _centre = centre;
    }

    /// <summary>
    /// Gets the sample at a specified index.
    /// </summary>
    /// <param name="index">Sample index in the [0, Count) range.</param>
    /// <returns>A sample.</returns>
    public BlurSample this[int index]
    {
      get
      {
        if (index < 0 || index >= _profile.Length)
        {
          throw new IndexOutOfRangeException("Index must be in the [0, Count) range.");
        }

        // Offsets are relative to the centre. With centre 3, index 0 has offset -3 and index 6 has
        // offset +3.
        return new BlurSample(index - _centre, _profile[index]);
      }
    }

    /// <summary>
    /// Gets all samples in the profile.
    /// </summary>
    public IEnumerable<BlurSample> Samples
    {
      get
      {
        for (int i = 0; i < _profile.Length; i++)
        {
          yield return new BlurSample(i - _centre, _profile[i]);
        }
      }
    }

    /// <summary>
    /// Every profile type goes through a per-type cache, so callers get shared instances, not a
    /// fresh object per call. Any other enum value throws.
    /// </summary>
    public static BlurProfile Create(float radius, BlurProfileType profile)
    {
      switch (profile)
      {
        case BlurProfileType.Block: return CreateBoxProfile(radius);
        case BlurProfileType.Triangle: return CreateTriangleProfile(radius);
        case BlurProfileType.Gaussian: return CreateGaussianProfile(radius);
        default:
          throw new ArgumentOutOfRangeException(
            "Unrecognised blur profile: " + profile);
      }
    }

    /// <summary>
    /// Construct a new box blur profile.
    /// </summary>
    public static BlurProfile CreateBoxProfile(float radius)
    {
      // Rounding to one decimal bounds the cache. Radii 2.43 and 2.38 both map to the 2.4 profile,
      // and the stored Radius is the rounded value.
      radius = (float) Math.Round(radius, 1);
      return _cacheBox.GetOrAdd(radius, ComputeBoxProfile);
    }

    /// <summary>
    /// Construct a new triangle blur profile.
    /// </summary>
    public static BlurProfile CreateTriangleProfile(float radius)
    {
      radius = (float)Math.Round(radius, 1);
      return _cacheTri.GetOrAdd(radius, ComputeTriangleProfile);
    }

    /// <summary>
    /// Construct a new gaussian blur profile.
    /// </summary>
    public static BlurProfile CreateGaussianProfile(float radius)
    {
      radius = (float)Math.Round(radius, 1);
      return _cacheGauss.GetOrAdd(radius, ComputeGaussianProfile);
    }

    private static BlurProfile ComputeBoxProfile(float radius)
    {
      /*
       * Let's assume that this box blur has radius = 2.4...
       * In that case we're always going to have two exterior points (left and right) weighted at 0.4.
       * We're also always going to have 2 * floor(2.4) + 1 = 5 interior points weighted at 1.
       * This makes for a total sample count of 7.
       */

      if (radius <= 0.0f)
      {
        // Radius is useless, create an identity.
        return new BlurProfile(radius, new[] { 1.0f }, centre: 0);
      }

      int interior = (int) Math.Floor(radius);
      float exterior = radius - interior;
      // The tolerance absorbs float noise left by the rounding above. Radius 3.0 gives 7 samples
      // of 1/7 each, with the centre at index 3.
      if (exterior < 1e-6)
      {
        // One of those very special radii, equal to a whole number of pixels.
        // There are no exterior points, only equally weighted interior ones.
        int count = 2 * interior + 1;
        float[] w = ArrayEx.Create(1.0f / count, count);
        return new BlurProfile(radius, w, interior);
      }
      else
      {
        // Two extra edge samples carry the fractional part, so the centre moves one index to the
        // right. For 2.4 the raw weights 0.4, 1, 1, 1, 1, 1, 0.4 sum to 5.8 before normalising.
        int count = 2 * interior + 3;
        float[] w = ArrayEx.Create(1.0f, count);
        w[0] = exterior;
        w[count - 1] = exterior;
        w.Normalise();
        return new BlurProfile(radius, w, interior + 1);
      }
    }

    private static BlurProfile ComputeTriangleProfile(float radius)
    {
      // A non-positive radius yields a single weight of 1, which passes data through unchanged.
      if (radius <= 0.0f)
      {
        return new BlurProfile(radius, new[] { 1.0f }, centre: 0);
      }

      // The line falls from 1 at offset 0 to 0 at radius + 1, so even the outermost sample keeps a
      // non-zero weight. Radius 2 gives raw weights 1/3, 2/3, 1, 2/3, 1/3, which sum to 3 before
      // normalising.
      int effective = (int) Math.Ceiling(radius);
      int size = 2 * effective + 1;
      float[] data = new float[size];
      IInterpolation interpolation = Interpolate.Linear(new[] { 0.0, radius + 1.0 }, new[] { 1.0, 0.0 });
      data[effective] = 1.0f;
      for (int i = 1; i <= effective; i++)
      {
        data[effective + i] = (float) interpolation.Interpolate(i);
        data[effective - i] = data[effective + i];
      }

      data.Normalise();
      return new BlurProfile(radius, data, effective);
    }

    private static BlurProfile ComputeGaussianProfile(float radius)
    {
      if (radius <= 0.0f)
      {
        return new BlurProfile(radius, new[] { 1.0f }, centre: 0);
      }

      int effective = (int) Math.Ceiling(radius);
      int size = 2 * effective + 1;
      float[] data = new float[size];

      const double pi26 = 2.0 * Math.PI;
      // Sigma is chosen so that radius + 1 spans three standard deviations; radius 2 gives sigma
      // 1. The leading 1/(sqrt(2π)·sigma) factor is the same for every sample and drops out when
      // normalising.
      double sigma = (radius + 1.0f) / 3.0;
      double sigma2 = 2.0 * sigma * sigma;
      double denominator = Math.Sqrt(pi26);
      for (int i = 0; i <= effective; i++)
      {
        double value = 1.0 / (denominator * sigma) * Math.Exp(-(i * i) / sigma2);
        data[effective + i] = (float) value;
        data[effective - i] = data[effective + i];
      }

      data.Normalise();
      return new BlurProfile(radius, data, effective);
    }
  }
}
