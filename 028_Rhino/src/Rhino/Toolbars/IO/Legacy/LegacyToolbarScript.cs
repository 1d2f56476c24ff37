/*
 * Holds only a Guid identifier for a legacy script, which is empty by default.
 */
using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarScript
    {
        public Guid Id { get; set; } = Guid.Empty;
    }
}
