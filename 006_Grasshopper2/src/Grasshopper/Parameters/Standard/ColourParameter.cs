using System;
using Grasshopper.Interop;
using Grasshopper.Doc;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

using GrasshopperIO;
using Rhino.FileIO;
using Grasshopper.Parameters.Special;
using Grasshopper.Types;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Holds a Grasshopper data stack of colours.
    /// </summary>
    [IoId("00000000-EFC6-46C2-971C-ACE5C149EA14")]
    public class ColourParameter : Parameter<Colour>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourParameter"/> class.
        /// </summary>
        public ColourParameter()
          : base(new Nomen("Colour", "Digital colour. Colours can be expressed in a variety of different models, including, but not limited to, sRGB, HSL, XYZ, and LAB.", "Params", "Data", 2), Access.Tree)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourParameter"/> class.
        /// </summary>
        public ColourParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ColourParameter"/> class.
        /// </summary>
        public ColourParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// This overload calls the base class's version.
        /// </summary>
        public ColourParameter(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// Convert a string into a colour using the colour parser.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <param name="value">Output value.</param>
        /// <returns>True if parsing worked, False if it didn't.</returns>
        protected override bool TryParseTypedValue(string text, out Colour value)
        {
            // Succeeds only when the text is read with the Colours grammar and yields a Colour.
            // Text recognised under any other grammar is rejected even if it parsed.
            var expression = ValueObject.Interpret(text, Parser.Colours, out var genericValue);
            if (expression == Parser.Colours)
            {
                if (genericValue is Colour gooValue)
                {
                    value = gooValue;
                    return true;
                }
            }

            // value is always null when false is returned.
            value = null;
            return false;
        }

        /// <summary>
        /// Gets the icon for this document object.
        /// </summary>
        protected override IIcon IconInternal => StandardIcons.Parameters.Colour();
    }

    /// <summary>
    /// Class used to upgrade GH v1 ColourParameter into a v2 object.
    /// </summary>
    public sealed class ColourParameterUpgrader : IUpgradeGh1Parameter
    {
        /// <summary>
        /// Must match the Grasshopper 1 colour parameter id, or old files no longer map to this
        /// class.
        /// </summary>
        Guid IUpgradeGh1Parameter.Grasshopper1Id => new Guid("203A91C3-287A-43b6-A9C5-EBB96240A650");

        IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param wrapper)
        {
            // Returns a parameter with default name and Tree access.
            return new ColourParameter();
        }
    }
}
