/*
 * Collects menus keyed by Id, one at a time or from a list, and never replaces a menu whose Id is
 * already held.
 */
using System.Collections.Generic;
using System.Collections;
using System;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyExtendedMenuRegister : IEnumerable<LegacyMenu>
    {
        Dictionary<Guid, LegacyMenu> ExtendedMenus { get; } = new Dictionary<Guid, LegacyMenu>();

        /// <summary>
        /// A repeated Id returns false, and the stored menu stays.
        /// </summary>
        public bool TryAdd(LegacyMenu extendedMenu)
        {
            if (ExtendedMenus.ContainsKey(extendedMenu.Id)) return false;
            ExtendedMenus.Add(extendedMenu.Id, extendedMenu);
            return true;
        }

        /// <summary>
        /// Skips null menus and repeated Ids but keeps going, so [A, null, A] stores A once and
        /// returns false, while an empty list returns true.
        /// </summary>
        public bool TryAdd(List<LegacyMenu> extendedMenus)
        {
            bool result = true;
            foreach (LegacyMenu menu in extendedMenus)
            {
                if (menu == null || ExtendedMenus.ContainsKey(menu.Id))
                {
                    result = false;
                    continue;
                }

                ExtendedMenus.Add(menu.Id, menu);
            }
            return result;
        }

        public IEnumerator<LegacyMenu> GetEnumerator()
            => ExtendedMenus.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
