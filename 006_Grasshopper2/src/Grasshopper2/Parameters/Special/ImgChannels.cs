using System;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;
using Grasshopper2.Types.Colour;
using static Grasshopper2.Parameters.Special.ImageSamplerObject;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// The RGB and alpha channels of an image as four <see cref="NumberMap"/> instances, with
  /// premultiplied, linear colour space.
  /// </summary>
  internal sealed class ImgChannels
  {
    private readonly NumberMap _r;
    private readonly NumberMap _g;
    private readonly NumberMap _b;
    private readonly NumberMap _a;

    internal ImgChannels(NumberMap r, NumberMap g, NumberMap b, NumberMap a)
    {
      _r = r ?? throw new ArgumentNullException(nameof(r));
      _g = g ?? throw new ArgumentNullException(nameof(g));
      _b = b ?? throw new ArgumentNullException(nameof(b));
      _a = a ?? throw new ArgumentNullException(nameof(a));
      Width = a.Width;
      Height = a.Height;

      if (r.Width != Width || g.Width != Width || b.Width != Width ||
        r.Height != Height || g.Height != Height || b.Height != Height)
      {
        throw new ArgumentException("All channels must have the same dimensions.");
      }
    }

    /// <summary>
    /// The coarsest allowed median filter.
    /// </summary>
    public const int MaximumMedianRadius = 30;

    /// <summary>
    /// The largest allowed standard deviation for Gaussian blur and sharpen.
    /// </summary>
    public const int MaximumBlurRadius = 200;

    /// <summary>
    /// sRGB bytes to linear colour space, for all 256 colour values.
    /// </summary>
    private static readonly double[] LinearTable = Enumerable.Range(0, 256).Select(i =>
    {
      double x = i / 255.0;
      // Standard sRGB decoding: the linear segment below 0.04045 avoids an infinite slope at zero.
      // Example: byte 128 gives x ≈ 0.502 and a linear value of about 0.216.
      return x <= 0.04045 ? x / 12.92 : Math.Pow((x + 0.055) / 1.055, 2.4);
    }).ToArray();

    /// <summary>
    /// Populate channels from a bitmap.
    /// </summary>
    public static ImgChannels FromBitmap(Bitmap bitmap, CancellationToken token)
    {
      if (bitmap == null)
        throw new ArgumentNullException(nameof(bitmap));
      // Locking the bitmap serialises readers that share it, since ImgSource hands the same bitmap
      // on to later sources.
      lock (bitmap)
      {
        int w = bitmap.Width;
        int h = bitmap.Height;
        var r = new double[w][];
        var g = new double[w][];
        var b = new double[w][];
        var a = new double[w][];
        int opaque = 1;

        double[] linear = LinearTable;
        using (var data = bitmap.Lock())
        {
          ParallelBudget.For(0, w, token, x =>
          {
            double[] rcol = r[x] = new double[h];
            double[] gcol = g[x] = new double[h];
            double[] bcol = b[x] = new double[h];
            double[] acol = a[x] = new double[h];

            for (int y = 0; y < h; ++y)
            {
              Color c = data.GetPixel(x, y);
              double ac = c.A;
              if (ac < 1.0)
                opaque = 0; // threads only ever write 0, so no race

              acol[y] = ac;
              // Channels are stored premultiplied, so a fully transparent pixel holds zero in
              // every colour channel whatever its byte values were.
              rcol[y] = ac * linear[ToByte(c.R)];
              gcol[y] = ac * linear[ToByte(c.G)];
              bcol[y] = ac * linear[ToByte(c.B)];
            }
          });
        }

        return new ImgChannels(
          new NumberMap(r, copy: false),
          new NumberMap(g, copy: false),
          new NumberMap(b, copy: false),
          opaque == 1 ? new NumberMap(w, h, 1.0) : new NumberMap(a, copy: false));
      }
    }

    private static int ToByte(float channel)
    {
      // Rounds to the nearest byte and clips, so channel values slightly outside [0, 1] still
      // index the 256-entry table.
      return ((int)(channel * 255f + 0.5f)).Clip(0, 255);
    }

    /// <summary>
    /// Image width in pixels.
    /// </summary>
    public int Width { get; }

    /// <summary>
    /// Image height in pixels.
    /// </summary>
    public int Height { get; }

    /// <summary>
    /// Downsample by an integer factor if there are considerably more than the given number of
    /// pixels. Otherwise, return self.
    /// </summary>
    public ImgChannels Downsample(int maxPixels, CancellationToken token)
    {
      // Multiplying as long keeps large images from overflowing int before the comparison.
      long area = Width * (long)Height;
      // Leaves images up to 1.5 times the budget untouched. Example: with 500,000 allowed, 700,000
      // pixels is kept and 800,000 is reduced.
      if (area <= maxPixels + maxPixels / 2)
        return this;

      // Factor per axis, rounded up so the result fits the budget. Example: 2,000,000 pixels over
      // 500,000 gives sqrt(4) = 2, halving each side.
      int k = (int)Math.Ceiling(Math.Sqrt(area / (double)maxPixels));
      // A factor as large as a side would leave no whole pixel along that axis, so the image is
      // kept as it is.
      if (k >= Width || k >= Height)
        return this;

      return new ImgChannels(
        _r.DownSample(k, token), _g.DownSample(k, token), _b.DownSample(k, token), _a.DownSample(k, token));
    }

    /// <summary>
    /// Sample at a continuous pixel coordinate. Pixel centres are at integer + 0.5.
    /// </summary>
    /// <remarks>
    /// The returned colour is in linear colour space, not premultiplied.
    /// </remarks>
    public bool Sample(double px, double py, BoundaryBehaviour limitX, BoundaryBehaviour limitY,
      out double r, out double g, out double b, out double a)
    {
      r = g = b = a = 0.0;

      // Non-finite coordinates would turn into meaningless indices after the long casts below, so
      // they yield no sample.
      if (double.IsNaN(px) || double.IsNaN(py) || double.IsInfinity(px) || double.IsInfinity(py))
        return false;

      if (limitX == BoundaryBehaviour.Clip && (px < 0.0 || px > Width))
        return false;

      if (limitY == BoundaryBehaviour.Clip && (py < 0.0 || py > Height))
        return false;

      // Shifting by half a pixel puts pixel centres on integers, so tx and ty are the bilinear
      // weights between neighbouring centres. Example: px = 3.75 gives u0 = 3 and tx = 0.25.
      double u = px - 0.5;
      double v = py - 0.5;
      double u0 = Math.Floor(u);
      double v0 = Math.Floor(v);
      double tx = u - u0;
      double ty = v - v0;

      int i0 = Project((long)u0, Width, limitX);
      // The second neighbour is projected separately so that wrap, flip and clamp each handle the
      // right and bottom edges.
      int i1 = Project((long)u0 + 1, Width, limitX);
      int j0 = Project((long)v0, Height, limitY);
      int j1 = Project((long)v0 + 1, Height, limitY);

      double Mix(NumberMap c)
      {
        double x = c[i0, j0] + (c[i1, j0] - c[i0, j0]) * tx;
        double y = c[i0, j1] + (c[i1, j1] - c[i0, j1]) * tx;
        return x + (y - x) * ty;
      }

      a = Mix(_a);
      // Interpolation runs on premultiplied values and divides afterwards, so transparent
      // neighbours do not pull colours towards black; with zero alpha the colour stays zero.
      if (a > 0.0)
      {
        r = Mix(_r) / a;
        g = Mix(_g) / a;
        b = Mix(_b) / a;
      }

      return true;
    }

    /// <summary>
    /// Project an unbounded pixel index into range, according to the boundary behaviour.
    /// </summary>
    internal static int Project(long i, int n, BoundaryBehaviour limit)
    {
      switch (limit)
      {
        case BoundaryBehaviour.Wrap:
          // Adding n before the second modulo makes negative indices positive. Example: n = 10 and
          // i = -1 give 9.
          return (int)((i % n + n) % n);

        case BoundaryBehaviour.Flip:
          long period = 2L * n;
          long m = (i % period + period) % period;
          // Mirrors with period 2n and repeats the edge pixel. Example: n = 4 maps i = 4 to 3 and
          // i = -1 to 0.
          return (int)(m < n ? m : period - 1 - m);

        default:
          // Clamping also covers Limit; Sample has already rejected coordinates outside the image
          // for that case.
          return (int)Math.Max(0, Math.Min(n - 1, i));
      }
    }

    /// <summary>
    /// The tiling used by <see cref="NumberMap"/> methods for a boundary behaviour.
    /// </summary>
    private static SamplerTiling ToTiling(BoundaryBehaviour limit)
    {
      switch (limit)
      {
        case BoundaryBehaviour.Wrap:
          return SamplerTiling.Tile;
        case BoundaryBehaviour.Flip:
          return SamplerTiling.Flip;
        default:
          return SamplerTiling.Clip;
      }
    }

    /// <summary>
    /// Apply a spatial filter to the image.
    /// </summary>
    /// <remarks>
    /// Blur is Gaussian, median uses a circular neighbourhood, edges use Sobel on the blurred
    /// channels, and sharpening is unsharp masking: twice the original minus a blur of at least
    /// one pixel.
    /// </remarks>
    public ImgChannels Filter(ImageFilter filter, double radius,
      BoundaryBehaviour limitX, BoundaryBehaviour limitY,
      CancellationToken token)
    {
      SamplerTiling tx = ToTiling(limitX);
      SamplerTiling ty = ToTiling(limitY);
      // NaN would slip through Math.Min and Math.Max, so it is mapped to zero, meaning no filter.
      radius = double.IsNaN(radius) ? 0.0 : Math.Max(0.0, Math.Min(radius, MaximumBlurRadius));

      NumberMap blur(NumberMap c, double r)
        => r > 0.0 ? c.Blur(tx, ty, BlurProfileType.Gaussian, r, token) : c;

      switch (filter)
      {
        case ImageFilter.Blur:
          return Map(c => blur(c, radius));

        case ImageFilter.Median:
          // The median works on whole pixels with its own lower cap; radii that round below 1
          // return the image unchanged.
          int medianRadius = (int)Math.Round(Math.Min(radius, MaximumMedianRadius));
          return medianRadius >= 1 ? Map(c => c.Median(tx, ty, ShapeMaskGeometry.Circle, medianRadius, token)) : this;

        case ImageFilter.Edges:
          // Edge output is treated as fully opaque, and a constant map avoids allocating a full
          // alpha channel.
          var one = new NumberMap(Width, Height, 1.0); // frugal alpha
          // The 0.25 factor scales the Sobel response down, and blurring first suppresses noise
          // before the gradient is taken.
          NumberMap edge(NumberMap c) => 0.25 * blur(c, radius).Sobel(tx, ty, SobelOperator.Standard, token);
          return Clamped(edge(_r), edge(_g), edge(_b), one);

        case ImageFilter.Sharpen:
          // Unsharp mask: 2c - blur(c) equals c plus (c - blur). The blur is at least one pixel so
          // that radius 0 still sharpens.
          return Map(c => 2.0 * c - blur(c, Math.Max(1.0, radius)));

        default:
          return this;
      }
    }

    private ImgChannels Map(Func<NumberMap, NumberMap> filter)
      => Clamped(filter(_r), filter(_g), filter(_b), filter(_a));

    /// <summary>
    /// Filtering premultiplied channels individually, especially sharpening, can leave pixels with
    /// invalid values. Alpha is clipped to [0, 1] and each colour channel to [0, alpha].
    /// </summary>
    private static ImgChannels Clamped(NumberMap r, NumberMap g, NumberMap b, NumberMap a)
    {
      NumberMap Clamp(NumberMap c)
      {
        if (a.IsConstant)
          return c.Clip(0.0, a.Constant);

        if (c.IsConstant)
        {
          double limit = c.Constant;
          // Where colour is constant, clipping per pixel is min(alpha, constant) floored at zero,
          // which alpha alone can produce.
          return a.Modify(alpha => Math.Max(0.0, Math.Min(alpha, limit)));
        }

        return c.Modify((value, alpha) => Math.Max(0.0, Math.Min(alpha, value)), a);
      }

      // Alpha is clipped first because the colour limits below are read from the clipped alpha.
      a = a.Clip(0.0, 1.0);
      return new ImgChannels(Clamp(r), Clamp(g), Clamp(b), a);
    }

    /// <summary>
    /// sRGB image for visualisation of filtered or unfiltered channels.
    /// </summary>
    /// <remarks>
    /// Linear colour space is converted, and a diagnostic output representation is obtained instead
    /// of colour if requested. Linear RGB, opacity, and both the chromatic and luminance outputs of
    /// various colour models are available.
    /// </remarks>
    public Bitmap ToBitmap(SampleOutput output)
    {
      int w = Width;
      int h = Height;
      var bitmap = new Bitmap(w, h, PixelFormat.Format32bppRgba);
      using (var data = bitmap.Lock())
      {
        for (int x = 0; x < w; x++)
        {
          for (int y = 0; y < h; y++)
          {
            double a = _a[x, y];
            double r = 0.0, g = 0.0, b = 0.0;
            if (a > 0.0)
            {
              // Divides out premultiplication, as in Sample; zero alpha leaves black.
              r = _r[x, y] / a;
              g = _g[x, y] / a;
              b = _b[x, y] / a;
            }

            data.SetPixel(x, y, Visualise(r, g, b, a, output));
          }
        }
      }

      return bitmap;
    }

    /// <summary>
    /// Scalar value of one pixel's linear colour and alpha according to its interpretation in
    /// <see cref="SampleOutput"/>. Hues are in degrees.
    /// </summary>
    public static double Measure(double r, double g, double b, double a, SampleOutput output)
    {
      switch (output)
      {
        // YCbCr gamma-adjusted luminance of the standard RGB colour.
        case SampleOutput.LuminancePerceived:
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double r0, out double g0, out double b0);
          return new Color((float)r0, (float)g0, (float)b0, 1f).GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);

        case SampleOutput.LuminanceOkLab:
          ColourConversions.RgbLinear_Oklab(r, g, b, out double oL, out double oa, out double ob);
          return oL;

        case SampleOutput.LuminanceCieLab:
          // Rgb_Xyz is called with standard, gamma-encoded RGB, so the linear values are converted
          // first.
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double cr, out double cg, out double cb); // convert to standard nonlinear rgb for Rgb_Xyz
          ColourConversions.Rgb_Xyz(cr, cg, cb, out double X, out double Y, out double Z);
          ColourConversions.Xyz_Lab(X, Y, Z, out double L, out double ca, out double cb2);
          // Lab lightness runs from 0 to 100 and is scaled to the unit range of the other
          // luminance outputs.
          return 0.01 * L;

        // Relative luminance of the linear channels.
        case SampleOutput.LuminanceRelative:
          return 0.2126 * r + 0.7152 * g + 0.0722 * b;

        case SampleOutput.HueHSL:
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double hr, out double hg, out double hb);
          ColourConversions.Rgb_Hsv(hr, hg, hb, out double hue, out double hs, out double hv);
          return WrapDegrees(hue);

        case SampleOutput.HueOkLch:
          ColourConversions.RgbLinear_Oklab(r, g, b, out double ol, out double oa2, out double ob2);
          ColourConversions.Oklab_Oklch(oa2, ob2, out double oc, out double ohue);
          return WrapDegrees(ohue);

        case SampleOutput.Saturation:
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double sr, out double sg, out double sb);
          ColourConversions.Rgb_Hsv(sr, sg, sb, out double _, out double ss, out double sv);
          return ss;

        case SampleOutput.Chroma:
          ColourConversions.RgbLinear_Oklab(r, g, b, out double cl, out double ca3, out double cb3);
          ColourConversions.Oklab_Oklch(ca3, cb3, out double chroma, out double ch);
          return chroma;

        case SampleOutput.Opacity:
          return a;

        default:
          throw new ArgumentOutOfRangeException(nameof(output), output, "Not a scalar output.");
      }
    }

    private static double WrapDegrees(double degrees)
    {
      degrees %= 360.0;
      if (degrees < 0.0) degrees += 360.0;
      // Floating-point modulo of a tiny negative value can add up to exactly 360, which is folded
      // back to 0 here.
      return degrees >= 360.0 ? 0.0 : degrees;
    }

    /// <summary>
    /// sRGB for one pixel, according to the analysis displayed.
    /// </summary>
    internal static Color Visualise(double r, double g, double b, double a, SampleOutput output)
    {
      switch (output)
      {
        case SampleOutput.LinearRGB:
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double cr, out double cg, out double cb);
          return new Color(Unit(cr), Unit(cg), Unit(cb), Unit(a));

        case SampleOutput.Opacity:
          return Grey(a, 1.0);

        case SampleOutput.Chroma:
          // Chroma is scaled up so typical Oklch chroma values fill the grey range; values of 0.32
          // and above show as white.
          return Grey(Measure(r, g, b, a, output) / 0.32, a);

        case SampleOutput.HueHSL:
          // Full-saturation hue, faded towards grey by the actual saturation.
          ColourConversions.RgbLinear_RgbStandard(r, g, b, out double hr, out double hg, out double hb);
          ColourConversions.Rgb_Hsv(hr, hg, hb, out double hue, out double hs, out double hv);
          ColourConversions.Hsv_Rgb(hue, 1.0, 1.0, out double wr, out double wg, out double wb);
          return Blend(wr, wg, wb, hs, a);

        case SampleOutput.HueOkLch:
          ColourConversions.RgbLinear_Oklab(r, g, b, out double ol, out double oa, out double ob);
          ColourConversions.Oklab_Oklch(oa, ob, out double oc, out double ohue);
          // Fixed lightness and chroma for display, faded towards grey by the actual chroma.
          ColourConversions.Oklch_Oklab(0.12, ohue, out double da, out double db);
          ColourConversions.Oklab_RgbLinear(0.72, da, db, out double lr, out double lg, out double lb);
          ColourConversions.RgbLinear_RgbStandard(lr, lg, lb, out double qr, out double qg, out double qb);
          // Display strength reaches full colour at chroma 0.08; weaker colours fade towards mid
          // grey.
          return Blend(qr, qg, qb, oc / 0.08, a);

        default:
        {
          double m = Measure(r, g, b, a, output);
          return Grey(m, a);
        }
      }
    }

    private static float Unit(double value) => (float)value.Clip(0.0, 1.0);

    private static Color Grey(double value, double alpha)
    {
      float v = Unit(value);
      return new Color(v, v, v, Unit(alpha));
    }

    private static Color Blend(double r, double g, double b, double strength, double alpha)
    {
      double t = Math.Max(0.0, Math.Min(1.0, strength));
      // Interpolates from mid grey (0.5) towards the colour, with t = 0 giving plain grey.
      float Mix(double c) => Unit(0.5 + (c - 0.5) * t);
      return new Color(Mix(r), Mix(g), Mix(b), Unit(alpha));
    }
  }
}
