/*
 * Keeps toolbar scripts keyed by Id, refuses a repeated Id, and provides lookup and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyScriptRegister : IEnumerable<LegacyToolbarScript>
    {
        Dictionary<Guid, LegacyToolbarScript> Macros { get; } = new Dictionary<Guid, LegacyToolbarScript>();

        /// <summary>
        /// The first script stored for an Id stays, and later ones get false.
        /// </summary>
        public bool TryAdd(LegacyToolbarScript macro)
        {
            if (Macros.ContainsKey(macro.Id))
                return false;
            Macros.Add(macro.Id, macro);
            return true;
        }

        /// <summary>
        /// True only when a non-null script is stored under the Id.
        /// </summary>
        public bool TryGet(Guid id, out LegacyToolbarScript macro)
            => Macros.TryGetValue(id, out macro) && macro != null;

        public IEnumerator<LegacyToolbarScript> GetEnumerator()
            => Macros.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
