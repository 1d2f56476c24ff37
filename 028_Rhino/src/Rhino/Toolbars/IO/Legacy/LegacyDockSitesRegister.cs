/*
 * Keeps at most one dock site per location, keyed by the site's Location, and enumerates the
 * stored sites.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyDockSitesRegister : IEnumerable<LegacyDockSite>
    {
        Dictionary<LegacyDockSiteLocation, LegacyDockSite> Sites { get; } = new Dictionary<LegacyDockSiteLocation, LegacyDockSite>();

        /// <summary>
        /// A second site for a location that is already taken is rejected with false, and the
        /// earlier site stays.
        /// </summary>
        public bool TryAdd(LegacyDockSite dockSite)
        {
            if (Sites.ContainsKey(dockSite.Location)) return false;
            Sites.Add(dockSite.Location, dockSite);
            return true;
        }

        public IEnumerator<LegacyDockSite> GetEnumerator()
            => Sites.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
