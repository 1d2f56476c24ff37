/*
 * Blends two equally sized renders into a tinted difference bitmap and refines it in passes. The
 * constructor samples a coarse grid synchronously. Each pass then schedules the next on a
 * background task at step 2 and finally step 1, swapping in the finer bitmap and posting a canvas
 * repaint to the UI thread. Cancel stops the chain, and the pass that notices the cancellation
 * disposes the source bitmaps.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.UI.Canvas {

  /// <summary>
  /// Wrapper for a bitmap where the contents represent an overlay of differences.
  /// </summary>
  internal sealed class DiffImage {

    public Bitmap Image => _imageX;
    Bitmap? _imageX;

    public bool IsCompatible(DiffCanvas canvas) {
      // Compares against the view captured at construction; any change in size, zoom or origin
      // makes the image stale.
      return canvas.Size == Size && canvas.Projection.Zoom == Zoom && canvas.Projection.Origin == Origin;
    }

    /// <summary>
    /// Stop any further refinement of the overlay.
    /// </summary>
    public void Cancel() {
      _cancel.Cancel();
    }

    /// <summary>
    /// Sampling step for the first pass. It is static, so it is shared by all instances and tuned
    /// by how long the last first pass took.
    /// </summary>
    private static int Reduction = 40;

    public DiffImage(DiffCanvas canvas, Bitmap a, Bitmap b) {
      Size        = canvas.Size;
      Zoom        = canvas.Projection.Zoom;
      Origin      = canvas.Projection.Origin;
      _invalidate = canvas.Invalidate;
      _cancel     = new CancellationTokenSource();

      _imageA = a ?? throw new ArgumentNullException("a");
      _imageB = b ?? throw new ArgumentNullException("b");

      int totalComputing = Reduction;
      Stopwatch stopwatch = Stopwatch.StartNew();
      ComputeOverlay(totalComputing, false);
      long elapsedT = stopwatch.ElapsedMilliseconds;
      // A first pass under 30 ms lowers the step by 2, but not below 6; one over 50 ms raises it
      // by 2, up to 64. For example, step 40 taking 20 ms gives 38 for the next image.
      if (elapsedT < 30) {
        Reduction = Math.Max(totalComputing - 2, 6);
      }
      else if (elapsedT > 50) {
        Reduction = Math.Min(totalComputing + 2, 64);
      }
    }
    readonly Bitmap _imageA;
    readonly Bitmap _imageB;
    Action? _invalidate;
    readonly CancellationTokenSource _cancel;
    Size  Size { get; }
    float Zoom { get; }
    PointF Origin { get; }

    void ComputeOverlay(int reduction, bool invalidate) {
      if (reduction < 1) {
        return;
      }
      if (_cancel.IsCancellationRequested) {
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }
      int w = _imageA.Width;
      int h = _imageA.Height;
      // The sample grid is the source size divided by the step, so a 1000-pixel width at step 40
      // gives 25 columns.
      int pW = w / reduction;
      int pH = h / reduction;
      Bitmap bmpX = new(pW, pH, PixelFormat.Format32bppRgb);
      // Locking _imageA keeps two passes from locking the same source bitmaps at once.
      lock (_imageA) {
        using var dataA = _imageA.Lock();
        using var dataB = _imageB.Lock();
        using var dataX = bmpX.Lock();
        try {
          int offset = reduction / 2;
          offset = 0;
          ParallelBudget.For(0, pW, _cancel.Token, x => {
            for (int y = 0; y < pH; ++y) {
              // If we are on an edge use the edge pixel, this is the affect of clamping an unsigned pointer.
              int xU = Math.Min(x * reduction + offset, w - 1);
              int yU = Math.Min(y * reduction + offset, h - 1);
              Color colourA = dataA.GetPixel(xU, yU);
              Color colourB = dataB.GetPixel(xU, yU);
              float lumA = colourA.GetLuminance();
              float lumB = colourB.GetLuminance();
              // The weights for each channel sum to one. Equal luminance L therefore gives the
              // grey (L, L, L), while lumA 0 with lumB 1 gives ColourA, (0.95, 0.3, 0.15).
              float r = Br * lumA + Ar * lumB;
              float g = Bg * lumA + Ag * lumB;
              float b = Bb * lumA + Ab * lumB;
              colourA.R = r;
              colourA.G = g;
              colourA.B = b;
              dataX.SetPixel(x, y, colourA);
            }
          });
        } catch {
          // Any failure during sampling becomes a cancellation, so the cleanup below runs.
          _cancel.Cancel();
        }
      }
      if (_cancel.IsCancellationRequested) {
        bmpX.Dispose();
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }

      // The finished pass replaces the visible bitmap; only background passes post a repaint.
      _imageX = bmpX;
      if (invalidate)
        Application.Instance.InvokeAsync(_invalidate);

      // After the first pass the steps go to 2, then 1. After step 1 the chain ends, drops the
      // repaint callback and releases the sources.
      if (reduction > 2) {
        reduction = 2;
      } else if (reduction == 2) {
        reduction = 1;
      } else {
        _invalidate = null;
        _cancel.Cancel();
        _imageA.Dispose();
        _imageB.Dispose();
        return;
      }

      Task.Run(() => ComputeOverlay(reduction, true));
    }

    public const float Ar = 0.95f;
    public const float Ag = 0.3f;
    public const float Ab = 0.15f;
    public const float Br = 0.050000012f;
    public const float Bg = 0.7f;
    public const float Bb = 0.85f;

    public static Color ColourA => new(Ar, Ag, Ab, 1f);
    public static Color ColourB => new(Br, Bg, Bb, 1f);

    public static Color ColourAB(WhichDoc doc) {
      switch (doc) {
        case WhichDoc.A:
          return ColourA.Darken(0.25f);
        default:
          return ColourB.Darken(0.25f);
      }
    }
  }
}
