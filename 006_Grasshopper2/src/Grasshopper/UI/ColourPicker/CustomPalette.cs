/*
 * Holds a rectangular grid of colour entries in which a few cells are seeded and the rest are
 * filled at construction by distance-weighted averaging in Lab space, so no cell stays empty
 * afterwards. Draw lays the cells out inside the given bounds and stores their rectangles for
 * EntryAt and Bounds. It then hands each entry its eight neighbours so the entry can decide which
 * edges to separate. EntryAt therefore reflects the layout of the most recent Draw.
 */
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using System;
using System.Collections.Generic;
using System.Linq;

using static Grasshopper.Types.Colour.ColourConversions;

namespace Grasshopper.UI.ColourPicker
{
    public sealed class CustomPalette
    {
        #region Constructors

        /// <summary>
        /// Indexed as [row][column]; every cell is non-null once the constructor finishes.
        /// </summary>
        private readonly CustomPaletteEntry[][] _grid;
        /// <summary>
        /// Cell rectangles from the last Draw, left Empty until the first one.
        /// </summary>
        private readonly RectangleF[][] _layout;

        public CustomPalette() : this(DefaultSize, DefaultSize, DefaultEntries)
        {
        }
        public CustomPalette(int rows, int columns, IEnumerable<CustomPaletteEntry> entries)
        {
            if (rows <= 0)
                throw new ArgumentException("At least one row is required.");
            if (columns <= 0)
                throw new ArgumentException("At least one column is required.");

            _grid = ArrayEx.Create<CustomPaletteEntry>(null, rows, columns);
            _layout = ArrayEx.Create(RectangleF.Empty, rows, columns);
            // Counts placed entries, duplicates included; a later entry at the same cell replaces
            // the earlier one.
            int lost = 0;
            foreach (var entry in entries)
            {
                // Negative indices cannot reach here because CustomPaletteEntry rejects them.
                if (entry == null) continue;
                if (entry.Row >= rows) throw new IndexOutOfRangeException("Entry row exceeds palette row count.");
                if (entry.Column >= columns) throw new IndexOutOfRangeException("Entry column exceeds palette column count.");

                // We normalise all "self made" entries to this class here.
                if (entry.IsSpecified) _grid[entry.Row][entry.Column] = entry;
                else _grid[entry.Row][entry.Column] = new CustomPaletteEntry(entry.Row, entry.Column, entry.Colour);

                // Rebuilt entries come from the public constructor, so every placed entry ends up
                // specified and draws the seed marker.
                ++lost;
            }
            // Without a seed the first empty cell would become white and every later cell would
            // average only white cells.
            if (lost == 0) throw new ArgumentException("Custom entries collection must contain at least one custom entry.");

            // Interpolate any missing neighbours, repeating main fill along the way.
            InterpolateMissingEntries(_grid, true);
        }

        public static int DefaultSize => 5;
        /// <summary>
        /// 13 seed colours across the 5 by 5 default grid; the remaining 12 cells are interpolated.
        /// </summary>
        public static IEnumerable<CustomPaletteEntry> DefaultEntries
        {
            get
            {
                return new[]
                {
                    new CustomPaletteEntry(0, 0, Colors.White), // white
                    new CustomPaletteEntry(3, 0, Colors.Gray), // gray
                    new CustomPaletteEntry(4, 0, Colors.Black), // black

                    new CustomPaletteEntry(0, 2, Colors.Gold), // gold
                    new CustomPaletteEntry(0, 3, Colors.YellowGreen), // yellow green
                    new CustomPaletteEntry(0, 4, Colors.Teal), // teal
                    new CustomPaletteEntry(1, 2, Colors.SeaGreen), // sea green
                    new CustomPaletteEntry(2, 3, Colors.DeepSkyBlue), // deep sky blue
                    new CustomPaletteEntry(2, 4, Colors.DeepPink), // deep pink
                    new CustomPaletteEntry(3, 4, Colors.Navy), // navy
                    new CustomPaletteEntry(3, 3, Colors.Brown), // brown
                    new CustomPaletteEntry(4, 3, Colors.MediumVioletRed), // medium violet red
                    new CustomPaletteEntry(4, 4, Colors.Purple) // purple
                };
            }
        }
        public static IIcon PaletteIcon()
        {
            return new VectorIcon(new Builder(48));
        }

        #endregion

        #region Interpolation

