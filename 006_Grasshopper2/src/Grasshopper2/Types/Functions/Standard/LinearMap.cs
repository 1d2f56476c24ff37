/*
 * Wraps a base function F so that it is drawn in another coordinate frame, given by two source
 * vertices and two target vertices. Each evaluation maps the outer x to F's x using XSource,
 * XTarget and XFactor. It then evaluates F and maps F's y outward using YSource, YTarget and
 * YFactor. All six values are fixed in the constructor. Pole, hole and domain queries use the same
 * mappings: the requested range goes inward and F's answers come back outward. LinearMapFunctionUi
 * offers four vertex grips and a referent for F, and builds the function from them.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("3254C156-B795-4793-A7F2-68566D8FEB22")]
    public sealed class LinearMapFunction : FunctionF<Function>
    {
        static readonly Nomen _nomen = new Nomen(
            name: "Linear Map",
            info: "A linear mapping from one coordinate system into another.",
            chapter: "Operators",
            section: "Maps",
            rank: Rank.Obscure);


        public LinearMapFunction()
            : this(new Point2d(0, 0), new Point2d(1, 1), new Point2d(2, 2), new Point2d(3, 3), new CosineFunction()) { }
        public LinearMapFunction(Point2d s0, Point2d s1, Point2d t0, Point2d t1, Function f)
            : base(_nomen, f)
        {
            Source0 = s0;
            Source1 = s1;
            Target0 = t0;
            Target1 = t1;

            XSource = s0.X;
            XTarget = t0.X;
            // XFactor is the source x span per target x span and moves x from outer to inner.
            // YFactor is the target y span per source y span and moves y from inner to outer. With
            // the default vertices both spans are 1, so both factors are 1.
            XFactor = (s1.X - s0.X) / (t1.X - t0.X);

            YSource = s0.Y;
            YTarget = t0.Y;
            YFactor = (t1.Y - t0.Y) / (s1.Y - s0.Y);
        }


        public LinearMapFunction(IReader reader)
            : base(reader) { }


        public override FunctionUi Ui => new LinearMapFunctionUi(this);


        public Point2d Source0 { get; }
        public Point2d Source1 { get; }
        public Point2d Target0 { get; }
        public Point2d Target1 { get; }

        double XSource { get; }
        double XTarget { get; }
        double XFactor { get; }
        double YSource { get; }
        double YTarget { get; }
        double YFactor { get; }


        public override double Y(double x)
        {
            // This is the same mapping as ToInner. With the default vertices, x = 2 maps to xIn =
            // 0, so the result is 2 + F.Y(0).
            double xIn = XSource + (x - XTarget) * XFactor;
            double yIn = F.Y(xIn);
            double yOut = YTarget + (yIn - YSource) * YFactor;
            return yOut;
        }


        double ToInner(double x) => XSource + (x - XTarget) * XFactor;
        /// <summary>
        /// Inverse of ToInner, dividing by XFactor, so it only has meaning when XFactor is finite
        /// and non-zero.
        /// </summary>
        double ToOuter(double xʹ) => XTarget + (xʹ - XSource) / XFactor;


        public override Pole[] Poles(double x0, double x1)
        {
            // A zero or non-finite factor leaves ToOuter undefined, so no poles are reported.
            if (XFactor.Equals(0) || !RhinoMath.IsValidDouble(XFactor))
                return null;

            double xLo = ToInner(x0), xHi = ToInner(x1);
            // A negative XFactor reverses the interval, which is why Min and Max are taken before
            // F is asked.
            var poles = F.Poles(Math.Min(xLo, xHi), Math.Max(xLo, xHi));
            if (poles != null)
            {
                for (int i = 0; i < poles.Length; i++)
                {
                    double d0 = ToOuter(poles[i].Domain0);
                    double d1 = ToOuter(poles[i].Domain1);
                    // The entries of the array F returned are overwritten in place with outer
                    // coordinates. Each domain is reordered, since mapping may flip it.
                    poles[i] = new Pole(ToOuter(poles[i].Location), Math.Min(d0, d1), Math.Max(d0, d1));
                }
            }

            return poles;
        }


        public override Interval[] Holes(double x0, double x1)
        {
            if (XFactor.Equals(0) || !RhinoMath.IsValidDouble(XFactor))
                return null;

            double xLo = ToInner(x0), xHi = ToInner(x1);
            var holes = F.Holes(Math.Min(xLo, xHi), Math.Max(xLo, xHi));
            if (holes != null)
            {
                for (int i = 0; i < holes.Length; i++)
                {
                    double a = ToOuter(holes[i].Min);
                    double b = ToOuter(holes[i].Max);
                    holes[i] = new Interval(Math.Min(a, b), Math.Max(a, b));
                }
            }

            return holes;
        }


        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            F.DomainEstimate(out x0, out x1, out y0, out y1);

            // The x bounds go through ToOuter, and the y bounds through the same map used as the
            // last step of Y.
            x0 = ToOuter(x0);
            x1 = ToOuter(x1);

            y0 = YTarget + (y0 - YSource) * YFactor;
            y1 = YTarget + (y1 - YSource) * YFactor;
        }
    }

    [IoId("00000000-9589-4baa-a3ed-3f83a5241809")]
    internal sealed class LinearMapFunctionUi : FunctionUi<LinearMapFunction>
    {
        public LinearMapFunctionUi(LinearMapFunction function)
            : base(function, AbstractIcon.FromName($"{nameof(LinearMapFunction)}"))
        {
            var fN = new Nomen("F", "Base function to transform.");
            var o0N = new Nomen("Source Origin", "Origin vertex for source space.");
            var o1N = new Nomen("Source Unit", "Unit vertex for source space.");
            var t0N = new Nomen("Target Origin", "Origin vertex for target space.");
            var t1N = new Nomen("Target Unit", "Unit vertex for target space.");

            Arguments.AddVector(0, o0N, function.Source0);
            // Each unit grip is a child of its origin grip and is drawn with a box from that
            // parent.
            Arguments.AddVector(1, parentIndex: 0, o1N, function.Source1, GripShape.SolidDisc, GripFlourish.BoxFromParent);
            Arguments.AddVector(2, t0N, function.Target0);
            Arguments.AddVector(3, parentIndex: 2, t1N, function.Target1, GripShape.SolidDisc, GripFlourish.BoxFromParent);
            Arguments.AddReferent(4, parentIndex: 0, fN, UiNumber.Standard(), function.F);
        }
        public LinearMapFunctionUi(IReader reader)
            : base(reader) { }


        /// <summary>
        /// The arguments are passed in constructor order: source origin, source unit, target
        /// origin, target unit, then F.
        /// </summary>
        protected override LinearMapFunction CreateFromArguments() =>
            new LinearMapFunction(
                Arguments[0].ToVector(),
                Arguments[1].ToVector(),
                Arguments[2].ToVector(),
                Arguments[3].ToVector(),
                Arguments[4].ToFunction());
    }
}
