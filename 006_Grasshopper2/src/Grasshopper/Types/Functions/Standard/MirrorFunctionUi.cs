/*
 * Editing UI for MirrorFunction. It has a grip for the mirror line in slot 0 and the wrapped
 * function in slot 1. CreateFromArguments uses only the grip's X coordinate as Plane. DrawGraph
 * adds a vertical line at the plane beneath the base graph.
 */
using System;
using GrasshopperIO;
using Eto.Drawing;
using Rhino.Geometry;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-6e17-4b8d-ab05-fd1bbf10adc9")]
    internal sealed class MirrorFunctionUi : FunctionUi<MirrorFunction>
    {
        public MirrorFunctionUi(MirrorFunction function) : base(function, AbstractIcon.FromName("MirrorFunction"))
        {
            // The grip starts at (Plane, 0). Vertical drags have no effect on the result because
            // only X is read back.
            Arguments.AddVector(0, int.MinValue, new Nomen("Plane", "Mirror plane."), new Point2d(function.Plane, 0), GripShape.OpenDisc, GripFlourish.None);
            Arguments.AddReferent(1, 0, new Nomen("F", "Base function"), UiNumber.Standard(-10, 10, 0, 2), function.F);
        }

        public MirrorFunctionUi(IReader reader) : base(reader)
        { }

        protected override MirrorFunction CreateFromArguments()
        {
            // Slot 1 is the function and slot 0 the plane, the reverse of the slot numbering.
            return new MirrorFunction(Arguments[1].ToFunction(), Arguments[0].ToVector().X);
        }

        public override void DrawGraph(FunctionGraphics graphics)
        {
            // The axis is drawn before the base graph, so the function is painted over it. It uses
            // the current function's Plane, not the live grip position.
            graphics.DrawVerticalAxis(new Point2d(Func.Plane, 0), Colour);
            base.DrawGraph(graphics);
        }
    }
}
