/*
 * Indexes toolbars by Id, keeps the first toolbar seen for each Id, and supports lookup and
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarRegister : IEnumerable<LegacyToolbar>
    {
        Dictionary<Guid, LegacyToolbar> Toolbars        { get; } = new Dictionary<Guid, LegacyToolbar>();

        /// <summary>
        /// Returns false for a taken Id rather than replacing the stored toolbar.
        /// </summary>
        public bool TryAdd(LegacyToolbar toolbar)
        {
            if (this.Toolbars.ContainsKey(toolbar.Id))
                return false;
            Toolbars.Add(toolbar.Id, toolbar);
            return true;
        }

        /// <summary>
        /// Fails both for an unknown Id and for a null entry.
        /// </summary>
        public bool TryGet(Guid id, out LegacyToolbar toolbar)
            => Toolbars.TryGetValue(id, out toolbar) && toolbar != null;

        public IEnumerator<LegacyToolbar> GetEnumerator()
            => Toolbars.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
