/*
 * Constructs, tracks, serialises and closes documents. Every instance registers a weak reference
 * in a static list, which AllDocuments reads and which Close or the finalizer removes from. The
 * private constructor builds all sub-services and then assigns State so that state-dependent setup
 * runs, and the factories pick Inert, Inactive or Active. Store writes the sections selected by
 * FileContents flags, and the reader constructor starts from a fresh Inert document, replacing its
 * custom values, animations, undo history and object list with stored ones when those sections
 * exist.
 */
using Grasshopper2.Animation;
using Grasshopper2.Collections;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Undo;
using System.IO.Compression;
using GrasshopperIO;

namespace Grasshopper2.Doc;

public partial class Document : IStorable
{
  /// <summary>
  /// Cached hash; Guid.Empty means it must be recomputed.
  /// </summary>
  Guid _hashId = Guid.Empty;

  /// <summary>
  /// The backing field starts Inert, but the constructor overwrites it before assigning State.
  /// </summary>
  DocumentState _state = DocumentState.Inert;
  WeakReference<Document>? _weakReference;
  static readonly WeakList _globalDocumentInstances = [];

  private Document(DocumentState state)
  {
    // Closing and Closed are rejected before any member is created, so a failed construction
    // leaves Solution null for the finalizer.
    switch (state)
    {
      case DocumentState.Closing:
        throw new ArgumentException($"The '{nameof(state)}' passed to a document constructor" +
          $" may not be '{DocumentState.Closing}'.");

      case DocumentState.Closed:
        throw new ArgumentException($"The '{nameof(state)}' passed to a document constructor" +
          $" may not be '{DocumentState.Closed}'.");
    }
    Logger.Add(Level.Info, $"New {state} document constructed.");
    _weakReference = new(this);
    _globalDocumentInstances.Add(_weakReference);

    CustomValues = new();
    RegisterCustomValuesEvents();

    File = new(this);
    Globals = new(this);
    NamedViews = new();
    Animations = new(this);
    Display = new(this);
    Methods = new(this);
    Solution = new(this);
    References = new(this, false);
    Dependencies = new(this);

    Undo = new(this);
    RegisterUndoHistoryEvents();

    Objects = new(this);
    RegisterObjectListEvents();

    // Setting the field to Closed first means the State setter always sees a change, because
    // Closed is never a legal argument, so References and StateChanged are always set up; for
    // example, Inert disables references, while Active enables them and triggers a full update.
    _state = DocumentState.Closed;
    State = state;
  }

