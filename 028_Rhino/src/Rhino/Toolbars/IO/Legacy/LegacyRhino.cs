/*
 * Holds a map from plug-in Guids to values of any type.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyRhino
    {
        public Dictionary<Guid, object> PlugIns { get; } = new Dictionary<Guid, object>();
    }
}
