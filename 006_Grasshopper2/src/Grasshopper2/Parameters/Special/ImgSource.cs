using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using static Grasshopper2.Parameters.Special.ImageSamplerObject;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Lifecycle of the expensive part of an image sampler: loading the image, preprocessing the
  /// channels with a filter, and building the visualisation.
  /// </summary>
  internal sealed class ImgSource
  {
    /// <summary>
    /// Pixel budget for the preview; larger images are downsampled before conversion to a bitmap.
    /// </summary>
    const int PreviewPixels = 500_000;

    private int _awaited;
    private bool _deactivated;
    private volatile SamplerPhase _phase;
    private Bitmap _image;
    private int _imageWidth;
    private int _imageHeight;
    private ImgChannels _original;
    private ImgChannels _filtered;
    private Bitmap _preview;
    private readonly object _lock = new object();
    private readonly CancellationTokenSource _cancellationSource = new CancellationTokenSource();
    private readonly ManualResetEventSlim _filterDone = new ManualResetEventSlim(false);

    /// <summary>
    /// New source for an uri and filter spec. Results from a previous source are reused
    /// where appropriate: the image where the uri is unchanged, the filtered channels where the
    /// filter spec is unchanged, and the preview where the output is unchanged as well.
    /// </summary>
    public ImgSource(ImgSource previous, string uri, ImageFilter filter,
      double filterRadius, BoundaryBehaviour boundaryX, BoundaryBehaviour boundaryY,
      SampleOutput output)
    {
      Uri = uri;
      Filter = filter;
      FilterRadius = filterRadius;
      BoundaryX = boundaryX;
      BoundaryY = boundaryY;
      Output = output;

      // Results are shared only when the uri is identical under ordinal comparison; any other uri
      // reloads from scratch.
      if (previous != null && string.Equals(previous.Uri, uri, StringComparison.Ordinal))
      {
        // The previous source's fields are read under its lock so that its background Run cannot
        // be half way through an Advance.
        lock (previous._lock)
        {
          _image = previous._image;
          _imageWidth = previous._imageWidth;
          _imageHeight = previous._imageHeight;
          _original = previous._original;
          // Filtered channels are reused only if they exist and the spec matches, and the preview
          // only on top of them, since it is built from those channels.
          if (previous._filtered != null && previous.SameFilter(this))
          {
            _filtered = previous._filtered;
            if (previous.Output == output)
              _preview = previous._preview;
          }
        }
      }

      // The starting phase names the first step that Run still has to do, in the order load,
      // channels, filter, preview.
      if (_preview != null)
        _phase = SamplerPhase.Finished;
      else if (_filtered != null)
        _phase = SamplerPhase.CreatingPreview;
      else if (_original != null)
        _phase = SamplerPhase.ApplyingFilter;
      else if (_image != null)
        _phase = SamplerPhase.CreatingChannels;
      else
        _phase = SamplerPhase.LoadingImage;

      // With channels already present, waiters must not block, since Run may skip the filter step.
      if (_filtered != null)
        _filterDone.Set();
    }

    public string Uri { get; }

    public ImageFilter Filter { get; }

    /// <summary>
    /// Radius of the filter.
    /// </summary>
    public double FilterRadius { get; }

    public BoundaryBehaviour BoundaryX { get; }

    public BoundaryBehaviour BoundaryY { get; }

    /// <summary>
    /// Output visualisation that the preview has been built for.
    /// </summary>
    public SampleOutput Output { get; }

    /// <summary>
    /// Is this source valid for a requested uri and filter spec?
    /// </summary>
    public bool Matches(string uri, ImageFilter filter, double filterRadius,
      BoundaryBehaviour boundaryX, BoundaryBehaviour boundaryY, SampleOutput output)
    {
      return string.Equals(Uri, uri, StringComparison.Ordinal)
        && Output == output
        && SameFilter(filter, filterRadius, boundaryX, boundaryY);
    }

    private bool SameFilter(ImgSource other)
      => SameFilter(other.Filter, other.FilterRadius, other.BoundaryX, other.BoundaryY);

    private bool SameFilter(ImageFilter filter, double filterRadius,
      BoundaryBehaviour boundaryX, BoundaryBehaviour boundaryY)
    {
      if (Filter != filter)
        return false;

      // With no filter, radius and boundaries do not affect the channels, so they are ignored when
      // matching.
      if (filter == ImageFilter.None)
        return true;

      return FilterRadius.Equals(filterRadius) && BoundaryX == boundaryX && BoundaryY == boundaryY;
    }

    /// <summary>
    /// Current phase of the background work.
    /// </summary>
    public SamplerPhase Phase => _phase;

    /// <summary>
    /// Has the image been preprocessed with a filter?
    /// </summary>
    public bool IsFiltered => _filtered != null;

    /// <summary>
    /// The filtered channels, or null if filtering has not completed.
    /// </summary>
    public ImgChannels Channels => _filtered;

    /// <summary>
    /// Only valid when phase is <see cref="SamplerPhase.Faulted"/>.
    /// </summary>
    public Exception Error { get; private set; }

    /// <summary>
    /// Only valid when phase is <see cref="SamplerPhase.Finished"/>.
    /// </summary>
    public Bitmap Preview => _preview;

    /// <summary>
    /// Image dimensions as soon as the bitmap has been decoded, or false if it has not.
    /// </summary>
    public bool TryGetImageSize(out int width, out int height)
    {
      width = _imageWidth;
      height = _imageHeight;
      // The size fields stay zero until the image is assigned, so zero means not yet decoded.
      return width != 0 && height != 0;
    }

    /// <summary>
    /// Record that something wants the results of this source.
    /// </summary>
    public void MarkAwaited() => Interlocked.Exchange(ref _awaited, 1);

    public bool IsAwaited => Volatile.Read(ref _awaited) == 1;

    /// <summary>
    /// Block until preprocessing completes or is cancelled. The waiter owns their token and can
    /// therefore abandon the wait; the work itself is cancelled with this source.
    /// </summary>
    public void WaitForFilter(CancellationToken token) => _filterDone.Wait(token);

    /// <summary>
    /// Cancel the background work. Does nothing once the work has ended.
    /// </summary>
    public void Cancel()
    {
      lock (_lock)
      {
        // Once Run has ended the source is disposed, and this flag, read under the same lock,
        // keeps Cancel away from it.
        if (!_deactivated)
          _cancellationSource.Cancel();
      }
    }

    /// <summary>
    /// Start the work on a background thread.
    /// </summary>
    public Task Start(Action filtered, Action finished)
    {
      return Task.Run(() => Run(filtered, finished));
    }

    private void Run(Action filtered, Action finished)
    {
      CancellationToken token = _cancellationSource.Token;
      try
      {
        token.ThrowIfCancellationRequested();

        if (_image == null)
        {
          Bitmap image = LoadImage(Uri);
          Advance(() =>
          {
            _image = image;
            _imageWidth = image.Width;
            _imageHeight = image.Height;
          }, SamplerPhase.CreatingChannels, token);
        }

        if (_original == null)
        {
          var original = ImgChannels.FromBitmap(_image, token);
          Advance(() => { _original = original; }, SamplerPhase.ApplyingFilter, token);
        }

        if (_filtered == null)
        {
          var channels = _original.Filter(Filter, FilterRadius, BoundaryX, BoundaryY, token);
          Advance(() => { _filtered = channels; }, SamplerPhase.CreatingPreview, token);
        }

        // Callers need only the channels, so signal them before building the preview.
        _filterDone.Set();
        filtered?.Invoke();

        if (_preview == null)
        {
          Bitmap preview = _filtered.Downsample(PreviewPixels, token).ToBitmap(Output);
          Advance(() => { _preview = preview; }, SamplerPhase.Finished, token);
        }

        finished?.Invoke();
      }
      catch (OperationCanceledException)
      {
        _phase = SamplerPhase.Cancelled;
      }
      catch (AggregateException aggregate) when (aggregate.GetBaseException() is OperationCanceledException)
      {
        _phase = SamplerPhase.Cancelled;
      }
      catch (Exception e)
      {
        Error = e;
        _phase = SamplerPhase.Faulted;
        Logger.Add(e, nameof(ImgSource) + ".Run");
      }
      finally
      {
        // Set on every exit, including cancellation and faults, so WaitForFilter never blocks for
        // good; waiters must check Channels for null.
        _filterDone.Set(); // in case the filter was cancelled

        // After this, Cancel no longer touches the disposed cancellation source.
        lock (_lock)
        {
          _deactivated = true;
          _cancellationSource.Dispose();
        }
      }
    }

    private void Advance(Action assign, SamplerPhase next, CancellationToken token)
    {
      lock (_lock)
      {
        // Result and phase change together under the lock, so a constructor copying from this
        // source sees both or neither.
        assign();
        _phase = next;
      }
      // Cancellation is checked after storing, so the finished result stays reusable by a later
      // source even if this one was cancelled.
      token.ThrowIfCancellationRequested();
    }

    private static Bitmap LoadImage(string uri)
    {
      // A blank uri or the word "default" gives the built-in gradient instead of reading a file.
      if (string.IsNullOrWhiteSpace(uri) || string.Equals(uri, "default"))
        return DefaultImage();

      return new Bitmap(uri);
    }

    /// <summary>
    /// A simple Oklab gradient.
    /// </summary>
    private static Bitmap DefaultImage()
    {
      var bitmap = new Bitmap(100, 100, PixelFormat.Format32bppRgb);
      using (var data = bitmap.Lock())
      {
        for (int x = 0; x < 100; x++)
        {
          for (int y = 0; y < 100; y++)
          {
            // Oklab a runs from -0.1 on the left to 0.1 on the right, and b runs from 0.1 at the
            // top to -0.1 at the bottom, sampled at pixel centres.
            double a = 0.1 * (2 * (x + 0.5) / 100 - 1);
            double b = 0.1 * (1 - 2 * (y + 0.5) / 100);
            Color c = Colour.FromOklab(0.75, a, b, 1f).ToEto();
            data.SetPixel(x, y, c);
          }
        }
      }
      return bitmap;
    }
  }
}
