/*
 * Describes a Guid-identified dockable legacy item with a localised name, a reference to its
 * content and free-form string tags.
 */
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal interface ILegacyDockable : ILegacyGuid
    {
        LegacyLocaleText Name { get; set; }
        LegacyRefResource<ILegacyGuid> Item { get; set; }
        Dictionary<string, string> Tags { get; }
    }
}
