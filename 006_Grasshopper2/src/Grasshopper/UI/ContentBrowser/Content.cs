/*
 * Immutable browser item pairing a required name description and icon with an optional
 * caller-defined tag; a null name or icon throws.
 */
using System;
using Grasshopper.Documentation;
using Grasshopper.UI.Icon;

namespace Grasshopper.UI.ContentBrowser
{
    public sealed class Content
    {
        public Content(Nomen nomen, IIcon icon, Object? tag = default)
        {
            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            Icon = icon ?? throw new ArgumentNullException(nameof(icon));
            Tag = tag;
        }

        public Nomen Nomen { get; }
        public IIcon Icon { get; }
        public Object? Tag { get; }
    }
}
