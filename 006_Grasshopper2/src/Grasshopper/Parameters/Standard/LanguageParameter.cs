/*
 * Provides a tree-access parameter for linguistic cultures. It defines only the default name, the
 * constructors and the icon, and leaves parsing and storage to Parameter<Language>.
 */
using GrasshopperIO;
using Grasshopper.Types.Linguistic;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-6fe4-4a58-bba9-86c460ab3c77")]
    public class LanguageParameter : Parameter<Language>
    {
        public LanguageParameter()
          : base(new Nomen("Language", "Cultural language. A linguistic culture specifier, encoding text sorting rules as well as number, date and currency formatting.", "Params", "Data", 1, Rank.Obscure), Grasshopper.Parameters.Access.Tree)
        {
        }

        public LanguageParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public LanguageParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        /// <summary>
        /// Restores state through the base class alone; no Language-specific fields are read.
        /// </summary>
        public LanguageParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Language();
            }
        }
    }
}
