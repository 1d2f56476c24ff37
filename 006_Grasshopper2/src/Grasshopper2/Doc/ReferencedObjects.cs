using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Diagnostics;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;

namespace Grasshopper2.Doc
{
	/// <summary>
	/// Tracks changes to Rhino objects and views so that references held by a <see cref="Document"/> instance can be expired.
	/// </summary>
	internal sealed class ReferencedObjects
	{
		#region fields
		private bool _retain;
		private bool _enabled;
		private bool _idling;
		private bool _total;

		private readonly HashSet<Guid> _ids = new HashSet<Guid>();

		#endregion

		#region construction
		public ReferencedObjects(Document doc, bool enable)
		{
			Document = doc ?? throw new ArgumentNullException(nameof(doc));
			// The setting is read from the document's custom values and defaults to true when it
			// is absent.
			_retain = doc.CustomValues.Get("RetainMissingReferences", true);
			_enabled = false;
			Enabled = enable;
		}
		#endregion

		#region properties
		/// <summary>
		/// The document that owns this <see cref="ReferencedObjects"/> instance.
		/// </summary>
		public Document Document { get; }

		/// <summary>
		/// Gets or sets whether references to missing objects are retained when references are expired.
		/// The value is stored in the custom values of the document.
		/// </summary>
		public bool RetainMissingReferences
		{
			get => _retain;
			set
			{
				_retain = value;
				Document.CustomValues.Set("RetainMissingReferences", value);
			}
		}

		/// <summary>
		/// Reloads the setting without writing it back, unlike the setter.
		/// </summary>
		internal void SyncFromCustomValues()
		{
			_retain = Document.CustomValues.Get("RetainMissingReferences", true);
		}

		public bool Enabled
		{
			get => _enabled;
			set
			{
				// Returning early when the value is unchanged stops the handlers from being
				// subscribed twice or removed when they were never added.
				if (_enabled == value) return;
				lock (Document)
				{
					_enabled = value;
					try
					{
						if (value)
						{
							RhinoDoc.AddRhinoObject += AddObjectHandler;
							RhinoDoc.DeleteRhinoObject += DeleteObjectHandler;
							RhinoDoc.ReplaceRhinoObject += ReplaceObjectHandler;
							RhinoDoc.UndeleteRhinoObject += UndeleteObjectHandler;
							RhinoDoc.ActiveDocumentChanged += ActiveDocumentHandler;
							RhinoView.Create += ViewHandler;
							RhinoView.Modified += ViewHandler;
							RhinoView.Destroy += ViewHandler;
						}
						else
						{
							RhinoDoc.AddRhinoObject -= AddObjectHandler;
							RhinoDoc.DeleteRhinoObject -= DeleteObjectHandler;
							RhinoDoc.ReplaceRhinoObject -= ReplaceObjectHandler;
							RhinoDoc.UndeleteRhinoObject -= UndeleteObjectHandler;
							RhinoDoc.ActiveDocumentChanged -= ActiveDocumentHandler;
							RhinoView.Create -= ViewHandler;
							RhinoView.Modified -= ViewHandler;
							RhinoView.Destroy -= ViewHandler;
						}
					}
					catch (Exception e) { Logger.Add(e, "ReferencedObjects.Enabled"); }
				}
			}
		}
		#endregion

		#region methods
		/// <summary>
		/// Subscribes to the application idle event, if not already subscribed.
		/// </summary>
		private void RespondToIdle()
		{
			if (!_idling)
			{
				_idling = true;
				RhinoApp.Idle += AppIdleHandler;
			}
		}

		/// <summary>
		/// Unsubscribes from the application idle event, if subscribed.
		/// </summary>
		private void IgnoreIdle()
		{
			if (_idling)
			{
				_idling = false;
				RhinoApp.Idle -= AppIdleHandler;
			}
		}

		/// <summary>
		/// Marks all references as changed and updates immediately.
		/// </summary>
		internal void TriggerFullUpdate()
		{
			_total = true;
			Update();
		}

