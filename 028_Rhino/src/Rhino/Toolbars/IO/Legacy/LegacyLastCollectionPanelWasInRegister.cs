/*
 * Maps Ids to dock-bar references, skips null references and repeated Ids, and exposes only the
 * bars those references resolve to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyLastCollectionPanelWasInRegister : IEnumerable<LegacyDockBar>
    {
        Dictionary<Guid, LegacyRefResource<LegacyDockBar>> DockBars { get; } = new Dictionary<Guid, LegacyRefResource<LegacyDockBar>>();

        public bool TryAdd(Guid id, LegacyRefResource<LegacyDockBar> item)
        {
            if (item == null) return false;
            if (DockBars.ContainsKey(id)) return false;

            DockBars.Add(id, item);
            return true;
        }

        /// <summary>
        /// Succeeds only when the Id is present, the reference exists, HasValue is true and the
        /// value is non-null; otherwise bar stays null.
        /// </summary>
        public bool TryGet(Guid id, out LegacyDockBar bar)
        {
            bar = null;
            if (!DockBars.TryGetValue(id, out LegacyRefResource<LegacyDockBar> dockBars)) return false;
            if (dockBars == null || !dockBars.HasValue) return false;
            bar = dockBars.Value;
            return bar != null;
        }

        public IEnumerator<LegacyDockBar> GetEnumerator()
            => DockBars.Values.Select(v => v.Value).OfType<LegacyDockBar>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
