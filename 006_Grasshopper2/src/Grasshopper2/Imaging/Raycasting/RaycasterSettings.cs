/*
 * Bundles the sampling limits and completion callbacks for one raycasting run. Setters clamp
 * numeric values into range, and each callback can be set only once.
 */
using System;
using System.Threading;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting
{
  public sealed class RaycasterSettings
  {
    private int _minSamples;
    private int _maxSamples;
    private int _longevity;
    private float _vitality;
    private Action<Raycaster, RaycasterSettings, CancellationToken> _passCompleted;
    private Action<Raycaster, RaycasterSettings> _processCompleted;

    /// <summary>
    /// Defaults are 8 to 64 samples, and a pixel finishes after 8 samples in a row that each change
    /// it by less than 1e-6.
    /// </summary>
    public RaycasterSettings(int min = 8, int max = 64, float vitality = 1e-6f, int longevity = 8)
    {
      MinimumSamples = min;
      MaximumSamples = max;
      Vitality = vitality;
      Longevity = longevity;
    }

    public int MinimumSamples
    {
      get => _minSamples;
      set => _minSamples = Math.Max(value, 1);
    }

    public int MaximumSamples
    {
      get => _maxSamples;
      set => _maxSamples = value.Clip(1, 5000);
    }

    public int[] SubsamplingResolutions
    {
      get;
      set;
    }

    public float Vitality
    {
      get => _vitality;
      // The range matches the per-sample colour difference Pixel reports, which is a sum of four
      // 0..1 channel changes.
      set => _vitality = value.Clip(0f, 4f);
    }

    public int Longevity
    {
      get => _longevity;
      set => _longevity = value.Clip(1, 1000);
    }

    public Action<Raycaster, RaycasterSettings, CancellationToken> PassCompleted
    {
      get => _passCompleted;
      set
      {
        // Null and re-assigning the same delegate are ignored, but a different delegate after the
        // first throws, so a callback cannot be cleared or replaced.
        if (value == null)
          return;
        if (value == _passCompleted)
          return;
        if (_passCompleted != null)
          throw new InvalidOperationException("PassCompleted delegate may be assigned only once.");

        _passCompleted = value;
      }
    }

    public Action<Raycaster, RaycasterSettings> ProcessCompleted
    {
      get => _processCompleted;
      set
      {
        if (value == null)
          return;
        if (value == _processCompleted)
          return;
        if (_processCompleted != null)
          throw new InvalidOperationException("ProcessCompleted delegate may be assigned only once.");

        _processCompleted = value;
      }
    }
  }
}
