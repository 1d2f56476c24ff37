using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;

namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Represents an icon that is drawn entirely out of multiple raster image files.
  /// </summary>
  public sealed class PixelIcon : AbstractIcon
  {
    #region Members

    /// <summary>
    /// Creates a new instance of a <see cref="PixelIcon"/>.
    /// </summary>
    /// <param name="bitmapFiles">Full paths to individual raster bitmap files.</param>
    public PixelIcon(params string[] bitmapFiles) : this(FilesToBitmaps(bitmapFiles)) { }

    private readonly int[] _spans;
    private readonly Bitmap[] _images;

    /// <summary>
    /// Initializes a new instance of the <see cref="PixelIcon"/> class.
    /// </summary>
    public PixelIcon(params Bitmap[] bitmaps) : base(IconType.Pixel)
    {
      if (bitmaps is null)
        throw new ArgumentNullException(nameof(bitmaps));
      if (bitmaps.Length == 0)
        throw new ArgumentException("At least a single bitmap is required.");

      foreach (var image in bitmaps)
      {
        if (image is null)
          throw new ArgumentException("Null bitmaps are not allowed.");
      }

      if (bitmaps.Length == 1)
      {
        // With one bitmap there is no ratio or uniqueness check; the single span is the only
        // candidate.
        _spans = new int[]
        {
          ComputeSpan(bitmaps[0].Width, bitmaps[0].Height, 1.0f)
        };

        _images = new Bitmap[]
        {
          bitmaps[0]
        };

        return;
      }

      // Ratios are compared as floats with a small tolerance, so 32x32 and 64x64 match but 32x32
      // and 64x48 do not.
      var ar = bitmaps[0].Width / (float)bitmaps[0].Height;
      for (int i = 1; i < bitmaps.Length; i++)
      {
        var x = bitmaps[i];

        var cr = x.Width / (float)x.Height;
        if (Math.Abs(cr - ar) > 0.0001)
          throw new ArgumentException("All bitmaps must have the same width/height ratio.");
      }

      var hs = new HashSet<int>();
      _spans = new int[bitmaps.Length];
      _images = new Bitmap[bitmaps.Length];

      for (int i = 0; i < bitmaps.Length; i++)
      {
        var x = bitmaps[i];
        int span = ComputeSpan(x.Width, x.Height, 1.0f);

        // Spans are truncated diagonals; two bitmaps whose diagonals round to the same integer are
        // rejected below.
        hs.Add(span);
        _spans[i] = span;
        _images[i] = bitmaps[i];
      }

      if (hs.Count != _spans.Length)
        throw new ArgumentException("All bitmaps must have significantly different diagonal spans.");

      // Sorts spans ascending and reorders the images alongside, which every lookup relies on.
      Array.Sort(_spans, _images);
    }

    /// <summary>
    /// Cache of span to choice; it grows with each new span drawn and is never cleared.
    /// </summary>
    private readonly Dictionary<int, Match> _matches = new Dictionary<int, Match>();

    /// <summary>
    /// Diagonal length scaled then truncated; 24x24 at factor 1 gives 33.
    /// </summary>
    private static int ComputeSpan(int width, int height, float adjustFactor) => (int)(adjustFactor * Math.Sqrt((width * width) + (height * height)));

    private static float SnapFactor(float factor)
    {
      // Factors near one half snap to exactly 0.5 to avoid blurry near-half scaling.
      if (factor >= 0.48 && factor <= 0.52) return 0.5f;

      const double threshold = 0.05;
      // Convert.ToInt32 rounds to nearest, so 1.97 snaps to 2 and 1.93 stays 1.93.
      var fi = Convert.ToInt32(factor);
      var ff = factor - fi;
      if (ff >= -threshold && ff <= +threshold)
        return fi;

      return factor;
    }

    private static Bitmap[] FilesToBitmaps(string[] files)
    {
      var bitmaps = new Bitmap[files.Length];
      for (int i = 0; i < files.Length; i++)
        bitmaps[i] = new Bitmap(files[i]);

      return bitmaps;
    }

    #endregion Members

    #region Properties

    /// <summary>
    /// Number of images contained inside this pixel icon.
    /// </summary>
    public int ImageCount => _images.Length;

    /// <summary>
    /// The smallest bitmap size.
    /// </summary>
    public int SmallestSpan => _spans[0];

    /// <summary>
    /// The largest bitmap size.
    /// </summary>
    public int LargestSpan => _spans.Last();

    /// <summary>
    /// The size of the smallest source bitmap.
    /// </summary>
    public Size SmallestSize
    {
      get
      {
        var i = _images[0];
        return new Size(i.Width, i.Height);
      }
    }

    /// <summary>
    /// The size of the largest source bitmap.
    /// </summary>
    public Size LargestSize
    {
      get
      {
        var i = _images.Last();
        return new Size(i.Width, i.Height);
      }
    }

    /// <summary>
    /// Get the bitmap at a specified index.
    /// </summary>
    public Bitmap this[int index] => _images[index];

    #endregion

    #region Methods

    /// <summary>
    /// Find the index of a bitmap that best matches the specified frame.
    /// </summary>
    /// <param name="frame">Frame to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrSmaller(Rectangle frame) => ExactMatchOrSmaller(frame.Size);

    /// <summary>
    /// Find the index of a bitmap that best matches the specified size.
    /// </summary>
    /// <param name="size">Size to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrSmaller(Size size) => ExactMatchOrSmaller(ComputeSpan(size.Width, size.Height, 1));

    /// <summary>
    /// Find the index of a bitmap that best matches the specified diagonal 
    /// size (also known as span)
    /// </summary>
    /// <param name="span">Span to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrSmaller(int span)
    {
      for (int i = _spans.Length - 1; i >= 0; i--)
      {
        if (_spans[i] <= span)
          return i;
      }
      // If every bitmap is larger than the span, the smallest is returned anyway.
      return 0;
    }

    /// <summary>
    /// Find the index of a bitmap that best matches the specified frame.
    /// </summary>
    /// <param name="frame">Frame to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrLarger(Rectangle frame) => ExactMatchOrLarger(frame.Size);

    /// <summary>
    /// Find the index of a bitmap that best matches the specified size.
    /// </summary>
    /// <param name="size">Size to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrLarger(Size size) => ExactMatchOrLarger(ComputeSpan(size.Width, size.Height, 1));

    /// <summary>
    /// Find the index of a bitmap that best matches the specified diagonal 
    /// size (also known as span)
    /// </summary>
    /// <param name="span">Span to match.</param>
    /// <returns>An index to the relevant bitmap.</returns>
    public int ExactMatchOrLarger(int span)
    {
      for (int i = 0; i < _spans.Length; i++)
      {
        if (_spans[i] >= span)
          return i;
      }
      // If every bitmap is smaller than the span, the largest is returned anyway.
      return _spans.Length - 1;
    }

    /// <summary>
    /// Find the index of a bitmap that best matches the specified size span.
    /// You can multiply the best fitting image by a scale output.
    /// </summary>
    /// <param name="span">Span to match.</param>
    /// <param name="factor">Scale factor to resize the best fitting image with.</param>
    /// <returns>Index of the best bitmap to choose.</returns>
    public int BestMatch(int span, out float factor)
    {
      if (ImageCount == 1)
      {
        // Single images are not cached; the factor is recomputed each call.
        factor = SnapFactor((float)span / _spans[0]);
        return 0;
      }

      if (_matches.TryGetValue(span, out Match m))
      {
        factor = m.Factor;
        return m.Index;
      }

      factor = 1.0f;
      int index;

      if (span <= _spans[0])
      {
        index = 0;
        factor = (float)span / _spans[0];
      }
      else if (span >= _spans.Last())
      {
        index = _spans.Length - 1;
        factor = (float)span / _spans.Last();
      }
      else
      {
        index = -1;

        for (int i = 0; i < _spans.Length; i++)
        {
          if (span == _spans[i])
          {
            index = i;
            factor = 1.0f;
            break;
          }
        }

        if (index < 0)
        {
          for (int i = 0; i < _spans.Length; i++)
          {
            // An image within about 5% of the span is drawn slightly scaled rather than switching
            // bitmaps; the bounds are truncated, so for span 100 the range is 95 to 105.
            if (span >= (int)(_spans[i] * 0.95) && span <= (int)(_spans[i] * 1.05))
            {
              index = i;
              factor = (float)span / _spans[i];
              break;
            }
          }
        }

        if (index < 0)
        {
          // Otherwise the next larger bitmap is scaled down, which looks sharper than scaling a
          // smaller one up.
          for (int i = 1; i < _spans.Length; i++)
          {
            if (span <= _spans[i])
            {
              index = i;
              factor = (float)span / _spans[i];
              break;
            }
          }
        }

        if (index < 0)
          throw new InvalidProgramException("Invalid line in PixelIcon.BestMatch() reached.");
      }

      // The snapped factor is cached, but the factor returned on this first call is unsnapped, so
      // later calls can differ slightly.
      _matches.Add(span, new Match(index, SnapFactor(factor)));
      return index;
    }

    #endregion

    #region Drawing

    /// <inheritdoc/>
    protected override void DrawInternal(IconContext context)
    {
      var f = context.Zoom;
      // Zoom folds into the requested span so a zoomed view chooses a larger bitmap.
      var s = ComputeSpan((int)context.Frame.Width, (int)context.Frame.Height, f);
      var i = BestMatch(s, out f);

      var image = _images[i];
      // The factor now comes from BestMatch and scales the chosen bitmap, centered in the frame.
      var size = f * new SizeF(image.Width, image.Height);
      var frame = RectangleF.FromCenter(context.Frame.Center, size);

      context.Context.Graphics.DrawImage(_images[i], frame);
    }

    #endregion Drawing

    private readonly struct Match
    {
      public readonly int Index;
      public readonly float Factor;
      public Match(int index, float factor)
      {
        Index = index;
        Factor = factor;
      }
    }
  }
}
