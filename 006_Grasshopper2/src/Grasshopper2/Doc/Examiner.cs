/*
 * Loads a Grasshopper IO archive, or wraps a single serialised node in a new archive, and shows
 * its contents either as indented text on the Rhino command line or as a three-column tree grid of
 * location, type and value. Both views walk the archive with Archive.EnumerateAndExecute. Its root
 * and node callbacks hand on a token that their children receive as incoming: an indent level for
 * the console, and the parent grid row for the UI. In the UI, ArchiveStore builds every row once,
 * collects string items with code-like names as suspicious, and the cell-formatting handlers
 * colour rows by row class and data type. Selecting two rows and using the context menu opens a
 * second grid, built by ComparisonStore, which pairs up the rows by position and marks where they
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.UI;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// A utility class that reads a Gh#IO file and presents it in a table.
    /// </summary>
    public sealed class Examiner
    {
        /// <summary>
        /// Cell fonts shared by both grids; location and value text use the same plain style, type
        /// and message text use italics, and monoFont is only for rows flagged as code-like.
        /// </summary>
        readonly Font locFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
        readonly Font typFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
        readonly Font valFont = StandardFonts.Sans(FontSize.Normal, FontStyle.None);
        readonly Font msgFont = StandardFonts.Sans(FontSize.Normal, FontStyle.Italic);
        readonly Font monoFont = StandardFonts.Mono(FontSize.Normal, FontStyle.None);

        /// <summary>
        /// Create an <see cref="Examiner"/> from a path. The specified file can either
        /// be a .Gh# archive or a serialised node.
        /// </summary>
        public Examiner(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            // The extension alone picks the reading route: these three are read as full archives,
            // and any other file is treated as one serialised node.
            if (path.EndsWith(".ghz", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".ghbackup", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".ghautosave", StringComparison.OrdinalIgnoreCase))
            {
                Archive = Archive.Read(path);
            }
            else
            {
                // The as-cast yields null when the file's top object is not a Node.
                Node node = GrasshopperIO.IO.ReadNodeFromFile(path) as Node;
                Archive = new Archive(path);
                // The wrapper archive has no archive file on disk, so this note records where its
                // single root came from; the note later appears as a Note row in the UI.
                Archive.RecordNote("This archive was created as a wrapper around a serialised node at '" + path + "'.");
                Archive.AddRoot("file.root", node);
            }
        }

        /// <summary>
        /// Gets the file path that this <see cref="Examiner"/> is examining.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Gets the <see cref="GrasshopperIO.DataBase.Archive"/> that was read.
        /// </summary>
        public Archive Archive { get; }

        /// <summary>
        /// Shows the examination report in the console.
        /// </summary>
        public void ShowInConsole()
        {
            // The five callbacks handle text entries, binary entries, roots, nodes and items, in
            // that argument order.
            Archive.EnumerateAndExecute(TextMethodConsole, DataMethodConsole, RootMethodConsole, NodeMethodConsole, ItemMethodConsole);
        }

        private void TextMethodConsole(string path, string text)
        {
            Rhino.RhinoApp.WriteLine("Text content encountered in archive: " + path);
            // Texts of up to 20 characters are printed whole; longer ones are cut to their first
            // 20 characters plus an ellipsis.
            if (text.Length <= 20)
            {
                Rhino.RhinoApp.WriteLine(text);
            }
            else
            {
                Rhino.RhinoApp.WriteLine(text.Substring(0, 20) + "…");
            }
        }

        private void DataMethodConsole(string path, byte[] data)
        {
            Rhino.RhinoApp.WriteLine("Data content encountered in archive: " + path);
            Rhino.RhinoApp.WriteLine($"Data array contains {data.Length} bytes.");
            // Prints bytes as unpadded hex on one line; i runs to 20 before the ellipsis, so at
            // most 21 bytes are shown, and an array of exactly 21 bytes gets no ellipsis.
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 20)
                {
                    Rhino.RhinoApp.WriteLine("…");
                    break;
                }
                else
                {
                    Rhino.RhinoApp.Write($"{data[i]:X} ");
                }
            }
        }

        private bool RootMethodConsole(string path, Node root, out object token)
        {
            Rhino.RhinoApp.WriteLine("Root node encountered in archive: " + path);
            // The token 1 is the indent level that NodeMethodConsole and ItemMethodConsole read
            // back as incoming, so nodes directly under a root are indented by two spaces.
            token = 1;
            return true;
        }

        private bool NodeMethodConsole(Node node, object incoming, out object outgoing)
        {
            // incoming must be the int set by the root or parent node; each level adds two spaces
            // and passes level + 1 to its children, so a node at level 2 is indented four spaces
            // and its items six.
            int level = (int)incoming;
            string ind = new string(' ', level * 2);
            Rhino.RhinoApp.WriteLine($"{ind}node encountered in archive: {node.Name}");
            outgoing = level + 1;
            return true;
        }

        private void ItemMethodConsole(Item item, object incoming)
        {
            // Items are indented by the level their parent node handed down, one step deeper than
            // that node itself.
            int level = (int)incoming;
            string ind = new string(' ', level * 2);
            Rhino.RhinoApp.WriteLine($"{ind}{item.Name} = {item.Value.RawData}");
        }

        private TreeGridView CreateStandardTreeGrid()
        {
            // Builds the three-column grid used by both the archive view and the comparison view;
            // the cell indices 0, 1 and 2 read the first, second and third entry of each
            // TreeGridItem's values.
            TreeGridView tree = new TreeGridView
            {
                GridLines = GridLines.Horizontal,
                AllowEmptySelection = true,
                BackgroundColor = OpenColor.Gray2,
                AllowColumnReordering = false,
                AllowMultipleSelection = false
            };
            // The Value column is not auto-sized, so it is refitted to the leftover width whenever
            // rows expand or collapse or the grid is resized.
            tree.Expanded += (a, b) => { AutoResizeThirdColumn(tree); };
            tree.Collapsed += (a, b) => { AutoResizeThirdColumn(tree); };
            tree.SizeChanged += (a, b) => { AutoResizeThirdColumn(tree); };

            TextBoxCell fileCell = new TextBoxCell(0) { TextAlignment = TextAlignment.Left };
            TextBoxCell typeCell = new TextBoxCell(1) { TextAlignment = TextAlignment.Right };
            TextBoxCell dataCell = new TextBoxCell(2) { TextAlignment = TextAlignment.Left };

            GridColumn fileColumn = new GridColumn() { AutoSize = true, Editable = false, DataCell = fileCell, HeaderText = "Location", Resizable = true, Sortable = false };
            GridColumn typeColumn = new GridColumn() { AutoSize = true, Editable = false, DataCell = typeCell, HeaderText = "Type", Resizable = false, Sortable = false };
            // Only the Value column has AutoSize off, leaving its width to AutoResizeThirdColumn.
            GridColumn dataColumn = new GridColumn() { AutoSize = false, Editable = false, DataCell = dataCell, HeaderText = "Value", Resizable = false, Sortable = false };
            tree.Columns.Add(fileColumn);
            tree.Columns.Add(typeColumn);
            tree.Columns.Add(dataColumn);
            return tree;
        }

        /// <summary>
        /// Show the examination report in a special UI.
        /// </summary>
        public void ShowInUi()
        {
            TreeGridView tree = CreateStandardTreeGrid();
            // Multiple selection is turned on here so that two rows can be picked for the Compare
            // Nodes command.
            tree.AllowMultipleSelection = true;
            tree.CellFormatting += TreeCellFormattingHandler;
            tree.CellDoubleClick += TreeCellDoubleClickHandler;
            tree.MouseDown += TreeMouseDownHandler;
            // All rows are built in the ArchiveStore constructor, before the window is shown.
            tree.DataStore = new ArchiveStore(Archive);

            Form win = new Form
            {
                Owner = Rhino.UI.RhinoEtoApp.MainWindow,
                Size = new Size(500, 800),
                Resizable = true,
                Title = "Archive: " + Archive.Location,
                Content = tree
            };
            win.Show();
        }

        private void AutoResizeThirdColumn(TreeGridView tree)
        {
            int col3 = tree.Columns[2].Width;
            // Leftover width after the first two columns and a 20 pixel margin; for a 500 wide
            // grid with columns of 200 and 80 the Value column becomes 200.
            int width = tree.Width - (tree.Columns[0].Width + tree.Columns[1].Width + 20);
            // When less than 20 pixels remain, the current width is kept rather than shrinking the
            // column to almost nothing.
            if (width < 20)
            {
                return;
            }

            // The width is only assigned when it differs from the current one.
            if (col3 != width)
            {
                tree.Columns[2].Width = width;
            }
        }

        private void TreeMouseDownHandler(object sender, MouseEventArgs e)
        {
            // Only the alternate (right) button opens the menu; any other click is left to the
            // grid.
            if (e.Buttons == MouseButtons.Alternate)
            {
                TreeGridView tree = sender as TreeGridView;
                if (tree != null)
                {
                    int numSelected = tree.SelectedItems.Count();
                    ContextMenu menu = new ContextMenu();
                    Command comp = Cmd.Create("Compare Nodes", "Compare the selected nodes in a separate window.", CompareNodesHandler);
                    // The command is always listed but is only enabled when exactly two rows are
                    // selected.
                    comp.Enabled = numSelected == 2;
                    // The grid travels on the command's Tag because CompareNodesHandler only
                    // receives the command as its sender.
                    comp.Tag = tree;
                    menu.Items.Add(comp, 0);
                    menu.Show();
                    e.Handled = true;
                }
            }
        }

        private void CompareNodesHandler(object sender, EventArgs e)
        {
            Command cmd = sender as Command;
            if (cmd != null)
            {
                TreeGridView tree = cmd.Tag as TreeGridView;
                if (tree != null)
                {
                    TreeGridView comparison = CreateStandardTreeGrid();
                    comparison.CellFormatting += ComparisonCellFormattingHandler;

                    // Selected entries that are not TreeGridItems become null, which
                    // ComparisonStore shows as "∅".
                    var selection = tree.SelectedItems.ToArray().Convert(i => i as TreeGridItem);
                    // The comparison is computed once from the selection at the moment of the
                    // click; later changes to the archive grid do not update it.
                    comparison.DataStore = new ComparisonStore(selection);

                    Form win = new Form
                    {
                        Owner = Rhino.UI.RhinoEtoApp.MainWindow,
                        Size = new Size(500, 800),
                        Resizable = true,
                        Title = "Node Comparison",
                        Content = comparison
                    };
                    win.Show();
                }
            }
        }

        private void TreeCellDoubleClickHandler(object sender, GridCellMouseEventArgs e)
        {
            // Security rows show their full, unabbreviated text in a dialog, since the grid cell
            // holds at most 40 characters.
            SecurityItem sec = e.Item as SecurityItem;
            if (sec != null)
            {
                Rhino.UI.Dialogs.ShowTextDialog(sec.Data, "Suspicious Data");
                e.Handled = true;
                return;
            }

            TreeGridItem item = e.Item as TreeGridItem;
            // Image rows are recognised by the "image" string in their Type column, which
            // DataMethod sets from the entry's file extension; their Tag holds the raw bytes.
            if (item != null && item.GetValue(1).ToString() == "image")
            {
                var data = item.Tag as byte[];
                if (data != null)
                {
                    // The bitmap is disposed when the using block ends, so the preview must stay
                    // modal. A non-modal window would go on painting with a disposed bitmap.
                    // Data that failed to decode as an image opens no preview.
                    Bitmap bmp;
                    try { bmp = new Bitmap(data); }
                    catch { return; }
                    using (bmp)
                    {

                        Dialog win = new Dialog()
                        {
                            Width = 700,
                            Height = 500,
                            Resizable = true,
                            Minimizable = false,
                            Maximizable = false,
                            ShowInTaskbar = false,
                            Title = "Image Preview",
                            MinimumSize = new Size(100, 100),
                            WindowStyle = WindowStyle.Utility
                        };
                        // Centres the preview on the primary screen by offsetting the screen
                        // centre by half the dialog size.
                        win.Location = Screen.PrimaryScreen.Bounds.Center.ToPoint() - new Size(win.Width / 2, win.Height / 2);

                        Drawable panel = new Drawable();
                        win.Content = panel;

                        panel.Paint += (_, g) =>
                        {
                            var gfx = g.Graphics;
                            // Bounds are rebuilt on each paint from the panel's current size, so
                            // the image follows the resizable dialog.
                            var bounds = new RectangleF(0, 0, panel.Width, panel.Height);
                            gfx.Clear(SystemColors.Control);
                            gfx.FillMotif(bounds, MotifFlavour.Lines, MotifStrength.Medium, new Color(0, 0, 0, 0.1f));
                            // After a 10 pixel inset, ToInnerRectangle works out the drawing area
                            // from the bitmap's width and height, and a black border is drawn
                            // around it.
                            bounds = bounds.AdjustSides(-10);
                            bounds = bounds.ToInnerRectangle(new SizeF(bmp.Width, bmp.Height));
                            gfx.DrawImage(bmp, bounds);
                            gfx.DrawRectangle(Colors.Black, bounds);
                        };

                        win.ShowModal();
                    }
                    e.Handled = true;
                }
            }
        }

        private void TreeCellFormattingHandler(object sender, GridCellFormatEventArgs e)
        {
            // The order of these checks matters: the Type column is styled first, so the Type
            // cells of error, warning, note and security rows keep the plain gray style, while
            // their other cells take the message colours.
            if (e.Column.HeaderText.Equals("Type", StringComparison.OrdinalIgnoreCase))
            {
                e.BackgroundColor = OpenColor.Gray2;
                e.ForegroundColor = OpenColor.Gray6;
                e.Font = typFont;
            }
            else if (e.Item is ErrorItem)
            {
                e.BackgroundColor = OpenColor.Red7;
                e.ForegroundColor = OpenColor.Red0;
                e.Font = msgFont;
            }
            else if (e.Item is WarningItem)
            {
                e.BackgroundColor = OpenColor.Yellow8;
                e.ForegroundColor = OpenColor.Yellow1;
                e.Font = msgFont;
            }
            else if (e.Item is NoteItem)
            {
                e.BackgroundColor = OpenColor.Gray2;
                e.ForegroundColor = OpenColor.Gray5;
                e.Font = msgFont;
            }
            else if (e.Item is SecurityItem sec)
            {
                // Text literals get the yellow warning colours and code expressions orange.
                if (sec.Type == SecurityType.Text)
                {
                    e.BackgroundColor = OpenColor.Yellow8;
                    e.ForegroundColor = OpenColor.Yellow1;
                    e.Font = msgFont;
                }
                else
                {
                    e.BackgroundColor = OpenColor.Orange8;
                    e.ForegroundColor = OpenColor.Orange1;
                    e.Font = msgFont;
                }
            }
            else if (e.Column.HeaderText.Equals("Location", StringComparison.OrdinalIgnoreCase))
            {
                e.BackgroundColor = OpenColor.Gray2;
                e.ForegroundColor = OpenColor.Gray8;
                e.Font = locFont;
            }
            else
            {
                e.Font = valFont;
                e.BackgroundColor = OpenColor.Gray2;
                e.ForegroundColor = OpenColor.Gray8;
                ValueItem item = e.Item as ValueItem;
                if (item != null)
                {
                    // The Tag of a ValueItem is the archive Item it was built from; rows with a
                    // null or non-Item tag fall back to gray in EntryToColour.
                    var pair = EntryToColour(item.Tag as Item);
                    e.BackgroundColor = pair.Item1;
                    e.ForegroundColor = pair.Item2;
                    // Lines of archive text entries are marked code-like and drawn in the
                    // monospaced font.
                    if (item.CodeLike)
                    {
                        e.Font = monoFont;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a data type to a background and foreground colour pair, grouping related types:
        /// integers share cyan, floating and decimal types share lime, and date and version share
        /// green. A null entry or any type not listed gets the default gray pair.
        /// </summary>
        private static (Color, Color) EntryToColour(Item entry)
        {
            if (entry is not null)
            {
                switch (entry.Type)
                {
                    // Standard Types
                    case DataType.Boolean:
                    case DataType.Byte:
                        return (OpenColor.Teal2, OpenColor.Teal9);

                    case DataType.Integer32:
                    case DataType.UInteger32:
                    case DataType.Integer64:
                    case DataType.UInteger64:
                    case DataType.BigInteger:
                        return (OpenColor.Cyan2, OpenColor.Cyan9);

                    case DataType.Float32:
                    case DataType.Float64:
                    case DataType.Decimal96:
                        return (OpenColor.Lime2, OpenColor.Lime9);

                    case DataType.String:
                        return (OpenColor.Blue2, OpenColor.Blue9);

                    case DataType.FilePath:
                        return (OpenColor.Grape2, OpenColor.Grape9);

                    case DataType.Guid128:
                        return (OpenColor.Pink2, OpenColor.Pink9);

                    case DataType.Serializable:
                        return (OpenColor.Violet2, OpenColor.Violet9);

                    case DataType.DateTime64:
                    case DataType.Version:
                        return (OpenColor.Green2, OpenColor.Green9);
                }
            }
            return (OpenColor.Gray2, OpenColor.Gray8);
        }

        private void ComparisonCellFormattingHandler(object sender, GridCellFormatEventArgs e)
        {
            // Each column gets its font first; the colours below then depend only on the row's
            // comparison result, the same for every column.
            if (e.Column.HeaderText.Equals("Location", StringComparison.OrdinalIgnoreCase))
            {
                e.Font = locFont;
            }
            else if (e.Column.HeaderText.Equals("Type", StringComparison.OrdinalIgnoreCase))
            {
                e.Font = typFont;
            }
            else if (e.Column.HeaderText.Equals("Value", StringComparison.OrdinalIgnoreCase))
            {
                e.Font = valFont;
            }

            ComparisonItem item = e.Item as ComparisonItem;
            if (item != null)
            {
                // A row whose own three cells differ between the compared items is red.
                if (!item.Identical)
                {
                    e.BackgroundColor = OpenColor.Red8;
                    e.ForegroundColor = OpenColor.Red2;
                }
                else if (!item.IdenticalAllTheWayDown(out int distance))
                {
                    // distance counts levels down to the first differing descendant: a direct
                    // child that differs gives 1 and Yellow shade 8, a grandchild gives 2 and
                    // shade 7. Clipping to 6 keeps the shade at 3 or darker however deep the
                    // difference lies.
                    distance = distance.Clip(0, 6);
                    e.BackgroundColor = OpenColor.Create(OpenColor.Family.Yellow, 9 - distance);
                    e.ForegroundColor = OpenColor.Gray9;
                }
                else
                {
                    // Gray marks a row that matches in itself and in all of its descendants.
                    e.BackgroundColor = OpenColor.Gray3;
                    e.ForegroundColor = OpenColor.Gray6;
                }
            }
            else
            {
                e.BackgroundColor = OpenColor.Gray3;
                e.ForegroundColor = OpenColor.Gray6;
            }
        }

        /// <summary>
        /// Grid data source for the archive view. The constructor builds the full list of top rows
        /// at once: the file path row, then errors, warnings and notes, then one row per text,
        /// binary or root entry, and a Security row inserted after the notes when any suspicious
        /// strings were gathered.
        /// </summary>
        private class ArchiveStore : ITreeGridStore<TreeGridItem>
        {
            private readonly List<TreeGridItem> _top;
            /// <summary>
            /// HashSets, so each distinct suspicious string is listed once however many items hold
            /// it.
            /// </summary>
            private readonly HashSet<string> _suspiciousStrings = new HashSet<string>();
            private readonly HashSet<string> _suspiciousExpressions = new HashSet<string>();

            public ArchiveStore(Archive archive)
            {
                _top = new List<TreeGridItem>();
                // An archive with no location only exists in memory, and says so in the path row.
                if (archive.Location == null)
                {
                    _top.Add(new TreeGridItem("File Path", "uri", "[exists in-memory only]"));
                }
                else
                {
                    _top.Add(new TreeGridItem("File Path", "uri", archive.Location ?? "unset"));
                }
                foreach (string error in archive.Errors)
                {
                    _top.Add(new ErrorItem(error));
                }
                foreach (string warning in archive.Warnings)
                {
                    _top.Add(new WarningItem(warning));
                }
                foreach (string note in archive.Notes)
                {
                    _top.Add(new NoteItem(note));
                }
                // Remembers the position right after the messages, so the Security row can later
                // be inserted ahead of the content rows.
                int idx = _top.Count;

                // The callbacks fill both _top and the suspicious sets during this call, so the
                // Security row can only be built afterwards.
                archive.EnumerateAndExecute(TextMethod, DataMethod, RootMethod, NodeMethod, ItemMethod);

                // The total sums both sets, so a string present in both is counted twice.
                int num = _suspiciousStrings.Count + _suspiciousExpressions.Count;
                if (num > 0)
                {
                    // Singular only for exactly one, e.g. "View 1 potentially suspicious datum in
                    // this file."
                    string pl = num == 1 ? "datum" : "data";
                    TreeGridItem t = new TreeGridItem("Security", "data", $"View {num} potentially suspicious {pl} in this file.");
                    string[] expressions = _suspiciousExpressions.ToArray();
                    // Sorts by ascending length, with null counted as length 0, so the shortest
                    // entries come first; expressions are listed before text literals.
                    Array.Sort(expressions, (a, b) => (a?.Length ?? 0).CompareTo(b?.Length ?? 0));
                    foreach (string expr in expressions)
                    {
                        t.Children.Add(new SecurityItem("Expression", SecurityType.Code, expr));
                    }
                    string[] strings = _suspiciousStrings.ToArray();
                    Array.Sort(strings, (a, b) => a.Length.CompareTo(b.Length));
                    foreach (string str in strings)
                    {
                        t.Children.Add(new SecurityItem("Text Literal", SecurityType.Text, str));
                    }
                    _top.Insert(idx, t);
                }
            }

            public int Count => _top.Count;
            public TreeGridItem this[int index] => _top[index];

            public void TextMethod(string path, string text)
            {
                string[] lines = text.SplitLines();
                string what = "line";
                if (lines.Length > 1) { what = Prose.ToPlural(what); }
                TreeGridItem t = new TreeGridItem(path, "file", $"{lines.Length} {what}, {text.Length} characters");
                for (int i = 0; i < lines.Length; i++)
                {
                    Item entry = new Item(new Name("line", i + 1), lines[i]);
                    t.Children.Add(new ValueItem(entry, true));
                }
                _top.Add(t);
            }

            public void DataMethod(string path, byte[] data)
            {
                string type, value;
                // Only the file extension decides whether the bytes are treated as an image; the
                // bitmap is decoded just to read its size and is disposed straight away.
                if (path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                    path.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    type = "image";
                    try
                    {
                        using Bitmap bmp = new Bitmap(data);
                        value = $"width:{bmp.Width} height:{bmp.Height}";
                    }
                    catch
                    {
                        // Bytes that fail to decode keep the "image" type, so a double-click still
                        // reaches the preview code, whose own try-catch opens nothing.
                        value = "<invalid image data>";
                    }
                }
                else
                {
                    type = "byte[]";
                    value = data.Format("XX", ", ", 50, int.MaxValue);
                }
                // The bytes are kept on the row for the image preview on double-click.
                TreeGridItem t = new TreeGridItem(path, type, value) { Tag = data };
                _top.Add(t);
            }

            public bool RootMethod(string path, Node root, out object token)
            {
                // The root row starts expanded and is returned as the token, so nodes and items
                // directly under this root are added as its children.
                TreeGridItem t = new TreeGridItem(path, string.Empty, string.Empty) { Tag = root, Expanded = true };
                _top.Add(t);
                token = t;
                return true;
            }

            public bool NodeMethod(Node node, object incoming, out object outgoing)
            {
                // Child nodes start collapsed; incoming is the row of the parent root or node, and
                // this node's row is passed on to its own children.
                TreeGridItem t = new TreeGridItem(node.Name.ToString(), string.Empty, node.ToString()) { Tag = node, Expanded = false };
                ((TreeGridItem)incoming).Children.Add(t);
                outgoing = t;
                return true;
            }

            public void ItemMethod(Item item, object incoming)
            {
                ((TreeGridItem)incoming).Children.Add(new ValueItem(item));
                // String items whose lower-cased label contains expr, code, c#, py or content are
                // collected for the Security row; a label such as "PythonScript" matches through
                // "py". Every value of an array item is added, and a null array adds nothing.
                if (item.Type == DataType.String)
                {
                    string name = item.Name.Label.ToLowerInvariant();
                    if (name.Contains("expr") || name.Contains("code") || name.Contains("c#") || name.Contains("py") || name.Contains("content"))
                    {
                        if (item.IsArray)
                        {
                            var values = item.Value.GetStringArray;
                            if (values != null)
                            {
                                _suspiciousExpressions.UnionWith(values);
                            }
                        }
                        else
                        {
                            _suspiciousExpressions.Add(item.Value.GetString);
                        }
                    }
                }
            }

            public bool SharedNodeMethod(Guid key, Node node, object incoming, out object outgoing)
            {
                // A shared node is placed under an expanded "Node Key" row showing its Guid, but
                // outgoing is the node's own row, so its children attach there and not to the key
                // row.
                ValueItem v = new ValueItem(new Item("Node Key", key), false) { Expanded = true };
                TreeGridItem t = new TreeGridItem(node.Name.ToString(), string.Empty, node.ToString()) { Tag = node, Expanded = false };
                v.Children.Add(t);
                ((TreeGridItem)incoming).Children.Add(v);
                outgoing = t;
                return true;
            }

            public void SharedItemMethod(Guid key, Item item, object incoming)
            {
                ValueItem v = new ValueItem(new Item("Item Key", key), false) { Expanded = true };
                // The key row is passed as incoming, so the item is nested under it and still goes
                // through the suspicious-string scan before the key row joins the parent.
                ItemMethod(item, v);
                ((TreeGridItem)incoming).Children.Add(v);
            }
        }

        /// <summary>
        /// Grid row for one archive Item: the three values are its name, a short type code and a
        /// formatted value, and the Item stays on Tag for colouring by data type.
        /// </summary>
        private class ValueItem : TreeGridItem
        {
            public ValueItem(Item entry, bool codeLike = false) : base(entry.Name.ToString(), FormatType(entry), FormatValue(entry))
            {
                Tag = entry;
                CodeLike = codeLike;
            }

            public bool CodeLike { get; }

            static string FormatType(Item entry)
            {
                string type = TypeToCode(entry.Type);
                // Array items get "[]" appended, e.g. "int[]".
                if (entry.IsArray)
                {
                    type += "[]";
                }
                return type;
            }

            /// <summary>
            /// Arrays show at most their first five elements: seven values a to g give "{a, b, c,
            /// d, e, …}", while two values give "{a, b}".
            /// </summary>
            static string FormatValue(Item entry)
            {
                if (entry.IsArray)
                {
                    StringBuilder sb = new StringBuilder();
                    var vals = ((Array)entry.Value.RawData);
                    sb.Append("{");
                    int i = 0;
                    foreach (var val in vals)
                    {
                        if (i > 4) { sb.Append(", …}"); return sb.ToString(); }
                        if (i > 0) { sb.Append(", "); }
                        sb.Append(val.ToString());
                        i++;
                    }
                    sb.Append("}");
                    return sb.ToString();
                }

                string value = entry.Value.RawData.ToString();
                // Plain integers with certain labels get their enum name appended, e.g. "2
                // (Name)", using the enum type that matches the label.
                if (!entry.IsArray && !entry.Name.IsIndexed)
                {
                    if (entry.Type == DataType.Integer32 && entry.Name.Label == "Access")
                    {
                        return value + $" ({(Grasshopper2.Parameters.Access)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "AccessVariability")
                    {
                        return value + $" ({(Grasshopper2.Parameters.AccessVariability)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Requirement")
                    {
                        return value + $" ({(Grasshopper2.Parameters.Requirement)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Stature")
                    {
                        return value + $" ({(Grasshopper2.UI.Rank)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Activity")
                    {
                        return value + $" ({(ObjectActivity)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Selection")
                    {
                        return value + $" ({(ObjectSelection)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Relevance")
                    {
                        return value + $" ({(ObjectRelevance)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Display")
                    {
                        return value + $" ({(ObjectDisplay)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "DisplayStyle")
                    {
                        return value + $" ({(ObjectDisplayStyle)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Threading")
                    {
                        return value + $" ({(Grasshopper2.Components.ThreadingState)entry.Value.RawData})";
                    }
                    else if (entry.Type == DataType.Integer32 && entry.Name.Label == "Code")
                    {
                        // A "Code" value gets a colour name only when it is a defined
                        // SpecialColour value; any other value falls through to the plain number.
                        if (Enum.IsDefined(typeof(Grasshopper2.UI.Icon.SpecialColour), entry.Value.RawData))
                        {
                            var col = (Grasshopper2.UI.Icon.SpecialColour)entry.Value.RawData;
                            return value + " (" + col.UiName() + ")";
                        }
                    }
                    else if (entry.Type == DataType.Guid128 && entry.Name.Label == "__ioid")
                    {
                        // An "__ioid" Guid is resolved to a registered type; the type name is
                        // appended, or "(…)" when no type is registered for it.
                        Type T = GrasshopperIO.IO.ResolveType((Guid)entry.Value.RawData);
                        if (T == null)
                        {
                            return value + " (…)";
                        }
                        else
                        {
                            return value + " (" + T.Name + ")";
                        }
                    }
                }
                return value;
            }

            static string TypeToCode(DataType type)
            {
                // Short type labels for the Type column; any data type not listed shows its enum
                // name.
                return type switch
                {
                    DataType.BigInteger => "intX",
                    DataType.Boolean => "bool",
                    DataType.Byte => "byte",
                    DataType.DateTime64 => "date",
                    DataType.Decimal96 => "decimal",
                    DataType.Float32 => "float",
                    DataType.Float64 => "double",
                    DataType.Guid128 => "guid",
                    DataType.Integer32 => "int",
                    DataType.Integer64 => "long",
                    DataType.Serializable => "serializable",
                    DataType.String => "text",
                    DataType.FilePath => "path",
                    DataType.UInteger32 => "uint",
                    DataType.UInteger64 => "ulong",
                    DataType.Version => "version",
                    _ => type.ToString(),
                };
            }
        }

        /// <summary>
        /// Message rows carry a fixed label in the Location column and the message in the Value
        /// column; their class alone selects their colours in TreeCellFormattingHandler.
        /// </summary>
        private class ErrorItem : TreeGridItem
        {
            public ErrorItem(string message) : base("Error", string.Empty, message) { }
        }

        private class WarningItem : TreeGridItem
        {
            public WarningItem(string message) : base("Warning", string.Empty, message) { }
        }

        private class NoteItem : TreeGridItem
        {
            public NoteItem(string message) : base("Note", string.Empty, message) { }
        }

        /// <summary>
        /// Grid data source for the comparison view: a single top row holding the merged comparison
        /// tree of the selected rows.
        /// </summary>
        private class ComparisonStore : ITreeGridStore<TreeGridItem>
        {
            private readonly TreeGridItem _top;

            public ComparisonStore(params TreeGridItem[] items)
            {
                _top = Compare(items);
            }

            /// <summary>
            /// Recursively merges rows that sit at the same position. For each column it gathers
            /// the distinct values in first-seen order, and a null row adds "∅" to all three. The
            /// row counts as identical when each column has exactly one distinct value, so the
            /// three lists hold 3 entries in total. Names "A" and "A", empty types and values "x"
            /// and "y" give sizes 1, 1 and 2, so the row shows "x, y" and is not identical.
            /// </summary>
            static ComparisonItem Compare(params TreeGridItem[] items)
            {
                List<string>[] sets = new List<string>[3] { new List<string>(), new List<string>(), new List<string>() };
                void Set(int index, string value)
                {
                    if (!sets[index].Contains(value))
                    {
                        sets[index].Add(value);
                    }
                }

                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i] == null)
                    {
                        Set(0, "∅");
                        Set(1, "∅");
                        Set(2, "∅");
                    }
                    else
                    {
                        Set(0, ((object[])items[i].Values)[0] as string);
                        Set(1, ((object[])items[i].Values)[1] as string);
                        Set(2, ((object[])items[i].Values)[2] as string);
                    }
                }
                ComparisonItem item = new ComparisonItem(
                    string.Join(", ", sets[0]),
                    string.Join(", ", sets[1]),
                    string.Join(", ", sets[2]),
                    sets[0].Count + sets[1].Count + sets[2].Count == 3);

                // Children are paired by index up to the longest child list; a row with fewer
                // children contributes null, so extra children show against "∅".
                int max = 0;
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i] != null)
                    {
                        max = Math.Max(max, items[i].Children.Count);
                    }
                }
                for (int c = 0; c < max; c++)
                {
                    var selection = new TreeGridItem[items.Length];
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i] != null && c < items[i].Children.Count)
                        {
                            selection[i] = items[i].Children[c] as TreeGridItem;
                        }
                    }
                    var comp = Compare(selection);
                    item.Children.Add(comp);
                }
                return item;
            }

            /// <summary>
            /// The store always reports one row and returns the same comparison root for any index.
            /// </summary>
            public int Count => 1;
            public TreeGridItem this[int index] => _top;
        }

        private class ComparisonItem : TreeGridItem
        {
            /// <summary>
            /// Null column values are replaced with empty strings.
            /// </summary>
            public ComparisonItem(string name, string type, string value, bool identical) : 
                base(name ?? string.Empty, type ?? string.Empty, value ?? string.Empty)
            {
                Identical = identical;
            }

            public bool Identical { get; }

            /// <summary>
            /// Searches the children depth-first and stops at the first non-identical descendant.
            /// distance is 0 at a row that differs itself and grows by 1 for each level on the way
            /// back up, so a differing grandchild gives 2; -1 means this row and all rows below it
            /// match. Children that are not ComparisonItems are skipped.
            /// </summary>
            public bool IdenticalAllTheWayDown(out int distance)
            {
                if (!Identical)
                {
                    distance = 0;
                    return false;
                }
                foreach (var item in Children)
                {
                    var compar = item as ComparisonItem;
                    if (compar != null)
                    {
                        if (!compar.IdenticalAllTheWayDown(out distance))
                        {
                            distance += 1;
                            return false;
                        }
                    }
                }
                distance = -1;
                return true;
            }
        }

        /// <summary>
        /// Kind of suspicious string: Text rows are shown in yellow with the type "text", Code rows
        /// in orange with the type "expr".
        /// </summary>
        private enum SecurityType
        {
            Text,
            Code
        }

        private class SecurityItem : TreeGridItem
        {
            static string TypeToText(SecurityType type) => type switch
            {
                SecurityType.Text => "text",
                SecurityType.Code => "expr",
                _ => type.ToString(),
            };

            /// <summary>
            /// A null message shows "(none)"; messages longer than 40 characters are cut to their
            /// first 39 characters plus an ellipsis, so the cell text is never longer than 40
            /// characters.
            /// </summary>
            static string Abbreviate(string message) => message == null ? "(none)" : message.Length <= 40 ? message : message.Substring(0, 39) + "…";

            public SecurityItem(string threat, SecurityType type, string message) : base(threat, TypeToText(type), Abbreviate(message))
            {
                Type = type;
                // The full message is kept for the dialog opened by a double-click, with null
                // replaced by "(none)".
                Data = message ?? "(none)";
            }

            public SecurityType Type { get; }
            public string Data { get; }
        }
    }
}