		/// <summary>
		/// Expires the references of all document objects that refer to tracked IDs.
		/// </summary>
		private void Update()
		{
			// Does nothing until the document is loaded. The tracked IDs stay pending until then.
			if (Document.State is not (DocumentState.Active or DocumentState.Inactive)) return;
			lock (_ids)
			{
				// When _total is set, Count is int.MaxValue, so a full update always enters this
				// branch.
				if (Count > 0)
				{
					var doc = RhinoDoc.ActiveDoc;
					// With no active Rhino document, the pending IDs are kept for a later attempt.
					if (doc == null) return;
					bool recompute = false;
					foreach (var obj in Document.Objects.PrimaryAndSecondary)
					{
						var rem = obj as IReferenceAware;
						if (rem != null) recompute |= rem.ExpireReferences(IsTracked, doc, RetainMissingReferences);
					}

					// Clearing also stops listening for idle, so idle updates run only while
					// changes are pending.
					Clear();
					// A new solution starts only when at least one object reported that its
					// references changed.
					if (recompute) Document.Solution.Start(SolutionMode.Regular);
				}
			}
		}

		private void AppIdleHandler(object sender, EventArgs e)
		{
			// While the document is not loaded, idle handling is stopped. A later change event
			// subscribes again.
			if (Document.State is not (DocumentState.Active or DocumentState.Inactive))
			{
				lock (_ids) { IgnoreIdle(); }
				return;
			}

			Update();
		}

		private void ActiveDocumentHandler(object sender, DocumentEventArgs e)
		{
			// A different active document can invalidate every reference, so all IDs are treated
			// as changed.
			lock (_ids) { TrackAll(); }
		}

		private void AddObjectHandler(object sender, RhinoObjectEventArgs e)
		{
			lock (_ids) { Track(e.ObjectId); }
		}

		private void DeleteObjectHandler(object sender, RhinoObjectEventArgs e)
		{
			lock (_ids) { Track(e.ObjectId); }
		}

		private void UndeleteObjectHandler(object sender, RhinoObjectEventArgs e)
		{
			lock (_ids) { Track(e.ObjectId); }
		}

		private void ReplaceObjectHandler(object sender, RhinoReplaceObjectEventArgs e)
		{
			lock (_ids) { Track(e.ObjectId); }
		}

		private void ViewHandler(object sender, ViewEventArgs e)
		{
			// Views are tracked by the ID of their main viewport. Events without a viewport are
			// ignored.
			Guid id = e.View?.MainViewport?.Id ?? Guid.Empty;
			if (id == Guid.Empty) return;

			lock (_ids) { Track(id); }
		}

		/// <summary>
		/// Test if a referenced ID still applies to an existing object, view or named view in a Rhino document.
		/// </summary>
		/// <param name="document"> The document to search for an associated <see cref="Guid"/> reference.</param>
		/// <param name="id">Searched for in the <paramref name="document"/>.</param>
		/// <returns>
		/// <see langword="true"/> if the reference is present somewhere;
		/// <see langword="false"/> if the reference was not found.
		/// </returns>
		internal static bool ReferenceExists(RhinoDoc document, Guid id)
		{
			// Objects, views and named views are checked in turn.
			if (document.Objects.FindId(id) != null) return true;
			if (document.Views.Find(id) != null) return true;

			foreach (var namedView in document.NamedViews)
			{
				if (namedView.NamedViewId == id) return true;
			}

			return false;
		}

		/// <summary>
		/// Adds the ID to a record of reference IDs that have changed.
		/// </summary>
		private void Track(Guid id)
		{
			// During a full update, individual IDs are not needed because IsTracked already
			// returns true for everything.
			if (!_total)
			{
				RespondToIdle();
				_ids.Add(id);
			}
		}

		/// <summary>
		/// Marks all referenced IDs as changed.
		/// </summary>
		private void TrackAll()
		{
			RespondToIdle();
			_total = true;
		}

		public bool IsTracked(Guid id)
		{
			lock (_ids)
			{
				if (_total) return true;
				else return _ids.Contains(id);
			}
		}

		public int Count
		{
			get
			{
				lock (_ids)
				{
					// int.MaxValue stands for "everything changed", so Count is not a real number
					// of IDs in that case.
					if (_total) return int.MaxValue;
					else return _ids.Count;
				}
			}
		}

		/// <summary>
		/// Clear any list of pending/changed IDs that need to be updated.
		/// </summary>
		public void Clear()
		{
			lock (_ids)
			{
				IgnoreIdle();
				_total = false;
				_ids.Clear();
			}
		}
		#endregion
	}
}
