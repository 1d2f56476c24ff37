/*
 * Shows a window for collecting documentation specs, topics and terms into an export list,
 * previewing them as print-styled HTML, and printing them or saving them as plain text. The tree
 * on the left is built once from Docs.Database through three TocItem roots, and the filter box
 * swaps its store for a flat list of matches. Dragging from the tree records the selected content
 * in three private lists that the list's drop handler reads back; the drag data itself only
 * carries text. Every change to the export list rebinds the list and regenerates the preview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using static DocumentationPlatform.Content;
using DocumentationPlatform;
using Rhino.Display;
using Rhino.Render;

namespace Grasshopper2.Documentation
{
    class Exporter : Form
    {
        readonly TextBox _filter = new TextBox();
        readonly TreeGridView _tree = new TreeGridView();

        /// <summary>
        /// SetupMenu can run before CreateContent because the print command only reaches _preview
        /// when invoked, and _preview already exists as a field initializer.
        /// </summary>
        public Exporter()
        {
            Width = 1400;
            Height = 900;
            ShowInTaskbar = false;
            SetupMenu();
            CreateContent();
        }

        private void CreateContent()
        {
            // These setup calls configure controls that the layout below places, and SetupPreview
            // must fill _imageWidth before UpdatePreview reads its selection.
            SetupTree();
            SetupList();
            SetupPreview();

            var exportPdf = new Button
            {
                Text = "Print…",
                ToolTip = "Print the preview, or save it as a PDF from the print dialog."
            };
            // Does the same thing as the File menu's Print command.
            exportPdf.Click += (_, __) => _preview.ShowPrintDialog();

            var layout = new StackLayout
            {
                Padding = 5,
                Spacing = 5,
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
                {
                    new StackLayoutItem
                    {
                        Control = new StackLayout
                        {
                            Spacing = 5,
                            Orientation = Orientation.Vertical,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                            Items =
                            {
                                new StackLayoutItem{ Control = _filter, Expand = false },
                                new StackLayoutItem{ Control = _tree, Expand = true }
                            }
                        },
                        Expand = false
                    },
                    new StackLayoutItem
                    {
                        Control = _list,
                        Expand = false
                    },
                    new StackLayoutItem
                    {
                        Control = new StackLayout
                        {
                            Spacing = 5,
                            Orientation = Orientation.Vertical,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                            Items =
                            {
                                new StackLayoutItem
                                {
                                    Control = new StackLayout
                                    {
                                        Spacing = 5,
                                        Orientation = Orientation.Horizontal,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        Items =
                                        {
                                            new StackLayoutItem{ Control = new Label{ Text = "Images" } },
                                            new StackLayoutItem{ Control = _imageWidth },
                                            null,
                                            new StackLayoutItem{ Control = exportPdf }
                                        }
                                    },
                                    Expand = false
                                },
                                new StackLayoutItem{ Control = _preview, Expand = true }
                            }
                        },
                        Expand = true
                    },
                }
            };
            Content = layout;
            // Renders the initial, empty preview. The dropdown's change handler is attached only
            // after its first selection is set, so no earlier render happens.
            UpdatePreview();
        }

        // All toc items
        readonly TocItem[] _roots = CreateRoots();

        /// <summary>
        /// Runs as a field initializer, so it takes one snapshot of Docs.Database. Content added
        /// later does not appear until a new window is created. The roots are ordered specs,
        /// topics, then terms.
        /// </summary>
        private static TocItem[] CreateRoots()
        {
            var specTop = new SpecTopItem();
            var topicTop = new TopicTopItem();
            var termTop = new TermTopItem();
            foreach (var i in Docs.Database.Specs) specTop.Add(i);
            foreach (var i in Docs.Database.Topics) topicTop.Add(i);
            foreach (var i in Docs.Database.Terms) termTop.Add(i);
            return [specTop, topicTop, termTop];
        }

        private void SetupTree()
        {
            _tree.Width = 240;
            _tree.ShowHeader = true;
            _tree.GridLines = GridLines.None;
            _tree.AllowMultipleSelection = true;
            _tree.AllowDrop = false;
            _tree.ToolTip = "All documentation content. Drag from here to the export list.";
            _tree.Columns.Add(new GridColumn
            {
                AutoSize = true,
                HeaderText = "Content",
                DataCell = new TextBoxCell(0)
            });
            _tree.DataStore = CreateTreeStore();
            // Drags start from raw mouse movement with the primary button held, rather than from a
            // dedicated drag event.
            _tree.MouseMove += TreeMouseMoveHandler;

            _filter.PlaceholderText = "Filter";
            _filter.ToolTip = "Show only terms, topics and specs whose title contains this text.";
            _filter.TextChanged += FilterChangedHandler;
        }

        /// <summary>
        /// An empty or whitespace-only filter restores the full hierarchy. Any other text replaces
        /// it with a flat, sorted list of matches. The store is rebuilt on every keystroke, and
        /// expansion comes from TocItem.Expanded each time.
        /// </summary>
        private void FilterChangedHandler(object sender, EventArgs e)
        {
            string filter = _filter.Text?.Trim();
            _tree.DataStore = string.IsNullOrEmpty(filter)
                ? CreateTreeStore()
                : CreateFilterStore(filter);
        }

        private TreeGridItemCollection CreateTreeStore()
        {
            TreeGridItemCollection store = new TreeGridItemCollection();
            foreach (var toc in _roots)
                store.Add(CreateTreeItem(toc));
            return store;
        }

        /// <summary>
        /// Builds the tree recursively. Tag carries the content object that the drag handler reads,
        /// and grouping nodes without content carry a null tag that dragging skips.
        /// </summary>
        private static TreeGridItem CreateTreeItem(TocItem toc)
        {
            TreeGridItem item = new TreeGridItem(new object[] { TreeText(toc) })
            {
                Tag = toc.Content,
                Expanded = toc.Expanded
            };
            foreach (var i in toc.Children)
                item.Children.Add(CreateTreeItem(i));
            return item;
        }

        private TreeGridItemCollection CreateFilterStore(string filter)
        {
            // Flattens every root and drops content-less grouping nodes. It keeps case-insensitive
            // substring matches on the plain text, not the decorated text. For example, "curve"
            // matches both "Curve" and "Curvature", and they are listed in ignore-case order.
            var filteredItems = _roots.SelectMany(root => root.AllItems)
                .Where(toc => toc.Content is not null)
                .Where(toc => toc.Text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(toc => toc.Text, StringComparer.OrdinalIgnoreCase);
            TreeGridItemCollection store = new TreeGridItemCollection();
            foreach (var i in filteredItems)
                store.Add(new TreeGridItem(new object[] { TreeText(i) }) { Tag = i.Content });
            return store;
        }

        /// <summary>
        /// Appends a workflow-state marker to the label. Content-less nodes and states not listed
        /// here show the bare text.
        /// </summary>
        private static string TreeText(TocItem toc)
        {
            if (toc.Content is null)
                return toc.Text;
            return toc.Content.State switch
            {
                ProcessState.Rewrite => $"{toc.Text} ✏️", // Yellow pencil is less offensive than shouty blood-red warning sign
                ProcessState.Write => $"{toc.Text} ⭕️", // Another warning sign hue
                ProcessState.Proof => $"{toc.Text} 🖋️",
                ProcessState.Review => $"{toc.Text} 🔍",
                ProcessState.Finished => $"{toc.Text} 🏁", // Chequered flag, more positive than a tick I think
                ProcessState.Postpone => $"{toc.Text} 💤",
                _ => toc.Text,
            };
        }

        // TreeView drag handler
        readonly List<Term> _dragTerms = [];
        /// <summary>
        /// These two lists and the term list above are filled by TreeMouseMoveHandler and consumed
        /// by ListDropHandler. They are how the actual objects travel, because the drag payload is
        /// only text.
        /// </summary>
        readonly List<DocumentationPlatform.Topic> _dragTopics = [];
        readonly List<Spec> _dragSpecs = [];

        private void TreeMouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return;
            var cell = _tree.GetCellAt(e.Location);
            // Only starts a drag when the pointer is over a real cell, so clicks on empty tree
            // space or outside the columns are ignored.
            if (cell is null || cell.ColumnIndex < 0)
                return;
            object[] items = _tree.SelectedItems.ToArray();
            if (items.IsNullOrEmpty())
                return;

            // Cleared on each new drag so items from an earlier drag that was never dropped do not
            // ride along.
            _dragTerms.Clear();
            _dragTopics.Clear();
            _dragSpecs.Clear();
            List<string> text = new List<string>();

            foreach (var i in items)
            {
                // Rows whose tag is none of the three content types add nothing to either the text
                // or the lists.
                if (i is GridItem item)
                {
                    if (item.Tag is Term term)
                    {
                        text.Add($"term:{term.Word}");
                        _dragTerms.Add(term);
                    }
                    else if (item.Tag is DocumentationPlatform.Topic topic)
                    {
                        text.Add($"topic:{topic.Title}");
                        _dragTopics.Add(topic);
                    }
                    else if (item.Tag is Spec spec)
                    {
                        text.Add($"spec:{spec.Id}");
                        _dragSpecs.Add(spec);
                    }
                }
            }
            // Items are joined with "∧"; for example, a term "Loft" and a topic "Trees" give
            // "term:Loft∧topic:Trees". The drop handler only checks that text is present and never
            // parses it.
            var data = new DataObject()
            {
                Text = string.Join("∧", text)
            };

            _tree.DoDragDrop(data, DragEffects.Copy);
            e.Handled = true;
        }

        /// <summary>
        /// Shows the export selection, bound to array snapshots of _content that must be reassigned
        /// after every change.
        /// </summary>
        readonly ListBox _list = new ListBox();
        readonly DocumentationListStore _content = new DocumentationListStore();

        /// <summary>
        /// Prefers the name of the object proxy registered under the spec's id, then the spec's own
        /// name, then the id as text. Display, sorting and the text export all use it, so they
        /// agree.
        /// </summary>
        static string SpecTitle(Spec spec)
        {
            var proxy = ObjectProxies.FindById(spec.Id);
            return proxy?.Nomen.Name ?? spec.Name ?? spec.Id.ToString();
        }

        /// <summary>
        /// A read-only binding that gives the list its item labels. The setter and update members
        /// do nothing because the list never edits items.
        /// </summary>
        sealed class IndirectBinder : IIndirectBinding<string>
        {
            public string GetValue(object dataItem)
            {
                if (dataItem is Term term)
                    return term.Word;
                if (dataItem is DocumentationPlatform.Topic topic)
                    return topic.Title;
                if (dataItem is Spec spec)
                    return SpecTitle(spec);
                return dataItem.ToString();
            }

            public void SetValue(object dataItem, string value)
            { }

            public void Unbind()
            { }

            public void Update(BindingUpdateMode mode = BindingUpdateMode.Source)
            { }
        }
        /// <summary>
        /// Holds the export selection as three de-duplicated, sorted lists. Enumeration always
        /// yields specs first, then topics, then terms, which is the order used by the list, the
        /// preview and the text export.
        /// </summary>
        sealed class DocumentationListStore : IEnumerable<object>
        {
            // Ha, kept alive by my reference to them. Please don't do this at home.
            public List<Spec> Specs { get; } = [];
            public List<DocumentationPlatform.Topic> Topics { get; } = [];
            public List<Term> Terms { get; } = [];

            /// <summary>
            /// A spec already present is ignored. Otherwise the whole list is re-sorted by
            /// SpecTitle, ignoring case, after each addition.
            /// </summary>
            public void AddSpec(Spec spec)
            {
                if (Specs.Contains(spec))
                    return;
                Specs.Add(spec);
                Specs.Sort((a, b) => string.Compare(SpecTitle(a), SpecTitle(b), StringComparison.OrdinalIgnoreCase));
            }

            public void AddTopic(DocumentationPlatform.Topic topic)
            {
                if (Topics.Contains(topic))
                    return;
                Topics.Add(topic);
                // Topics and terms are ordered with culture-aware string comparison, unlike the
                // ordinal ignore-case comparison used for specs.
                Topics.Sort((a, b) => a.Title.CompareTo(b.Title));
            }

            public void AddTerm(Term term)
            {
                if (Terms.Contains(term))
                    return;
                Terms.Add(term);
                Terms.Sort((a, b) => a.Word.CompareTo(b.Word));
            }

            /// <summary>
            /// Objects of any other type are ignored, so removing an unknown item is harmless.
            /// </summary>
            public void Remove(object data)
            {
                if (data is Spec spec)
                    Specs.Remove(spec);
                if (data is DocumentationPlatform.Topic topic)
                    Topics.Remove(topic);
                if (data is Term term)
                    Terms.Remove(term);
            }

            public IEnumerator<object> GetEnumerator()
            {
                // Returns an enumerator over a fresh combined copy, so callers such as ToArray get
                // a snapshot that later additions do not change.
                List<object> list = new List<object>(Specs.Count + Topics.Count + Terms.Count);
                list.AddRange(Specs);
                list.AddRange(Topics);
                list.AddRange(Terms);
                return list.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        //
        // List control drag-and-drop
        //
        private void SetupList()
        {
            _list.Width = 200;
            _list.AllowDrop = true;
            _list.ToolTip = "Content to be exported. Populate this list by dragging items or files into it.";
            // The binder turns the raw content objects in the data store into display names.
            _list.ItemTextBinding = new IndirectBinder();
            // An array does not report changes, which is why ContentChanged assigns a new snapshot
            // after each edit.
            _list.DataStore = _content.ToArray();
            _list.DragEnter += ListDrawEnterHandler;
            _list.DragOver += ListDragOverHandler;
            _list.DragDrop += ListDropHandler;
            _list.KeyDown += ListKeyDownHandler;
        }

        /// <summary>
        /// Every drag over the list is offered as a copy. What is actually accepted is decided in
        /// the drop handler.
        /// </summary>
        private void ListDragOverHandler(object sender, DragEventArgs e)
        {
            e.Effects = DragEffects.Copy;
        }

        private void ListDrawEnterHandler(object sender, DragEventArgs e)
        {
            e.Effects = DragEffects.Copy;
        }

        private void ListDropHandler(object sender, DragEventArgs e)
        {
            // An internal drag is recognised by the presence of any text together with non-empty
            // drag lists. The lists are cleared afterwards so a later external text drop cannot
            // add the same items again.
            if (e.Data.ContainsText && _dragTerms.Count + _dragTopics.Count + _dragSpecs.Count > 0)
            {
                foreach (var term in _dragTerms)
                    _content.AddTerm(term);
                foreach (var topic in _dragTopics)
                    _content.AddTopic(topic);
                foreach (var spec in _dragSpecs)
                    _content.AddSpec(spec);
                ContentChanged();
                _dragTerms.Clear();
                _dragTopics.Clear();
                _dragSpecs.Clear();
            }
            // Each dropped file's local path is loaded as a term, and files that yield null are
            // skipped. The list and preview refresh even when no file loaded.
            if (e.Data.ContainsUris)
            {
                foreach (var i in e.Data.Uris)
                {
                    var term = Term.LoadFromFile(i.LocalPath);
                    if (term is not null)
                        _content.AddTerm(term);
                }
                ContentChanged();
            }
        }

        private void ListKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
            {
                int index = _list.SelectedIndex;
                // Removes only the one selected value, and only when there is a selection.
                if (index >= 0)
                {
                    _content.Remove(_list.SelectedValue);
                    ContentChanged();
                    e.Handled = true;
                }
            }
        }

        //
        // Menu
        //
        private void SetupMenu()
        {
            var exportTxt = new Command { MenuText = "Export Plain Text" };
            // Mirrors the Print button. CommonModifier resolves to the platform's usual command
            // key.
            var exportPdf = new Command { MenuText = "Print…", Shortcut = Application.Instance.CommonModifier | Keys.P };

            exportTxt.Executed += ExportTxtHandler;
            exportPdf.Executed += (_, __) => _preview.ShowPrintDialog();

            Menu = new MenuBar
            {
                Items = { new ButtonMenuItem { Text = "File", Items = { exportTxt, exportPdf } } }
            };
        }

        /// <summary>
        /// Builds the whole text before asking for a file name, in the store's order of specs,
        /// topics, then terms. Each entry is separated by a blank line.
        /// </summary>
        private void ExportTxtHandler(object sender, EventArgs e)
        {
            StringBuilder output = new StringBuilder();
            foreach (var spec in _content.Specs)
            {
                output.AppendLine($"Spec: {SpecTitle(spec)}");
                output.AppendLine();
                output.Append(spec.ContentSimple);
                output.AppendLine();
                output.Append(spec.ContentAdvanced);
                output.AppendLine();
                output.AppendLine();
            }
            foreach (var topic in _content.Topics)
            {
                output.AppendLine($"Topic: {topic.Title} at {topic.Category} by {((Content)topic).Author}");
                output.AppendLine();
                output.Append(topic.ContentSimple);
                output.AppendLine();
                output.Append(topic.ContentAdvanced);
                output.AppendLine();
                output.AppendLine();
            }
            foreach (var term in _content.Terms)
            {
                // Pads the heading to 30 characters so pronunciations line up. For example, "Term:
                // Loft  " is 12 characters, so 18 spaces are added and the IPA starts in column
                // 31. Longer headings are not cut, so their IPA follows right after the two
                // spaces.
                string line = $"Term: {term.Word}  ";
                line = line.PadRight(30, ' ');
                line += term.IPA ?? string.Empty;
                output.AppendLine(line);
                output.Append(term.Definition);
                output.AppendLine();
                output.AppendLine();
            }


            var dialog = new SaveFileDialog
            {
                Title = "Documentation Content Dump",
            };
            dialog.Filters.Add(new FileFilter("Text Files", ".txt"));

            // Any exception from writing the file is caught and discarded, so the dialog simply
            // closes with no message.
            if (dialog.Show(null) == DialogResult.Ok)
            {
                try
                {
                    File.WriteAllText(dialog.FileName, output.ToString());
                }
                catch
                {
                }
            }
        }

        // Preview changed when content changed. Load our definition of html as a string
        readonly WebView _preview = new WebView();
        /// <summary>
        /// Its selected index picks an entry in ImageWidths, which drives the image rules in
        /// ApplyPrintStyling.
        /// </summary>
        readonly DropDown _imageWidth = new DropDown();

        // Image-width options shown in the preview dropdown: label and the % of page width allowed
        static readonly (string Label, int Percent)[] ImageWidths = [
            ("Full width", 100),
            ("Three quarters", 75),
            ("Half width", 50),
            ("One third", 33),
        ];

        private void SetupPreview()
        {
            _preview.BrowserContextMenuEnabled = false;
            _preview.DocumentLoading += PreviewLoadingHandler;

            foreach (var width in ImageWidths)
                _imageWidth.Items.Add(width.Label);
            // This is set before the change handler is attached so the initial selection does not
            // trigger a render.
            _imageWidth.SelectedIndex = 0;
            _imageWidth.ToolTip = "Limit the width of large images, as a fraction of the page width.";
            _imageWidth.SelectedIndexChanged += (_, __) => UpdatePreview();
        }

        /// <summary>
        /// Cancels navigation for documentation-link schemes and web or mail links, so clicking a
        /// link keeps the preview in place. A null Uri matches no case and the load continues, as
        /// do all other schemes.
        /// </summary>
        private static void PreviewLoadingHandler(object sender, WebViewLoadingEventArgs e)
        {
            switch (e.Uri?.Scheme.ToLowerInvariant())
            {
                case "term":
                case "spec":
                case "topic":
                case "search":
                case "http":
                case "https":
                case "mailto":
                    e.Cancel = true;
                    break;
            }
        }

        /// <summary>
        /// Rebinds the list before rebuilding the preview, so both reflect the same content.
        /// </summary>
        private void ContentChanged()
        {
            _list.DataStore = _content.ToArray();
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Keeps only items that are Content and passes them to CreateFullHtml in store order.
            var content = _content.OfType<Content>().ToArray();
            string html = CreateFullHtml(Docs.Database, content);
            html = Viewer.UpdatePlaceholders(html);
            html = ApplyPrintStyling(html);
            _preview.LoadHtml(html);
        }

        // Swap the documentation's own styling for the print stylesheet, and add our own page-layout rules:
        // margins, hidden internals and externals, and images limited in width and height
        // (relative to the page/viewport) and never split across a page break.
        private string ApplyPrintStyling(string html)
        {
            // Replaces the application's stylesheet by exact text match, so it only takes effect
            // if the generated HTML embeds that same string. Skipping empty values matters because
            // string.Replace throws when asked to replace an empty string.
            string appCss = Docs.Database.CssStyling;
            if (!string.IsNullOrWhiteSpace(appCss))
                html = html.Replace(appCss, Docs.PrintCss());

            // Math.Max turns an index of -1, meaning no selection, into the first entry, full
            // width.
            int percent = ImageWidths[Math.Max(0, _imageWidth.SelectedIndex)].Percent;
            // The height limit uses integer arithmetic, so "Full width" gives 70vh, "Half width"
            // gives 35vh and "One third" gives 70 * 33 / 100 = 23vh.
            int maxImageHeightVh = 70 * percent / 100; // keep an image's height proportional to its width
            StringBuilder extra = new StringBuilder();
            extra.AppendLine("<style>");
            extra.AppendLine("body { margin-left: 2cm; margin-right: 2cm; }");
            extra.AppendLine(".internals, .externals { display: none; }");
            extra.AppendLine(".advanced-content { display: block; }");
            extra.AppendLine(".shrink-preview img { zoom: 0.625; }");
            extra.AppendLine(".spec-title { font-size: 150%; }");
            // Only stand-alone images are limited. Images inside paragraphs, list items and image
            // containers keep their size, and containers are sized by the next rule instead. The
            // doubled braces produce literal CSS braces inside the interpolated string.
            extra.AppendLine($"img:not(p img):not(li img):not(.image-container img) {{ max-width: {percent}%; max-height: {maxImageHeightVh}vh; }}");
            extra.AppendLine($".image-container {{ width: {percent}%; margin-left: auto; margin-right: auto; }}");
            extra.AppendLine("@media print { img, .image-container { break-inside: avoid; } }");
            extra.AppendLine("</style>");
            // The rules are inserted just before the closing head tag, after the page's own
            // styles, so they win among rules of equal specificity. If there is no head tag, they
            // are prepended to the whole document.
            int head = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            return head < 0 ? extra + html : html.Insert(head, extra.ToString());
        }
    }
}
