/*
 * Defines y = log_A((x − B) / (C − B)) and its graph editor. This is a logarithm with base A, a
 * vertical asymptote at x = B and a zero crossing at x = C. Validity is checked once at
 * construction and cached, and invalid parameters give NaN everywhere. The editor holds the base
 * as a plain value chosen from its context menu. It shows the limit and the zero as two grips that
 * move only horizontally. A handler keeps the zero grip to the right of the limit grip, so every
 * function the editor builds has C > B.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using System;
using Eto.Forms;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-7635-46A8-9300-20478247F16E")]
    public class LogarithmFunction : FunctionABC
    {
        internal static readonly Nomen _nomen = new Nomen(
            name: "Logarithm",
            info: "A logarithm with a specific base.",
            chapter: "Functions",
            section: "Polynomial",
            slot: 5);


        /// <summary>
        /// Set only in the constructors. Y returns NaN whenever it is false.
        /// </summary>
        readonly bool _valid;


        public LogarithmFunction()
            : this(Math.E, 0, 1) { }

        public LogarithmFunction(double @base, double limit, double zero)
            : base(_nomen, @base, limit, zero)
        {
            _valid = IsValid(A, B, C);
        }


        public LogarithmFunction(IReader reader)
            : base(reader)
        {
            _valid = IsValid(A, B, C);
        }


        static bool IsValid(double @base, double limit, double zero)
        {
            // The function is invalid if any parameter is NaN, if the base is not positive, or if
            // the zero is at or left of the limit.
            return !double.IsNaN(@base) && !double.IsNaN(limit) && !double.IsNaN(zero)
                && @base > 0 && zero > limit;
        }


        public override FunctionUi Ui => new LogarithmFunctionUi(this);

        public override void DomainEstimate(out double x0, out double x1, out double y0, out double y1)
        {
            x0 = B;
            // Shows the curve from its asymptote to three spans past the zero, with a symmetric y
            // range. For B = 0, C = 1 and base e, x1 = 4, y1 = ln 4 + 1 ≈ 2.39 and y0 ≈ −2.39.
            x1 = C + ((C - B) * 3);
            y1 = Y(x1) + 1;
            y0 = -y1;
        }
        /// <summary>
        /// The single pole at B, and the hole to its left, are returned whatever range is
        /// requested.
        /// </summary>
        public override Pole[] Poles(double x0, double x1)
        {
            return new[] { new Pole(B) };
        }
        public override Interval[] Holes(double x0, double x1)
        {
            return new[] { new Interval(double.NegativeInfinity, B) };
        }


        public override string Notation
        {
            get
            {
                string arg = $"x{Num(B, true, true)}";
                // The argument is divided by the span only when the zero is not exactly one unit
                // past the limit.
                if (C - B != 1)
                    arg = $"({arg})/{Num(C - B, false, false)}";
                // Exact comparisons choose the natural, binary or common log symbol. Any other
                // base is written as a second argument.
                if (A == Math.E)
                    return $"ln({arg})";
                if (A == 2)
                    return $"log₂({arg})";
                if (A == 10)
                    return $"log({arg})";
                return $"log({arg}, {Num(A, false, false)})";
            }
        }
        public override double Y(double x)
        {
            if (!_valid)
                return double.NaN;

            // At x = C the argument is 1 and the result is 0. At x = B the argument is 0, which
            // gives the pole.
            return Math.Log((x - B) / (C - B), A);
        }
    }

    [IoId("00000000-0877-4a07-83ae-2aad06c10d29")]
    internal class LogarithmFunctionUi : FunctionUi<LogarithmFunction>
    {
        public LogarithmFunctionUi(LogarithmFunction function)
            : base(function, AbstractIcon.FromName(nameof(LogarithmFunction)))
        {
            // The base is kept on the editor rather than as a grip, and is written and read as
            // "Base" with the rest of the state.
            Base = function.A;
            Arguments.AddVector(0, new Nomen("Limit", "Lower limit of logarithm."), new Point2d(function.B, 0)).Motion = GripMotion.Horizontal;
            Arguments.AddVector(1, parentIndex: 0, new Nomen("Zero", "Intersection with the X-axis. Note that when the distance between the limit and this grip is not equal to 1.0, the logarithm is unnaturally stretched."), new Point2d(function.C, 0), GripShape.OpenDiamond, GripFlourish.LineFromParent).Motion = GripMotion.Horizontal;

            Arguments.ArgumentsChanged += ArgumentsHandler;
        }


        public override void Store(IWriter writer)
        {
            base.Store(writer);
            writer.Number64("Base", Base);
        }
        public LogarithmFunctionUi(IReader reader)
            : base(reader)
        {
            Base = reader.Number64("Base");

            // After reading, the grips are found again and constrained to horizontal motion. A
            // missing grip is skipped.
            var lV = Arguments.FindVector(0);
            var zV = Arguments.FindVector(1);
            if (lV != null)
                lV.Motion = GripMotion.Horizontal;
            if (zV != null)
                zV.Motion = GripMotion.Horizontal;

            Arguments.ArgumentsChanged += ArgumentsHandler;
        }


        double Base { get; set; }


        public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument parameter)
        {
            base.PopulateMenu(menu, coordinate, parameter);

            menu.AddSeparator();

            menu.AddItem(Eto.Forms.Cmd.CreateCheck("Base 2", "Set the logarithm base to 2.", Base.Equals(2.0), SetBaseTwo));
            menu.AddItem(Eto.Forms.Cmd.CreateCheck("Base e", "Set the logarithm base to Euler's constant.", Base.Equals(Math.E), SetBaseE));
            menu.AddItem(Eto.Forms.Cmd.CreateCheck("Base 10", "Set the logarithm base to 10.", Base.Equals(10.0), SetBaseTen));
            // Custom Base is checked whenever the base is none of the three presets.
            menu.AddItem(Eto.Forms.Cmd.CreateCheck("Custom Base", "Set a custom base for the logarithm.", Base != 2.0 && Base != Math.E && Base != 10.0, SetBaseCustom));
        }
        void SetBaseTwo(object sender, EventArgs e)
        {
            // Choosing the preset that is already active raises no change.
            if (!Base.Equals(2.0))
            {
                Base = 2;
                OnFunctionChanged();
            }
        }
        void SetBaseE(object sender, EventArgs e)
        {
            if (!Base.Equals(Math.E))
            {
                Base = Math.E;
                OnFunctionChanged();
            }
        }
        void SetBaseTen(object sender, EventArgs e)
        {
            if (!Base.Equals(10.0))
            {
                Base = 10;
                OnFunctionChanged();
            }
        }
        void SetBaseCustom(object sender, EventArgs e)
        {
            if (Rhino.UI.Dialogs.ShowEditBox("Logarithm base", "Specify a new base for the logarithm.", Base.ToString("R"), false, out string s))
            {
                if (Maths.Parse(s, out double t))
                {
                    // A base below 1e-6, including zero and negatives, is rejected with a message
                    // on the Rhino command line, and the base stays as it was.
                    if (t < 1e-6)
                    {
                        RhinoApp.WriteLine("Logarithm base must be significantly positive.");
                        return;
                    }
                    Base = t;
                    OnFunctionChanged();
                }
                else
                    RhinoApp.WriteLine("Not a valid number.");
            }
        }

        private void ArgumentsHandler(object sender, ArgumentEventArgs e)
        {
            var lVector = Arguments.FindVector(0);
            var zVector = Arguments.FindVector(1);

            // Keeps the zero grip at least 0.001 to the right of the limit grip, so the function
            // built from them keeps C > B. With the limit at 2 and the zero dragged to 1.5, the
            // zero moves to 2.001 and keeps its Y.
            if (zVector.Location.X < lVector.Location.X + 0.001)
            {
                // Argument events are suspended only while the zero grip is reassigned, and
                // switched back on at once.
                Arguments.SuspendEvents = true;
                zVector.TryAssignValue(new Point2d(lVector.Location.X + 0.001, zVector.Location.Y));
                Arguments.SuspendEvents = false;
            }
        }

        protected override LogarithmFunction CreateFromArguments()
        {
            var lV = Arguments.FindVector(0);
            var zV = Arguments.FindVector(1);
            // Only the X of each grip is used; their Y values are ignored.
            return new LogarithmFunction(Base, lV.Location.X, zV.Location.X);
        }
    }
}
