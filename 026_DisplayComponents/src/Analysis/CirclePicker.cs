/*
 * Lays out Count clickable circles in staggered rows, tracks which circle is hovered and which is
 * selected, and raises IndexSelected when a primary click lands on a new circle. Hit-testing and
 * painting both rebuild circle positions from InnerBounds through CircleBoxes, so the two always
 * agree and no geometry is cached. Selection and hover live in two fields where -1 means none, and
 * each later change to either calls Invalidate so OnDraw repaints. Subclasses fill each circle
 * through DrawCircle and name it for the tooltip through NameOf, while the picker draws every
 * edge.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI.Flex;

namespace DisplayComponents.Analysis
{
    /// <summary>
    /// A control whose only affordance is a single click: every circle stands
    /// for one index, and clicking it selects that index. Subclasses supply the
    /// artwork of each circle; the picker handles hit-testing and selection.
    /// Rows alternate between four and three circles.
    /// </summary>
    internal abstract class CirclePicker : FlexControl
    {
        /// <summary>
        /// Even rows hold WideRow circles and odd rows one fewer; the layout arithmetic below also
        /// assumes a block four circles wide with three gaps.
        /// </summary>
        private const int WideRow = 4;
        /// <summary>
        /// Margin is subtracted on both sides when fitting the diameter and added twice to the
        /// preferred size.
        /// </summary>
        private const float Margin = 3f;
        private const float Gap = 3f;
        /// <summary>
        /// The nominal diameter sizes the preferred layout and is also the largest allowed;
        /// DiameterFor never goes below MinimumDiameter, however narrow the control.
        /// </summary>
        private const float NominalDiameter = 56f;
        private const float MinimumDiameter = 14f;
        /// <summary>
        /// sqrt(3)/2 ≈ 0.866: rows are spaced by pitch times this factor, so a circle in a shorter
        /// row sits exactly one pitch from its neighbours above and below, giving hexagonal
        /// packing.
        /// </summary>
        private static readonly float RowFactor = (float)(Math.Sqrt(3) / 2);

        /// <summary>
        /// Both fields hold indices into the boxes from CircleBoxes, with -1 meaning no selection
        /// or no hover.
        /// </summary>
        private int _selected = -1;
        private int _hover = -1;

        protected CirclePicker(int count, int selected)
        {
            // A negative count is treated as zero, which yields no rows and no circles.
            Count = Math.Max(0, count);
            // An initial selection at or beyond Count is dropped to -1.
            _selected = selected < Count ? selected : -1;
            // The preferred height depends on the row count, so the size must be taken after Count
            // is set.
            this.Size = PreferredSize();
            this.ToolTip = string.Empty;

            Draw += OnDraw;
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseLeave += OnMouseLeave;
        }

        /// <summary>
        /// Fixed at construction; both the layout and the valid index range depend on it.
        /// </summary>
        protected int Count { get; }

        /// <summary>
        /// Raised only by a primary click on a circle other than the current selection; setting
        /// SelectedIndex in code does not raise it.
        /// </summary>
        public event EventHandler<int> IndexSelected;

        /// <summary>Selected index, or -1 if none.</summary>
        public int SelectedIndex
        {
            get => _selected;
            set
            {
                // Out-of-range values, including any negative, clear the selection instead of
                // throwing; e.g. with Count 7, setting 9 gives -1.
                int clamped = value >= 0 && value < Count ? value : -1;
                // Skipping an unchanged value avoids a needless repaint.
                if (clamped == _selected) return;
                _selected = clamped;
                Invalidate();
            }
        }

        /// <summary>
        /// Rows from top to bottom: fours, threes, fours, threes, ... with the
        /// last row holding whatever remains.
        /// </summary>
        private int[] RowCounts()
        {
            var rows = new List<int>();
            int remaining = Count;
            while (remaining > 0)
            {
                // Row parity decides the width: with Count 9 the loop takes 4, then 3, then the
                // remaining 2, giving [4, 3, 2]; Count 0 gives an empty array.
                int wide = rows.Count % 2 == 0 ? WideRow : WideRow - 1;
                int take = Math.Min(wide, remaining);
                rows.Add(take);
                remaining -= take;
            }
            return rows.ToArray();
        }

        private static float DiameterFor(float width)
        {
            // Four diameters and three gaps must fit inside the width less both margins; e.g.
            // width 200 gives (200 - 6 - 9) / 4 = 46.25, while width 250 gives 58.75, which is
            // clamped to 56.
            float fit = (width - 2 * Margin - 3 * Gap) / 4f;
            return Math.Min(NominalDiameter, Math.Max(MinimumDiameter, fit));
        }

        private RectangleF[] CircleBoxes(RectangleF bounds)
        {
            float diameter = DiameterFor(bounds.Width);
            float pitch = diameter + Gap;
            float blockWidth = 4 * diameter + 3 * Gap;
            int[] rows = RowCounts();

            // The block is always four circles wide and is centred both ways in the bounds.
            float left = bounds.X + 0.5f * (bounds.Width - blockWidth);
            float top = bounds.Y + 0.5f * (bounds.Height - BlockHeight(diameter, rows.Length));

            RectangleF[] boxes = new RectangleF[Count];
            int index = 0;
            for (int r = 0; r < rows.Length; r++)
            {
                int n = rows[r];
                float rowWidth = n * diameter + (n - 1) * Gap;
                // Centring a three-circle row inside the four-wide block shifts it by half a
                // pitch, so its circles sit between those of the rows above and below.
                float x = left + 0.5f * (blockWidth - rowWidth);
                float y = top + r * pitch * RowFactor;
                for (int i = 0; i < n; i++)
                    boxes[index++] = new RectangleF(x + i * pitch, y, diameter, diameter);
            }
            return boxes;
        }

        private static float BlockHeight(float diameter, int rows)
        {
            if (rows == 0) return 0f;
            // One full diameter for the first row plus a staggered pitch for each further row;
            // e.g. two rows at diameter 56 give 56 + 59 × 0.866 ≈ 107.1.
            return diameter + (rows - 1) * (diameter + Gap) * RowFactor;
        }

        private Size PreferredSize()
        {
            int rows = RowCounts().Length;
            // Four nominal circles need 224 + 9 + 6 = 239 pixels; with Count 7 the two rows make
            // the height 6 + 107.1, rounded up to 114.
            float width = 4 * NominalDiameter + 3 * Gap + 2 * Margin;
            float height = 2 * Margin + BlockHeight(NominalDiameter, rows);
            return new Size((int)Math.Ceiling(width), (int)Math.Ceiling(height));
        }

        private int IndexAt(PointF location)
        {
            // Boxes are rebuilt from the current InnerBounds on each call, so hits follow any
            // resize.
            var boxes = CircleBoxes(InnerBounds);
            for (int i = 0; i < boxes.Length; i++)
            {
                float radius = 0.5f * boxes[i].Width;
                PointF centre = boxes[i].Center;
                float dx = location.X - centre.X;
                float dy = location.Y - centre.Y;
                // Tests the disc rather than its square box, so the corners between circles miss;
                // circles are separated by Gap, so at most one can match.
                if (dx * dx + dy * dy <= radius * radius)
                    return i;
            }
            return -1;
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Only a press where Buttons equals Primary exactly is accepted.
            if (e.Buttons != MouseButtons.Primary) return;
            int index = IndexAt(e.Location);
            // A miss, or a click on the current selection, changes nothing and raises no event.
            if (index < 0 || index == _selected) return;

            // The field is updated before subscribers run, so a handler reading SelectedIndex sees
            // the new index.
            _selected = index;
            Invalidate();
            IndexSelected?.Invoke(this, index);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            int index = IndexAt(e.Location);
            // Only a change of hovered circle updates the tooltip and repaints, so moving within
            // one circle costs just the hit test.
            if (index == _hover) return;
            _hover = index;
            this.ToolTip = index < 0 ? string.Empty : NameOf(index);
            Invalidate();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving while nothing is hovered needs no repaint.
            if (_hover < 0) return;
            _hover = -1;
            this.ToolTip = string.Empty;
            Invalidate();
        }

        private void OnDraw(object sender, ControlDrawEventArgs e)
        {
            var graphics = e.Graphics.Control;
            graphics.Clear(BackgroundColor);
            graphics.AntiAlias = true;

            RectangleF[] boxes = CircleBoxes(InnerBounds);
            for (int i = 0; i < boxes.Length; i++)
            {
                RectangleF box = boxes[i];
                // Shrinking by 1.5 on each side keeps the 3-pixel selection pen, which is centred
                // on the path, inside the layout box used for hit-testing.
                box.Inflate(-1.5f, -1.5f);

                using var path = new GraphicsPath();
                path.AddEllipse(box);

                // The fill is drawn first and the edge second, so the outline lies over the
                // subclass artwork.
                DrawCircle(graphics, path, box, i);
                DrawEdge(graphics, path, i);
            }
        }

        /// <summary>
        /// Selected circles get a solid 3-pixel outline; all others get a 2-pixel dashed one, with
        /// a longer dash (3 on, 1 off) when hovered and a dotted 1-on, 1-off pattern otherwise.
        /// </summary>
        private void DrawEdge(Graphics graphics, GraphicsPath path, int index)
        {
            if (index == _selected)
            {
                using var pen = new Pen(SystemColors.ControlText, 3f);
                graphics.DrawPath(pen, path);
                return;
            }

            bool hovered = index == _hover;
            using var faint = new Pen(SystemColors.ControlText, 2f)
            {
                LineCap = PenLineCap.Round,
                DashStyle = hovered ? new DashStyle(0, new[] { 3f, 1f })
                                    : new DashStyle(0, new[] { 1f, 1f }),
            };
            graphics.DrawPath(faint, path);
        }

        /// <summary>Paint the fill of one circle, confined by <paramref name="path"/> and
        /// lying within <paramref name="box"/>.</summary>
        protected abstract void DrawCircle(Graphics graphics, GraphicsPath path, RectangleF box, int index);

        /// <summary>
        /// Returns the tooltip text for a circle index from 0 to Count - 1.
        /// </summary>
        protected abstract string NameOf(int index);
    }
}
