/*
 * Edits a logarithm function through two grips on the X axis and a right-click choice of base. The
 * "Limit" grip sets the lower limit and the "Zero" grip sets where the curve crosses the X axis.
 * The base is kept in this object rather than in a grip, so it is written and read alongside the
 * base class data. ArgumentsChanged is hooked in both constructors so that after any grip edit the
 * handler snaps both grips back onto the axis and keeps Zero right of Limit. CreateFromArguments
 * then passes base, limit X and zero X to LogarithmFunction in the same order the constructor read
 * them from A, B and C.
 */
using System;
using Eto.Forms;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-0877-4a07-83ae-2aad06c10d29")]
    internal class LogarithmFunctionUi : FunctionUi<LogarithmFunction>
    {
        public LogarithmFunctionUi(LogarithmFunction function) : base(function, AbstractIcon.FromName("LogarithmFunction"))
        {
            // The base starts as the function's A, the limit grip at (B, 0) and the zero grip at
            // (C, 0), matching the argument order CreateFromArguments uses.
            Base = function.A;
            Arguments.AddVector(0, new Nomen("Limit", "Lower limit of logarithm."), new Point2d(function.B, 0.0));
            Arguments.AddVector(1, 0, new Nomen("Zero", "Intersection with the X-axis. Note that when the distance between the limit and this grip is not equal to 1.0, the logarithm is unnaturally stretched."), new Point2d(function.C, 0.0), GripShape.OpenDiamond, GripFlourish.LineFromParent);
            // Without this subscription the grips could be dragged off the axis or past each
            // other.
            Arguments.ArgumentsChanged += ArgumentsHandler;
        }

        public override void Store(IWriter writer)
        {
            base.Store(writer);
            // The base is not a grip, so it is written under its own key after the base class
            // data; the reader constructor reads it back by the same key.
            writer.Number64("Base", Base);
        }

        public LogarithmFunctionUi(IReader reader) : base(reader)
        {
            Base = reader.Number64("Base");
            // Only the base and the handler are set here; the grip arguments come from the base
            // class reader. The handler is attached again so grips in a loaded function stay
            // constrained.
            Arguments.ArgumentsChanged += ArgumentsHandler;
        }

        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            base.PopulateMenu(menu, coordinate, parameter);

            menu.AddSeparator();

            // The four check items are mutually exclusive: exactly one of 2, e, 10 or "Custom
            // Base" is checked, with Custom checked for any other value.
            menu.AddItem(Cmd.CreateCheck("Base 2", "Set the logarithm base to 2.", Base.Equals(2.0), SetBaseTwo));
            menu.AddItem(Cmd.CreateCheck("Base e", "Set the logarithm base to Euler's constant.", Base.Equals(Math.E), SetBaseE));
            menu.AddItem(Cmd.CreateCheck("Base 10", "Set the logarithm base to 10.", Base.Equals(10.0), SetBaseTen));
            menu.AddItem(Cmd.CreateCheck("Custom Base", "Set a custom base for the logarithm.", Base != 2.0 && Base != Math.E && Base != 10.0, SetBaseCustom));
        }

        private void SetBaseTwo(object sender, EventArgs e)
        {
            // Reselecting the current base does nothing, so no change event fires.
            if (Base != 2.0)
            {
                Base = 2.0;
                OnFunctionChanged();
            }
        }

        private void SetBaseE(object sender, EventArgs e)
        {
            if (Base != Math.E)
            {
                Base = Math.E;
                OnFunctionChanged();
            }
        }

        private void SetBaseTen(object sender, EventArgs e)
        {
            if (Base != 10.0)
            {
                Base = 10.0;
                OnFunctionChanged();
            }
        }

        private void SetBaseCustom(object sender, EventArgs e)
        {
            // The edit box is seeded with the round-trip ("R") format, so accepting it unchanged
            // parses back to the same double.
            var rc = Dialogs.ShowEditBox("Logarithm base", "Specify a new base for the logarithm.", Base.ToString("R"), false, out string result);
            if (rc)
            {
                if (Maths.Parse(result, out var num))
                {
                    // Values below 1e-6, including zero and negatives, are rejected with a message
                    // and the base is left as it was.
                    if (num < 1e-6)
                    {
                        RhinoApp.WriteLine("Logarithm base must be significantly positive.");
                        return;
                    }

                    Base = num;
                    OnFunctionChanged();
                }
                else
                {
                    RhinoApp.WriteLine("Not a valid number.");
                }
            }
        }

        /// <summary>
        /// Holds the logarithm base between edits. It is set from the function, from stored data or
        /// from the menu handlers.
        /// </summary>
        private double Base { get; set; }

        private void ArgumentsHandler(object sender, ArgumentEventArgs e)
        {
            var lim = Arguments.FindVector(0);
            var zer = Arguments.FindVector(1);

            // Events are suspended so the two assignments below do not raise ArgumentsChanged and
            // re-enter this handler.
            Arguments.SuspendEvents = true;

            lim.TryAssignValue(new Point2d(lim.Location.X, 0.0));
            // Zero is kept at least 0.001 right of the limit. With the limit at x = 2 and zero
            // dragged to 1.5, zero snaps to (2.001, 0).
            zer.TryAssignValue(new Point2d(Math.Max(lim.Location.X + 0.001, zer.Location.X), 0.0));

            Arguments.SuspendEvents = false;
        }

        protected override LogarithmFunction CreateFromArguments()
        {
            var lim = Arguments.FindVector(0);
            var zer = Arguments.FindVector(1);

            return new LogarithmFunction(Base, lim.Location.X, zer.Location.X);
        }
    }
}
