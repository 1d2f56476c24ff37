/*
 * Restricts a base function to a union of intervals: inside the region, values and derivatives
 * come from F, outside they are NaN. The constructor joins the given Domains into a Region1 with
 * the + operator, and both the interval list and the region are stored and read back.
 * DomainFunctionUi shows each interval as a pair of grips, a start at a positive index and its end
 * at the matching negative index, parented to the start. Users can add and remove pairs, and the
 * excluded stretches are hatched along a horizontal level kept at the middle of the visible frame.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-D1E5-4583-83A7-43B60345745D")]
    public sealed class DomainFunction : FunctionF<Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Domain",
            "Limit the valid domain of a function.",
            @"Operators",
            "Limits",
            4,
            Rank.Obscure);

        public DomainFunction() : this(new ConstantFunction(), new Interval(0, 1)) { }
        /// <summary>
        /// A null or empty list gives an empty region, so Y returns NaN for every x.
        /// </summary>
        public DomainFunction(Function f, params Interval[] domains) : base(_nomen, f)
        {
            if (domains.IsNullOrEmpty())
                domains = new Interval[0];

            Domains = domains.Duplicate();
            if (Domains.Length == 0)
                this.Region = Region1.Empty;
            else
            {
                this.Region = new Region1(this.Domains[0].Min, this.Domains[0].Max);
                for (int d = 1; d < Domains.Length; d++)
                {
                    this.Region = Region + new Region1(Domains[d].Min, Domains[d].Max);
                }
            }
        }

        public DomainFunction(IReader reader) : base(reader)
        {
            // When DomainCount is absent no intervals are read. Region is read as stored rather
            // than rebuilt from the intervals.
            Domains = new Interval[reader.HasItem("DomainCount") ? reader.Integer32("DomainCount") : 0];
            for (int d = 0; d < Domains.Length; d++)
                Domains[d] = reader.Interval(new Name("Domain", d));
            Region = reader.Storable<Region1>("Region");
        }

        public override void Store(IWriter writer)
        {
            writer.Integer32("DomainCount", Domains.Length);
            for (int d = 0; d < Domains.Length; d++)
                writer.Interval(new Name("Domain", d), Domains[d]);
            writer.Storable("Region", Region);
            base.Store(writer);
        }

        public override FunctionUi Ui
        {
            get { return new DomainFunctionUi(this); }
        }

        protected override Function EmitDerivative()
        {
            return new DomainFunctionDerivative(this);
        }
        internal Interval[] Domains { get; }
        public Region1 Region { get; }
        /// <summary>
        /// Outside Region the function returns NaN, which breaks the plotted graph there.
        /// </summary>
        public override double Y(double x)
        {
            if (Region.Contains(x, true))
                return F.Y(x);

            return double.NaN;
        }
    }

    [IoId("00000000-C4F0-4E34-9EC0-6B2789394AD8")]
    sealed class DomainFunctionDerivative : FunctionF<DomainFunction>
    {
        public DomainFunctionDerivative(DomainFunction f) : base(new Nomen("Negʹ", "Derivative of the Negative function."), f)
        {
        }
        public DomainFunctionDerivative(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Uses the derivative of the inner base function, F.F, masked by the same region as the
        /// domain function.
        /// </summary>
        public override double Y(double x)
        {
            if (F.Region.Contains(x, true))
                return F.F.Derivative.Y(x);

            return double.NaN;
        }
    }

    [IoId("00000000-5a24-421e-8161-1667a22bdfcf")]
    sealed class DomainFunctionUi : FunctionUi<DomainFunction>
    {
        /// <summary>
        /// Graph Y value at which every domain grip sits; SetupDrawing keeps it at the middle of
        /// the frame's Y range.
        /// </summary>
        double _level;

        /// <summary>
        /// For domain d, index d+1 holds the start grip and -(d+1) the end grip, whose parent is
        /// d+1. Example: two domains give grips 1, -1, 2, -2 beside referent 0.
        /// </summary>
        public DomainFunctionUi(DomainFunction function) : base(function, AbstractIcon.FromName("DomainFunction"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function"), UiNumber.Standard(-10, 10, 0m, 2), function.F);
            for (int d = 0; d < function.Domains.Length; d++)
            {
                var domain = function.Domains[d];
                int ix = d + 1;
                Arguments.AddVector(ix, Nomen0(ix), new Rhino.Geometry.Point2d(domain.T0, _level));
                Arguments.AddVector(-ix, ix, Nomen1(ix), new Rhino.Geometry.Point2d(domain.T1, _level), GripShape.SolidDisc, GripFlourish.CircleFromParent);
            }
        }

        public DomainFunctionUi(IReader reader) : base(reader)
        {
        }

        static Nomen Nomen0(int index)
        {
            return new Nomen($"{index}₀", $"Start of {index.ToEnglishOrdinal()} domain.");
        }
        static Nomen Nomen1(int index)
        {
            return new Nomen($"{index}₁", $"End of {index.ToEnglishOrdinal()} domain.");
        }

        /// <summary>
        /// Pairs each positive-index start grip with the end grip at its negated index. Only X
        /// coordinates are used, in grip order.
        /// </summary>
        protected override DomainFunction CreateFromArguments()
        {
            var intervals = new List<Interval>();

            foreach (var vector in Arguments.AllVectors)
            {
                if (vector.Index > 0)
                {
                    var other = (VectorArgument)Arguments[-vector.Index];
                    intervals.Add(new Interval(vector.Location.X, other.Location.X));
                }
            }

            return new DomainFunction(Arguments[0].ToFunction(), intervals.ToArray());
        }

        protected override bool VariableArguments
        {
            get { return true; }
        }
        /// <summary>
        /// Any location is accepted unchanged.
        /// </summary>
        public override bool CanInsertVector(Rhino.Geometry.Point2d location, out Rhino.Geometry.Point2d actualLocation)
        {
            actualLocation = location;
            return true;
        }
        /// <summary>
        /// Adds a pair at the lowest unused index, with the start at the clicked X and the end one
        /// unit to its right, both at the current level.
        /// </summary>
        public override bool TryInsertVector(Rhino.Geometry.Point2d location)
        {
            int ix = Arguments.LowestUnusedIndex();
            Arguments.AddVector(ix, Nomen0(ix), new Rhino.Geometry.Point2d(location.X, _level));
            Arguments.AddVector(-ix, ix, Nomen1(ix), new Rhino.Geometry.Point2d(location.X + 1, _level), GripShape.SolidDisc, GripFlourish.CircleFromParent);

            return true;
        }
        /// <summary>
        /// Only start grips, at positive indices, can be removed.
        /// </summary>
        protected override bool CanRemoveVector(VectorArgument vector)
        {
            return vector.Index > 0;
        }
        /// <summary>
        /// Stops once two or fewer vector grips remain, so the last pair stays. Returns true if any
        /// start grip was deleted.
        /// </summary>
        public override bool TryRemoveVectors(VectorArgument[] vectors)
        {
            bool os = false;
            foreach (var vector in vectors)
            {
                if (Arguments.VectorCount <= 2)
                    break;
                if (vector.Index > 0)
                {
                    os = true;
                    Arguments.Delete(vector.Index, true);
                }
            }
            return os;
        }

        /// <summary>
        /// When the frame's vertical midpoint changes, every grip moves to the new level and keeps
        /// its X. The function is captured first and restored through OverrideFunctionCache, since
        /// intervals depend only on X and the function itself has not changed.
        /// </summary>
        public override void SetupDrawing(FunctionGraphics graphics, bool animate = true)
        {
            var level = (0.5 * graphics.Frame.Y.Min + 0.5 * graphics.Frame.Y.Max);
            if (!_level.Equals(level))
            {
                _level = level;
                var func = this.Func;
                foreach (VectorArgument v in Arguments.AllVectors)
                {
                    v.TryAssignValue(new Point2d(v.Location.X, level));
                }
                this.OverrideFunctionCache(func);
            }
            base.SetupDrawing(graphics, animate);
        }

        /// <summary>
        /// Hatches each interval of the region's complement. Nothing is drawn when the region is
        /// empty or full.
        /// </summary>
        public override void DrawHints(FunctionGraphics graphics)
        {
            base.DrawHints(graphics);

            var func = Func;
            if (func == null)
                return;

            var region = func.Region;
            if (region.IsEmpty)
                return;

            if (region.IsFull)
                return;

            var inverted = -region;
            for (int i = 0; i < inverted.IntervalCount; i++)
            {
                inverted.IntervalBoundaries(i, out double minimum, out double maximum);
                DrawHatch(graphics, minimum, maximum);
            }
        }
        /// <summary>
        /// Skips stretches wholly outside the visible X range and clamps the rest to 10 pixels past
        /// the frame edges, so unbounded complement intervals still give a finite band. The band is
        /// 20 pixels tall and centred on the level.
        /// </summary>
        void DrawHatch(FunctionGraphics graphics, double t0, double t1)
        {
            if (t1 <= graphics.Frame.X.Min)
                return;
            if (t0 >= graphics.Frame.X.Max)
                return;

            float center = (float)graphics.Frame.Y.PixelAt(_level);
            float y0 = center - 10;
            float y1 = center + 10;
            float x0 = (float)graphics.Frame.X.PixelAt(t0);
            float x1 = (float)graphics.Frame.X.PixelAt(t1);

            x0 = Math.Max(x0, graphics.Frame.Boundary.Left - 10);
            x1 = Math.Min(x1, graphics.Frame.Boundary.Right + 10);

            graphics.Context.Graphics.FillMotif(RectangleF.FromSides(x0, y0, x1, y1), MotifFlavour.Lines, MotifStrength.Medium, Colour);
        }
    }
}
