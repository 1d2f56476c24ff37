using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Types.Colour
{
    /// <summary>
    /// Represents a colour-valued function.
    /// </summary>
    public abstract partial class Gradient : IStorable
    {
        /// <summary>
        /// All gradients are defined over a closed interval of real numbers.
        /// </summary>
        public abstract (double lower, double upper) IntrinsicDomain { get; }

        /// <summary>
        /// Creates a copy of this gradient with a different mapping.
        /// </summary>
        /// <param name="newMapping">New mapping.</param>
        public abstract Gradient Remap(GradientMapping newMapping);

        /// <summary>
        /// Evaluates the gradient at an already mapped parameter.
        /// </summary>
        /// <param name="gradientParameter">Mapped parameter.</param>
        protected abstract Colour ColourAtInternal(double gradientParameter);

        /// <summary>
        /// Creates a new gradient which inverts colour values at each parameter.
        /// </summary>
        public static Gradient operator -(Gradient a)
        {
            // Negation is computed as white minus the gradient, per channel.
            return new OperatorGradient(new ConstantGradient(Colour.FromRgb(1, 1, 1)), a, Arithmetic.Operation.Sub);
        }

        /// <summary>
        /// Creates a new gradient which sums colour values at each parameter.
        /// </summary>
        /// <param name="a">First gradient.</param>
        /// <param name="b">Second gradient.</param>
        public static Gradient operator +(Gradient a, Gradient b)
        {
            return new OperatorGradient(a, b, Arithmetic.Operation.Add);
        }

        /// <summary>
        /// Creates a new gradient which subtracts colour values at each parameter.
        /// </summary>
        /// <param name="a">First gradient.</param>
        /// <param name="b">Second gradient.</param>
        public static Gradient operator -(Gradient a, Gradient b)
        {
            return new OperatorGradient(a, b, Arithmetic.Operation.Sub);
        }

        /// <summary>
        /// Creates a new gradient which multiplies colour values at each parameter.
        /// </summary>
        /// <param name="a">First gradient.</param>
        /// <param name="b">Second gradient.</param>
        public static Gradient operator *(Gradient a, Gradient b)
        {
            return new OperatorGradient(a, b, Arithmetic.Operation.Mul);
        }

        /// <summary>
        /// Creates a new gradient which divides colour values at each parameter.
        /// </summary>
        /// <param name="a">First gradient.</param>
        /// <param name="b">Second gradient.</param>
        public static Gradient operator /(Gradient a, Gradient b)
        {
            return new OperatorGradient(a, b, Arithmetic.Operation.Div);
        }

        /// <summary>
        /// Creates a new gradient which adds a constant to colour values at each parameter.
        /// </summary>
        /// <param name="a">Gradient to add the constant to.</param>
        /// <param name="b">Constant to add.</param>
        public static Gradient operator +(Gradient a, double b)
        {
            // A number b becomes a constant grey (b, b, b), so the operation applies the same
            // amount to each of the three channels.
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(b, b, b));
            return new OperatorGradient(a, f, Arithmetic.Operation.Add);
        }

        /// <summary>
        /// Creates a new gradient which subtracts a constant from colour values at each parameter.
        /// </summary>
        /// <param name="a">Gradient to subtract from.</param>
        /// <param name="b">Constant to subtract.</param>
        public static Gradient operator -(Gradient a, double b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(b, b, b));
            return new OperatorGradient(a, f, Arithmetic.Operation.Sub);
        }

        /// <summary>
        /// Creates a new gradient which multiplies colour values at each parameter by a constant.
        /// </summary>
        /// <param name="a">Gradient to multiply.</param>
        /// <param name="b">Constant to multiply by.</param>
        public static Gradient operator *(Gradient a, double b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(b, b, b));
            return new OperatorGradient(a, f, Arithmetic.Operation.Mul);
        }

        /// <summary>
        /// Creates a new gradient which divides colour values at each parameter by a constant.
        /// </summary>
        /// <param name="a">Gradient to divide.</param>
        /// <param name="b">Constant to divide by.</param>
        public static Gradient operator /(Gradient a, double b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(b, b, b));
            return new OperatorGradient(a, f, Arithmetic.Operation.Div);
        }

        /// <summary>
        /// Creates a new gradient which adds a constant to colour values at each parameter.
        /// </summary>
        /// <param name="a">Constant to add.</param>
        /// <param name="b">Gradient to add the constant to.</param>
        public static Gradient operator +(double a, Gradient b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(a, a, a));
            return new OperatorGradient(f, b, Arithmetic.Operation.Add);
        }

        /// <summary>
        /// Creates a new gradient which subtracts colour values at each parameter from a constant.
        /// </summary>
        /// <param name="a">Constant to subtract the gradient from.</param>
        /// <param name="b">Gradient to subtract.</param>
        public static Gradient operator -(double a, Gradient b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(a, a, a));
            return new OperatorGradient(f, b, Arithmetic.Operation.Sub);
        }

        /// <summary>
        /// Creates a new gradient which multiplies colour values at each parameter by a constant.
        /// </summary>
        /// <param name="a">Constant to multiply.</param>
        /// <param name="b">Gradient to multiply.</param>
        public static Gradient operator *(double a, Gradient b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(a, a, a));
            return new OperatorGradient(f, b, Arithmetic.Operation.Mul);
        }

        /// <summary>
        /// Creates a new gradient which divides a constant by colour values at each parameter.
        /// </summary>
        /// <param name="a">Constant to divide.</param>
        /// <param name="b">Gradient to divide by.</param>
        public static Gradient operator /(double a, Gradient b)
        {
            ConstantGradient f = new ConstantGradient(Colour.FromRgb(a, a, a));
            return new OperatorGradient(f, b, Arithmetic.Operation.Div);
        }

        /// <summary>
        /// Create a black-to-colour-to-white gradient from a single colour.
        /// </summary>
        /// <param name="colour">Colour to create a function from.</param>
        public static Gradient FromColour(Colour colour)
        {
            // Convert special spaces.
            if (colour.Space == Space.Cmyk || colour.Space == Space.Icon)
            {
                colour = colour.WithSpace(Space.RgbLinear);
            }

            // The colour's grip sits at its perceived luminance, so darker colours lie nearer the
            // black end. Clipping to 0.01..0.99 keeps it from sitting on top of the black or white
            // grip.
            float readability = Grasshopper2.Extensions.ColourExtensionMethods.GetLuminance(colour.ToEto(), LuminanceMetric.YCbCrPerceived).Clip(0.01f, 0.99f);
            // A GripGradient is constructed directly with no mapping argument here, unlike the
            // other constructors shown.
            GripGradient g = new GripGradient(Progression.Smooth, (Space3)colour.Space, new GradientGrip[]
            {
                new GradientGrip(0.0, global::Eto.Drawing.Colors.Black),
                new GradientGrip(readability, colour),
                new GradientGrip(1.0, global::Eto.Drawing.Colors.White),
            });
            return g;
        }

        public static Gradient FromSolidColour(Colour colour)
        {
            // Convert special spaces.
            if (colour.Space == Space.Cmyk || colour.Space == Space.Icon)
            {
                colour = colour.WithSpace(Space.RgbLinear);
            }

            // With only one grip, the gradient has the same colour at every parameter.
            GripGradient g = new GripGradient(Progression.Linear, (Space3)colour.Space, new[]
            {
                new GradientGrip(0.0, colour)
            });
            return g;
        }

        #region template class definitions

        protected Gradient(GradientMapping mapping)
        {
            Mapping = mapping;
        }

        #endregion

        #region IStorable

        public virtual void Store(IWriter writer)
        {
            writer.Storable("Mapping", Mapping);
        }

        protected Gradient(IReader reader)
        {
            // The mapping is read before subclass data, matching the order Store writes it.
            Mapping = reader.Storable<GradientMapping>("Mapping");
        }

        #endregion IStorable

        #region parsing factory methods

        public static Result<Gradient> TryParse(string text)
        {
            return Interpret.Gradient(Fragments.Create(text, Fragmentation.Default));
        }

        #endregion parsing factory methods

        /// <summary>
        /// Gets the world domain of this gradient's mapping.
        /// </summary>
        public (double lower, double upper) ApparentDomain
        {
            get { return (Mapping.WorldLower, Mapping.WorldUpper); }
        }

        /// <summary>
        /// Gets the mapping between world values and gradient parameters.
        /// </summary>
        public GradientMapping Mapping { get; }

        /// <summary>
        /// Creates a copy of this gradient with different automatic limit settings.
        /// </summary>
        /// <param name="autoLower">True for an automatic lower limit.</param>
        /// <param name="autoUpper">True for an automatic upper limit.</param>
        public Gradient WithAutomaticLimits(bool autoLower = true, bool autoUpper = true)
        {
            // When the settings are already what is asked for, the same instance is returned, not
            // a copy.
            if (Mapping.AutoLower == autoLower && Mapping.AutoUpper == autoUpper)
            {
                return this;
            }

            return Remap(Mapping.WithAutomaticLimits(autoLower, autoUpper));
        }

        /// <summary>
        /// Creates a copy of this gradient which maps the current domain onto new world limits.
        /// </summary>
        /// <param name="t0">New lower world limit.</param>
        /// <param name="t1">New upper world limit.</param>
        public Gradient Remap(double t0, double t1)
        {
            (double lower, double upper) = (Mapping.GradientLower, Mapping.GradientUpper);
            // The current gradient limits become the gradient side of the new mapping, and t0..t1
            // becomes the world side. The auto flags are kept.
            GradientMapping mapping = new GradientMapping(lower, upper, t0, t1, Mapping.AutoLower, Mapping.AutoUpper);
            return Remap(mapping);
        }

        /// <summary>
        /// Updates the automatic limits of this gradient, if any.
        /// </summary>
        /// <param name="lower">New lower limit, used if the lower limit is automatic.</param>
        /// <param name="upper">New upper limit, used if the upper limit is automatic.</param>
        public Gradient RemapAutomatic(double lower, double upper)
        {
            // Gradients with fixed limits ignore incoming statistics and return themselves.
            if (!Mapping.HasAutomaticBounds)
            {
                return this;
            }

            // Only the automatic side takes the new value. A manual side keeps its current world
            // limit.
            double w0 = Mapping.AutoLower ? lower : Mapping.WorldLower;
            double w1 = Mapping.AutoUpper ? upper : Mapping.WorldUpper;

            // Non-finite statistics, such as those from an empty set, leave the gradient unchanged
            // instead of producing a degenerate mapping.
            if (double.IsNaN(w0) || double.IsInfinity(w0) || double.IsNaN(w1) || double.IsInfinity(w1))
            {
                return this;
            }

            // The same instance is returned when nothing would change, so callers can compare by
            // reference.
            if (w0 == Mapping.WorldLower && w1 == Mapping.WorldUpper)
            {
                return this;
            }

            return Remap(new GradientMapping(Mapping.GradientLower, Mapping.GradientUpper, w0, w1, Mapping.AutoLower, Mapping.AutoUpper));
        }

        /// <summary>
        /// Gets the interaction object for editing this gradient, if any.
        /// </summary>
        public virtual GripGradientInteraction Interaction
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the colour at the given parameter.
        /// </summary>
        /// <param name="parameter">Parameter to evaluate.</param>
        /// <param name="colour">Colour at the parameter, or null if undefined.</param>
        /// <returns>True if a colour was found.</returns>
        public bool ColourAt(double parameter, out Colour colour)
        {
            if (double.IsNaN(parameter))
            {
                colour = null;
                return false;
            }

            // World parameters are mapped to gradient parameters before evaluation. The result is
            // null where the gradient is undefined.
            colour = ColourAtInternal(Mapping.Map(parameter));
            return !(colour is null);
        }

        /// <summary>
        /// Tests whether this gradient yields a single colour over its apparent domain.
        /// </summary>
        /// <param name="colour">The constant colour, if any.</param>
        public bool IsConstant(out Colour colour)
        {
            (double lower, double upper) = ApparentDomain;
            if (lower >= upper)
            {
                ColourAt(lower.Prev(64), out colour);
                ColourAt(lower.Next(64), out Colour other);
                return !(colour is null) && colour.Equals(other);
            }

            colour = null;
            return false;
        }
    }
}