        /// <summary>
        /// Scans row by row and writes each result straight into the grid, so cells filled earlier
        /// join the average for later ones; results are marked unspecified. Because the solver
        /// always returns true, every empty cell gets filled.
        /// </summary>
        private static int InterpolateMissingEntries(CustomPaletteEntry[][] grid, bool useLabInterpolation)
        {
            int solved = 0;
            for (int row = 0; row < grid.Length; row++)
            {
                for (int col = 0; col < grid[0].Length; col++)
                {
                    if (grid[row][col] != null) continue;

                    if (InterpolateNeighbourSolve(grid, row, col, useLabInterpolation, out var colour))
                    {
                        grid[row][col] = new CustomPaletteEntry(row, col, colour, false);
                        solved++;
                    }
                }
            }
            return solved;
        }
        /// <summary>
        /// Averages every non-null cell with inverse-cube weights, 1 / (|row difference|³ + |column
        /// difference|³). A cell one step away gets weight 1 and one at offset (2, 1) gets 1/9, so
        /// near cells dominate.
        /// </summary>
        private static bool InterpolateNeighbourSolve(CustomPaletteEntry[][] grid, int row, int col, bool useLab, out Color colour)
        {
            float r = 0.0f;
            float g = 0.0f;
            float b = 0.0f;
            float divider = 0.0f;

            // Loop over whole grid at the moment, building a really big average.
            for (int y = 0; y < grid.Length; y++)
            {
                for (int x = 0; x < grid[0].Length; x++)
                {
                    if (grid[y][x] == null) continue;

                    var rgb = grid[y][x].Colour;
                    float red = rgb.R;
                    float green = rgb.G;
                    float blue = rgb.B;

                    // Pick up into better colour space for more useful interpolation.
                    if (useLab)
                    {
                        Rgb_Xyz(red, green, blue, out var xx, out var yy, out var zz);
                        Xyz_Lab(xx, yy, zz, out red, out green, out blue);
                    }

                    // We are using inverted cube weighting, it may be worth considering alternatives for future.
                    var dX = y - row;
                    var dY = x - col;

                    double m = Math.Abs(dX * dX * dX) + Math.Abs(dY * dY * dY);
                    // The sum is zero only at the target cell itself, whose colour is then
                    // returned unchanged.
                    if (m <= 0.0) { colour = rgb; return true; }

                    m = 1.0 / m;
                    divider += (float)m;

                    r += (float)m * red;
                    g += (float)m * green;
                    b += (float)m * blue;
                }
            }

            // No contributions, which happens only when the grid has no non-null cell, yields
            // white.
            if (divider <= 0)
            {
                colour = Colors.White;
                return true;
            }

            divider = 1.0f / divider;
            r *= divider;
            g *= divider;
            b *= divider;

            // The averaged Lab values are converted back to RGB and each channel is clipped to
            // 0..1; the source alpha is not carried over.
            if (useLab)
            {
                Lab_Xyz(r, g, b, out var xx, out var yy, out var zz);
                Xyz_Rgb(xx, yy, zz, out r, out g, out b);
            }

            colour = new Color(r.Clip(0, 1), g.Clip(0, 1), b.Clip(0, 1));
            return true;
        }

        #endregion

        #region Properties

        public int Rows => _grid.Length;
        /// <summary>
        /// Assumes all rows share the length of row 0.
        /// </summary>
        public int Columns => _grid[0].Length;
        public RectangleF Bounds { get; private set; }
        public CustomPaletteEntry this[int row, int column] => _grid[row][column];
        /// <summary>
        /// Yields lazily in row order and relies on there being no null cells.
        /// </summary>
        public IEnumerable<CustomPaletteEntry> SpecifiedEntries
        {
            get
            {
                for (int x = 0; x < _grid.Length; x++)
                {
                    for (int y = 0; y < _grid[0].Length; y++)
                    {
                        if (_grid[x][y].IsSpecified)
                            yield return _grid[x][y];
                    }
                }
            }
        }

        #endregion

        #region Methods

        public CustomPaletteEntry EntryAt(PointF point)
        {
            return EntryAt(point, out _);
        }
        /// <summary>
        /// Searches row by row and returns the first cell whose last drawn rectangle contains the
        /// point; on a miss it returns null with Empty bounds.
        /// </summary>
        public CustomPaletteEntry EntryAt(PointF point, out RectangleF entryBounds)
        {
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    if (_layout[y][x].Contains(point, 0f))
                    {
                        entryBounds = _layout[y][x];
                        return _grid[y][x];
                    }
                }
            }

            entryBounds = RectangleF.Empty;
            return null;
        }

        public void Draw(Context context, RectangleF bounds)
        {
            // Make sure full grid fits inside bounds - truncating any abundance.
            bounds = bounds.ToInnerRectangle(new SizeF(Columns, Rows));
            // Kept so callers can see where the grid was last drawn.
            Bounds = bounds;

            // Calculate available columns / rows.
            float width = bounds.Width / Columns;
            float height = bounds.Height / Rows;

            // Prepare layout - typically "sticks" approximately to integral values from here on.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    // Origins are fractions of the full size rather than running sums of cell
                    // sizes; 100 wide with 5 columns gives left edges 0, 20, 40, 60 and 80, each
                    // 20 wide.
                    var alpha = col / (float)Columns;
                    var beta = row / (float)Rows;
                    alpha = bounds.Left + alpha * bounds.Width;
                    beta = bounds.Top + beta * bounds.Height;

                    _layout[row][col] = new RectangleF(alpha, beta, width, height).ToRectangle();
                }
            }

            // Build neighbour map as a relative list of coordinates.
            var rowOffset = new[] { -1, -1, -1, 0, 0, 1, 1, 1 };
            // The order NW, N, NE, W, E, SW, S, SE is what CustomPaletteEntry.Draw indexes into (1
            // north, 3 west, 4 east, 6 south), so reordering it breaks the edge logic.
            var colOffset = new[] { -1, 0, 1, -1, 1, -1, 0, 1 };

            // For each cell, check adjacent cells.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    // Pass null for "off grid" results, see convention in constructor / draw in entry.
                    var neighbours = new CustomPaletteEntry[8];
                    for (int i = 0; i < rowOffset.Length; i++)
                    {
                        var rr = row + rowOffset[i];
                        var cc = col + colOffset[i];
                        if (rr < 0 || rr >= Rows) continue;
                        if (cc < 0 || cc >= Columns) continue;
                        neighbours[i] = _grid[rr][cc];
                    }

                    // Dereferences every cell, which relies on the constructor having filled the
                    // whole grid.
                    _grid[row][col].Draw(context.Graphics, _layout[row][col], neighbours);
                }
            }
        }

        #endregion
    }
}
