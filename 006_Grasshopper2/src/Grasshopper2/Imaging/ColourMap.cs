/*
 * Holds an image either as four per-pixel channel grids of doubles or as a single colour when
 * every pixel is the same, and builds new images from bitmaps, colour arrays, shaders or other
 * maps. Constructors collapse all-constant channels into the single-colour form, and nearly every
 * operation checks IsConstant first so that form stays cheap; when IsConstant is true the channel
 * maps are not set. Per-pixel work is split by column: each private ParallelProcess subclass
 * handles one x index per Process call and writes into its own output buffer, which is then
 * wrapped in a new map. Maps are not changed in place; operators and transforms return new
 * instances, and only the cached opacity counts are filled in after construction.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.Clustering;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Provides a colour-based image map.
  /// </summary>
  public sealed class ColourMap
  {
    /// <summary>
    /// Cache for OpaqueCount, where -1 means not yet computed. The cache stays valid because
    /// channel data cannot change after construction.
    /// </summary>
    private long _opaqueCount = -1;
    /// <summary>
    /// Cache for TransparentCount, where -1 means not yet computed, kept on the same terms as the
    /// opaque count.
    /// </summary>
    private long _transparentCount = -1;

    /// <summary>
    /// Initialises a new constant-colour image.
    /// </summary>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <param name="constant">Constant colour to be used in the image.</param>
    public ColourMap(int width, int height, Color constant)
    {
      // A constant map keeps no pixel data, so only the dimensions are checked, and R, G, B and A
      // stay null for this instance.
      if (width <= 0)
        throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0)
        throw new ArgumentException("Height may not be zero or negative.");

      Width = width;
      Height = height;
      Constant = constant;
      IsConstant = true;
    }

    /// <summary>
    /// Initialises a new custom array-to-image.
    /// </summary>
    /// <param name="colourArray">Colour array.</param>
    public ColourMap(Color[][] colourArray)
    {
      // The array is indexed [x][y]: the outer length is the width and each inner array is one
      // column, so the first column sets the height that every other column must match.
      if (colourArray == null)
        throw new ArgumentNullException("colourArray");
      if (colourArray.Length == 0)
        throw new ArgumentException("Colour array must contain at least a single column.");
      if (colourArray[0].Length == 0)
        throw new ArgumentException("Colour array must contain at least a single row.");

      Width = colourArray.Length;
      Height = colourArray[0].Length;

      // The loop starts at 1 because column 0 already defined Height. A column of a different
      // length throws here instead of leaving cells unread.
      for (int i = 1; i < Width; i++)
        if (colourArray[i].Length != Height)
          throw new ArgumentException("All columns in the column array must have the same height.");

      // Alpha starts at 1.0, but every cell is overwritten by the loop below, so each colour's own
      // alpha wins.
      double[][] rr = ArrayEx.Create(0.0, Width, Height);
      double[][] gg = ArrayEx.Create(0.0, Width, Height);
      double[][] bb = ArrayEx.Create(0.0, Width, Height);
      double[][] aa = ArrayEx.Create(1.0, Width, Height);

      for (int x = 0; x < Width; x++)
      {
        for (int y = 0; y < Height; y++)
        {
          // Eto colour components are floats and are stored widened to double; for example, a
          // colour with R = 0.5f stores 0.5 in rr[x][y].
          Color c = colourArray[x][y];
          rr[x][y] = c.R;
          gg[x][y] = c.G;
          bb[x][y] = c.B;
          aa[x][y] = c.A;
        }
      }

      // This path never checks for uniform channels, so even a single-colour array produces a
      // non-constant map with four full grids.
      R = new NumberMap(rr);
      G = new NumberMap(gg);
      B = new NumberMap(bb);
      A = new NumberMap(aa);
    }

    /// <summary>
    /// With this three-channel overload, the null alpha makes the main constructor supply a fully
    /// opaque constant channel.
    /// </summary>
    public ColourMap(NumberMap red, NumberMap green, NumberMap blue) : this(red, green, blue, null)
    {
    }

    /// <summary>
    /// Initialises a new separate-channel map-to-image.
    /// </summary>
    public ColourMap(NumberMap red, NumberMap green, NumberMap blue, NumberMap alpha)
    {
      if (red == null)
        throw new ArgumentNullException("red");
      if (blue == null)
        throw new ArgumentNullException("blue");
      if (green == null)
        throw new ArgumentNullException("green");

      // A missing alpha becomes a constant 1.0 map sized from red, so a three-channel map is fully
      // opaque.
      if (alpha == null)
        alpha = new NumberMap(red.Width, red.Height, 1.0);

      // Must have same width and height.
      Width = red.Width;
      Height = red.Height;

      // Width and Height come from red, and the remaining maps are checked against it here, so
      // callers must pass equally sized maps.
      red.ThrowOnSizeDiscrepancy(blue, green, alpha);

      // Simplify alpha.
      double d;
      // A varying alpha whose values are all equal, such as a bitmap where every pixel has alpha
      // 1.0, is replaced by a constant map so the all-constant shortcut below can still apply.
      // Only alpha is simplified this way; the colour channels must already be constant maps.
      if (!alpha.IsConstant && alpha.AllEqualTo(out d))
        alpha = new NumberMap(alpha.Width, alpha.Height, d);

      // Optimise memory.
      if (red.IsConstant &&
          green.IsConstant &&
          blue.IsConstant &&
          alpha.IsConstant)
      {
        // All four channels are uniform, so one Color replaces four grids. The doubles are
        // narrowed to float, and the NumberMaps are dropped, leaving R, G, B and A null.
        Constant = new Color((float)red.Constant,
                             (float)green.Constant,
                             (float)blue.Constant,
                             (float)alpha.Constant);
        IsConstant = true;
      }
      else
      {
        // The given NumberMap instances are kept by reference rather than copied.
        R = red;
        B = blue;
        G = green;
        A = alpha;
        IsConstant = false;
      }
    }

    /// <summary>Converts a bitmap into an array of colors.</summary>
    /// <param name="image">Source image.</param>
    /// <returns>Image array.</returns>
    public static ColourMap CreateFromImage(Image image)
    {
      // A Bitmap is read directly. Any other Image is first drawn at full size onto a new 32-bit
      // RGBA bitmap so its pixels can be locked and read.
      if (image is Bitmap original_bitmap)
        return CreateFromBitmap(original_bitmap);

      Bitmap new_bitmap = new Bitmap(image.Width, image.Height, global::Eto.Drawing.PixelFormat.Format32bppRgba);

      using (Graphics graphics = new Graphics(new_bitmap))
      {
        graphics.Clear();
        graphics.DrawImage(image, 0, 0, new_bitmap.Width, new_bitmap.Height);
      }

      return CreateFromBitmap(new_bitmap);
    }

    /// <summary>Converts a bitmap into an array of colors.</summary>
    /// <param name="bitmap">Source image.</param>
    /// <returns>Image array.</returns>
    public static ColourMap CreateFromBitmap(Bitmap bitmap)
    {
      // The using block releases the lock after all pixels are read, including when harvesting
      // throws.
      using (BitmapData data = bitmap.Lock())
        return CreateFromBitmap(data);
    }

    /// <summary>Converts a bitmap into an array of colors.</summary>
    /// <param name="data">Source data handler.</param>
    /// <returns>Image array.</returns>
    public static ColourMap CreateFromBitmap(BitmapData data)
    {
      // The arrays are sized from the locked image and indexed [x][y], matching the column layout
      // used by NumberMap.Map elsewhere in this class.
      int width = data.Image.Width;
      int height = data.Image.Height;

      double[][] red = ArrayEx.Create(0.0, width, height);
      double[][] blue = ArrayEx.Create(0.0, width, height);
      double[][] green = ArrayEx.Create(0.0, width, height);
      double[][] alpha = null;

      // Only data with 4 bytes per pixel gets an alpha grid. For other formats alpha stays null,
      // the harvester skips it, and a constant 1.0 alpha is used below.
      if (data.BytesPerPixel == 4)
        alpha = ArrayEx.Create(0.0, width, height);

      ParallelColourHarvester process = new ParallelColourHarvester(data, red, green, blue, alpha);
      // Each Process call fills one column, so the parallel work writes to separate inner arrays.
      process.Perform(0.ArrayTo(width));

      NumberMap r = new NumberMap(red);
      NumberMap g = new NumberMap(green);
      NumberMap b = new NumberMap(blue);
      NumberMap a = new NumberMap(width, height, 1.0);
      if (alpha != null)
        a = new NumberMap(alpha);

      // This goes through the channel constructor, so an alpha grid whose values are all equal is
      // collapsed to a constant map.
      return new ColourMap(r, g, b, a);
    }

    /// <summary>
    /// Creates an image from a per-pixel shader.
    /// </summary>
    /// <param name="width">Image width.</param>
    /// <param name="height">Image height.</param>
    /// <param name="shader">Pixel shader.</param>
    /// <returns>New image from shader results.</returns>
    public static ColourMap CreateFromDelegate(int width, int height, ColourMapShader shader)
    {
      // The dimensions and the shader are checked before the buffer below is allocated at full
      // size.
      if (width <= 0)
        throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0)
        throw new ArgumentException("Height may not be zero or negative.");
      if (shader == null)
        throw new ArgumentNullException("shader");

      // ParallelShader replaces every cell with the shader's result, so the fill colour only sets
      // the buffer's initial state.
      Color[][] buffer = ArrayEx.Create(Colors.DeepPink, width, height);
      ParallelShader process = new ParallelShader(buffer, shader);
      process.Perform(0.ArrayTo(width));

      // The colour-array constructor copies the results into four channel grids, so the buffer
      // itself is not kept.
      return new ColourMap(buffer);
    }

    /// <summary>Performs a positive operation on a value.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator +(ColourMap map)
    {
      // Unary plus returns the same instance; no copy is made.
      return map;
    }

    /// <summary>Inverts a value.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator -(ColourMap map)
    {
      // Negation leaves alpha alone on the grid path: it computes 1 - channel for R, G and B and
      // reuses A, so red 0.2 becomes 0.8. The constant path uses Color.Invert(false) instead.
      if (map.IsConstant)
        return new ColourMap(map.Width, map.Height, map.Constant.Invert(false));

      return new ColourMap(1.0 - map.R, 1.0 - map.G, 1.0 - map.B, map.A);
    }

    /// <summary>Adds two values together.</summary>
    /// <param name="value">Value to operate on.</param>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator +(Color value, ColourMap map)
    {
      // Addition with a colour is commutative, so this overload defers to the map-first one.
      return map + value;
    }

    /// <summary>Adds two values together.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <param name="value">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator +(ColourMap map, Color value)
    {
      // Only R, G and B are offset, and alpha keeps the map's own value in both branches. For
      // example, adding (0.1, 0.2, 0.3, 0.0) to a pixel (0.5, 0.5, 0.5, 1.0) gives (0.6, 0.7, 0.8,
      // 1.0).
      if (map.IsConstant)
      {
        Color c = map.Constant;
        c = new Color(c.R + value.R, c.G + value.G, c.B + value.B, c.A);
        return new ColourMap(map.Width, map.Height, c);
      }

      // Each colour channel is offset through NumberMap's scalar addition, and the alpha grid is
      // passed on unchanged.
      return new ColourMap(map.R + value.R, map.G + value.G, map.B + value.B, map.A);
    }

    /// <summary>Subtracts one value from another.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <param name="value">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator -(ColourMap map, Color value)
    {
      // The colour is subtracted from each pixel per colour channel, and alpha remains the map's.
      if (map.IsConstant)
      {
        Color c = map.Constant;
        c = new Color(c.R - value.R, c.G - value.G, c.B - value.B, c.A);
        return new ColourMap(map.Width, map.Height, c);
      }

      return new ColourMap(map.R - value.R, map.G - value.G, map.B - value.B, map.A);
    }

    /// <summary>Subtracts one value from another.</summary>
    /// <param name="value">Value to operate on.</param>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator -(Color value, ColourMap map)
    {
      // The operands are reversed here, so the result is value minus pixel. White minus a pixel
      // with red 0.3 gives red 0.7, still with the map's alpha rather than value's.
      if (map.IsConstant)
      {
        Color c = map.Constant;
        c = new Color(value.R - c.R, value.G - c.G, value.B - c.B, c.A);
        return new ColourMap(map.Width, map.Height, c);
      }

      return new ColourMap(value.R - map.R, value.G - map.G, value.B - map.B, map.A);
    }

    /// <summary>Multiplies two values together.</summary>
    /// <param name="factor">Value to operate on.</param>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator *(float factor, ColourMap map)
    {
      // This overload defers to the map-first one.
      return map * factor;
    }

    /// <summary>Multiplies two values together.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <param name="factor">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator *(ColourMap map, float factor)
    {
      // Only the colour channels are scaled: a factor of 0.5 halves R, G and B and leaves alpha,
      // so transparency is unaffected.
      if (map.IsConstant)
      {
        Color c = map.Constant;
        c = new Color(c.R * factor, c.G * factor, c.B * factor, c.A);
        return new ColourMap(map.Width, map.Height, c);
      }

      return new ColourMap(map.R * factor, map.G * factor, map.B * factor, map.A);
    }

    /// <summary>Multiplies two values together.</summary>
    /// <param name="colour">Value to operate on.</param>
    /// <param name="map">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator *(Color colour, ColourMap map)
    {
      return map * colour;
    }

    /// <summary>Multiplies two values together.</summary>
    /// <param name="map">Value to operate on.</param>
    /// <param name="colour">Value to operate on.</param>
    /// <returns>Resulting number.</returns>
    public static ColourMap operator *(ColourMap map, Color colour)
    {
      // This is a channel-wise product, so multiplying a pixel (1.0, 0.5, 0.2) by colour (0.5,
      // 0.5, 1.0) gives (0.5, 0.25, 0.2). The colour's alpha is ignored.
      if (map.IsConstant)
      {
        Color c = map.Constant;
        c = new Color(c.R * colour.R, c.G * colour.G, c.B * colour.B, c.A);
        return new ColourMap(map.Width, map.Height, c);
      }

      return new ColourMap(map.R * colour.R, map.G * colour.G, map.B * colour.B, map.A);
    }

    /// <summary>Adds two maps together.</summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    /// <returns>Merged map.</returns>
    public static ColourMap operator +(ColourMap a, ColourMap b)
    {
      // Map-to-map operators need identical dimensions and throw otherwise; no resampling is done.
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      // The four cases avoid allocating grids where possible: two constants combine into one
      // colour, one constant defers to the colour overloads, and only two varying maps add grids.
      // Alpha comes from a in every branch except the a-constant one, where the colour overload
      // keeps b's alpha.
      if (a.IsConstant && b.IsConstant)
      {
        Color c = new Color(a.Constant.R + b.Constant.R,
                            a.Constant.G + b.Constant.G,
                            a.Constant.B + b.Constant.B,
                            a.Constant.A);
        return new ColourMap(a.Width, a.Height, c);
      }
      else if (a.IsConstant)
      {
        return a.Constant + b;
      }
      else if (b.IsConstant)
      {
        return a + b.Constant;
      }
      else
      {
        // Both alpha grids exist here, but only a's is kept.
        return new ColourMap(a.R + b.R, a.G + b.G, a.B + b.B, a.A);
      }
    }

    /// <summary>Subtracts one map from another.</summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    /// <returns>Merged map.</returns>
    public static ColourMap operator -(ColourMap a, ColourMap b)
    {
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      // This uses the same case split as addition. When a is constant, the result is a's colour
      // minus each pixel of b, with b's alpha; otherwise alpha comes from a.
      if (a.IsConstant && b.IsConstant)
      {
        Color c = new Color(a.Constant.R - b.Constant.R,
                            a.Constant.G - b.Constant.G,
                            a.Constant.B - b.Constant.B,
                            a.Constant.A);
        return new ColourMap(a.Width, a.Height, c);
      }
      else if (a.IsConstant)
      {
        return a.Constant - b;
      }
      else if (b.IsConstant)
      {
        return a - b.Constant;
      }
      else
      {
        return new ColourMap(a.R - b.R, a.G - b.G, a.B - b.B, a.A);
      }
    }

    /// <summary>Multiplies two maps together.</summary>
    /// <param name="a">First map.</param>
    /// <param name="b">Second map.</param>
    /// <returns>Merged map.</returns>
    public static ColourMap operator *(ColourMap a, ColourMap b)
    {
      // The dimension rule and case split are the same as for the other map operators.
      if (a.Width != b.Width)
        throw new ArgumentException("a and b must have the same width.");
      if (a.Height != b.Height)
        throw new ArgumentException("a and b must have the same height.");

      if (a.IsConstant && b.IsConstant)
      {
        Color c = new Color(a.Constant.R * b.Constant.R,
                            a.Constant.G * b.Constant.G,
                            a.Constant.B * b.Constant.B,
                            a.Constant.A);
        return new ColourMap(a.Width, a.Height, c);
      }
      else if (a.IsConstant)
      {
        // This routes through the map-times-colour overload, so alpha comes from b on this branch
        // only.
        return a.Constant * b;
      }
      else if (b.IsConstant)
      {
        return a * b.Constant;
      }
      else
      {
        return new ColourMap(a.R * b.R, a.G * b.G, a.B * b.B, a.A);
      }
    }

    /// <summary>Inverts a bitmap.</summary>
    /// <param name="map">Map to operate on.</param>
    /// <param name="maintainLuminance">If true, luminance is maintained.</param>
    /// <returns>New image with inverted colours.</returns>
    public static ColourMap Invert(ColourMap map, bool maintainLuminance)
    {
      // A constant map inverts its one colour. Otherwise every pixel is inverted column by column
      // into a fresh buffer, which the colour-array constructor then wraps.
      if (map.IsConstant)
        return new ColourMap(map.Width, map.Height, map.Constant.Invert(maintainLuminance));

      ParallelInverter process = new ParallelInverter(map, maintainLuminance);
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>Gammas a map.</summary>
    /// <param name="map">Map to operate on.</param>
    /// <returns>New image with gamma modified colours.</returns>
    public static ColourMap Gamma(ColourMap map)
    {
      // Both paths apply the same fixed 2.2 exponent through Color.Gamma, so constant and
      // per-pixel results agree.
      if (map.IsConstant)
        return new ColourMap(map.Width, map.Height, map.Constant.Gamma(2.2f));

      ParallelGamma process = new ParallelGamma(map);
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>Un-gammas a map.</summary>
    /// <param name="map">Map to operate on.</param>
    /// <returns>New image with un-gamma modified colours.</returns>
    public static ColourMap Ungamma(ColourMap map)
    {
      // This is the counterpart of Gamma and uses the same 2.2 exponent through Color.Ungamma.
      if (map.IsConstant)
        return new ColourMap(map.Width, map.Height, map.Constant.Ungamma(2.2f));

      ParallelUngamma process = new ParallelUngamma(map);
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>
    /// Clips all channels of a map to the 0.0 to 1.0 range.
    /// </summary>
    /// <param name="map">Map to operate on.</param>
    /// <returns>New image with clipped colours.</returns>
    public static ColourMap Clip(ColourMap map)
    {
      // Unlike the arithmetic operators, Clip treats alpha as well, so an A outside 0 to 1 is
      // clipped too.
      if (map.IsConstant)
      {
        Color d = map.Constant;
        d = new Color(d.R.Clip(0f, 1f), d.G.Clip(0f, 1f), d.B.Clip(0f, 1f), d.A.Clip(0f, 1f));
        return new ColourMap(map.Width, map.Height, d);
      }

      // Each channel is clipped separately, and the constructor collapses the result if all four
      // come back constant.
      NumberMap r = map.R.Clip(0.0, 1.0);
      NumberMap g = map.G.Clip(0.0, 1.0);
      NumberMap b = map.B.Clip(0.0, 1.0);
      NumberMap a = map.A.Clip(0.0, 1.0);
      return new ColourMap(r, g, b, a);
    }

    /// <summary>Tabulates colours on a map to the values specified in a table.</summary>
    /// <param name="map">Map to operate on.</param>
    /// <param name="table">Collection of tabulated values.</param>
    /// <returns>New image with tabulated colours.</returns>
    public static ColourMap Tabulate(ColourMap map, IEnumerable<Color> table)
    {
      if (table == null)
        throw new ArgumentNullException("table");

      // The sequence is materialised once so the array overload can check its length and index its
      // entries.
      Color[] t = table.ToArray();
      return Tabulate(map, t);
    }

    /// <summary>Tabulates colours on a map to the values specified in a table.</summary>
    /// <param name="map">Map to operate on.</param>
    /// <param name="table">Colours to tabulate.</param>
    /// <returns>New image with tabulated colours.</returns>
    public static ColourMap Tabulate(ColourMap map, params Color[] table)
    {
      if (table == null)
        throw new ArgumentNullException("table");
      if (table.Length == 0)
        throw new ArgumentException("Table must contain at least one value.");
      // A single-entry table needs no search. Every pixel maps to that entry, so a constant map is
      // returned without reading the source pixels.
      if (table.Length == 1)
        return new ColourMap(map.Width, map.Height, table[0]);

      // Each table colour becomes a 4-dimensional point (R, G, B, A) through Project, and a
      // kd-tree over those points answers the per-pixel lookups.
      SampleSet<Color> set = new SampleSet<Color>(4, Project, table);
      KdTree tree = set.ComputeKdTree();

      if (map.IsConstant)
      {
        // A constant map needs only one lookup, and the index from the tree selects the colour
        // from the sample set.
        int index = tree.Find(Project(map.Constant), 0, double.MaxValue, null);
        return new ColourMap(map.Width, map.Height, set[index]);
      }

      ParallelTabulator process = new ParallelTabulator(map, set, tree);
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>
    /// Alpha is part of the point, so two colours with equal RGB but different opacity are
    /// different points in the tabulation search.
    /// </summary>
    private static PointN Project(Color item)
    {
      return new PointN(item.R, item.G, item.B, item.A);
    }

    /// <summary>
    /// Sets the specified channel of a colour map to a specified value.
    /// </summary>
    /// <param name="map">Map to operate on.</param>
    /// <param name="newValue">Value to set to.</param>
    /// <param name="channel">Channel to operate on.</param>
    /// <returns>A new colour map.</returns>
    public static ColourMap SetChannel(ColourMap map, float newValue, Channel channel)
    {
      // A constant map is expanded into per-channel constant NumberMaps so that any channel can be
      // swapped by the same constructor calls. The four-channel constructor collapses the result
      // back to a constant map when all four stay constant.
      NumberMap r = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.R) : map.R;
      NumberMap g = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.G) : map.G;
      NumberMap b = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.B) : map.B;
      NumberMap a = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.A) : map.A;

      // This is the replacement value as a constant channel, used only by the red, green, blue and
      // alpha cases.
      NumberMap
        v = new NumberMap(map.Width, map.Height, newValue);

      switch (channel)
      {
        case Channel.Red:
          return new ColourMap(v, g, b, a);

        case Channel.Green:
          return new ColourMap(r, v, b, a);

        case Channel.Blue:
          return new ColourMap(r, g, v, a);

        case Channel.Alpha:
          return new ColourMap(r, g, b, v);

        default:
          // Hue, saturation and the luminance variants cannot be set by swapping one grid, so they
          // are computed per pixel.
          return SetLumMap(map, channel, newValue);
      }
    }

    private static ColourMap SetLumMap(ColourMap map, Channel channel, float newValue)
    {
      ParallelColourProcess process;

      switch (channel)
      {
        // Each pixel is converted to HSL, its hue is replaced, and the result is converted back.
        case Channel.Hue:
          process = new ParallelSetHue(map, newValue);
          break;

        case Channel.Saturation:
          process = new ParallelSetSat(map, newValue);
          break;

        case Channel.AverageLuminance:
        case Channel.DesaturateLuminance:
        case Channel.YCbCrPhotometric:
        case Channel.HdtvPhotometric:
        case Channel.YCbCrGammaAdjusted:
        case Channel.HdtvGammaAdjusted:
        case Channel.YCbCrPerceived:
        case Channel.HdtvPerceived:
          // The cast requires these Channel members to have the same numeric values as the
          // matching LuminanceMetric members; renumbering either enum changes which metric is
          // used.
          process = new ParallelSetLum(map, (LuminanceMetric)channel, newValue);
          break;

        default:
          // This is reached for channel values handled neither by this switch nor by the RGBA
          // cases in SetChannel.
          throw new ArgumentOutOfRangeException("Unrecognised bitmap channel: " + channel.ToString());
      }

      // The base constructor has already flattened map to a colour array, so this pass only fills
      // the output buffer.
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>
    /// Creates a new image based on a colour modification function.
    /// </summary>
    /// <param name="map">Map</param>
    /// <param name="modificationDelegate">Delegate to modify colours.</param>
    /// <returns>A new colour map.</returns>
    public static ColourMap Modify(ColourMap map, Func<Color, Color> modificationDelegate)
    {
      if (modificationDelegate == null)
        throw new ArgumentNullException("modificationDelegate");

      // A constant map calls the delegate once and stays constant. Otherwise the delegate is
      // called once per pixel across the columns, so one whose output depends only on its input
      // colour gives the same result either way.
      if (map.IsConstant)
        return new ColourMap(map.Width, map.Height, modificationDelegate(map.Constant));

      ParallelModifier process = new ParallelModifier(map, modificationDelegate);
      process.Perform(0.ArrayTo(map.Width));

      return new ColourMap(process.ModifiedColourArray);
    }

    /// <summary>Gets the colour at a given coordinate.</summary>
    /// <param name="x">X coordinate.</param>
    /// <param name="y">Y coordinate.</param>
    /// <returns>Colour at that position.</returns>
    public Color this[int x, int y]
    {
      get
      {
        // A constant map returns its colour for any x and y without a bounds check. Otherwise the
        // coordinates go to each channel map's indexer, and the doubles are narrowed to float.
        if (IsConstant)
          return Constant;
        else
          return new Color((float)R[x, y], (float)G[x, y], (float)B[x, y], (float)A[x, y]);
      }
    }

    /// <summary>Red map.</summary>
    public NumberMap R { get; }

    /// <summary>Green map.</summary>
    public NumberMap G { get; }

    /// <summary>Blue map.</summary>
    public NumberMap B { get; }

    /// <summary>Alpha map.</summary>
    public NumberMap A { get; }

    /// <summary>Image width.</summary>
    public int Width { get; }

    /// <summary>Image height.</summary>
    public int Height { get; }

    /// <summary>Total number of colour pixes in the image.</summary>
    public long Count => IsConstant ? (long)Width * Height : R.Count;

    /// <summary>True if this <see cref="ColourMap"/> consumes constant amounts of memory.</summary>
    public bool IsConstant { get; }

    /// <summary>Gets the constant colour if this <see cref="ColourMap"/> is constant.</summary>
    public Color Constant { get; }

    /// <summary>Gets the total number of pixels with an opacity of 1.0.</summary>
    public long OpaqueCount
    {
      get
      {
        // The first read computes and caches the count, and later reads return the cached value.
        if (_opaqueCount < 0)
        {
          _opaqueCount = 0L;

          if (IsConstant)
          {
            // A uniform opacity means all pixels qualify or none do: a 10 by 20 map gives 200 when
            // alpha is at least 1.0, and 0 otherwise.
            _opaqueCount = Constant.A >= 1.0 ? Count : 0L;
            return _opaqueCount;
          }

          // A varying map may still have a constant alpha channel, which also gives all or nothing
          // without scanning.
          if (A.IsConstant)
          {
            _opaqueCount = A.Constant >= 1.0 ? Count : 0L;
            return _opaqueCount;
          }

          for (int x = 0; x < Width; x++)
          {
            for (int y = 0; y < Height; y++)
            {
              // This reads the raw alpha grid. Values above 1.0 also count, which is why the test
              // is >= rather than equality.
              if (A.Map[x][y] >= 1.0)
                _opaqueCount++;
            }
          }
        }

        return _opaqueCount;
      }
    }

    /// <summary>Gets the total number of pixels with an opacity of 0.0.</summary>
    public long TransparentCount
    {
      get
      {
        // This mirrors OpaqueCount, computing once and caching.
        if (_transparentCount < 0)
        {
          _transparentCount = 0L;

          if (IsConstant)
          {
            // The test is A <= 0, so negative alpha values also count as transparent.
            _transparentCount = Constant.A <= 0f ? Count : 0L;
            return _transparentCount;
          }

          if (A.IsConstant)
          {
            _transparentCount = A.Constant <= 0.0 ? Count : 0L;
            return _transparentCount;
          }

          for (int x = 0; x < Width; x++)
          {
            for (int y = 0; y < Height; y++)
            {
              if (A.Map[x][y] <= 0.0)
                _transparentCount++;
            }
          }
        }

        return _transparentCount;
      }
    }

    /// <summary>Converts to a colour array.</summary>
    /// <returns>A colour array.</returns>
    public Color[][] ToColourArray()
    {
      // Filling with Constant first completes the constant case outright. For a varying map,
      // ParallelMerger then overwrites every cell.
      Color[][] result = ArrayEx.Create(Constant, Width, Height);
      if (IsConstant)
        return result;

      ParallelMerger process = new ParallelMerger(result, this);
      process.Perform(0.ArrayTo(Width));

      return result;
    }

    /// <summary>
    /// Converts to a bitmap.
    /// </summary>
    /// <returns>A new bitmap.</returns>
    public Bitmap ToBitmap()
    {
      return ToBitmap(PixelFormat.Format32bppRgba);
    }

    /// <summary>
    /// Converts to a bitmap.
    /// </summary>
    /// <returns>A new bitmap.</returns>
    public Bitmap ToBitmap(PixelFormat format)
    {
      Bitmap bmp = new Bitmap(Width, Height, format);

      if (IsConstant)
      {
        // Clear fills the whole bitmap with the single colour, so no per-pixel writes are needed.
        // The local G here hides the G channel property.
        using (Graphics G = new Graphics(bmp))
          G.Clear(Constant);

        return bmp;
      }

      // Pixels are written while the bitmap is locked, and the using block unlocks it before the
      // bitmap is returned.
      using (BitmapData data = bmp.Lock())
      {
        ParallelBlitter process = new ParallelBlitter(this, data);
        process.Perform(0.ArrayTo(Width));
      }

      return bmp;
    }

    /// <summary>
    /// Creates a submap of the current map.
    /// </summary>
    /// <param name="x0">Left of submap.</param>
    /// <param name="x1">Right of submap.</param>
    /// <param name="y0">Top of submap.</param>
    /// <param name="y1">Bottom of submap.</param>
    /// <returns>A new colour map.</returns>
    public ColourMap SubMap(int x0, int x1, int y0, int y1)
    {
      // A constant map has no channel grids, so each channel is expanded to a full-size constant
      // map first. NumberMap.SubMap then crops it with the x0, x1, y0, y1 bounds as given.
      NumberMap r = (IsConstant ? new NumberMap(Width, Height, Constant.R) : R).SubMap(x0, x1, y0, y1);
      NumberMap g = (IsConstant ? new NumberMap(Width, Height, Constant.G) : G).SubMap(x0, x1, y0, y1);
      NumberMap b = (IsConstant ? new NumberMap(Width, Height, Constant.B) : B).SubMap(x0, x1, y0, y1);
      NumberMap a = (IsConstant ? new NumberMap(Width, Height, Constant.A) : A).SubMap(x0, x1, y0, y1);

      return new ColourMap(r, g, b, a);
    }

    /// <summary>Blurs a map with a custom radius map.</summary>
    /// <param name="horizontal">Edge behaviour.</param>
    /// <param name="vertical">Edge behaviour.</param>
    /// <param name="profile">Profile type.</param>
    /// <param name="radius">Radius.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A blurred map.</returns>
    public ColourMap Blur(SamplerTiling horizontal,
                          SamplerTiling vertical,
                          BlurProfileType profile,
                          NumberMap radius,
                          CancellationToken token = default)
    {
      // Each channel, alpha included, is blurred independently with the same tiling, profile,
      // radius map and token, and the results are recombined.
      NumberMap r = R.Blur(horizontal, vertical, profile, radius, token);
      NumberMap g = G.Blur(horizontal, vertical, profile, radius, token);
      NumberMap b = B.Blur(horizontal, vertical, profile, radius, token);
      NumberMap a = A.Blur(horizontal, vertical, profile, radius, token);

      return new ColourMap(r, g, b, a);
    }

    /// <summary>
    /// Blurs a map with a constant factor.
    /// </summary>
    /// <param name="horizontal">Edge behaviour.</param>
    /// <param name="vertical">Edge behaviour.</param>
    /// <param name="profile">Profile type.</param>
    /// <param name="radius">Radius.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A blurred map.</returns>
    public ColourMap Blur(SamplerTiling horizontal,
                          SamplerTiling vertical,
                          BlurProfileType profile,
                          float radius,
                          CancellationToken token = default)
    {
      // This works like the radius-map overload but applies one radius to every pixel, widened to
      // double.
      NumberMap r = R.Blur(horizontal, vertical, profile, (double)radius, token);
      NumberMap g = G.Blur(horizontal, vertical, profile, (double)radius, token);
      NumberMap b = B.Blur(horizontal, vertical, profile, (double)radius, token);
      NumberMap a = A.Blur(horizontal, vertical, profile, (double)radius, token);

      return new ColourMap(r, g, b, a);
    }

    /// <summary>
    /// Copies pixels from locked bitmap data into the caller's channel arrays, one column per
    /// Process call. Alpha is written only when an alpha array was supplied.
    /// </summary>
    private class ParallelColourHarvester : ParallelProcess<bool, int>
    {
      private readonly int _y0;
      private readonly int _y1;
      private readonly double[][] _r;
      private readonly double[][] _g;
      private readonly double[][] _b;
      private readonly double[][] _a;
      private readonly BitmapData _data;

      public ParallelColourHarvester(BitmapData data,
                                     double[][] red,
                                     double[][] green,
                                     double[][] blue,
                                     double[][] alpha)
      {
        _data = data;
        // The row range spans the whole image height.
        _y0 = 0;
        _y1 = data.Image.Height;

        _r = red;
        _g = green;
        _b = blue;
        _a = alpha;
      }

      protected override bool Process(int column, CancellationToken token)
      {
        // The null test is made once per column to choose between two loops, rather than once per
        // pixel.
        if (_a == null)
        {
          for (int y = _y0; y < _y1; y++)
          {
            var colour = _data.GetPixel(column, y);
            _r[column][y] = colour.R;
            _g[column][y] = colour.G;
            _b[column][y] = colour.B;
          }
        }
        else
        {
          for (int y = _y0; y < _y1; y++)
          {
            var colour = _data.GetPixel(column, y);
            _r[column][y] = colour.R;
            _g[column][y] = colour.G;
            _b[column][y] = colour.B;
            _a[column][y] = colour.A;
          }
        }

        // The bool result carries no information; the arrays passed in hold the output.
        return true;
      }
    }

    /// <summary>
    /// Calls the shader once per pixel, passing both integer coordinates and coordinates normalised
    /// to 0 to 1.
    /// </summary>
    private class ParallelShader : ParallelProcess<bool, int>
    {
      private readonly ColourMapShader _shader;
      private readonly Color[][] _map;
      private readonly int _height;
      private readonly float _factorX;
      private readonly float _factorY;

      public ParallelShader(Color[][] map, ColourMapShader shader)
      {
        _map = map;
        _shader = shader;

        _height = map[0].Length;

        // The factors map the last column and row to 1.0: for a width of 5 the factor is 1/4, so x
        // = 4 gives u = 1.0. Math.Max stops a one-pixel dimension from dividing by zero, and there
        // u is 0 for the only column.
        _factorX = 1.0f / Math.Max(1, map.Length - 1);
        _factorY = 1.0f / Math.Max(1, map[0].Length - 1);
      }

      protected override bool Process(int x, CancellationToken token)
      {
        float u = x * _factorX;
        for (int y = 0; y < _height; y++)
        {
          float v = y * _factorY;
          _map[x][y] = _shader(x, y, u, v);
        }

        return true;
      }
    }

    /// <summary>
    /// Base for per-pixel colour transforms. The source map is flattened to a colour array once,
    /// and subclasses read _colour0 and write _colour1 at column x. Keeping input and output
    /// separate means no pixel reads another pixel's already transformed value.
    /// </summary>
    private abstract class ParallelColourProcess : ParallelProcess<bool, int>
    {
      protected readonly ColourMap _map;
      protected readonly Color[][] _colour0;
      protected readonly Color[][] _colour1;

      protected ParallelColourProcess(ColourMap map)
      {
        _map = map;
        _colour0 = map.ToColourArray();
        // This is the output buffer; each subclass overwrites every cell of its column, replacing
        // the fill colour.
        _colour1 = ArrayEx.Create(Colors.DeepPink, map.Width, map.Height);
      }

      /// <summary>
      /// Exposes the flattened copy of the source map that the subclasses read.
      /// </summary>
      public Color[][] OriginalColourArray => _colour0;

      public Color[][] ModifiedColourArray => _colour1;
    }

    private class ParallelInverter : ParallelColourProcess
    {
      private readonly bool _maintainLuminance;

      public ParallelInverter(ColourMap map, bool maintainLuminance) : base(map)
      {
        _maintainLuminance = maintainLuminance;
      }

      /// <summary>
      /// Each pixel of column x is inverted with the luminance flag given to the constructor.
      /// </summary>
      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _colour0[x][y].Invert(_maintainLuminance);

        return true;
      }
    }

    private class ParallelGamma : ParallelColourProcess
    {
      public ParallelGamma(ColourMap map) : base(map)
      {
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _colour0[x][y].Gamma(2.2f);

        return true;
      }
    }

    private class ParallelUngamma : ParallelColourProcess
    {
      public ParallelUngamma(ColourMap map) : base(map)
      {
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _colour0[x][y].Ungamma(2.2f);

        return true;
      }
    }

    private class ParallelToneMapper : ParallelColourProcess
    {
      public ParallelToneMapper(ColourMap map) : base(map)
      {
      }

      /// <summary>
      /// Each pixel is mapped through ToLowDynamicRange into the output buffer.
      /// </summary>
      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _colour0[x][y].ToLowDynamicRange();

        return true;
      }
    }

    /// <summary>
    /// Replaces each pixel with the table entry the kd-tree returns for its RGBA point. The tree
    /// and set are shared by all columns and only read here.
    /// </summary>
    private class ParallelTabulator : ParallelColourProcess
    {
      private readonly SampleSet<Color> _table;
      private readonly KdTree _tree;

      public ParallelTabulator(ColourMap map, SampleSet<Color> table, KdTree tree) : base(map)
      {
        _table = table;
        _tree = tree;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
        {
          int index = _tree.Find(Project(_colour0[x][y]), 0, double.MaxValue, null);
          _colour1[x][y] = _table[index];
        }

        return true;
      }
    }

    private class ParallelSetHue : ParallelColourProcess
    {
      private readonly float _value;

      public ParallelSetHue(ColourMap map, float value) : base(map)
      {
        _value = value;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
        {
          // Hue is replaced in HSL space and the colour is converted back, so saturation and
          // lightness come from the original pixel.
          ColorHSL hsl = (ColorHSL)_colour0[x][y];
          hsl.H = _value;
          _colour1[x][y] = hsl.ToColor();
        }

        return true;
      }
    }

    private class ParallelSetSat : ParallelColourProcess
    {
      private readonly float _value;

      public ParallelSetSat(ColourMap map, float value) : base(map)
      {
        _value = value;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _map.Height; y++)
        {
          // Saturation is replaced in HSL space, so hue and lightness come from the original
          // pixel.
          ColorHSL hsl = (ColorHSL)_colour0[x][y];
          hsl.S = _value;
          _colour1[x][y] = hsl.ToColor();
        }

        return true;
      }
    }

    private class ParallelSetLum : ParallelColourProcess
    {
      private readonly float _value;
      private readonly LuminanceMetric _metric;

      public ParallelSetLum(ColourMap map, LuminanceMetric metric, float value) : base(map)
      {
        _metric = metric;
        _value = value;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        // SetLuminance receives the metric that SetLumMap chose from the channel.
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _colour0[x][y].SetLuminance(_value, _metric);

        return true;
      }
    }
    private class ParallelModifier : ParallelColourProcess
    {
      private readonly Func<Color, Color> _mod;

      public ParallelModifier(ColourMap map, Func<Color, Color> modifier) : base(map)
      {
        _mod = modifier;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        // The delegate receives the original pixel, and its return value is stored unchanged.
        for (int y = 0; y < _map.Height; y++)
          _colour1[x][y] = _mod(_colour0[x][y]);

        return true;
      }
    }
    /// <summary>
    /// Interleaves four channel maps into a colour array and handles any mix of constant and
    /// varying channels.
    /// </summary>
    private class ParallelMerger : ParallelProcess<bool, int>
    {
      private readonly Color[][] _array;
      private readonly NumberMap _r;
      private readonly NumberMap _g;
      private readonly NumberMap _b;
      private readonly NumberMap _a;

      public ParallelMerger(Color[][] array, ColourMap map)
      {
        _array = array;

        _r = map.R;
        _g = map.G;
        _b = map.B;
        _a = map.A;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        // Constant channels are read once per column here, and varying ones are replaced per pixel
        // in the loop. For example, a constant alpha of 1.0 with varying colour gives every pixel
        // A = 1.
        double rr = _r.Constant;
        double gg = _g.Constant;
        double bb = _b.Constant;
        double aa = _a.Constant;

        // The height is taken from red, since the channel constructor requires all four maps to
        // match.
        for (int y = 0; y < _r.Height; y++)
        {
          if (!_r.IsConstant)
            rr = _r.Map[x][y];
          if (!_g.IsConstant)
            gg = _g.Map[x][y];
          if (!_b.IsConstant)
            bb = _b.Map[x][y];
          if (!_a.IsConstant)
            aa = _a.Map[x][y];

          _array[x][y] = new Color((float)rr, (float)gg, (float)bb, (float)aa);
        }

        return true;
      }
    }

    /// <summary>
    /// Writes each pixel of the map into locked bitmap data, one column per Process call.
    /// </summary>
    private class ParallelBlitter : ParallelProcess<bool, int>
    {
      private readonly BitmapData _data;
      private readonly NumberMap _r;
      private readonly NumberMap _g;
      private readonly NumberMap _b;
      private readonly NumberMap _a;

      public ParallelBlitter(ColourMap map, BitmapData data)
      {
        _data = data;

        _r = map.R;
        _g = map.G;
        _b = map.B;
        _a = map.A;
      }

      protected override bool Process(int x, CancellationToken token)
      {
        for (int y = 0; y < _r.Height; y++)
        {
          // This uses each channel's indexer rather than its grid and narrows the doubles to float
          // for the Color.
          _data.SetPixel(x, y, new Color((float)_r[x, y],
                                         (float)_g[x, y],
                                         (float)_b[x, y],
                                         (float)_a[x, y]));
        }

        return true;
      }
    }
  }
}
