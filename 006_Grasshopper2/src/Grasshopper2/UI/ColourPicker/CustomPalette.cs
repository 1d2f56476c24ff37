/*
 * Builds a fixed rows-by-columns grid of colour entries from a sparse set of given entries, fills
 * every empty cell by inverse-cube-distance weighting of the colours already in the grid (averaged
 * in Lab space), and paints the grid as cells. The constructor checks and places the given entries
 * before interpolation runs, so after construction no cell is null. Draw writes a rectangle for
 * each cell into a parallel layout array and into Bounds. EntryAt hit-tests against those
 * rectangles, so it reflects whatever Draw last painted.
 */
using System.Collections.Generic;
using MathNet.Numerics;
using Grasshopper2.Eto.Drawing;
using Eto.Drawing;
using System;
using Grasshopper2.UI.Flex;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Types.Colour;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.UI.ColourPicker
{
    public sealed class CustomPalette
    {
        /// <summary>
        /// Jagged array indexed [row][column] in which every row has the same length, so
        /// grid[0].Length serves as the column count throughout.
        /// </summary>
        readonly CustomPaletteEntry[][] _grid;
        /// <summary>
        /// Screen rectangle of each cell as last computed by Draw, with the same [row][column]
        /// shape as _grid; every rectangle is Empty until the first Draw.
        /// </summary>
        readonly RectangleF[][] _layout;

        public static int DefaultSize => 5;

        /// <summary>
        /// Thirteen entries for the default 5x5 grid, each given as (row, column, colour) with a
        /// fourth argument of true, whereas interpolated cells pass false; interpolation fills the
        /// remaining twelve cells.
        /// </summary>
        public static IEnumerable<CustomPaletteEntry> DefaultEntries
        {
            get
            {
                const int s = 0;

                return new CustomPaletteEntry[]
                {
                    // Greyscale special entries
                    new CustomPaletteEntry(s + 0, 0, Colors.White, true),
                    new CustomPaletteEntry(s + 3, 0, Colors.Gray, true),
                    new CustomPaletteEntry(s + 4, 0, Colors.Black, true),

                    // The first row of special entries:
                    new CustomPaletteEntry(s+ 0, 2, Colors.Gold, true),
                    new CustomPaletteEntry(s+ 0, 3, Colors.YellowGreen, true),
                    new CustomPaletteEntry(s+ 0, 4, Colors.Teal, true),

                    // A couple of interesting special entries:
                    new CustomPaletteEntry(s + 1, 2, Colors.SeaGreen, true),
                    new CustomPaletteEntry(s + 2, 3, Colors.DeepSkyBlue, true),
                    new CustomPaletteEntry(s + 2, 4, Colors.DeepPink, true),

                    // Some more special entries:
                    new CustomPaletteEntry(s + 3, 4, Colors.Navy, true),
                    new CustomPaletteEntry(s + 3, 3, Colors.Brown, true),
                    new CustomPaletteEntry(s + 4, 3, Colors.MediumVioletRed, true),

                    // Last corner entry:
                    new CustomPaletteEntry(s + 4, 4, Colors.Purple, true),
                };
            }
        }

        public static Grasshopper2.UI.Icon.IIcon PaletteIcon()
        {
            var builder = new Grasshopper2.UI.Icon.Vector.Builder(48);
            return new Grasshopper2.UI.Icon.Vector.VectorIcon(builder);
        }

        public CustomPalette()
          : this(DefaultSize, DefaultSize, DefaultEntries)
        {
        }

        /// <summary>
        /// Rows and columns must be positive and at least one non-null entry must be supplied,
        /// otherwise ArgumentException is thrown; an entry whose Row or Column reaches the grid
        /// size throws IndexOutOfRangeException.
        /// </summary>
        public CustomPalette(int rows, int columns, IEnumerable<CustomPaletteEntry> entries)
        {
            if (rows <= 0)
                throw new ArgumentException("At least one row is required.");

            if (columns <= 0)
                throw new ArgumentException("At least one column is required.");

            _grid = ArrayEx.Create<CustomPaletteEntry>(null, rows, columns);
            _layout = ArrayEx.Create<RectangleF>(RectangleF.Empty, rows, columns);

            int entriesFilled = 0;
            foreach (CustomPaletteEntry entry in entries)
            {
                // Null entries are skipped and do not count towards the one-entry minimum.
                if (entry == null)
                    continue;

                if (entry.Row >= rows)
                    throw new IndexOutOfRangeException("Entry row exceeds palette row count.");

                if (entry.Column >= columns)
                    throw new IndexOutOfRangeException("Entry column exceeds palette column count.");

                // Entries that report IsSpecified are stored as given, while others are rebuilt
                // from their row, column and colour with the three-argument constructor. If two
                // entries share a cell, the later one overwrites the earlier, but both are
                // counted.
                if (entry.IsSpecified)
                    _grid[entry.Row][entry.Column] = entry;
                else
                    _grid[entry.Row][entry.Column] = new CustomPaletteEntry(entry.Row, entry.Column, entry.Colour);

                entriesFilled++;
            }

            if (entriesFilled == 0)
                throw new ArgumentException("Custom entries collection must contain at least one custom entry.");

            // Fill all undefined entries by inverse-distance weighting of the defined entries.
            InterpolateMissingEntries(_grid, true);
        }

        /// <summary>
        /// Visits cells in row-major order and fills each null cell, then returns how many it
        /// filled. Cells filled earlier in the pass are no longer null, so they act as samples for
        /// later cells and the result depends on the visiting order.
        /// </summary>
        static int InterpolateMissingEntries(CustomPaletteEntry[][] grid, bool useLabInterpolation)
        {
            int entriesFilled = 0;
            for (int x = 0; x < grid.Length; x++)
            {
                for (int y = 0; y < grid[0].Length; y++)
                {
                    if (grid[x][y] == null && InterpolateNeighbourSolve(grid, x, y, useLabInterpolation, out Color colour))
                    {
                        grid[x][y] = new CustomPaletteEntry(x, y, colour, false);
                        entriesFilled++;
                    }
                }
            }

            return entriesFilled;
        }

        /// <summary>
        /// Averages the colours of all non-null cells, weighting each by 1/(|dRow|^3 + |dCol|^3).
        /// For target (2,2), a cell at (2,3) gets weight 1/(0+1) = 1 while (0,0) gets 1/(8+8) =
        /// 1/16, so close cells dominate strongly. With useLab the average is taken over Lab
        /// components and converted back to RGB. The method always returns true.
        /// </summary>
        static bool InterpolateNeighbourSolve(CustomPaletteEntry[][] grid, int row, int col, bool useLab, out Color colour)
        {
            // Sample the defined entries:
            float r = 0.0f, g = 0.0f, b = 0.0f, invW = 0.0f;
            for (int x = 0; x < grid.Length; x++)
            {
                for (int y = 0; y < grid[0].Length; y++)
                {
                    if (grid[x][y] != null)
                    {
                        Color gridColour = grid[x][y].Colour;
                        float tR = gridColour.R, tG = gridColour.G, tB = gridColour.B;
                        // Each sample is converted on its own, so when useLab is set the weighted
                        // sums below accumulate L, a and b instead of RGB.
                        if (useLab)
                        {
                            ColourConversions.Rgb_Xyz(tR, tG, tB, out float x1, out float y1, out float z1);
                            ColourConversions.Xyz_Lab(x1, y1, z1, out tR, out tG, out tB);
                        }

                        float tX = x - row;
                        float tY = y - col;
                        float tW = Math.Abs(tX * tX * tX) + Math.Abs(tY * tY * tY);
                        // A zero weight means the sample sits on the target cell itself, so its
                        // colour is returned directly instead of dividing by zero.
                        if (tW <= 0)
                        {
                            colour = gridColour;
                            return true;
                        }

                        tW = 1.0f / tW;
                        invW += tW;

                        r += tW * tR;
                        g += tW * tG;
                        b += tW * tB;
                    }
                }
            }

            // This is reached only when the grid holds no non-null cell at all, and white is
            // returned.
            if (invW <= 0.0)
            {
                colour = Colors.White;
                return true;
            }

            float invW2 = 1.0f / invW;
            r *= invW2;
            g *= invW2;
            b *= invW2;

            if (useLab)
            {
                ColourConversions.Lab_Xyz(r, g, b, out float tmpR, out float tmpG, out float tmpB);
                ColourConversions.Xyz_Rgb(tmpR, tmpG, tmpB, out r, out g, out b);
            }

            // Values can fall outside 0..1 after the Lab round trip, so each channel is clipped
            // before an opaque colour is built.
            colour = new Color(r.Clip(0.0f, 1.0f), g.Clip(0.0f, 1.0f), b.Clip(0.0f, 1.0f), 1.0f);
            return true;
        }

        static int AxialSolveMissingEntries(CustomPaletteEntry[][] grid, bool useLabInterpolation)
        {
            int entriesFilled = 0;
            for (int x = 0; x < grid.Length; x++)
            {
                for (int y = 0; y < grid[0].Length; y++)
                {
                    if (grid[x][y] == null && AxialNeighbourSolve(grid, x, y, useLabInterpolation, out Color colour))
                    {
                        grid[x][y] = new CustomPaletteEntry(x, y, colour, false);
                        entriesFilled++;
                    }
                }
            }

            return entriesFilled;
        }

        /// <summary>
        /// Looks for the nearest specified entries on both sides of the cell, in its row and in its
        /// column. When a horizontal pair exists, their distances from the cell are normalised into
        /// weights w0 and w1 that sum to 1, and the method returns true. For example, columns 1 and
        /// 4 around column 2 give distances 1 and 2, so the weights are 1/3 and 2/3.
        /// </summary>
        static bool AxialNeighbourSolve(CustomPaletteEntry[][] grid, int row, int col, bool useLab, out Color colour)
        {
            colour = Colors.White;
            FindHorizontalNeighbours(grid, row, col, out CustomPaletteEntry entryH0, out CustomPaletteEntry entryH1);
            FindVerticalNeighbours(grid, row, col, out CustomPaletteEntry entryV0, out CustomPaletteEntry entryV1);

            bool found = false;

            if (entryH0 != null && entryH1 != null)
            {
                found = true;
                float r0 = entryH0.Colour.R, g0 = entryH0.Colour.G, b0 = entryH0.Colour.B;
                float r1 = entryH1.Colour.R, g1 = entryH1.Colour.G, b1 = entryH1.Colour.B;

                float w0 = Math.Abs(col - entryH0.Column);
                float w1 = Math.Abs(col - entryH1.Column);

                float invMag = 1.0f / (w0 + w1);
                w0 *= invMag;
                w1 *= invMag;
            }

            //that is, the solver was successful
            return found;
        }

        /// <summary>
        /// Scans left from col-1 and right from col+1 for the nearest IsSpecified entry in the row,
        /// ignoring interpolated ones. If either side has none, both outputs are reset to null, so
        /// callers receive a pair or nothing.
        /// </summary>
        static void FindHorizontalNeighbours(CustomPaletteEntry[][] grid, int row, int col, out CustomPaletteEntry entry0, out CustomPaletteEntry entry1)
        {
            entry0 = null;
            entry1 = null;
            for (int i = col - 1; i >= 0; i--)
            {
                if (grid[row][i] != null && grid[row][i].IsSpecified)
                {
                    entry0 = grid[row][i];
                    break;
                }
            }

            for (int i = col + 1; i < grid[0].Length; i++)
            {
                if (grid[row][i] != null && grid[row][i].IsSpecified)
                {
                    entry1 = grid[row][i];
                    break;
                }
            }

            if (entry0 == null || entry1 == null)
            {
                entry0 = null;
                entry1 = null;
            }
        }

        /// <summary>
        /// Column-wise counterpart of FindHorizontalNeighbours, scanning up and down from row.
        /// </summary>
        static void FindVerticalNeighbours(CustomPaletteEntry[][] grid, int row, int col, out CustomPaletteEntry entry0, out CustomPaletteEntry entry1)
        {
            entry0 = null;
            entry1 = null;
            for (int i = row - 1; i >= 0; i--)
            {
                if (grid[i][col] != null && grid[i][col].IsSpecified)
                {
                    entry0 = grid[i][col];
                    break;
                }
            }

            for (int i = row + 1; i < grid.Length; i++)
            {
                if (grid[i][col] != null && grid[i][col].IsSpecified)
                {
                    entry1 = grid[i][col];
                    break;
                }
            }

            if (entry0 == null || entry1 == null)
            {
                entry0 = null;
                entry1 = null;
            }
        }

        public int Rows => _grid.Length;

        /// <summary>
        /// Reads the length of row 0, which exists because the constructor rejects a zero row
        /// count.
        /// </summary>
        public int Columns => _grid[0].Length;

        public RectangleF Bounds { get; private set; }

        public CustomPaletteEntry this[int row, int column] => _grid[row][column];

        /// <summary>
        /// Lazily yields IsSpecified entries in row-major order. No null check is needed because
        /// construction leaves every cell filled.
        /// </summary>
        public IEnumerable<CustomPaletteEntry> SpecifiedEntries
        {
            get
            {
                for (int i = 0; i < _grid.Length; i++)
                {
                    for (int j = 0; j < _grid[0].Length; j++)
                    {
                        if (_grid[i][j].IsSpecified)
                            yield return _grid[i][j];
                    }
                }
            }
        }

        public CustomPaletteEntry EntryAt(PointF point)
        {
            return EntryAt(point, out RectangleF _);
        }

        /// <summary>
        /// Returns the first cell, in row-major order, whose rectangle from the last Draw contains
        /// the point, together with that rectangle. When no cell matches, it returns null and
        /// Empty.
        /// </summary>
        public CustomPaletteEntry EntryAt(PointF point, out RectangleF entryBounds)
        {
            for (int x = 0; x < Rows; x++)
            {
                for (int y = 0; y < Columns; y++)
                {
                    if (_layout[x][y].Contains(point, 0f))
                    {
                        entryBounds = _layout[x][y];
                        return _grid[x][y];
                    }
                }
            }

            entryBounds = RectangleF.Empty;
            return null;
        }

        public void Draw(Context context, RectangleF bounds)
        {
            // The column and row counts are passed as the size to fit inside the given bounds, and
            // the adjusted rectangle is kept in Bounds for callers.
            bounds = bounds.ToInnerRectangle(new SizeF(Columns, Rows));
            Bounds = bounds;

            float cellWidth = bounds.Width / Columns;
            float cellHeight = bounds.Height / Rows;

            for (int x = 0; x < Rows; x++)
            {
                for (int y = 0; y < Columns; y++)
                {
                    // Cell origins come from each cell's fractional position, not from adding
                    // cellWidth repeatedly. For example, a 160-wide area with 5 columns places
                    // column 2 at Left + 0.4 * 160 = Left + 64. ToRectangle then converts each
                    // cell to integer coordinates.
                    float left = (float)y / Columns;
                    float top = (float)x / Rows;

                    left = bounds.Left + left * bounds.Width;
                    top = bounds.Top + top * bounds.Height;
                    _layout[x][y] = new RectangleF(left, top, cellWidth, cellHeight).ToRectangle();
                }
            }

            // The paired offsets list the eight surrounding cells in the order top-left, top,
            // top-right, left, right, bottom-left, bottom, bottom-right, and the neighbour array
            // handed to each entry uses the same slot order.
            int[] offsetR = { -1, -1, -1, 0, 0, 1, 1, 1 };
            int[] offsetC = { -1, 0, 1, -1, 1, -1, 0, 1 };

            for (int x = 0; x < Rows; x++)
            {
                for (int y = 0; y < Columns; y++)
                {
                    var neighbours = new CustomPaletteEntry[8];
                    for (int i = 0; i < offsetR.Length; i++)
                    {
                        int nx = x + offsetR[i];
                        int ny = y + offsetC[i];
                        // Slots for positions outside the grid stay null, so edge and corner cells
                        // receive fewer neighbours.
                        if (nx >= 0 && nx < Rows && ny >= 0 && ny < Columns)
                        {
                            neighbours[i] = _grid[nx][ny];
                        }
                    }

                    _grid[x][y].Draw(context.Graphics, _layout[x][y], neighbours);
                }
            }
        }
    }
}
