/*
 * Shows plugin store rows in a two-column tree grid whose cells are painted by the row items, and
 * turns clicks and hovers over item buttons into actions and tooltips. A click, or the hover timer
 * firing, goes through FindButtonAt, which maps the point to a state-column cell and asks the row
 * for the button there. The button's Kind string then picks a handler or a tooltip, and its Data
 * carries the path, FailureInfo or Plugin that handler needs. The grid owns a PluginStore and
 * reloads completely whenever the store reports a change. ShowInForm wraps the grid in a window
 * with a filter box that swaps DataStore to a flat SearchStore of matching rows, or back to the
 * full store when the box is blank.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Grasshopper.Framework
{
    /// <summary>
    /// Allows management of plug-in assemblies loaded by Grasshopper.
    /// </summary>
    public sealed class PluginServerGridView : TreeGridView
    {
        /// <summary>
        /// Width kept free for a vertical scroll bar when the state column is stretched to fill the
        /// rest of the grid.
        /// </summary>
        private const int SCROLL_BAR_WIDTH = 20;
        /// <summary>
        /// Smallest width the state column is resized to; a narrower computed width is ignored, and
        /// the column keeps its previous width.
        /// </summary>
        private const int MIN_COLUMN_WIDTH = 20;

        /// <summary>
        /// The update flag and filter go straight to the PluginStore. With update on, the store
        /// follows PluginServer events and raises PluginStateChanged for each change, and the
        /// handler hooked here answers that by reloading the grid.
        /// </summary>
        public PluginServerGridView(bool update, PluginStoreFilter filter = PluginStoreFilter.Full)
        {
            var typeCell = new DrawableCell();
            var stateCell = new DrawableCell();
            // The cells hold no data of their own; each paint is passed to the row item through
            // PaintTypeCell and PaintStateCell.
            typeCell.Paint += PaintTypeCell;
            stateCell.Paint += PaintStateCell;
            AllowColumnReordering = false;
            Columns.Add(new GridColumn
            {
                HeaderText = "Type",
                DataCell = typeCell,
                AutoSize = true,
                Resizable = true,
                Sortable = false,
                Width = 300,
            });
            Columns.Add(new GridColumn
            {
                HeaderText = "State",
                DataCell = stateCell,
                AutoSize = true,
                Resizable = false,
                Sortable = false,
                Width = 500,
            });
            RowHeight = 24;
            Store = new PluginStore(update, filter);
            // Store keeps the full row list even while DataStore holds a search result, so
            // SearchChangedHandler can re-filter from it or restore it.
            DataStore = Store;
            Store.PluginStateChanged += PluginStateChangedHandler;
            // Keeps the state column filling the width the type column leaves over.
            SizeChanged += (sender, args) => AutoResizeSecondColumn();
            MouseDown += MouseDownHandler;
            MouseEnter += MouseEnterHandler;
            MouseMove += MouseMoveHandler;
            MouseLeave += MouseLeaveHandler;
        }

        /// <summary>
        /// Example: a grid Width of 600 with the type column at 300 gives 600 − (300 + 20) = 280
        /// for the state column. A grid narrower than the type column plus 40 gives a result below
        /// 20, so the column is left as it is.
        /// </summary>
        private void AutoResizeSecondColumn()
        {
            var oldWidth = Columns[1].Width;
            var newWidth = Width - (Columns[0].Width + SCROLL_BAR_WIDTH);
            if (newWidth < MIN_COLUMN_WIDTH) return;
            if (oldWidth != newWidth)
                Columns[1].Width = newWidth;
        }

        public PluginStore Store { get; }

        private void PluginStateChangedHandler(object sender, PluginStoreEventArgs e)
        {
            // Every store change, whatever row it added, replaced or removed, triggers a full
            // reload rather than an update of a single row.
            ReloadData();
        }

        /// <summary>
        /// Returns true only for a point over the state column whose row is a
        /// PluginStoreStandardItem that reports a button there. cell is set whenever the grid finds
        /// a cell, and button stays null otherwise. Before the lookup, X is made local to the cell
        /// by subtracting the widths of the columns to its left; Y is left unchanged.
        /// </summary>
        private bool FindButtonAt(PointF location, out TreeGridCell cell, out PluginStoreButton button)
        {
            button = null;
            cell = GetCellAt(location);
            if (cell is null)
                return false;
            if (cell.ColumnIndex != 1)
                return false;
            // Since only column 1 gets this far, only the type column width is subtracted: with
            // that column at 300, a grid X of 350 becomes 50.
            for (var i = 0; i < cell.ColumnIndex; i++)
                location.X -= Columns[i].Width;
            var item = cell.Item as PluginStoreStandardItem;
            if (item is not null)
                button = item.ButtonAt(location);
            return button is not null;
        }

        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            // Buttons must equal Primary exactly, so a press that holds other buttons as well is
            // ignored.
            if (e.Buttons != MouseButtons.Primary)
                return;
            if (!FindButtonAt(e.Location, out var _, out var button))
                return;
            // Kind is matched case-insensitively, and an unknown kind does nothing. Data is cast
            // to the type each kind carries: a path string, a FailureInfo or a Plugin.
            switch (button.Kind.ToLowerInvariant())
            {
                case "scoped":
                    ScopedButtonHandler((string)button.Data); break;
                case "failedlocation":
                    FailedLocationButtonHandler((string)button.Data); break;
                case "failedinfo":
                    FailedInfoButtonHandler((FailureInfo)button.Data); break;
                case "loaded":
                    LoadedButtonHandler((Plugin)button.Data); break;
                case "version":
                    VersionButtonHandler((Plugin)button.Data); break;
                case "install":
                    InstallButtonHandler(); break;
                case "uninstall":
                    UninstallHandler((string)button.Data); break;
            }
        }

        /// <summary>
        /// Asks PluginServer to load the scoped file and discards the outcome; any visible change
        /// to the grid comes only through store events.
        /// </summary>
        private void ScopedButtonHandler(string location)
        {
            PluginServer.LoadPlugin(location, out _);
        }

        private void FailedLocationButtonHandler(string location)
        {
            Folders.ShowFileInOsFileViewer(location);
        }

        /// <summary>
        /// Builds an error window for a load failure that reports the innermost exception of the
        /// chain. For example, an exception wrapping another exception is shown as the inner one.
        /// </summary>
        private void FailedInfoButtonHandler(FailureInfo info)
        {
            var exception = info.Exception;
            while (exception?.InnerException != null)
                exception = exception.InnerException;
            var error = new Grasshopper.UI.ErrorFeedback.Error("Plugin Load Failure", exception);
            // With no exception to describe, the origin, the file location and a message naming
            // the failure kind are filled in explicitly.
            if (exception is null)
            {
                error.SetOrigin("Framework", "PluginServer", "LoadPlugin()");
                error.Location = info.Location;
                error.Message = $"Plugin load failure kind: {info.Kind}";
            }
            // The explanation joins the failure's own reason, a general note on plugin files, and
            // FailureInfo's formatted and explained text for the failure kind.
            error.Explanation =
            info.Reason + Environment.NewLine +
            "Grasshopper plug-ins need to be either 'dll' or 'rhp' files which are compliant with the current .NET Framework. " +
            "Plug-ins can fail to load due to many different reasons, each requiring a different solution." + Environment.NewLine +
            "In this case the failure was because the plug-in " + FailureInfo.FormatFailureKind(info.Kind) + " " + FailureInfo.ExplainFailureKind(info.Kind);
            error.Suggestions =
            "In order to get rid of this load failure, you can try to either ignore this plug-in from now on, remove this plug-in from your system by uninstalling it, or maybe revert/update to a different version.";
            error.Actions.Add(new ErrorAction("Ignore", "Ignore this plug-in from now on.", true, () =>
            {
                RhinoApp.WriteLine("Ignore");
            }));
            error.Actions.Add(new ErrorAction("Remove", "Uninstall this plug-in.", true, () =>
            {
                RhinoApp.WriteLine("Uninstall");
            }));
            error.Actions.Add(new ErrorAction("Update", "Update this plugin to the newest version.", true, () =>
            {
                RhinoApp.WriteLine("Update");
            }));
            // A new Guid is made each time, so two clicks on the same failure produce errors with
            // different ids.
            error.ErrorId = Guid.NewGuid();
            // The error is placed at the centre of the grid, converted to screen coordinates.
            error.Show(PointToScreen(Bounds.Center));
        }

        private void LoadedButtonHandler(Plugin plugin)
        {
            Folders.ShowFileInOsFileViewer(plugin.Location);
        }

        private void VersionButtonHandler(Plugin plugin)
        {
            MessageBox.Show("TODO: show versioning history.", "Loaded Plugin", icon: MessageBoxType.Information);
        }

        /// <summary>
        /// Lets the user pick one .rhp or .dll file and installs it as a custom plugin, unless the
        /// exact path is already among the core, fringe or custom assemblies. The lists are checked
        /// in that order, so the first match decides which message is shown. Cancelling the dialog
        /// does nothing.
        /// </summary>
        private void InstallButtonHandler()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Grasshopper 2.0 compatible plugin to install",
                CheckFileExists = true,
                MultiSelect = false,
            };
            dialog.Filters.Add(new FileFilter("Plugin File", ".rhp"));
            dialog.Filters.Add(new FileFilter(".NET Assembly", ".dll"));
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                var location = dialog.FileName;
                var coreAssemblies = PluginServer.ComponentAssemblies(PluginKind.CoreAssembly);
                // string.Equals compares ordinally and is case-sensitive, so only an identical
                // path string counts as a match.
                foreach (var candidate in coreAssemblies)
                    if (string.Equals(candidate, location))
                    {
                        MessageBox.Show("You are not allowed to manually install core plugins that ship with Grasshopper 2.", "Plugin Conflict", icon: MessageBoxType.Error);
                        return;
                    }
                var fringeAssemblies = PluginServer.ComponentAssemblies(PluginKind.FringeAssembly);
                foreach (var candidate in fringeAssemblies)
                    if (string.Equals(candidate, location))
                    {
                        MessageBox.Show("The selected plugin is already installed through regular channels.", "Plugin Conflict", icon: MessageBoxType.Warning);
                        return;
                    }
                var customAssemblies = PluginServer.ComponentAssemblies(PluginKind.CustomAssembly);
                foreach (var candidate in customAssemblies)
                    if (string.Equals(candidate, location))
                    {
                        MessageBox.Show("The selected plugin has already been installed this way.", "Plugin Conflict", icon: MessageBoxType.Warning);
                        return;
                    }
                PluginServer.InstallCustomPlugin(location);
            }
        }

        private void UninstallHandler(string location)
        {
            // Blank or whitespace-only paths are ignored; any other path is handed to the server
            // for removal.
            if (string.IsNullOrWhiteSpace(location))
                return;
            PluginServer.UninstallCustomPlugin(location);
        }

        private void MouseEnterHandler(object sender, MouseEventArgs e)
        {
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // A held button discards the running timer. Execution then continues, and because the
            // field is now null, a fresh timer is started below.
            if (e.Buttons != MouseButtons.None)
            {
                _hoverRecord?.Stop();
                _hoverRecord = null;
            }
            if (_hoverRecord is not null)
            {
                if (_hoverRecord.Point.Distance(e.Location) > 0.0F)
                    return;
            }
            _hoverRecord?.Stop(); // Start a new timer.
            _hoverRecord = new MouseHoverRecord(e.Location, TimeSpan.FromMilliseconds(300), HoverRecordCallback);
        }

        /// <summary>
        /// Leaving the grid stops any pending hover timer and drops it.
        /// </summary>
        private void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            _hoverRecord?.Stop();
            _hoverRecord = null;
        }

        /// <summary>
        /// The single pending hover timer, or null when none is pending. Each new timer replaces
        /// it, and the callback clears it before doing its work.
        /// </summary>
        private MouseHoverRecord _hoverRecord;

        /// <summary>
        /// Clears the timer first, then re-reads the live mouse position instead of the recorded
        /// point. The tooltip therefore belongs to whatever button is under the pointer when the
        /// timer fires. The dispatch on Kind mirrors MouseDownHandler.
        /// </summary>
        private void HoverRecordCallback()
        {
            _hoverRecord?.Stop();
            _hoverRecord = null;
            // Mouse.Position is in screen coordinates and is converted to grid coordinates for
            // FindButtonAt.
            var position = this.PointFromScreen(Mouse.Position);
            if (FindButtonAt(position, out var _, out var button))
            {
                switch (button.Kind.ToLowerInvariant())
                {
                    case "scoped":
                        ShowScopedTooltip(button); break;
                    case "failedlocation":
                        ShowFailedLocationTooltip(button); break;
                    case "failedinfo":
                        ShowFailedInfoTooltip(button); break;
                    case "loaded":
                        ShowLoadedTooltip(button); break;
                    case "version":
                        ShowLoadedVersionTooltip(button); break;
                    case "install":
                        ShowCustomInstallTooltip(button); break;
                    case "uninstall":
                        ShowUninstallTooltip(button); break;
                }
            }
        }

        private void ShowScopedTooltip(PluginStoreButton button)
        {
            // Unlike the click handlers, the tooltips read Data with as-casts and fall back to
            // empty values. A non-string Data therefore gives an empty file name and a bare "Path:
            // " line instead of an exception.
            var location = (button.Data as string) ?? string.Empty;
            var locationLeaf = Path.GetFileName(location);
            var icon = AbstractIcon.FromName("ScopedPlugin");
            var subline = "The file '" + locationLeaf + "' has been identified as a potential Grasshopper plug-in." + Environment.NewLine +
            "Click here to try and load it.";
            var extraLines = new LazyStrings("Path: " + location);
            // The tooltip is shown with showDelay false, after the hover timer's own 300 ms wait
            // has passed.
            Frame.Show(icon, "Load plugin", subline, extraLines, showDelay: false, showAction: false);
        }

        private void ShowFailedLocationTooltip(PluginStoreButton button)
        {
            var location = (button.Data as string) ?? string.Empty;
            var locationLeaf = Path.GetFileName(location);
            var icon = AbstractIcon.FromName("FailedPlugin");
            var subline1 = "Plug-in file '" + locationLeaf + "' could not be loaded. Click here to navigate to the file.";
            var extraLines = new LazyStrings("Path: " + location);
            Frame.Show(icon, "View plugin file", subline1, extraLines, showDelay: false, showAction: false);
        }
        
        private void ShowFailedInfoTooltip(PluginStoreButton button)
        {
            // Missing or wrongly typed Data falls back to FailureInfo.Empty.
            var info = (button.Data as FailureInfo) ?? FailureInfo.Empty;
            string locationLeaf = null;
            // Any exception thrown while taking the file name is replaced by the text "invalid
            // location".
            try
            {
                locationLeaf = Path.GetFileName(info.Location);
            }
            catch
            {
                locationLeaf = "invalid location";
            }
            var icon = AbstractIcon.FromName("FailedPlugin");
            var subline1 = "Plug-in file '" + locationLeaf + "' could not be loaded. Click here to see the errors.";
            var extraLines = new LazyStrings("Failure reason: " + info.Reason);
            Frame.Show(icon, "View loading errors", subline1, extraLines, showDelay: false, showAction: false);
        }

        private void ShowLoadedTooltip(PluginStoreButton button)
        {
            // When Data is not a Plugin, no tooltip is shown at all.
            var plugin = button.Data as Plugin;
            if (plugin is not null)
            {
                var icon = AbstractIcon.FromName("LoadedPlugin");
                var subline1 = "Plug-in '" + plugin.Nomen.Name + "' has been loaded successfully." + Environment.NewLine +
                "Click here to inspect its contents.";
                var extraLines = new LazyStrings("Full path: " + plugin.Location);
                Frame.Show(icon, "Explore plugin", subline1, extraLines, showDelay: false, showAction: false);
            }
        }

        private void ShowLoadedVersionTooltip(PluginStoreButton button)
        {
            var plugin = button.Data as Plugin;
            if (plugin is not null)
            {
                var icon = AbstractIcon.FromName("LoadedPlugin");
                var subline1 = "Click here to inspect the release history of the '" + plugin.Nomen.Name + "' plugin.";
                var extraLines = new LazyStrings("Full path: " + plugin.Location);
                Frame.Show(icon, "Release history", subline1, extraLines, showDelay: false, showAction: false);
            }
        }

        private void ShowCustomInstallTooltip(PluginStoreButton button)
        {
            // The install button carries no Data, so this tooltip uses only fixed text and a
            // standard icon.
            var icon = StandardIcons.Add();
            var subline1 = "Select an RHP or DLL file to load as a Grasshopper plugin." + Environment.NewLine +
            "This is primarily a handy feature for plugin developers.";
            Frame.Show(icon, "Install plugin", subline1, showDelay: false, showAction: false);
        }

        private void ShowUninstallTooltip(PluginStoreButton button)
        {
            var location = (button.Data as string) ?? string.Empty;
            var locationLeaf = Path.GetFileName(location);
            var icon = StandardIcons.Delete();
            var subline1 = "Remove the '" + locationLeaf + "' plugin from the start-up loading list.";
            var extraLines = new LazyStrings("Path: " + location);
            Frame.Show(icon, "Uninstall plugin", subline1, extraLines, showDelay: false, showAction: false);
        }

        private void PaintTypeCell(object sender, CellPaintEventArgs e)
        {
            // Rows that are not PluginStoreAbstractItem are left unpainted, and CellBackColor
            // supplies the background the item paints over.
            if (e.Item is PluginStoreAbstractItem item)
                item.PaintTypeCell(e, e.CellBackColor(this));
        }

        private void PaintStateCell(object sender, CellPaintEventArgs e)
        {
            if (e.Item is PluginStoreAbstractItem item)
                item.PaintStateCell(e, e.CellBackColor(this));
        }

        /// <summary>
        /// Creates a non-modal 600×600 window, owned by the Rhino main window, with a filter box
        /// stacked above the grid, and returns the form already shown. Every text change re-filters
        /// the grid that belongs to this window.
        /// </summary>
        public static Form ShowInForm(string title = null, bool autoUpdate = true, PluginStoreFilter filter = PluginStoreFilter.Full)
        {
            var searchBox = new TextBox
            {
                PlaceholderText = "Filter",
                TextAlignment = TextAlignment.Center,
            };
            var treeView = new PluginServerGridView(autoUpdate, filter);
            var layout = new StackLayout
            {
                Spacing = 5,
                Padding = 5,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
            };
            layout.Items.Add(new StackLayoutItem(searchBox, expand: false));
            layout.Items.Add(new StackLayoutItem(treeView, expand: true));
            searchBox.TextChanged += (sender, e) => SearchChangedHandler(searchBox.Text, treeView);
            var window = new Form
            {
                Title = title ?? "Grasshopper 2.0 Plug-in Viewer",
                ShowInTaskbar = false,
                Maximizable = false,
                Minimizable = false,
                Content = layout,
                ClientSize = new Size(600, 600),
                Owner = RhinoEtoApp.MainWindow,
            };
            window.Show();
            return window;
        }

        /// <summary>
        /// Splits the filter text into wildcard words that must all match a row's AsString,
        /// ignoring case, and shows the matches as one flat list. Each word gets a * at either end
        /// unless it already starts or ends with * or ?. For example, "mesh tool" becomes "*mesh*"
        /// and "*tool*", and "?abc" becomes "?abc*". Blank text restores the full store.
        /// </summary>
        private static void SearchChangedHandler(string search, PluginServerGridView grid)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                grid.DataStore = grid.Store;
                return;
            }
            // Only spaces separate words; repeated spaces yield no empty words.
            var words = search.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < words.Length; i++)
                if (!words[i].StartsWith("*") && !words[i].StartsWith("?"))
                    words[i] = "*" + words[i];
            for (var i = 0; i < words.Length; i++)
                if (!words[i].EndsWith("*") && !words[i].EndsWith("?"))
                    words[i] += "*";
            var items = new List<TreeGridItem>();
            // Only the top-level store rows are walked here; FindAndAppendItems descends into
            // their children.
            for (var i = 0; i < grid.Store.Count; i++)
                if (grid.Store[i] is TreeGridItem item)
                    FindAndAppendItems(words, item, items);
            grid.DataStore = new SearchStore(items);
        }

        /// <summary>
        /// Searches depth-first: an item is tested before its children, so a matching parent and a
        /// matching child are both listed, with the parent first. Each match is added in its
        /// AsIsolated form. Nodes that are not PluginStoreAbstractItem are never matched, but their
        /// children are still searched.
        /// </summary>
        private static void FindAndAppendItems(string[] words, TreeGridItem item, List<TreeGridItem> list)
        {
            if (item is PluginStoreAbstractItem store)
            {
                var s = store.AsString();
                var accept = true;
                foreach (var word in words)
                    if (!s.WildcardMatch(word, StringComparison.OrdinalIgnoreCase))
                    {
                        accept = false;
                        break;
                    }
                if (accept)
                    list.Add(store.AsIsolated());
            }

            foreach (var subitem in item.Children)
                if (subitem is TreeGridItem subTreeItem)
                {
                    FindAndAppendItems(words, subTreeItem, list);
                }
        }

        /// <summary>
        /// Read-only, fixed list of search results that exposes the same store interface as
        /// PluginStore, so it can stand in DataStore while a filter is active.
        /// </summary>
        private sealed class SearchStore : ITreeGridStore<ITreeGridItem>
        {
            public SearchStore(IEnumerable<ITreeGridItem> items)
            {
                _items = items.ToArrayUnsafe();
            }

            private readonly ITreeGridItem[] _items;

            ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => _items[index];
            int IDataStore<ITreeGridItem>.Count => _items.Length;
        }
    }
}
