/*
 * Grasshopper component that converts one text to upper case with the casing rules of the language
 * from its optional culture pin.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TextComponents.Operators
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-671f-4466-bc37-4a67db506e93")]
    [Author("ObleDor")]
    public sealed class Uppercase : Component, IPinCushion
    {
        public Uppercase() :
          base(new Nomen("Upper Case", "Convert all characters in a text block to their uppercase equivalents.", "Text", "Operators", 1, Rank.Normal)) { }
        public Uppercase(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to uppercase.", Access.Item, Requirement.MustExist).Set("AbCdEf");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Text", "TX", "Upper case version of the input text.", Access.Item);
        }

        /// <summary>
        /// Listing the culture pin lets a user attach a language to the component; GetLanguage then
        /// reads it in Process.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return LinguisticCulturePin.Id;
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string text);
            Language language = default;
            access.GetLanguage(out language);

            // Casing goes through the language rather than the string itself, so the same text can
            // be upper-cased differently under different cultures.
            access.SetItem(0, language.StringUppercase(text));
        }
    }
}
