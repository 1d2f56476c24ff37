/*
 * Reflects a wrapped function left-to-right about the vertical line x = Plane. Every query maps x
 * through Reflect, the frame flip x → 2·Plane − x, before passing it to the wrapped function.
 * Pole, asymptote, hole and domain queries reflect their x ranges into the wrapped function's
 * space, call the base class, then reflect the results back. Y values are never changed, only x.
 * Plane is the only extra state and is stored before the base class data.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    /// <summary>
    /// MirrorFunction is an adapter that will reflect any function about a vertical line.
    /// </summary>
    [IoId("00000000-2f5c-4f44-b74d-f9e80860d0a8")]
    public sealed class MirrorFunction : FunctionF<Function>
    {
        private static readonly Nomen _nomen = new Nomen("Mirror", "Mirror a function horizontally.", "Operators", "Maps", 0, Rank.Important);
        /// <summary>
        /// The default mirrors y = x about x = 0, which gives y = −x.
        /// </summary>
        public MirrorFunction() : this(new LinearFunction(1.0, 0.0), 0)
        { }

        public MirrorFunction(Function f, double plane) : base(_nomen, f)
        {
            Plane = plane;
        }

        public MirrorFunction(IReader reader) : base(reader)
        {
            Plane = reader.Number64("Plane");
        }

        public override void Store(IWriter writer)
        {
            writer.Number64("Plane", Plane);

            base.Store(writer);
        }

        public override FunctionUi Ui => new MirrorFunctionUi(this);

        public override string Notation => $"Mirror({F.Notation}, {Plane})";

        public double Plane
        {
            get;
        }

        /// <summary>
        /// Make an x-coordinate in our local space appear as though it were in the
        /// same coordinate space as the wrapped function.
        /// In other words this is a coordinate frame flip.
        /// </summary>
        /// <param name="x">X-coordinate in local space.</param>
        /// <returns>X-coordinate in mirrored space.</returns>
        private double Reflect(double x)
        {
            // Equivalent to 2·Plane − x. With Plane = 1, x = 3 maps to −1 and x = −1 maps back to
            // 3, so applying it twice returns the input.
            return Plane + (Plane - x);
        }

        public override double Y(double x)
        {
            return F.Y(Reflect(x));
        }

        public override Pole[] Poles(double x0, double x1)
        {
            // The query window is reflected into F's space. Reflection reverses order, so with
            // Plane = 0 the window 0..4 is passed as 0..−4.
            var poles = base.Poles(Reflect(x0), Reflect(x1));
            if (poles != null)
            {
                for (int i = 0; i < poles.Length; ++i)
                {
                    // Endpoints are swapped while reflecting so each pole interval stays
                    // ascending. With Plane = 1, a pole over 2..3 becomes −1..0.
                    poles[i] = new Pole(Reflect(poles[i].Domain1), Reflect(poles[i].Domain0));
                }
            }
            return poles;
        }

        public override Line[] Asymptotes()
        {
            // The array returned by the base class is changed in place and returned. A null result
            // is passed through unchanged.
            var asymptotes = base.Asymptotes();
            if (asymptotes != null)
            {
                for (int i = 0; i < asymptotes.Length; ++i)
                {
                    // Line is a struct, so asym is a copy and must be written back into the array
                    // after its X values are reflected. Its Y values stay as they are.
                    var asym = asymptotes[i];
                    asym.FromX = Reflect(asym.FromX);
                    asym.ToX = Reflect(asym.ToX);

                    asymptotes[i] = asym;
                }
            }
            return asymptotes;
        }

        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            base.DomainEstimate(out x0, out x1, out y0, out y1);
            // Only the x bounds are reflected. Since reflection reverses order, x0 can come out
            // greater than x1 here.
            x0 = Reflect(x0);
            x1 = Reflect(x1);
        }

        public override Interval[] Holes(double x0, double x1)
        {
            var holes = base.Holes(Reflect(x0), Reflect(x1));

            if (holes != null)
            {
                for (int i = 0; i < holes.Length; ++i)
                {
                    // Max and Min are swapped while reflecting so each hole interval stays
                    // ascending, as with poles above.
                    holes[i] = new Interval(Reflect(holes[i].Max), Reflect(holes[i].Min));
                }
            }

            return holes;
        }
    }
}
