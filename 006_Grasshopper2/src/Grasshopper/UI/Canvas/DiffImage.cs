/*
 * Builds a reduced overlay image that blends the luminance of two same-sized bitmaps into one
 * tinted picture, and keeps refining it. The constructor runs the first pass synchronously at the
 * shared `Reduction` stride and times it to tune that stride for later instances. Each finished
 * pass of `ComputeOverlay` publishes its bitmap through `Image` and queues the next, finer pass on
 * a background task: stride 2, then 1. Cancellation, a failed pass or the final full-size pass
 * disposes both source bitmaps.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Canvas
{
  sealed class DiffImage
  {
    private readonly Bitmap _imageA;
    private readonly Bitmap _imageB;

    private Bitmap _imageX;
    private Action _invalidate;

    private readonly System.Threading.CancellationTokenSource _cancel;

    /// <summary>
    /// Sampling stride shared by all instances. The constructor's timing keeps it between 6 and 64.
    /// </summary>
    static int Reduction = 40;

    /// <summary>
    /// Tint weights for luminance taken from B; the `B*` constants below weight A's luminance. Each
    /// pair sums to 1, so equal luminance L in both images gives grey (L, L, L).
    /// </summary>
    const float Ar = 0.95f;
    const float Ag = 0.30f;
    const float Ab = 0.15f;

    const float Br = 1f - Ar;
    const float Bg = 1f - Ag;
    const float Bb = 1f - Ab;

    public DiffImage(DiffCanvas canvas, Bitmap a, Bitmap b)
    {
      // The view is captured so `IsCompatible` can tell when a pan, zoom or resize makes this
      // overlay stale.
      Size   = canvas.Size;
      Zoom   = canvas.Projection.Zoom;
      Origin = canvas.Projection.Origin;

      _invalidate = canvas.Invalidate;
      _cancel = new System.Threading.CancellationTokenSource();

      _imageA = a ?? throw new ArgumentNullException(nameof(a));
      _imageB = b ?? throw new ArgumentNullException(nameof(b));

      // First image computation is synchronous.
      // This is to avoid drawing nothing at all and catering to the main thread
      // During this computation. As long as the computation is fairly quick,
      // people won't notice that we've re-rendered.
      var timer = Stopwatch.StartNew();
      var reduction = Reduction;
      ComputeOverlay(reduction, false);
      var elapsed = timer.ElapsedMilliseconds;

      //Hysteresis loop. Ugly, but works.
      if (elapsed < 30)
      {
        // Example: a 20 ms first pass at stride 40 sets the stride to 38 for the next instance. 70
        // ms would set it to 42. Anything from 30 to 50 ms leaves it unchanged.
        Reduction = Math.Max(reduction - 2, 6);
        return;
      }

      if (elapsed > 50)
      {
        Reduction = Math.Min(reduction + 2, 64);
        return;
      }
    }

    Size Size { get; }
    float Zoom { get; }
    PointF Origin { get; }

    /// <summary>
    /// Holds the most recent finished pass; coarse at first, then replaced by finer passes.
    /// </summary>
    public Bitmap Image => _imageX;

    public bool IsCompatible(DiffCanvas canvas)
    {
      return canvas.Size == Size
             && canvas.Projection.Zoom == Zoom
             && canvas.Projection.Origin == Origin;
    }

    /// <summary>
    /// Only sets the token. The running or next pass sees it and disposes the source bitmaps.
    /// </summary>
    public void Cancel()
    {
      _cancel.Cancel();
    }

    private void ComputeOverlay(int reduction, bool invalidate)
    {
      // Guard
      if (reduction < 1) return; // End of the diff compute loop.
      // A cancelled pass owns the sources' disposal, because no later pass will run.
      if (_cancel.IsCancellationRequested)
      {
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }

      var ww = _imageA.Width;
      var hh = _imageA.Height;

      // Example: a 1000×600 source at stride 40 gives a 25×15 overlay.
      var W = ww / reduction;
      var H = hh / reduction;

      var image = new Bitmap(W, H, PixelFormat.Format32bppRgb);

      lock (_imageA)
      using (var dataA = _imageA.Lock())
      using (var dataB = _imageB.Lock())
      using (var dataX = image.Lock())
      {
        // Run the computation in parallel. Don't let this computation eat up ALL available threads.
        var options = new ParallelOptions
        {
          CancellationToken      = _cancel.Token
        , MaxDegreeOfParallelism = Settings.ThreadCount
        };

        try
        {
          const int offset = 0;

          Parallel.For(0, W, options, (x) =>
          {
            for (var y = 0; y < H; ++y)
            {
              // Samples one source pixel per output pixel. The clamp keeps indices inside the
              // source.
              var X = Math.Min((x * reduction) + offset, ww - 1);
              var Y = Math.Min((y * reduction) + offset, hh - 1);

              var a = dataA.GetPixel(X, Y);
              var b = dataB.GetPixel(X, Y);

              var aL = a.GetLuminance();
              var bL = b.GetLuminance();

              // Example: aL = 1, bL = 0 gives (0.05, 0.70, 0.85), which is `ColourB`. aL = 0, bL =
              // 1 gives (0.95, 0.30, 0.15), which is `ColourA`.
              a.R = (Br * aL) + (Ar * bL);
              a.G = (Bg * aL) + (Ag * bL);
              a.B = (Bb * aL) + (Ab * bL);

              dataX.SetPixel(x, y, a);
            }
          });
        }
        catch // Cancelled or busy.
        {
          // Any exception from the loop, including the one raised when the token is cancelled,
          // becomes a cancellation so the guard below discards the partial image.
          _cancel.Cancel();
        }
      }

      // Guard
      if (_cancel.IsCancellationRequested)
      {
        image.Dispose();
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }

      _imageX = image;

      if (invalidate) Eto.Forms.Application.Instance.InvokeAsync(_invalidate);

      // Refinement schedule: any coarse stride goes to 2, then 1. After the stride-1 pass, the
      // sources are released and no further pass is queued.
      if (reduction > 2)
        reduction = 2;
      else if (reduction == 2)
        reduction = 1;
      else
      {
        _invalidate = null;
        _cancel.Cancel();
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }

      Task.Run(() => ComputeOverlay(reduction, true));
    }

    /// <summary>
    /// These are the blend colours of the overlay. `ColourAB` darkens them for the outlines drawn
    /// over it.
    /// </summary>
    public static Color ColourA => new Color(Ar, Ag, Ab, 1f);
    public static Color ColourB => new Color(Br, Bg, Bb, 1f);
    public static Color ColourAB(WhichDoc doc) => doc == WhichDoc.A ? ColourA.Darken(0.25f) : ColourB.Darken(0.25f);
  }
}
