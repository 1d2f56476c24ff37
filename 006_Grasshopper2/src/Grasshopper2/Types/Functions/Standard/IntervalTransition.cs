/*
 * Blends function A into function B over the interval from Start to End: left of the interval the
 * result is A, right of it B, and inside it either a weighted mix of the two or, for the bridge
 * kinds, a single polynomial fitted to A's and B's values and derivatives at the ends.
 * IntervalTransitionFunction does the maths, with T mapping x to a 0 to 1 parameter that Y and
 * Slope share and a control polygon for bridges that is built on first use.
 * IntervalTransitionDerivative evaluates through Slope. IntervalTransitionFunctionUi edits A and B
 * as function arguments and Start and End as horizontal grips that follow the curves, and rebuilds
 * the transition with the kind chosen in its menu.
 */
using System;
using System.Linq;

using GrasshopperIO;
using Rhino.Geometry;
using Eto.Forms;

using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-c81e-4030-9491-2b7cd1234c44")]
    public sealed class IntervalTransitionFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen
        (
          "Interval Transition",
          "Transition between two functions over a fixed interval.",
          "Operators",
          "Calculus",
          2
        );

        /// <summary>
        /// Default is a smoothstep from the constant 0 to the constant 1 over [0, 1].
        /// </summary>
        public IntervalTransitionFunction()
        : this(new ScalarFunction(0), new ScalarFunction(1))
        {
        }

        public IntervalTransitionFunction(Function a, Function b, double start = 0d, double end = 1d, TransitionKind kind = TransitionKind.Smoothstep)
        : base(_nomen, a, b)
        {
            Start = start;
            End = end;
            Kind = kind;
        }

        /// <summary>
        /// Reads the keys Store writes; A and B come back through the base constructor.
        /// </summary>
        public IntervalTransitionFunction(IReader reader)
        : base(reader)
        {
            Start = reader.Number64("Start");
            End = reader.Number64("End");
            Kind = (TransitionKind)reader.Integer32("Kind");
        }

        /// <summary>
        /// A and B are the base class's two functions, F first and G second.
        /// </summary>
        public Function A => F;
        public Function B => G;

        public double Start { get; }
        public double End { get; }

        public TransitionKind Kind { get; }

        public override FunctionUi Ui
        {
            get
            {
                return new IntervalTransitionFunctionUi(this);
            }
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Number64("Start", Start);
            writer.Number64("End", End);
            writer.Integer32("Kind", (int)Kind);
        }

        //  The shape of the transition over t in [0, 1]: y = A + (B - A) * Weight(t).
        internal static double Weight(double t, TransitionKind kind)
        {
            // Cosine gives 0 at t = 0, 1 at t = 1 and 0.5 * (1 - cos(π/2)) = 0.5 at the midpoint.
            switch (kind)
            {
                case TransitionKind.Cosine:
                    return 0.5 * (1 - Math.Cos(Math.PI * t));
                case TransitionKind.Smoothstep:
                    return Maths.SmoothStep(t);
                case TransitionKind.Smootherstep:
                    return Maths.SmootherStep(t);
                case TransitionKind.Smootheststep:
                    return Maths.SmoothestStep(t);
            }

            return t; // Linear and the bridges.
        }

        //  dw/dt.
        internal static double WeightSlope(double t, TransitionKind kind)
        {
            // Has to remain the derivative of Weight for the same kind, because Slope combines the
            // two; Cosine here is d/dt of 0.5(1 - cos πt).
            switch (kind)
            {
                case TransitionKind.Cosine:
                    return 0.5 * Math.PI * Math.Sin(Math.PI * t);
                case TransitionKind.Smoothstep:
                    return Maths.SmoothStepDerivative(t);
                case TransitionKind.Smootherstep:
                    return Maths.SmootherStepDerivative(t);
                case TransitionKind.Smootheststep:
                    return Maths.SmoothestStepDerivative(t);
            }

            return 1; // Linear and the bridges.
        }

        //  How many derivatives of A and of B at each end the transition matches. -1 when it is
        //  not a bridge at all.
        internal static int BridgeOrder(TransitionKind kind)
        {
            // Y and Slope branch on this: any value of 0 or more sends them to the Bézier control
            // polygon instead of the weighted blend.
            switch (kind)
            {
                case TransitionKind.LinearBridge: return 0;
                case TransitionKind.CubicBridge: return 1;
                case TransitionKind.QuinticBridge: return 2;
                case TransitionKind.SepticBridge: return 3;
            }

            return -1;
        }

        double[] Controls
        {
            // Built on first use and cached; Start, End and Kind are get-only and set in the
            // constructors, and only the bridge branches of Y and Slope ask for it.
            get { return _controls ?? (_controls = BridgeControls(F, G, Start, End, BridgeOrder(Kind))); }
        }

        double[] _controls;

        //  The control polygon, in Bernstein form on [start, end], of the polynomial matching A
        //  and its derivatives at the start and B and its derivatives at the end. Hermite
        //  construction in closed form for any order: each end contributes as many controls as
        //  it has derivatives to match.
        internal static double[] BridgeControls(Function a, Function b, double start, double end, int order)
        {
            // An order-k bridge meets k + 1 conditions at each end, so the polynomial has degree n
            // = 2k + 1 and n + 1 controls; a cubic bridge has order 1, n = 3 and four controls.
            int n = 2 * order + 1;
            double length = end - start;
            var p = new double[n + 1];

            Function da = a;
            Function db = b;
            double chain = 1; // d/dx of the nondimensional t is 1/length.
            // Pass j fixes one control from each end: p[j] from the j-th derivative of A at the
            // start and p[n - j] from that of B at the end, using the controls set in earlier
            // passes.
            for (int j = 0; j <= order; j++)
            {
                double falling = 1; // (n)(n-1)...(n-j+1).
                for (int i = 0; i < j; i++)
                    falling *= n - i;

                // The j-th t-derivative of a degree-n Bernstein polynomial at t = 0 is
                // n(n-1)...(n-j+1) times the j-th forward difference of the leading controls;
                // chain, which is length to the power j, turns the x-derivative into a
                // t-derivative, and dividing by falling leaves just the difference.
                double ya = da.Y(start) * chain / falling;
                double yb = db.Y(end) * chain / falling;

                double sum = 0;
                for (int i = 0; i < j; i++)
                    sum += Sign(j - i) * Binomial(j, i) * p[i];
                // The forward difference is the sum over i of (-1)^(j-i) C(j,i) p[i], whose i = j
                // term is p[j], so p[j] is what remains after the earlier terms. For a cubic with
                // j = 1 this gives p[1] = p[0] + length * A'(start) / 3.
                p[j] = ya - sum;

                sum = 0;
                for (int i = 1; i <= j; i++)
                    sum += Sign(j - i) * Binomial(j, i) * p[n - j + i];
                // At t = 1 the difference runs over the last j + 1 controls and its leading term
                // carries (-1)^j, hence the Sign(j) factor; for the cubic p[2] = p[3] - length *
                // B'(end) / 3. With A = 0 and B = 1 as constants the controls are 0, 0, 1, 1.
                p[n - j] = Sign(j) * (yb - sum);

                // Derivatives are taken only while a later pass needs them, so nothing beyond the
                // order-th derivative is requested.
                if (j < order)
                {
                    da = da.Derivative;
                    db = db.Derivative;
                    chain *= length;
                }
            }

            return p;
        }

        /// <summary>
        /// (-1) to the given power: 1 for even, -1 for odd.
        /// </summary>
        static double Sign(int power) { return (power & 1) == 0 ? 1 : -1; }

        static double Binomial(int n, int k)
        {
            // Builds C(n, k) as a running product whose every step is a whole number, e.g. C(4,
            // 2): 1 * 3 / 1 = 3, then 3 * 4 / 2 = 6.
            double value = 1;
            for (int i = 1; i <= k; i++)
                value = value * (n - k + i) / i;
            return value;
        }

        //  De Casteljau, so every evaluation lerps rather than multiplying out a polynomial.
        internal static double Bezier(double[] controls, double t)
        {
            // Works on a copy so the cached controls stay intact. Each pass replaces every point
            // with the lerp toward its right neighbour and drops one from the row; for 0, 0, 1, 1
            // at t = 0.5 the rows are 0, 0.5, 1 then 0.25, 0.75 then 0.5.
            var work = (double[])controls.Clone();
            for (int n = work.Length - 1; n > 0; n--)
                for (int i = 0; i < n; i++)
                    work[i] += t * (work[i + 1] - work[i]);

            return work[0];
        }

        //  The slope is a Bernstein polynomial of one degree less, its coefficients n(p_{i+1} - p_i).
        internal static double BezierSlope(double[] controls, double t)
        {
            // For controls 0, 0, 1, 1 the slope controls are 0, 3, 0, which evaluate to 1.5 at t =
            // 0.5.
            int degree = controls.Length - 1;
            var slope = new double[degree];
            for (int i = 0; i < degree; i++)
                slope[i] = degree * (controls[i + 1] - controls[i]);

            return Bezier(slope, t);
        }

        //  Normalised position of x in [Start, End].
        double T(double x)
        {
            // A zero-length interval makes the transition a jump at Start: x below it gives 0 and
            // so A, x at or above it gives 1 and so B. When End is below Start the length is
            // negative and the sides swap, with t at or above 1 left of End.
            double length = End - Start;
            if (length == 0)
                return x < Start ? 0 : 1;

            return (x - Start) / length;
        }

        public override double Y(double x)
        {
            double t = T(x);

            // Outside the interval each function holds.
            if (t <= 0)
                return F.Y(x);
            if (t >= 1)
                return G.Y(x);

            // A bridge is a polynomial on the interval.
            if (BridgeOrder(Kind) >= 0)
                return Bezier(Controls, t);

            // Example: A = 0, B = 10, Linear, Start 0, End 2; x = 0.5 gives t = 0.25 and y = 2.5.
            double a = F.Y(x);
            double b = G.Y(x);

            return a + (b - a) * Weight(t, Kind);
        }

        //  dY/dx, which needs both A and B plus their own derivatives, and the weighting's
        //  own slope.
        internal double Slope(double x)
        {
            double t = T(x);

            if (t <= 0)
                return F.Derivative.Y(x);
            if (t >= 1)
                return G.Derivative.Y(x);

            // A zero length never reaches the divisions below, because T then returns only 0 or 1
            // and the branches above return first.
            double length = End - Start;

            // The Bezier slope is taken in t; dividing by the length gives it in x.
            if (BridgeOrder(Kind) >= 0)
                return BezierSlope(Controls, t) / length;

            double a = F.Y(x);
            double b = G.Y(x);
            double a_slope = F.Derivative.Y(x);
            double b_slope = G.Derivative.Y(x);

            // Product rule on a + (b - a) w(t): the functions' slopes blend with the same weight,
            // and the weight's slope, taken in t, is divided by length to be in x. In the Linear
            // example above the slope inside the interval is 0 + 10 * 1 / 2 = 5.
            return a_slope + (b_slope - a_slope) * Weight(t, Kind)
                 + (b - a) * WeightSlope(t, Kind) / length;
        }

        protected override Function EmitDerivative()
        {
            // The derivative evaluates through Slope rather than being assembled from A', B' and
            // the weighting as a separate function.
            return new IntervalTransitionDerivative(this);
        }

        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            // Min and Max keep the x range the right way round when End is below Start. The pad is
            // half the interval and at least 0.5: Start 0 and End 1 give x from -0.5 to 1.5.
            double lo = Math.Min(Start, End);
            double hi = Math.Max(Start, End);
            double pad = Math.Max(0.5 * (hi - lo), 0.5);
            x0 = lo - pad;
            x1 = hi + pad;

            AutoCoDomain(x0, x1, out y0, out y1, 100);

            // Some slack around the sampled codomain.
            double slack = 0.15 * Math.Max(y1 - y0, 1);
            // The slack is 15% of the sampled height, and at least 0.15, so a flat result still
            // gets a visible band.
            y0 -= slack;
            y1 += slack;
        }
    }

    [IoId("00000000-7fa7-44e7-90ce-4f62a2fd8955")]
    sealed class IntervalTransitionDerivative : FunctionF<IntervalTransitionFunction>
    {
        public IntervalTransitionDerivative(IntervalTransitionFunction f)
        : base(new Nomen("Interval Transitionʹ", "Derivative of an Interval Transition function."), f)
        {
        }

        public IntervalTransitionDerivative(IReader reader)
        : base(reader)
        {
        }

        /// <summary>
        /// Slope already covers both outer sides and the inner blend or bridge.
        /// </summary>
        public override double Y(double x)
        {
            return F.Slope(x);
        }
    }

    [IoId("00000000-58f0-428f-b8f4-ac337d3164ec")]
    sealed class IntervalTransitionFunctionUi : FunctionUi<IntervalTransitionFunction>
    {
        private static readonly Nomen StartNomen = new Nomen("Start", "Where the transition begins. Moves horizontally; it sits on function A.");
        private static readonly Nomen EndNomen = new Nomen("End", "Where the transition ends. Moves horizontally; it sits on function B.");
        private static readonly Nomen ANomen = new Nomen("A", "Function followed before the start.");
        private static readonly Nomen BNomen = new Nomen("B", "Function followed after the end.");

        /// <summary>
        /// Argument indices shared by the constructors, the change handler and CreateFromArguments.
        /// </summary>
        private const int StartIndex = 0;
        private const int EndIndex = 1;
        private const int AIndex = 2;
        private const int BIndex = 3;

        /// <summary>
        /// The kind is held here, not as an argument; Store persists it and every rebuilt
        /// transition receives it.
        /// </summary>
        private TransitionKind _kind;

        public IntervalTransitionFunctionUi(IntervalTransitionFunction function)
        : base(function, AbstractIcon.FromName("IntervalTransitionFunction"))
        {
            _kind = function.Kind;

            // The Start and End grips sit on A and B. Their y drives nothing; it is
            // recomputed by ArgumentsChangedHandler below.
            double a = Level(function.A, function.Start, 0);
            // When A or B has no finite value at its end, that grip is placed at height 0 or 1
            // instead.
            double b = Level(function.B, function.End, 1);

            Arguments.AddVector(StartIndex, int.MinValue, StartNomen, new Point2d(function.Start, a),
              GripShape.SolidDiamond, GripFlourish.VerticalAxis).Motion = GripMotion.Horizontal;
            Arguments.AddVector(EndIndex, int.MinValue, EndNomen, new Point2d(function.End, b),
              GripShape.SolidDiamond, GripFlourish.VerticalAxis).Motion = GripMotion.Horizontal;

            Arguments.AddReferent(AIndex, int.MinValue, ANomen, UiNumber.Standard(-10, 10), function.A);
            Arguments.AddReferent(BIndex, AIndex, BNomen, UiNumber.Standard(-10, 10), function.B);

            Arguments.ArgumentsChanged += ArgumentsChangedHandler;
        }

        public IntervalTransitionFunctionUi(IReader reader)
        : base(reader)
        {
            _kind = (TransitionKind)reader.Integer32("TransitionKind");

            // Restore the horizontal motion of the Start and End grips.
            foreach (int index in new[] { StartIndex, EndIndex })
            {
                // A grip that cannot be found is skipped.
                var grip = Arguments.FindVector(index);
                if (grip != null)
                    grip.Motion = GripMotion.Horizontal;
            }

            Arguments.ArgumentsChanged += ArgumentsChangedHandler;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("TransitionKind", (int)_kind);
        }

        /// <summary>
        /// Returns function(x) unless it is NaN or infinite, in which case fallback.
        /// </summary>
        static double Level(Function function, double x, double fallback)
        {
            double y = function.Y(x);
            return double.IsNaN(y) || double.IsInfinity(y) ? fallback : y;
        }

        //  Keeps the grips on the curves. Start and End are what the transition says; their
        //  height is whatever A and B happen to be at those x values, so editing an A or a B
        //  moves the grips to follow.
        void ArgumentsChangedHandler(object sender, ArgumentEventArgs e)
        {
            var begin = Arguments.FindVector(StartIndex);
            var finish = Arguments.FindVector(EndIndex);
            var from = Arguments.FindScalar(AIndex);
            var to = Arguments.FindScalar(BIndex);

            // The handler does nothing until all four arguments exist.
            if (begin == null || finish == null || from == null || to == null)
                return;

            var start = begin.Location;
            var end = finish.Location;
            // The current height is the fallback, so a grip above a point where its function is
            // not finite stays where it is.
            start.Y = Level(from.ToFunction(), start.X, start.Y);
            end.Y = Level(to.ToFunction(), end.X, end.Y);

            // Nothing to do when the grips already sit on the curves.
            if (start.Y.Equals(begin.Location.Y) && end.Y.Equals(finish.Location.Y))
                return;

            // Events are suspended while the grips move so these assignments are not reported as
            // fresh argument changes that re-enter this handler.
            Arguments.SuspendEvents = true;
            begin.TryAssignValue(start);
            finish.TryAssignValue(end);
            Arguments.SuspendEvents = false;
        }

        /// <summary>
        /// Only the grips' x values are used; their height plays no part in the rebuilt transition.
        /// </summary>
        protected override IntervalTransitionFunction CreateFromArguments()
        {
            return new IntervalTransitionFunction(
              Arguments[AIndex].ToFunction(),
              Arguments[BIndex].ToFunction(),
              Arguments[StartIndex].ToVector().X,
              Arguments[EndIndex].ToVector().X,
              _kind);
        }

        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            base.PopulateMenu(menu, coordinate, parameter);
            menu.AddSeparator();

            // Weighted blends go above the second separator and polynomial bridges below it; each
            // item is ticked when it matches the current kind.
            AddKind(menu, "Linear",
                "Mix A into B at a constant rate. Kinks where it meets them.",
                TransitionKind.Linear);
            AddKind(menu, "Cosine",
                "Mix A into B along half a cosine wave.",
                TransitionKind.Cosine);
            AddKind(menu, "Smooth step",
                "Mix A into B along a cubic smoothstep.",
                TransitionKind.Smoothstep);
            AddKind(menu, "Smoother step",
                "Mix A into B along a quintic smootherstep.",
                TransitionKind.Smootherstep);
            AddKind(menu, "Smoothest step",
                "Mix A into B along a septic smootheststep.",
                TransitionKind.Smootheststep);

            menu.AddSeparator();

            AddKind(menu, "Linear bridge",
                "Straight line from A at the start to B at the end.",
                TransitionKind.LinearBridge);
            AddKind(menu, "Cubic bridge",
                "Cubic matching the value and slope of A at the start and B at the end.",
                TransitionKind.CubicBridge);
            AddKind(menu, "Quintic bridge",
                "Quintic also matching the second derivatives.",
                TransitionKind.QuinticBridge);
            AddKind(menu, "Septic bridge",
                "Septic also matching the third derivatives.",
                TransitionKind.SepticBridge);
        }

        void AddKind(ContextMenu menu, string name, string info, TransitionKind kind)
        {
            var command = Cmd.CreateCheck(name, info, _kind == kind, SetKindHandler, kind);
            menu.AddItem(command);
        }

        void SetKindHandler(object sender, EventArgs e)
        {
            // Senders that are not commands carrying a TransitionKind are ignored.
            if (sender is Command command && command.CommandParameter is TransitionKind kind)
            {
                _kind = kind;
                OnFunctionChanged();
            }
        }
    }
}
