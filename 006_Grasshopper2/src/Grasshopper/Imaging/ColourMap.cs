using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parallel;
using Grasshopper.Geometry.Clustering;
using Grasshopper.Imaging.Shaders;

namespace Grasshopper.Imaging
{
    /// <summary>
    /// Represents a map of colour values.
    /// </summary>
    public sealed class ColourMap
    {
        /// <summary>
        /// Minus one marks a count that has not been computed yet. Every property is get-only, so
        /// once a count is computed it stays valid for the life of the map.
        /// </summary>
        long _opaqueCount = -1;
        long _transparentCount = -1;
        
        /// <summary>
        /// Initialises a map of constant values.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="constant"></param>
        public ColourMap(int width, int height, Color constant)
        {
            // A constant map stores only the single colour; R, G, B and A stay null, so code
            // reading the channels must check IsConstant first.
            if (width <= 0) { throw new ArgumentException("Width may not be zero or negative."); }
            if (height <= 0) { throw new ArgumentException("Height may not be zero or negative."); }

            Width = width;
            Height = height;
            Constant = constant;

            IsConstant = true;
        }
        /// <summary>
        /// Initialises a colour map by copying each colour from an array.
        /// </summary>
        /// <param name="colourArray"></param>
        public ColourMap(Color[][] colourArray)
        {
            if (colourArray == null) { throw new ArgumentNullException("colourArray"); }
            // Only the first column is checked for emptiness here; the loop at 55 then makes every
            // other column match its height.
            if (colourArray.Length == 0) { throw new ArgumentException("Colour array must contain at least a single column."); }
            if (colourArray[0].Length == 0) { throw new ArgumentException("Colour array must contain at least a single row."); }

            Width = colourArray.Length;
            Height = colourArray[0].Length;

            for (int i = 1; i < Width; i++)
            {
                // A jagged array can have columns of different lengths, so each one is compared
                // with the first column's height.
                if (colourArray[i].Length != Height) { throw new ArgumentException("All columns in the column array must have the same height."); }
            }

            double[][] red = ArrayEx.Create(0.0, Width, Height);
            double[][] green = ArrayEx.Create(0.0, Width, Height);
            double[][] blue = ArrayEx.Create(0.0, Width, Height);
            // Alpha starts at 1.0, but the loop below overwrites every cell with the source
            // colour's own alpha.
            double[][] alpha = ArrayEx.Create(1.0, Width, Height);

            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    Color c = colourArray[i][j];

                    red[i][j] = c.R;
                    green[i][j] = c.G;
                    blue[i][j] = c.B;
                    alpha[i][j] = c.A;
                }
            }

