/*
 * A gradient that returns one fixed Colour at every parameter over the 0 to 1 domain. The colour
 * is stored under the name "Colour", and null is rejected at construction.
 */
using System;
using GrasshopperIO;

namespace Grasshopper.Types.Colour
{
    [IoId("00000000-4645-4fdd-bb1e-7e202b237779")]
    sealed class ConstantGradient : Gradient
    {
        public ConstantGradient(Colour colour) => Colour = colour ?? throw new ArgumentNullException(nameof(colour));
        public ConstantGradient(IReader reader) => Colour = reader.Storable<Colour>((Name) "Colour");
        public override void Store(IWriter writer)
        {
            writer.Storable((Name) "Colour", Colour);
        }
        public Colour Colour { get; }
        public override (double S, double T) Domain => (0.0, 1.0);
        public override bool ColourAt(double parameter, out Colour colour)
        {
            colour = Colour;
            return true;
        }
        /// <summary>
        /// Remapping cannot change a colour that ignores the parameter, so the same instance is
        /// returned.
        /// </summary>
        public override Gradient Remap(double s0, double s1, double t0, double t1) => this;
    }
}
