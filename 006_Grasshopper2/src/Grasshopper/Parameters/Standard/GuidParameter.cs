/*
 * Provides a tree-access parameter for 128-bit identifiers. It supplies only the default name, the
 * constructors and the icon, and leaves parsing, preview and storage to Parameter<Guid>.
 */
using System;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-8f28-4085-b1c0-9458f0b7f6de")]
    public class GuidParameter : Parameter<Guid>
    {
        public GuidParameter()
          : base(new Nomen("Identifier", "Unique Identifier. A 128-bit ID code typically used to identify elements in unordered collections such as objects in the Rhino document.", "Params", "Data", 1, Rank.Obscure), Grasshopper.Parameters.Access.Tree)
        {
        }

        public GuidParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public GuidParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Restores everything through the base class; no Guid-specific fields are read.
        /// </summary>
        public GuidParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Guid();
            }
        }
    }
}
