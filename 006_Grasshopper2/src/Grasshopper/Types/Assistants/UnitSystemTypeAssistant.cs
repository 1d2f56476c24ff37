/*
 * Gives the type system a UnitSystem by comparing and formatting it, counting every instance as
 * valid, and parsing text with UnitSystem.TryParse, where a null result means failure.
 */
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types.Assistant;


namespace Grasshopper.Types.Assistants
{
    public sealed class UnitSystemTypeAssistant : TypeAssistant<UnitSystem>
    {
        public UnitSystemTypeAssistant() : base("Unit System") { }
        public override bool Same(UnitSystem a, UnitSystem b) => a.Equals(b);
        public override int Sort(UnitSystem a, UnitSystem b) => a.CompareTo(b);
        public override Prose.Text Text(UnitSystem instance) => Prose.Text.Create($"units:", instance.ToString());
        public override UnitSystem Copy(UnitSystem instance) => instance;
        public override bool Test(UnitSystem instance, out string invalidReason)
        {
            invalidReason = default;
            return true;
        }
        public override string DescribePrimary(Pear<UnitSystem> pear) => Format(pear.Item);
        public override string Format(UnitSystem instance) => instance.ToString(_formatMid);
        public override bool Parse(string text, out UnitSystem instance, out ParseFailure failure)
        {
            instance = UnitSystem.TryParse(text);
            // A null parse result gives the standard from-scratch failure; a parsed unit system
            // gives no failure.
            failure = instance is null ? ParseFromScratchFailure : null;
            return instance is not null;
        }
    }
}
