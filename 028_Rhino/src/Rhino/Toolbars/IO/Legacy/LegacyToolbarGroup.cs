/*
 * Models a legacy toolbar group, which owns a set of group items keyed by Id and carries its dock
 * bar links, tab flags and dock bar layout. Items are added only through TryAdd, and Children
 * exposes them read-only.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;

namespace Rhino.Toolbars.IO.Legacy
{
    internal class LegacyToolbarGroup: ILegacyToolbarElement, ILegacyGuid
    {
        public LegacyLocaleText Name { get; set; } = LegacyLocaleText.Default;


        /// <summary>
        /// A Guid key keeps item Ids unique within one group.
        /// </summary>
        private Dictionary<Guid, LegacyToolbarGroupItem> Items { get; } = new Dictionary<Guid, LegacyToolbarGroupItem>();
        /// <summary>
        /// A live view over the dictionary's values: later TryAdd calls show up in it, and no order
        /// is promised.
        /// </summary>
        public IReadOnlyCollection<LegacyToolbarGroupItem> Children => Items.Values;
        /// <summary>
        /// Returns false and keeps the existing item when the Id is already present, so the first
        /// item added with an Id wins.
        /// </summary>
        public bool TryAdd(LegacyToolbarGroupItem item)
        {
            if (Items.ContainsKey(item.Id))
                return false;
            Items.Add(item.Id, item);
            return true;
        }

        public Guid Id { get;  set; }
        public bool Modified { get;  set; }
        public Guid SourceGuid { get;  set; }

        public Guid DockBar32 { get; set; }
        public Guid DockBar64 { get; set; }
        public Guid ActiveToolbarGroup { get; set; }

        public bool SingleFile { get; set; }
        public bool HideSingleTab { get; set; }
        /// <summary>
        /// LegacyDockBarInfo.None builds a new object, so each group starts with its own info.
        /// </summary>
        public LegacyDockBarInfo DockBarInfo { get; set; } = LegacyDockBarInfo.None;
        public PointF PointFloating { get; set; } 
    }
}
