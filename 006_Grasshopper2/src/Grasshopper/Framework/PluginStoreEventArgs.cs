/*
 * Carries a store event's source store, a location string and the items before and after the
 * change.
 */
using System;

using Eto.Forms;

namespace Grasshopper.Framework
{
    /// <summary>
    /// Represents <see cref="PluginStore"/> related events, which contain selection changes
    /// or similar behaviours
    /// </summary>
    public sealed class PluginStoreEventArgs : EventArgs
    {
        public PluginStoreEventArgs(PluginStore store, string location, ITreeGridItem oldItem, ITreeGridItem newItem)
        {
            // Store and location throw when null, but either item may be null, so handlers must
            // check both.
            Store = store ?? throw new ArgumentNullException(nameof(store));
            Location = location ?? throw new ArgumentNullException(nameof(location));
            OldItem = oldItem;
            NewItem = newItem;
        }

        public PluginStore Store { get; }
        public string Location { get; }
        public ITreeGridItem OldItem { get; }
        public ITreeGridItem NewItem { get; }
    }
}
