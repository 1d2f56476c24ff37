/*
 * Keeps menus keyed by Id, and the first menu added for an Id is the one kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyMenuRegister : IEnumerable<LegacyMenu>
    {
        Dictionary<Guid, LegacyMenu> Menus { get; } = new Dictionary<Guid, LegacyMenu>();

        /// <summary>
        /// Returns false for a repeated Id without touching the stored menu.
        /// </summary>
        public bool TryAdd(LegacyMenu menu)
        {
            if (Menus.ContainsKey(menu.Id))
                return false;
            Menus.Add(menu.Id, menu);
            return true;
        }

        public IEnumerator<LegacyMenu> GetEnumerator()
            => Menus.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
