/*
 * Produces tileable 100-pixel hatch textures in three patterns, whose inked share grows with a
 * strength between 0 and 1, and shares drawn bitmaps between instances through a static cache.
 * Each constructor ends in DrawOrRetrieveTexture, which looks up a key built from all four
 * settings. On a miss it draws through DrawTexture, which picks the pattern method.
 */
using System.Collections.Concurrent;
using Grasshopper2.Extensions;

namespace Eto.Drawing {
    /// <summary>
    /// Defines a texture where foreground pixels have one colour and value, and the
    /// background pixels have another. The texture can be subjectively varied to form
    /// a hatch density. This type is immutable.
    /// </summary>
    public sealed class Motif {
        public const float Scale = 0.25f;
        private const int TextureSize = 100;

        #region Caching

        /// <summary>
        /// Shared by all instances and threads, so a Motif may hold the same bitmap object as
        /// others with a matching key.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Bitmap> _cache
            = new ConcurrentDictionary<string, Bitmap>();

        #endregion Caching

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="Motif"/> class.
        /// </summary>
        /// <param name="flavour"></param>
        /// <param name="strength"></param>
        /// <param name="colour"></param>
        /// <remarks>The foreground colour of the hatch will be the <paramref name="colour"/>,
        /// and the background colour will be <see cref="Colors.Transparent"/>.</remarks>
        public Motif(MotifFlavour flavour, MotifStrength strength, Color colour)
            : this(flavour, StrengthToFloat(strength), Colors.Transparent, colour) {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Motif"/> class.
        /// </summary>
        /// <param name="flavour"></param>
        /// <param name="strength"></param>
        /// <param name="background"></param>
        /// <param name="foreground"></param>
        /// <remarks>Using the given colours, the hatch will span across the whole
        /// extent of the parent geometry,  under clipping.
        /// </remarks>
        public Motif(MotifFlavour flavour, float strength, Color background, Color foreground) {
            Flavour = flavour;
            Strength = strength;
            Background = background;
            Foreground = foreground;
            // The texture is fetched or drawn eagerly, so every constructor call either hits the
            // cache or draws a bitmap.
            Texture = DrawOrRetrieveTexture(flavour, strength, background, foreground);
        }

        #endregion Constructors

        /// <summary>
        /// Presets map to 0.25, 0.5 and 0.75; any other value throws.
        /// </summary>
        private static float StrengthToFloat(MotifStrength strength) {
            switch (strength) {
                case MotifStrength.Weak:
                    return Scale;

                case MotifStrength.Medium:
                    return 0.5F;

                case MotifStrength.Strong:
                    return 0.75F;

                default:
                    throw new System.ArgumentOutOfRangeException(nameof(strength), strength, null);
            }
        }

        #region Properties

        public MotifFlavour Flavour { get; }
        public float Strength { get; }
        public Color Background { get; }
        public Color Foreground { get; }
        public Bitmap Texture { get; }

        #endregion Properties

        #region Methods

        private static Bitmap DrawOrRetrieveTexture(MotifFlavour flavour, float strength, Color background, Color foreground) {
            // Strength is rounded to two decimals here, so 0.501 and 0.504 share whichever texture
            // was drawn first.
            var key = $"{flavour}:{strength:0.00}:{background}:{foreground}";
            if (_cache.TryGetValue(key, out var bmp)) {
                return bmp;
            }

            bmp = DrawTexture(flavour, strength, background, foreground);
            // More than 64 entries drops the whole cache before adding, keeping it near 65
            // entries; bitmaps already handed out stay with their instances.
            if (_cache.Count > 64) {
                _cache.Clear();
            }

            // If another thread added this key meanwhile, TryAdd keeps that entry and this call
            // returns its own uncached bitmap.
            _cache.TryAdd(key, bmp);
            return bmp;
        }

        private static Bitmap DrawTexture(MotifFlavour flavour, float strength, Color background, Color foreground) {
            if (strength <= 0) {
                var bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
                using (var graphics = new Graphics(bitmap)) {
                    graphics.Clear(background);
                }

                return bitmap;
            }

            // Solid fills are chosen before the flavour is checked, so an unrecognised flavour
            // throws only for strengths strictly between 0 and 1.
            if (strength >= 1) {
                var bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
                using (var graphics = new Graphics(bitmap)) {
                    graphics.Clear(foreground);
                }

                return bitmap;
            }

            switch (flavour) {
                case MotifFlavour.Lines:
                    return DrawLineTexture(strength, background, foreground);

                case MotifFlavour.Dots:
                    return DrawDotsTexture(strength, background, foreground);

                case MotifFlavour.Grid:
                    return DrawGridTexture(strength, background, foreground);

                default:
                    throw new System.ArgumentException($"Unrecognised hatch flavour: {flavour}");
            }
        }

        private static Bitmap DrawLineTexture(float strength, Color background, Color foreground) {
            var bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bitmap)) {
                // Diagonals 20 pixels apart vertically lie 10√2 apart perpendicularly, so this
                // width makes strength the inked fraction; 0.5 gives lines about 7.07 pixels wide.
                var thickness = 10F * (float)System.Math.Sqrt(2) * strength;
                graphics.Clear(background);

                using (var pen = new Pen(foreground, thickness)) {
                    // Eleven 45-degree lines with offsets 20 to 220 run from x = −20 to x = 120,
                    // overhanging every edge; 20 divides 100, so they meet across tile seams.
                    for (int i = 20; i < 2 * TextureSize + 40; i += 20) {
                        var start = new Point(-20, i);
                        var end = start.Move(TextureSize + 40, -(TextureSize + 40));
                        graphics.DrawLine(pen, start, end);
                    }
                }

                return bitmap;
            }
        }