  public void Close()
  {
    // Closing a document that is already closing or closed does nothing.
    switch (_state)
    {
      case DocumentState.Closing:
      case DocumentState.Closed:
        return;
    }

    State = DocumentState.Closing;

    try
    {
      Solution.Stop();
      File.Clear();
      Undo.Clear();

      Objects.Clear();
      Dependencies.Clear();

      _globalDocumentInstances.Remove(_weakReference!);
      _weakReference = null;
    }
    finally
    {
      // The finally block leaves the document Closed even if a clear step throws, and it
      // suppresses the finalizer, whose cleanup Close has already done.
      State = DocumentState.Closed;
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Stops the solution and removes this document from the global document list.
  /// </summary>
  ~Document()
  {
    // The null-conditional call is needed because the constructor can throw before Solution is
    // assigned.
    Solution?.Stop();

    var w = _weakReference;
    _weakReference = null;
    if (w is not null)
      _globalDocumentInstances.Remove(w);
  }

  public static IEnumerable<Document> AllDocuments
  {
    get
    {
      // Iterates a snapshot, so documents added or removed meanwhile do not disturb the
      // enumeration; collected, unregistered, closing and closed documents are skipped.
      var locks = _globalDocumentInstances.ToArray();
      foreach (var lck in locks)
      {
        if (lck.TryGetTarget(out var doc))
        {
          if (doc._weakReference is null ||
              doc.State == DocumentState.Closing ||
              doc.State == DocumentState.Closed)
            continue;

          yield return doc;
        }
      }
    }
  }

  public static Document NewInertDocument() => new(DocumentState.Inert);

  public static Document NewInactiveDocument()
  {
    // Only the inactive and active factories enable the display.
    return new(DocumentState.Inactive) { Display = { Enabled = true } };
  }

  public static Document NewActiveDocument()
  {
    return new(DocumentState.Active) { Display = { Enabled = true } };
  }

  /// <summary>
  /// The store function writes data into a storage.
  /// </summary>
  public void Store(GrasshopperIO.IWriter writer) => Store(writer, FileContents.All);

  public void Store(GrasshopperIO.IWriter writer, FileContents contents)
  {
    using var mgr = Logger.MeasureSpan($"Document '{File.DisplayText}' serialisation");

    Objects.Store(writer.CreateWriter("Objects"), contents);

    // Minimal contents leave out the display section.
    if (contents != FileContents.Minimal)
      Display.Store(writer.CreateWriter("Display"));

    writer.Boolean("ViewportDragging", ViewportDragging);

    if (contents.HasFlag(FileContents.Projection))
    {
      // A zero or near-zero zoom is not written, and reading then falls back to the object pivot
      // centre at zoom 1.
      if (Projection.Zoom > 1e-8)
      {
        writer.EtoPointF("ProjectionPoint", Projection.Point);
        writer.Number32("ProjectionZoom", Projection.Zoom);
      }
    }

    if (NamedViews.Count > 0 && contents.HasFlag(FileContents.NamedViews))
      writer.Storable("NamedViews", NamedViews);

    if (Animations.StoredCount > 0 && contents.HasFlag(FileContents.Animations))
      writer.Storable("Animations", Animations);

    if (CustomValues.Count > 0 && contents.HasFlag(FileContents.CustomValues))
      writer.Storable("CustomValues", CustomValues);

    if (contents.HasFlag(FileContents.CustomValues))
    {
      // Backup should only be stored with the CustomValues to match the deserialiser.
      var backup = writer.CreateWriter("Backup");
      backup.Integer32("Method", (int)File.BackupMethod);
      if (!string.IsNullOrEmpty(File.BackupTimestamp))
        backup.String("Timestamp", File.BackupTimestamp);
      if (!string.IsNullOrEmpty(File.BackupUserFolder))
        backup.String("Folder", File.BackupUserFolder);
    }

    // An empty undo history is never written, even when the Undo flag is set.
    if (!Undo.IsEmpty && contents.HasFlag(FileContents.Undo))
      writer.Storable("Undo", Undo);
  }

  /// <summary>
  /// The Read function reads data from a storage.
  /// </summary>
  public Document(GrasshopperIO.IReader reader)
    : this(DocumentState.Inert)
  {
    using var mgr = Logger.MeasureSpan("Document deserialisation");

    // Stored custom values replace the fresh set, so events are registered again on the new
    // instance and references are resynced from it.
    if (reader.FindReader("CustomValues") is not null)
    {
      var values = reader.Storable<KeyedValues>("CustomValues");
      if (values is not null)
      {
        CustomValues = values;
        RegisterCustomValuesEvents();
        References.SyncFromCustomValues();
      }
    }

    var animationReader = reader.FindReader("Animations");
    if (animationReader is not null)
      Animations = new(this, animationReader);

    var undoReader = reader.FindReader("Undo");
    if (undoReader is not null)
    {
      Undo = new(this, undoReader);
      RegisterUndoHistoryEvents();
    }

    var backup = reader.FindReader("Backup");
    if (backup is not null)
    {
      if (backup.HasItem("Method"))
        File.BackupMethod = (BackupMethod)backup.Integer32("Method");
      if (backup.HasItem("Timestamp"))
        File.BackupTimestamp = backup.String("Timestamp");
      if (backup.HasItem("Folder"))
        File.BackupUserFolder = backup.String("Folder");
    }

    var objectsReader = reader.FindReader("Objects");
    if (objectsReader is not null)
    {
      // Objects was created by the chained constructor, so its handlers are detached before it is
      // replaced by a list filled from the reader.
      if (Objects is not null)
      {
        ClearObjectListEvents();
        Objects = null!;
      }

      Objects = new(this);
      Objects.Read(objectsReader);
      RegisterObjectListEvents();
    }

    // Attempt to restore the stored projection point and zoom.
    if (reader.HasItem("ProjectionPoint") && reader.HasItem("ProjectionZoom"))
    {
      var point = reader.EtoPointF("ProjectionPoint");
      var zoom = reader.Number32("ProjectionZoom");
      Projection = (point, zoom);
    }
    else
    {
      // Create projection based on computed cluster point.
      var point = Objects.PivotBounds.Center;
      Projection = (point, 1f);
    }

    ViewportDragging = false;
    if (reader.HasItem("ViewportDragging"))
      ViewportDragging = reader.Boolean("ViewportDragging");

    // Attempt to restore preview settings.
    var preview = reader.FindReader("Display") ?? reader.FindReader("Preview");
    if (preview is not null)
      Display.Restore(preview);
  }

  public event EventHandler<DocumentModifiedEventArgs>? ModifiedChanged;
  public event EventHandler<DocumentStateEventArgs>? StateChanged;

  public bool IsEmpty
  {
    get
    {
      // A document counts as empty only when it has no file path, an empty undo history, no
      // objects and no custom values.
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
}
