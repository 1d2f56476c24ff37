using System;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Imaging.Shaders;
using Grasshopper.Types.Colour;

namespace Grasshopper.UI.ColourPicker
{
  /// <summary>
  /// Samples the desktop bitmap to find out the colour that is used at the specified
  /// point. Sample results are cached between calls to <see cref="Sample(Eto.Drawing.PointF)"/>
  /// and other overloads if the located point did not change.
  /// </summary>
  public sealed class ScreenSampler
  {
    /// <summary>
    /// The cache of the most recent capture, reused while the requested point stays the same.
    /// </summary>
    private Eto.Drawing.Color _lastColor;
    private Eto.Drawing.PointF _lastPoint;
    private Eto.Drawing.Bitmap _lastBitmap;

    /// <inheritdoc/>
    public ScreenSampler() : this(new Eto.Drawing.Size(1, 1))
    {
    }

    /// <inheritdoc cref="ScreenSampler"/>
    /// <param name="size">Size of bitmap to sample from the screen image.</param>
    /// <exception cref="ArgumentException">
    /// Size must be strictly positive and dimensions must be odd.
    /// </exception>
    public ScreenSampler(Eto.Drawing.Size size)
    {
      // Sizes must be positive and odd so the bitmap has one exact centre pixel; a 5 by 5 bitmap
      // centres on (2, 2).
      if (size.Width <= 0 || size.Height <= 0)
        throw new ArgumentException("Size must be strictly positive in both directions.");
      if (((uint)size.Width & 1) == 0 || ((uint)size.Height & 1) == 0)
        throw new ArgumentException("Size dimensions must be odd.");

      this.Size = size;
      // NaN never compares equal, so the first call to Sample always captures the screen.
      this._lastPoint = new Eto.Drawing.PointF(Single.NaN, Single.NaN);
    }

    /// <summary>
    /// Size of bitmap to sample from the screen image.
    /// </summary>
    public Eto.Drawing.Size Size { get; }

    /// <summary>
    /// Radius around the sample point within which samples are used
    /// instead of using a single sample.
    /// </summary>
    public int Radius { get; set; }

    /// <summary>
    /// Sample the screen around the specified point.
    /// </summary>
    /// <param name="location">Point around which to sample the screen in screen coordinates.</param>
    /// <returns>A colour value for the screen image point.</returns>
    public Eto.Drawing.Color Sample(Eto.Drawing.PointF location)
    {
      return this.Sample(location, out Eto.Drawing.Bitmap _);
    }

    /// <summary>
    /// Sample the screen around the specified point.
    /// </summary>
    /// <param name="location">Point around which to sample the screen in screen coordinates.</param>
    /// <param name="bitmap">Bitmap of the region near the sampled point.</param>
    /// <returns>A colour value for the screen image point.</returns>
    public Eto.Drawing.Color Sample(Eto.Drawing.PointF location,
                                    out Eto.Drawing.Bitmap bitmap)
    {
      this.Update(location);
      bitmap = this._lastBitmap;
      return this._lastColor;
    }

    private void Update(Eto.Drawing.PointF location)
    {
      // No need to update at the same point.
      if (location == this._lastPoint)
      {
        // At the same point only a missing bitmap is re-captured; the cached colour is kept as it
        // is.
        this.EnsureBitmap();
        return;
      }

      this._lastBitmap = null;
      // HotPink is a placeholder that stays in place if sampling throws before a real colour is
      // assigned.
      this._lastColor = Eto.Drawing.Colors.HotPink;
      this._lastPoint = location;
      this.EnsureBitmap();

      int centerX = (this._lastBitmap.Width - 1) / 2;
      int centerY = (this._lastBitmap.Height - 1) / 2;
      // The radius must leave the mask inside the bitmap and is capped at 30. On an 11 by 11
      // bitmap the centre is 5, so a Radius of 8 becomes 5. The clipped value is written back, so
      // Radius always reports the radius actually used.
      int radius = this.Radius.Clip(0, Maths.Min(centerX, centerY, 30));
      this.Radius = radius;
      if (radius == 0)
      {
        this._lastColor = this._lastBitmap.GetPixel(centerX, centerY);
        return;
      }

      var mask = CircleMask.Create(radius);
      // Premultiplied mixing stops the colour of transparent pixels from leaking into the average.
      var mix = new ColourMixture(premultiplied: true);

      foreach (var sample in mask.Samples)
        mix.Add(this._lastBitmap.GetPixel(centerX + sample.X, centerY + sample.Y));

      this._lastColor = mix.Result;
    }

    private void EnsureBitmap()
    {
      if (this._lastBitmap != null)
        return;

      var screen = Eto.Forms.Screen.FromPoint(this._lastPoint) ?? Eto.Forms.Screen.PrimaryScreen;
      if (screen == null)
        throw new LoggedException(nameof(ScreenSampler) + '.' + nameof(EnsureBitmap), "There is no primary Eto.Forms.Screen available.");

      int width = this.Size.Width;
      int height = this.Size.Height;
      // The capture rectangle is centred on the truncated point. For width 5 at X 100.7, left =
      // 100 - 2 = 98, which covers pixels 98 to 102.
      int left = (int)this._lastPoint.X - width / 2;
      int top = (int)this._lastPoint.Y - height / 2;

      var image = screen.GetImage(new(left, top, width, height));
      // GetImage can return an Icon instead of a Bitmap; in that case the frame at the screen's
      // logical pixel size is used.
      this._lastBitmap = image is Eto.Drawing.Bitmap bitmap
                       ? bitmap
                       : (image as Eto.Drawing.Icon)?.GetFrame(screen.LogicalPixelSize).Bitmap;
    }
  }
}
