/*
 * A resizable window that shows log output in a LogsTerminal. A Logs menu bar and a right-click
 * menu both offer save, copy and clear. A window opened without contents listens for new logs
 * while shown. A window opened with contents shows that text and never listens. Closing is
 * cancelled and the window is only hidden, so the same instance can be shown again, and listening
 * resumes on show. Theme updates are passed on to the terminal.
 */
namespace RhinoCodeEditor.Logger {
    internal class RCL : RhinoCodeEditor.Components.BaseForm
    {
        private readonly Eto.Forms.ButtonMenuItem _copyContentsMenuItem;
        private readonly Eto.Forms.ButtonMenuItem _saveContentsMenuItem;
        private readonly Eto.Forms.ButtonMenuItem _clearContentsMenuItem;
        /// <summary>
        /// Set only by the constructor that takes contents, after the base constructor has
        /// finished.
        /// </summary>
        private readonly bool _fixedContents;
        private readonly RhinoCodeEditor.Controls.LogsTerminal _logsTerminal = new RhinoCodeEditor.Controls.LogsTerminal();
        private readonly Eto.Forms.ContextMenu _contextMenu = new Eto.Forms.ContextMenu();
        /// <summary>
        /// Each window has its own command instances; the menu bar and the context menu create
        /// items from the same command, so both run one handler.
        /// </summary>
        public Eto.Forms.Command CopyContentsCommand { get; } = new RCL.LogConsoleCommand() {ID = "logConsole.copyContents", MenuText = "Copy Contents", ToolTip = "Copy log viewer contents"};
        public Eto.Forms.Command SaveContentsCommand { get; } = new RCL.LogConsoleCommand() {ID = "logConsole.saveContents", MenuText = "Save Contents", ToolTip = "Save log viewer contents into a log file"};
        public Eto.Forms.Command ClearContentsCommand { get; } = new RCL.LogConsoleCommand() {ID = "logConsole.clearContents", MenuText = "Clear Logs", ToolTip = "Clear log viewer contents"};

        public static RhinoCodeEditor.Logger.RCL Open(Eto.Forms.Window owner)
        {
            var console = new RCL(owner);
            console.Show();
            return console;
        }

        public static RhinoCodeEditor.Logger.RCL Open(Eto.Forms.Window owner, string contents)
        {
            var console = new RCL(owner, contents);
            console.Show();
            return console;
        }

        private RCL(Eto.Forms.Window owner) : base(owner)
        {
            Size = new Eto.Drawing.Size(800, 500);
            Resizable = true;
            Title = "RhinoCode Logs";
            Content = _logsTerminal;
            CompactTitleBar = true;

            SaveContentsCommand.Executed += SaveContentsClicked;
            CopyContentsCommand.Executed += CopyContentsClicked;
            ClearContentsCommand.Executed += ClearContentsClicked;

            // The context menu items are kept in fields, while the menu bar below gets separate
            // items from new CreateMenuItem calls.
            _saveContentsMenuItem = SaveContentsCommand.CreateMenuItem() as Eto.Forms.ButtonMenuItem;
            _copyContentsMenuItem = CopyContentsCommand.CreateMenuItem() as Eto.Forms.ButtonMenuItem;
            _clearContentsMenuItem = ClearContentsCommand.CreateMenuItem() as Eto.Forms.ButtonMenuItem;

            _contextMenu.Items.Add(_saveContentsMenuItem);
            _contextMenu.Items.Add(new Eto.Forms.SeparatorMenuItem());
            _contextMenu.Items.Add(_copyContentsMenuItem);
            _contextMenu.Items.Add(_clearContentsMenuItem);

            Menu = new Eto.Forms.MenuBar
            {
                Items =
                {
                    new Eto.Forms.ButtonMenuItem
                    {
                        Text = "Logs",
                        Items =
                        {
                            SaveContentsCommand.CreateMenuItem(),
                            new Eto.Forms.SeparatorMenuItem(),
                            CopyContentsCommand.CreateMenuItem(),
                            ClearContentsCommand.CreateMenuItem(),
                        }
                    }
                }
            };

            _logsTerminal.ContextMenu += OnLogsTerminalContextMenu;

            UpdateTheme();
        }

