/*
 * Keeps dock bars keyed by their Id, refuses a second bar whose Id is already present, and yields
 * the stored bars when enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyDockBarRegister : IEnumerable<LegacyDockBar>
    {
        Dictionary<Guid, LegacyDockBar> Menus { get; } = new Dictionary<Guid, LegacyDockBar>();

        /// <summary>
        /// Returns false without replacing anything when the Id exists, so the first bar added for
        /// an Id wins.
        /// </summary>
        public bool TryAdd(LegacyDockBar bar)
        {
            if (Menus.ContainsKey(bar.Id))
                return false;
            Menus.Add(bar.Id, bar);
            return true;
        }

        public IEnumerator<LegacyDockBar> GetEnumerator()
            => Menus.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
