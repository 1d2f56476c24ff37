/*
 * Holds toolbar macros keyed by Id, rejects null macros and repeated Ids, and allows lookup and
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyMacroRegister : IEnumerable<LegacyToolbarMacro>
    {
        Dictionary<Guid, LegacyToolbarMacro> Macros { get; } = new Dictionary<Guid, LegacyToolbarMacro>();

        /// <summary>
        /// Null is checked before Id is read.
        /// </summary>
        public bool TryAdd(LegacyToolbarMacro macro)
        {
            if (macro == null) return false;
            if (Macros.ContainsKey(macro.Id))
                return false;
            Macros.Add(macro.Id, macro);
            return true;
        }

        /// <summary>
        /// Reports true only for a present, non-null entry.
        /// </summary>
        public bool TryGet(Guid id, out LegacyToolbarMacro macro)
            => Macros.TryGetValue(id, out macro) && macro != null;

        public IEnumerator<LegacyToolbarMacro> GetEnumerator()
            => Macros.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
