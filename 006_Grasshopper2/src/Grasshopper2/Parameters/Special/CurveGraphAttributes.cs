/*
 * Draws a resizable graph box, 64 by 64 at minimum, with an input plug on the left middle and an
 * output plug on the right middle. Assigning Sequences recomputes the data bounds once, padding
 * the Y range, or sets them to NaN when there is no usable X range. Each draw builds a
 * CurveGraphMapping from those bounds to the inner area. A grid is drawn, then each sequence draws
 * itself through that mapping, both clipped to the frame. Finally a tab labelled with the axis
 * codes and the frame outline go on top. CurveGraphMapping is a linear map from data to screen
 * with Y flipped, so larger values sit higher.
 */
using System;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Parameters.Special
{
    public sealed class CurveGraphAttributes : ResizableAttributes<CurveGraphObject>, IParameterAttributes
    {
        IParameter IParameterAttributes.Owner => Owner;

        public CurveGraphAttributes(CurveGraphObject owner)
            : base(owner, new SizeF(64f, 64f), new(10_000f, 10_000f))
        {
        }


        /// <summary>
        /// The tooltip has three rows: the X axis name and unit, the Y axis name and unit, and the
        /// number of curves ("0" when none).
        /// </summary>
        protected override object TooltipDetails(PointF point, ObjectSolutionState state) => new LazyStrings[]
        {
            new($"X axis: {CurveGraphObject.XName(Owner.XMode)}", CurveGraphObject.XUnit(Owner.XMode)),
            new($"Y axis: {CurveGraphObject.YName(Owner.YMode)}", CurveGraphObject.YUnit(Owner.YMode)),
            new("Curves", Sequences?.Length.ToString() ?? "0"),
        };


        #region sequence & bounds

        internal CurveGraphSequence[] Sequences
        {
            get => _sequences;
            // Null becomes an empty array. Assigning the same array instance returns early, so the
            // bounds are only recomputed for a new array.
            set
            {
                value ??= Array.Empty<CurveGraphSequence>();
                if (_sequences == value)
                {
                    return;
                }

                _sequences = value;

                // The bounds start at opposite infinities so that the first usable sequence sets
                // all four values.
                MinX = double.PositiveInfinity;
                MaxX = double.NegativeInfinity;
                MinY = double.PositiveInfinity;
                MaxY = double.NegativeInfinity;
                foreach (var s in value)
                {
                    // Null sequences and sequences whose MinX is NaN are left out of the bounds.
                    if (s is null || double.IsNaN(s.MinX))
                    {
                        continue;
                    }

                    if (s.MinX < MinX)
                    {
                        MinX = s.MinX;
                    }

                    if (s.MaxX > MaxX)
                    {
                        MaxX = s.MaxX;
                    }

                    if (s.MinY < MinY)
                    {
                        MinY = s.MinY;
                    }

                    if (s.MaxY > MaxY)
                    {
                        MaxY = s.MaxY;
                    }
                }

                // A positive X span is required, but a flat Y range is accepted. With X from 0 to
                // 10 and every Y equal to 5, the padding is 0.5 and Y becomes 4.5 to 5.5. With
                // every Y equal to 0 it becomes -1 to 1. For Y from 0 to 20 the 10% padding gives
                // -2 to 22. An empty array leaves MinX at +∞ and MaxX at -∞, which falls to the
                // NaN branch.
                if (MinX < MaxX && MinY <= MaxY)
                {
                    // Make sure we add a bit of space in Y and don't just draw lines at the edges of the graph
                    if (MinY == MaxY)
                    {
                        var r = (MinY == 0) ? 1 : 0.1 * Math.Abs(MinY);
                        MinY -= r;
                        MaxY += r;
                    }
                    else
                    {
                        var r = 0.1 * (MaxY - MinY);
                        MinY -= r;
                        MaxY += r;
                    }
                }
                else
                {
                    // NaN bounds tell DrawGrid and DrawSequences that there is nothing to plot.
                    MinX = double.NaN;
                    MaxX = double.NaN;
                    MinY = double.NaN;
                    MaxY = double.NaN;
                }
            }
        }

        private CurveGraphSequence[] _sequences = Array.Empty<CurveGraphSequence>();
        private double MinX { get; set; }
        private double MaxX { get; set; }
        private double MinY { get; set; }
        private double MaxY { get; set; }

        #endregion
        #region layout

        private const float HorizontalPadding = 3f;

        /// <summary>
        /// Clears the cached mapping whenever the layout changes. DrawSequences builds a new one on
        /// the next draw.
        /// </summary>
        public override void InvalidateLayout()
        {
            base.InvalidateLayout();
            _mapping = default;
        }

        public PointF Inlet => Bounds.MiddleLeft;

        public PointF Outlet => Bounds.MiddleRight;

        public bool HasInlet => true;

        public bool HasOutlet => true;

        private CurveGraphMapping _mapping;


        #endregion
        #region drawing

        /// <summary>
        /// The frame is the capsule apex adjusted by twice the padding. Drawing stops when the
        /// frame is narrower than that. The plugs are added before the capsule is drawn, so the
        /// background and foreground passes include them.
        /// </summary>
        protected override void Draw(Context context, Skin skin, Capsule capsule)
        {
            var shade = skin.Shades[Owner];
            var frame = capsule.Slab.Apex.AdjustSides(-HorizontalPadding * 2f);
            if (frame.Width < HorizontalPadding * 2f)
            {
                return;
            }

            var space = frame.AdjustSides(-HorizontalPadding, 0f);

            capsule.AddInputPlug(Inlet.Y, GripKind.Normal);
            capsule.AddOutputPlug(Outlet.Y, GripKind.Normal);

            capsule.Draw(
                        context.Graphics,
                        Parts.TypicalBackground,
                        shade,
                        skin);

            // Draw the foreground of the box
            capsule.Draw(
                        context.Graphics,
                        Parts.TypicalForeground,
                        shade,
                        skin);


            // Clipping keeps the grid lines and curves inside the frame; the label and outline are
            // drawn after the clip is reset.
            context.Graphics.SetClip(frame);

            DrawGrid(context, space);
            DrawSequences(context, space);

            context.Graphics.ResetClip();

            DrawFrame(context, shade, skin.Shape, frame);
        }

        private void DrawGrid(Context context, RectangleF space)
        {
            if (double.IsNaN(MinX) || double.IsNaN(MinY))
            {
                return;
            }

            // Grid setup is skipped when either range is narrower than 1e-16, because such a range
            // cannot be divided into grid lines.
            if (Math.Abs(MaxX - MinX) < 1e-16)
            {
                return;
            }

            if (Math.Abs(MaxY - MinY) < 1e-16)
            {
                return;
            }

            var grid = OrthoGrid.DefaultTight;
            // The axis lines take the major line colours of their grid direction.
            grid = grid.WithAxisColours(grid.XLines.MajorColour, grid.YLines.MajorColour);
            grid.Setup(space, (MinX, MaxX), (MinY, MaxY));

            grid.Draw(context, GridElements.All);
        }

        private void DrawSequences(Context context, RectangleF space)
        {
            if (double.IsNaN(MinX))
            {
                return;
            }

            // The mapping is rebuilt on every draw from the current bounds and space, before
            // checking whether there are any sequences.
            _mapping = new CurveGraphMapping(MinX, MaxX, MinY, MaxY, space);

            var sequences = Sequences;
            if (sequences.IsNullOrEmpty())
            {
                return;
            }

            for (int i = 0; i < sequences.Length; i++)
            {
                var seq = sequences[i];
                if (seq is null)
                {
                    continue;
                }

                // The width is 2 up to zoom 1. Above that it is multiplied by ZoomInverse: at zoom
                // 4 with ZoomInverse 0.25 the pen is 0.5 units wide, which still shows as 2
                // pixels.
                var thickness = 2f;
                if (context.Zoom > 1f)
                {
                    thickness *= context.ZoomInverse;
                }

                // Each sequence gets its own pen in its own colour with round joins, and the pen
                // is disposed after that sequence is drawn.
                using (var pen = new Pen(seq.Colour, thickness))
                {
                    pen.LineJoin = PenLineJoin.Round;
                    seq.Draw(context, pen, _mapping);
                }
            }
        }

        private void DrawFrame(Context context, Shade shade, Shape shape, RectangleF frame)
        {
            // X,Y
            string param;
            // The label shows the X and Y axis codes separated by a comma. The Y code is wrapped
            // in log() when the Y axis is logarithmic.
            if (Owner.YLogarithmic)
            {
                param = $"{CurveGraphObject.XCode(Owner.XMode)},log({CurveGraphObject.YCode(Owner.YMode)})";
            }
            else
            {
                param = $"{CurveGraphObject.XCode(Owner.XMode)},{CurveGraphObject.YCode(Owner.YMode)}";
            }
            var font = shape.FontWord;

            var msr = font.MeasureString(param);
            using var path = new GraphicsPath();
            // Centring on the frame's top middle moved down by half the text height puts the
            // text's top edge on the frame's top edge.
            var knoz = RectangleF.FromCenter(frame.MiddleTop.Move(0, (msr.Height / 2f)), msr);

            // Draw rectangle containing X,Y descriptions
            var pa = new PointF(knoz.Left - 3f, knoz.Top + 0.4f);
            var pb = new PointF(knoz.Left - 3f, knoz.Bottom + 2f);
            var pc = new PointF(knoz.Right + 3f, knoz.Bottom + 2f);
            var pd = new PointF(knoz.Right + 3f, knoz.Top + 0.4f);
            // Each Bezier runs from 5 units outside the top corner to 5 units inside the bottom
            // corner. Closing the two sides gives a tab that flares out at the top.
            path.AddBezier(pa.Move(-5, 0), pa, pb, pb.Move(5, 0));
            path.AddBezier(pc.Move(-5, 0), pc, pd, pd.Move(5, 0));
            path.CloseFigure();

            context.Graphics.SetClip(frame);
            context.Graphics.FillPath(shade.Edge, path);
            context.Graphics.DrawText(font, shade.Apex, knoz.TopLeft, param);
            context.Graphics.ResetClip();

            context.Graphics.DrawRectangle(shade.Edge, frame);
        }


        #endregion
    }

    /// <summary>
    /// Maps data coordinates into a screen rectangle with a single multiply-add per axis. It caches
    /// a hash of the frame and bounds so mappings can be compared quickly.
    /// </summary>
    readonly struct CurveGraphMapping : IEquatable<CurveGraphMapping>
    {
        public CurveGraphMapping(double lowerX, double upperX, double lowerY, double upperY, RectangleF frame)
        {
            LowerX = lowerX;
            UpperX = upperX;
            LowerY = lowerY;
            UpperY = upperY;

            // The frame is normalised before its width and height are used, so the scale factors
            // are derived from a rectangle whose edges are in increasing order.
            Frame = frame.MakeIncreasing();

            var dx = upperX - lowerX;
            var dy = upperY - lowerY;

            // A range that is not positive gives a scale of 0, so every value maps to the frame's
            // left edge or bottom edge.
            _xMap = dx > 0 ? (float)(Frame.Width / dx) : 0f;
            // The Y scale is negative so that larger values move up the screen. With Y from 0 to
            // 2, a frame bottom of 200 and a height of 40, the scale is -20, and y = 2 maps to
            // 160, which is the top edge.
            _yMap = dy > 0 ? -(float)(Frame.Height / dy) : 0f;

            // The offsets make lowerX land on Left and lowerY land on Bottom. With X from 0 to 10,
            // Left at 100 and a width of 50, the scale is 5 and x = 4 maps to 120.
            _x0 = Frame.Left - (float)lowerX * _xMap;
            _y0 = Frame.Bottom - (float)lowerY * _yMap;

            _hash = 151 * Frame.X.GetHashCode()
                ^ 157 * Frame.Y.GetHashCode()
                ^ 193 * Frame.Width.GetHashCode()
                ^ 223 * Frame.Height.GetHashCode()
                ^ 311 * lowerX.GetHashCode()
                ^ 347 * upperX.GetHashCode()
                ^ 607 * lowerY.GetHashCode()
                ^ 881 * upperY.GetHashCode();
        }

        /// <summary>
        /// Equality compares only the cached hash values of the two mappings.
        /// </summary>
        public static bool operator ==(CurveGraphMapping a, CurveGraphMapping b)
            => a._hash == b._hash;

        public static bool operator !=(CurveGraphMapping a, CurveGraphMapping b)
            => a._hash != b._hash;

        public override int GetHashCode() => _hash;

        public override bool Equals(object? obj)
        {
            if (obj is CurveGraphMapping a)
            {
                return Equals(a);
            }

            return false;
        }

        /// <summary>
        /// Equality between mappings is defined by the same hash comparison as the == operator.
        /// </summary>
        public bool Equals(CurveGraphMapping other)
            => this == other;


        public RectangleF Frame { get; }
        public double LowerX { get; }
        public double UpperX { get; }
        public double LowerY { get; }
        public double UpperY { get; }


        public PointF Map(double x, double y)
            => new PointF(_x0 + (float)(x * _xMap), _y0 + (float)(y * _yMap));

        // Linear coefficients in the mapping math used to minimise the load on the CPU plus
        // Numerical values to uniquely identify a mapping
        private readonly float _x0, _y0;
        private readonly float _xMap, _yMap;
        private readonly int _hash;
    }
}
