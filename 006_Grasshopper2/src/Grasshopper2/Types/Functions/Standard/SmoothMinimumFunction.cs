/*
 * Blends two functions with a smooth minimum. Y evaluates F and G at x, evaluates H at the same x
 * as the smoothing factor k, and hands the two values, the kind and k to Maths.SmoothMin. Kind is
 * fixed at construction and written under "Kind" after the base data; data without that entry
 * reads back as Polynomial. SmoothMinimumFunctionUi copies Kind into its own field, exposes F, G
 * and H as arguments 0 to 2, and lets the context menu change the kind before CreateFromArguments
 * builds a new function.
 */
using Eto.Forms;
using Grasshopper2.Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard
{
    /// <summary>
    /// Smooth minimum of two functions.
    /// </summary>
    [IoId("00000000-4560-4D36-9DE3-606B78FF0CFE")]
    public sealed class SmoothMinimumFunction : FunctionFGH<Function, Function, Function>
    {
        static readonly Nomen _nomen = new Nomen(
          "Smooth Minimum", "The smooth minimum of two functions.",
          "Operators", "Limits", 2);

        /// <summary>
        /// Default: a cosine blended with the constant 0, with k held at 1 and Polynomial
        /// smoothing.
        /// </summary>
        public SmoothMinimumFunction()
            : this(Maths.SmoothLimit.Polynomial,
                   new CosineFunction(),
                   new ScalarFunction(0),
                   new ScalarFunction(1))
        { }

        /// <summary>
        /// H is the smoothing-factor function, so k can vary along x.
        /// </summary>
        public SmoothMinimumFunction(Maths.SmoothLimit kind, Function f, Function g, Function h)
            : base(_nomen, f, g, h)
        {
            Kind = kind;
        }

        public SmoothMinimumFunction(IReader reader) : base(reader)
        {
            Kind = reader.HasItem("Kind") ? (Maths.SmoothLimit)reader.Integer32("Kind")
                                          : Maths.SmoothLimit.Polynomial;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("Kind", (int)Kind);
        }

        /// <summary>
        /// Blend kind used by Y; only the constructors set it.
        /// </summary>
        public Maths.SmoothLimit Kind { get; }

        public override FunctionUi Ui => new SmoothMinimumFunctionUi(this);

        /// <summary>
        /// All three functions are evaluated at x on each call, so k is sampled at the same point
        /// as the two inputs.
        /// </summary>
        public override double Y(double x)
        {
            var x0 = F.Y(x);
            var x1 = G.Y(x);
            var k = H.Y(x);
            return Maths.SmoothMin(x0, x1, Kind, k);
        }
    }

    /// <summary>
    /// Editor for SmoothMinimumFunction. It holds the kind separately because the kind is not one
    /// of the arguments.
    /// </summary>
    [IoId("00000000-a28c-42ff-bf0d-3ff6bbbde809")]
    sealed class SmoothMinimumFunctionUi : FunctionUi<SmoothMinimumFunction>
    {
        Maths.SmoothLimit _kind;

        public SmoothMinimumFunctionUi(SmoothMinimumFunction function) :
               base(function, AbstractIcon.FromName("SmoothMinimumFunction"))
        {
            // Copied from the function, so the menu ticks the kind the function was built with.
            _kind = function.Kind;

            // Indexes 0, 1 and 2 are read back in CreateFromArguments as F, G and H.
            Arguments.AddReferent(0, int.MinValue,
                                  new Nomen("F", "First function."),
                                  UiNumber.Standard(-10, 10, 0, 2),
                                  function.F);

            Arguments.AddReferent(1, 0,
                                  new Nomen("G", "Second function."),
                                  UiNumber.Standard(-10, 10, 0, 2),
                                  function.G);

            Arguments.AddReferent(2, 1,
                                  new Nomen("K", "Smoothing factor."),
                                  UiNumber.Standard(0, 100, 1, 2),
                                  function.H);
        }

        public SmoothMinimumFunctionUi(IReader reader) : base(reader)
        {
            // Same fallback as the function's reader constructor: a missing "Kind" entry means
            // Polynomial.
            _kind = reader.HasItem("Kind") ? (Maths.SmoothLimit)reader.Integer32("Kind")
                                           : Maths.SmoothLimit.Polynomial;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Integer32("Kind", (int)_kind);
        }

        /// <summary>
        /// Six check items, one per kind, each ticked when it matches _kind; the base items follow
        /// the separator.
        /// </summary>
        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            menu.Items.Add(Cmd.CreateCheck("Sharp", "Sharp minimum, no smoothing (k is ignored).", _kind == Maths.SmoothLimit.None,
                                           delegate { AssignKind(Maths.SmoothLimit.None); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Chamfer", "Linear bevel across the blend zone (C⁰ continuity).", _kind == Maths.SmoothLimit.Chamfer,
                                           delegate { AssignKind(Maths.SmoothLimit.Chamfer); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Quadratic", "Quadratic polynomial smoothing (C¹ continuity).", _kind == Maths.SmoothLimit.Polynomial,
                                           delegate { AssignKind(Maths.SmoothLimit.Polynomial); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Cubic", "Cubic polynomial smoothing (C² continuity).", _kind == Maths.SmoothLimit.Cubic,
                                           delegate { AssignKind(Maths.SmoothLimit.Cubic); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Circular", "Circular arc smoothing (C¹ continuity).", _kind == Maths.SmoothLimit.Circular,
                                           delegate { AssignKind(Maths.SmoothLimit.Circular); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Exponential", "Exponential (log-sum-exp) smoothing (C∞ everywhere; never exactly equal to min).", _kind == Maths.SmoothLimit.Exponential,
                                           delegate { AssignKind(Maths.SmoothLimit.Exponential); }), 0);
            menu.Items.AddSeparator(0);
            base.PopulateMenu(menu, coordinate, parameter);
        }

        /// <summary>
        /// Only an actual change raises OnFunctionChanged.
        /// </summary>
        private void AssignKind(Maths.SmoothLimit kind)
        {
            if (_kind == kind) return;
            _kind = kind;
            OnFunctionChanged();
        }

        /// <summary>
        /// Argument 2 becomes H, the per-x smoothing factor.
        /// </summary>
        protected override SmoothMinimumFunction CreateFromArguments()
        {
            return new SmoothMinimumFunction(_kind,
                                             Arguments[0].ToFunction(),
                                             Arguments[1].ToFunction(),
                                             Arguments[2].ToFunction());
        }
    }
}