        /// <summary>
        /// Chains to the base constructor first, so the terminal, menus and theme exist before the
        /// text is written.
        /// </summary>
        private RCL(Eto.Forms.Window owner, string contents) : this(owner)
        {
            _logsTerminal.Write(contents);
            // With this set, OnShown never turns listening on, so later logs cannot append to the
            // given contents.
            _fixedContents = true;
        }

        /// <summary>
        /// Replaces Content with a table that puts a centered label of header height above the same
        /// terminal.
        /// </summary>
        public void SetMessage(string message)
        {
            var layout = new Eto.Forms.TableLayout();
            layout.Rows.Add(new Eto.Forms.Label
            {
                Text = message,
                Height = RhinoCodeEditor.UI.Theme.HeaderHeight,
                TextAlignment = Eto.Forms.TextAlignment.Center,
            });
            layout.Rows.Add(_logsTerminal);
            Content = layout;
        }

        private void CopyContentsClicked(object sender, global::System.EventArgs e)
        {
            _logsTerminal.CopyLogs();
        }

        private void SaveContentsClicked(object sender, global::System.EventArgs e)
        {
            // With no local storage site, the save does nothing.
            Rhino.Runtime.Code.Storage.IStorageSite site = Rhino.Runtime.Code.RhinoCode.StorageSites.LocalSite<Eto.Forms.Form>();
            if (site is null)
                return;

            // The site context is disposed when the block ends, after any store.
            using (Rhino.Runtime.Code.Storage.IStorageSiteContext context = site.Open<Eto.Forms.Form>(this, RhinoCodeEditor.UI.ThemeRegistry.StorageSiteTheme))
            {
                Rhino.Runtime.Code.Storage.IStorageFilter filter = new Rhino.Runtime.Code.Storage.StorageExtensionFilter("Log File (*.log)", "log");
                Rhino.Runtime.Code.Storage.IStorage storage = context.Store(filter, "Save Logs", "ScriptEditor");
                // When Store returns null, nothing is written.
                if (storage != null)
                {
                    storage.Store(new Rhino.Runtime.Code.Storage.StorageCharData(_logsTerminal.Text, (global::System.Text.Encoding)null));
                }
            }
        }

        private void ClearContentsClicked(object sender, global::System.EventArgs e)
        {
            _logsTerminal.ClearLogs();
        }

        private void OnLogsTerminalContextMenu(object sender, Eto.Forms.MouseEventArgs e)
        {
            // Shows the menu for any context-menu event, without reading the mouse arguments.
            _contextMenu.Show();
        }

        public override void UpdateTheme()
        {
            base.UpdateTheme();
            _logsTerminal.UpdateTheme();
        }

        protected override void OnShown(global::System.EventArgs e)
        {
            base.OnShown(e);
            if (!_fixedContents)
                _logsTerminal.Listening = true;
        }

        protected override void OnClosing(global::System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Hiding and cancelling keeps the form and its terminal alive for the next Show.
            Visible = false;
            e.Cancel = true;
            // Windows with fixed contents never started listening, so only live windows stop here.
            if (!_fixedContents)
                _logsTerminal.Listening = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the handler that ties the terminal's event back to this form.
                _logsTerminal.ContextMenu -= OnLogsTerminalContextMenu;
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// A plain BaseCommand subclass, used only to build the three log commands.
        /// </summary>
        private class LogConsoleCommand : RhinoCodeEditor.Commands.BaseCommand {
            public LogConsoleCommand() {}
        }
    }
} // end of namespace RhinoCodeEditor.Logger
