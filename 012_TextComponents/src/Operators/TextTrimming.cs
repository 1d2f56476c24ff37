using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace TextComponents.Operators
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-4290-4d27-b4ec-bf5dec951d0c")]
    [Author("ObleDor")]
    public sealed class TextTrimming : Component
    {
        /// <summary>
        /// Registers the component under Text &gt; Operators.
        /// </summary>
        public TextTrimming() :
          base(new Nomen("Text Trimming", "Trim a text to a maximum length", "Text", "Operators", 3, Rank.Normal)) { }
        public TextTrimming(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to trim.", Access.Item, Requirement.MustExist).Set("Apricot, banana, lemon.");
            // The slider offers 0 to 200 with a default of 10, but the limit is clamped in
            // Process.
            inputs.AddInteger("Limit", "Lm", "Maximum allowed character count.", new UiInteger(10, 0, 200), Access.Item, Requirement.MustExist);
            inputs.AddEnum("Method", "Mt", "Trimming method.", TrimmingMethod.TrimEnd, Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddText("Text", "Tx", "Trimmed text.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string text);
            access.GetItem(1, out int limit);
            access.GetItem(2, out TrimmingMethod method);
            // A limit below 1 is brought into 1..int.MaxValue and reported, so a zero from the
            // slider never reaches Trim.
            access.RectifyDomain(ref limit, (1, int.MaxValue), "limit");

            // The trimming method decides where the text is cut, for example at the end when it is
            // TrimEnd.
            access.SetItem(0, text.Trim(limit, method));
        }
    }
}
