/*
 * Edits a SmoothMaximumFunction. Three referent arguments hold F, G and the smoothing factor K,
 * while the blend kind lives in _kind, outside the argument list. The kind is copied from the
 * function, written under "Kind" after the base data, and changed through check items in the
 * context menu. CreateFromArguments combines _kind with the three arguments to build a new
 * function.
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
    /// Smooth maximum of two functions.
    /// </summary>
    [IoId("00000000-a28f-4fa5-ab55-5dcf1f6ad9e4")]
    sealed class SmoothMaximumFunctionUi : FunctionUi<SmoothMaximumFunction>
    {
        /// <summary>
        /// Current blend kind. It is not an argument, so this class stores and reads it itself.
        /// </summary>
        Maths.SmoothLimit _kind;

        public SmoothMaximumFunctionUi(SmoothMaximumFunction function) :
               base(function, AbstractIcon.FromName("SmoothMaximumFunction"))
        {
            _kind = function.Kind;

            // Arguments 0, 1 and 2 are read back by these indexes in CreateFromArguments as F, G
            // and the function's third slot.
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

        public SmoothMaximumFunctionUi(IReader reader) : base(reader)
        {
            // Data without a "Kind" entry falls back to Polynomial.
            _kind = reader.HasItem("Kind") ? (Maths.SmoothLimit)reader.Integer32("Kind")
                                           : Maths.SmoothLimit.Polynomial;
        }

        public override void Store(IWriter writer)
        {
            // Kind goes under the same key that the reader constructor checks for.
            base.Store(writer);
            writer.Integer32("Kind", (int)_kind);
        }

        /// <summary>
        /// Each check item is ticked when it matches _kind and sets that kind when clicked. The
        /// separator divides these items from the base class's items.
        /// </summary>
        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            menu.Items.Add(Cmd.CreateCheck("Sharp", "Sharp maximum, no smoothing (k is ignored).", _kind == Maths.SmoothLimit.None,
                                           delegate { AssignKind(Maths.SmoothLimit.None); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Chamfer", "Linear bevel across the blend zone (C⁰ continuity).", _kind == Maths.SmoothLimit.Chamfer,
                                           delegate { AssignKind(Maths.SmoothLimit.Chamfer); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Quadratic", "Quadratic polynomial smoothing (C¹ continuity).", _kind == Maths.SmoothLimit.Polynomial,
                                           delegate { AssignKind(Maths.SmoothLimit.Polynomial); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Cubic", "Cubic polynomial smoothing (C² continuity).", _kind == Maths.SmoothLimit.Cubic,
                                           delegate { AssignKind(Maths.SmoothLimit.Cubic); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Circular", "Circular arc smoothing (C¹ continuity).", _kind == Maths.SmoothLimit.Circular,
                                           delegate { AssignKind(Maths.SmoothLimit.Circular); }), 0);
            menu.Items.Add(Cmd.CreateCheck("Exponential", "Exponential (log-sum-exp) smoothing (C∞ everywhere; never exactly equal to max).", _kind == Maths.SmoothLimit.Exponential,
                                           delegate { AssignKind(Maths.SmoothLimit.Exponential); }), 0);
            menu.Items.AddSeparator(0);
            base.PopulateMenu(menu, coordinate, parameter);
        }

        /// <summary>
        /// Raises OnFunctionChanged only on a real change, so picking the already ticked item does
        /// nothing.
        /// </summary>
        private void AssignKind(Maths.SmoothLimit kind)
        {
            if (_kind == kind) return;
            _kind = kind;
            OnFunctionChanged();
        }

        protected override SmoothMaximumFunction CreateFromArguments()
        {
            return new SmoothMaximumFunction(_kind,
                                             Arguments[0].ToFunction(),
                                             Arguments[1].ToFunction(),
                                             Arguments[2].ToFunction());
        }
    }
}
