using Eto.Drawing;
using Eto.Forms;
using GrasshopperIO.DataBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// List of currently opened documents in a given <see cref="Canvas"/>.
    /// Not unlike a web browser, each Canvas may have an unlimited number of documents opened.
    /// </summary>
    public sealed class DocumentStack
    {
        private readonly List<Doc.Document> _list = new List<Doc.Document>();

        public DocumentStack(Canvas canvas)
        {
            Canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        }

        /// <summary>
        /// Canvas that this document stack is associated with.
        /// </summary>
        public Canvas Canvas { get; }

        /// <summary>
        /// Number of documents currently on this <see cref="DocumentStack"/>.
        /// </summary>
        public int Count => _list.Count;

        /// <summary>
        /// Access the document currently at the head of the list.
        /// </summary>
        public Doc.Document Head
        {
            get
            {
                if (_list.Count == 0) { return null; }

                return _list[0];
            }
        }

        /// <summary>
        /// Index of a given document in this <see cref="DocumentStack"/>.
        /// </summary>
        public int Index(Doc.Document doc)
        {
            return _list.IndexOf(doc);
        }

        /// <summary>
        /// Index of a first document in this <see cref="DocumentStack"/> that matches a given file path.
        /// </summary>
        public int Index(string filePath)
        {
            // Paths compare case-insensitively, and documents without a path are skipped, so a
            // null or unmatched filePath returns -1.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].File.HasPath &&
                    string.Equals(_list[i].File.Path, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines if a document at a given path is present on this <see cref="DocumentStack"/>.
        /// </summary>
        public bool Contains(string filePath)
        {
            return Index(filePath) >= 0;
        }

        /// <summary>
        /// Remove a document from a this <see cref="DocumentStack"/>.
        /// </summary>
        /// <param name="doc">Document to remove from the stack.</param>
        /// <returns>
        /// True if the document was successfully removed from this stack.
        /// False if the document wasn't found on this stack for some reason.
        /// </returns>
        public bool Pop(Doc.Document doc)
        {
            if (doc is null) { return false; }

            // Lookup is by reference equality through List.IndexOf, so a different document object
            // with the same path is not found here.
            int ix = Index(doc);
            if (ix < 0) { return false; }

            // Removing the head promotes the next document; removing the last one leaves Head
            // null, and the canvas then shows no document.
            _list.RemoveAt(ix);

            // The canvas is reassigned even when a non-head document was removed, so it always
            // shows whatever is at index 0.
            Canvas.Document = Head;

            return true;
        }

        /// <summary>
        /// Add or move a document to the head of this <see cref="DocumentStack"/>.
        /// </summary>
        /// <param name="doc">Document to push on top of the stack.</param>
        /// <returns>
        /// True if the document was successfully added on top of this stack.
        /// False if the document couldn't be added for some reason.
        /// </returns>
        public bool Push(Doc.Document doc)
        {
            if (doc is null) { return false; }

            int ix = Index(doc);
            // A document already at the head needs no reordering, and the canvas is left
            // untouched.
            if (ix == 0) { return true; }
            // A document already on the stack is moved rather than duplicated, so each document
            // appears at most once.
            if (ix > 0) { _list.RemoveAt(ix); }

            _list.Insert(0, doc);

            // The pushed document becomes the canvas document, making Push the way to switch the
            // visible document.
            Canvas.Document = Head;

            return true;
        }

        /// <summary>
        /// Add a document to the tail of this <see cref="DocumentStack"/>.
        /// </summary>
        /// <returns>
        /// True if the document was successfully added to the tail of this stack.
        /// False if the document couldn't be added for some reason.
        /// </returns>
        public bool Queue(Doc.Document doc)
        {
            if (doc is null) { return false; }

            int ix = Index(doc);

            // Queue never reorders and never touches the canvas; a document already present keeps
            // its position, even if that is the head.
            if (ix >= 0) { return true; } // Document already in list!

            _list.Add(doc);

            return true;
        }

        /// <summary>
        /// Gets all the documents that are currently on this <see cref="DocumentStack"/>.
        /// </summary>
        public IEnumerable<Doc.Document> All
        {
            get
            {
                foreach (Doc.Document doc in _list.ToArray()) // Make array to avoid threading conflict.
                {
                    yield return doc;
                }
            }
        }

        /// <summary>
        /// Gets all the non-empty documents that have unsaved modifications on this <see cref="DocumentStack"/>.
        /// </summary>
        public IEnumerable<Doc.Document> Unsaved
        {
            get
            {
                foreach (Doc.Document doc in _list.ToArray()) // Make array to avoid threading conflict.
                {
                    if (doc.Modified && !doc.IsEmpty)
                    {
                        yield return doc;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the file paths associated with the documents currently opened on the stack.
        /// </summary>
        public IEnumerable<string> AllPaths
        {
            get
            {
                foreach (Doc.Document doc in All)
                {
                    if (doc.File.HasPath) { yield return doc.File.Path; }
                }
            }
        }

        /// <summary>
        /// Gets a concatenated list of all the open document path names.
        /// </summary>
        /// <param name="separator">String to put between each path name.</param>
        /// <param name="omitHead">If True, the path to the file at the top of the stack will not be included.</param>
        /// <returns>Concatenated path string.</returns>
        public string PathSequence(string separator, bool omitHead)
        {
            List<string> paths = new List<string>();

            foreach (Doc.Document doc in All)
            {
                if (!doc.File.HasPath) { continue; }

                // Head is compared by reference on each iteration; if the head has no path,
                // nothing is omitted.
                if (omitHead && ReferenceEquals(doc, Head)) { continue; } // Omit the head of the list!

                paths.Add(doc.File.Path);
            }

            return string.Join(separator, paths);
        }

        /// <summary>
        /// Create the last chance save dialog for any unsaved documents.
        /// </summary>
        public Dialog CreateLastChanceSaveDialog()
        {
            // The unsaved set is captured once, so documents modified after the dialog is created
            // are neither shown nor have their autosave deleted on close.
            var unsavedDocuments = Unsaved.ToArray();

            var count = unsavedDocuments.Length;
            // With nothing to save there is no dialog, and callers must handle a null return.
            if (count == 0) { return null; }

            var form = new Dialog
            {
                AutoSize = true,
                Minimizable = false,
                Maximizable = false,
                ShowInTaskbar = true,
                Title = "Grasshopper 2.0 Last Chance Save",
                ClientSize = new Size(350, Math.Min(600, count * 150)),
            };

            var layout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };

            foreach (var doc in unsavedDocuments)
            {
                layout.Items.Add(new StackLayoutItem(new UnsavedDocumentControl(doc), false));
            }

            form.Content = new Scrollable { Content = layout };

            form.KeyDown += (_, ke) =>
            {
                if (ke.Key == Keys.Escape) { form.Close(); }
            };

            // Force refresh on the form control itself
            form.Shown += (_, __) => { form.Width += 1; };
            // Any close, including Escape or closing after a discard, deletes the autosave files
            // of every listed document, including those the user never acted on.
            form.Closing += (_, __) =>
            {
                foreach (var doc in unsavedDocuments)
                {
                    doc.File.DeleteAutoSaveFile();
                }
            };

            return form;
        }

        private sealed class UnsavedDocumentControl : StackLayout
        {
            public const int ControlWidth = 350;
            public const int ControlHeight = 150;

            private DocumentPanel panel;
            private Button buttonSave;
            private Button buttonSaveAs;

            /// <summary>
            /// Shared outcome of save, save-as and discard: it disables the row, drops its autosave
            /// and removes the row, closing the window once no rows remain.
            /// </summary>
            private void ButtonMethod()
            {
                panel.Enabled = false;
                buttonSave.Enabled = false;
                buttonSaveAs.Enabled = false;

                Document.File.DeleteAutoSaveFile();

                if (Parent is StackLayout parent)
                {
                    // The loop stops right after the removal so the item collection is not
                    // enumerated after it changes.
                    foreach (var item in parent.Items) { if ((object)item.Control == this) { parent.Items.Remove(item); break; } }
                    if (parent.Items.Count == 0) { parent.ParentWindow?.Close(); }
                }
            }

            public UnsavedDocumentControl(Doc.Document doc)
            {
                Document = doc ?? throw new ArgumentNullException(nameof(doc));

                Spacing = 0;
                Padding = 0;
                Orientation = Orientation.Horizontal;
                VerticalContentAlignment = VerticalAlignment.Stretch;
                HorizontalContentAlignment = HorizontalAlignment.Stretch;

                panel = new DocumentPanel(doc) { Width = 250, Height = ControlHeight };
                Items.Add(new StackLayoutItem(panel, false));

                var buttons = new StackLayout { Spacing = 2, Padding = 2, Orientation = Orientation.Vertical, HorizontalContentAlignment = HorizontalAlignment.Stretch };
                // A document without a path gets "Save…" because saving will prompt for a file
                // name.
                var thingy = doc.File.HasPath ? string.Empty : "…";
                var b_save = buttonSave = new Button { Text = "Save" + thingy, ToolTip = "Save this file." };
                // Save As is only enabled for documents that already have a path; for new
                // documents, Save already asks for a name.
                var b_saveAs = buttonSaveAs = new Button { Text = "Save As…", ToolTip = "Save this file under a different name.", Enabled = doc.File.HasPath };
                var b_discard = new Button { Text = "Discard", ToolTip = "Discard any changes made to this file." };

                b_save.Click += (a, __) =>
                {
                    var ui = new Doc.DocumentIO(doc, true, true, false) { Window = ParentWindow };

                    // If the save fails or is cancelled, the row stays active so the user can
                    // choose again.
                    if (ui.Save(Doc.FileContents.All))
                    {
                        ButtonMethod();
                    }
                };
                b_saveAs.Click += (a, __) =>
                {
                    var ui = new Doc.DocumentIO(doc, true, true, false) { Window = ParentWindow };

                    if (ui.SaveAs(Doc.FileContents.All))
                    {
                        ButtonMethod();
                    }
                };
                b_discard.Click += (a, __) =>
                {
                    ButtonMethod();
                };

                // Expanding empty labels above and below centre the buttons vertically in the row.
                buttons.Items.Add(new StackLayoutItem(new Label(), true));

                buttons.Items.Add(new StackLayoutItem(b_save, false));
                buttons.Items.Add(new StackLayoutItem(b_saveAs, false));
                buttons.Items.Add(new StackLayoutItem(b_discard, false));

                buttons.Items.Add(new StackLayoutItem(new Label(), true));

                Items.Add(new StackLayoutItem(buttons, true));

                Width = ControlWidth;
                Height = ControlHeight;
            }

            public Doc.Document Document { get; }
        }
    }
}
