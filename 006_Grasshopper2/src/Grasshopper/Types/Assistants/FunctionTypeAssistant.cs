/*
 * Supplies Grasshopper's type services for Function values: equality by notation, ordering by
 * sampled values, text, storage, validity tests, parsing and a plot preview. Sort evaluates both
 * functions at x = 0 through 10 before falling back to notation, so functions with different text
 * can still be ordered by their values. Show passes non-empty items to FunctionDisplay.
 * FunctionDisplay estimates a plot domain once, in its constructor. On each Draw it fits that
 * domain to the current frame, draws a grid and the curve, and fades the top and bottom edges into
 * the background.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Mathematics;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Functions;
using Grasshopper.UI.Grid;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants
{
    public sealed class FunctionTypeAssistant : TypeAssistant<Function>
    {
        #region constructors

        public FunctionTypeAssistant() : base("Function") { }

        #endregion

        #region equality

        public override bool Same(Function a, Function b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            // Only the notation text decides, so two functions written differently compare unequal
            // even if their values agree.
            return string.Equals(a.Notation, b.Notation, StringComparison.Ordinal);
        }

        #endregion

        #region sorting

        public override int Sort(Function a, Function b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a is null) return -1;
            if (b is null) return 1;
            // Eleven samples are taken, x = 0 to 10 inclusive. For example, x and x squared agree
            // at 0 and 1 but differ at 2 (2 < 4), so x sorts first.
            for (int i = 0; i <= 10; i++)
            {
                int outcome = a.Y(i).CompareTo(b.Y(i));
                if (outcome != 0) return outcome;
            }
            // When all samples are equal, the notation decides, using culture-sensitive
            // string.CompareTo.
            return a.Notation.CompareTo(b.Notation);
        }

        #endregion

        #region formatting

        public override Text Text(Function instance)
        {
            // The null-conditional operator means a null function yields just the prefix.
            return "f(x):" + instance?.ToString();
        }

        #endregion

        #region core

        public override Function Copy(Function instance)
        {
            return instance;
        }

        #endregion

        #region display

        public override IDisplayProxy Show(Pear<Function> pair)
        {
            if (pair.IsEmpty)
                return base.Show(pair);
            return new FunctionDisplay(pair);
        }

        sealed class FunctionDisplay : IDisplayProxy
        {
            private readonly Function _function;
            private readonly Color _colour;
            /// <summary>
            /// Not readonly, because Draw replaces it whenever the display frame changes.
            /// </summary>
            FrameF _frame;

            public FunctionDisplay(Pear<Function> pear)
            {
                _function = pear.Item;
                if (_function is null)
                {
                    // With no function, a fixed domain of x -5..5 and y -1..2 is used on a 100 by
                    // 50 placeholder rectangle.
                    _frame = new FrameF(new RectangleF(0.0F, 0.0F, 100.0F, 50.0F), -5.0, 5.0, -1.0, 2.0);
                }
                else
                {
                    // DomainEstimate supplies the x and y ranges. The rectangle is a placeholder
                    // that Draw replaces with the real frame.
                    _function.DomainEstimate(out double minX, out double maxX, out double minY, out double maxY);
                    _frame = new FrameF(new RectangleF(0.0F, 0.0F, 100.0F, 50.0F), minX, maxX, minY, maxY);
                }

                _colour = Colors.Crimson;
                // A colour stored in the item's metadata under the display colour name overrides
                // crimson.
                if (pear.Meta != null && pear.Meta.Get(StandardNames.Display.Colour, out Color colour))
                    _colour = colour;
            }

            public Height Height => Height.Medium;

            public void Draw(Context context, Font font, Color background, DisplayFrame frame)
            {
                if (_function is null)
                {
                    context.Graphics.DrawCenteredText(frame.Inner.Center, font, background.Contrast(0.8F), "Null function");
                    return;
                }

                // The frame is rebuilt and normalised only when the outer rectangle changes.
                // Otherwise the cached frame is reused across repeated draws.
                if (_frame.Boundary != frame.Outer)
                {
                    _frame = _frame.WithBoundary(frame.Outer).Normalise();
                }

                OrthoGrid grid = OrthoGrid.DefaultTight;
                // The grid uses the same boundary and ranges as the curve, so the axes line up
                // with the plot.
                grid.Setup(_frame.Boundary, (_frame.X.Min, _frame.X.Max), (_frame.Y.Min, _frame.Y.Max));
                grid.Draw(context, GridElements.Axes | GridElements.Lines);

                // The curve is sampled once per pixel of boundary width.
                using (Pen pen = new Pen(_colour, 2.0F))
                    context.Graphics.DrawFunction(pen, _frame, _function, (int)_frame.Boundary.Width);

                // A 20-pixel strip at the top. Its gradient runs from opaque background to
                // transparent, fading the grid and curve into the edge.
                RectangleF fader = new RectangleF(frame.Outer.X, frame.Outer.Y, frame.Outer.Width, 20);
                using (LinearGradientBrush fade = new LinearGradientBrush(background, background.WithA(0.0F), fader.TopLeft, fader.BottomLeft))
                    context.Graphics.FillRectangle(fade, fader);

                // The same fade is applied at the bottom, running upward.
                fader = new RectangleF(frame.Outer.X, frame.Outer.Bottom - 20, frame.Outer.Width, 20);
                using (LinearGradientBrush fade = new LinearGradientBrush(background, background.WithA(0.0F), fader.BottomLeft, fader.TopLeft))
                    context.Graphics.FillRectangle(fade, fader);
            }
        }

        #endregion

        #region serialisation

        public override bool Write(IWriter writer, Name location, Function instance)
        {
            writer.Storable(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out Function instance)
        {
            instance = reader.Storable<Function>(location);
            // A null result from the reader counts as a failed read.
            return instance != null;
        }

        #endregion

        #region test

        public override bool Test(Function instance, out string invalidReason)
        {
            // Only scalar functions are checked, and any other kind of function passes.
            if (instance is ScalarFunction scalar)
            {
                // A scalar function whose A is NaN or infinite is marked invalid.
                if (double.IsNaN(scalar.A))
                {
                    invalidReason = "Function is NaN everywhere.";
                    return false;
                }

                if (double.IsInfinity(scalar.A))
                {
                    invalidReason = "Function is infinite everywhere.";
                    return false;
                }
            }

            invalidReason = null;
            return true;
        }

        #endregion

        #region description

        public override string DescribePrimary(Pear<Function> pear)
        {
            return pear.Item.Notation;
        }

        public override string DescribeSecondary(Pear<Function> pear)
        {
            // The secondary line shows the name of the function's Nomen.
            return pear.Item.Nomen.Name;
        }

        #endregion

        #region text

        public override string Format(Function instance)
        {
            return instance.Notation;
        }

        public override bool Parse(string text, out Function instance, out ParseFailure failure)
        {
            // Success requires both that Interpret chose the function parser and that its result
            // is a Function. Anything else reports the generic failure.
            if (ValueObject.Interpret(text, Parser.Functions, out object obj) == Parser.Functions)
            {
                if (obj is Function function)
                {
                    failure = null;
                    instance = function;
                    return true;
                }
            }

            instance = null;
            failure = ParseFromScratchFailure;
            return false;
        }

        #endregion
    }
}
