/*
 * Represents one document: it tracks every live instance in a process-wide list of weak
 * references, owns a set of helper services built in its constructor, and switches the
 * referenced-objects service on or off through State. Construction registers the instance, creates
 * the services, routes object-list events into a modification counter, then moves from Closed to
 * the requested state so that the State setter runs. Close moves through Closing to Closed,
 * clearing services and deregistering, while the finalizer deregisters any instance that never
 * finished closing. Store and the reader constructor write and read named sections, and Modify and
 * Unmodify raise ModifiedChanged only when the counter crosses zero.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;
using GrasshopperIO.DataBase;

using Grasshopper.Collections;
using Grasshopper.Diagnostics;
using Grasshopper.Undo;
using System.Collections;

namespace Grasshopper.Doc
{
    public class Document
    {
        /// <summary>
        /// Shared by all documents; it holds weak references, so being registered here does not
        /// keep a document alive.
        /// </summary>
        static readonly WeakList _globalDocumentInstances = new WeakList();
        sealed class WeakList : ConcurrentList<WeakReference<Document>> { }

        /// <summary>
        /// This instance's entry in the shared list; it becomes null once Close completes or the
        /// finalizer runs, and AllDocuments then skips the document.
        /// </summary>
        WeakReference<Document> _weakReference;

        public static IEnumerable<Document> AllDocuments
        {
            get
            {
                // Enumerates a snapshot array, so documents added or removed on other threads do
                // not disturb this iteration.
                WeakReference<Document>[] refs = _globalDocumentInstances.ToArray();
                foreach (WeakReference<Document> wr in refs)
                {
                    if (wr.TryGetTarget(out Document doc))
                    {
                        // A document can still be reachable yet already deregistered, closing or
                        // closed; this check hides all three cases.
                        if (doc._weakReference != null && doc.State != DocumentState.Closing && doc.State != DocumentState.Closed)
                            yield return doc;
                    }
                }
            }
        }

        public static Document NewInertDocument()
        {
            return new Document(DocumentState.Inert);
        }

        public static Document NewInactiveDocument()
        {
            // The inactive and active factories turn preview on; the inert factory leaves it at
            // whatever DocumentPreview sets by default.
            return new Document(DocumentState.Inactive) { Preview = { Enabled = true } };
        }

        public static Document NewActiveDocument()
        {
            return new Document(DocumentState.Active) { Preview = { Enabled = true } };
        }

        DocumentState _state = DocumentState.Inert;

        Document(DocumentState state)
        {
            // The constructor must end in a live state, so Closing and Closed are rejected before
            // any registration happens.
            switch (state)
            {
                case DocumentState.Closing:
                    throw new ArgumentException($"The '{nameof(state)}' passed to a document constructor may not be '{DocumentState.Closing}'.");
                case DocumentState.Closed:
                    throw new ArgumentException($"The '{nameof(state)}' passed to a document constructor may not be '{DocumentState.Closed}'.");
            }

            Logger.Add(Level.Info, $"New {state} document constructed.");

            // Registration happens before the services are built, so the instance is listed even
            // if a later service constructor throws.
            _weakReference = new WeakReference<Document>(this);
            _globalDocumentInstances.Add(_weakReference);

            File = new FileUtility(this);
            Globals = new GlobalServer(this);
            NamedViews = new NamedViews();
            this.Preview = new DocumentPreview(this);
            Methods = new DocumentMethods(this);
            Solution = new SolutionServer(this);
            References = new ReferencedObjects(this, false);
            Dependencies = new DocumentDependencies(this);
            Undo = new Undo.History(this);
            CustomValues = new KeyedValues();
            Objects = new ObjectList(this);
            // Adds, removals and expiries in the object list now count as modifications.
            RegisterObjectListEvents();

            // Forcing the field to Closed guarantees the next assignment differs from it, so the
            // setter runs in full; for example, NewActiveDocument goes from Closed to Active and
            // sets References.Enabled to true.
            _state = DocumentState.Closed;
            State = state;
        }

        /// <summary>
        /// 	Cleans all relevant variables and releases references.
        /// </summary>
        public void Close()
        {
            // Repeated or re-entrant calls return at once, so services are cleared only a single
            // time.
            if (_state == DocumentState.Closing) return;
            if (_state == DocumentState.Closed) return;
            State = DocumentState.Closing;

            // The finally block ensures the state reaches Closed even if a clear step throws; in
            // that case deregistration and finalizer suppression are skipped, and the finalizer
            // deregisters later.
            try
            {
                File.Clear();
                Undo.Clear();
                Objects.Clear();
                Dependencies.Clear();
                Solution.Stop();

                // Once removed, AllDocuments no longer yields this document.
                _globalDocumentInstances.Remove(_weakReference);
                _weakReference = null;

                // All done - suppress finalize and completely destroy us.
                GC.SuppressFinalize(this);
            }
            finally
            {
                State = DocumentState.Closed;
            }
        }

        /// <summary>
        /// This runs only if Close did not reach SuppressFinalize; the reference is copied and
        /// nulled before removal, so it is removed at most once.
        /// </summary>
        ~Document ()
        {
            Solution.Stop();

            var tempReference = _weakReference;
            _weakReference = null;
            if (tempReference != null)
                _globalDocumentInstances.Remove(tempReference);
        }

        public void Store(GrasshopperIO.IWriter writer)
        {
            // Writes every section, using FileContents.All.
            Store(writer, FileContents.All);
        }

        public void Store(GrasshopperIO.IWriter writer, FileContents contents)
        {
            using (Logger.MeasureSpan("Document '" + File.DisplayText + "' serialisation"))
            {
                // The Objects section is written for every contents value, including Minimal.
                Objects.Store(writer.CreateWriter("Objects"), contents);

                // Preview is left out only when the contents value is exactly Minimal.
                if (contents != FileContents.Minimal)
                    Preview.Store(writer.CreateWriter("Preview"));

                // Empty collections are not written at all, so a reader finds no section for them.
                if (NamedViews.Count > 0 && contents.HasFlag(FileContents.NamedViews))
                    writer.Storable("NamedViews", NamedViews);

                if (CustomValues.Count > 0 && contents.HasFlag(FileContents.CustomValues))
                    writer.Storable("CustomValues", CustomValues);

                // Backup settings depend on the CustomValues flag, not on CustomValues holding any
                // entries; the method is always written, while timestamp and folder are written
                // only when they are non-empty.
                if (contents.HasFlag(FileContents.CustomValues))
                {
                    var backupSettings = writer.CreateWriter("Backup");
                    backupSettings.Integer32("Method", (int)File.BackupMethod);
                    if (!string.IsNullOrEmpty(File.BackupTimestamp))
                        backupSettings.String("Timestamp", File.BackupTimestamp);
                    if (!string.IsNullOrEmpty(File.BackupUserFolder))
                        backupSettings.String("Folder", File.BackupUserFolder);
                }
                if (!Undo.IsEmpty && contents.HasFlag(FileContents.Undo))
                    writer.Storable("Undo", Undo);
            }
        }

        /// <summary>
        /// Chaining to the Inert constructor builds every service first; each section found then
        /// replaces or adjusts those defaults, and a missing section leaves the default in place.
        /// </summary>
        public Document(GrasshopperIO.IReader reader)
            : this(DocumentState.Inert)
        {
            // Gives the log label: the node's shared path, "unset" when that path is null, or
            // "unknown" when the reader is not a Node.
            string docpath = reader is Node nd ? nd.Shared.Path ?? "unset" : "unknown";
            using (Logger.MeasureSpan("Document '" + docpath + "' deserialisation"))
            {
                if (reader.FindReader("CustomValues") != null)
                {
                    // If the stored value comes back null, the empty KeyedValues made by the
                    // constructor is kept.
                    CustomValues = reader.Storable<KeyedValues>("CustomValues") ?? CustomValues;
                }

                IReader undoReader = reader.FindReader("Undo");
                if (undoReader != null)
                {
                    Undo = new Undo.History(this, undoReader);
                }

                IReader backupSettings = reader.FindReader("Backup");
                if (backupSettings != null)
                {
                    if (backupSettings.HasItem("Method"))
                        File.BackupMethod = (BackupMethod)backupSettings.Integer32("Method");
                    if (backupSettings.HasItem("Timestamp"))
                        File.BackupTimestamp = backupSettings.String("Timestamp");
                    if (backupSettings.HasItem("Folder"))
                        File.BackupUserFolder = backupSettings.String("Folder");
                }

                GrasshopperIO.IReader objectsReader = reader.FindReader("Objects");
                if (objectsReader != null)
                {
                    if (Objects != null)
                    {
                        // Handlers are removed from the old list before it is replaced, so the
                        // discarded list can no longer call Modify.
                        ClearObjectListEvents();
                        Objects = null;
                    }

                    Objects = new ObjectList(this);
                    Objects.Read(objectsReader);

                    // Handlers are attached only after Read, so any ObjectAdded raised while
                    // loading does not mark the new document as modified.
                    RegisterObjectListEvents();
                }

                // A Preview child section is used when present; otherwise the flat Preview,
                // PreviewWires and PreviewMeshes booleans on the root reader are applied if they
                // exist.
                GrasshopperIO.IReader previewReader = reader.FindReader("Preview");
                if (previewReader != null)
                {
                    Preview.Restore(previewReader);
                }
                else
                {
                    if (reader.HasItem("Preview"))
                        Preview.Enabled = reader.Boolean("Preview");
                    if (reader.HasItem("PreviewWires"))
                        Preview.DrawWires = reader.Boolean("PreviewWires");
                    if (reader.HasItem("PreviewMeshes"))
                        Preview.DrawMeshes = reader.Boolean("PreviewMeshes");
                }
            }
        }

        #region Events
        /// <summary>
        /// Occurs when the modified state changes.
        /// </summary>
        public event EventHandler<DocumentModifiedEventArgs> ModifiedChanged;

        /// <summary>
        /// Occurs when the state changes.
        /// </summary>
        public event EventHandler<DocumentStateEventArgs> StateChanged;
        #endregion

        /// <summary>
        /// A document counts as empty only with no file path, no undo records, no objects and no
        /// custom values; named views and preview settings are not considered.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (File.HasPath)
                    return false;

                if (!Undo.IsEmpty)
                    return false;

                if (Objects.Count > 0)
                    return false;

                if (CustomValues.Count > 0)
                    return false;

                return true;
            }
        }

        public Undo.History Undo { get; }

        public NamedViews NamedViews { get; }

        public FileUtility File { get; }

        public DocumentMethods Methods { get; }

        public DocumentPreview Preview { get; }

        /// <summary>
        /// Kept private; only the State setter turns it on or off.
        /// </summary>
        ReferencedObjects References { get; }
        public DocumentDependencies Dependencies { get; }

        /// <summary>
        /// The informational note attached to a document.
        /// </summary>
        public string Notes
        {
            // Notes are stored as the "Notes" entry of CustomValues, so they are saved and loaded
            // with that section.
            get { return CustomValues.Get("Notes", string.Empty); }
            set
            {
                // Blank or whitespace notes delete the key rather than storing it, so they do not
                // make CustomValues non-empty for IsEmpty or Store.
                if (string.IsNullOrWhiteSpace(value))
                    CustomValues.Delete("Notes");
                else
                    CustomValues.Set("Notes", value);
            }
        }

        public override string ToString()
        {
            return File.DisplayText;
        }

        public ObjectList Objects { get; }

        void RegisterObjectListEvents()
        {
            Objects.ObjectAdded += ObjectsModifiedHandler;
            Objects.ObjectRemoved += ObjectsModifiedHandler;
            Objects.ObjectExpired += ObjectsModifiedHandler;
            Objects.ObjectPreviewChanged += ObjectPreviewHandler;
        }

        void ClearObjectListEvents()
        {
            Objects.ObjectAdded -= ObjectsModifiedHandler;
            Objects.ObjectRemoved -= ObjectsModifiedHandler;
            Objects.ObjectExpired -= ObjectsModifiedHandler;
            Objects.ObjectPreviewChanged -= ObjectPreviewHandler;
        }

        void ObjectsModifiedHandler(object sender, EventArgs e)
        {
            Modify();
        }

        void ObjectPreviewHandler(object sender, ObjectEventArgs e)
        {
            // Preview changes schedule a redraw only while the document is Active.
            if (State == DocumentState.Active)
                Preview.Schedule();
        }

        public KeyedValues CustomValues { get; }
        public GlobalServer Globals { get; }
        public SolutionServer Solution { get; }

        private IDocumentParent _parent;
        public IDocumentParent Parent
        {
            get => _parent;
            set
            {
                var oldParent = _parent;
                // Assigning the current parent again does nothing and raises no event.
                if (oldParent == value)
                    return;

                // check for self-reference loops
                {
                    // This walks upward from parent to its owning document to that document's
                    // parent; for example, if the new parent is owned by document B and B's parent
                    // is owned by this document, it throws. A null value skips the loop, and a
                    // throw leaves _parent unchanged.
                    var ancestor = value;
                    while (ancestor is object)
                    {
                        var doc = ancestor.ParentObject?.Document;
                        if (doc is null)
                            break;
                        else if (doc == this)
                            throw new ArgumentException("Cyclical dependencies between documents are not allowed.");
                        else
                            ancestor = doc.Parent;
                    }
                }

                _parent = value;
                ParentChanged?.Invoke(this, new BeforeAfterEventArgs<Document, IDocumentParent>(this, oldParent, value));
            }
        }
        public event EventHandler<BeforeAfterEventArgs<Document, IDocumentParent>> ParentChanged;

        /// <summary>
        /// Configures the state of the document.
        /// </summary>
        public DocumentState State
        {
            get => _state;
            set
            {
                // Assigning the current state again does nothing and raises no event.
                if (_state == value)
                    return;

                var oldState = _state;
                _state = value;

                switch (value)
                {
                    case DocumentState.Active:
                    case DocumentState.Inactive:
                        // References are enabled only in the Active and Inactive states, which are
                        // the live, non-inert ones.
                        References.Enabled = true;
                        break;

                    case DocumentState.Inert:
                    case DocumentState.Closing:
                    case DocumentState.Closed:
                        References.Enabled = false;
                        break;

                    default:
                        throw new InvalidOperationException("Unrecognised document state assigned: " + value);
                }

                // Handlers receive both the previous state and the new one.
                StateChanged?.Invoke(this, new DocumentStateEventArgs(this, oldState, _state));
            }
        }

        /// <summary>
        /// Gets whether the Document currently contains unsaved changes.
        /// </summary>
        public bool Modified => Modifications > 0;

        /// <summary>
        /// Gets the number of modifications that have been applied independent of any Undo state.
        /// </summary>
        public int Modifications { get; private set; }

        /// <summary>
        /// Marks that the document has unsaved changes.
        /// </summary>
        public void Modify()
        {
            int modifications = Modifications;
            // Only the change from zero to one raises ModifiedChanged; for example, three calls
            // give a count of 3 but raise one event.
            if (modifications == 0)
            {
                Modifications = 1; // Only assign once.
                ModifiedChanged?.Invoke(this, new DocumentModifiedEventArgs(this, false, true));
            }
            else
                Modifications = modifications + 1;
        }

        /// <summary>
        /// Marks that the document has been saved and should not have any unsaved changes.
        /// </summary>
        public void Unmodify()
        {
            // When already unmodified, this does nothing, so no event is raised and the auto-save
            // file is not deleted; otherwise the count returns to zero and the auto-save file is
            // removed.
            if (Modifications > 0)
            {
                Modifications = 0;
                ModifiedChanged?.Invoke(this, new DocumentModifiedEventArgs(this, true, false));
                File.DeleteAutoSaveFile();
            }
        }
    }
}
