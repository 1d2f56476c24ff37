/*
 * Holds one entry of a legacy toolbar group: its name, a version that defaults to 0.0, a toolbar
 * reference that defaults to None, a sidebar Guid and the shared identity fields.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarGroupItem : ILegacyToolbarElement, ILegacyGuid
    {
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;
        public System.Version Version { get; set; } = new System.Version(0,0);
        public LegacyRefResource<LegacyToolbar> Toolbar { get; set; } = LegacyRefResource<LegacyToolbar>.None;

        public Guid Id { get;  set; }
        public bool Modified { get;  set; }
        public Guid SourceGuid { get;  set; }

        public Guid Sidebar { get; set; }
    }
}
