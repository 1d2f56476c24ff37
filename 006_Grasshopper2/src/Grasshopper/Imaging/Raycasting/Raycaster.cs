/*
 * Renders a stack of shape/shader pairs into a grid of Pixels by progressive sampling.
 * ComputeImage rebuilds every Pixel and may first paint coarse blocks, from the largest
 * subsampling resolution to the smallest. It then hands over to ContinueImage, which runs parallel
 * per-column passes that add one jittered sample to each live pixel until pixels settle, a pass
 * limit is hit or the token is cancelled. Sample finds the topmost object under a point through
 * RaycasterBuckets, and that object's shader can call back into this stack to see beneath it.
 * _running and _owner, guarded by lock(_map), stop a second run from starting while one is active.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Colours = Grasshopper.Types.Colour;

namespace Grasshopper.Imaging.Raycasting
{
  /// <summary>
  /// Represents a raycasting renderer.
  /// </summary>
  public sealed class Raycaster : IObjectStack
  {
    /// <summary>
    /// Upper bound on both Width and Height, checked in the constructor.
    /// </summary>
    public const int MaxSize = 16_384;

    #region ParallelProcesses

    /// <summary>
    /// Fine pass over one image column: every pixel not yet Completed gets one more sample, and the
    /// returned count of live pixels lets ContinueImage stop once a whole pass finds none.
    /// </summary>
    private class RaycastingProcess : ParallelProcess<int, int>
    {
      private readonly Raycaster _raycaster;
      private readonly RaycasterSettings _settings;

      public RaycastingProcess(Raycaster raycaster, RaycasterSettings settings)
      {
        _raycaster = raycaster;
        _settings = settings;
      }

      protected override int Process(int x, CancellationToken token)
      {
        var column = _raycaster._map[x];

        var pixelCount = 0;
        foreach (var pixel in column)
        {
          if (pixel.Completed) continue;
          pixelCount++;


          var ray = pixel.NextRay();
          var sample = _raycaster.Sample(ray);
          // difference is the summed absolute change of R, G, B and A between the pixel's average
          // before and after this sample.
          pixel.AddSample(sample, out var difference);

          // A pixel needs Longevity consecutive samples that each move its average by less than
          // Vitality; one larger change resets the streak, so with Longevity 8 it takes eight
          // small changes in a row to complete the pixel.
          if (difference < _settings.Vitality)
            pixel.Consistency++;
          else
            pixel.Consistency = 0;

          if (pixel.Consistency >= _settings.Longevity)
            pixel.Completed = true;

        }
        return pixelCount;
      }
    }


    /// <summary>
    /// Coarse preview pass: x is the left column of a strip of blocks, and one ray per
    /// resolution-sized block paints the whole block, so resolution 8 casts about 1/64 as many rays
    /// as there are pixels.
    /// </summary>
    private class RaycastingCoarseProcess : ParallelProcess<int, int>
    {
      private readonly Raycaster _raycaster;
      private readonly RaycasterSettings _settings;
      private readonly int _resolution;
      private readonly Random _random;

      public RaycastingCoarseProcess(Raycaster raycaster, RaycasterSettings settings, int resolution)
      {
        // Resolutions below 1 are raised to 1, which gives every pixel its own single ray.
        _resolution = Math.Max(resolution, 1);
        _raycaster = raycaster;
        _settings = settings;
        // MathNet's MersenneTwister is created with its thread-safe flag set, as this one
        // generator serves every column the process handles.
        _random = new MathNet.Numerics.Random.MersenneTwister(true);
      }

      protected override int Process(int x, CancellationToken token)
      {
        var w = _raycaster._map.Length;
        var h = _raycaster._map[0].Length;
        if (x >= w) return 0;

        var raysCast = 0;

        for (var y = 0; y < h; y += _resolution)
        {
          raysCast++;

          // The ray lands near the block centre with up to one pixel of random jitter: for
          // resolution 8 and x = 16, rx falls in [20, 21).
          var rx = x + _resolution / 2 + _random.NextDouble();
          var ry = y + _resolution / 2 + _random.NextDouble();
          var ray = new Ray(rx, ry, int.MaxValue);

          var sample = _raycaster.Sample(ray);
          // Blocks on the right and bottom edges are clipped to the image; each covered pixel is
          // reset to this single sample and made live again so the fine passes can refine it.
          for (var xx = x; xx < Math.Min(x + _resolution, w); xx++)
          for (var yy = y; yy < Math.Min(y + _resolution, h); yy++)
          {
            var pixel = _raycaster._map[xx][yy];

            pixel.SetColour(sample);
            pixel.Consistency = 0;
            pixel.Completed = false;
          }
        }
        return raysCast;
      }
    }

    #endregion

    /// <summary>
    /// Empty stack handed to the background shader, so anything it samples beneath itself comes
    /// back transparent.
    /// </summary>
    private sealed class BlankStack : IObjectStack
    {
      Color IObjectStack.Sample(Ray ray) => Colors.Transparent;

      Color IObjectStack.ContinueAndSample(Ray ray) => Colors.Transparent;
      int IObjectStack.FirstObjectBelow(double x, double y, int startAt) => -1;
      int IObjectStack.FirstObjectAbove(double x, double y, int startAt) => -1;
    }

    private static readonly IObjectStack _blank = new BlankStack();

    private readonly ShapeShaderPair[] _objects;
    private readonly RaycasterBuckets _buckets;
    /// <summary>
    /// _running and _owner are written under lock(_map); _owner is the ComputeImage thread, which
    /// lets its nested ContinueImage call through the busy check.
    /// </summary>
    private volatile bool _running;
    private Thread _owner;
    /// <summary>
    /// Holds the settings of the active ContinueImage run and is null otherwise; ToCompletionMap
    /// reads it for its gradient range.
    /// </summary>
    private volatile RaycasterSettings _settings;

    /// <summary>
    /// Indexed [x][y], so the parallel passes split the work by column.
    /// </summary>
    private readonly Pixel[][] _map;

    /// <summary>
    /// Create a new <see cref="Raycaster"/> with a transparent background.
    /// </summary>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <param name="objects">Shapes to process.</param>
    /// <exception cref="ArgumentException">If <paramref name="width"/> or <paramref name="height"/> are negative.</exception>
    /// <exception cref="ArgumentNullException">If <paramref name="objects"/> is null.</exception>
    public Raycaster(int width, int height, IEnumerable<ShapeShaderPair> objects)
      :this(width, height, null, objects)
    {
    }

    /// <summary>
    /// Create a new <see cref="Raycaster"/>.
    /// </summary>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <param name="background">Background colour.</param>
    /// <param name="objects">Shapes to process.</param>
    /// <exception cref="ArgumentException">If <paramref name="width"/> or <paramref name="height"/> are negative.</exception>
    /// <exception cref="ArgumentNullException">If <paramref name="objects"/> is null.</exception>
    public Raycaster(int width, int height, ColourShader background, IEnumerable<ShapeShaderPair> objects)
    {
      if (width <= 0) throw new ArgumentException("Width must be a strictly positive number.");
      if (height <= 0) throw new ArgumentException("Height must be a strictly positive number.");
      if (width > MaxSize) throw new ArgumentException($"Width may not exceed {MaxSize} pixels.");
      if (height > MaxSize) throw new ArgumentException($"Height may not exceed {MaxSize} pixels.");

      if (objects is null) throw new ArgumentNullException(nameof(objects));

      Width = width;
      Height = height;
      Background = background;

      // Only the arrays are allocated here; every slot stays null until ComputeImage creates the
      // Pixel objects.
      _map = new Pixel[width][];
      for (var i = 0; i < width; i++) 
        _map[i] = new Pixel[height];
      _objects = objects.ToArray();

      // One bucket side is a tenth of the larger image dimension, at least 1 pixel: 1920 x 1080
      // gives 192, and 5 x 3 gives 1.
      var bucketSize = Math.Max(Math.Max(width, height) / 10, 1);
      _buckets = new RaycasterBuckets(width, height, bucketSize, _objects);
    }

    /// <summary>
    /// Gets the image width in pixels.
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Gets the image height in pixels.
    /// </summary>
    public int Height { get; }
    
    /// <summary>
    /// Gets the background colour. Null means transparent.
    /// </summary>
    public ColourShader Background { get; }

    /// <summary>
    /// Gets the number of current samples.
    /// </summary>
    public int CurrentSamplingLevel { get; private set; }

    /// <summary>
    /// Gets a shape/shader pair at the given index.
    /// </summary>
    /// <param name="index"></param>
    public ShapeShaderPair this[int index] => _objects[index];

    public void ComputeImage(RaycasterSettings settings, CancellationToken token)
    {
      ComputeImageInternal(settings,token);
    }

    public void ComputeImageAsync(RaycasterSettings settings, CancellationToken token)
    {
      new Thread(() => ComputeImageInternal(settings, token))
        { Name = "Raycaster Setup", IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
    }

    private void ComputeImageInternal(RaycasterSettings settings, CancellationToken token)
    {
      if (token.IsCancellationRequested) return;

      lock (_map)
      {
        // The check and the flag set sit inside one lock, so two threads cannot both start a run.
        if (_running)
          throw new InvalidOperationException(
            "ComputeImage() may not be called when a raycasting process is already in progress.");

        _running = true;
        _owner = Thread.CurrentThread;



        // Replacing every Pixel discards all samples and completion state from earlier runs.
        for (var i = 0; i < _map.Length; i++)
        for (var j = 0; j < _map[0].Length; j++)
          _map[i][j] = new Pixel(i, j);

        if (token.IsCancellationRequested) { EndCompute(); return; }
        CurrentSamplingLevel = 0;
      }

      var subsamples = settings.SubsamplingResolutions;


      if (subsamples is not null && subsamples.Length > 0)
      {
        subsamples = subsamples.Duplicate();
        // The sorted array is walked backwards, so the largest blocks paint first and each finer
        // resolution overwrites them.
        Array.Sort(subsamples);

        for (var i = subsamples.Length - 1; i >= 0; i--)
        {
          if (token.IsCancellationRequested) { EndCompute(); return; }

          var resolution = subsamples[i];

          var process = new RaycastingCoarseProcess(this, settings, resolution);
          process.Perform(0.ArrayTo(Width, resolution), token);

          // Negative levels mark coarse passes; ContinueImage starts its pass counter from this
          // value.
          CurrentSamplingLevel = -resolution;
          if (!token.IsCancellationRequested)
          {
            settings.PassCompleted?.Invoke(this, settings, token);

            if (token.IsCancellationRequested) { EndCompute(); return; }
          }
        }
      }
      // ContinueImage finds _owner equal to this thread and proceeds, then clears _owner and
      // _running itself, so the EndCompute after it returns without changes.
      ContinueImage(settings, token);
      EndCompute();
    }

    /// <summary>
    /// Clears the running state only for the thread recorded as owner, which covers the early
    /// cancellation returns of ComputeImageInternal.
    /// </summary>
    private void EndCompute()
    {
      lock (_map)
      {
        if (_owner != Thread.CurrentThread) return;
        _owner = null;
        _running = false;
      }
    }



    /// <summary>
    /// Refines the existing grid without resetting it, so it can follow ResurrectAllPixels to add
    /// samples on top of those already taken.
    /// </summary>
    public void ContinueImage(RaycasterSettings settings, CancellationToken token)
    {
      if (token.IsCancellationRequested) return;

      lock (_map)
      {
        // A second caller is rejected while a run is active, except the ComputeImage thread that
        // owns that run.
        if (_running && _owner != Thread.CurrentThread)
          throw new InvalidOperationException(
            "Only a single ContinueImage() call may be placed at the same time.");

        _running = true;
        _owner = null;
        _settings = settings;
      }


      var process = new RaycastingProcess(this, settings);

      var sample = CurrentSamplingLevel;
      // Each pass adds at most one sample per live pixel; passes stop at
      // SamplingPattern.SampleCount - 1, past MaximumSamples, on cancellation, or when a pass
      // finds no live pixel.
      while (sample < SamplingPattern.SampleCount - 1)
      {
        sample++;

        if (token.IsCancellationRequested) break;
        if (sample > settings.MaximumSamples) break;

        // counters holds the per-column results of Process; their sum is the number of live pixels
        // sampled in this pass.
        var counters = process.Perform(0.ArrayTo(Width), token);
        long total = 0;
        for (var i = 0; i < counters.Length; i++)
          total += counters[i];


        if (total == 0) break;

        CurrentSamplingLevel = sample;
        if (!token.IsCancellationRequested)
        {
          settings.PassCompleted?.Invoke(this, settings, token);

          if (token.IsCancellationRequested) break;
        }
      }

      // ProcessCompleted fires only when the loop ended without cancellation.
      if (!token.IsCancellationRequested)
        settings.ProcessCompleted?.Invoke(this, settings);

      // Cleared outside the lock; with _settings null, ToCompletionMap falls back to its default
      // range.
      _running = false;
      _settings = null;
    }

    public void ContinueImageAsync(RaycasterSettings settings, CancellationToken token)
    {
      new Thread(() => ContinueImage(settings, token))
        { Name = "Raycaster Setup", IsBackground = true, Priority = ThreadPriority.BelowNormal }.Start();
    }

    

    /// <summary>
    /// Entry for shaders: samples what lies under the current object by lowering the allowed index
    /// by one.
    /// </summary>
    public Color ContinueAndSample(Ray ray)
    {
      return Sample(ray.Continue());
    }

    /// <summary>
    /// A fresh ray has Index int.MaxValue; if object 5 is the topmost hit, its shader receives the
    /// ray with Index 5, and ContinueAndSample then searches from 4 downward. With no hit,
    /// Background shades the ray against the empty stack.
    /// </summary>
    public Color Sample(Ray ray)
    {
      var obj = FirstObjectBelow(ray.X, ray.Y, ray.Index);
      if (obj < 0)
      {
        return Background is not null
          ? Background.ColourAt(ray, _blank)
          : Colors.Transparent;
      }

      return _objects[obj].Shader.ColourAt(ray.Transport(obj), this);
    }

    /// <summary>
    /// Returns the highest object index not above startAt whose shape contains the point, or -1.
    /// </summary>
    public int FirstObjectBelow(double x, double y, int startAt)
    {
      var max = Math.Min(_objects.Length - 1, startAt);
      if (startAt < 0) return -1;

      var bucket = _buckets.BucketAt(x, y);
      // Points outside the bucket grid fall back to a linear scan from the top allowed index
      // downward.
      if (bucket is null)
      {
        for (var i = max; i >= 0; i--)
          if (_objects[i].Shape.IsCoincident(x, y))
            return i;

        return -1;
      }
      
      // Inside a bucket only its listed objects are visited, top down: one that fully covers the
      // bucket is returned without a shape test, and a partial one is tested and skipped when it
      // misses.
      while (bucket.NextIndex(x, y, startAt, out var next, out var partial))
      {
        if (!partial) return next;
        if (_objects[next].Shape.IsCoincident(x, y))
          return next;

        startAt = next - 1;
      }
      return -1;
    }
    
    /// <summary>
    /// Linear upward scan from startAt (at least 0), without buckets; returns -1 when startAt is at
    /// or beyond the object count or no shape contains the point.
    /// </summary>
    public int FirstObjectAbove(double x, double y, int startAt)
    {
      var n = _objects.Length;
      if (startAt >= n) return -1;

      for(var i = Math.Max(0,startAt); i<n; i++)
        if (_objects[i].Shape.IsCoincident(x, y))
          return i;
      return -1;
    }


    #region Image Export

    public Pixel this[int indexX, int indexY] => _map[indexX][indexY];

    /// <summary>
    /// Makes every pixel live again while keeping its accumulated samples, so the next
    /// ContinueImage adds to them.
    /// </summary>
    public void ResurrectAllPixels()
    {
      for (var i = 0; i < _map.Length; i++)
      for (var j = 0; j < _map[0].Length; j++)
      {
        _map[i][j].Completed = false;
        _map[i][j].Consistency = 0;
      }
    }
    /// <summary>
    /// Only completed pixels that pass the filter are revived.
    /// </summary>
    public void ResurrectAllPixels(Func<Pixel,bool> filter)
    {
      if (filter == null) throw new ArgumentNullException(nameof(filter));

      for (var i = 0; i < _map.Length; i++)
      for (var j = 0; j < _map[0].Length; j++)
      {
        var pixel = _map[i][j];
        if (!pixel.Completed) continue;
        if (!filter(pixel)) continue;

        _map[i][j].Completed = false;
        _map[i][j].Consistency = 0;
      }
    }


    public Bitmap ToBitmap()
    {
      var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgba);
      ToBitmap(bmp);
      return bmp;
    }

    /// <summary>
    /// Writes each pixel's averaged colour; the bitmap must match the raycaster size exactly.
    /// </summary>
    public void ToBitmap(Bitmap bitmap)
    {
      if (bitmap is null) throw new ArgumentNullException(nameof(bitmap));
      if (bitmap.Width != Width) throw new ArgumentException("Bitmap width must be identical to raycaster width.");
      if (bitmap.Height != Height) throw new ArgumentException("Bitmap height must be identical to raycaster height.");

      using var lck = bitmap.Lock();

      for (var i = 0; i < Width; i++)
      for (var j = 0; j < Height; j++)
        lck.SetPixel(i, j, _map[i][j].Colour);
    }

    /// <summary>
    /// Diagnostic image: each bucket is filled with a rainbow colour for its object count on a 0 to
    /// 18 scale, then outlined and labelled with that count.
    /// </summary>
    public Bitmap ToBucketMap()
    {
      var gradient = Colours.StandardGradients.Rainbow18.Remap(0, 18);
      var bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
      using (var gr = new Graphics(bmp))
      {
        foreach (var bucket in _buckets.Buckets)
        {
          var colour = gradient.ColourAt(bucket.Count);
          var dim = (RectangleF)bucket.Box;
          gr.FillRectangle(colour, dim);
          gr.DrawRectangle(colour.Contrast(), dim);
          gr.DrawCenteredText(dim.Center, Fonts.Sans(12), colour.Contrast(), bucket.Count.ToString());
        }
      }

      return bmp;
    }

    public Bitmap ToCompletionMap(Colours.Gradient gradient, Color? liveColour)
    {
      var bmp = new Bitmap(Width, Height, PixelFormat.Format32bppRgba);
      ToCompletionMap(bmp, gradient, liveColour);
      return bmp;
    }

    /// <summary>
    /// Colours each pixel by its sample count on a gradient spanning the active run's minimum to
    /// maximum samples, or 1 to 1024 when no run is active, with Fire as the default gradient; when
    /// liveColour is given, pixels not yet completed get that colour instead.
    /// </summary>
    public void ToCompletionMap(Bitmap bitmap, Colours.Gradient gradient, Color? liveColour)
    {
      gradient ??= Colours.StandardGradients.Fire;

      int? min = _settings?.MinimumSamples;
      int? max = _settings?.MaximumSamples;
      min ??= 1;
      max ??= 1024;

      gradient = gradient.Remap(min.Value, max.Value);

      using var lck = bitmap.Lock();
      if (liveColour is null)
      {
        for (var i = 0; i < Width; i++)
        for (var j = 0; j < Height; j++)
        {
          var cDat = _map[i][j];

          lck.SetPixel(i, j, gradient.ColourAt(cDat.N));
        }
      }
      else
      {
        var lColor = liveColour.Value;
        for (var i = 0; i < Width; i++)
        for (var j = 0; j < Height; j++)
        {
          var cDat = _map[i][j];
          if (cDat.Completed)
            lck.SetPixel(i, j, gradient.ColourAt(cDat.N));
          else
            lck.SetPixel(i, j, lColor);
        }
      }
    }

    #endregion
  }
}