            R = new NumberMap(red);
            G = new NumberMap(green);
            B = new NumberMap(blue);
            A = new NumberMap(alpha);
        }
        /// <summary>
        /// Initialises an opaque colour map from three separate number maps (channels).
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        public ColourMap(NumberMap red, NumberMap green, NumberMap blue) : this(red, green, blue, null) { }
        /// <summary>
        /// Initialises a colour map from four separate number maps (channels).
        /// </summary>
        /// <param name="red"></param>
        /// <param name="green"></param>
        /// <param name="blue"></param>
        /// <param name="alpha"></param>
        public ColourMap(NumberMap red, NumberMap green, NumberMap blue, NumberMap alpha)
        {
            if (red == null) { throw new ArgumentNullException("red"); }
            if (blue == null) { throw new ArgumentNullException("blue"); }
            if (green == null) { throw new ArgumentNullException("green"); }

            // A missing alpha channel means fully opaque, sized from the red channel.
            if (alpha == null)
            {
                // Alpha defaults to 100%
                alpha = new NumberMap(red.Width, red.Height, 1.0);
            }

            // Dimensions come from red alone; the size check below rejects any other channel that
            // does not match them.
            Width = red.Width;
            Height = red.Height;

            red.ThrowOnSizeDiscrepancy(new[] { blue, green, alpha });

            // A varying alpha map whose values are all equal becomes a constant map. This lets the
            // four-channel constant check below collapse the whole map, and lets the pixel counts
            // skip the per-pixel loop.
            if (!alpha.IsConstant)
            {
                if (alpha.AllEqualTo(out double alphaValue))
                {
                    // Turn to a constant map
                    alpha = new NumberMap(alpha.Width, alpha.Height, alphaValue);
                }
            }

            // The map collapses to a single colour only when all four channels are constant; then
            // no channel maps are kept at all.
            if (red.IsConstant && green.IsConstant && blue.IsConstant && alpha.IsConstant)
            {
                Constant = new Color(
                  (float)red.Constant,
                  (float)green.Constant,
                  (float)blue.Constant,
                  (float)alpha.Constant
                );
                IsConstant = true;
            }
            else
            {
                // The channel maps are stored as given, not copied, so the result shares them with
                // the caller.
                R = red;
                B = blue;
                G = green;
                A = alpha;
                IsConstant = false;
            }
        }

        /// <summary>
        /// Converts an image to a colour map.
        /// </summary>
        /// <remarks>
        /// This will copy an eto image to a temporary bitmap.
        /// If your image is already a bitmap, consider calling <see cref="CreateFromBitmap(Bitmap)"/> directly.
        /// </remarks>
        /// <param name="image"></param>
        /// <returns></returns>
        public static ColourMap CreateFromImage(Image image)
        {
            // Bitmaps skip the temporary copy and are read directly.
            var bmp = image as Eto.Drawing.Bitmap;
            if (bmp != null) { return CreateFromBitmap(bmp); }

            // Other image types are first drawn onto a 32-bit RGBA bitmap of the same size, so the
            // harvester always has a four-byte pixel layout with alpha.
            bmp = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppRgba);
            using (var gfx = new Eto.Drawing.Graphics(bmp))
            {
                // The target is cleared before drawing, so any area the image does not cover holds
                // the cleared value.
                gfx.Clear(null);
                gfx.DrawImage(image, 0, 0, bmp.Width, bmp.Height);
            }

            return CreateFromBitmap(bmp);
        }
        /// <summary>
        /// Converts an eto bitmap to a colour map.
        /// </summary>
        /// <remarks>
        /// This function locks the bitmap for the duration of the conversion.
        /// </remarks>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static ColourMap CreateFromBitmap(Bitmap bitmap)
        {
            // The using block releases the lock even if the conversion throws.
            using (var data = bitmap.Lock())
            {
                return CreateFromBitmap(data);
            }
        }
        /// <summary>
        /// Converts an eto bitmap data instance to a colour map.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ColourMap CreateFromBitmap(BitmapData data)
        {
            int w = data.Image.Width;
            int h = data.Image.Height;

            double[][] red = ArrayEx.Create(0.0, w, h);
            double[][] green = ArrayEx.Create(0.0, w, h);
            double[][] blue = ArrayEx.Create(0.0, w, h);
            double[][] alpha = null;

            // Alpha is read only from four-byte pixel formats. For any other layout the alpha
            // array stays null and the map gets a constant alpha of 1.0 below.
            if (4 == data.BytesPerPixel)
            {
                // We only need to harvest the alpha channel if there's a native alpha channel to harvest from.
                alpha = ArrayEx.Create(0.0, w, h);
            }

            var task = new ParallelColourHarvester(data, red, green, blue, alpha);
            // Work is split by column, so each worker writes to a separate column of the channel
            // arrays.
            task.Perform(0.ArrayTo(w));

            var r = new NumberMap(red);
            var b = new NumberMap(blue);
            var g = new NumberMap(green);
            var a = new NumberMap(w, h, 1.0);

            if (alpha != null)
            {
                a = new NumberMap(alpha);
            }

            // The constructor may collapse this map to a constant if every channel turns out
            // uniform.
            return new ColourMap(r, g, b, a);
        }
        /// <summary>
        /// Generates a colour map according to a shader.
        /// </summary>
        /// <param name="width">Target width resolution.</param>
        /// <param name="height">Target height resolution.</param>
        /// <param name="shader">Colour function.</param>
        /// <returns>Colour map with appropriate size.</returns>
        public static ColourMap CreateFromDelegate(int width, int height, ColourMapShader shader)
        {
            if (width <= 0) { throw new ArgumentException("Width may not be zero or negative."); }
            if (height <= 0) { throw new ArgumentException("Height may not be zero or negative."); }
            if (shader == null) { throw new ArgumentNullException("shader"); }

            // DeepPink only fills cells until the shader runs; every cell is overwritten, so any
            // pink left in the output points to a column that was never processed.
            var map = ArrayEx.Create(Colors.DeepPink, width, height);
            var task = new ParallelShader(map, shader);
            task.Perform(0.ArrayTo(width));

            return new ColourMap(map);
        }

        /// <summary>
        /// Returns an unmodified copy of this map.
        /// </summary>
        /// <param name="map">Input map to duplicate.</param>
        /// <returns>Colour map.</returns>
        public static ColourMap operator +(ColourMap map)
        {
            // The same instance is returned rather than a copy. The map cannot be modified after
            // construction, so sharing it has no visible effect.
            return map;
        }
        /// <summary>
        /// Returns an inverted copy of this map.
        /// </summary>
        /// <param name="map">Input map to invert.</param>
        /// <returns>Colour map.</returns>
        public static ColourMap operator -(ColourMap map)
        {
            if (map.IsConstant)
            {
                return new ColourMap(map.Width, map.Height, map.Constant.Invert(false));
            }

            // Alpha is passed through untouched. The colour channels are mirrored around 1.0, for
            // example 0.2 becomes 0.8 and 1.3 becomes -0.3; nothing here clips the result.
            return new ColourMap(1.0 - map.R, 1.0 - map.G, 1.0 - map.B, map.A);
        }
        /// <summary>
        /// Returns a sum of a single-colour and a map.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ColourMap operator +(Color value, ColourMap map)
        {
            return map + value;
        }
        /// <summary>
        /// Returns a sum of a map and a single-colour constant.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ColourMap operator +(ColourMap map, Color value)
        {
            // A constant map stays constant, so no per-pixel channel maps are built.
            if (map.IsConstant)
            {
                var newConstant = map.Constant;
                // Only R, G and B change; the map's own alpha is kept and the added colour's alpha
                // is ignored.
                newConstant = new Color(
                  newConstant.R + value.R,
                  newConstant.G + value.G,
                  newConstant.B + value.B,
                  newConstant.A);

                return new ColourMap(map.Width, map.Height, newConstant);
            }

            // The sums are not clipped, so channels may go above 1.0. Use Clip if the result must
            // stay in range.
            var r = map.R + value.R;
            var g = map.G + value.G;
            var b = map.B + value.B;

            return new ColourMap(r, g, b, map.A);
        }
        /// <summary>
        /// Returns a colour map with each colour lowered by the supplied colour.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ColourMap operator -(ColourMap map, Color value)
        {
            if (map.IsConstant)
            {
                var newConstant = map.Constant;
                // The result may go negative; nothing here clips it.
                newConstant = new Color(
                  newConstant.R - value.R,
                  newConstant.G - value.G,
                  newConstant.B - value.B,
                  newConstant.A);

                return new ColourMap(map.Width, map.Height, newConstant);
            }

            var r = map.R - value.R;
            var g = map.G - value.G;
            var b = map.B - value.B;

            return new ColourMap(r, g, b, map.A);
        }
        /// <summary>
        /// Returns a colour map with each colour subtracted from the supplied colour.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ColourMap operator -(Color value, ColourMap map)
        {
            if (map.IsConstant)
            {
                var newConstant = map.Constant;
                // Operands are reversed here, as value minus map. The map's alpha is kept and the
                // value's alpha is ignored.
                newConstant = new Color(
                  value.R - newConstant.R,
                  value.G - newConstant.G,
                  value.B - newConstant.B,
                  newConstant.A);

                return new ColourMap(map.Width, map.Height, newConstant);
            }

            var r = value.R - map.R;
            var g = value.G - map.G;
            var b = value.B - map.B;

            return new ColourMap(r, g, b, map.A);
        }
        /// <summary>
        /// Returns a colour map with each colour modified by the factor.
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ColourMap operator *(float factor, ColourMap map)
        {
            return map * factor;
        }
        /// <summary>
        /// Modifies a colour map by the supplied factor.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static ColourMap operator *(ColourMap map, float factor)
        {
            if (map.IsConstant)
            {
                var newConstant = map.Constant;
                // Alpha is not scaled by the factor; only the colour channels are multiplied.
                newConstant = new Color(
                  newConstant.R * factor,
                  newConstant.G * factor,
                  newConstant.B * factor,
                  newConstant.A);

                return new ColourMap(map.Width, map.Height, newConstant);
            }

            var r = map.R * factor;
            var g = map.G * factor;
            var b = map.B * factor;

            return new ColourMap(r, g, b, map.A);
        }
        /// <summary>
        /// Modifies a colour map by the supplied colour factor.
        /// </summary>
        /// <param name="colour"></param>
        /// <param name="map"></param>
        /// <returns></returns>
        public static ColourMap operator *(Color colour, ColourMap map)
        {
            return map * colour;
        }
        /// <summary>
        /// Modifies a colour map by the supplied colour factor.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="colour"></param>
        /// <returns></returns>
        public static ColourMap operator *(ColourMap map, Color colour)
        {
            if (map.IsConstant)
            {
                var newConstant = map.Constant;
                // The multiplication is done per channel, for example R 0.5 times 0.4 gives 0.2.
                // Alpha keeps the map's value.
                newConstant = new Color(
                  newConstant.R * colour.R,
                  newConstant.G * colour.G,
                  newConstant.B * colour.B,
                  newConstant.A);

                return new ColourMap(map.Width, map.Height, newConstant);
            }

            var r = map.R * colour.R;
            var g = map.G * colour.G;
            var b = map.B * colour.B;

            return new ColourMap(r, g, b, map.A);
        }
        /// <summary>
        /// Returns the addition of two colour maps.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ColourMap operator +(ColourMap a, ColourMap b)
        {
            // Both maps must have identical dimensions; pixels are matched by index with no
            // resampling.
            if (a.Width != b.Width) { throw new ArgumentException("a and b must have the same width."); }
            if (a.Height != b.Height) { throw new ArgumentException("a and b must have the same height."); }

            if (a.IsConstant && b.IsConstant)
            {
                var aColour = a.Constant;
                var bColour = b.Constant;
                // The result keeps a's alpha and drops b's, so a + b and b + a can differ in
                // alpha.
                var newColour = new Color(aColour.R + bColour.R, aColour.G + bColour.G, aColour.B + bColour.B, aColour.A);

                return new ColourMap(a.Width, a.Height, newColour);
            }

            // When only one operand is constant, the call is routed to the map-and-colour
            // overloads so that no full-size channel is built for the constant side.
            if (a.IsConstant) { return a.Constant + b; }
            if (b.IsConstant) { return a + b.Constant; }

            var r = a.R + b.R;
            var g = a.G + b.G;
            var bl = a.B + b.B;

            return new ColourMap(r, g, bl, a.A);
        }
        /// <summary>
        /// Returns the subtraction of two colour maps.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ColourMap operator -(ColourMap a, ColourMap b)
        {
            if (a.Width != b.Width) { throw new ArgumentException("a and b must have the same width."); }
            if (a.Height != b.Height) { throw new ArgumentException("a and b must have the same height."); }

            if (a.IsConstant && b.IsConstant)
            {
                var aColour = a.Constant;
                var bColour = b.Constant;
                var newColour = new Color(aColour.R - bColour.R, aColour.G - bColour.G, aColour.B - bColour.B, aColour.A);
                return new ColourMap(a.Width, a.Height, newColour);
            }

            // The order of operands is preserved: a constant a goes through colour minus map, and
            // a constant b through map minus colour.
            if (a.IsConstant) { return a.Constant - b; }
            if (b.IsConstant) { return a - b.Constant; }

            var r = a.R - b.R;
            var g = a.G - b.G;
            var bl = a.B - b.B;

            return new ColourMap(r, g, bl, a.A);
        }
        /// <summary>
        /// Returns the multiplicatino of two colour maps.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static ColourMap operator *(ColourMap a, ColourMap b)
        {
            if (a.Width != b.Width) { throw new ArgumentException("a and b must have the same width."); }
            if (a.Height != b.Height) { throw new ArgumentException("a and b must have the same height."); }

            if (a.IsConstant && b.IsConstant)
            {
                var aColour = a.Constant;
                var bColour = b.Constant;
                var newColour = new Color(aColour.R * bColour.R, aColour.G * bColour.G, aColour.B * bColour.B, aColour.A);

                return new ColourMap(a.Width, a.Height, newColour);
            }

            // Multiplication is commutative for R, G and B, but alpha still comes from a when
            // neither map is constant.
            if (a.IsConstant) { return a.Constant * b; }
            if (b.IsConstant) { return a * b.Constant; }

            var r = a.R * b.R;
            var g = a.G * b.G;
            var bl = a.B * b.B;

            return new ColourMap(r, g, bl, a.A);
        }

        /// <summary>
        /// Returns an inverted colour map.
        /// </summary>
        /// <param name="map">Colour map to invert.</param>
        /// <param name="maintainLuminance">True if luminance should be maintained during inversion.</param>
        /// <returns>Inverted colour map.</returns>
        public static ColourMap Invert(ColourMap map, bool maintainLuminance)
        {
            // A constant map is inverted once instead of per pixel.
            if (map.IsConstant)
            {
                return new ColourMap(map.Width, map.Height, map.Constant.Invert(maintainLuminance));
            }

            // The worker reads a flattened copy of the map and writes to a separate array, so
            // reads never see results already written.
            var task = new ParallelInverter(map, maintainLuminance);
            task.Perform(0.ArrayTo(map.Width));

            return new ColourMap(task.ModifiedColourArray);
        }
        /// <summary>
        /// Applies a gamma blend to a colour map (converts from linear to gamma 2.2).
        /// </summary>
        /// <param name="map">Colour map to blend.</param>
        /// <returns>Gamma blended colour map.</returns>
        public static ColourMap Gamma(ColourMap map)
        {
            const float factor = 2.2f;
            if (map.IsConstant) { return new ColourMap(map.Width, map.Height, map.Constant.Ungamma(factor)); }
            var work = new ParallelGamma(map);
            work.Perform(0.ArrayTo(map.Width));
            return new ColourMap(work.ModifiedColourArray);
        }
        /// <summary>
        /// Applies an ungamma blend to a colour map (converts from gamma 2.2 to linear).
        /// </summary>
        /// <param name="map">Colour map to blend.</param>
        /// <returns>Ungamma blended colour map.</returns>
        public static ColourMap Ungamma(ColourMap map)
        {
            const float factor = 2.2f;
            if (map.IsConstant) { return new ColourMap(map.Width, map.Height, map.Constant.Gamma(factor)); }
            var work = new ParallelUngamma(map);
            work.Perform(0.ArrayTo(map.Width));
            return new ColourMap(work.ModifiedColourArray);
        }

        /// <summary>
        /// Clips each channel of a colour value to a primitive range of 0.0 to 1.0.
        /// </summary>
        /// <param name="map">Map of colours to clip.</param>
        /// <returns>Clipped colour map (all channels [0.0, 1.0]).</returns>
        public static ColourMap Clip(ColourMap map)
        {
            if (map.IsConstant)
            {
                var c = map.Constant;
                // Unlike the arithmetic operators, clipping also applies to alpha. For example a
                // colour of (1.4, -0.2, 0.5, 2.0) becomes (1.0, 0.0, 0.5, 1.0).
                c = new Color(c.R.Clip(0, 1), c.G.Clip(0, 1), c.B.Clip(0, 1), c.A.Clip(0, 1));
                return new ColourMap(map.Width, map.Height, c);
            }
            else
            {
                var r = map.R.Clip(0, 1);
                var g = map.G.Clip(0, 1);
                var b = map.B.Clip(0, 1);
                // Clipping alpha may make it uniform, for example when every value is at least 1;
                // the constructor then collapses alpha to a constant.
                var a = map.A.Clip(0, 1);

                return new ColourMap(r, g, b, a);
            }
        }

        /// <summary>
        /// Maps each colour to a colour contained in a table.
        /// </summary>
        /// <remarks>
        /// If you don't want to allocate an array, consider using the params overload.
        /// </remarks>
        /// <param name="map">Colour map to tabulate.</param>
        /// <param name="table">Collection of sample colours.</param>
        /// <exception cref="ArgumentException">Table must contain at least one colour.</exception>
        /// <exception cref="ArgumentNullException">Table may not be null.</exception>
        /// <returns>Map with each colour mapped to the closest colour in the table.</returns>
        public static ColourMap Tabulate(ColourMap map, IEnumerable<Color> table)
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            // The sequence is materialised once, so a lazy source is enumerated only a single time
            // and its emptiness can be checked.
            var set = table.ToArray();
            return Tabulate(map, set);
        }
        /// <summary>
        /// Maps each colour to a colour contained in a table.
        /// </summary>
        /// <param name="map">Colour map to tabulate.</param>
        /// <param name="table">Collection of sample colours.</param>
        /// <exception cref="ArgumentException">Table must contain at least one colour.</exception>
        /// <exception cref="ArgumentNullException">Table may not be null.</exception>
        /// <returns>Map with each colour mapped to the closest colour in the table.</returns>
        public static ColourMap Tabulate(ColourMap map, params Color[] table)
        {
            if (table == null) { throw new ArgumentNullException("table"); }
            if (table.Length == 0) { throw new ArgumentException("Table must contain at least one value."); }
            // With a single entry every pixel maps to it, so the tree is not built.
            if (table.Length == 1) { return new ColourMap(map.Width, map.Height, table[0]); }

            // The dimension count of 4 must match the four coordinates produced by Project.
            // Distances are measured in R, G, B and A together, so alpha affects which table
            // colour is closest.
            var samples = new SampleSet<Color>(4, new ProjectItem<Color>(Project), table);
            var kdtree = samples.ComputeKdTree();

            if (map.IsConstant)
            {
                // A constant map needs only one lookup.
                int index = kdtree.Find(Project(map.Constant), 0.0, Double.MaxValue, null);
                return new ColourMap(map.Width, map.Height, samples[index]);
            }
            else
            {
                var task = new ParallelTabulator(map, samples, kdtree);
                task.Perform(0.ArrayTo(map.Width));
                // The tree and sample set are shared by all column workers during the lookups.
                return new ColourMap(task.ModifiedColourArray);
            }
        }
        /// <summary>
        /// Table entries and query colours must be projected the same way, or the nearest-neighbour
        /// search compares different spaces.
        /// </summary>
        private static PointN Project(Color item)
        {
            return new PointN(new double[] { item.R, item.G, item.B, item.A });
        }

        /// <summary>
        /// Sets each pixel of a colour map to a new value.
        /// </summary>
        /// <param name="map">Map to modify.</param>
        /// <param name="newValue">New value.</param>
        /// <param name="channel">Channel to modify.</param>
        /// <returns>Modified map.</returns>
        public static ColourMap SetChannel(ColourMap map, float newValue, Channel channel)
        {
            NumberMap r = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.R) : map.R;
            NumberMap g = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.G) : map.G;
            NumberMap b = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.B) : map.B;
            NumberMap a = map.IsConstant ? new NumberMap(map.Width, map.Height, map.Constant.A) : map.A;
            // R, G, B and A are handled by swapping in a constant channel. The constructor then
            // collapses the map if the other channels are constant too.
            NumberMap c = new NumberMap(map.Width, map.Height, newValue);

            switch (channel)
            {
                case Channel.Red: return new ColourMap(c, g, b, a);
                case Channel.Green: return new ColourMap(r, c, b, a);
                case Channel.Blue: return new ColourMap(r, g, c, a);
                case Channel.Alpha: return new ColourMap(r, g, b, c);
                default:

                    ParallelColourProcess work;
                    // Hue, saturation and luminance depend on all three colour channels, so they
                    // are computed per pixel rather than by replacing one channel.
                    switch (channel)
                    {
                        case Channel.Hue: work = new ParallelSetHue(map, newValue); break;
                        case Channel.Saturation: work = new ParallelSetSat(map, newValue); break;
                        case Channel.Luminance1:
                        case Channel.Luminance2:
                        case Channel.Luminance3:
                        case Channel.Luminance4:
                        case Channel.Luminance5:
                        case Channel.Luminance6:
                        case Channel.Luminance7:
                        // The channel value is cast straight to LuminanceMetric, so the Luminance1
                        // to Luminance8 members must have the same numeric values as the metric
                        // members they stand for.
                        case Channel.Luminance8: work = new ParallelSetLum(map, (LuminanceMetric)channel, newValue); break;
                        // Any channel not listed above throws rather than returning an unchanged
                        // map.
                        default: throw new ArgumentOutOfRangeException("Unrecognised bitmap channel: " + channel.ToString());
                    }

                    work.Perform(0.ArrayTo(map.Width));
                    return new ColourMap(work.ModifiedColourArray);
            }
        }
        /// <summary>
        /// Modifies a color map using a custom delegate function.
        /// </summary>
        /// <remarks>
        /// The modification function can be called from multiple threads.
        /// </remarks>
        /// <param name="map">Target map to modify.</param>
        /// <param name="modificationDelegate">Pixel modification function.</param>
        /// <returns>Modified color.</returns>
        public static ColourMap Modify(ColourMap map, Func<Color, Color> modificationDelegate)
        {
            if (modificationDelegate == null) { throw new ArgumentNullException("modificationDelegate"); }

            // For a constant map the delegate runs exactly once, on the calling thread.
            if (map.IsConstant)
            {
                var col = modificationDelegate(map.Constant);
                return new ColourMap(map.Width, map.Height, col);
            }
            else
            {
                // For other maps the delegate runs once per pixel, possibly on several threads at
                // once, so it must not depend on shared mutable state.
                var task = new ParallelModifier(map, modificationDelegate);
                task.Perform(0.ArrayTo(map.Width));

                return new ColourMap(task.ModifiedColourArray);
            }
        }

        /// <summary>
        /// Samples the colour map at two indices.
        /// </summary>
        /// <param name="x">x-Index of pixel. Must be in [0, width).</param>
        /// <param name="y">y-Index of pixel. Must be in [0, height).</param>
        /// <returns>Value of the map at the index.</returns>
        public Color this[int x, int y]
        {
            get
            {
                // A constant map returns its colour without checking x or y, so out-of-range
                // indices do not throw in that case.
                if (IsConstant) { return Constant; }

                return new Color(
                  (float)R[x, y],
                  (float)G[x, y],
                  (float)B[x, y],
                  (float)A[x, y]
                );
            }
        }

        /// <summary>
        /// Gets the red channel of this map.
        /// </summary>
        public NumberMap R { get; }
        /// <summary>
        /// Gets the green channel of this map.
        /// </summary>
        public NumberMap G { get; }
        /// <summary>
        /// Gets the blue channel of this map.
        /// </summary>
        public NumberMap B { get; }
        /// <summary>
        /// Gets the alpha channel of this map.
        /// </summary>
        public NumberMap A { get; }
        /// <summary>
        /// Gets the width of this map.
        /// </summary>
        public int Width { get; }
        /// <summary>
        /// Gets the height of this map.
        /// </summary>
        public int Height { get; }
        /// <summary>
        /// Gets the total number of samples in this map.
        /// </summary>
        public long Count => R.Count;
        /// <summary>
        /// Returns the opaque pixel count of this map.
        /// The result is cached.
        /// </summary>
        public long OpaqueCount
        {
            get
            {
                if (_opaqueCount < 0)
                {
                    // The cache is reset to zero before counting so the loop can increment it.
                    _opaqueCount = 0;

                    if (IsConstant)
                    {
                        // A pixel is opaque when alpha is at least 1.0; values above 1.0 also
                        // count.
                        _opaqueCount = (Constant.A >= 1.0f) ? Count : 0;
                        return _opaqueCount;
                    }

                    if (A.IsConstant)
                    {
                        _opaqueCount = (A.Constant >= 1.0) ? Count : 0;
                        return _opaqueCount;
                    }

                    for (int x = 0; x < Width; x++)
                    {
                        for (int y = 0; y < Height; y++)
                        {
                            // This reads the raw channel array directly, skipping the indexer,
                            // because alpha is known not to be constant here.
                            if (A.Map[x][y] >= 1.0)
                            {
                                _opaqueCount++;
                            }
                        }
                    }
                }

                return _opaqueCount;
            }
        }
        /// <summary>
        /// Returns the transparent pixel count of this map.
        /// </summary>
        public long TransparentCount
        {
            get
            {
                if (_transparentCount < 0)
                {
                    _transparentCount = 0;

                    if (IsConstant)
                    {
                        // A pixel is transparent when alpha is at most 0.0; negative alpha also
                        // counts.
                        _transparentCount = (Constant.A <= 0.0f) ? Count : 0;
                        return _transparentCount;
                    }

                    if (A.IsConstant)
                    {
                        _transparentCount = (A.Constant <= 0.0) ? Count : 0;
                        return _transparentCount;
                    }

                    for (int x = 0; x < Width; x++)
                    {
                        for (int y = 0; y < Height; y++)
                        {
                            if (A.Map[x][y] <= 0.0)
                            {
                                _transparentCount++;
                            }
                        }
                    }
                }

                return _transparentCount;
            }
        }
        /// <summary>
        /// Returns true if this colour map has a constant value.
        /// </summary>
        /// <remarks>
        /// Constant maps require significantly less resources, since only a single colour needs to be stored.
        /// </remarks>
        public bool IsConstant { get; }
        /// <summary>
        /// Gets the constant value of this map.
        /// This value can only be retrieved if <see cref="IsConstant"/> is true.
        /// </summary>
        public Color Constant { get; }
        /// <summary>
        /// Returns a copy of the internal colour array.
        /// </summary>
        /// <returns>Two dimensional colour array.</returns>
        public Color[][] ToColourArray()
        {
            // The array is filled with Constant first. A constant map is then already complete,
            // and for other maps every cell is overwritten by the merger.
            var array = ArrayEx.Create(Constant, Width, Height);
            if (IsConstant) { return array; }

            // A new array is returned on every call, so callers may change it freely.
            var task = new ParallelMerger(array, this);
            task.Perform(0.ArrayTo(Width));

            return array;
        }
        /// <summary>
        /// Converts the colour map to a 32-bit sRGB image.
        /// </summary>
        /// <returns>Image equivalent of this map.</returns>
        public Bitmap ToBitmap()
        {
            return ToBitmap(PixelFormat.Format32bppRgba);
        }
        /// <summary>
        /// Converts the colour map to a given format bitmap.
        /// </summary>
        /// <param name="format">Pixel format of the bitmap.</param>
        /// <remarks>
        /// The bitmap will be locked for a short time during this operation.
        /// </remarks>
        /// <returns>Bitmap with format and dimensions.</returns>
        public Bitmap ToBitmap(PixelFormat format)
        {
            var bmp = new Bitmap(Width, Height, format);

            // A constant map is filled with a single clear call instead of a per-pixel write.
            if (IsConstant)
            {
                // Clear the image if possible.
                using (var gfx = new Graphics(bmp))
                {
                    gfx.Clear(Constant);
                }

                return bmp;
            }

            // The using block keeps the bitmap locked only while the columns are written, and
            // releases it even if a worker throws.
            using (var data = bmp.Lock())
            {
                var task = new ParallelBlitter(this, data);
                task.Perform(0.ArrayTo(Width));
            }

            return bmp;
        }

        /// <summary>
        /// Returns a copy of a part of the present colour map.
        /// </summary>
        /// <param name="x0">First x-index.</param>
        /// <param name="x1">Second x-index.</param>
        /// <param name="y0">First y-index.</param>
        /// <param name="y1">Second y-index.</param>
        /// <returns>Modified map.</returns>
        public ColourMap SubMap(int x0, int x1, int y0, int y1)
        {
            // Each channel is cut with the same bounds, so the sub-map keeps its channels aligned.
            var r = (IsConstant ? new NumberMap(Width, Height, Constant.R) : R).SubMap(x0, x1, y0, y1);
            var g = (IsConstant ? new NumberMap(Width, Height, Constant.G) : G).SubMap(x0, x1, y0, y1);
            var b = (IsConstant ? new NumberMap(Width, Height, Constant.B) : B).SubMap(x0, x1, y0, y1);
            var a = (IsConstant ? new NumberMap(Width, Height, Constant.A) : A).SubMap(x0, x1, y0, y1);

            return new ColourMap(r, g, b, a);
        }
        /// <summary>
        /// Blurs colour map channels using a blur profile.
        /// </summary>
        /// <param name="horizontal">Horizontal tiling mode.</param>
        /// <param name="vertical">Vertical tiling mode.</param>
        /// <param name="profile">Blur profile shape.</param>
        /// <param name="radius">Blur radius.</param>
        /// <returns>Blurred colour map.</returns>
        public ColourMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, NumberMap radius)
        {
            // The same radius map and tiling apply to all four channels, alpha included, so edges
            // soften in transparency as well as in colour.
            var r = R.Blur(horizontal, vertical, profile, radius);
            var g = G.Blur(horizontal, vertical, profile, radius);
            var b = B.Blur(horizontal, vertical, profile, radius);
            var a = A.Blur(horizontal, vertical, profile, radius);

            return new ColourMap(r, g, b, a);
        }
        /// <summary>
        /// Blurs colour map channels using a blur profile.
        /// </summary>
        /// <param name="horizontal">Horizontal tiling mode.</param>
        /// <param name="vertical">Vertical tiling mode.</param>
        /// <param name="profile">Blur profile shape.</param>
        /// <param name="radius">Blur radius.</param>
        /// <returns>Blurred colour map.</returns>
        public ColourMap Blur(SamplerTiling horizontal, SamplerTiling vertical, BlurProfileType profile, float radius)
        {
            var r = R.Blur(horizontal, vertical, profile, radius);
            var g = G.Blur(horizontal, vertical, profile, radius);
            var b = B.Blur(horizontal, vertical, profile, radius);
            var a = A.Blur(horizontal, vertical, profile, radius);

            return new ColourMap(r, g, b, a);
        }

        #region (private) colour processors
        sealed class ParallelColourHarvester : ParallelProcess<bool, int>
        {
            readonly int _y0;
            readonly int _y1;
            readonly double[][] _r;
            readonly double[][] _g;
            readonly double[][] _b;
            readonly double[][] _a;
            readonly BitmapData _data;

            public ParallelColourHarvester(BitmapData data, double[][] red, double[][] green, double[][] blue, double[][] alpha)
            {
                _data = data;
                _y0 = 0;
                _y1 = data.Image.Height;
                _r = red;
                _g = green;
                _b = blue;
                _a = alpha;
            }

            protected override bool Process(int column, System.Threading.CancellationToken token)
            {
                // Checking alpha once per column, instead of once per pixel, keeps the branch out
                // of the inner loop.
                if (_a == null)
                {
                    for (int y = _y0; y < _y1; y++)
                    {
                        // Pixels are read through the locked data, so this must run only while the
                        // lock in CreateFromBitmap is held.
                        Color pixel = _data.GetPixel(column, y);

                        _r[column][y] = pixel.R;
                        _g[column][y] = pixel.G;
                        _b[column][y] = pixel.B;
                    }
                }
                else
                {
                    for (int y = _y0; y < _y1; y++)
                    {
                        Color pixel = _data.GetPixel(column, y);

                        _r[column][y] = pixel.R;
                        _g[column][y] = pixel.G;
                        _b[column][y] = pixel.B;
                        _a[column][y] = pixel.A;
                    }
                }

                return true;
            }
        }
        sealed class ParallelShader : ParallelProcess<bool, int>
        {
            readonly ColourMapShader _shader;
            readonly Color[][] _map;
            readonly int _height;
            readonly float _factorX;
            readonly float _factorY;

            public ParallelShader(Color[][] map, ColourMapShader shader)
            {
                _map = map;
                _shader = shader;

                // Height comes from the first column; the arrays are rectangular because they are
                // created by ArrayEx.Create.
                _height = map[0].Length;

                // The factors map indices onto 0 to 1 inclusive, so the last column and row land
                // exactly on 1.0. For example, a width of 5 gives a factor of 0.25 and x = 4 maps
                // to 1.0. With a width of 1 the Max avoids dividing by zero and fx is always 0.
                _factorX = 1.0f / Math.Max(1, map.Length - 1);
                _factorY = 1.0f / Math.Max(1, map[0].Length - 1);
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                var fx = x * _factorX;

                for (int y = 0; y < _height; y++)
                {
                    var fy = y * _factorY;
                    // The shader receives both the integer index and the normalised coordinate.
                    _map[x][y] = _shader(x, y, fx, fy);
                }

                return true;
            }
        }

        abstract class ParallelColourProcess : ParallelProcess<bool, int>
        {
            protected readonly ColourMap _map;
            protected readonly Color[][] _colour0;
            protected readonly Color[][] _colour1;

            protected ParallelColourProcess(ColourMap map)
            {
                _map = map;
                // The source is flattened once into a colour array, so subclasses read plain
                // colours regardless of which channels are constant.
                _colour0 = map.ToColourArray();
                // The output is separate from the input, so a column worker never reads values
                // another worker has already written. DeepPink is only a filler that every cell
                // overwrites.
                _colour1 = ArrayEx.Create(Colors.DeepPink, map.Width, map.Height);
            }

            public Color[][] OriginalColourArray => _colour0;
            public Color[][] ModifiedColourArray => _colour1;
        }
        sealed class ParallelInverter : ParallelColourProcess
        {
            readonly bool _maintainLuminance;

            public ParallelInverter(ColourMap map, bool maintainLuminance) : base(map)
            {
                _maintainLuminance = maintainLuminance;
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _colour0[x][y].Invert(_maintainLuminance);
                }

                return true;
            }
        }
        sealed class ParallelGamma : ParallelColourProcess
        {
            public ParallelGamma(ColourMap map) : base(map)
            {
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _colour0[x][y].Gamma(2.2f);
                }

                return true;
            }
        }
        sealed class ParallelUngamma : ParallelColourProcess
        {
            public ParallelUngamma(ColourMap map) : base(map)
            {
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _colour0[x][y].Ungamma(2.2f);
                }

                return true;
            }
        }
        sealed class ParallelToneMapper : ParallelColourProcess
        {
            public ParallelToneMapper(ColourMap map) : base(map)
            {
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _colour0[x][y].ToLowDynamicRange();
                }

                return true;
            }
        }
        sealed class ParallelTabulator : ParallelColourProcess
        {
            readonly SampleSet<Color> _table;
            readonly KdTree _tree;

            public ParallelTabulator(ColourMap map, SampleSet<Color> table, KdTree tree) : base(map)
            {
                _table = table;
                _tree = tree;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    int index = _tree.Find(Project(_colour0[x][y]), 0.0, Double.MaxValue, null);
                    _colour1[x][y] = _table[index];
                }

                return true;
            }
        }
        sealed class ParallelSetHue : ParallelColourProcess
        {
            readonly float _value;
            public ParallelSetHue(ColourMap map, float value) : base(map)
            {
                _value = value;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    // Each pixel is converted to HSL, one component is replaced, and the result is
                    // converted back to RGB on assignment.
                    var col = (ColorHSL)_colour0[x][y];
                    col.H = _value;
                    _colour1[x][y] = col;
                }

                return true;
            }
        }
        sealed class ParallelSetSat : ParallelColourProcess
        {
            readonly float _value;
            public ParallelSetSat(ColourMap map, float value) : base(map)
            {
                _value = value;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    var col = (ColorHSL)_colour0[x][y];
                    col.S = _value;
                    _colour1[x][y] = col;
                }

                return true;
            }
        }
        sealed class ParallelSetLum : ParallelColourProcess
        {
            readonly float _value;
            readonly LuminanceMetric _metric;

            public ParallelSetLum(ColourMap map, LuminanceMetric metric, float value) : base(map)
            {
                _metric = metric;
                _value = value;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _colour0[x][y].SetLuminance(_value, _metric);
                }

                return true;
            }
        }
        sealed class ParallelModifier : ParallelColourProcess
        {
            readonly Func<Color, Color> _mod;

            public ParallelModifier(ColourMap map, Func<Color, Color> modifier) : base(map)
            {
                _mod = modifier;
            }

            protected override bool Process(int x, CancellationToken token)
            {
                for (int y = 0; y < _map.Height; y++)
                {
                    _colour1[x][y] = _mod(_colour0[x][y]);
                }

                return true;
            }
        }

        sealed class ParallelMerger : ParallelProcess<bool, int>
        {
            readonly Color[][] _array;
            readonly NumberMap _r;
            readonly NumberMap _g;
            readonly NumberMap _b;
            readonly NumberMap _a;

            public ParallelMerger(Color[][] array, ColourMap map)
            {
                _array = array;
                _r = map.R;
                _g = map.G;
                _b = map.B;
                _a = map.A;
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                // Constant channel values are read once per column; only the non-constant channels
                // are reread for each pixel.
                double r = _r.Constant;
                double g = _g.Constant;
                double b = _b.Constant;
                double a = _a.Constant;
                
                for (int y = 0; y < _r.Height; y++)
                {
                    if (!_r.IsConstant) { r = _r.Map[x][y]; }
                    if (!_g.IsConstant) { g = _g.Map[x][y]; }
                    if (!_b.IsConstant) { b = _b.Map[x][y]; }
                    if (!_a.IsConstant) { a = _a.Map[x][y]; }
                    // Each worker writes only its own column x, so no locking is needed on the
                    // shared array.
                    _array[x][y] = new Color((float)r, (float)g, (float)b, (float)a);
                }

                return true;
            }
        }
        sealed class ParallelBlitter : ParallelProcess<bool, int>
        {
            readonly BitmapData _data;
            readonly NumberMap _r;
            readonly NumberMap _g;
            readonly NumberMap _b;
            readonly NumberMap _a;

            public ParallelBlitter(ColourMap map, BitmapData data)
            {
                _data = data;
                _r = map.R;
                _g = map.G;
                _b = map.B;
                _a = map.A;
            }

            protected override bool Process(int x, System.Threading.CancellationToken token)
            {
                for (int y = 0; y < _r.Height; y++)
                {
                    // SetPixel is called with the lock taken in ToBitmap, and each worker writes a
                    // separate column.
                    _data.SetPixel(x, y, new Color(
                      (float)_r[x, y],
                      (float)_g[x, y],
                      (float)_b[x, y],
                      (float)_a[x, y]
                    ));
                }

                return true;
            }
        }
        #endregion
    }
}
