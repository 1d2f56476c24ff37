/*
 * Bounds a function F between a lower function G and an upper function H at each x. By default a
 * value outside the bounds is clamped into them; with Clip set it becomes NaN instead, which
 * leaves gaps in the graph. A bound not supplied is an infinite constant, and a bound that returns
 * NaN at some x is ignored at that x.
 */
using GrasshopperIO;

using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-8174-4AED-94CE-C593DE4408C9")]
    public sealed class LimitFunction : FunctionFGH<Function, Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen
          (
            "Limit",
            "The clipped limit of a function.",
            "Operators",
          "Limits",
              3,
            Rank.Obscure
          );

        public LimitFunction()
        : this(new SineFunction(1, 3, 0, 0.1, 0), new ScalarFunction(0), null
            )
        {
        }

        /// <summary>
        /// A null g or h becomes negative or positive infinity, so that side never limits.
        /// </summary>
        public LimitFunction(Function f, Function g, Function h, bool clip = false)
        : base(_nomen, f, g ?? double.NegativeInfinity, h ?? double.PositiveInfinity
        )
        {
            Clip = clip;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Boolean("Clip", Clip);
        }

        public LimitFunction(IReader reader)
            : base(reader)
        {
            // Data stored without the Clip key reads as false.
            Clip = reader.TryRead("Clip", false);
        }

        public bool Clip { get; }

        public override FunctionUi Ui
        {
            get
            {
                return new LimitFunctionUi(this);
            }
        }

        public override double Y(double x)
        {
            double f = F.Y(x);
            double l = G.Y(x);
            double u = H.Y(x);
            
            // Example with f = 5, lower 0 and upper 3: 3 when clamping, NaN when clipping; with
            // the upper bound NaN the result is 5 either way.
            if (double.IsNaN(l) && double.IsNaN(u))
                return f;
            
            if (double.IsNaN(l))
                return Clip
                    ? f > u ? double.NaN : f
                    : System.Math.Min(f, u);
            
            if (double.IsNaN(u))
                return Clip 
                    ? f < l ? double.NaN : f
                    : System.Math.Max(f, l);

            return Clip
                ? f < l || f > u ? double.NaN : f
                : Maths.Clip(f, l, u);
        }

        protected override Function EmitDerivative()
        {
            return new LimitFunctionDerivative(this);
        }

        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            // The x range comes from F alone; F's y range is discarded and AutoCoDomain finds one
            // over that x range.
            F.DomainEstimate(out double x0_p, out double x1_p, out _, out _);
            x0 = x0_p;
            x1 = x1_p;

            AutoCoDomain(x0, x1, out y0, out y1, 100);
        }
    }
}
