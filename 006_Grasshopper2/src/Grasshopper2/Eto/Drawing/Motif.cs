/*
 * Builds and caches 100 by 100 pixel textures that repeat diagonal lines, dots or a grid in a
 * foreground colour over a background colour. Both constructors lead to the four-argument one. It
 * stores its inputs and gets the bitmap from DrawOrRetrieveTexture. That method checks a static
 * cache shared by every instance and thread, and otherwise draws the bitmap through DrawTexture,
 * which picks either a solid fill or one of three pattern painters. The enum constructor maps its
 * strength to 0.25, 0.5 or 0.75 and uses a transparent background.
 */
using System;
using System.Collections.Concurrent;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.Eto.Drawing
{
    /// <summary>
    /// Represents a motif -- a design that repeats in some way.
    /// </summary>
    /// <since>7.0</since>
    public sealed class Motif
    {
        /// <summary>
        /// Gets the strength used for weak motifs.
        /// </summary>
        public const float Scale = 0.25f;

        /// <summary>
        /// Edge length of every texture in pixels; the pattern painters' hard-coded coordinates are
        /// laid out for this size.
        /// </summary>
        private const int TextureSize = 100;

        /// <summary>
        /// Shared by all Motif instances, so motifs whose keys match receive the same Bitmap
        /// object.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Bitmap> _cache = new ConcurrentDictionary<string, Bitmap>();

        /// <summary>
        /// Initializes a new motif.
        /// </summary>
        /// <param name="flavour">The style of the motif.</param>
        /// <param name="strength">The strength of the effect.</param>
        /// <param name="colour">The colour of the motif.</param>
        public Motif(MotifFlavour flavour, MotifStrength strength, Color colour)
        : this(flavour, StrengthToFloat(strength), Colors.Transparent, colour)
        {
        }

        /// <summary>
        /// Any value other than the three named members throws ArgumentOutOfRangeException.
        /// </summary>
        private static float StrengthToFloat(MotifStrength strength)
        {
            switch (strength)
            {
                case MotifStrength.Weak:
                    return Scale;
                case MotifStrength.Medium:
                    return 0.5f;
                case MotifStrength.Strong:
                    return 0.75f;
                default:
                    throw new ArgumentOutOfRangeException(nameof(strength), strength, null);
            }
        }

        /// <summary>
        /// Initializes a new motif.
        /// </summary>
        /// <param name="flavour">The style of the motif.</param>
        /// <param name="strength">The strength of the effect (0->1 relative).</param>
        /// <param name="background">The background colour.</param>
        /// <param name="foreground">The foreground colour.</param>
        public Motif(MotifFlavour flavour, float strength, Color background, Color foreground)
        {
            Flavour = flavour;
            Strength = strength;
            Background = background;
            Foreground = foreground;

            // Computed once here; the bitmap may be the same object another motif with equal
            // inputs already holds.
            Texture = DrawOrRetrieveTexture(flavour, strength, background, foreground);
        }

        /// <summary>
        /// Gets the motif flavour.
        /// </summary>
        public MotifFlavour Flavour
        {
            get;
        }

        /// <summary>
        /// Gets the motif strength.
        /// </summary>
        public float Strength
        {
            get;
        }

        /// <summary>
        /// Gets the motif background colour.
        /// </summary>
        public Color Background
        {
            get;
        }

        /// <summary>
        /// Gets the motif foreground colour.
        /// </summary>
        public Color Foreground
        {
            get;
        }

        /// <summary>
        /// Gets the motif texture.
        /// </summary>
        public Bitmap Texture
        {
            get;
        }

        private static Bitmap DrawOrRetrieveTexture(MotifFlavour flavour, float strength, Color background, Color foreground)
        {
            // Strength is rounded to two decimals in the key, so 0.499 and 0.501 both map to
            // "0.50" and share whichever texture was drawn first.
            string key = $"{flavour}:{strength:0.00}:{background}:{foreground}";
            if (_cache.TryGetValue(key, out Bitmap b))
            {
                return b;
            }

            // If two threads miss on the same key, both draw; TryAdd keeps the first bitmap, but
            // each caller still returns its own.
            b = DrawTexture(flavour, strength, background, foreground);

            // We don't care much about resources, just don't go crazy with garbage.
            if (_cache.Count > 64)
            {
                _cache.Clear();
            }

            _cache.TryAdd(key, b);

            return b;
        }

        private static Bitmap DrawTexture(MotifFlavour flavour, float strength, Color background, Color foreground)
        {
            // Strength at or below 0 gives a plain background square and strength at or above 1 a
            // plain foreground one, whatever the flavour, so an unknown flavour only throws for
            // strengths strictly between.
            if (strength <= 0)
            {
                // turned off, use the background colour
                Bitmap bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
                using (Graphics g = new Graphics(bitmap))
                {
                    g.Clear(background);
                }

                return bitmap;
            }

            if (strength >= 1)
            {
                // fully on, use the foreground colour
                Bitmap bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
                using (Graphics g = new Graphics(bitmap))
                {
                    g.Clear(foreground);
                }

                return bitmap;
            }

            switch (flavour)
            {
                case MotifFlavour.Lines:
                    return DrawLineTexture(strength, background, foreground);

                case MotifFlavour.Dots:
                    return DrawDotsTexture(strength, background, foreground);

                case MotifFlavour.Grid:
                    return DrawGridTexture(strength, background, foreground);

                default:
                    throw new ArgumentException($"Unrecognised hatch flavour: {flavour}");
            }
        }

        private static Bitmap DrawLineTexture(float strength, Color background, Color foreground)
        {
            const int n = TextureSize;
            Bitmap bitmap = new Bitmap(n, n, PixelFormat.Format32bppRgba);
            using (Graphics g = new Graphics(bitmap))
            {
                // Lines at 45 degrees spaced 20 pixels vertically are about 14.14 pixels apart, so
                // this width makes strength the covered fraction; at 0.5 the width is about 7.07.
                float width = 10f * (float) Math.Sqrt(2) * strength;

                g.Clear(background);

                using (Pen pen = new Pen(foreground, thickness: width))
                {
                    // For i from 20 to 220, each line runs from (-20, i) to (120, i - 140) and
                    // overshoots the square; i = 20 passes (0, 0) and i = 220 passes (100, 100),
                    // so the corners match and the texture tiles.
                    for (int i = 20; i < 240; i += 20)
                    {
                        Point start = new Point(-20, i);
                        Point end = start.Move(140, -140);

                        g.DrawLine(pen, start, end);
                    }
                }
            }

            return bitmap;
        }

        private static Bitmap DrawDotsTexture(float strength, Color background, Color foreground)
        {
            const int n = TextureSize;
            Bitmap bitmap = new Bitmap(n, n, PixelFormat.Format32bppRgba);
            using (Graphics g = new Graphics(bitmap))
            {
                // Dots sit at the corners, edge midpoints, centre and quarter points, forming a
                // staggered 50-pixel lattice whose edge dots are cut and completed by neighbouring
                // tiles.
                Point[] centres =
                {
                    new Point(00, 00),
                    new Point(50, 00),
                    new Point(100, 00),
                    new Point(25, 25),
                    new Point(75, 25),
                    new Point(00, 50),
                    new Point(50, 50),
                    new Point(100, 50),
                    new Point(25, 75),
                    new Point(75, 75),
                    new Point(00, 100),
                    new Point(50, 100),
                    new Point(100, 100),
                };

                g.Clear(background);

                using (SolidBrush brush = new SolidBrush(foreground))
                {
                    foreach (Point centre in centres)
                    {
                        // Radius is 25 times strength; at 0.5 each dot is 12.5 pixels in radius.
                        g.FillCircle(brush, new CircleF(centre, 25f * strength));
                    }
                }
            }

            return bitmap;
        }

        private static Bitmap DrawGridTexture(float strength, Color background, Color foreground)
        {
            int n = TextureSize;
            Bitmap bitmap = new Bitmap(n, n, PixelFormat.Format32bppRgba);
            using (Graphics g = new Graphics(bitmap))
            {
                g.Clear(background);

                // Lines are 20 pixels apart and 20 times strength wide, so at 0.25 each is 5
                // pixels. i includes both 0 and 100, and lines run from -20 to 120, so the
                // half-strokes on opposite edges join when tiled.
                using (Pen pen = new Pen(foreground, strength * 20))
                {
                    for (int i = 0; i <= TextureSize; i += 20)
                    {
                        g.DrawLine(pen, new Point(i, -20), new PointF(i, 120));
                        g.DrawLine(pen, new Point(-20, i), new PointF(120, i));
                    }
                }
            }

            return bitmap;
        }
    }
}