        private static Bitmap DrawDotsTexture(float strength, Color background, Color foreground) {
            var bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bitmap)) {
                // Medium gives radius 12.5; at 0.75 the radius 18.75 exceeds half the 25√2 gap
                // between diagonal neighbours, so dots overlap.
                var radius = 25 * strength;
                // Corner and edge-midpoint dots are cut by the tile edge and complete each other
                // when tiled; the centre and four quarter points fill the lattice.
                var points = new[] {
                    new Point(0, 0),
                    new Point(50, 0),
                    new Point(TextureSize, 0),
                    new Point(25, 25),
                    new Point(75, 25),
                    new Point(0, 50),
                    new Point(50, 50),
                    new Point(TextureSize, 50),
                    new Point(25, 75),
                    new Point(75, 75),
                    new Point(0, TextureSize),
                    new Point(50, TextureSize),
                    new Point(TextureSize, TextureSize),
                };

                graphics.Clear(background);

                using (var brush = new SolidBrush(foreground)) {
                    foreach (var point in points) {
                        graphics.FillCircle(brush, new CircleF(point, radius));
                    }
                }

                return bitmap;
            }
        }

        private static Bitmap DrawGridTexture(float strength, Color background, Color foreground) {
            var bitmap = new Bitmap(TextureSize, TextureSize, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bitmap)) {
                graphics.Clear(background);

                // Width is strength times the 20-pixel line period, so strength is the inked
                // fraction of each band; 0.5 gives 10-pixel lines.
                using (var pen = new Pen(foreground, strength * TextureSize / 5F)) {
                    // Six lines per direction at 0 to 100 overshoot the tile by 20; the inner
                    // halves of the lines on 0 and 100 join up when the tile repeats.
                    for (int i = 0; i <= TextureSize; i += 20) {
                        graphics.DrawLine(pen, new Point(i, -20), new PointF(i, TextureSize + 20F));
                        graphics.DrawLine(pen, new Point(-20, i), new PointF(TextureSize + 20F, i));
                    }
                }

                return bitmap;
            }
        }

        #endregion Methods
    }
}
