/*
 * Keeps an ordered list of document stacks, where the stack at index 0 is the active one and its
 * head is the current document. Push, Queue and Pop change that list and raise Changed with event
 * kinds such as Added, Floated, Sunk, Removed, Pushed and Popped, in a set order. Only the head of
 * stack 0 has its ModifiedChanged forwarded as DocumentModified. SuspendEvents drops Changed
 * events until the outermost scope is disposed, which then raises a single Restored event. Session
 * restore runs under such a suspension: it restores named and unnamed top-level entries first,
 * then cluster inner documents that need their parent from that first pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components.Standard;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.UI.ErrorFeedback;

namespace Grasshopper2.UI.Canvas;

public sealed class DocumentBag
{
    /// <summary>
    /// The document whose ModifiedChanged is currently hooked. UpdateActiveHeadSubscription keeps
    /// it equal to the head of stack 0, so at most one document is hooked at a time.
    /// </summary>
    private Document? _subscribedHead;
    /// <summary>
    /// Index 0 is the active stack. Push moves a stack to the front, while Queue appends to the
    /// end.
    /// </summary>
    private readonly List<DocumentStack> _list = [ ];
    /// <summary>
    /// Nesting depth of SuspendEvents scopes. Changed is raised only while this is zero.
    /// </summary>
    private int _eventsSuspended;

    /// <summary>
    /// Null entries are skipped. If no documents remain, an inactive placeholder document is added
    /// so the bag starts with one stack. No Changed event is raised during construction.
    /// </summary>
    public DocumentBag(params Document[] initialDocuments)
    {
        foreach (Document doc in initialDocuments)
        {
            if (doc is not null)
            {
                _list.Add(new DocumentStack(doc));
            }
        }
        if (_list.Count == 0)
        {
            _list.Add(new DocumentStack(Document.NewInactiveDocument( )));
        }
        UpdateActiveHeadSubscription( );
    }

    public event EventHandler<DocumentBagEventArgs>? Changed;
    public event EventHandler<DocumentModifiedEventArgs>? DocumentModified;

    /// <summary>
    /// Passes the original sender through, so listeners can tell which document changed.
    /// </summary>
    private void DocumentModifiedHandler(object? sender, DocumentModifiedEventArgs e)
    {
        DocumentModified?.Invoke(sender, e);
    }

    private void RaiseChanged(DocumentBagEventArgs args)
    {
        // The subscription is refreshed before the suspension check, so DocumentModified follows
        // the active head even while Changed events are being dropped.
        UpdateActiveHeadSubscription( );
        if (_eventsSuspended > 0)
        {
            return;
        }
        Changed?.Invoke(this, args);
    }

    /// <summary>
    /// Compares by reference and returns early when nothing moved, so repeated calls are cheap. The
    /// old head is unhooked before the new one is hooked, so a document never keeps a handler after
    /// it stops being the head.
    /// </summary>
    private void UpdateActiveHeadSubscription( )
    {
        Document? current = _list.Count > 0 ? _list[ 0 ].Head : null;
        if (ReferenceEquals(current, _subscribedHead))
        {
            return;
        }
        if (_subscribedHead is not null)
        {
            _subscribedHead.ModifiedChanged -= DocumentModifiedHandler;
        }
        _subscribedHead = current;
        if (_subscribedHead is not null)
        {
            _subscribedHead.ModifiedChanged += DocumentModifiedHandler;
        }
    }

    /// <summary>
    /// Dispose clears _bag before resuming, so disposing the same scope twice decrements the
    /// counter only once.
    /// </summary>
    private sealed class SuspensionScope(DocumentBag bag) : IDisposable
    {
        private DocumentBag? _bag = bag;

        public void Dispose( )
        {
            DocumentBag? bag = _bag;
            _bag = null;
            bag?.ResumeEvents( );
        }
    }

    /// <summary>
    /// Nested calls stack up. For example, with two nested scopes the counter reaches 2; the inner
    /// Dispose drops it to 1 and does nothing else, and the outer Dispose drops it to 0 and raises
    /// Restored. Events raised in between are dropped, not queued.
    /// </summary>
    public IDisposable SuspendEvents( )
    {
        _eventsSuspended++;
        return new SuspensionScope(this);
    }

    private void ResumeEvents( )
    {
        _eventsSuspended--;
        if (_eventsSuspended > 0)
        {
            return;
        }
        UpdateActiveHeadSubscription( );
        if (_list.Count > 0)
        {
            // Restored carries only stack 0, so it does not say which stacks were added, moved or
            // removed while events were suspended.
            Changed?.Invoke(this, new DocumentBagEventArgs(_list[ 0 ], DocumentBagEventType.Restored));
        }
    }

    public int Count => _list.Count;

    public Document Current
    {
        get
        {
            // The getter can change state: on an empty list it adds an inactive document and
            // raises Added and then Floated before returning.
            if (_list.Count == 0)
            {
                DocumentStack stack = new DocumentStack(Document.NewInactiveDocument( ));
                _list.Add(stack);
                RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Added));
                RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
            }
            return _list[ 0 ].Head;
        }
    }

    public DocumentStack this[ int index ] => _list[ index ];

    public IEnumerable<DocumentStack> All
    {
        get
        {
            // The iterator copies the list on its first step. Callers can therefore Push, Queue or
            // Pop while enumerating without breaking the loop, but they will not see those
            // changes.
            DocumentStack[ ] tmp = [ .. _list ];
            foreach (DocumentStack stack in tmp)
            {
                yield return stack;
            }
        }
    }

    public IEnumerable<DocumentStack> Unsaved
    {
        get
        {
            foreach (DocumentStack stack in All)
            {
                if (stack.ContainsUnsaved)
                {
                    yield return stack;
                }
            }
        }
    }

    public int Index(Document doc)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            // Only each stack's head and root are compared, by reference. A document lying between
            // them inside a stack is not found, and the method returns -1.
            if (ReferenceEquals(doc, _list[ i ].Head) || ReferenceEquals(doc, _list[ i ].Root))
            {
                return i;
            }
        }
        return -1;
    }

    public int Index(string filePath)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            // The comparison is ordinal and case-sensitive and checks only the root's path. For
            // example, "C:\A.ghx" and "c:\a.ghx" count as different files.
            if (string.Equals(filePath, _list[ i ].Root.File.Path, StringComparison.Ordinal))
            {
                return i;
            }
        }
        return -1;
    }

    public bool Contains(string filePath)
    {
        return Index(filePath) >= 0;
    }

    public bool Pop(Document doc, bool accept = true)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            // Only a stack whose head is doc is affected. Passing a root that has pushed documents
            // above it matches nothing, and the method returns false.
            if (ReferenceEquals(_list[ i ].Head, doc))
            {
                DocumentStack stack = _list[ i ];
                if (i == 0)
                {
                    // Sunk is raised before anything changes, so listeners still see this stack as
                    // the active one.
                    RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Sunk));
                }
                // Head equals root when the stack holds a single document. In that case the whole
                // stack is removed and the document is closed after Removed has been raised.
                if (ReferenceEquals(stack.Head, stack.Root))
                {
                    _list.RemoveAt(i);
                    RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Removed));
                    stack.Head.Close( );
                    if (i == 0)
                    {
                        // Removing the active stack promotes the next stack with Floated. If none
                        // remain, a fresh inactive document is added with Added and Floated, so
                        // the list never becomes empty here.
                        if (_list.Count == 0)
                        {
                            stack = new DocumentStack(Document.NewInactiveDocument( ));
                            _list.Add(stack);
                            RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Added));
                            RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
                        }
                        else
                        {
                            RaiseChanged(new DocumentBagEventArgs(_list[ 0 ], DocumentBagEventType.Floated));
                        }
                    }
                }
                else
                {
                    // accept is forwarded to the stack's own Pop. The stack stays in the bag with
                    // a new head, and Floated follows when it is the active stack, so the new head
                    // is shown.
                    stack.Pop(accept);
                    RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Popped));
                    if (i == 0)
                    {
                        RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool Push(Document doc, Document? parent = null)
    {
        // Queue adds doc if it is new. It returns false, which is ignored, when doc is null or
        // already the head or root of a stack.
        Queue(doc, parent);
        // Moves the stack whose head is doc to the front. For example, with [A, B, C] and doc as
        // C's head, the result is [C, A, B], raising Sunk for A and then Floated for C. If doc is
        // only a root, no stack moves.
        if (!ReferenceEquals(_list[ 0 ].Head, doc))
        {
            for (int i = 1; i < _list.Count; i++)
            {
                if (ReferenceEquals(_list[ i ].Head, doc))
                {
                    DocumentStack stack = _list[ i ];
                    _list.RemoveAt(i);
                    _list.Insert(0, stack);
                    // After the insert, index 1 holds the previously active stack.
                    RaiseChanged(new DocumentBagEventArgs(_list[ 1 ], DocumentBagEventType.Sunk));
                    RaiseChanged(new DocumentBagEventArgs(_list[ 0 ], DocumentBagEventType.Floated));
                    break;
                }
            }
        }
        return true;
    }

    public bool Queue(Document doc, Document? parent = null)
    {
        if (doc is null)
        {
            return false;
        }
        // A document that is already the head or root of some stack is never added a second time.
        if (Index(doc) >= 0)
        {
            return false;
        }
        DocumentStack stack;
        if (parent is null)
        {
            stack = new DocumentStack(doc);
            _list.Add(stack);
            RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Added));
            // The first stack in the bag becomes active at once.
            if (_list.Count == 1)
            {
                RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
            }
            else if (_list.Count == 2 && _list[ 0 ].Root.IsEmpty)
            {
                // Replaces an empty placeholder. For example, when the only stack holds an empty
                // inactive document, queuing X removes that stack and raises Sunk and Removed for
                // it, then Floated for X.
                DocumentStack oldStack = _list[ 0 ];
                _list.RemoveAt(0);
                RaiseChanged(new DocumentBagEventArgs(oldStack, DocumentBagEventType.Sunk));
                RaiseChanged(new DocumentBagEventArgs(oldStack, DocumentBagEventType.Removed));
                RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
            }
            return true;
        }
        // With a parent, doc is pushed onto the stack whose head is parent. The method returns
        // false if no stack has parent as its head.
        for (int i = 0; i < _list.Count; i++)
        {
            if (ReferenceEquals(_list[ i ].Head, parent))
            {
                stack = _list[ i ];
                stack.Push(doc);
                RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Pushed));
                if (i == 0)
                {
                    RaiseChanged(new DocumentBagEventArgs(stack, DocumentBagEventType.Floated));
                }
                return true;
            }
        }
        return false;
    }

    public bool RegisterAcceptHandler(Document doc, Action<Document> callback)
    {
        if (doc is null || callback is null)
        {
            return false;
        }
        // Stacks are asked in list order, and the first one that accepts the registration ends the
        // search.
        foreach (DocumentStack stack in _list)
        {
            if (stack.RegisterAcceptHandler(doc, callback))
            {
                return true;
            }
        }
        return false;
    }

    public bool RegisterRejectHandler(Document doc, Action<Document> callback)
    {
        if (doc is null || callback is null)
        {
            return false;
        }
        foreach (DocumentStack stack in _list)
        {
            if (stack.RegisterRejectHandler(doc, callback))
            {
                return true;
            }
        }
        return false;
    }

    public string PathSequence(string separator, bool omitHead)
    {
        List<string> tmp = [ ];
        foreach (DocumentStack stack in All)
        {
            // Only roots that have a path are listed. With roots "a.ghx" and "b.ghx", a separator
            // of ";" and omitHead false, the result is "a.ghx;b.ghx".
            if (stack.Root.File.HasPath)
            {
                // omitHead drops a root only when that root is itself the current document. A root
                // of the active stack that has documents pushed above it is still listed.
                if (!omitHead || stack.Root != Current)
                {
                    tmp.Add(stack.Root.File.Path!);
                }
            }
        }
        return string.Join(separator, tmp);
    }

    /// <summary>
    /// Best-effort final autosave of every modified, non-empty document on shutdown.
    /// </summary>
    public void FlushModifiedAutoSavesForShutdown( )
    {
        foreach (DocumentStack stack in All)
        {
            // Every document in every stack is visited, not just the roots. A failed autosave is
            // logged and the loop moves on to the next document.
            foreach (Document? doc in stack.Documents)
            {
                if (doc is null || doc.IsEmpty || !doc.Modified)
                {
                    continue;
                }
                try
                {
                    doc.File.AutoSave(AutoSaveReason.Force);
                }
                catch (Exception ex)
                {
                    Logger.Add(ex, $"DocumentBag.FlushModifiedAutoSavesForShutdown() for '{doc.File.DisplayText}'");
                }
            }
        }
    }

    public Dialog? CreateLastChanceSaveDialog( )
    {
        // Only unsaved stacks whose root has no file path get a row. With none, null is returned
        // and no dialog is built.
        DocumentStack[ ] unsaved = [.. Unsaved.Where(s => !s.Root.File.HasPath)];
        int count = unsaved.Length;
        if (count == 0)
        {
            return null;
        }
        // Dialog auto-sizes itself to the content child control
        // so there is no need to calculate the total height of all the UnsavedDocumentControl's added
        // to the StackLayout
        Dialog form = new Dialog
        {
            AutoSize = true,
            Minimizable = false,
            Maximizable = false,
            ShowInTaskbar = true,
            Title = "Grasshopper 2.0 Last Chance Save",
            ClientSize = new Size(350, Math.Min(600, count * UnsavedDocumentControl.ControlHeight)),
        };
        StackLayout main = new StackLayout
        {
            Padding = 0,
            Spacing = 0,
            Orientation = Orientation.Vertical,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        foreach (DocumentStack stack in unsaved)
        {
            UnsavedDocumentControl control = new UnsavedDocumentControl(stack.Root);
            main.Items.Add(new StackLayoutItem(control, expand: false));
        }
        form.Content = new Scrollable
        {
            Content = main,
        };
        form.KeyDown += (_, ke) =>
        {
            if (ke.Key == Keys.Escape)
            {
                form.Close( );
            }
        };
        form.Shown += (_, _) =>
        {
            // Resizing the dialog once it is shown forces its content to be redrawn.
            form.Width++;
        };
        return form;
    }

    /// <summary>
    /// One row per document: a 250-wide preview panel next to a column of Save, Save As and Discard
    /// buttons. The dialog width of 350 matches ControlWidth.
    /// </summary>
    private sealed class UnsavedDocumentControl : StackLayout
    {
        public const int ControlWidth = 350;
        public const int ControlHeight = 150;

        public UnsavedDocumentControl(Document doc)
        {
            Document = doc ?? throw new ArgumentNullException(nameof(doc));

            Spacing = 0;
            Padding = 0;
            Orientation = Orientation.Horizontal;
            VerticalContentAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

            DocumentPanel panel = new DocumentPanel(doc) { Width = 250, Height = ControlHeight };
            Items.Add(new StackLayoutItem(panel, expand: false));

            // In the last-chance dialog every root lacks a path, so Save shows an ellipsis and
            // Save As is disabled.
            string saveEllipsis = doc.File.HasPath ? string.Empty : "…";
            Button buttonSave = new Button { Text = $"Save{saveEllipsis}", ToolTip = "Save this file." };
            Button buttonSaveAs = new Button { Text = "Save As…", ToolTip = "Save this file under a different name.", Enabled = doc.File.HasPath };
            Button buttonDiscard = new Button { Text = "Discard", ToolTip = "Discard any changes made to this file." };

            StackLayout actions = new StackLayout
            {
                Spacing = 2,
                Padding = 2,
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
            };
            // Expanding empty labels above and below the buttons centre them vertically in the
            // row.
            actions.Items.Add(new StackLayoutItem(new Label( ), expand: true));
            actions.Items.Add(new StackLayoutItem(buttonSave, expand: false));
            actions.Items.Add(new StackLayoutItem(buttonSaveAs, expand: false));
            actions.Items.Add(new StackLayoutItem(buttonDiscard, expand: false));
            actions.Items.Add(new StackLayoutItem(new Label( ), expand: true));

            buttonSave.Click += (_, _) =>
            {
                // The window that holds this row becomes the owner. The row is removed only when
                // Save returns true, so a failed or cancelled save leaves it in place.
                DocumentIO docIO = new DocumentIO(doc, trackFiles: true, reportErrors: true, retainRoot: false, resolvePlugins: true)
                {
                    Window = ParentWindow,
                };
                if (docIO.Save(FileContents.All))
                {
                    RemoveThisFromParentAndMaybeCloseParent( );
                }
            };
            buttonSaveAs.Click += (_, _) =>
            {
                DocumentIO docIO = new DocumentIO(doc, trackFiles: true, reportErrors: true, retainRoot: false, resolvePlugins: true)
                {
                    Window = ParentWindow,
                };
                if (docIO.SaveAs(FileContents.All))
                {
                    RemoveThisFromParentAndMaybeCloseParent( );
                }
            };
            buttonDiscard.Click += (_, _) =>
            {
                RemoveThisFromParentAndMaybeCloseParent( );
            };
            // Disables the row, removes it from the dialog's StackLayout, and closes the window
            // once the last row is gone. Discard uses this too, without touching the document.
            void RemoveThisFromParentAndMaybeCloseParent( )
            {
                panel.Enabled = false;
                buttonSave.Enabled = false;
                buttonSaveAs.Enabled = false;
                if (Parent is StackLayout parent)
                {
                    foreach (var item in parent.Items)
                    {
                        if (item.Control == this)
                        {
                            parent.Items.Remove(item);
                            break;
                        }
                    }
                    if (parent.Items.Count == 0)
                    {
                        parent.ParentWindow?.Close( );
                    }
                }
            }

            Items.Add(new StackLayoutItem(actions, expand: true));

            Width = ControlWidth;
            Height = ControlHeight;
        }

        public Document Document { get; }
    }

    /// <summary>
    /// Restores documents recorded on the last shutdown.
    ///
    /// <list type="bullet">
    ///   <item>Named SessionEntry: opens the original file, or its autosave when the document
    ///         was modified and the original has not changed since shutdown, or when the original
    ///         is missing. A document loaded from an autosave keeps the original path and is
    ///         marked modified.</item>
    ///   <item>Unnamed top-level SessionEntry (ParentEntryIndex == -1): restored from its
    ///         autosave as an unnamed document.</item>
    ///   <item>Cluster inner-doc SessionEntry (ParentEntryIndex &gt;= 0): restored after all
    ///         other entries, by looking up the parent cluster on its restored parent document
    ///         and handing the restored inner doc to <see cref="Cluster.BeginInnerDocumentEdit"/>.</item>
    /// </list>
    /// Returns the number of restored documents.
    /// </summary>
    internal int OpenLastUsedDocuments(SessionRecord record)
    {
        if (record is null || record.Entries.Length == 0)
        {
            return 0;
        }

        int restored = 0;
        SessionEntry[ ] entries = record.Entries;
        // Track restored documents by entry index so cluster inner-doc entries can find
        // their parent doc.
        Document?[ ] restoredDocs = new Document?[ entries.Length ];

        // Every Queue and Push inside this block raises no Changed event. Disposing the scope
        // raises one Restored event at the end.
        using (SuspendEvents( ))
        {
            // ----- Pass 1: restore named entries + unnamed TOP-LEVEL entries -----
            for (int i = 0; i < entries.Length; i++)
            {
                SessionEntry entry = entries[ i ];
                // Unnamed entries that have a parent index are cluster inner documents. They wait
                // for pass 2 because their parent must already be in restoredDocs.
                if (entry is null || (entry.Kind == SessionEntryKind.Unnamed && entry.ParentEntryIndex >= 0))
                {
                    continue; // inner cluster entries deferred to pass 2
                }

                Document? doc = entry.Kind == SessionEntryKind.Named
                    ? TryRestoreNamedEntry(entry)
                    : TryRestoreUnnamedEntry(entry);

                if (doc is not null)
                {
                    restoredDocs[ i ] = doc;
                    restored++;
                }
            }

            // ----- Pass 2: restore cluster inner docs and re-establish edit-mode wiring -----
            for (int i = 0; i < entries.Length; i++)
            {
                SessionEntry entry = entries[ i ];
                if (entry is null || entry.Kind != SessionEntryKind.Unnamed || entry.ParentEntryIndex < 0)
                {
                    continue;
                }

                Document? doc = TryRestoreClusterInnerEdit(entry, restoredDocs);
                if (doc is not null)
                {
                    restoredDocs[ i ] = doc;
                    restored++;
                }
            }

            // Apply the active marker: if ActiveEntryIndex points at a doc we actually
            // restored, push that doc so it lands at the head of its stack.
            int active = record.ActiveEntryIndex;
            // The index is range-checked because it comes from the stored record and may point at
            // an entry that failed to restore.
            if (active >= 0 && active < restoredDocs.Length && restoredDocs[ active ] is not null)
            {
                Push(restoredDocs[ active ]!);
            }
        }

        return restored;
    }

    internal int OpenLastUsedDocuments(string? active, IEnumerable<string> loaded)
    {
        int nopened = 0;
        // The active path is opened with Activate so it lands at the front, and the remaining
        // paths are only queued. The count includes only successful opens.
        if (TryOpenDocument(active!, OpenDocumentOptions.Activate | OpenDocumentOptions.Track))
        {
            ++nopened;
        }
        foreach (string path in loaded)
        {
            if (TryOpenDocument(path, OpenDocumentOptions.Track))
            {
                ++nopened;
            }
        }
        return nopened;
    }

    private Document? TryRestoreNamedEntry(SessionEntry entry)
    {
        if (string.IsNullOrEmpty(entry.OriginalPath))
        {
            return null;
        }

        string openPath = entry.OriginalPath;
        bool fellBackToAutoSave = false;

        // If the document was modified and the original file has not changed since
        // shutdown, open the autosave instead.
        if (entry.WasModified
            && !string.IsNullOrEmpty(entry.AutoSavePath)
            && File.Exists(entry.AutoSavePath)
            && !OriginalChangedSinceShutdown(entry))
        {
            // Normal relaunch: untouched original stays bound, edits live in autosave.
            openPath = entry.AutoSavePath!;
            fellBackToAutoSave = true;
        }

        // This also covers the case where the original was deleted. An existing autosave is used
        // instead; otherwise a warning is logged and null is returned.
        if (!File.Exists(openPath))
        {
            // No native file - fall back to autosave.
            if (!string.IsNullOrEmpty(entry.AutoSavePath) && File.Exists(entry.AutoSavePath))
            {
                openPath = entry.AutoSavePath;
                fellBackToAutoSave = true;
            }
            else
            {
                Logger.Add(Level.Warning, $"Session restore could not locate '{entry.OriginalPath}'.");
                return null;
            }
        }

        try
        {
            // File tracking is turned off when the autosave is the source and left on when the
            // original is opened.
            DocumentIO docIO = new DocumentIO(document: null, trackFiles: !fellBackToAutoSave, reportErrors: false, retainRoot: false, resolvePlugins: true);

            // The roots of all current stacks are passed to Open. No callback is given, so a
            // failed open simply yields null.
            if (!docIO.Open(openPath, All.Select(s => s.Root), null))
            {
                return null;
            }

            Document? doc = docIO.Document;
            if (doc is null)
            {
                return null;
            }

            // Bind the document to its original path even though we loaded the autosave
            // snapshot, and mark it modified.
            if (fellBackToAutoSave)
            {
                // The autosave content is rebound to the original path with the overwrite warning
                // cleared. Modify marks it dirty so the restored edits still need saving.
                doc.File.Path = entry.OriginalPath;
                doc.File.FileOverwriteWarning = null;
                doc.Modify( );
            }

            // Queued, not pushed: the active document is chosen once, after both passes.
            Queue(doc);
            return doc;
        }
        catch (Exception ex)
        {
            Logger.Add(ex, $"DocumentBag.TryRestoreNamedEntry() for '{entry.OriginalPath}'");
            return null;
        }
    }

    private Document? TryRestoreUnnamedEntry(SessionEntry entry)
    {
        // Pure unnamed document: the autosave file is the document; it opens untitled.
        Document? doc = TryLoadUnnamedDuplicate(entry);
        if (doc is null)
        {
            return null;
        }

        Queue(doc);
        return doc;
    }

    /// <summary>
    /// Restore a cluster's inner-canvas edit-mode state. Re-uses the existing inner-doc edit
    /// machinery (<see cref="Cluster.BeginInnerDocumentEdit"/>) so the restored document is
    /// wired up the same way as a live open-for-editing path.
    /// </summary>
    private Document? TryRestoreClusterInnerEdit(SessionEntry entry, Document?[ ] restoredDocs)
    {
        // ParentEntryIndex comes from the stored record, so it is range-checked before being used
        // as an index.
        if (entry.ParentEntryIndex < 0 || entry.ParentEntryIndex >= restoredDocs.Length)
        {
            return null;
        }
        Document? parent = restoredDocs[ entry.ParentEntryIndex ];
        if (parent is null)
        {
            // Parent doc failed to restore in pass 1; the inner doc has nothing to attach to.
            Logger.Add(Level.Warning, $"Cluster inner-doc restore skipped — parent at entry index {entry.ParentEntryIndex} failed to restore.");
            return null;
        }

        // The as-cast also yields null when the found object is not a Cluster, and that case takes
        // the same skip path.
        Cluster? cluster = parent.Objects.Find(entry.ParentClusterId) as Cluster;
        if (cluster is null)
        {
            // The cluster no longer exists in the parent document; the inner doc has no home.
            Logger.Add(Level.Warning, $"Cluster inner-doc restore skipped — cluster {entry.ParentClusterId} not found in parent document.");
            return null;
        }

        Document? duplicate = TryLoadUnnamedDuplicate(entry);
        if (duplicate is null)
        {
            return null;
        }

        // Make the cluster's host doc the head of its DocumentStack first.
        Push(parent);

        // Hand the duplicate to the cluster.
        Document? pushed = cluster.BeginInnerDocumentEdit(duplicate);
        if (pushed is null)
        {
            Logger.Add(Level.Warning, $"Cluster inner-doc restore: {nameof(Cluster.BeginInnerDocumentEdit)} declined to push duplicate (Identity {entry.Identity}).");
            return null;
        }
        return pushed;
    }

    /// <summary>
    /// Open the autosave file of a session entry, wipe File.Path so the duplicate
    /// is a clean unnamed document, and apply the entry's persisted Identity. Used by both
    /// top-level unnamed restores and cluster-inner-doc restores. Returns null on any
    /// failure (the file is missing, the file is corrupt, etc.).
    /// </summary>
    private Document? TryLoadUnnamedDuplicate(SessionEntry entry)
    {
        // Top-level unnamed entries and cluster inner documents both load through this method.
        if (string.IsNullOrEmpty(entry.AutoSavePath))
        {
            return null; // unnamed restore requires an autosave; without one, nothing to restore
        }
        if (!File.Exists(entry.AutoSavePath))
        {
            Logger.Add(Level.Warning, $"Session restore could not locate unnamed autosave '{entry.AutoSavePath}' (Identity {entry.Identity}).");
            return null;
        }

        try
        {
            DocumentIO docIO = new DocumentIO(document: null, trackFiles: false, reportErrors: false, retainRoot: false, resolvePlugins: true);
            if (!docIO.Open(entry.AutoSavePath!, All.Select(s => s.Root), null))
            {
                return null;
            }

            Document? doc = docIO.Document;
            if (doc is null)
            {
                return null;
            }

            // Wipe the bound path so the duplicate is a clean unnamed document,
            // then re-assert the persisted Identity.
            doc.File.Path = null;
            doc.File.FileOverwriteWarning = null;
            // Identity is set after loading, so the restored document keeps the identity stored in
            // the session rather than whatever was read from the autosave.
            doc.Identity = entry.Identity;

            // Mark the doc as modified so it still needs to be saved by the user.
            doc.Modify( );
            return doc;
        }
        catch (Exception ex)
        {
            Logger.Add(ex, $"{nameof(DocumentBag)}.{nameof(TryLoadUnnamedDuplicate)}() Identity={entry.Identity}");
            return null;
        }
    }

    /// <summary>
    /// True if the original named file's on-disk write time is more recent than the
    /// write time recorded in the session entry. Treats missing entry data (default value)
    /// as "no info available, assume still current."
    /// </summary>
    private static bool OriginalChangedSinceShutdown(SessionEntry entry)
    {
        try
        {
            DateTime recordedUtc = entry.OriginalLastWriteUtc;
            // A default timestamp means nothing was recorded. Returning false then lets a modified
            // entry prefer its autosave.
            if (recordedUtc == default)
            {
                return false;
            }
            if (!File.Exists(entry.OriginalPath))
            {
                // The native file disappeared; the missing-file branch in
                // TryRestoreNamedEntry handles that case.
                return false;
            }
            // Example: if the recorded time is 10:00:00, an actual time of 10:00:01 counts as
            // unchanged and 10:00:02 counts as changed.
            DateTime actualUtc = File.GetLastWriteTimeUtc(entry.OriginalPath);
            // 1-second tolerance for filesystem timestamp drift.
            return actualUtc > recordedUtc.AddSeconds(1);
        }
        catch
        {
            return false;
        }
    }

    public bool TryOpenDocument(string file, OpenDocumentOptions options)
    {
        try
        {
            DocumentIO docIO = new DocumentIO(document: null, trackFiles: options.HasFlag(OpenDocumentOptions.Track), reportErrors: options.HasFlag(OpenDocumentOptions.Report), retainRoot: false, resolvePlugins: true);

            if (options.HasFlag(OpenDocumentOptions.Activate))
            {
                bool alreadyOpen = false;
                // If Open finds the file already open, the callback pushes the existing document
                // and marks alreadyOpen. A false result from Open then returns true, so reopening
                // an open file counts as success.
                if (docIO.Open(file, All.Select(s => s.Root), (doc) => { alreadyOpen = true; Push(doc); }))
                {
                    // Detach clears the file binding but keeps the old file name as FallbackName,
                    // so the document stays unbound while still showing that name.
                    if (options.HasFlag(OpenDocumentOptions.Detach))
                    {
                        string? filename = docIO.Document!.File.FileName;
                        docIO.Document.File.Clear( );
                        docIO.Document.File.FallbackName = filename;
                    }
                    Push(docIO.Document);
                }
                else
                {
                    return alreadyOpen;
                }
            }
            else
            {
                // Without Activate, the document is queued behind the current stacks and the
                // active document does not change.
                if (docIO.Open(file, All.Select(s => s.Root)))
                {
                    if (options.HasFlag(OpenDocumentOptions.Detach))
                    {
                        string? filename = docIO.Document!.File.FileName;
                        docIO.Document.File.Clear( );
                        docIO.Document.File.FallbackName = filename;
                    }
                    Queue(docIO.Document);
                }
                else
                {
                    return false;
                }
            }

            // Reached only when Open succeeded; failures and exceptions produce false.
            return true;
        }
        catch (UnauthorizedAccessException ex)
        {
            // Error dialogs appear only when Report is set; otherwise failures just return false.
            if (options.HasFlag(OpenDocumentOptions.Report))
            {
                new Error("File Open Error", ex)
                {
                    Suggestions = "Close whatever program is currently blocking this file, or manually copy the file to a different location."
                }.ShowModal(ErrorFields.Common);
            }
            return false;
        }
        catch (Exception ex)
        {
            if (options.HasFlag(OpenDocumentOptions.Report))
            {
                Error message = new Error("Unhandled Error", ex);
                message.ShowModal(ErrorFields.Common);
            }
            return false;
        }
    }
}
