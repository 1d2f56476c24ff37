using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging.Raycasting
{
  partial class Raycaster
  {
    private readonly object _computeAsyncLock = new object();
    public int CurrentSamplingLevel
    {
      get;
      private set;
    }
    #region composition

    public void ComputeImage(RaycasterSettings settings, CancellationToken token)
    {
      ComputeImageInternal(settings, token);
    }

    /// <summary>
    /// Returns immediately; completion is only observable through the settings callbacks.
    /// </summary>
    public void ComputeImageAsync(RaycasterSettings settings, CancellationToken token)
    {
      // In case the caller thread is not reliable, offload a new thread.
      var thread = new Thread(() =>
      {
        lock (_computeAsyncLock)
          ComputeImageInternal(settings, token);
      });
      thread.Name = "Raycaster Setup";
      thread.IsBackground = true;
      thread.Priority = ThreadPriority.BelowNormal;
      thread.Start();
    }

    /// <summary>
    /// Wipes the map, runs the coarse passes from the coarsest resolution to the finest, then hands
    /// over to ContinueImage.
    /// </summary>
    private void ComputeImageInternal(RaycasterSettings settings, CancellationToken token)
    {
      if (token.IsCancellationRequested)
        return;

      // Reset all pixels on map.
      lock (_map)
      {
        if (_running)
          throw new InvalidOperationException("ComputeImage() may not be called when a raycasting process is already in progress.");
        // Set now, so a second start is refused while the coarse passes run too.
        _running = true;

        for (int x = 0; x < _map.Length; x++)
        {
          // All columns share one height, so the first column's length serves for every column.
          for (int y = 0; y < _map[0].Length; y++)
            _map[x][y] = new Pixel(x, y);
        }
        if (token.IsCancellationRequested)
        {
          _running = false;
          return;
        }

        CurrentSamplingLevel = 0;
      }
      // Subsample the pixel map.
      int[] subsampleResolutions = settings.SubsamplingResolutions;
      if (subsampleResolutions != null && subsampleResolutions.Length > 0)
      {
        // Sorted on a copy so the caller's array order is left untouched.
        subsampleResolutions = subsampleResolutions.Duplicate();
        Array.Sort(subsampleResolutions);

        // Walking the sorted array backwards gives the largest block size first, e.g. {2, 8, 4}
        // runs 8, 4, 2.
        for (int q = subsampleResolutions.Length - 1; q >= 0; q--)
        {
          // Perform next subsampling process.
          if (token.IsCancellationRequested)
          {
            _running = false;
            return;
          }

          // Get next subsampling resolution.
          int i = subsampleResolutions[q];

          var subsample = new RaycastingCoarseProcess(this, settings, i);
          // One task per block column: x takes the values 0, i, 2i, ... up to Width.
          subsample.Perform(0.ArrayTo(Width, i), token);
          // Negative levels mark coarse passes, so ContinueImage starts fine sampling at level 0
          // and not beyond it.
          CurrentSamplingLevel = -i;

          // Report that first coarse pass is complete.
          if (!token.IsCancellationRequested)
          {
            settings.PassCompleted?.Invoke(this, settings, token);
            if (token.IsCancellationRequested)
            {
              _running = false;
              return;
            }
          }
        }
      }

      // Proceed with ray casting.
      ContinueSampling(settings, token);
    }

    public void ContinueImage(RaycasterSettings settings, CancellationToken token)
    {
      if (token.IsCancellationRequested)
        return;

      lock (_map)
      {
        if (_running)
          throw new InvalidOperationException("Only a single ContinueImage() call may be placed at the same time.");

        _running = true;
      }
      ContinueSampling(settings, token);
    }

    /// <summary>
    /// Runs the sampling passes of a process that has set the running flag, and clears it.
    /// </summary>
    private void ContinueSampling(RaycasterSettings settings, CancellationToken token)
    {
      _settings = settings;
      var process = new RaycastingProcess(this, settings);

      // Each loop iteration casts one more ray into every unfinished pixel, up to the pattern size
      // or MaximumSamples.
      int j = CurrentSamplingLevel;
      while (true)
      {
        if (j >= SamplingPattern.SampleCount - 1)
          break;

        j++;

        // Perform next sampling process.
        if (token.IsCancellationRequested)
          break;

        if (j > settings.MaximumSamples)
          break;

        int[] ds = process.Perform(0.ArrayTo(Width), token);

        // Test if we're done raycasting.
        long total = 0;
        for (int k = 0; k < ds.Length; k++)
          total += ds[k];

        // Zero rays cast means every pixel is Completed, so further passes would do nothing.
        if (total == 0)
          break;

        CurrentSamplingLevel = j;

        // Report that this sampling pass is complete.
        if (!token.IsCancellationRequested)
        {
          settings.PassCompleted?.Invoke(this, settings, token);
          if (token.IsCancellationRequested)
            break;
        }
      }

      // Report that the raycasting process is complete.
      if (!token.IsCancellationRequested)
      {
        settings.ProcessCompleted?.Invoke(this, settings);
      }

      // Also reached after cancellation, so a later ContinueImage call is allowed.
      _running = false;
      _settings = null;
    }

    public void ContinueImageAsync(RaycasterSettings settings, CancellationToken token)
    {
      // In case the caller thread is not reliable, offload a new thread.
      var thread = new Thread(() =>
      {
        ContinueImage(settings, token);
      });
      thread.Name = "Raycaster Setup";
      thread.IsBackground = true;
      thread.Priority = ThreadPriority.BelowNormal;
      thread.Start();
    }
    #endregion composition
  }
}
