using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Toolbars
{
    /// <summary>
    /// Hooks one toolbar control so that a right-button double-click while Ctrl and Shift are held
    /// records the bitmap id of the item under the cursor, both to the Rhino command line and to a
    /// text file.
    /// </summary>
    class DarkModeUseSameImageHook
    {
        public DarkModeUseSameImageHook(ToolBarControl control)
        {
            Control = control;
            control.DoubleClick += OnDoubleClick;
        }

        /// <summary>
        /// Static, so every hook adds to the same running number printed before each logged id,
        /// repeats included.
        /// </summary>
        static int _writeCount;

        ToolBarControl Control { get; }

        void OnDoubleClick(object sender, System.EventArgs e)
        {
            var cea = e as MouseEventArgs;
            if (cea is null || cea.Button != MouseButtons.Right)
                return;

            if (RhInteropServices.GetKeyState(Keys.ControlKey).IsPressed &&
                RhInteropServices.GetKeyState(Keys.ShiftKey).IsPressed)
            {
                // Log Icon
                LogItem(Control.EmbeddedToolBar.ItemFrom(Control.ItemIndexFromPoint(cea.Location)));
            }
        }

        void LogItem(ToolBarItem item)
        {
            if (item is null)
                return;

            // The left macro's bitmap id is used first; the right macro's is tried only when that
            // id is empty.
            var bmId = item.LeftMacro?.BitmapId ?? Guid.Empty;

            if (bmId == Guid.Empty)
                bmId = item.RightMacro.BitmapId;

            if (bmId == Guid.Empty)
                return;

            if (_loggedItems.Contains(bmId))
            {
                Rhino.RhinoApp.WriteLine($"{++_writeCount}->Previously identified->{bmId}");
                return;
            }

            // Loading the file before appending keeps ids written in earlier sessions from being
            // added again.
            ImportLog();

            using (var sw = File.AppendText(FileName))
            {
                sw.WriteLine(bmId.ToString());
                _loggedItems.Add(bmId);

                Rhino.RhinoApp.WriteLine($"{++_writeCount}->{bmId}");
            }
        }

        void ImportLog()
        {
            // The file is read only while the in-memory list is empty, so in practice it loads
            // once.
            if (_loggedItems.Count > 0 || !File.Exists(FileName))
                return;

            var lines = File.ReadAllLines(FileName);
            if (lines is null)
                return;

            foreach(var line in lines)
            {
                try
                {
                    // Lines that do not parse as a Guid are skipped.
                    if(Guid.TryParse(line, out var guid))
                    {
                        _loggedItems.Add(guid);
                    }
                }
                catch
                {
                }
            }
        }

        static string FilePath
        {
            get
            {
                var datFolder = Rhino.ApplicationSettings.FileSettings.GetDataFolder(true);
                return !string.IsNullOrEmpty(datFolder)
                    ? Path.Combine(datFolder, "settings")
                    : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        /// <summary>
        /// Computed once, when the type is first used, so later changes to the data folder are not
        /// seen.
        /// </summary>
        static string FileName { get; } = Path.Combine(FilePath, "use_pdf_in_dark_mode.txt");
        /// <summary>
        /// Shared by all hooks and kept in step with the file's contents.
        /// </summary>
        static readonly List<Guid> _loggedItems = new List<Guid>();
    }
}
