/*
 * Stores toolbar groups by Id so that each Id maps to a single group, with lookup and enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarGroupRegister : IEnumerable<LegacyToolbarGroup>
    {
        Dictionary<Guid,LegacyToolbarGroup> Groups { get; } = new Dictionary<Guid, LegacyToolbarGroup>();

        /// <summary>
        /// A group whose Id is already present is not added, and false comes back.
        /// </summary>
        public bool TryAdd(LegacyToolbarGroup group)
        {
            if (Groups.ContainsKey(group.Id))
                return false;
            this.Groups.Add(group.Id, group);
            return true;
        }

        /// <summary>
        /// A stored null counts as not found.
        /// </summary>
        public bool TryGet(Guid id, out LegacyToolbarGroup group)
            => Groups.TryGetValue(id, out group) && group != null;

        public IEnumerator<LegacyToolbarGroup> GetEnumerator()
            => this.Groups.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
