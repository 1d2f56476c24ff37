/*
 * Serves as the shared base for the hyperbolic function components. A subclass supplies a function
 * name plus real and complex versions of its function. This class declares one numeric input and
 * one numeric output, both accepting all exotic numeric kinds. Process classifies the input item
 * with NumberLikeData.Cast: integers, decimals and angles go to the real function, and complex
 * values go to the complex one. Any other kind gets an error that names its type. The function
 * name also feeds the parameter descriptions and the tooltip graph.
 */
using System;
using System.Numerics;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// Implementation for hyperbolic trigonometric functions.
    /// </summary>
    public abstract class HyperbolicTrigComponent : Component, ICustomTooltipPainter
    {
        /// <summary>
        /// The name of the trigonometric function.
        /// </summary>
        protected abstract string FunctionName { get; }

        /// <summary>
        /// Evaluates the function for real numbers.
        /// </summary>
        /// <param name="x">The angle argument.</param>
        /// <returns>The trigonometric ratio at x.</returns>
        protected abstract double Function(double x);

        /// <summary>
        /// Evaluates the function for complex numbers.
        /// </summary>
        /// <param name="x">The angle argument.</param>
        /// <returns>The trigonometric ratio at x.</returns>
        protected abstract Complex Function(Complex x);

        /// <summary>
        /// Subclasses pass only a display name and description; every component built through this
        /// constructor is placed under Maths, Trig.
        /// </summary>
        protected HyperbolicTrigComponent(string name, string info) : base(new Nomen(name, info, "Maths", "Trig", 10))
        { }

        protected HyperbolicTrigComponent(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override void AddInputs(InputAdder inputs)
            => inputs.AddNumeric("Argument", "α", $"Hyperbolic angle input for the {FunctionName} function.").ExoticFilter = NumericFilter.All;

        /// <inheritdoc />
        protected override void AddOutputs(OutputAdder outputs)
            => outputs.AddNumeric("Result", "x", $"Hyperbolic ratio result of ${FunctionName}(α)$.").ExoticFilter = NumericFilter.All;

        /// <inheritdoc />
        protected override void Process(IDataAccess access)
        {
            // With no item available, the method returns before setting any output.
            if (!access.GetItem(0, out object o)) { return; }

            int i = default;
            double r = default;
            Angle a = default;
            Complex c = default;
            BigInteger b = default;

            // Each case reads only the out variable that matches the kind Cast reports.
            switch (NumberLikeData.Cast(o, out i, out r, out a, out c, out b))
            {
                case NumberLikeType.Integer:
                    // The int converts implicitly to double, and C# prefers that conversion over
                    // int to Complex, so the real overload runs; an input of 2 is evaluated at
                    // 2.0.
                    access.SetItem(0, Function(i));
                    break;

                case NumberLikeType.Decimal:
                    access.SetItem(0, Function(r));
                    break;

                case NumberLikeType.Angle:
                    // Angles are passed in radians, so an angle of 180 degrees is evaluated at π ≈
                    // 3.1416.
                    access.SetItem(0, Function(a.Radians));
                    break;

                case NumberLikeType.Complex:
                    access.SetItem(0, Function(c));
                    break;

                // Any kind without its own case ends here with an error and no output.
                default:
                    access.AddError("Invalid data", $"The {FunctionName} function doesn't handle data of type {o.GetType().Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}.");
                    break;
            }
        }

        /// <summary>
        /// The tooltip draws the standard function graph FxBundle creates for FunctionName, for
        /// example "tanh" in the tangent subclass.
        /// </summary>
        System.Action<Grasshopper2.Eto.Drawing.Context, Rectangle> ICustomTooltipPainter.TooltipPainter
            => FxBundle.CreateStandardFunction(FunctionName).Draw;
    }
}
