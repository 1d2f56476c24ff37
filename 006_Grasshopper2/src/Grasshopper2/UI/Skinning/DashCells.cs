using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Skinning
{
    /// <summary>
    /// The dash editor's row of cells and how it is turned into a dash pattern and back.
    /// </summary>
    /// <remarks>
    /// Each cell is one wire width long and is either blank, inked in full, or inked in one
    /// half only. A dash pattern is the alternation of drawn and skipped lengths, measured in
    /// wire widths.
    /// </remarks>
    internal static class DashCells
    {
        /// <summary>The number of cells in the row.</summary>
        public const int Capacity = 12;

        /// <summary>
        /// The order matters: Next cycles states by (value + 1) % 4, giving Empty, Full, Left,
        /// Right.
        /// </summary>
        public enum Cell { Empty, Full, Left, Right }

        /// <summary>
        /// A Left cell has ink in its first half, so it begins with ink. A Right cell has ink in
        /// its second half, so it ends with ink.
        /// </summary>
        private static bool BeginsWithInk(Cell cell) { return cell == Cell.Full || cell == Cell.Left; }
        private static bool EndsWithInk(Cell cell) { return cell == Cell.Full || cell == Cell.Right; }

        /// <summary>
        /// May <paramref name="index"/> be <paramref name="state"/>, given what its neighbours
        /// already are?
        /// </summary>
        /// <remarks>
        /// A half-inked cell must join the dash of its neighbour: a left half needs ink at the end
        /// of the previous cell, a right half needs ink at the start of the next one. The row
        /// wraps around at <paramref name="period"/>.
        /// </remarks>
        public static bool IsAllowed(Cell[] cells, int period, int index, Cell state)
        {
            // An empty row has no neighbours to check, so every state is refused and Next leaves
            // the cell as it is.
            if (period <= 0) return false;
            switch (state)
            {
                // Adding period before taking % keeps the index non-negative at 0. With period 5,
                // index 0 checks cell 4.
                case Cell.Left: return EndsWithInk(cells[(index + period - 1) % period]);
                case Cell.Right: return BeginsWithInk(cells[(index + 1) % period]);
                default: return true;
            }
        }

        /// <summary>The state a tap on this cell moves it to.</summary>
        /// <remarks>
        /// States cycle blank, full, left, right; states that are not allowed next to the current
        /// neighbours are skipped. If none is allowed the cell keeps its state.
        /// </remarks>
        public static Cell Next(Cell[] cells, int period, int index)
        {
            var state = cells[index];
            // Four steps come back round to the current state, which is always allowed again
            // unless it is a half cell.
            for (int step = 0; step < 4; step++)
            {
                state = (Cell)(((int)state + 1) % 4);
                if (IsAllowed(cells, period, index, state)) return state;
            }
            return cells[index];
        }

        /// <summary>
        /// Turns every half-inked cell that is no longer allowed into a fully inked one.
        /// </summary>
        public static void Normalise(Cell[] cells, int period)
        {
            // Cells are fixed in order. A cell turned Full can make a later half cell allowed, but
            // earlier cells are not revisited.
            for (int i = 0; i < period; i++)
            {
                if (cells[i] == Cell.Empty || cells[i] == Cell.Full) continue;
                if (!IsAllowed(cells, period, i, cells[i])) cells[i] = Cell.Full;
            }
        }

        /// <summary>What a state means, in words, for a tooltip.</summary>
        public static string Describe(Cell state)
        {
            switch (state)
            {
                case Cell.Full: return "Inked in full: a whole wire width of dash.";
                case Cell.Left: return "Inked on the left: half a wire width, ending the dash that runs into it.";
                case Cell.Right: return "Inked on the right: half a wire width, starting the dash that runs on from it.";
                default: return "Blank: a whole wire width of gap.";
            }
        }

        /// <summary>What moving to a state does, in the infinitive.</summary>
        public static string Verb(Cell state)
        {
            switch (state)
            {
                case Cell.Full: return "ink it in full";
                case Cell.Left: return "ink only its left half";
                case Cell.Right: return "ink only its right half";
                default: return "leave it blank";
            }
        }

        /// <summary>
        /// Turns a cell row into the alternation of drawn and skipped lengths.
        /// </summary>
        /// <remarks>
        /// Each cell is split into two halves. The row is read cyclically from the first inked
        /// half, runs of equal halves are counted, and a trailing drawn run is merged into the
        /// first one. A row that is all ink or all blank yields an empty pattern. A pattern made
        /// of two identical halves is shortened to one.
        /// </remarks>
        public static float[] ToLengths(Cell[] cells, int period)
        {
            if (cells == null) throw new ArgumentNullException("cells");
            // The period is clamped to the array, so a period that is too large or negative cannot
            // index past the cells.
            period = Math.Max(0, Math.Min(cells.Length, period));

            var at = new bool[2 * period];
            for (int i = 0; i < period; i++)
            {
                at[2 * i] = BeginsWithInk(cells[i]);
                at[2 * i + 1] = EndsWithInk(cells[i]);
            }

            // Start measuring at the first inked half.
            var anchor = Array.IndexOf(at, true);
            // No inked half means an all-blank row, which gives an empty pattern, the same as all
            // ink.
            if (anchor < 0) return Array.Empty<float>();

            var runs = new List<(bool On, int Halves)>();
            for (int i = 0; i < at.Length; i++)
            {
                bool on = at[(anchor + i) % at.Length];
                if (runs.Count > 0 && runs[runs.Count - 1].On == on)
                    runs[runs.Count - 1] = (on, runs[runs.Count - 1].Halves + 1);
                else
                    runs.Add((on, 1));
            }

            // The reading starts on ink, so a run of ink at the end wraps into the first run.
            // Example: Full, Empty, Left gives halves T T F F T F. Starting at 0, the runs are 2
            // on, 2 off, 1 on, 1 off, so the lengths are 1, 1, 0.5, 0.5.
            if (runs.Count > 1 && runs[runs.Count - 1].On)
            {
                runs[0] = (true, runs[0].Halves + runs[runs.Count - 1].Halves);
                runs.RemoveAt(runs.Count - 1);
            }
            // A single run that is left means the row is entirely ink.
            if (runs.Count == 1) return Array.Empty<float>();

            var lengths = new float[runs.Count];
            for (int i = 0; i < runs.Count; i++) lengths[i] = 0.5f * runs[i].Halves;
            // Only lengths of 4 or more are halved, so a basic on/off pair is kept. Example: 1,
            // 0.5, 1, 0.5 becomes 1, 0.5.
            while (lengths.Length >= 4 && lengths.Length % 2 == 0 && IsRepeated(lengths))
                Array.Resize(ref lengths, lengths.Length / 2);
            return lengths;
        }

        private static bool IsRepeated(float[] lengths)
        {
            int half = lengths.Length / 2;
            for (int i = 0; i < half; i++)
            {
                if (!lengths[i].Equals(lengths[i + half])) return false;
            }
            return true;
        }

        /// <summary>
        /// Reads an existing dash pattern back into cells and the row's period.
        /// </summary>
        /// <remarks>
        /// A missing or empty pattern gives a fully inked row. Lengths are rounded to half wire
        /// widths; anything beyond <see cref="Capacity"/> cells is dropped.
        /// </remarks>
        public static Cell[] FromLengths(float[] lengths, out int period)
        {
            var cells = new Cell[Capacity];
            if (lengths == null || lengths.Length == 0)
            {
                for (int i = 0; i < Capacity; i++) cells[i] = Cell.Full;
                period = Capacity;
                return cells;
            }

            // An odd-length pattern is repeated once so that drawn and skipped lengths pair up.
            var pattern = lengths;
            // Example: a pattern of 1 becomes 1, 1, which is one width drawn and one skipped.
            if (pattern.Length % 2 == 1) pattern = Doubled(pattern);

            // Expand the pattern into half-width steps, each drawn run at least one half long.
            var halves = new List<bool>();
            for (int i = 0; i + 1 < pattern.Length; i += 2)
            {
                // Each length is doubled and rounded to whole halves. A drawn length is never
                // shorter than one half, so a zero dash still shows.
                var full = Math.Max(1, (int)Math.Round(pattern[i] * 2f));
                var gap = Math.Max(0, (int)Math.Round(pattern[i + 1] * 2f));
                for (int j = 0; j < full; j++) halves.Add(true);
                for (int j = 0; j < gap; j++) halves.Add(false);
            }
            // An odd count of halves cannot fill whole cells, so the sequence is repeated.
            // Example: 1, 0.5 gives T T F, which becomes T T F T T F, read as the cells Full,
            // Right, Left.
            if (halves.Count % 2 == 1) halves.AddRange(halves.ToArray());

            var used = Math.Min(Capacity, halves.Count / 2);
            for (int i = 0; i < used; i++)
            {
                bool first = halves[2 * i];
                bool second = halves[2 * i + 1];
                cells[i] = first ? (second ? Cell.Full : Cell.Left)
                                 : (second ? Cell.Right : Cell.Empty);
            }

            // The period is at least 1 even if no cell was filled, and the rest of the Capacity
            // row stays Empty.
            period = Math.Max(1, used);
            // Rounding can leave a half cell with no inked neighbour, so such cells are made Full.
            Normalise(cells, period);
            return cells;
        }

        private static float[] Doubled(float[] pattern)
        {
            var result = new float[pattern.Length * 2];
            pattern.CopyTo(result, 0);
            pattern.CopyTo(result, pattern.Length);
            return result;
        }
    }
}
