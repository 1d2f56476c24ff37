using Grasshopper.Extensions;
using System;
using System.Threading;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Represents raytracer settings.
  /// </summary>
  public sealed class RaycasterSettings
  {
    public RaycasterSettings(int min = 8, int max = 64, float vitality = 1e-6f, int longevity = 8)
    {
      MinimumSamples = min;
      MaximumSamples = max;
      Vitality = vitality;
      Longevity = longevity;
    }
    private int _minSamples;
    public int MinimumSamples
    {
      get => _minSamples;
      // At least one sample is always required.
      set => _minSamples = Math.Max(value, 1);
    }

    private int _maxSamples;
    public int MaximumSamples
    {
      get => _maxSamples;
      // Sample limits are kept between 1 and 5000.
      set => _maxSamples = value.Clip(1, 5000);
    }

    /// <summary>
    /// Gets or sets an optional array of subsampling resolutions. 
    /// All values smaller than 2 will be treated as 1 and such pixels will not be subsampled.
    /// </summary>
    public int[] SubsamplingResolutions { get; set; }

    private float _vitality;

    /// <summary>
    /// Gets or sets the vitality score. This defines by how much the colour of a pixel may change
    /// between samples for the pixel to be marked as consistent.
    /// </summary>
    public float Vitality
    {
      get => _vitality;
      // The range is 0 to 4, the largest value the four-channel difference can be assuming
      // channels run from 0 to 1.
      set => _vitality = value.Clip(0.0f, 4.0f);
    }

    private int _longevity;

    /// <summary>
    /// Gets or sets the completeness score. This defines how many consistent passes a pixel needs to go through
    /// till it is considered complete.
    /// </summary>
    public int Longevity
    {
      get => _longevity;
      // A value of at least 1 means a pixel needs at least one quiet sample before it completes.
      set => _longevity = value.Clip(1, 1000);
    }



    private Action<Raycaster, RaycasterSettings, CancellationToken> _passCompleted;

    /// <summary>
    /// Gets or sets the action invoked when a single pass has completed.
    /// </summary>
    public Action<Raycaster, RaycasterSettings, CancellationToken> PassCompleted
    {
      get => _passCompleted;
      set
      {
        // Null is ignored, so once set, a handler can never be cleared.
        if (value is null) return;
        if (value == _passCompleted) return;

        // A second distinct handler throws instead of replacing the first, so a settings object
        // shared between runs keeps its original callback.
        if (_passCompleted is not null) throw new InvalidOperationException("PassCompleted delegate may be assigned only once.");
        
        _passCompleted = value;
      }
    }

    private Action<Raycaster, RaycasterSettings> _processCompleted;

    /// <summary>
    /// Gets or sets the action invoked when all passes are completed.
    /// </summary>
    public Action<Raycaster, RaycasterSettings> ProcessCompleted
    {
      get => _processCompleted;
      set
      {
        if (value is null) return;
        if (value == _processCompleted) return;

        // Same single-assignment rule as PassCompleted; assigning the same delegate again is a
        // no-op.
        if (_processCompleted is not null) throw new InvalidOperationException("ProcessCompleted delegate may be assigned only once.");

        _processCompleted = value;
      }
    }
  }
}
