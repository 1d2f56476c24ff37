/*
 * Grasshopper component that walks a text one char at a time and fills three parallel arrays: the
 * char as a string, its numeric value and a category name. The same index in each output twig
 * refers to the same char, and the category comes from a chain of char tests where the first one
 * that matches wins.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Analysis
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-bf52-4724-88de-9da0c25e1bc8")]
    [Author("ObleDor")]
    public sealed class DissectText : Component
    {
        public DissectText() :
          base(new Nomen("Dissect Text", "Extract the individual characters that make up a text.", "Text", "Analysis", 2, (Rank)10)) { }
        public DissectText(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to dissect.", Access.Item, Requirement.MustExist).Set("Abc + 123 & (αβɣ)");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Characters", "Ch", "Individual characters.", Access.Twig);
            outputs.AddInteger("Unicode", "Uc", "Unicode code points for each character.", Access.Twig);
            outputs.AddText("Category", "Ct", "Character category.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string text);
            // All three arrays are sized to text.Length up front, so an empty text yields three
            // empty twigs rather than no output.
            var cs = new string[text.Length];
            var cats = new string[text.Length];
            var codes = new int[text.Length];
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    // The value is the UTF-16 code unit, not a full code point: 'α' gives 945,
                    // while a char outside the Basic Multilingual Plane arrives as two entries, a
                    // high and a low surrogate.
                    codes[i] = c;
                    cs[i] = c.ToString();
                    // Order matters: whitespace is tested before control and separator, so a tab
                    // or a space is reported as whitespace, and digit is tested before number, so
                    // '5' is a digit while '¾' falls through to number.
                    if (char.IsWhiteSpace(c))
                    {
                        cats[i] = "whitespace";
                    }
                    else if (char.IsLetter(c))
                    {
                        if (char.IsLower(c))
                        {
                            cats[i] = "letter (lower)";
                        }
                        else if (char.IsUpper(c))
                        {
                            cats[i] = "letter (upper)";
                        }
                        else
                        {
                            // Letters with no case, such as many ideographs, land here.
                            cats[i] = "letter";
                        }
                    }
                    else if (char.IsDigit(c))
                    {
                        cats[i] = "digit";
                    }
                    else if (char.IsNumber(c))
                    {
                        cats[i] = "number";
                    }
                    else if (char.IsPunctuation(c))
                    {
                        cats[i] = "punctuation";
                    }
                    else if (char.IsSymbol(c))
                    {
                        cats[i] = "symbol";
                    }
                    else if (char.IsControl(c))
                    {
                        cats[i] = "control";
                    }
                    else if (char.IsSeparator(c))
                    {
                        cats[i] = "separator";
                    }
                    else if (char.IsSurrogate(c))
                    {
                        if (char.IsLowSurrogate(c))
                        {
                            cats[i] = "surrogate (low)";
                        }
                        else if (char.IsHighSurrogate(c))
                        {
                            cats[i] = "surrogate (high)";
                        }
                        else
                        {
                            cats[i] = "surrogate";
                        }
                    }
                    else
                    {
                        // Anything none of the tests match, for example a combining mark or a
                        // format char, is labelled unknown.
                        cats[i] = "unknown";
                    }
                }
            }

            // The three twigs are written in the same order as the outputs were added.
            access.SetTwig(0, cs);
            access.SetTwig(1, codes);
            access.SetTwig(2, cats);
        }
    }
}
