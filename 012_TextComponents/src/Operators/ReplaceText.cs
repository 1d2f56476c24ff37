/*
 * Grasshopper component that replaces every occurrence of a list of search texts in one text with
 * a list of replacements, using the culture chosen through an optional language pin, and reports
 * how many replacements were made.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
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
    [IoId("00000000-5438-4a55-a925-649641fe3bd2")]
    [Author("ObleDor")]
    public sealed class ReplaceText : Component, IPinCushion
    {
        public ReplaceText() :
          base(new Nomen("Replace Text", "Replace occurrences of one character sequence with another within a text.", "Text", "Operators", 3, Rank.Normal)) { }
        public ReplaceText(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to modify.", Access.Item, Requirement.MustExist).Set("ABCDEFG");
            inputs.AddText("Find", "Fn", "One or more character sequences to replace.", Access.Twig, Requirement.MustExist).Set("A", "D", "E", "F");
            inputs.AddText("Replace", "Rp", "One or more replacement texts.", Access.Twig, Requirement.MustExist).Set("[a]", "_");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Result", "Rs", "Text with replacements.", Access.Item);
            outputs.AddInteger("Count", "Rn", "Number of performed replacements.", Access.Item);
        }

        /// <summary>
        /// Offering the culture pin lets a user attach a language, which GetLanguage reads during
        /// Process.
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
            access.GetItem(0, out string result);
            access.GetTwig(1, out Twig<string> fs);
            access.GetTwig(2, out Twig<string> rs);
            Language language = default;
            access.GetLanguage(out language);

            // Null or empty text is written back as is, and the count output is left unset.
            if (string.IsNullOrEmpty(result))
            {
                access.SetItem(0, result);
                return;
            }

            //A twig of null/empty strings gets treated as 1 item, not many.
            //replace pairs with an empty string
            if (rs is null || rs.LeafCount == 0)
            {
                rs = Garden.TwigFromOneValue<string>(string.Empty);
            }

            rs = rs.Apply(s => s, () => string.Empty, access.Solution.Token);

            // Null entries are dropped from both lists; how finds pair with replacements when the
            // counts differ, as in the defaults of four finds and two replacements, is left to
            // this Replace overload, which also returns the count.
            result = result.Replace(fs.NonNullItems.ToArray(), rs.NonNullItems.ToArray(), language.Info(), out int replacementCount);

            access.SetItem(0, result);
            access.SetItem(1, replacementCount);
        }
    }
}
