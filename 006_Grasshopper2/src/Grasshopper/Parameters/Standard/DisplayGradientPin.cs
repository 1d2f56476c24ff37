/*
 * Defines a pin that supplies a display gradient override to compatible objects. It reports a
 * single pin type identifier and turns typed text into a Gradient through the gradient's own
 * parser.
 */
using System;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-3b8b-487e-a24a-2083f73e3386")]
    public sealed class DisplayGradientPin : Pin<Gradient>
    {
        /// <summary>
        /// Computed once for the type; PinTypeId returns it, so every instance reports the same pin
        /// type.
        /// </summary>
        public static readonly Guid Id = IO.GetIdentifier(typeof(DisplayGradientPin));

        public DisplayGradientPin()
            : base(new Nomen("Display Gradient", "A display gradient override for compatible objects.", "Params", "Util", 100, Rank.Obscure))
        {
            // Overrides the user-visible label from the Nomen default to a short tag.
            UserName = "grad";
        }

        public DisplayGradientPin(IReader reader)
            : base(reader)
        { }

        /// <inheritdoc />
        public override Guid PinTypeId => Id;

        /// <inheritdoc />
        protected override bool TryParseTypedValue(string text, out Gradient value)
        {
            // Text that Gradient.TryParse rejects yields false, and the pin value is not accepted.
            return Gradient.TryParse(text, out value);
        }
    }
}
