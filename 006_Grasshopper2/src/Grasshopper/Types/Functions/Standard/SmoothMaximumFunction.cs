/*
 * Blends two functions F and G into a smooth maximum whose smoothing factor is itself a function
 * H. At each x, F, G and H are evaluated and combined by Maths.SmoothMax under the chosen
 * SmoothLimit kind. The UI exposes the three functions as referent arguments and keeps the kind in
 * its own field. The context menu changes that field, and CreateFromArguments reads it when it
 * builds a new function.
 */
using Grasshopper.UI;
using Grasshopper.UI.Common;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

using SmoothLimit = Grasshopper.Types.Maths.SmoothLimit;
namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-e8ed-436c-b960-abdd74a92562")]
    public sealed class SmoothMaximumFunction :
        FunctionFGH<Function, Function, Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Smooth Maximum",
            "The smooth maximum of two functions.",
            "Operators",
            "Limits",
            2);

        public SmoothLimit Kind { get; }

        /// <summary>
        /// The default blends a cosine with ScalarFunction(0) under polynomial smoothing, using
        /// ScalarFunction(1) as the smoothing factor.
        /// </summary>
        public SmoothMaximumFunction()
            : this(SmoothLimit.Polynomial,
                   new CosineFunction(),
                   new ScalarFunction(0),
                   new ScalarFunction(1))
        {
        }

        public SmoothMaximumFunction(
            SmoothLimit kind,
            Function f,
            Function g,
            Function h)
            : base(_nomen, f, g, h)
        {
            Kind = kind;
        }

        public SmoothMaximumFunction(IReader reader) : base(reader) { }

        public override FunctionUi Ui => new SmoothMaximumFunctionUi(this);

        public override double Y(double x)
        {
            var a = F.Y(x);
            var b = G.Y(x);
            var k = H.Y(x);
            // The smoothing factor can vary along x because it comes from H rather than from a
            // fixed number.
            return Maths.SmoothMax(a, b, Kind, k);
        }
    }

    [IoId("00000000-a28f-4fa5-ab55-5dcf1f6ad9e4")]
    internal sealed class SmoothMaximumFunctionUi : FunctionUi<SmoothMaximumFunction>
    {
        SmoothLimit _kind;

        public SmoothMaximumFunctionUi(SmoothMaximumFunction function)
            : base(function, AbstractIcon.FromName("SmoothMaximumFunction"))
        {
            // The kind is copied here because the referent arguments carry only functions, and
            // CreateFromArguments needs the kind to rebuild.
            _kind = function.Kind;
            var nomen = new Nomen(
                "F",
                "First function.");
            var range = UiNumber.Standard(-10, 10, 0, 2);
            Arguments.AddReferent(0, int.MinValue, nomen, range, function.F);

            nomen = new Nomen(
                "G",
                "Second function.");
            range = UiNumber.Standard(-10, 10, 0, 2);
            Arguments.AddReferent(1, 0, nomen, range, function.G);

            nomen = new Nomen(
                "K",
                "Smoothing factor.");
            // The smoothing argument gets its own numeric range, separate from the one shared by F
            // and G.
            range = UiNumber.Standard(0, 100, 1, 2);
            Arguments.AddReferent(2, 1, nomen, range, function.H);
        }

        public SmoothMaximumFunctionUi(IReader reader) : base(reader) { }

        public override void PopulateMenu(Eto.Forms.ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            // Each entry is a check item, and the entry matching the current kind shows as
            // checked.
            menu.Items.Add(Eto.Forms.Cmd.CreateCheck(
                "Sharp",
                "Sharp maximum, no smoothing (k is ignored)",
                _kind == SmoothLimit.None,
                (sender, e) => AssignKind(SmoothLimit.None)));
            menu.Items.Add(Eto.Forms.Cmd.CreateCheck(
                "Polynomial",
                "Polynomial smoothing with C-1 continuity (0 < k < magnitude).",
                _kind == SmoothLimit.Polynomial,
                (sender, e) => AssignKind(SmoothLimit.Polynomial)));
            menu.Items.Add(Eto.Forms.Cmd.CreateCheck(
                "Exponential",
                "Exponential smoothing with C-2 continuity (1 < k < infinity).",
                _kind == SmoothLimit.Exponential,
                (sender, e) => AssignKind(SmoothLimit.Exponential)));
            menu.Items.AddSeparator();
            base.PopulateMenu(menu, coordinate, parameter);
        }

        void AssignKind(SmoothLimit kind)
        {
            // Picking the kind already in use returns early, so no change notification is raised.
            if (_kind == kind) return;
            _kind = kind;
            // The field is set before the notification, so a rebuild triggered by it uses the new
            // kind.
            OnFunctionChanged();
        }

        protected override SmoothMaximumFunction CreateFromArguments()
        {
            var nodeA = Arguments[0].ToFunction();
            var nodeB = Arguments[1].ToFunction();
            var smoothing = Arguments[2].ToFunction();
            return new SmoothMaximumFunction(_kind, nodeA, nodeB, smoothing);
        }
    }
}
