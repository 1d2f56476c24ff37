/*
 * Lays out and draws a resizable graph box with one inlet and one outlet, plotting a set of
 * sequences over a grid. Assigning Sequences computes the shared index and value bounds, padded by
 * ten percent, or sets them to NaN when there is nothing to scale. Draw then paints the capsule,
 * clips to the inner area, and draws the grid and the sequences with a mapping built from those
 * bounds.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special
{
    /// <inheritdoc />
    /// <summary>
    /// Represents attributes for a quick graph parameter.
    /// </summary>
    public sealed class QuickGraphAttributes : ResizableAttributes<QuickGraphObject>, IParameterAttributes
    {
        /// <summary>
        /// Maps index and value to pixels. It is rebuilt each time the sequences are drawn and
        /// reset when the layout is invalidated.
        /// </summary>
        private QuickGraphMapping _mapping;
        private QuickGraphSequence[] _sequences = new QuickGraphSequence[0];

        /// <inheritdoc />
        public QuickGraphAttributes(QuickGraphObject owner) : base(owner, new SizeF(64, 64), new SizeF(10000, 10000))
        {
            // Starting bounds: indices 0 to 1 and values -1 to 1.
            MaxIndex = 1;
            MinValue = -1;
            MaxValue = 1;
        }

        IParameter IParameterAttributes.Owner => Owner;

        internal QuickGraphSequence[] Sequences
        {
            get { return _sequences; }
            set
            {
                // A null assignment is treated as no sequences; assigning the same array instance
                // skips the recalculation.
                if (value == null) value = new QuickGraphSequence[0];
                if (_sequences == value) return;
                _sequences = value;
                // MaxIndex starts at 1 and only grows, so the mapping never divides the frame
                // width by zero. The value bounds start inverted so the first valid sequence sets
                // them.
                MaxIndex = 1;
                MinValue = double.MaxValue;
                MaxValue = double.MinValue;
                foreach (var seq in value)
                {
                    // Sequences with a NaN minimum are left out of the bounds.
                    if (double.IsNaN(seq.MinimumValue)) continue;

                    MaxIndex = Math.Max(MaxIndex, seq.MaximumIndex);
                    MinValue = Math.Min(MinValue, seq.MinimumValue);
                    MaxValue = Math.Max(MaxValue, seq.MaximumValue);
                }

                // Pads the range by ten percent on each side; for example, values 0..10 become
                // -1..11. With no usable sequence, or a flat one whose minimum equals its maximum,
                // the bounds become NaN, which both draw methods treat as nothing to plot.
                if (MinValue < MaxValue)
                {
                    double delta = 0.1 * (MaxValue - MinValue);
                    MinValue -= delta;
                    MaxValue += delta;
                }
                else
                {
                    MinValue = double.NaN;
                    MaxValue = double.NaN;
                }
            }
        }

        private int MaxIndex { get; set; }
        private double MinValue { get; set; }
        private double MaxValue { get; set; }

        /// <inheritdoc />
        public override void InvalidateLayout()
        {
            base.InvalidateLayout();

            _mapping = new QuickGraphMapping();
        }

        /// <inheritdoc />
        public PointF Inlet => Bounds.MiddleLeft;

        /// <inheritdoc />
        public PointF Outlet => Bounds.MiddleRight;
        /// <inheritdoc />
        public bool HasInlet => true;
        /// <inheritdoc />
        public bool HasOutlet => true;

        /// <inheritdoc />
        protected override void Draw(Context context, Skin skin, Capsule capsule)
        {
            var shade = skin.Shades[Owner];

            // The plot area is capsule.Slab.Apex adjusted by six units on each side.
            var area = capsule.Slab.Apex.AdjustSides(-6f);

            capsule.AddInputPlug(Inlet.Y);
            capsule.AddOutputPlug(Outlet.Y);

            capsule.Draw(context.Graphics, Parts.TypicalBackground, shade, skin);
            capsule.Draw(context.Graphics, Parts.TypicalForeground, shade, skin);

            // The grid and lines are clipped to the plot area; the frame is drawn after the clip
            // is reset so its edge is not cut off.
            context.Graphics.SetClip(area);
            DrawGrid(context, shade, area);
            DrawSequences(context, area);
            context.Graphics.ResetClip();
            DrawFrame(context, shade, area);
        }

        /// <summary>
        /// Draws the grid using <see cref="OrthoGrid"/>, fit to the quick graph's frame,
        /// with the axis lines drawn in the major gridline colours.
        /// </summary>
        private void DrawGrid(Context context, Shade shade, RectangleF frame)
        {
            double minValue = MinValue;
            double maxValue = MaxValue;
            int maxIndex = MaxIndex;

            if (double.IsNaN(minValue)) return;

            var grid = OrthoGrid.DefaultTight
                .WithAxisColours(OrthoGrid.DefaultTight.XLines.MajorColour, OrthoGrid.DefaultTight.YLines.MajorColour);
            grid.Setup(frame, (0, maxIndex), (minValue, maxValue));
            grid.Draw(context, GridElements.All);
        }

        private void DrawSequences(Context context, RectangleF frame)
        {
            double minValue = MinValue;
            double maxValue = MaxValue;
            int maxIndex = MaxIndex;

            if (double.IsNaN(minValue)) return;

            // Built from the current bounds and frame and passed to each sequence's Draw.
            _mapping = new QuickGraphMapping(minValue, maxValue, maxIndex, frame);
            var sequences = Sequences;
            if (sequences.IsNullOrEmpty()) return;

            for (int i = 0; i < sequences.Length; i++)
            {
                float thickness = 2f;
                // Above zoom 1, the width is multiplied by the inverse zoom so lines stay about
                // two screen pixels wide; for example, at zoom 2 the pen is 1 unit. Below zoom 1,
                // lines shrink with the canvas.
                if (context.Zoom> 1f)
                {
                    thickness *= context.ZoomInverse;
                }

                // Each sequence gets a new pen in its own colour, disposed once that sequence is
                // drawn; round joins avoid spikes at sharp turns.
                using (var pen = new global::Eto.Drawing.Pen(sequences[i].Colour, thickness) { LineJoin = PenLineJoin.Round })
                {
                    sequences[i].Draw(context, pen, _mapping);
                }
            }
        }

        private void DrawFrame(Context context, Shade shade, RectangleF frame)
        {
            context.Graphics.DrawRectangle(shade.Edge, frame);
        }
    }
}
