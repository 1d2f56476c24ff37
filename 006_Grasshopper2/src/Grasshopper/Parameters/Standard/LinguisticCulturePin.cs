/*
 * Provides a pin that carries a Language value. When created new it is named "lang" and defaults
 * to the invariant culture; the reader constructor skips those defaults and relies on what the
 * base class restores.
 */
using System;
using GrasshopperIO;
using Grasshopper.Types;
using Grasshopper.Types.Linguistic;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-a978-496b-b337-79cd7723c1cf")]
    public sealed class LinguisticCulturePin : Pin<Language>
    {
        /// <summary>
        /// Computed once from the type, so PinTypeId returns the same identifier for every
        /// instance.
        /// </summary>
        public static readonly Guid Id = IO.GetIdentifier(typeof(LinguisticCulturePin));

        public LinguisticCulturePin()
          : base(new Nomen("Linguistic Culture", "A linguistic culture override for compatible components.", "Params", "Util", 100, Rank.Obscure))
        {
            UserName = "lang";
            Set(Language.Invariant);
        }

        public LinguisticCulturePin(IReader reader)
          : base(reader)
        {
        }

        public override Guid PinTypeId
        {
            get
            {
                return Id;
            }
        }

        /// <summary>
        /// Any conversion whose merit is other than Zilch counts as success, and the error text is
        /// discarded.
        /// </summary>
        protected override bool TryParseTypedValue(string text, out Language value)
        {
            string error;
            return ConversionMethods.LanguageConversions.Convert(text, out value, out error) != Conversion.Merit.Zilch;
        }
    }
}
