/*
 * Shows plugins from a PluginStore in a two-column tree grid whose cells are painted by the store
 * items themselves, and turns clicks and mouse dwells on the State column into actions or
 * tooltips. FindButtonAt maps a grid point to a PluginStoreButton, and its Kind string is
 * dispatched twice: MouseDownHandler runs an action and DwellRecordCallback shows a tooltip. The
 * mouse handlers and the callback share _dwellRecord, which holds the pending dwell timer.
 * ShowInForm wraps the grid in a window with a filter box. SearchChangedHandler swaps DataStore
 * between the full Store and a flat SearchStore of matches, and Store stays the source in both
 * cases.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.UI;

using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.ErrorFeedback;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;

namespace Grasshopper2.Framework
{
    /// <summary>
    /// Tree grid which displays all plugins known to the plugin server, together with their load state.
    /// </summary>
    public sealed class PluginServerGridView : TreeGridView
    {
        /// <summary>
        /// Pending dwell timer for tooltips, or null when none is running; it is stopped and
        /// cleared on a button press, on mouse leave and when it fires.
        /// </summary>
        private MouseDwellRecord _dwellRecord;

        /// <summary>
        /// update and filter go straight to the PluginStore, and both columns use DrawableCells so
        /// each row item paints its own content.
        /// </summary>
        public PluginServerGridView(bool update, PluginStoreFilter filter = PluginStoreFilter.Full)
        {
            var typeCell = new DrawableCell();
            var stateCell = new DrawableCell();
            typeCell.Paint += PaintTypeCell;
            stateCell.Paint += PaintStateCell;

            AllowColumnReordering = false;
            // The Type column keeps its width, while the State column is resized to fill the rest
            // of the grid by AutoResizeSecondColumn.
            Columns.Add(new GridColumn { HeaderText = "Type", DataCell = typeCell, AutoSize = true, Resizable = true, Sortable = false, Width = 300 });
            Columns.Add(new GridColumn { HeaderText = "State", DataCell = stateCell, AutoSize = true, Resizable = false, Sortable = false, Width = 500 });
            RowHeight = 24;

            // Store keeps the full store separately from DataStore, so the search filter can
            // replace DataStore and later restore it.
            Store = new PluginStore(update, filter);
            DataStore = Store;
            Store.PluginStateChanged += PluginStateChangedHandler;

            // Resizing the grid keeps the State column filling the remaining width.
            SizeChanged += (sender, args) => AutoResizeSecondColumn();
            MouseDown += MouseDownHandler;
            MouseEnter += MouseEnterHandler;
            MouseMove += MouseMoveHandler;
            MouseLeave += MouseLeaveHandler;
        }

        /// <summary>
        /// Gives column 1 whatever width column 0 and a 20 pixel margin leave, for example a grid
        /// 800 wide with a 300 wide first column gives 480. Grids narrower than column 0 plus 40
        /// pixels leave the width unchanged, and the value is only assigned when it actually
        /// differs.
        /// </summary>
        private void AutoResizeSecondColumn()
        {
            int currentWidth = Columns[1].Width;
            int targetWidth = Width - (Columns[0].Width + 20);
            if (targetWidth < 20)
                return;
            if (currentWidth != targetWidth)
                Columns[1].Width = targetWidth;
        }

        /// <summary>
        /// Gets the plugin store which feeds this grid.
        /// </summary>
        public PluginStore Store { get; }

        /// <summary>
        /// Any plugin state change reloads the grid so the painted states stay current.
        /// </summary>
        private void PluginStateChangedHandler(object sender, PluginStoreEventArgs e)
        {
            ReloadData();
        }

        /// <summary>
        /// Returns a button only for cells in column 1 whose item is a PluginStoreStandardItem. The
        /// X coordinate is shifted from grid space into cell space by subtracting the widths of all
        /// preceding columns, so X 350 with a 300 wide first column becomes 50, and Y stays as it
        /// is.
        /// </summary>
        private bool FindButtonAt(PointF location, out TreeGridCell cell, out PluginStoreButton button)
        {
            button = null;
            cell = GetCellAt(location);
            if (cell == null)
                return false;
            if (cell.ColumnIndex != 1)
                return false;

            for (int i = 0; i < cell.ColumnIndex; i++)
                location.X -= Columns[i].Width;

            if (cell.Item is PluginStoreStandardItem item)
                button = item.ButtonAt(location);

            return button != null;
        }

        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            // Only the primary mouse button triggers actions. Kind is matched after lowering, so
            // its casing does not matter, and each case casts Data to the type that kind is
            // expected to carry. Kinds not listed are ignored.
            if (e.Buttons == MouseButtons.Primary && FindButtonAt(e.Location, out _, out PluginStoreButton button))
            {
                switch (button.Kind.ToLowerInvariant())
                {
                    case "scoped":
                        ScopedButtonHandler((string)button.Data);
                        return;
                    case "failedlocation":
                        FailedLocationButtonHandler((string)button.Data);
                        return;
                    case "failedinfo":
                        FailedInfoButtonHandler((FailureInfo)button.Data);
                        return;
                    case "loaded":
                        LoadedButtonHandler((Plugin)button.Data);
                        return;
                    case "version":
                        VersionButtonHandler((Plugin)button.Data);
                        return;
                    case "install":
                        InstallButtonHandler();
                        return;
                    case "uninstall":
                        UninstallHandler((string)button.Data);
                        return;
                    default:
                        return;
                }
            }
        }

        private void ScopedButtonHandler(string location)
        {
            // The failure details from this load attempt are discarded here.
            PluginServer.LoadPlugin(location, out FailureInfo _);
        }

        private void FailedLocationButtonHandler(string location)
        {
            Folders.ShowFileInOsFileViewer(location);
        }

        private void FailedInfoButtonHandler(FailureInfo info)
        {
            // Walks down to the innermost exception so the error reports the root cause rather
            // than any wrapping exceptions.
            Exception exception = info.Exception;
            if (exception != null)
            {
                while (exception.InnerException != null)
                    exception = exception.InnerException;
            }

            var error = new Error("Plugin Load Failure", exception);
            // Without an exception there is no stack or message to draw on, so origin, location
            // and message are filled in from the FailureInfo.
            if (exception == null)
            {
                error.SetOrigin(new[] { "Framework", "PluginServer", "LoadPlugin()" });
                error.Location = info.Location;
                error.Message = string.Format("Plugin load failure kind: {0}", info.Kind);
            }

            // The conflict description needs Conflict data, so a conflicting-ID failure without it
            // falls through to the generic description.
            if (info.Kind == FailureKind.ConflictingPluginId && info.Conflict != null)
                DescribeConflictFailure(error, info);
            else if (info.Kind == FailureKind.WrongRuntime)
                DescribeRuntimeFailure(error, info);
            else
                DescribeGenericFailure(error, info);

            // Each showing gets a fresh id and is placed at the screen position of the grid's
            // centre.
            error.ErrorId = Guid.NewGuid();
            error.Show(PointToScreen(Bounds.Center), ErrorFields.Common);
        }

        /// <summary>
        /// The explanation combines the failure's own reason with text produced by FailureInfo for
        /// its kind.
        /// </summary>
        private static void DescribeGenericFailure(Error error, FailureInfo info)
        {
            error.Explanation = info.Reason + Environment.NewLine +
                "Grasshopper plugins need to be either 'dll' or 'rhp' files which are compliant with the current .NET Framework. plugins can fail to load due to many different reasons, each requiring a different solution." + Environment.NewLine +
                "In this case the failure was because the plugin " + FailureInfo.FormatFailureKind(info.Kind) + " " + FailureInfo.ExplainFailureKind(info.Kind);
            error.Suggestions = "In order to get rid of this load failure, you can try to either ignore this plugin from now on, remove this plugin from your system by uninstalling it, or maybe revert/update to a different version.";
            error.Actions.Add(new ErrorAction("Ignore", "Ignore this plugin from now on.", true, () => RhinoApp.WriteLine("Ignore")));
            error.Actions.Add(new ErrorAction("Remove", "Uninstall this plugin.", true, () => RhinoApp.WriteLine("Uninstall")));
            error.Actions.Add(new ErrorAction("Update", "Update this plugin to the newest version.", true, () => RhinoApp.WriteLine("Update")));
        }

        /// <summary>
        /// The Remove action is only offered when the plugin came from the custom plugin list,
        /// because that is what UninstallCustomPlugin removes it from.
        /// </summary>
        private static void DescribeRuntimeFailure(Error error, FailureInfo info)
        {
            error.Explanation = info.Reason + Environment.NewLine +
                "Rhino can be started in either .NET Framework or .NET Core mode, and an assembly can only be loaded by the mode it was built for. Plugins which support both modes ship one copy per mode, and Grasshopper picks whichever copy fits the running mode. This plugin has no copy for the mode Rhino is running in now.";
            error.Suggestions = "You can install a build of this plugin for the current mode, restart Rhino in the mode this plugin was built for, or ask the developer of the plugin to ship a build for both modes.";
            if (PluginServer.IsCustomPlugin(info.Location))
            {
                error.Actions.Add(new ErrorAction("Remove", "Remove this plugin from the custom plugin list.", true,
                    () => PluginServer.UninstallCustomPlugin(info.Location)));
            }
        }

        /// <summary>
        /// LikelySamePlugin decides whether the conflict is described as two versions of one plugin
        /// or as two unrelated plugins.
        /// </summary>
        private static void DescribeConflictFailure(Error error, FailureInfo info)
        {
            string likelihood = info.Conflict.LikelySamePlugin
                ? "It appears two versions of the same plugin are installed side by side."
                : "Two seemingly unrelated plugins claim the same ID, which points to a mistake by one of the plugin developers.";
            error.Explanation = info.Reason + Environment.NewLine +
                "Plugin IDs must be unique, so when two installed plugins share the same ID, only one of them can be loaded. " + likelihood;

            // Custom-list plugins return early with only a Remove action, so the Package Manager
            // suggestion is only added for other plugins.
            if (PluginServer.IsCustomPlugin(info.Location))
            {
                error.Suggestions = "This plugin is loaded via the custom plugin list. You can remove it from that list to resolve the conflict, the plugin file itself will remain on the disk.";
                error.Actions.Add(new ErrorAction("Remove", "Remove this plugin from the custom plugin list.", true,
                    () => PluginServer.UninstallCustomPlugin(info.Location)));
                return;
            }

            error.Suggestions = "If this plugin was installed via the Package Manager, you can uninstall it or switch to a different version there. Such changes require a Rhino restart to take effect.";
            // AsyncInvoke queues the script on the UI thread instead of running it inside the
            // action callback.
            error.Actions.Add(new ErrorAction("Packages", "Show the Rhino Package Manager.", true,
                () => Application.Instance.AsyncInvoke(() => RhinoApp.RunScript("_PackageManager", false))));
        }

        private void LoadedButtonHandler(Plugin plugin)
        {
            Folders.ShowFileInOsFileViewer(plugin.Location);
        }

        private void VersionButtonHandler(Plugin plugin)
        {
            MessageBox.Show("TODO: show versioning history.", "Loaded Plugin", MessageBoxType.Information);
        }

        /// <summary>
        /// Asks for one existing rhp or dll file. It then refuses paths that are already known as
        /// core, fringe or custom assemblies, checked in that order with separate messages. The
        /// comparison is ordinal and case-sensitive, so only an identical path string counts as
        /// already installed.
        /// </summary>
        private void InstallButtonHandler()
        {
            var dialog = new global::Eto.Forms.OpenFileDialog
            {
                Title = "Grasshopper 2.0 compatible plugin to install",
                CheckFileExists = true,
                MultiSelect = false
            };
            dialog.Filters.Add(new FileFilter("Plugin File", ".rhp"));
            dialog.Filters.Add(new FileFilter(".NET Assembly", ".dll"));

            if (dialog.ShowDialog(this) != DialogResult.Ok)
                return;

            string path = dialog.FileName;

            foreach (string core in PluginServer.ComponentAssemblies(PluginKind.CoreAssembly))
            {
                if (string.Equals(core, path))
                {
                    MessageBox.Show("You are not allowed to manually install core plugins that ship with Grasshopper 2.", "Plugin Conflict", MessageBoxType.Error);
                    return;
                }
            }
            foreach (string fringe in PluginServer.ComponentAssemblies(PluginKind.FringeAssembly))
            {
                if (string.Equals(fringe, path))
                {
                    MessageBox.Show("The selected plugin is already installed through regular channels.", "Plugin Conflict", MessageBoxType.Warning);
                    return;
                }
            }
            foreach (string custom in PluginServer.ComponentAssemblies(PluginKind.CustomAssembly))
            {
                if (string.Equals(custom, path))
                {
                    MessageBox.Show("The selected plugin has already been installed this way.", "Plugin Conflict", MessageBoxType.Warning);
                    return;
                }
            }

            // A null candidate means the chosen path is installed as it is. A Refusal stops the
            // install. Answering Yes to a Question switches the install to the Alternative path,
            // while No keeps the original path and still installs it.
            PluginInstallCandidate candidate = PluginServer.InspectCustomPlugin(path);
            if (candidate != null)
            {
                if (candidate.Refusal != null)
                {
                    MessageBox.Show(this, candidate.Refusal, "Plugin Runtime", MessageBoxType.Error);
                    return;
                }
                if (candidate.Question != null &&
                    MessageBox.Show(this, candidate.Question, "Plugin Runtime", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default) == DialogResult.Yes)
                {
                    path = candidate.Alternative;
                }
            }

            // FailureKind.None means success, and any other kind is reported as a formatted
            // sentence about the failure.
            FailureKind failure = PluginServer.InstallCustomPlugin(path);
            if (failure != FailureKind.None)
            {
                MessageBox.Show(this, "The plugin " + FailureInfo.FormatFailureKind(failure) + " " + FailureInfo.ExplainFailureKind(failure), "Plugin Installation Failed", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Blank locations are ignored. A null description from DescribeUninstall means no
        /// uninstall route is known.
        /// </summary>
        private void UninstallHandler(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
                return;

            string fileName = Path.GetFileName(location);
            string description = PluginServer.DescribeUninstall(location);
            if (description == null)
            {
                MessageBox.Show(this, "Grasshopper does not know how to uninstall '" + fileName + "'. It was not installed as a custom plugin, and it does not live in a Yak package. Remove it wherever it was installed from.", "Uninstall Plugin", MessageBoxType.Warning);
                return;
            }

            // The confirmation defaults to No, so dismissing it leaves the plugin installed.
            if (MessageBox.Show(this, description, "Uninstall Plugin", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No) != DialogResult.Yes)
                return;

            // UninstallPlugin reports failure through its return value, with the failure message
            // in the out string.
            if (!PluginServer.UninstallPlugin(location, out string failure))
                MessageBox.Show(this, failure, "Plugin Uninstall Failed", MessageBoxType.Error);
        }

        private void MouseEnterHandler(object sender, MouseEventArgs e)
        {
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // Pressing any mouse button cancels a pending tooltip dwell.
            if (e.Buttons != MouseButtons.None)
            {
                _dwellRecord?.Stop();
                _dwellRecord = null;
            }

            MouseDwellRecord record = _dwellRecord;
            // While a dwell is pending and the pointer is away from its recorded point, the
            // pending record is left as it is.
            if (record != null && record.Point.Distance(e.Location) > 0f)
                return;

            _dwellRecord?.Stop();
            // Otherwise the old record is stopped and a new one starts at the current point,
            // calling DwellRecordCallback after 300 ms.
            _dwellRecord = new MouseDwellRecord(e.Location, TimeSpan.FromMilliseconds(300), DwellRecordCallback);
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            _dwellRecord?.Stop();
            _dwellRecord = null;
        }

        /// <summary>
        /// Clears the record first, so the next move starts a new dwell. It then reads the current
        /// mouse position instead of the recorded point and shows the tooltip for whichever button
        /// lies under it, using the same kinds as MouseDownHandler.
        /// </summary>
        private void DwellRecordCallback()
        {
            _dwellRecord?.Stop();
            _dwellRecord = null;

            PointF location = PointFromScreen(Mouse.Position);
            if (FindButtonAt(location, out _, out PluginStoreButton button))
            {
                switch (button.Kind.ToLowerInvariant())
                {
                    case "scoped":
                        ShowScopedTooltip(button);
                        return;
                    case "failedlocation":
                        ShowFailedLocationTooltip(button);
                        return;
                    case "failedinfo":
                        ShowFailedInfoTooltip(button);
                        return;
                    case "loaded":
                        ShowLoadedTooltip(button);
                        return;
                    case "version":
                        ShowLoadedVersionTooltip(button);
                        return;
                    case "install":
                        ShowCustomInstallTooltip(button);
                        return;
                    case "uninstall":
                        ShowUninstallTooltip(button);
                        return;
                    default:
                        return;
                }
            }
        }

        private void ShowScopedTooltip(PluginStoreButton button)
        {
            // The as-cast with an empty fallback turns missing or non-string Data into an empty
            // file name rather than an exception.
            string path = button.Data as string ?? string.Empty;
            string fileName = Path.GetFileName(path);
            IIcon icon = AbstractIcon.FromName("ScopedPlugin");
            string text = "The file '" + fileName + "' has been identified as a potential Grasshopper plugin." + Environment.NewLine + "Click here to try and load it.";
            Frame.Show(icon, "Load plugin", text, new LazyStrings((LazyString)("Path: " + path), null), false, false);
        }

        private void ShowFailedLocationTooltip(PluginStoreButton button)
        {
            string path = button.Data as string ?? string.Empty;
            string fileName = Path.GetFileName(path);
            IIcon icon = AbstractIcon.FromName("FailedPlugin");
            string text = "plugin file '" + fileName + "' could not be loaded. Click here to navigate to the file.";
            Frame.Show(icon, "View plugin file", text, new LazyStrings((LazyString)("Path: " + path), null), false, false);
        }

        private void ShowFailedInfoTooltip(PluginStoreButton button)
        {
            // Missing Data falls back to FailureInfo.Empty, and a location that Path.GetFileName
            // throws on shows a placeholder name instead.
            FailureInfo info = button.Data as FailureInfo ?? FailureInfo.Empty;
            string fileName;
            try
            {
                fileName = Path.GetFileName(info.Location);
            }
            catch
            {
                fileName = "invalid location";
            }
            IIcon icon = AbstractIcon.FromName("FailedPlugin");
            string text = "plugin file '" + fileName + "' could not be loaded. Click here to see the errors.";
            Frame.Show(icon, "View loading errors", text, new LazyStrings((LazyString)("Failure reason: " + info.Reason), null), false, false);
        }

        private void ShowLoadedTooltip(PluginStoreButton button)
        {
            // No tooltip is shown when Data is not a Plugin.
            if (button.Data is Plugin plugin)
            {
                IIcon icon = AbstractIcon.FromName("LoadedPlugin");
                string text = "plugin '" + plugin.Name + "' has been loaded successfully." + Environment.NewLine + "Click here to inspect its contents.";
                Frame.Show(icon, "Explore plugin", text, new LazyStrings((LazyString)("Full path: " + plugin.Location), null), false, false);
            }
        }

        private void ShowLoadedVersionTooltip(PluginStoreButton button)
        {
            if (button.Data is Plugin plugin)
            {
                IIcon icon = AbstractIcon.FromName("LoadedPlugin");
                string text = "Click here to inspect the release history of the '" + plugin.Name + "' plugin.";
                Frame.Show(icon, "Release history", text, new LazyStrings((LazyString)("Full path: " + plugin.Location), null), false, false);
            }
        }

        private void ShowCustomInstallTooltip(PluginStoreButton button)
        {
            string text = "Select an RHP or DLL file to load as a Grasshopper plugin." + Environment.NewLine + "This is primarily a handy feature for plugin developers.";
            // This tooltip has no path details, so it uses the overload without LazyStrings.
            Frame.Show(StandardIcons.Add(null), "Install plugin", text, false, false);
        }

        private void ShowUninstallTooltip(PluginStoreButton button)
        {
            string path = button.Data as string ?? string.Empty;
            string fileName = Path.GetFileName(path);
            // Yak packages are described by package name, because uninstalling them removes every
            // version. Other files are described by file name.
            string text = YakBridge.IsYakPackage(path, out string packageName)
                ? "Uninstall the '" + packageName + "' package, deleting every version of it."
                : "Remove the '" + fileName + "' plugin from the start-up loading list.";
            Frame.Show(StandardIcons.Delete(null), "Uninstall plugin", text, new LazyStrings((LazyString)("Path: " + path), null), false, false);
        }

        /// <summary>
        /// Painting is delegated to the row item along with the background colour for this cell's
        /// state, and items of other types paint nothing.
        /// </summary>
        private void PaintTypeCell(object sender, CellPaintEventArgs e)
        {
            if (e.Item is PluginStoreAbstractItem item)
                item.PaintTypeCell(e, e.CellBackColor(this));
        }

        /// <summary>
        /// Uses the same delegation as PaintTypeCell, but for the State column.
        /// </summary>
        private void PaintStateCell(object sender, CellPaintEventArgs e)
        {
            if (e.Item is PluginStoreAbstractItem item)
                item.PaintStateCell(e, e.CellBackColor(this));
        }

        /// <summary>
        /// Shows a plugin grid, together with a search box, in a new form.
        /// </summary>
        public static Form ShowInForm(string title = null, bool autoUpdate = true, PluginStoreFilter filter = PluginStoreFilter.Full)
        {
            // The search box sits above the grid, and the grid takes the remaining height. The
            // form is shown without blocking, owned by Rhino's main window, and is returned to the
            // caller.
            var searchBox = new TextBox { PlaceholderText = "Filter", TextAlignment = TextAlignment.Center };
            var treeView = new PluginServerGridView(autoUpdate, filter);

            var layout = new StackLayout
            {
                Spacing = 5,
                Padding = 5,
                Orientation = Orientation.Vertical,
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            layout.Items.Add(new StackLayoutItem(searchBox, false));
            layout.Items.Add(new StackLayoutItem(treeView, true));

            // Each edit rebuilds the filter from the whole text, using Store as the source.
            searchBox.TextChanged += (sender, e) => SearchChangedHandler(searchBox.Text, treeView);

            var form = new Form
            {
                Title = title ?? "Grasshopper 2.0 plugin Viewer",
                ShowInTaskbar = false,
                Maximizable = false,
                Minimizable = false,
                Content = layout,
                ClientSize = new Size(600, 600),
                Owner = RhinoEtoApp.MainWindow
            };
            form.Show();
            return form;
        }

        /// <summary>
        /// Blank text restores the full Store. Otherwise the text is split on spaces and each word
        /// is padded with leading and trailing '*' unless it already starts or ends with '*' or
        /// '?'. For example, "mesh ?ool" becomes "*mesh*" and "?ool*". An item must match every
        /// word.
        /// </summary>
        private static void SearchChangedHandler(string search, PluginServerGridView grid)
        {
            if (string.IsNullOrWhiteSpace(search))
            {
                grid.DataStore = grid.Store;
                return;
            }

            string[] words = search.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (!words[i].StartsWith("*") && !words[i].StartsWith("?"))
                    words[i] = "*" + words[i];
            }
            for (int i = 0; i < words.Length; i++)
            {
                if (!words[i].EndsWith("*") && !words[i].EndsWith("?"))
                    words[i] = words[i] + "*";
            }

            var matches = new List<TreeGridItem>();
            // Matching always starts from the top-level items of Store, not the current DataStore,
            // so narrowing or widening the search works on the full tree.
            for (int i = 0; i < grid.Store.Count; i++)
            {
                if (grid.Store[i] is TreeGridItem item)
                    FindAndAppendItems(words, item, matches);
            }

            grid.DataStore = new SearchStore(matches);
        }

        /// <summary>
        /// Walks the tree depth first and adds a parent before its children. Children are searched
        /// whether or not their parent matched, so both can appear, and items that are not
        /// PluginStoreAbstractItem are not tested but their children still are.
        /// </summary>
        private static void FindAndAppendItems(string[] words, TreeGridItem item, List<TreeGridItem> list)
        {
            if (item is PluginStoreAbstractItem storeItem)
            {
                string text = storeItem.AsString();
                bool match = true;
                foreach (string word in words)
                {
                    // Case-insensitive wildcard test against the item's text, stopping at the
                    // first word that fails.
                    if (!text.WildcardMatch(word, StringComparison.OrdinalIgnoreCase))
                    {
                        match = false;
                        break;
                    }
                }
                // The item's AsIsolated form is added rather than the item itself, because the
                // results are shown as a flat list.
                if (match)
                    list.Add((TreeGridItem)storeItem.AsIsolated());
            }

            foreach (ITreeGridItem child in item.Children)
            {
                if (child is TreeGridItem childItem)
                    FindAndAppendItems(words, childItem, list);
            }
        }

        /// <summary>
        /// Flat store of matches in the order they were found, exposed only through explicit
        /// IDataStore members for indexing and count.
        /// </summary>
        private sealed class SearchStore : ITreeGridStore<ITreeGridItem>, IDataStore<ITreeGridItem>
        {
            private readonly ITreeGridItem[] _items;

            public SearchStore(IEnumerable<ITreeGridItem> items)
            {
                _items = ArrayEx.ToArrayUnsafe(items);
            }

            ITreeGridItem IDataStore<ITreeGridItem>.this[int index] => _items[index];

            int IDataStore<ITreeGridItem>.Count => _items.Length;
        }
    }
}
