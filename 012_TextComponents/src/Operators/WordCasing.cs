/*
 * Grasshopper component that derives four casings of one text, lower, upper, word and sentence,
 * all with the language read from its optional culture pin. Lower and upper go through the
 * language directly, while word and sentence casing go to Prose with the language's culture info.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Linguistic;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TextComponents.Operators
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-dd14-4b05-a350-150fbbb3c870")]
    [Author("ObleDor")]
    public sealed class WordCasing : Component, IPinCushion
    {
        public WordCasing() :
          base(new Nomen("Word Casing", "Apply both word and sentence casing to a text.", "Text", "Operators", 2, Rank.Normal)) { }
        public WordCasing(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to case.", Access.Item, Requirement.MustExist).Set("first part. second part.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Lower Case", "Lc", "Lower case version of the input text.", Access.Item);
            outputs.AddText("Uppper Case", "Uc", "Upper case version of the input text.", Access.Item);
            outputs.AddText("Word Case", "Wc", "Word case version of the input text.", Access.Item);
            outputs.AddText("Sentence Case", "Sc", "Sentence case version of the input text.", Access.Item);
        }

        /// <summary>
        /// The culture pin is the source of the language that GetLanguage reads in Process.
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

            // Each output is computed from the original input, not from an earlier output, so the
            // four results do not depend on one another.
            access.SetItem(0, language.StringLowercase(text));
            access.SetItem(1, language.StringUppercase(text));
            access.SetItem(2, Prose.ToWordCase(text, language.Info()));
            access.SetItem(3, Prose.ToSentenceCase(text, language.Info()));
        }
    }
}
