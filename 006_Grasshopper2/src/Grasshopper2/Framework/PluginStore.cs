using System;
using System.Collections.Generic;
using Eto.Forms;
using System.Linq;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.Framework
{
    /// <summary>
    /// A tree grid store containing all plugins for the loaded UI, or a subset
    /// of them.
    /// </summary>
    public sealed class PluginStore : ITreeGridStore<ITreeGridItem>
    {
        private readonly List<ITreeGridItem> _pluginItems;

        /// <summary>
        /// Construct a store of the plugin items present.
        /// </summary>
        public PluginStore(bool update, PluginStoreFilter filter)
        {
            // Captures the shared plugin state once; the initial lists below are read from this
            // snapshot, while the event handlers read whatever state arrives with each event.
            State = PluginServer.State;
            Filter = filter;
            AutoUpdate = update;

            _pluginItems = new List<ITreeGridItem>();
            // The order of these calls is the row order: loaded, failed, scoped, then the install
            // row, then the operators row. The scoped handler relies on the operators row being
            // last.
            if (Filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                AddAllLoadedPlugins();
            if (Filter.HasFlag(PluginStoreFilter.FailedPlugins))
                AddAllFailedPlugins();
            if (Filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                AddAllScopedPlugins();
            // The install row goes with the loaded filter, so a store without loaded plugins never
            // offers installation.
            if (Filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                AddCustomPluginButton();
            if (Filter.HasFlag(PluginStoreFilter.Operators))
                AllArithmeticOperators();

            // A store that does not auto-update never subscribes, so it stays a fixed snapshot and
            // holds no reference from the plugin server.
            if (!update) return;
            if (filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                PluginServer.PluginScoped += PluginScopedHandler;
            if (filter.HasFlag(PluginStoreFilter.FailedPlugins))
                PluginServer.PluginFailed += PluginFailedHandler;
            if (filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                PluginServer.PluginLoaded += PluginLoadedHandler;
            if (filter.HasFlag(PluginStoreFilter.ForgottenPlugins))
                PluginServer.PluginForgotten += PluginForgottenHandler;
            // Removal is followed when either loaded or failed rows are shown, since a removed
            // plugin may be listed as either.
            if (filter.HasFlag(PluginStoreFilter.LoadedPlugins) ||
                filter.HasFlag(PluginStoreFilter.FailedPlugins))
                PluginServer.PluginRemoved += PluginRemovedHandler;
        }

        /// <summary>
        /// Interested parties in the changing of plugin states inside the plugin
        /// store.
        /// </summary>
        public event EventHandler<PluginStoreEventArgs> PluginStateChanged;

        /// <summary>
        /// Handle <see cref="PluginServer.PluginScoped"/>.
        /// </summary>
        private void PluginScopedHandler(object sender, PluginEventArgs e)
        {
            // Subscription already depends on this flag; the check guards the handler if it is
            // reached otherwise.
            if (!Filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                return;

            // Fleeting plugins are temporary, don't list them in the UI.
            if (FleetingPlugins.IsFleetingLocation(e.Location))
                return;

            var newItem = new PluginStoreScopedItem(e.Location);
            // When the operators row is last, the new scoped row is inserted before it and, with the
            // loaded filter, before the install row too. With five rows it goes in at index 3.
            if (_pluginItems.Count > 0 && _pluginItems.Last() is PluginStoreArithmeticItem)
                _pluginItems.Insert(_pluginItems.Count - (Filter.HasFlag(PluginStoreFilter.LoadedPlugins) ? 2 : 1), newItem);
            else _pluginItems.Add(newItem);
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, null, newItem));
        }

        /// <summary>
        /// Handle <see cref="PluginServer.PluginFailed"/>.
        /// </summary>
        private void PluginFailedHandler(object sender, PluginEventArgs e)
        {
            int index = ItemIndex(e.Location);
            // A failure without recorded info still gets a row, using the empty info, so the
            // failed item constructor always has an info object.
            FailureInfo failureInfo = e.State.FindFailureInfo(e.Location) ?? FailureInfo.Empty;
            ITreeGridItem oldItem = index < 0 ? null : _pluginItems[index];
            var newItem = new PluginStoreFailedItem(e.Location, failureInfo);
            // An existing row for the same location, whatever its kind, is replaced in place so
            // its position is kept; otherwise the row is appended, even after the operators row.
            if (index < 0) _pluginItems.Add(newItem);
            else _pluginItems[index] = newItem;
            // Listeners receive both the old and the new row, so they can replace one with the
            // other; old is null when the row is new.
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, newItem));
        }

        /// <summary>
        /// Handle <see cref="PluginServer.PluginLoaded"/>.
        /// </summary>
        private void PluginLoadedHandler(object sender, PluginEventArgs e)
        {
            // Get the index of the existing item with this location.
            int index = ItemIndex(e.Location);
            // The plugin may be null here. Only the fleeting check tests for null; a null plugin
            // is still passed to the loaded item below.
            Plugin plugin = e.State.FindPlugin(e.Location);

            // Fleeting plugins are temporary, don't list them in the UI.
            if (plugin != null && FleetingPlugins.IsFleeting(plugin.Id))
            {
                // Remove any existing item for this location.
                if (index >= 0)
                {
                    // A plugin that has just turned out to be fleeting drops its earlier row, such
                    // as a scoped row, so no temporary plugin stays listed.
                    ITreeGridItem oldItem = _pluginItems[index];
                    _pluginItems.RemoveAt(index);
                    PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, null));
                }
                return;
            }

            // Replacing in place turns a scoped or failed row into the loaded row at the same
            // position.
            ITreeGridItem old = index < 0 ? null : _pluginItems[index];
            var item = new PluginStoreLoadedItem(plugin, Filter);
            if (index < 0) _pluginItems.Add(item);
            else _pluginItems[index] = item;
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, old, item));

        }

        /// <summary>
        /// Handle <see cref="PluginServer.PluginForgotten"/>.
        /// </summary>
        private void PluginForgottenHandler(object sender, PluginEventArgs e)
        {
            // Locations with no row, including those filtered out, are ignored without raising an
            // event.
            int index = ItemIndex(e.Location);
            if (index < 0)
                return;

            ITreeGridItem old = _pluginItems[index];
            _pluginItems.RemoveAt(index);
            // A null new item tells listeners the row was removed.
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, old, null));
        }

        /// <summary>
        /// Handle <see cref="PluginServer.PluginRemoved"/>.
        /// </summary>
        private void PluginRemovedHandler(object sender, PluginEventArgs e)
        {
            int index = ItemIndex(e.Location);
            if (index < 0)
                return;

            ITreeGridItem old = _pluginItems[index];
            _pluginItems.RemoveAt(index);
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, old, null));
        }

        /// <summary>
        /// Get the index of the <see cref="ITreeGridItem"/> that contains
        /// the specified location.
        /// </summary>
        private int ItemIndex(string location)
        {
            // Matching is case-insensitive, so paths differing only in case map to one row. Only
            // scoped, failed and loaded rows are searched; the install and operators rows have no
            // location and are never matched.
            for (int i = 0; i < _pluginItems.Count; i++)
            {
                if (_pluginItems[i] is PluginStoreScopedItem scoped &&
                    scoped.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                    return i;
                if (_pluginItems[i] is PluginStoreFailedItem failed &&
                    failed.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                    return i;
                if (_pluginItems[i] is PluginStoreLoadedItem loaded &&
                    loaded.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The plugin state that this store is sharing.
        /// </summary>
        private Plugins State { get; }

        /// <summary>
        /// Create and store a collection of standard tree grid items that
        /// can be used to render all loaded <see cref="Plugin"/> instances
        /// in an Eto.Forms tree grid.
        /// </summary>
        private void AddAllLoadedPlugins()
        {
            // Fleeting plugins are skipped here too, so the initial list agrees with what the
            // loaded handler shows.
            foreach (var plugin in State.LoadedPlugins)
            {
                if (FleetingPlugins.IsFleeting(plugin.Id))
                    continue;
                _pluginItems.Add(new PluginStoreLoadedItem(plugin, Filter));
            }
        }

        /// <summary>
        /// Create and store a collection of standard tree grid items that
        /// can be used to render all failed Plugins present in a PluginStore
        /// in an Eto.Forms tree grid.
        /// </summary>
        private void AddAllFailedPlugins()
        {
            // Each failure entry is a location paired with its failure info.
            foreach ((string Location, FailureInfo Info) e in State.Failures)
                _pluginItems.Add(new PluginStoreFailedItem(e.Location, e.Info));
        }

        /// <summary>
        /// Create and store a collection of standard tree grid items that
        /// can be used to render all Plugins being scoped in a PluginStore
        /// in an Eto.Forms tree grid.
        /// </summary>
        private void AddAllScopedPlugins()
        {
            foreach (string item in State.ScopedLocations)
                _pluginItems.Add(new PluginStoreScopedItem(item));
        }

        /// <summary>
        /// Add a custom plugin button.
        /// </summary>
        private void AddCustomPluginButton()
        {
            _pluginItems.Add(new PluginStoreInstallItem());
        }

        /// <summary>
        /// Create and store a collection of standard tree grid items that
        /// can be used to compose all built-in arithmetic operators in a
        /// PluginStore in an Eto.Forms tree grid.
        /// </summary>
        private void AllArithmeticOperators()
        {
            _pluginItems.Add(new PluginStoreArithmeticItem());
        }

        /// <summary>
        /// Whether or not to show non-loaded plugins.
        /// </summary>
        public bool ShowNonLoadedPlugins { get; }

        /// <summary>
        /// Whether or not the store is to update itself as the plugin state
        /// changes.
        /// </summary>
        public bool AutoUpdate { get; }

        /// <summary>
        /// Which plugins are filtered for this store.
        /// </summary>
        public PluginStoreFilter Filter { get; }

        public ITreeGridItem this[int index] => _pluginItems[index];
        public int Count => _pluginItems.Count;
    }
}
