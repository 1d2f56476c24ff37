/*
 * Computes the derivative of a limited function and supplies the graph editor that builds limited
 * functions. LimitFunctionDerivative reads the base function F and the two limit functions G and H
 * from its LimitFunction. It evaluates all three at x, then chooses whose Derivative to return
 * from where F lies against the limits and whether Clip is set. LimitFunctionUi exposes F, G and H
 * as referents, along with a Clip flag. The flag is toggled from the context menu, stored with the
 * editor state and passed into each LimitFunction the editor creates.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using Eto.Forms;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-A2FD-4DE7-9175-3EAE3DDA336B")]
    internal sealed class LimitFunctionDerivative : FunctionF<LimitFunction>
    {
        public LimitFunctionDerivative(LimitFunction f)
            : base(new Nomen(
                name: "Derivative of Clip",
                info: "Derivative of the clipping function."), f) { }


        public LimitFunctionDerivative(IReader reader)
            : base(reader) { }


        public override double Y(double x)
        {
            double f = F.F.Y(x);
            double g = F.G.Y(x);
            double h = F.H.Y(x);

            // With both limits absent, this defers to the Derivative of the base function F.
            if (double.IsNaN(g) && double.IsNaN(h))
                return F.F.Derivative.Y(x);

            // A NaN lower limit leaves only H active. Because the test is !(f > h), a NaN f also
            // counts as inside the limit and takes F's derivative.
            if (double.IsNaN(g))
            {
                if (F.Clip)
                    return !(f > h) ? F.F.Derivative.Y(x) : double.NaN;

                return !(f > h) ? F.F.Derivative.Y(x) : F.H.Derivative.Y(x);
            }

            if (double.IsNaN(h))
            {
                if (F.Clip)
                    return !(f < g) ? F.F.Derivative.Y(x) : double.NaN;

                return !(f < g) ? F.F.Derivative.Y(x) : F.G.Derivative.Y(x);
            }

            // With Clip set, any x where F leaves the band between the limits has no derivative,
            // so NaN is returned instead of a limit's slope.
            if (F.Clip)
                return (!(f < g) && !(f > h)) ? F.F.Derivative.Y(x) : double.NaN;

            // Without Clip the result follows whichever curve is shown. For f = 5, g = 0 and h = 3
            // the upper limit wins, so H's derivative is returned.
            if (f > h)
                return F.H.Derivative.Y(x);

            if (f < g)
                return F.G.Derivative.Y(x);

            return F.F.Derivative.Y(x);
        }
    }

    [IoId("00000000-d456-4523-b80d-e332224bce01")]
    internal sealed class LimitFunctionUi : FunctionUi<LimitFunction>
    {
        public LimitFunctionUi(LimitFunction a)
            : base(a, AbstractIcon.FromName("ClipFunction"))
        {
            // F has no parent, and each limit's referent is parented to the one before it: A to F,
            // B to A.
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function."), UiNumber.Standard(), a.F);
            Arguments.AddReferent(1, 0, new Nomen("A", "First limit."), UiNumber.Standard(), a.G);
            Arguments.AddReferent(2, 1, new Nomen("B", "Second limit."), UiNumber.Standard(), a.H);
            Clip = a.Clip;
        }


        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Boolean("Clip", Clip);
        }
        public LimitFunctionUi(IReader reader)
            : base(reader)
        {
            // Data without a Clip item reads as false.
            Clip = reader.TryRead<bool>("Clip", false);
        }


        public bool Clip { get; set; }


        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            menu.AddItem(Eto.Forms.Cmd.CreateCheck("Clip", "Clip the function when it exceeds the limits.", Clip, onClip));
        }
        void onClip(object sender, EventArgs e)
        {
            Clip = !Clip;
            // CreateFromArguments reads Clip, so raising the change after the flip carries the new
            // value into the next LimitFunction built.
            OnFunctionChanged();
        }


        protected override LimitFunction CreateFromArguments() => new LimitFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction(), Arguments[2].ToFunction(), Clip);
    }
}
