/*
 * Watches Rhino for objects being added, deleted, replaced or undeleted, and for a change of
 * active Rhino document, while Enabled is set. Each such event records the Rhino object id and
 * attaches one idle handler. A document switch instead marks every id as tracked. On the next idle
 * event after the Grasshopper document has finished solving, each IReferenceAware object is asked
 * to expire references that IsTracked matches. The tracked ids are then cleared, the idle handler
 * is detached, and a new solution starts if anything expired. _ids, _total and _idling are guarded
 * by locking _ids; Enabled locks Document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Helper class that tracks changes to Rhino reference geometry.
  /// Any Rhino object added to the list will be monitored for changes by this class.
  /// If any of them has change when the next .NET idle event is fired, the watched
  /// grasshopper objects will expire for a one-shot solution.
  /// </summary>
  internal sealed class ReferencedObjects
  {
    /// <summary>
    /// Also used as the lock object for _idling and _total.
    /// </summary>
    private readonly HashSet<Guid> _ids = new HashSet<Guid>();
    private bool _enabled;
    /// <summary>
    /// Keeps AppIdleHandler from being attached to RhinoApp.Idle more than once.
    /// </summary>
    private bool _idling;
    /// <summary>
    /// Once set, IsTracked is true for any id and Count reports int.MaxValue until Clear.
    /// </summary>
    private bool _total;

    public ReferencedObjects(Document doc, bool enable)
    {
      Document = doc ?? throw new ArgumentNullException(nameof(doc));

      _enabled = false;
      // With enable false the setter returns at once because _enabled is already false, so events
      // are subscribed only when enable is true.
      Enabled = enable;
    }

    public Document Document { get; }

    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        // Prevents attaching the handlers twice or detaching handlers that were never attached.
        if (_enabled == value) return;

        lock (Document)
        {
          _enabled = value;

          if (value)
          {
            RhinoDoc.AddRhinoObject += AddObjectHandler;
            RhinoDoc.DeleteRhinoObject += DeleteObjectHandler;
            RhinoDoc.ReplaceRhinoObject += ReplaceObjectHandler;
            RhinoDoc.UndeleteRhinoObject += UndeleteObjectHandler;
            RhinoDoc.ActiveDocumentChanged += ActiveDocumentHandler;
          }
          else
          {
            RhinoDoc.AddRhinoObject -= AddObjectHandler;
            RhinoDoc.DeleteRhinoObject -= DeleteObjectHandler;
            RhinoDoc.ReplaceRhinoObject -= ReplaceObjectHandler;
            RhinoDoc.UndeleteRhinoObject -= UndeleteObjectHandler;
            RhinoDoc.ActiveDocumentChanged -= ActiveDocumentHandler;
          }
        }
      }
    }

    private void RespondToIdle()
    {
      if (!_idling)
      {
        _idling = true;
        Rhino.RhinoApp.Idle += AppIdleHandler;
      }
    }

    private void IgnoreIdle()
    {
      if (_idling)
      {
        _idling = false;
        Rhino.RhinoApp.Idle -= AppIdleHandler;
      }
    }

    private void AppIdleHandler(object sender, EventArgs e)
    {
      // The handler stays attached, so the check repeats on later idle events until solving
      // finishes.
      if (Document.State != DocumentState.Finished) return;

      lock (_ids)
      {
        if (Count > 0)
        {
          var doc = RhinoDoc.ActiveDoc;
          // The tracked ids are kept, so the next idle event tries again.
          if (doc == null) return;

          int expired = 0;
          foreach (var obj in Document.Objects.AllObjects)
            if (obj is IReferenceAware aware)
              expired += aware.ExpireReferences(IsTracked, doc);

          // Clear also detaches this handler, so it runs again only after a new event is tracked.
          Clear();
          if (expired > 0)
            Document.Solution.Start();
        }
      }
    }

    private void ActiveDocumentHandler(object sender, DocumentEventArgs e)
    {
      lock (_ids)
        TrackAll();
    }

    private void AddObjectHandler(object sender, RhinoObjectEventArgs e)
    {
      lock (_ids)
        Track(e.ObjectId);
    }

    private void DeleteObjectHandler(object sender, RhinoObjectEventArgs e)
    {
      lock (_ids)
        Track(e.ObjectId);
    }

    private void ReplaceObjectHandler(object sender, RhinoReplaceObjectEventArgs e)
    {
      lock (_ids)
        Track(e.ObjectId);
    }

    private void UndeleteObjectHandler(object sender, RhinoObjectEventArgs e)
    {
      lock (_ids)
        Track(e.ObjectId);
    }

    private void Track(Guid id)
    {
      // After TrackAll every id already counts as tracked, so single ids are not stored.
      if (!_total)
      {
        RespondToIdle();
        _ids.Add(id);
      }
    }

    private void TrackAll()
    {
      RespondToIdle();
      _total = true;
    }

    public bool IsTracked(Guid id)
    {
      lock (_ids)
        return _total || _ids.Contains(id);
    }

    public int Count
    {
      get
      {
        lock (_ids)
          return _total ? int.MaxValue : _ids.Count;
      }
    }

    public void Clear()
    {
      lock (_ids)
      {
        IgnoreIdle();
        _total = false;
        _ids.Clear();
      }
    }
  }
}
