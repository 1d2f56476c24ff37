/*
 * Holds the top-level rows of the plugin grid, built from a snapshot of PluginServer.State
 * according to filter flags and optionally kept current by PluginServer events. The initial order
 * is loaded rows, then failed, then scoped, then the install row when LoadedPlugins is set, then
 * the arithmetic row when Operators is set. Each event handler adds, replaces or removes the row
 * for a location and raises PluginStateChanged with the old and new rows, and the grid answers by
 * reloading.
 */
using Eto.Forms;
using Grasshopper.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper.Framework
{
    public sealed class PluginStore : ITreeGridStore<ITreeGridItem>
    {
        public PluginStore(bool update, PluginStoreFilter filter)
        {
            // The initial rows come from the state captured here, while the event handlers look
            // things up in the state carried by each event.
            State = PluginServer.State;
            Filter = filter;
            AutoUpdate = update;

            if (filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                AddAllLoadedPlugins();

            if (filter.HasFlag(PluginStoreFilter.FailedPlugins))
                AddAllFailedPlugins();

            if (filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                AddAllScopedPlugins();

            if (filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                AddCustomPluginButton();

            if (filter.HasFlag(PluginStoreFilter.Operators))
                AllArithmeticOperators();

            // Each server event is subscribed only when update is true and the flag it serves is
            // set. Removals are followed when either loaded or failed rows are shown.
            if (update)
            {
                if (filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                    PluginServer.PluginScoped += PluginScopedHandler;
                if (filter.HasFlag(PluginStoreFilter.FailedPlugins))
                    PluginServer.PluginFailed += PluginFailedHandler;
                if (filter.HasFlag(PluginStoreFilter.LoadedPlugins))
                    PluginServer.PluginLoaded += PluginLoadedHandler;
                if (filter.HasFlag(PluginStoreFilter.ForgottenPlugins))
                    PluginServer.PluginForgotten += PluginForgottenHandler;
                if (filter.HasFlag(PluginStoreFilter.LoadedPlugins) || filter.HasFlag(PluginStoreFilter.FailedPlugins))
                    PluginServer.PluginRemoved += PluginRemovedHandler;
            }
        }

        public event EventHandler<PluginStoreEventArgs> PluginStateChanged;

        /// <summary>
        /// New scoped rows are placed before the trailing fixed rows. If the last row is the
        /// arithmetic row, the new row is inserted ahead of it, and also ahead of the install row
        /// when LoadedPlugins is set. Example: for [A, B, Install, Arithmetic], the index is 4 − 2
        /// = 2, which gives [A, B, Scoped, Install, Arithmetic]. Otherwise the row is appended.
        /// </summary>
        private void PluginScopedHandler(object sender, PluginEventArgs e)
        {
            if (!Filter.HasFlag(PluginStoreFilter.ScopedPlugins))
                return;
            var item = new PluginStoreScopedItem(e.Location);
            if (_pluginItems.Count > 0 && _pluginItems.Last() is PluginStoreArithmeticItem)
                _pluginItems.Insert(_pluginItems.Count - (Filter.HasFlag(PluginStoreFilter.LoadedPlugins) ? 2 : 1), item);
            else
                _pluginItems.Add(item);
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, null, item));
        }

        /// <summary>
        /// Replaces the row for that location in place, whichever kind it was, or appends a new row
        /// when none exists. A missing failure record becomes FailureInfo.Empty.
        /// </summary>
        private void PluginFailedHandler(object sender, PluginEventArgs e)
        {
            var index = ItemIndex(e.Location);
            var failureInfo = e.State.FindFailureInfo(e.Location) ?? FailureInfo.Empty;
            var oldItem = index < 0 ? null : _pluginItems[index];
            var newItem = new PluginStoreFailedItem(e.Location, failureInfo);
            if (index < 0)
                _pluginItems.Add(newItem);
            else
                _pluginItems[index] = newItem;
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, newItem));
        }

        /// <summary>
        /// Works the same way as the failed handler, but the new row wraps the plugin that e.State
        /// finds at that location.
        /// </summary>
        private void PluginLoadedHandler(object sender, PluginEventArgs e)
        {
            var index = ItemIndex(e.Location);
            var oldItem = index < 0 ? null : _pluginItems[index];
            var newItem = new PluginStoreLoadedItem(e.State.FindPlugin(e.Location), Filter);
            if (index < 0)
                _pluginItems.Add(newItem);
            else
                _pluginItems[index] = newItem;
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, newItem));
        }

        /// <summary>
        /// Deletes the row for the location. An unknown location changes nothing and raises no
        /// event.
        /// </summary>
        private void PluginForgottenHandler(object sender, PluginEventArgs e)
        {
            var index = ItemIndex(e.Location);
            if (index < 0)
                return;
            var oldItem = _pluginItems[index];
            _pluginItems.RemoveAt(index);
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, null));
        }

        private void PluginRemovedHandler(object sender, PluginEventArgs e)
        {
            var index = ItemIndex(e.Location);
            if (index < 0)
                return;
            var oldItem = _pluginItems[index];
            _pluginItems.RemoveAt(index);
            PluginStateChanged?.Invoke(this, new PluginStoreEventArgs(this, e.Location, oldItem, null));
        }

        /// <summary>
        /// Scans the rows in order and returns the index of the first scoped, failed or loaded row
        /// whose Location matches, ignoring case, or -1 if none matches. The install and arithmetic
        /// rows never match.
        /// </summary>
        private int ItemIndex(string location)
        {
            for (var i = 0; i < _pluginItems.Count; i++)
                if (_pluginItems[i] is PluginStoreScopedItem scoped)
                {
                    if (scoped.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
                else if (_pluginItems[i] is PluginStoreFailedItem failed)
                {
                    if (failed.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
                else if (_pluginItems[i] is PluginStoreLoadedItem loaded)
                {
                    if (loaded.Location.Equals(location, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            return -1;
        }

        private Plugins State { get; }

        private void AddAllLoadedPlugins()
        {
            foreach (var plugin in State.LoadedPlugins)
                _pluginItems.Add(new PluginStoreLoadedItem(plugin, Filter));
        }

        private void AddAllFailedPlugins()
        {
            foreach (var (location, info) in State.Failures)
                _pluginItems.Add(new PluginStoreFailedItem(location, info));
        }

        private void AddAllScopedPlugins()
        {
            foreach (var location in State.ScopedLocations)
                _pluginItems.Add(new PluginStoreScopedItem(location));
        }

        private void AddCustomPluginButton()
        {
            _pluginItems.Add(new PluginStoreInstallItem());
        }

        private void AllArithmeticOperators()
        {
            _pluginItems.Add(new PluginStoreArithmeticItem());
        }

        public bool ShowNonLoadedPlugins { get; }

        public bool AutoUpdate { get; }

        public PluginStoreFilter Filter { get; }

        public ITreeGridItem this[int index] => _pluginItems[index];

        public int Count => _pluginItems.Count;

        /// <summary>
        /// The flat row list behind the indexer and Count, in the order the constructor and the
        /// handlers above give it.
        /// </summary>
        private readonly List<ITreeGridItem> _pluginItems = new List<ITreeGridItem>();
    }
}
