/*
 * Supplies generic handling for UnitSystem values. Equality and ordering are delegated to the
 * type, text and display use its ToString, and parsing relies on UnitSystem.TryParse. Every value
 * passes Test, and Copy returns the value unchanged.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Parsing;
using UnitSystem = Grasshopper2.Parameters.Standard.UnitSystem;

namespace Grasshopper2.Types.Assistants
{
    /// <summary>
    /// A Grasshopper type assistant for handling UnitSystem type data.
    /// </summary>
    public sealed class UnitSystemTypeAssistant : TypeAssistant<UnitSystem>
    {
        /// <summary>
        /// Public constructor.
        /// The type assistant will take the noun 'unit system' as parameter.
        /// </summary>
        public UnitSystemTypeAssistant()
            : base("unit system")
        { }

        public override bool Same(UnitSystem a, UnitSystem b) => a.Equals(b);
        
        public override int Sort(UnitSystem a, UnitSystem b) => a.CompareTo(b);

        public override Prose.Text Text(UnitSystem instance)
        {
            return Prose.Text.Create("units:", instance.ToString());
        }

        public override UnitSystem Copy(UnitSystem instance) => instance;

        /// <summary>
        /// Every unit system is accepted, with a null reason.
        /// </summary>
        public override bool Test(UnitSystem instance, out string invalidReason)
        {
            invalidReason = null;
            return true;
        }

        public override string DescribePrimary(Pear<UnitSystem> pear) => Format(pear.Item);
        
        public override string Format(UnitSystem instance) => instance.ToString(FormatMax);

        /// <summary>
        /// Only the text is parsed; the constructor name and the existing pear are ignored.
        /// </summary>
        public override Result<UnitSystem> Parse(string constructor, string text, Pear<UnitSystem> existing) => UnitSystem.TryParse(text);
    }
}
