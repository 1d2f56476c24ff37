/*
 * Grasshopper component that splits a text into leading whitespace, a core running from the first
 * to the last non-whitespace char, and trailing whitespace, then drops each part as the three
 * switches ask and reports how many chars were removed.
 */
using System;
using System.Text;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TextComponents.Operators
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-c2ad-4e51-a480-ce0960ed2e80")]
    [Author("ObleDor")]
    public sealed class RemoveWhitespace : Component
    {
        public RemoveWhitespace() :
          base(new Nomen("Remove Whitespace", "Remove whitespace from a text.", "Text", "Operators", 5, (Rank)10)) { }
        public RemoveWhitespace(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text whose whitespace to remove.", Access.Item, Requirement.MustExist).Set("Text containing whitespace such as tabs\tand" + Environment.NewLine + "line breaks. ");
            inputs.AddBoolean("Start", "St", "Remove all whitespace from the start of the text.", Access.Item, Requirement.MustExist).Set(true);
            inputs.AddBoolean("Middle", "Md", "Remove all whitespace from within the text.", Access.Item, Requirement.MustExist).Set(false);
            inputs.AddBoolean("End", "En", "Remove all whitespace from the end of the text.", Access.Item, Requirement.MustExist).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Text", "Tx", "Cleaned text.", Access.Item);
            outputs.AddInteger("Count", "Cn", "Number of whitespace characters removed.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            string text; access.GetItem(0, out text);
            bool rws; access.GetItem(1, out rws);
            bool rwm; access.GetItem(2, out rwm);
            bool rwe; access.GetItem(3, out rwe);

            // With every switch off the text passes through unchanged and the count is 0.
            if (!rws && !rwm && !rwe)
            {
                access.SetItem(0, text);
                access.SetItem(1, 0);
                return;
            }

            // s ends at the first non-whitespace index, or at text.Length when the text is all
            // whitespace.
            int s = 0;
            for (; s < text.Length; s++)
                if (!char.IsWhiteSpace(text, s))
                    break;

            string a = string.Empty;
            if (!rws)
                a = text.Substring(0, s);

            // e stops at the last non-whitespace index but never goes below s; for an
            // all-whitespace text it stays at Length - 1, so the whole text counts as leading
            // whitespace and the core and trailing parts are empty.
            int e = text.Length - 1;
            for (; e >= s; e--)
                if (!char.IsWhiteSpace(text, e))
                    break;

            string b = string.Empty;
            if (!rwe)
                b = text.Substring(e + 1);

            string c;
            if (rwm)
            {
                var builder = new StringBuilder();
                for (int i = s; i <= e; i++)
                    if (!char.IsWhiteSpace(text, i))
                        builder.Append(text[i]);
                c = builder.ToString();
            }
            else
                c = text.Substring(s, e - s + 1);

            string result = a + c + b;
            access.SetItem(0, result);
            // The count is the length difference: "  a b  " with Start and End on and Middle off
            // gives s = 2, e = 4, result "a b" and count 4.
            access.SetItem(1, text.Length - result.Length);
        }
    }
}
