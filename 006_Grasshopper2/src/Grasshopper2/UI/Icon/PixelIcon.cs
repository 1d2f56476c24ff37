using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon {
  /// <summary>
  /// Pixel icon that is made up of one or more pixel bitmaps that all have the same width/height
  /// ratio.
  /// </summary>
  [IoId("00000000-c661-40c2-9323-56a2f3d911d3")]
  public sealed class PixelIcon : AbstractIcon, IStorable {
    private readonly Dictionary<int, Match> _matches = new Dictionary<int, Match>();
    private readonly int[] _spans;
    private readonly Bitmap[] _images;

    /// <summary>
    /// Initializes a new pixel icon and loads a set of one or more bitmaps from disk. All the
    /// supplied images will be squared off into an N-star shaped pixel frame.
    /// </summary>
    /// <param name="bitmapFiles">One or more bitmap image files on disk.</param>
    public PixelIcon(params string[] bitmapFiles) : this(
      FilesToBitmaps(bitmapFiles)) {
    }

    /// <summary>
    /// Initializes a new pixel icon from a set of one or more bitmaps. All the supplied images
    /// will be squared off into an N-star shaped pixel frame.
    /// </summary>
    /// <param name="bitmaps">One or more bitmaps.</param>
    public PixelIcon(params Bitmap[] bitmaps) : base(IconType.Pixel) {
      if (bitmaps == null) {
        throw new ArgumentNullException(nameof(bitmaps));
      }

      if (bitmaps.Length == 0) {
        throw new ArgumentException("At least a single bitmap is required.");
      }

      foreach (var bitmap in bitmaps) {
        if (bitmap == null) {
          throw new ArgumentException("Null bitmaps are not allowed.");
        }
      }

      // Early exit for single bitmap pixel icon.
      if (bitmaps.Length == 1) {
        _spans = new int[] {
          ComputeSpan(
            bitmaps[0].Width,
            bitmaps[0].Height,
            1.0f)
        };

        _images = new Bitmap[] {
          bitmaps[0]
        };

        return;
      }

      /* Bitmaps can be big or small, square or rectangular. However, all given bitmaps
       * must have the same width/height ratio. The least we'll check is that the ratio
       * is similar across the board as per the first bitmap. */
      float ratio = (float)bitmaps[0].Width / (float)bitmaps[0].Height;
      for (int i = 1; i < bitmaps.Length; i++) {
        float current = (float)bitmaps[i].Width / (float)bitmaps[i].Height;
        // A tolerance on the width/height ratio allows for rounding, so 24x12 and 49x24 count as
        // the same shape.
        if (Math.Abs(current - ratio) > 0.0001) {
          throw new ArgumentException(
            "All bitmaps must have the same width/height ratio.");
        }
      }

      /*
       * The actual trick to this whole thing is that pixel icons should be assigned a number of
       * 'thresholds' of sizes the icon can be drawn to. Let's say we have four bitmaps for an 
       * icon: 24x24, 48x48, 96x96, 196x196. The corresponding thresholds are then: 24, 48, 96 and
       * 196 pixels. When an icon needs to be drawn at 60 pixels, we select the 96x96 icon and
       * scale it down. It isn't an exact scale but rather an approximate smart scale to make
       * the 60px look more like the 96 pixel icon.
       *
       * One caveat though - it gets a tad complicated to figure out these actual thresholds.
       * Can't just use bitmap width and height by themselves since some icons will be wide, some
       * tall and others exactly square shaped. We have to use a 1.0 adjusted diagonal size of
       * each bitmap instead and the thresholds become these diagonal sizes-span between 0-degree
       * rotated rectangular size and the same size rectangle rotated by 45-degrees. It's then a
       * helpful property (at least in our case) that the 'diagonal size' can only get larger
       * both in relative and in absolute terms. Hence, the following routine ensures that all
       * spans are different.
       */
      var spans = new HashSet<int>();
      _spans = new int[bitmaps.Length];
      _images = new Bitmap[bitmaps.Length];

      for (int i = 0; i < bitmaps.Length; i++) {
        int span = ComputeSpan(
          bitmaps[i].Width,
          bitmaps[i].Height,
          1.0f);
        spans.Add(span);
        _spans[i] = span;
        _images[i] = bitmaps[i];
      }

      // Two bitmaps whose truncated diagonals are equal would be ambiguous to BestMatch, so they
      // are rejected.
      if (spans.Count != _spans.Length) {
        throw new ArgumentException(
          "All bitmaps must have significantly different diagonal spans.");
      }

      // Sorts the spans in ascending order and moves the images with them; every lookup relies on
      // _spans[0] being the smallest and the last one being the largest.
      Array.Sort(_spans, _images);
    }

    private static int ComputeSpan(int width, int height, float adjustFactor) {
      // Truncated diagonal: 24x24 gives 33 and 48x48 gives 67. The int multiply overflows only for
      // sides above roughly 32767.
      return (int)(adjustFactor *
        Math.Sqrt((double)(width * width + height * height)));
    }

    /// <summary>
    /// Snaps a scaling <paramref name="factor"/> into a pre-specified range. For example minor
    /// differences to 0.5 or whole scales are merged into a single factor for efficiency.
    /// </summary>
    /// <param name="factor">The factor that may or may not be snapped.</param>
    private static float SnapFactor(float factor) {
      if (factor >= 0.48 && factor <= 0.52) {
        return 0.5f;
      }

      // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and the dot can be negative; that
      // is why the window is two-sided.
      int whole = Convert.ToInt32(factor);
      float dot = factor - whole;

      // Factors within 0.05 of a whole number snap to it, so 1.97 becomes 2 and 0.96 becomes 1.
      if (dot >= -0.05 && dot <= 0.05) {
        return whole;
      }

      return factor;
    }

    private static Bitmap[] FilesToBitmaps(string[] files) {
      var rc = new Bitmap[files.Length];
      for (int i = 0; i < files.Length; i++) {
        rc[i] = new Bitmap(files[i]);
      }
      return rc;
    }

    /// <summary>
    /// Deserializes a pixel icon from an IO Reader.
    /// </summary>
    /// <param name="reader">Reader to deserialize from.</param>
    public PixelIcon(IReader reader) : base(IconType.Pixel) {
      // The stored spans are taken as written and are not recomputed or re-sorted, so they depend
      // on Store having written the sorted arrays.
      int count = reader.Integer32("Count");
      _images = new Bitmap[count];
      _spans = new int[count];

      for (int i = 0; i < count; i++) {
        _images[i] = reader.EtoBitmap(new Name("Img", i));
        _spans[i] = reader.Integer32(new Name("Span", i));
      }
    }

    /// <summary>
    /// Serializes this pixel icon into an IO Writer.
    /// </summary>
    /// <param name="writer">Writer to serialize into.</param>
    public void Store(IWriter writer) {
      writer.Integer32("Count", _images.Length);

      for (int i = 0; i < _images.Length; i++) {
        writer.EtoBitmap(new Name("Img", i), _images[i]);
        // Spans are written by index next to their images, keeping the sorted pairing that the
        // reader restores.
        writer.Integer32(new Name("Span", i), _spans[i]);
      }
    }
    
    #region public properties and methods

    /// <summary>
    /// Gets the total number of underlying bitmaps.
    /// </summary>
    public int ImageCount => _images.Length;

    /// <summary>
    /// Gets the diagonal pixel span of the smallest icon.
    /// This is exclusive with 45-degree rotation.
    /// </summary>
    public int SmallestSpan => _spans[0];

    /// <summary>
    /// Gets the diagonal pixel span of the largest icon.
    /// This is exclusive with 45-degree rotation.
    /// </summary>
    public int LargestSpan => _spans.Last();

    /// <summary>
    /// Gets the width/height pair of the smallest icon.
    /// </summary>
    public Size SmallestSize {
      get {
        var bmp = _images[0];
        return new Size(bmp.Width, bmp.Height);
      }
    }

    /// <summary>
    /// Gets the width/height pair of the largest icon.
    /// </summary>
    public Size LargestSize {
      get {
        var bmp = _images.Last();
        return new Size(bmp.Width, bmp.Height);
      }
    }

    /// <summary>
    /// Gets a bitmap at specified index.
    /// </summary>
    /// <param name="index">Index.</param>
    public Bitmap this[int index] => _images[index];

    /// <summary>
    /// Gets the index of the largest pixel bitmap whose span snugly fits inside the given
    /// <paramref name="frame"/>.
    /// </summary>
    /// <param name="frame">The bound rectangle.</param>
    public int ExactMatchOrSmaller(Rectangle frame) {
      return ExactMatchOrSmaller(frame.Size);
    }

    /// <summary>
    /// Gets the index of the largest pixel bitmap whose span snugly fits inside the given
    /// <paramref name="size"/>.
    /// </summary>
    /// <param name="size">The container size.</param>
    public int ExactMatchOrSmaller(Size size) {
      return ExactMatchOrSmaller(
        ComputeSpan(size.Width, size.Height, 1.0f));
    }

    /// <summary>
    /// Gets the index of the largest pixel bitmap whose <paramref name="span"/> snugly fits
    /// within a container size.
    /// </summary>
    /// <param name="span">The bounding diagonal span of a potential container size.</param>
    public int ExactMatchOrSmaller(int span) {
      for (int i = _spans.Length - 1; i >= 0; i--) {
        if (_spans[i] <= span) {
          return i;
        }
      }
      // A span smaller than every bitmap still returns the smallest one, index 0, rather than
      // failing.
      return 0;
    }

    /// <summary>
    /// Finds index of the first pixel bitmap whose span tightly encompasses a
    /// container <paramref name="frame"/>.
    /// </summary>
    /// <param name="frame">The bounding rectangle.</param>
    public int ExactMatchOrLarger(Rectangle frame) {
      return ExactMatchOrLarger(frame.Size);
    }

    /// <summary>
    /// Finds index of the first pixel bitmap whose span tightly encompasses a
    /// <paramref name="size"/>.
    /// </summary>
    /// <param name="size">The container size.</param>
    public int ExactMatchOrLarger(Size size) {
      return ExactMatchOrLarger(
        ComputeSpan(size.Width, size.Height, 1.0f));
    }

    /// <summary>
    /// Finds index of the first pixel bitmap whose span tightly encompasses a container
    /// <paramref name="span"/>.
    /// </summary>
    /// <param name="span">The container diagonal span.</param>
    public int ExactMatchOrLarger(int span) {
      for (int i = 0; i < _spans.Length; i++) {
        if (_spans[i] >= span) {
          return i;
        }
      }
      // A span larger than every bitmap returns the largest one.
      return _spans.Length - 1;
    }

    private readonly struct Match {
      public readonly int Index;
      public readonly float Factor;

      public Match(int index, float factor) {
        Index = index;
        Factor = factor;
      }
    }

    /// <summary>
    /// Finds a pixel bitmap index at a smallest pixel distance away from the specified
    /// <paramref name="span"/> value, and identifies the required scaling factor.
    /// </summary>
    /// <param name="span">The desired target span of the icon.</param>
    /// <param name="factor">Required scaling factor to match the <paramref name="span"/>.</param>
    public int BestMatch(int span, out float factor) {
      // Early exit for single match icons.
      if (ImageCount == 1) {
        factor = SnapFactor((float)span / (float)_spans[0]);
        return 0;
      }

      // Results are cached per span; the dictionary is not locked, so concurrent draws must not
      // share the instance.
      if (_matches.TryGetValue(span, out var match)) {
        factor = match.Factor;
        return match.Index;
      }

      factor = 1.0f;

      int index;

      /***********************************************************
       * 1. Special condition :: If tiny. ************************
       ***********************************************************/

      if (span <= _spans[0]) {
        index = 0;
        // Below the smallest span the bitmap is scaled down, for example span 20 against 33 gives
        // a factor of about 0.61.
        factor = (float)span / (float)_spans[0];
      } else if (span >= _spans.Last()) {
        /***********************************************************
         * 2. Special condition :: If huge. ************************
         ***********************************************************/
        index = _spans.Length - 1;
        // Above the largest span the biggest bitmap is scaled up.
        factor = (float)span / (float)_spans.Last();
      } else {
        // We have a proper bitmap to num bitmaps circumstance.
        index = -1;

        /***********************************************************
         * 3. First priority :: Perfect pixel size only! ***********
         ***********************************************************/

        for (int i = 0; i < _spans.Length; i++) {
          if (span == _spans[i]) {
            index = i;
            factor = 1.0f;
            break;
          }
        }

        /***********************************************************
         * 4. Second priority :: At tiny disparity only! ***********
         ***********************************************************/

        if (index < 0) {
          for (int i = 0; i < _spans.Length; i++) {
            // A ±5% window lets a bitmap that is nearly the right size win over a larger one; the
            // bounds are truncated, so span 33 accepts 31 to 34.
            if (span >= (int)(_spans[i] * 0.95) &&
                span <= (int)(_spans[i] * 1.05)) {
              index = i;
              factor = (float)span / (float)_spans[i];
              break;
            }
          }
        }

        /***********************************************************
         * 5. Third priority :: At ANY other size!!! ***************
         ***********************************************************/

        if (index < 0) {
          // Starting at 1 is enough because spans at or below _spans[0] were handled above; this
          // picks the next larger bitmap and scales it down.
          for (int i = 1; i < _spans.Length; i++) {
            if (span <= _spans[i]) {
              index = i;
              factor = (float)span / (float)_spans[i];
              break;
            }
          }
        }

        if (index < 0) {
          // Unreachable while the spans are sorted, since span lies strictly between the first and
          // last spans.
          throw new InvalidProgramException("Invalid line in PixelIcon.BestMatch() reached.");
        }
      }

      // Only the snapped factor is cached, while the first call returns the unsnapped factor
      // through out; the index is the same either way.
      _matches.Add(span, new Match(index, SnapFactor(factor)));
      return index;
    }
    #endregion

    #region AbstractIcon overrides

    protected override void DrawInternal(IconContext context) {
      float zoom = context.Zoom;

      // This is never going to be visible. So skip drawing.
      if (zoom < 0.000001) {
        return;
      }

      // The frame is in canvas units; scaling by zoom turns it into a screen-pixel span, so the
      // chosen bitmap matches the pixels on screen.
      int span = ComputeSpan(
        (int)context.Frame.Width,
        (int)context.Frame.Height,
        context.Zoom);

      int index = BestMatch(span, out float _);
      var bitmap = _images[index];
      // The bitmap keeps its own aspect ratio inside the frame.
      var bounds = context.Frame.ToInnerRectangle(
        new SizeF(bitmap.Width, bitmap.Height));
      var graphics = context.Context.Graphics;
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
        var old = graphics.ImageInterpolation;
        graphics.SaveTransform();

        try {
          graphics.ImageInterpolation = ImageInterpolation.High;
          // Undoing the zoom and multiplying the rectangle by zoom draws in device pixels, so the
          // bitmap keeps its size on screen.
          float adjust = 1.0f / zoom;
          graphics.ScaleTransform(adjust, adjust);

          var rectangle = new RectangleF(
            bounds.X * zoom,
            bounds.Y * zoom + 1.0f,
            bounds.Width * zoom,
            bounds.Height * zoom);

          graphics.DrawImage(bitmap, rectangle);
        } finally {
          graphics.RestoreTransform();
          graphics.ImageInterpolation = old;
        }
      } else {
        var rectangle = new RectangleF(
          bounds.X,
          bounds.Y + 1.0f,
          bounds.Width,
          bounds.Height);
        graphics.DrawImage(bitmap, rectangle);
      }
    }

    #endregion
  }
}
