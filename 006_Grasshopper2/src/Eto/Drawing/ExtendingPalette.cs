using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Extensions;

namespace Eto.Drawing {
    /// <summary>
    /// Defines a palette which can be (infinitely) extended by interpolation of the existing
    /// entries.
    /// </summary>
    public sealed class ExtendingPalette {
        private readonly SpatialTree<Color> _palette;

        /// <summary>
        /// Generates colours from the given indices of the standard Open Colour palette.
        /// </summary>
        /// <param name="indices">From <c>0</c> to <c>9</c>.</param>
        /// <returns>A palette of the specified indices of the Open Colour palette.</returns>
        public static ExtendingPalette CreateOpenColorPalette(params int[] indices) {
            // Primitive colour order: Red, Pink, Grape, Violet, Indigo, Blue, Cyan, Teal, Green, Lime, Yellow, Orange.
            // Instead, use complementary colour order so that we build colours which are progressively more
            // different to each other.
            var colors = new[]{
                OpenColor.Family.Blue,
                OpenColor.Family.Yellow,
                OpenColor.Family.Pink,
                OpenColor.Family.Lime,
                OpenColor.Family.Grape,
                OpenColor.Family.Orange,
                OpenColor.Family.Teal,
                OpenColor.Family.Red,
                OpenColor.Family.Green,
                OpenColor.Family.Indigo,
                OpenColor.Family.Cyan
            };

            // There may be a counter algorithm that doesn't need to allocate
            // an array, but this allows N indices with no mod required:
            if (indices.IsNullOrEmpty()) {
                // If no indices are given, three shade levels are used, giving 33 base colours.
                indices = new[] { 6, 3, 9 };
            }

            // The shade index is the outer loop, so every family at the first shade comes before
            // any family at the next shade. For example, with indices {6, 3}, entry 11 is Blue at
            // shade 3.
            var initial = new Color[colors.Length * indices.Length];
            for (int i = 0; i < indices.Length; i++) {
                for (int j = 0; j < colors.Length; j++) {
                    initial[(i * colors.Length) + j] = OpenColor.Create(colors[j], indices[i]);
                }
            }

            return new(initial);
        }

        /// <summary>
        /// Generates <paramref name="samples"/> number of colours from the given gradient.
        /// </summary>
        /// <param name="gradient">The gradient to sample.</param>
        /// <param name="samples">Number of samples to take of the gradient.</param>
        /// <returns>A palette with <paramref name="samples"/> number of colours.</returns>
        public static ExtendingPalette CreateGradientPalette(Grasshopper2.Types.Colour.Gradient gradient, int samples) {
            var initial = new Color[samples];
            // A single sample would make the interval zero-length. Widening it to [-1, 1] keeps
            // the remap finite, and sample 0 then takes the colour from the middle of the
            // gradient.
            int min = 0, max = samples - 1;
            if (max == min) {
                // Band-aid to prevent NaN. Gradient will always be now be non-zero interval:
                min--;
                max++;
            }
            gradient = gradient.Remap(min, max);
            for (int i = 0; i < samples; i++) {
                initial[i] = gradient.ColourAt(i);
            }

            return new(initial);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="ExtendingPalette"/> class.
        /// </summary>
        /// <param name="initial">The initial set of colours to base the palette upon, initialising to blue if the
        /// set is empty, or if it is <see langword="null"/>.</param>
        public ExtendingPalette(params Color[] initial) {
            // A palette that is never empty lets the indexer always find a nearest neighbour.
            if (initial.IsNullOrEmpty()) {
                initial = new[] { OpenColor.Blue6 };
            }

            // Colours are kept in a spatial tree in non-linear RGB, so nearest-colour lookups and
            // distances are measured in that space.
            _palette = CommonTrees.ColourTree(ChannelMapping.RgbNonLinear, initial);
        }

        /// <summary>
        /// Gets the colour at the given index of this palette. The index is any non-negative integer
        /// such as <c>int.MaxValue</c>, and is scalable to large values quite efficiently because an
        /// internal palette is grown to accommodate the wanted value.
        /// </summary>
        /// <param name="index">The wanted index which can be any non-negative integer, and is scalable
        /// to large values quite efficiently.</param>
        /// <returns>Colour at that index.</returns>
        public Color this[int index] {
            get {
                // Grows the palette one colour at a time until it reaches the requested index.
                // Each new colour is kept, so later lookups at or below that index cost nothing
                // more.
                while (index >= _palette.Count) {
                    // Sample a number of random colours and keep the one furthest from
                    // its nearest neighbour in the current palette:
                    var rand = new MathNet.Numerics.Random.Xoshiro256StarStar(_palette.Count);
                    var maxsearch = new Grasshopper2.Maths.MaximumSearch<Color>();
                    // The number of candidate colours grows with the palette size, held between 16
                    // and 1024.
                    for (int i = 0; i < _palette.Count.Clip(16, 1024); i++) {
                        // Lightness is limited to between 0.1 and 0.9 so that near-black and
                        // near-white candidates are never produced.
                        var ncol = new ColorHSL((float)rand.NextDouble(0, 360), (float)rand.NextDouble(0, 1), (float)rand.NextDouble(0.1, 0.9), 1f);
                        var nind = _palette.NearestItem(ncol);
                        var dist = _palette.Distance(_palette[nind], ncol);
                        maxsearch.Consider(dist, ncol);
                    }

                    // Keeps the candidate that lies furthest from its nearest existing colour,
                    // which spreads the palette out.
                    _palette.Add(maxsearch.Instance);
                }

                return _palette[index];
            }
        }
    }
}
