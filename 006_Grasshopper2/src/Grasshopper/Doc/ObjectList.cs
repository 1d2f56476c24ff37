using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Collections;
using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Framework;
using Grasshopper.Parameters;
using Grasshopper.SpecialObjects;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;
using Grasshopper.Undo;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Component = Grasshopper.Components.Component;
using Int32 = System.Int32;
using SelectionMode = Grasshopper.Extensions.SelectionMode;
using Single = System.Single;
using String = System.String;

namespace Grasshopper.Doc {
	/// <summary>
	/// Grasshopper documents are maintained using internal lists of objects. The <see cref="ObjectList"/> class
	/// supplies all object list logic required to build, tweak and search the internal object list.
	/// </summary>
	[IoId("00000000-99c0-407b-b68e-4bd816baf526")]
	public class ObjectList : IStorable {
		private readonly Document _document;
		private readonly object _lock = new object();
		/// <summary>
		/// Holds top-level objects and groups keyed by InstanceId. Together with the cache below it
		/// backs Find, Contains and the duplicate-ID checks in Insert.
		/// </summary>
		private readonly IdList<IDocumentObject> _cache1 = new IdList<IDocumentObject>(delegate(IDocumentObject O) { return O.InstanceId; });
		/// <summary>
		/// Holds every non-head member of a top-level object's family, keyed by InstanceId. Heads
		/// and groups never go in here, so a single ID should sit in at most one of the two caches.
		/// </summary>
		private readonly IdList<IDocumentObject> _cache2 = new IdList<IDocumentObject>(delegate(IDocumentObject O) { return O.InstanceId; });
		/// <summary>
		/// Wires are identified only by their end IDs. SelectWire, DeselectWire and
		/// DeselectAllWires take the lock; the properties that read this set do not.
		/// </summary>
		private readonly HashSet<WireEnds> _wireSelection = new HashSet<WireEnds>(); // This hash set is NOT thread safe!

		private ImmutableList<IPin> _pins;
		private ImmutableList<Group> _groups;
		private ImmutableList<IDocumentObject> _objects;
		/// <summary>
		/// A null value means "not built yet". PreviewableObjects rebuilds it on demand, and the
		/// add/remove helpers leave it null rather than start it.
		/// </summary>
		private IDocumentObject[] _previewObjects;

		internal ObjectList(Document document) {
			_document = document ?? throw new ArgumentNullException(nameof(document));
			// A document may own only one object list, so constructing a second one for the same
			// document fails.
			if (_document.Objects != null) { throw new InvalidOperationException("Target document already has an object collection"); }
			_pins = ImmutableList<IPin>.Empty;
			_groups = ImmutableList<Group>.Empty;
			_objects = ImmutableList<IDocumentObject>.Empty;
		}

		#region events

		/// <summary>Raised when an object expires.</summary>
		public event EventHandler<ObjectEventArgs> ObjectExpired;
		/// <summary>Raised when an object name has changed.</summary>
		public event EventHandler<ObjectNameEventArgs> ObjectNameChanged;
		/// <summary>Raised when an object's selection state changes.</summary>
		public event EventHandler<ObjectEventArgs> ObjectSelectionChanged;
		/// <summary>Raised when an object's enabled state has changed.</summary>
		public event EventHandler<ObjectEventArgs> ObjectEnabledChanged;
		/// <summary>Raised when an object's relevance has changed.</summary>
		public event EventHandler<ObjectEventArgs> ObjectRelevanceChanged;
		/// <summary>Raised when the display state of an object has changed.</summary>
		public event EventHandler<ObjectEventArgs> ObjectDisplayChanged;
		/// <summary>Raised when the preview state of an object has changed.</summary>
		public event EventHandler<ObjectEventArgs> ObjectPreviewChanged;
		/// <summary>Raised when an object's unique ID has changed.</summary>
		public event EventHandler<ObjectGuidEventArgs> ObjectInstanceIdChanged;

		// ReSharper disable MemberCanBeMadeStatic.Local

		private void AddTopObjectHandlers(IDocumentObject obj) {
			// Only top-level objects get selection and parameter-collection handlers. Children get
			// the subset in AddSubObjectHandlers.
			obj.SelectedChanged += ObjectSelectedChangedHandler;
			if (obj is Component com) {
				// Parameters added to or removed from a component after insertion must enter or
				// leave the child cache, which these handlers take care of.
				com.Parameters.ParameterAdded += ComponentParameterAddedHandler;
				com.Parameters.ParameterRemoved += ComponentParameterRemovedHandler;
			}
			AddSubObjectHandlers(obj);
		}
		private void AddSubObjectHandlers(IDocumentObject obj) {
			obj.Expired += ObjectExpiredHandler;
			obj.NameChanged += ObjectNameChangedHandler;
			obj.DisplayChanged += ObjectDisplayChangedHandler;
			obj.PreviewChanged += ObjectPreviewChangedHandler;
			obj.ActivityChanged += ObjectEnabledChangedHandler;
			obj.RelevanceChanged += ObjectRelevanceChangedHandler;
			obj.InstanceIdChanged += ObjectInstanceIdChangedHandler;
			obj.AutosaveRequested += ObjectAutoSaveRequestedHandler;
		}

		/// <summary>
		/// This detaches every handler either Add method may have attached, so it works for heads
		/// and children alike. Removing a handler that was never attached does nothing.
		/// </summary>
		private void RemoveObjectHandlers(IDocumentObject obj) {
			obj.Expired -= ObjectExpiredHandler;
			obj.NameChanged -= ObjectNameChangedHandler;
			obj.DisplayChanged -= ObjectDisplayChangedHandler;
			obj.PreviewChanged -= ObjectPreviewChangedHandler;
			obj.ActivityChanged -= ObjectEnabledChangedHandler;
			obj.SelectedChanged -= ObjectSelectedChangedHandler;
			obj.RelevanceChanged -= ObjectRelevanceChangedHandler;
			obj.InstanceIdChanged -= ObjectInstanceIdChangedHandler;
			obj.AutosaveRequested -= ObjectAutoSaveRequestedHandler;
			if (obj is Component com) {
				com.Parameters.ParameterAdded -= ComponentParameterAddedHandler;
				com.Parameters.ParameterRemoved -= ComponentParameterRemovedHandler;
			}
		}

		private void ObjectSelectedChangedHandler(object sender, ObjectEventArgs e) { ObjectSelectionChanged?.Invoke(this, e); }

		private void ObjectEnabledChangedHandler(object sender, ObjectEventArgs e) { ObjectEnabledChanged?.Invoke(this, e); }

		private void ObjectDisplayChangedHandler(object sender, ObjectEventArgs e) { ObjectDisplayChanged?.Invoke(this, e); }

		private void ObjectPreviewChangedHandler(object sender, ObjectEventArgs e) { ObjectPreviewChanged?.Invoke(this, e); }

		private void ObjectRelevanceChangedHandler(object sender, ObjectEventArgs e) { ObjectRelevanceChanged?.Invoke(this, e); }

		private void ObjectExpiredHandler(object sender, ObjectEventArgs e) { ObjectExpired?.Invoke(this, e); }

		private void ObjectNameChangedHandler(object sender, ObjectNameEventArgs e) { ObjectNameChanged?.Invoke(this, e); }

		private void ObjectInstanceIdChangedHandler(object sender, ObjectGuidEventArgs e) {
			// The caches are keyed by ID, so an entry has to be re-keyed from the old ID. Without
			// this, Find would miss the object under its new ID.
			_cache1.Update(e.OldId);
			_cache2.Update(e.OldId);
			ObjectInstanceIdChanged?.Invoke(this, e);
		}

		/// <summary>
		/// The object waits on the result of the document's file autosave, so this handler must run
		/// synchronously.
		/// </summary>
		private void ObjectAutoSaveRequestedHandler(object sender, ObjectAutoSaveEventArgs e) { e.SetResult(_document.File.AutoSave(e.Reason, e.Id)); }

		private void ComponentParameterAddedHandler(object sender, ParameterEventArgs e) {
			// Parameters are only tracked for components that are top-level members of this list.
			// Components outside the document are ignored.
			if (_cache1.Contains(e.Component.InstanceId)) {
				if (_cache2.Contains(e.Parameter.InstanceId)) {
					// Adding a parameter whose ID already exists would make two objects share a
					// cache key, so it is refused outright.
					throw new InvalidOperationException(
						$"The {e.Parameter.Kind} parameter '{e.Parameter.DisplayName}' which was added to component '{e.Component.Nomen.Name}' has a non-unique ID.");
				}
				_cache2.Add(e.Parameter);
			}
		}

		/// <summary>
		/// Removing an ID that is not cached is expected to be harmless, since this runs for
		/// components outside the list too.
		/// </summary>
		private void ComponentParameterRemovedHandler(object sender, ParameterEventArgs e) { _cache2.Remove(e.Parameter.InstanceId); }

		// ReSharper restore MemberCanBeMadeStatic.Local

		#endregion

		#region events

		/// <summary>Raised after an object has been added to the document.</summary>
		public event EventHandler<AfterAddObjectEventArgs> ObjectAdded;
		/// <summary>Raised after an object has been removed from the document.</summary>
		public event EventHandler<AfterRemoveObjectEventArgs> ObjectRemoved;

		#endregion

		#region properties

		/// <summary>
		/// Gets the total number of top-level objects in the document.
		/// </summary>
		public int Count => _groups.Count + _objects.Count;

		/// <summary>
		/// Gets the number of global pins in the document.
		/// </summary>
		public int PinCount => _pins.Count;

		/// <summary>
		/// Gets the number of empty top-level objects.
		/// </summary>
		public int ExpiredCount {
			get {
				int e = 0;
				ImmutableList<IDocumentObject> objs = _objects;
				for (int i = 0; i < objs.Count; i++) {
					IDocumentObject obj = objs[i];
					// Blank and Computing phases are not counted. Cancelled, Expired and Faulted
					// all count as empty.
					if (obj.Phase == Phase.Cancelled || obj.Phase == Phase.Expired || obj.Phase == Phase.Faulted) {
						e++;
					}
				}
				return e;
			}
		}

		/// <summary>
		/// Gets the number of selected objects in the document.
		/// </summary>
		public int SelectedCount {
			get {
				int count = 0;
				foreach (IDocumentObject obj in Objects) {
					if (obj.Selected) {
						count++;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Groups are drawn beneath wires; every other top-level object is drawn above them. A
		/// local copy of the immutable list gives a stable snapshot even if the field is replaced
		/// during enumeration.
		/// </summary>
		internal IEnumerable<IDocumentObject> ObjectsBelowWires(bool reversed) {
			ImmutableList<Group> groups = _groups;
			if (reversed) {
				for (int i = groups.Count - 1; i >= 0; i--) {
					yield return groups[i];
				}
			} else {
				for (int i = 0; i < groups.Count; i++) {
					yield return groups[i];
				}
			}
		}

		internal IEnumerable<IDocumentObject> ObjectsAboveWires(bool reversed) {
			ImmutableList<IDocumentObject> objects = _objects;
			if (reversed) {
				for (int i = objects.Count - 1; i >= 0; i--) {
					yield return objects[i];
				}
			} else {
				for (int i = 0; i < objects.Count; i++) {
					yield return objects[i];
				}
			}
		}

		/// <summary>
		/// Gets a plain enumerable containing all the pins in this list.
		/// </summary>
		public IEnumerable<IPin> Pins {
			get {
				ImmutableList<IPin> pins = _pins;
				for (int i = 0; i < pins.Count; i++) {
					yield return pins[i];
				}
			}
		}

		/// <summary>
		/// Gets a plain enumerable containing all objects in this list. The return value of this property is equal to
		/// <see cref="Groups"/> followed by all other top-level objects.
		/// </summary>
		public IEnumerable<IDocumentObject> Objects {
			get {
				ImmutableList<Group> groups = _groups;
				ImmutableList<IDocumentObject> objects = _objects;
				// Groups come first, so a consumer that stops early sees background objects before
				// foreground ones.
				for (int i = 0; i < groups.Count; i++) { yield return groups[i]; }
				for (int i = 0; i < objects.Count; i++) { yield return objects[i]; }
			}
		}

		/// <summary>
		/// Gets a plain enumerable contain all objects in this list, plus all object children.
		/// </summary>
		public IEnumerable<IDocumentObject> AllObjects {
			get {
				ImmutableList<Group> groups = _groups;
				ImmutableList<IDocumentObject> objects = _objects;
				for (int i = 0; i < groups.Count; i++) {
					yield return groups[i];
				}
				for (int i = 0; i < objects.Count; i++) {
					// EntireFamily is expected to include the head itself, so each top-level
					// object appears together with its children. Groups contribute only
					// themselves.
					foreach (IDocumentObject child in objects[i].EntireFamily) {
						yield return child;
					}
				}
			}
		}

		/// <summary>
		/// Gets a plain enumerable containing all objects in this list in back to front order. 
		/// </summary>
		public IEnumerable<IDocumentObject> ObjectsReversed {
			get {
				ImmutableList<Group> groups = _groups;
				ImmutableList<IDocumentObject> objects = _objects;
				// This is the exact reverse of Objects: foreground objects from last to first,
				// then groups from last to first.
				for (int i = objects.Count - 1; i >= 0; i--) { yield return objects[i]; }
				for (int i = groups.Count - 1; i >= 0; i--) { yield return groups[i]; }
			}
		}

		/// <summary>
		/// Gets an enumeration of objects of a certain type.
		/// </summary>
		/// <typeparam name="T">Type or subclass type to find.</typeparam>
		/// <returns>An enumerable collection of objects.</returns>
		public IEnumerable<T> ObjectsOfT<T>() {
			// Groups live in their own list. When T is Group, only that list is scanned; for any
			// other T, groups are never returned, even if T is a base type of Group.
			if (typeof(T) == typeof(Group)) {
				ImmutableList<Group> groups = _groups;
				for (int i = 0; i < groups.Count; i++) { yield return (T)(object)groups[i]; }
			} else {
				ImmutableList<IDocumentObject> objs = _objects;
				foreach (IDocumentObject obj in objs) {
					if (obj is T o) { yield return o; }
				}
			}
		}

		/// <summary>
		/// Gets all the Groups in the Objects. Unsafe.
		/// </summary>
		public IEnumerable<Group> Groups => _groups;

		/// <summary>
		/// Returns all objects in an ordering that is appropriate for (re)drawing these objects to screen
		/// </summary>
		/// <param name="includeForeground"></param>
		/// <param name="includeBackground"></param>
		/// <returns></returns>
		public IEnumerable<IDocumentObject> ObjectsByDrawOrder(bool includeForeground, bool includeBackground) {
			// Foreground is enumerated in reverse first, so the topmost object comes first.
			// Background follows.
			if (includeForeground) {
				IEnumerable<IDocumentObject> foreground = ObjectsAboveWires(true);
				foreach (IDocumentObject d in ObjectsByDrawOrder(foreground)) { yield return d; }
			}
			if (includeBackground) {
				IEnumerable<IDocumentObject> background = ObjectsBelowWires(true);
				foreach (IDocumentObject b in ObjectsByDrawOrder(background)) { yield return b; }
			}
		}
		private IEnumerable<IDocumentObject> ObjectsByDrawOrder(IEnumerable<IDocumentObject> objects) {
			foreach (IDocumentObject obj in objects) {
				if (obj is IPin p) {
					// A pin whose target resolves in this document is emitted by its cushion
					// below. Emitting it here as well would yield it twice.
					if (Find(p.PinningTarget) != null) {
						// Skip pins which have a site. This'll permit the site to draw the pin at the right time.
						continue;
					}
				}
				if ((obj) is IPinCushion cushion) {
					// Pins on a cushion are ordered around their site: pins above come before the
					// site, pins below come after it.
					foreach (IPin cushionPin in cushion.Pins.Above) { yield return (IDocumentObject)cushionPin; }
					yield return obj;
					foreach (IPin cushionPin in cushion.Pins.Below) { yield return (IDocumentObject)cushionPin; }
					continue;
				}
				yield return obj;
			}
		}

		/// <summary>
		/// Gets all active objects in the list.
		/// </summary>
		public IEnumerable<IDocumentObject> ActiveObjects {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				foreach (IDocumentObject obj in objects) {
					// Any phase other than Blank counts as active, including Computing.
					if (obj.Phase != Phase.Blank) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets all expired objects in the list.
		/// </summary>
		public IEnumerable<IDocumentObject> ExpiredObjects {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				foreach (IDocumentObject obj in objects) {
					if (obj.Phase == Phase.Expired || obj.Phase == Phase.Cancelled) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets all top level objects and their attributes in this list in back to front order.
		/// This property is useful during drawing, to ensure that attributes are drawn in the right order.
		/// </summary>
		public IEnumerable<IAttributes> Attributes {
			get {
				foreach (IDocumentObject obj in ObjectsReversed) { yield return obj.Attributes; }
			}
		}

		/// <summary>
		/// Gets all objects and their attributes in this list in back to front order.
		/// This property is useful during drawing, to ensure that attributes are drawn in the right order.
		/// In stead of Attributes, AllAttributes obtains the attributes from children (not only components with
		/// extra attributes eg)
		/// </summary>
		public IEnumerable<IAttributes> AllAttributes {
			get {
				foreach (IDocumentObject obj in AllObjects) { yield return obj.Attributes; }
			}
		}

		/// <summary>
		/// Gets the union of all attribute bounding boxes.
		/// </summary>
		public RectangleF AttributeBounds {
			get {
				RectangleF rec = RectangleF.Empty;
				foreach (IAttributes attribute in Attributes) {
					RectangleF bounds = attribute.Bounds;
					// Union with an empty rectangle would pull the result toward the origin, so
					// the first bounds seed the result instead.
					if (rec.IsEmpty) {
						rec = bounds;
					} else {
						rec.Union(bounds);
					}
				}
				return rec;
			}
		}

		/// <summary>
		/// Gets a plain enumerable containing all selected objects in this list.
		/// </summary>
		public IEnumerable<IDocumentObject> SelectedObjects {
			get {
				foreach (IDocumentObject obj in Objects) {
					if (obj.Selected) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets a plain enumerable containing all visible, but unselected, objects in this list.
		/// </summary>
		public IEnumerable<IDocumentObject> UnselectedObjects {
			get {
				foreach (IDocumentObject obj in Objects) {
					if (!obj.Selected) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets all objects that are marked as enabled in the list.
		/// </summary>
		public IEnumerable<IDocumentObject> EnabledObjects {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				foreach (IDocumentObject obj in objects) {
					if (obj.Activity == Activity.Default) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets all objects which are marked as disabled in the list.
		/// </summary>
		public IEnumerable<IDocumentObject> DisabledObjects {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				foreach (IDocumentObject obj in objects) {
					if (obj.Activity != Activity.Default) { yield return obj; }
				}
			}
		}

		/// <summary>
		/// Gets all wires in the document.
		/// </summary>
		public IEnumerable<WireEnds> AllWires {
			get {
				foreach (IDocumentObject obj in AllObjects) {
					if (obj is IParameter param) {
						// Wires are derived from each parameter's inputs only, so each wire
						// appears once, from the target's side.
						foreach (Guid id in param.Inputs.Forwards) {
							yield return new WireEnds(id, param.InstanceId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets all selected wires in the document.
		/// </summary>
		public IEnumerable<WireEnds> SelectedWires => _wireSelection.ToArray();

		#endregion

		#region search functions

		/// <summary>
		/// Gets all groups which (directly) contain a certain instance ID.
		/// </summary>
		/// <param name="objectId">Target ID</param>
		/// <returns>Enumeration of groups</returns>
		public IEnumerable<Group> ContainingGroups(Guid objectId) {
			ImmutableList<Group> groups = _groups;
			foreach (Group group in groups) {
				if (group.IsContent(objectId)) { yield return group; }
			}
		}

		/// <summary>
		/// Collect all unique MetaData key names in this document.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<MetaName> MetaNames() {
			var filter = new HashSet<MetaName>();
			foreach (IDocumentObject obj in ActiveObjects) {
				ITree tree = obj.State?.Data?.Tree();
				// MetaCount serves as a cheap test that skips trees and twigs without any
				// metadata.
				if (tree == null || tree.MetaCount == 0) { continue; }
				foreach (ITwig twig in tree.AllTwigs) {
					if (twig.MetaCount > 0) {
						foreach (IPear pear in twig.NonNullPears) {
							if (pear.Meta == null) { continue; }
							foreach (MetaName name in pear.Meta.Names()) {
								// A name is yielded only the first time it is seen across all
								// objects.
								if (!filter.Add(name)) { continue; }
								yield return name;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Collect all unique MetaData key names and their values in this document.
		/// </summary>
		/// <returns></returns>
		public Dictionary<MetaName, HashSet<String>> MetaNamesAndValues() {
			var ret = new Dictionary<MetaName, HashSet<String>>();
			foreach (IDocumentObject obj in AllObjects) {
				// Unlike MetaNames, this walks children too, but it still skips non-active objects
				// and Blank ones.
				if (!(obj is ActiveObject) || obj.Phase == Phase.Blank) { continue; }
				ITree tree = obj.State?.Data?.Tree();
				if (tree == null || tree.MetaCount == 0) { continue; }
				foreach (ITwig twig in tree.AllTwigs) {
					if (twig.MetaCount > 0) {
						foreach (IPear pear in twig.NonNullPears) {
							if (pear.Meta == null) { continue; }
							foreach (MetaName name in pear.Meta.Names()) {
								// Values are gathered as formatted strings, so different values
								// that format the same way collapse into one entry.
								String val = MetaValue.FormatValue(pear.Meta[name].InternalData);
								if (ret.TryGetValue(name, out HashSet<String> vals)) {
									vals.Add(val);
								} else {
									vals = new HashSet<String> { val };
									ret.Add(name, vals);
								}
							}
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Reduces long lists of metadata values to manageable levels.
		/// </summary>
		/// <param name="dic"></param>
		public void CompactMetadataDictionary(Dictionary<MetaName, HashSet<String>> dic) {
			if (dic == null) { return; }
			// Iterating over a copy lets entries be replaced while the loop runs.
			foreach (KeyValuePair<MetaName, HashSet<String>> pair in dic.ToArray()) {
				dic[pair.Key] = CompactValues(pair.Value);
			}
		}
		private static HashSet<String> CompactValues(HashSet<String> values) {
			// Sets of zero, one or two values are left as they are.
			if (values.Count < 3) { return values; }
			const Int32 thresh = 200;

			// Sumup the string lengths, maybe abort early
			Int32 chars = 0;
			Boolean hasSeparator = false;
			foreach (String s in values) {
				// Summing stops as soon as the total passes 200 characters. The check after the
				// loop then keeps the set unchanged.
				if ((chars += s.Length) > 200) { break; }
				// Values containing a comma or a dot are never merged, because the joined text
				// would be ambiguous.
				if (s.Contains(',')) { hasSeparator = true; break; }
				if (s.Contains('.')) { hasSeparator = true; break; }
			}
			if (hasSeparator) { return values; }
			if (chars > thresh) { return values; }

			// Compact
			String[] strings = values.ToArray();
			// For example, {"b10", "a", "b2"} sorted alphanumerically and joined gives the single
			// value "(a, b2, b10)".
			strings = Prose.SortAlphaNumeric(strings, StringComparison.OrdinalIgnoreCase);
			String compact = "(" + String.Join(", ", strings) + ")";
			return new HashSet<String> { compact };
		}

		/// <summary>
		/// Gets all supported pin types.
		/// </summary>
		public IEnumerable<Guid> SupportedPins {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				var ids = new HashSet<Guid>();
				foreach (IDocumentObject obj in objects) {
					if (obj is IPinCushion pinCush) {
						foreach (Guid id in pinCush.SupportedPins) { ids.Add(id); }
					}
				}
				// Duplicates are removed, so each supported pin type appears once no matter how
				// many cushions support it.
				return ids;
			}
		}

		internal (IDocumentObject Object, bool ExpireBeforeSolve)[] ComputableObjects {
			get {
				ImmutableList<IDocumentObject> objects = _objects;
				if (objects.Count == 0) { return Array.Empty<(IDocumentObject, bool)>(); }
				// The capacity of three times the object count is only a starting size; it allows
				// for components with their inputs and outputs.
				List<(IDocumentObject Object, bool ExpireBeforeSolve)> list = new List<(IDocumentObject Object, bool ExpireBeforeSolve)>(objects.Count * 3);
				foreach (IDocumentObject obj in objects) { ComputableSubObjects(obj, list); }
				Logger.Add(Level.Info, list.Count + " computable objects found.");
				return list.ToArray();
			}
		}
		private static void ComputableSubObjects(IDocumentObject obj, List<(IDocumentObject Object, bool ExpireBeforeSolve)> list) {
			// Blank objects, and any phase not listed in IsComputableObject, contribute nothing,
			// not even their children.
			if (!IsComputableObject(obj)) { return; }

			// Direct add for parameters.
			if (obj is IParameter) { list.Add((obj, true)); return; }

			// Component addition including IO parameters.
			if (obj is Component com) {
				foreach (IParameter input in com.Parameters.Inputs) {
					if (!IsComputableObject(input)) { continue; }
					// Inputs are listed before their component and marked to stay unexpired.
					list.Add((input, false));
				}
				Boolean expireOutputs = false;
				foreach (IParameter output in com.Parameters.Outputs) {
					if (!IsComputableObject(output)) { continue; }
					expireOutputs = true;
					list.Add((output, true));
				}
				// The component is marked for expiry only when none of its outputs were queued.
				// Otherwise it is listed with the flag false, after its outputs.
				if (expireOutputs) { list.Add((obj, false)); } else { list.Add((obj, true)); }
				return;
			}

			// All other objects.
			foreach (IDocumentObject child in obj.EntireFamily) {
				if (!IsComputableObject(child)) { continue; }
				// ReSharper disable once FlagArgument
				list.Add((child, true));
			}
		}
		private static Boolean IsComputableObject(IDocumentObject obj) {
			switch (obj.Phase) {
				case Phase.Blank:
					// Object is clean, we can leave it alone.
					return false;
				case Phase.Expired:
					// Object has expired. It must be added to the collection and must expire.
					return true;
				case Phase.Cancelled:
					// Object has expired, no solution was computed but the previous values are kept.
					return true;
				case Phase.Faulted:
					// Object has expired. No solution was computed and the previous values were discarded.
					return true;
				// An object still in the Computing phase is queued again, so a later solve picks
				// it up.
				case Phase.Computing:
					// Object could be computing, we should expire it to force recomputation for when this thread
					// is done with its current task.
					return true;
				default:
					return false;
			}
		}

		#endregion

		#region picking and selection

		/// <summary>
		/// Performs a ray-pick on the current object list.
		/// </summary>
		/// <param name="point">Point to pick.</param>
		/// <param name="includeGrips">If true, pick operations can hit parameter grips.</param>
		/// <param name="includeForeground">If true, foreground objects can be picked.</param>
		/// <param name="includeBackground">If true, background objects can be picked.</param>
		/// <param name="recursive">If true, child/sibling objects are resolved recursively.</param>
		/// <returns>A picking result. Never null.</returns>
		public SelectionResult ResolvePick(PointF point, Boolean includeGrips, Boolean includeForeground, Boolean includeBackground, Boolean recursive) {
			var pick = new SelectionResult(_document, point);

			// Descends into the first child under the point at each level, so the deepest
			// coincident child is the one reported.
			SelectionResult MakeRecursive(IDocumentObject obj, Boolean foreGround) {
				if (recursive) {
					foreach (IDocumentObject child in obj.ChildrenObjects) {
						if (child.Attributes.IsCoincident(point)) { return MakeRecursive(child, foreGround); }
					}
				}
				pick.SetPickedObject(obj, foreGround);
				return pick;
			}

			// When grips are searched but foreground picking is off, a hit on a foreground body
			// still stops the search with an empty result. Objects behind it are not examined.
			if (includeForeground | includeGrips) {
				IEnumerable<IDocumentObject> foreground = ObjectsAboveWires(true);
				foreach (IDocumentObject obj in ObjectsByDrawOrder(foreground)) {
					if (includeGrips) {
						SelectionResult sr = ResolveGripPick(point, obj);
						if (sr != null) { return sr; }
					}
					if (obj.Attributes.IsCoincident(point)) {
						// Foreground hits return at once because the enumeration is topmost first.
						return includeForeground ? MakeRecursive(obj, true) : pick;
					}
				}
			}

			if (includeBackground | includeGrips) {
				Group bgResult = null;
				IEnumerable<IDocumentObject> background = ObjectsBelowWires(true);
				foreach (IDocumentObject obj in ObjectsByDrawOrder(background)) {
					if (includeGrips) {
						SelectionResult sr = ResolveGripPick(point, obj);
						if (sr != null) { return sr; }
					}
					if (obj.Attributes.IsCoincident(point)) {
						// A coincident background object with background picking off ends the
						// search with the empty pick.
						if (!includeBackground) { return pick; }
						if (obj is Group g) {
							if (bgResult == null) {
								bgResult = g;
							} else {
								// When several groups overlap the point, a group replaces the
								// current choice only if its bounds lie inside the current
								// choice's bounds. The innermost nested group wins.
								RectangleF rTarg = bgResult.Attributes.Bounds;
								RectangleF rProb = g.Attributes.Bounds;
								if (rTarg.Contains(rProb)) { bgResult = g; }
							}
						} else {
							// A non-group background object that is hit wins immediately over any
							// group found so far.
							return MakeRecursive(obj, false);
						}
					}
				}
				if (bgResult != null) { return MakeRecursive(bgResult, false); }
			}

			return pick;
		}

		private SelectionResult ResolveGripPick(PointF point, IDocumentObject obj) {
			var tightDistances = GripSearchTight();
			// The allowed distance depends on the side of the grip. For an inlet, a point at or to
			// the left of the grip may be up to 10 away, and a point to the right up to 6 away.
			// For a grip at (100, 50), (92, 50) hits and (107, 50) misses.
			Boolean WithinInletRange(PointF grip) => point.X <= grip.X ? grip.Distance(point) <= tightDistances.Outer : grip.Distance(point) <= tightDistances.Inner;
			// Mirrors the inlet test. For an outlet, the generous side is at or to the right of
			// the grip.
			Boolean WithinOutletRange(PointF grip) => point.X >= grip.X ? grip.Distance(point) <= tightDistances.Outer : grip.Distance(point) <= tightDistances.Inner;
			foreach (IDocumentObject child in obj.EntireFamily) {
				if (!(child.Attributes is IParameterAttributes att)) { continue; }
				if (att.HasInlet) {
					// ReSharper disable once AssignNullToNotNullAttribute
					if (!att.Bounds.IsEmpty && WithinInletRange(att.Inlet)) {
						var pick = new SelectionResult(_document, point);
						// An inlet match wins over the outlet of the same parameter, and the first
						// matching family member in order wins.
						pick.SetPickedInlet((IParameter)child);
						return pick;
					}
				}
				if (att.HasOutlet) {
					// ReSharper disable once AssignNullToNotNullAttribute
					if (!att.Bounds.IsEmpty && WithinOutletRange(att.Outlet)) {
						var pick = new SelectionResult(_document, point);
						pick.SetPickedOutlet((IParameter)child);
						return pick;
					}
				}
			}
			return null;
		}

		#region manipulation

		/// <summary>
		/// This only records intended changes in the pick. Applying them is left to the caller.
		/// </summary>
		internal SelectionResult PickSelect(SelectionResult pick, SelectionMode mode) {
			// This method may NOT change the canvas/document.
			switch (pick.Kind) {
				case Pick.None:
					// Clicking empty space clears the selection only in Promote mode. The other
					// modes leave it unchanged.
					if (mode == SelectionMode.Promote) { PickSelectDeselectAll(pick); }
					break;
				case Pick.BackgroundObject:
				case Pick.ForegroundObject:
					switch (mode) {
						case SelectionMode.Promote: PickSelectObjectPromote(pick); break;
						case SelectionMode.Include: PickSelectObjectInclude(pick); break;
						case SelectionMode.Exclude: PickSelectObjectExclude(pick); break;
						case SelectionMode.Inverse: PickSelectObjectInverse(pick); break;
					}
					break;
				case Pick.Wire:
					switch (mode) {
						case SelectionMode.Promote: PickSelectWirePromote(pick); break;
						case SelectionMode.Include: PickSelectWireInclude(pick); break;
						case SelectionMode.Exclude: PickSelectWireExclude(pick); break;
						case SelectionMode.Inverse: PickSelectWireInverse(pick); break;
					}
					break;
			}
			return pick;
		}

		// None
		private void PickSelectDeselectAll(SelectionResult pick) {
			foreach (IDocumentObject obj in SelectedObjects) { pick.DeselectObject(obj); }
			foreach (WireEnds wire in SelectedWires) { pick.DeselectWire(wire); }
		}

		// Object
		private void PickSelectObjectPromote(SelectionResult pick) {
			IDocumentObject obj = Find(pick.ObjectUnderPick);
			if (obj == null) { return; }
			// Promoting an object that is already selected keeps the whole current selection.
			if (obj.Selected) { return; } // already selected, let setup operation execute.
			PickSelectDeselectAll(pick);
			pick.SelectObject(obj);
		}

		private void PickSelectObjectInclude(SelectionResult pick) {
			IDocumentObject obj = Find(pick.ObjectUnderPick);
			if (obj != null) { pick.SelectObject(obj); }
		}

		private void PickSelectObjectExclude(SelectionResult pick) {
			IDocumentObject obj = Find(pick.ObjectUnderPick);
			if (obj != null) { pick.DeselectObject(obj); }
		}

		private void PickSelectObjectInverse(SelectionResult pick) {
			IDocumentObject obj = Find(pick.ObjectUnderPick);
			if (obj == null) { return; }
			if (obj.Selected) {
				pick.DeselectObject(obj);
			} else {
				pick.SelectObject(obj);
			}
		}

		// Wire
		private void PickSelectWirePromote(SelectionResult pick) {
			// Promoting a wire that is already selected likewise keeps the current selection.
			if (IsWireSelected(pick.WireUnderPick)) { return; }
			PickSelectDeselectAll(pick);
			pick.SelectWire(pick.WireUnderPick);
		}

		private void PickSelectWireInclude(SelectionResult pick) { pick.SelectWire(pick.WireUnderPick); }

		private void PickSelectWireExclude(SelectionResult pick) { pick.DeselectWire(pick.WireUnderPick); }

		private void PickSelectWireInverse(SelectionResult pick) {
			if (IsWireSelected(pick.WireUnderPick)) {
				pick.DeselectWire(pick.WireUnderPick);
			} else {
				pick.SelectWire(pick.WireUnderPick);
			}
		}

		#endregion

		#endregion

		#region selection

		/// <summary>
		/// Computes the selection changes caused by a selection window over objects and wires.
		/// </summary>
		public SelectionResult WindowSelect(WindowSelection window, SelectionMode mode, Boolean considerForeground = true, Boolean considerBackground = true, Boolean considerWires = true) {
			// No document changes may occur while this function is executing.
			var pick = new SelectionResult(_document, null);
			// An empty window yields an empty result, so nothing is deselected even in Promote
			// mode.
			if (window.IsEmpty) { return pick; }

			void WindowSelectObject(IDocumentObject obj) {
				Boolean selects = window.Selects(obj.Attributes.Bounds, 0.5f);
				switch (mode) {
					// In Promote mode, every considered object outside the window gets deselected.
					case SelectionMode.Promote: if (selects) { pick.SelectObject(obj); } else { pick.DeselectObject(obj); } break;
					case SelectionMode.Include: if (selects) { pick.SelectObject(obj); } break;
					case SelectionMode.Exclude: if (selects) { pick.DeselectObject(obj); } break;
					case SelectionMode.Inverse:
						if (selects) {
							if (obj.Selected) { pick.DeselectObject(obj); } else { pick.SelectObject(obj); }
						}
						break;
					default: return;
				}
			}
			if (considerForeground) {
				foreach (IDocumentObject obj in ObjectsAboveWires(false)) { WindowSelectObject(obj); }
			}
			if (considerBackground) {
				foreach (IDocumentObject obj in ObjectsBelowWires(false)) { WindowSelectObject(obj); }
			}
			if (considerWires) {
				foreach (WireEnds wire in AllWires) {
					IParameter source = FindParameter(wire.Source);
					IParameter target = FindParameter(wire.Target);
					// A wire whose source or target can no longer be found is always deselected,
					// whatever the mode.
					if (source == null || target == null) {
						pick.DeselectWire(wire);
					} else {
						var attS = (IParameterAttributes)source.Attributes;
						var attT = (IParameterAttributes)target.Attributes;
						WireShape shape = WireShape.Create(attS, attT);
						Boolean within = window.Selects(shape, 2f);
						switch (mode) {
							case SelectionMode.Promote:
								if (within) {
									pick.SelectWire(wire);
								} else {
									pick.DeselectWire(wire);
								}
								break;
							case SelectionMode.Include:
								if (within) { pick.SelectWire(wire); }
								break;
							case SelectionMode.Exclude:
								if (within) { pick.DeselectWire(wire); }
								break;
							case SelectionMode.Inverse:
								if (within) {
									if (IsWireSelected(wire)) {
										pick.DeselectWire(wire);
									} else {
										pick.SelectWire(wire);
									}
								}
								break;
						}
					}
				}
			}
			return pick;
		}

		/// <summary>
		/// Find out whether a given wire is selected.
		/// </summary>
		/// <param name="source">Source variable</param>
		/// <param name="target">Target parameter</param>
		/// <returns>True if the wire is selected, false otherwise.</returns>
		public Boolean IsWireSelected(Guid source, Guid target) => IsWireSelected(new WireEnds(source, target));
		/// <summary>
		/// Find out whether a given wire is selected.
		/// </summary>
		/// <param name="wire">Wire.</param>
		/// <returns>True if the wire is selected, false otherwise.</returns>
		public Boolean IsWireSelected(WireEnds wire) {
			// ReSharper disable once InvertIf
			if (_wireSelection.Count == 0) { return false; }
			return _wireSelection.Contains(wire);
		}
		/// <summary>
		/// Selects a single wire.
		/// </summary>
		/// <param name="source">Source variable</param>
		/// <param name="target">Target parameter</param>
		/// <returns>True if the wire could be selected, false otherwise.</returns>
		public Boolean SelectWire(Guid source, Guid target) => SelectWire(new WireEnds(source, target));
		/// <summary>
		/// Selects a single wire.
		/// </summary>
		/// <param name="wire">Wire to select.</param>
		/// <returns>True if the wire could be selected, false otherwise.</returns>
		public Boolean SelectWire(WireEnds wire) {
			// Holding the lock keeps the membership check and the Add together as one step against
			// other selection changes.
			lock (_lock) {
				// A wire that is already selected reports success without being checked again.
				if (_wireSelection.Contains(wire)) { return true; }
				IParameter target = FindParameter(wire.Target);
				if (target == null) { return false; }
				// A wire is only selected when the target really lists the source as an input.
				if (target.Inputs.IndexOf(wire.Source) < 0) { return false; }
				_wireSelection.Add(wire);
				return true;
			}
		}
		/// <summary>
		/// Deselects a single wire.
		/// </summary>
		/// <param name="source">Source variable</param>
		/// <param name="target">Target parameter</param>
		/// <returns>True if the wire was deselected, false if it wasn't selected.</returns>
		public Boolean DeselectWire(Guid source, Guid target) => DeselectWire(new WireEnds(source, target));
		/// <summary>
		/// Deselects a single wire.
		/// </summary>
		/// <param name="wire">The wire to deselect.</param>
		/// <returns>True if the wire was deselected, false if it wasn't selected.</returns>
		public Boolean DeselectWire(WireEnds wire) {
			lock (_lock) { return _wireSelection.Remove(wire); }
		}
		/// <summary>
		/// Deselect all selected wires.
		/// </summary>
		public void DeselectAllWires() {
			lock (_lock) { _wireSelection.Clear(); }
		}
		/// <summary>
		/// Returns the number of selected wires in this document.
		/// </summary>
		public Int32 SelectedWireCount => _wireSelection.Count;

		#endregion

		#region manipulation

		internal void Clear() {
			// The fields are swapped to empty lists first, so readers holding the old snapshots
			// finish on consistent data. Detaching then works from those snapshots.
			lock (_lock) {
				ImmutableList<IPin> pins = _pins;
				ImmutableList<Group> groups = _groups;
				ImmutableList<IDocumentObject> objects = _objects;

				_pins = ImmutableList<IPin>.Empty;
				_groups = ImmutableList<Group>.Empty;
				_objects = ImmutableList<IDocumentObject>.Empty;
				_cache1.Clear();
				_cache2.Clear();

				for (Int32 p = 0; p < pins.Count; p++)
				{
					// Pins only had their Document set by AddGlobalPin and never got handlers, so
					// only the back-reference is cleared.
					if (pins[p] is IDocumentObject doc && pins[p].Document == _document)
						doc.Document = null;
				}

				for (Int32 p = 0; p < groups.Count; p++)
				{
					RemoveObjectHandlers(groups[p]);
					// The back-reference is cleared only if it still points to this document.
					// Objects already moved to another document by Absorb keep their new owner.
					if (groups[p].Document == _document)
						groups[p].Document = null;
				}

				for (Int32 o = 0; o < objects.Count; o++)
				{
					foreach (IDocumentObject child in objects[o].EntireFamily)
						RemoveObjectHandlers(child);
					if (objects[o].Document == _document)
						objects[o].Document = null;
				}
			}
			// Dispose of unused meta data.
			GC.Collect(2, GCCollectionMode.Forced);
		}
		private void RebuildLookupTables() {
			lock (_lock) {
				_cache1.Clear();
				_cache2.Clear();
				ImmutableList<Group> groups = _groups;
				ImmutableList<IDocumentObject> objects = _objects;
				// Groups go only into the primary cache, since their members are separate
				// top-level objects.
				foreach (Group g in groups) { _cache1.Add(g); }
				foreach (IDocumentObject o in objects) {
					_cache1.Add(o);
					foreach (IDocumentObject f in o.EntireFamily) {
						if (f == o) { continue; } // We already handled the head 
						_cache2.Add(f);
					}
				}
			}
		}

		/// <summary>
		/// Adds an object to the canvas.
		/// </summary>
		/// <param name="obj">Object to add.</param>
		/// <returns>True if the object was added successfully, False otherwise.</returns>
		public Boolean Add(IDocumentObject obj) => Add(obj, (Dictionary<Guid, Guid>)null);
		/// <summary>
		/// Adds an object to the canvas.
		/// </summary>
		/// <param name="obj">Object to add.</param>
		/// <param name="idMap">Dictionary to record ID reassignments in. Can be null.</param>
		/// <returns>True if the object was added successfully, False otherwise.</returns>
		public Boolean Add(IDocumentObject obj, Dictionary<Guid, Guid> idMap) => Insert(obj, Int32.MaxValue, idMap);
		/// <summary>
		/// Adds an object to the canvas.
		/// </summary>
		/// <param name="obj">Object to add.</param>
		/// <param name="location">Target location for object.</param>
		/// <returns>True if the object was added successfully, False otherwise.</returns>
		public Boolean Add(IDocumentObject obj, PointF location) => Add(obj, location, null);
		/// <summary>
		/// Adds an object to the canvas.
		/// </summary>
		/// <param name="obj">Object to add.</param>
		/// <param name="location">Target location for object.</param>
		/// <param name="idMap">Dictionary to record ID reassignments in. Can be null.</param>
		/// <returns>True if the object was added successfully, False otherwise.</returns>
		public Boolean Add(IDocumentObject obj, PointF location, Dictionary<Guid, Guid> idMap) {
			// Layout runs first so the bounds are current before centring. For example, bounds
			// centred at (40, 20) and a location of (100, 100) move the object by (60, 80).
			obj.Attributes.Layout(Shape.Default);
			RectangleF bnd = obj.Attributes.Bounds;
			var dX = location.X - bnd.MiddleX;
			var dY = location.Y - bnd.MiddleY;
			obj.Attributes.Move(dX, dY);
			return Add(obj, idMap);
		}
		private Boolean Insert(IDocumentObject obj, Int32 index, Dictionary<Guid, Guid> idMap) {
			if (obj == null) { throw new ArgumentNullException(nameof(obj)); }
			// Children must be added through their top-level owner.
			if (obj.ParentObject != null) { throw new LoggedException("ObjectList.Insert", "Only top-level objects can be added to a document"); }

			// Reassign IDs if modifiable alias map has been passed in.
			if (idMap != null) {
				// Every family member, the head included, gets a fresh ID. A duplicate old ID
				// already in idMap makes Dictionary.Add throw, which leaves the IDs assigned so
				// far changed.
				foreach (IDocumentObject child in obj.EntireFamily) {
					Guid oldId = child.InstanceId;
					var newId = Guid.NewGuid();
					child.InstanceId = newId;
					idMap.Add(oldId, newId);
				}
			}

			lock (_lock) {
				// Validate that no other stuff has the same ID
				if (_cache1.Contains(obj.InstanceId) || _cache2.Contains(obj.InstanceId)) {
					throw new LoggedException("ObjectList.Insert", "An object InstanceId can only occur once within one document.");
				}
				// Validate object consistency
				if (obj.Attributes == null) { throw new LoggedException("ObjectList.Insert", "Object has no attributes."); }
				foreach (IDocumentObject child in obj.EntireFamily) {
					// Every family member is checked before any is modified, so a rejected object
					// is left untouched.
					if (child.Document != null) { throw new LoggedException("ObjectList.Insert", "An object which already belongs to a document cannot be added to another."); }
				}

				Logger.Add(Level.Object, "Adding a new '" + obj.Nomen.Name + "' to document.");

				// Write object
				foreach (IDocumentObject child in obj.EntireFamily) {
					child.Document = _document;
					if (child == obj) {
						AddTopObjectHandlers(obj);
						_cache1.Add(obj);
					} else {
						AddSubObjectHandlers(child);
						_cache2.Add(child);
					}
				}
				if (obj is Group group) {
					// A new group is placed no later than the first existing group it contains.
					// With groups [A, B] and a new C containing B, C lands at index 1, giving [A,
					// C, B].
					_groups = _groups.Insert(index.Clip(0, SolveGroupStackIndex(group)), group);
				} else {
					// Add passes Int32.MaxValue, which clips to Count and so appends the object.
					_objects = _objects.Insert(index.Clip(0, _objects.Count), obj);
					AddToPreviewCache(obj);
				}

				// Send events.
				ObjectAdded?.Invoke(this, new AfterAddObjectEventArgs(obj, _document));
				Logger.Add(Level.Info, "Object '" + obj.Nomen.Name + "' successfully added to document.");
			}

			return true;
		}
		private Int32 SolveGroupStackIndex(Group group) {
			ImmutableList<Group> ptr = _groups;
			for (Int32 i = 0; i < ptr.Count; i++) {
				// Returns the index of the first contained group, or Count when it contains none,
				// so the clip never exceeds the list size.
				if (group.IsContent(ptr[i].InstanceId)) { return i; }
			}
			return ptr.Count;
		}

		/// <summary>
		/// Add a pin (global parameter) to this list of objects.
		/// </summary>
		/// <param name="pin">Pin to add.</param>
		/// <returns>True if the pin was added.</returns>
		public Boolean AddGlobalPin(IPin pin) {
			if (!(pin is IParameter param)) { return false; }
			if (param.Document != null) { return false; }
			// Only unconnected parameters with at least one data path can become global pins.
			if (param.Inputs.Count != 0) { return false; }
			if (param.Outputs.Count != 0) { return false; }
			if (param.PersistentDataWeak == null) { return false; }
			if (param.PersistentDataWeak.PathCount == 0) { return false; }
			// The existing pin of the same type is replaced, so at most one pin per PinTypeId is
			// kept.
			param.Document = _document;
			RemoveGlobalPin(pin.PinTypeId);
			_pins = _pins.Add(pin);
			return true;
		}
		/// <summary>
		/// Remove a pin (global parameter) type from this list of objects.
		/// </summary>
		/// <param name="pinType">Identifier of pin type to remove.</param>
		/// <returns></returns>
		public Boolean RemoveGlobalPin(Guid pinType) {
			ImmutableList<IPin> pins = _pins;
			for (Int32 i = 0; i < pins.Count; i++) {
				if (pins[i].PinTypeId == pinType) {
					((IDocumentObject)(IParameter)pins[i]).Expire();
					((IDocumentObject)(IParameter)pins[i]).Document = null;
					// Removal uses the snapshot taken above, so only the first pin of the matching
					// type is removed.
					_pins = pins.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Add objects from another list to this list. This function is useful during a paste operation, or
		/// when constructing a subset of the current list. The added objects receive new ID numbers to ensure
		/// duplicates are avoided.
		///
		/// The <see cref="other"/> object list will be cleared at the end of the operation.
		/// </summary>
		/// <param name="other">List of objects to clone into this instance.</param>
		/// <param name="reinstateInputs"></param>
		/// <param name="reinstateOutputs"></param>
		/// <returns>Number of top level objects that was added.</returns>
		public Int32 Absorb(ObjectList other, Boolean reinstateInputs, Boolean reinstateOutputs) {
			// ReSharper disable ParameterOnlyUsedForPreconditionCheck.Local
			if (other == null) { return 0; }
			// An empty source list returns 0 before any pins are moved, so its pins stay where
			// they are.
			if (other.Count == 0) { return 0; }
			if (ReferenceEquals(this, other)) { throw new ArgumentException("The 'other' list must be a different instance from 'this' list."); }
			// ReSharper restore ParameterOnlyUsedForPreconditionCheck.Local

			var objects = new List<IDocumentObject>();
			var groups = new List<IDocumentObject>();

			// Remove all pins from the other list.
			// It's probably okay to re-use pins, there's no reason for them to be unique.
			foreach (IPin pin in other._pins.ToArray()) {
				// The pin has to leave the other list first. AddGlobalPin refuses a parameter
				// whose Document is still set.
				other.RemoveGlobalPin(pin.PinTypeId);
				Transfer(pin);
			}

			foreach (Group group in other._groups) {
				groups.Add(group);
				// Objects keep their IDs. A clash with an ID already here is not checked and lands
				// in the caches as is.
				Transfer(group);
			}

			foreach (IDocumentObject obj in other._objects) {
				objects.Add(obj);
				Transfer(obj);
				// Transfer does not touch the preview cache, so absorbed objects are added here.
				AddToPreviewCache(obj);
			}

			// Fix up connections
			foreach (IDocumentObject obj in objects) {
				foreach (IDocumentObject child in obj.EntireFamily) {
					if (!(child is IParameter param)) { continue; }
					RepairInputs(param, reinstateInputs);
					RepairOutputs(param, reinstateOutputs);
				}
			}

			// Now throw away any stuff that might have been left over.
			other.Clear();

			// Pins and cushions from both sources may now need their relations repaired.
			RepairPins(PinRepair.Default);

			return groups.Count + objects.Count;
		}
		/// <summary>
		/// Examine all pin site/pinner relations and repair any defect found.
		/// </summary>
		/// <param name="repairMethods">Permitted repair methods to use.</param>
		/// <returns>Array of repair actions performed.</returns>
		public (PinRepair Action, Guid Pinner, Guid Site)[] RepairPins(PinRepair repairMethods = PinRepair.Default) {
			var actions = new List<(PinRepair Action, Guid Pinner, Guid Site)>();
			// Inject pins into their respective parents
			foreach (IDocumentObject obj in _objects) { if (obj is IPinCushion pins) { pins.Pins.Repair(repairMethods, actions); } }
			// Apply repairs as required.
			foreach (IDocumentObject obj in _objects) { if (obj is IPin pin) { RepairPin(pin, repairMethods, actions); } }
			// Return actions
			return actions.ToArray();
		}
		private void RepairPin(IPin pin, PinRepair methods, List<(PinRepair Action, Guid Pinner, Guid Site)> actions) {
			// Pins with no target are left alone.
			if (pin.PinningTarget == Guid.Empty) { return; }
			if (pin.Document?.Objects.Find(pin.PinningTarget) is IPinCushion site) {
				if (site.Pins.IsPinned(pin, out _)) { return; }
				// When the site already holds a different pin of the same type, this pin may only
				// be divorced. It is never forced in.
				if (site.Pins.IsPinned(pin.PinTypeId, out _)) {
					if (methods.HasFlag(PinRepair.DivorceTakenCushions)) {
						actions.Add((PinRepair.DivorceTakenCushions, pin.InstanceId, pin.PinningTarget));
						pin.PinningTarget = Guid.Empty;
					}
				} else {
					// Divorcing takes precedence over marrying when both flags are set.
					if (methods.HasFlag(PinRepair.DivorceFreeCushions)) {
						actions.Add((PinRepair.DivorceFreeCushions, pin.InstanceId, pin.PinningTarget));
						pin.PinningTarget = Guid.Empty;
					} else if (methods.HasFlag(PinRepair.MarryFreeCushions)) {
						actions.Add((PinRepair.MarryFreeCushions, pin.InstanceId, pin.PinningTarget));
						// The pin is attached after the site's current above pins. The undo
						// actions are collected into a list that is then discarded.
						Grasshopper.Parameters.Pins.Pin(pin, (IDocumentObject)site, site.Pins.AboveCount, new ActionList());
					}
				}
			} else {
				if (methods.HasFlag(PinRepair.ForgetMissingPartners)) {
					actions.Add((PinRepair.ForgetMissingPartners, pin.InstanceId, pin.PinningTarget));
					pin.PinningTarget = Guid.Empty;
				}
			}
		}

		private void Transfer(IDocumentObject obj) {
			lock (_lock) {
				// Unlike Insert, no ID checks or ObjectAdded events happen here, and the object is
				// always appended.
				foreach (IDocumentObject child in obj.EntireFamily) {
					child.Document = _document;
					if (child == obj) {
						AddTopObjectHandlers(obj);
						_cache1.Add(obj);
					} else {
						AddSubObjectHandlers(child);
						_cache2.Add(child);
					}
				}
				if (obj is Group group) {
					_groups = _groups.Add(group);
				} else {
					_objects = _objects.Add(obj);
				}
			}
		}

		private void RepairInputs(IParameter parameter, Boolean reinstate) {
			Connections inputs = parameter.Inputs;
			if (inputs.Count == 0) { return; }
			// A copy is iterated because entries may be removed during the loop.
			foreach (Guid sourceId in inputs.Forwards.ToArray()) {
				IParameter source = FindParameter(sourceId);
				// A source that cannot be found here is dropped even when reinstate is true.
				if (source == null) {
					// Source variable does no longer exist. Remove this input.
					inputs.Remove(sourceId);
				} else {
					// Source variable still exists. Validate connection state.
					if (source.Outputs.IndexOf(parameter.InstanceId) < 0) {
						// Parameter thinks it is connected but the variable disagrees.
						if (reinstate) {
							// This restores the missing half of the link on the source side.
							Connections.Connect(source, parameter, null);
						} else {
							// Remove this input
							inputs.Remove(sourceId);
						}
					}
				}
			}
		}

		private void RepairOutputs(IParameter parameter, Boolean reinstate) {
			Connections outputs = parameter.Outputs;
			if (outputs.Count == 0) { return; }
			// A copy is iterated because entries may be removed during the loop.
			foreach (Guid targetId in outputs.Forwards.ToArray()) {
				IParameter target = FindParameter(targetId);
				if (target == null) {
					// Target parameter does no longer exist. Remove this output.
					outputs.Remove(targetId);
				} else {
					// Target parameter still exists. Validate connection state.
					if (target.Inputs.IndexOf(parameter.InstanceId) < 0) {
						// Variable thinks it connects to a parameter but the parameter begs to differ.
						if (reinstate) {
							// This restores the missing half of the link on the target side.
							Connections.Connect(parameter, target, null);
						} else {
							// Remove this output.
							outputs.Remove(targetId);
						}
					}
				}
			}
		}

		private void Transfer(IPin pin) {
			foreach (IPin existing in _pins) {
				// An existing pin of the same type wins, and the incoming pin is dropped.
				if (existing.PinTypeId == pin.PinTypeId) { return; }
			}
			AddGlobalPin(pin);
		}

		/// <summary>
		/// Removes the object identified by given ID. This method is the same as
		/// calling <code>list.Remove(list.Find(id));</code> but it's potentially much faster.
		/// </summary>
		/// <param name="objectId"></param>
		/// <returns>True if objects was removed successfully, False otherwise.</returns>
		public Boolean Remove(Guid objectId) {
			IDocumentObject obj = Find(objectId);
			return obj != null && Remove(obj);
		}

		/// <summary>
		/// Removes an object from the internal collection.
		/// </summary>
		/// <param name="obj">Object to remove.</param>
		/// <returns>True if object was removed successfully, False otherwise.</returns>
		public Boolean Remove(IDocumentObject obj) {
			if (obj == null) { throw new ArgumentNullException(nameof(obj)); }
			// Children cannot be removed on their own; only their top-level owner can be removed.
			if (obj.ParentObject != null) { throw new InvalidOperationException("Only top-level objects can be removed from a document."); }
			lock (_lock) {
				if (obj is Group) {
					for (Int32 i = 0; i < _groups.Count; i++) {
						// Matching is by reference, so a different object with the same ID is not
						// removed.
						if (ReferenceEquals(_groups[i], obj)) {
							return RemoveGroupAt(i);
						}
					}
				} else {
					for (Int32 i = 0; i < _objects.Count; i++) {
						if (ReferenceEquals(_objects[i], obj)) {
							return RemoveObjectAt(i);
						}
					}
				}
			}
			return false;
		}
		private Boolean RemoveGroupAt(Int32 index) {
			if (index < 0) { throw new IndexOutOfRangeException("Index must be equal to or larger than zero"); }
			if (index >= _groups.Count) { throw new IndexOutOfRangeException("Index must be smaller than the size of this collection"); }
			Group obj = _groups[index];
			// Group members are separate top-level objects, so only the group itself is detached.
			_groups = _groups.RemoveAt(index);
			_cache1.Remove(obj.InstanceId);
			RemoveObjectHandlers(obj);

			obj.Document = null;

			ObjectRemoved?.Invoke(this, new AfterRemoveObjectEventArgs(obj, _document));
			return true;
		}
		private Boolean RemoveObjectAt(Int32 index) {
			if (index < 0) { throw new IndexOutOfRangeException("Index must be equal to or larger than zero"); }
			if (index >= _objects.Count) { throw new IndexOutOfRangeException("Index must be smaller than the size of this collection"); }

			IDocumentObject obj = _objects[index];
			// The preview cache is updated before the children are detached.
			_objects = _objects.RemoveAt(index);
			_cache1.Remove(obj.InstanceId);
			RemoveFromPreviewCache(obj);

			// Every family member, the head included, loses its handlers, its cache entry and its
			// document link.
			foreach (IDocumentObject child in obj.EntireFamily) {
				RemoveObjectHandlers(child);
				_cache2.Remove(child.InstanceId);
				child.Document = null;
			}

			// The event fires after the object has been fully detached.
			ObjectRemoved?.Invoke(this, new AfterRemoveObjectEventArgs(obj, _document));
			return true;
		}

		// ReSharper disable once InconsistentNaming
		private (Single Inner, Single Outer) GripSearchTight() => (6f, 10f);
		// ReSharper disable once InconsistentNaming
		private (Single Inner, Single Outer) GripSearchLoose() => (12f, 12f);

		#endregion

		#region search

		/// <summary>
		/// Find out whether an object or one of its children exists in this list.
		/// </summary>
		/// <param name="instanceId">Object or child ID to look for.</param>
		/// <param name="level">Containment level to find. When both Primary and Subsidiary are specified, they can cannot overlap in this collection.</param>
		/// <returns>True if the item was found, False otherwise.</returns>
		public Boolean Contains(Guid instanceId, ObjectLevel level) {
			lock (_lock) {
				switch (level) {
					case ObjectLevel.None: return false;
					case ObjectLevel.Primary: return _cache1.Contains(instanceId);
					case ObjectLevel.Subsidiary: return _cache2.Contains(instanceId);
					case ObjectLevel.Both:
						// ReSharper disable ConvertIfStatementToReturnStatement
						if (_cache1.Contains(instanceId)) { return true; }
						if (_cache2.Contains(instanceId)) { return true; }
						// ReSharper restore ConvertIfStatementToReturnStatement
						return false;
					default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
				}
			}
		}

		/// <summary>
		/// Find a parameter which has an inlet close to the specified point.
		/// </summary>
		/// <param name="point">Point to examine.</param>
		/// <returns>An inlet parameter, or null if none could be found within the specified radius.</returns>
		public IParameter FindByInlet(PointF point) {
			var searchDistance = GripSearchLoose();
			var tol1 = searchDistance.Inner;
			var tol2 = searchDistance.Outer;
			IParameter owner = null;
			Single minDistance = Single.MaxValue;
			foreach (IAttributes att in AllAttributes) {
				if (!(att is IParameterAttributes attPar)) { continue; }
				if (!attPar.HasInlet) { continue; }
				PointF grip = attPar.Inlet;
				Single distance = grip.Distance(point);
				// Keeps the nearest grip within range. Ties keep the earlier one.
				if (distance >= minDistance) { continue; } // Skip because we've already found closer match
				// With the loose radii both sides allow 12, so the side test only matters if those
				// values are made to differ.
				if (point.X <= grip.X && distance > tol2) { continue; } // Skip because we're outside of range
				if (point.X >= grip.X && distance > tol1) { continue; } // Skip because we're outside of range
				minDistance = distance;
				owner = attPar.Owner;
			}
			return owner;
		}

		/// <summary>
		/// Find a parameter which has an outlet close to the specified point.
		/// </summary>
		/// <param name="point">Point to examine.</param>
		/// <returns>An outlet parameter, or null if none could be found within the specified radius.</returns>
		public IParameter FindByOutlet(PointF point) {
			var searchDistance = GripSearchLoose();
			var tol1 = searchDistance.Inner;
			var tol2 = searchDistance.Outer;
			IParameter owner = null;
			Single minDistance = Single.MaxValue;
			foreach (IAttributes att in AllAttributes) {
				if (!(att is IParameterAttributes attPar)) { continue; }
				if (!attPar.HasOutlet) { continue; }
				PointF grip = attPar.Outlet;
				Single distance = grip.Distance(point);
				if (distance >= minDistance) { continue; } // Skip because we've already found closer match
				if (point.X <= grip.X && distance > tol1) { continue; } // Skip because we're outside of range
				if (point.X >= grip.X && distance > tol2) { continue; } // Skip because we're outside of range
				minDistance = distance;
				owner = attPar.Owner;
			}
			return owner;
		}

		/// <summary>
		/// Find a parameter which has an associated input or output grip close to the specified point.
		/// </summary>
		/// <remarks>
		/// This search also stops at any non-empty grip attributes.
		/// </remarks>
		/// <param name="point">The point to examine.</param>
		/// <returns>An input/output parameter, or null if none could be found within the specified radius.</returns>
		public (IParameter Parameter, Boolean IsInletGrip, Boolean IsOutletGrip) FindByInletOrOutlet(PointF point) {
			// An anonymous type holds the current best, and is replaced whole each time a closer
			// grip is found.
			var hunt = new
			{
				point,
				minDistance = Single.MaxValue,
			};

			IParameterAttributes owner = null;
			var tols = GripSearchTight();
			var inner = tols.Inner;
			var outer = tols.Outer;

			Boolean Test(PointF grip, out Single distance) {
				distance = grip.Distance(hunt.point);
				if (distance >= hunt.minDistance) {
					return false; // Skip because we've already found closer match
				}
				if (hunt.point.X <= grip.X) {
					return distance <= outer;
				}
				return distance <= inner;
			}

			Boolean TestOutlet(PointF grip, out Single distance) {
				distance = grip.Distance(hunt.point);
				if (distance >= hunt.minDistance) {
					return false; // Skip because we've already found closer match
				}
				if (hunt.point.X >= grip.X) {
					return distance <= outer;
				}
				return distance <= inner;
			}

			// The search runs from the topmost object down.
			foreach (IDocumentObject item in ObjectsReversed) {
				foreach (IDocumentObject child in item.EntireFamily) {
					IAttributes att = child.Attributes;
					if (att is IParameterAttributes attPar) {
						if (attPar.HasInlet && Test(attPar.Inlet, out var distI)) {
							hunt = new { hunt.point, minDistance = distI };
							owner = attPar;
							// An inlet hit skips the outlet test for the same parameter.
							continue;
						}

						if (attPar.HasOutlet && TestOutlet(attPar.Outlet, out var distO)) {
							hunt = new { hunt.point, minDistance = distO };
							owner = attPar;
							continue;
						}
					}
					// A body under the point ends the search, even when a grip was already found
					// on an object above it.
					if (att.IsCoincident(hunt.point)) { return (null, false, false); } // Force a body pick.
				}
			}

			if (owner == null) { return (null, false, false); }
			var inlet = false;
			// The final flags are measured with the outer radius on either side, so both can be
			// true for a small parameter.
			if (owner.HasInlet) { inlet = owner.Inlet.Distance(hunt.point) <= outer; }
			var outlet = false;
			if (owner.HasOutlet) { outlet = owner.Outlet.Distance(hunt.point) <= outer; }
			return (owner.Owner, inlet, outlet);
		}

		/// <summary>
		/// Find objects close to the specified locus point.
		/// </summary>
		/// <typeparam name="T">Object type to filter by.</typeparam>
		/// <param name="locus">Point to look around.</param>
		/// <param name="maxResults">Maximum number of objects to find.</param>
		/// <param name="maxDistance">The maximum distance to still consider objects.</param>
		/// <returns></returns>
		public T[] FindNear<T>(PointF locus, Int32 maxResults, Single maxDistance) where T : IDocumentObject {
			var set = new Maths.MinimumSearchMultiple<T>(maxResults, maxDistance);
			foreach (IDocumentObject obj in Objects) {
				if (!(obj is T o)) { continue; }
				Double dist = o.Attributes.Bounds.DistanceTo(locus);
				set.Consider(dist, o);
			}
			// How many results come back, and in what order, is decided by MinimumSearchMultiple.
			return set.Values.ToArray();
		}

		/// <summary>
		/// Find an object by its InstanceId.
		/// </summary>
		/// <param name="instanceId">Object ID to find.</param>
		/// <returns>
		/// A document object if it could be found. If the object could not be located, and the ID of
		/// a child object was specified, then the parent object is returned. If no object or parent
		/// could be returned, null is returned.</returns>
		public IDocumentObject Find(Guid instanceId) {
			// Top-level objects are searched before children.
			if (_cache1.Find(instanceId, out IDocumentObject obj)) { return obj; }
			if (_cache2.Find(instanceId, out obj)) { return obj; }
			return null;
		}

		/// <summary>
		/// Attempts to locate a parameter by its instance ID.
		/// This function will also search page extender parameters.
		/// </summary>
		/// <param name="instanceId">Instance ID to find.</param>
		/// <returns>A parameter matching the requested ID, or null if none could be found.</returns>
		public IParameter FindParameter(Guid instanceId) { return Find(instanceId) as IParameter; }
		public Component FindComponent(Guid instanceId) { return Find(instanceId) as Component; }
		/// <summary>
		/// Only groups are scanned, and linearly; other objects are not found here.
		/// </summary>
		public Group FindGroup(Guid instanceId) { return _groups.Find(g => g.InstanceId == instanceId); }
		public IDocumentObject[] FindBySearch(String search, Int32 maxResults) {
			return Array.Empty<IDocumentObject>();
		}

		/// <summary>
		/// Find all objects upstream (or left) of the current parameter.
		/// </summary>
		/// <param name="parameter">Target parameter.</param>
		/// <returns>Enumerable of all upstream objects.</returns>
		public IEnumerable<IDocumentObject> SearchUpstream(IParameter parameter) {
			var filter = new HashSet<Guid>();
			var results = new List<IDocumentObject>();
			SearchUpstream(parameter, filter, results);
			return results;
		}

		/// <summary>
		/// The hash set both prevents revisiting and keeps duplicates out of the results, and the
		/// results keep discovery order.
		/// </summary>
		private void SearchUpstream(IDocumentObject obj, HashSet<Guid> hash,  List<IDocumentObject> list) {
			if (obj is IParameter parameter) {
				switch (parameter.Kind) {
					case Kind.Floating:
					case Kind.Input:
						// This is a parameter with a source.
						foreach (Guid guid in parameter.Inputs.Forwards) {
							IParameter source = FindParameter(guid);
							if (source == null) { continue; }
							// The dedup check runs after the lookup, so unknown IDs are never
							// recorded.
							if (!hash.Add(guid)) { continue; }
							list.Add(source);
							SearchUpstream(source, hash, list);
						}
						break;
					case Kind.Output:
					case Kind.Child:
						// This is a parameter child (aka branch viewer)
						IDocumentObject owner = parameter.ParentObject;
						if (hash.Add(owner.InstanceId)) { list.Add(owner); }
						SearchUpstream(owner, hash, list);
						break;
				}
			} else if (obj is Component component) {
				// All inputs
				foreach (IParameter input in component.Parameters.Inputs) {
					if (!hash.Add(input.InstanceId)) { continue; }
					list.Add(input);
					SearchUpstream(input, hash, list);
				}
			} else {
				// Cover other types of objects.
				foreach (IDocumentObject child in obj.EntireFamily) {
					if (!hash.Add(child.InstanceId)) { continue; }
					list.Add(child);
					SearchUpstream(child, hash, list);
				}
			}
		}

		/// <summary>
		/// Find all objects downstream (or right) of the current parameter.
		/// </summary>
		/// <param name="parameter">Target parameter.</param>
		/// <returns>Enumerable of all downstream objects.</returns>
		public IEnumerable<IDocumentObject> SearchDownstream(IParameter parameter) {
			var filter = new HashSet<Guid>();
			var results = new List<IDocumentObject>();
			SearchDownstream(parameter, filter, results);
			return results;
		}

		/// <summary>
		/// Mirrors SearchUpstream, following outputs instead of inputs.
		/// </summary>
		private void SearchDownstream(IDocumentObject obj, HashSet<Guid> hash, List<IDocumentObject> list) {
			if (obj is IParameter parameter) {
				// This is a parameter
				switch (parameter.Kind) {
					case Kind.Floating:
					case Kind.Output:
						// This is an output parameter.
						foreach (Guid guid in parameter.Outputs.Forwards) {
							IParameter target = FindParameter(guid);
							if (target == null) { continue; }
							if (!hash.Add(guid)) { continue; }
							list.Add(target);
							SearchDownstream(target, hash, list);
						}
						break;
					case Kind.Input:
					case Kind.Child:
						// This is an input parameter or a data child
						IDocumentObject owner = parameter.ParentObject;
						if (hash.Add(owner.InstanceId)) { list.Add(owner); }
						SearchDownstream(owner, hash, list);
						break;
				}
			} else if (obj is Component component) {
				// This is a component, find all children.
				foreach (IParameter child in component.Parameters.Outputs) {
					if (!hash.Add(child.InstanceId)) { continue; }
					list.Add(child);
					SearchDownstream(child, hash, list);
				}
			} else {
				// Cover other types of objects.
				foreach (IDocumentObject child in obj.EntireFamily) {
					if (!hash.Add(child.InstanceId)) { continue; }
					list.Add(child);
					SearchDownstream(child, hash, list);
				}
			}
		}

		#endregion

		#region shooting

		/// <summary>
		/// Passes a drag ray to all IDragAware implementing non-expired objects in this list.
		/// This method will shoot the ray for all IDragAware objects below the Shape.Inflated limit.
		/// Shooting will be aborted when the token fires.
		/// </summary>
		/// <param name="ray">Ray to shoot.</param>
		/// <param name="token">Cancellation token for emergency aborts.</param>
		/// <param name="hit"></param>
		/// <returns>True if a successful hit was found, False otherwise.</returns>
		public Boolean ShootRay(DragRay ray, System.Threading.CancellationToken token, out DragHit hit) {
			hit = null;
			foreach (IDocumentObject obj in AllObjects) {
				if (!(obj is IDragAware drag)) { continue; }
				if (!(obj is IParameter param)) { continue; }
				if (token.IsCancellationRequested) { return false; }
				// Only parameters without inputs are tested, and only those with preview on, a
				// default Activity, and persistent data.
				if (param.Inputs.Count > 0) { continue; }
				if (param.Preview == PreviewMode.Off) { continue; }
				if (param.Activity != Activity.Default) { continue; }
				if (param.PersistentDataWeak == null) { continue; }
				if (param.PersistentDataWeak.ItemCount == 0) { continue; }

				BoundingBox bbx = param.PreviewBounds(); // Only valid for primary parameters.
				// An invalid box skips the coarse test, and the shape test alone decides.
				if (bbx.IsValid) {
					if (!Intersection.LineBox(ray.Ray, bbx, 1.0, out Interval interval)) { continue; }
					if (interval.Min > ray.MaximumParameter) { continue; }
				}
				if (!drag.HitShape(ray, out DragHit h)) { continue; }
				if (h == null || h.ParameterOnRay < 0 || h.ParameterOnRay > ray.MaximumParameter) { continue; }
				hit = h;
				// Shortening the ray means later objects must hit nearer to count, so the closest
				// hit wins.
				ray.UpdateMaximum(h.ParameterOnRay);
			}
			return hit != null;
		}

		#endregion

		#region maintenance

		/// <summary>
		/// Randomise all ID's in the object list.
		/// </summary>
		/// <returns>Returns an GUID map of the old versus new ID's.</returns>
		public Dictionary<Guid, Guid> ChangeAllIds() {
			lock (_lock) {
				// The caches are rebuilt in the finally block, even if mapping throws partway.
				_cache1.Clear();
				_cache2.Clear();
				try {
					var map = new Dictionary<Guid, Guid>();
					foreach (IDocumentObject obj in _objects) {
						foreach (IDocumentObject child in obj.EntireFamily) {
							Guid oldId = child.InstanceId;
							var newId = Guid.NewGuid();
							child.InstanceId = newId;
							map.Add(oldId, newId);
						}
					}
					// Groups are mapped after the objects and then have their references updated
					// through ApplyIdMap.
					foreach (Group group in _groups) {
						Guid oldId = group.InstanceId;
						var newId = Guid.NewGuid();
						group.InstanceId = newId;
						map.Add(oldId, newId);
					}
					// Connections, recipes and IGuidAware references are then rewritten to the new
					// IDs.
					ApplyIdMap(map);
					return map;
				} finally {
					RebuildLookupTables();
				}
			}
		}
		/// <summary>
		/// Apply ID re-assignments to all objects in this list.
		/// </summary>
		/// <param name="map">ID re-assignment map. Not null!</param>
		public void ApplyIdMap(Dictionary<Guid, Guid> map) {
			lock (_lock) {
				foreach (IDocumentObject obj in Objects) { ApplyIdMap(obj, map); }
			}
		}
		/// <summary>
		/// Apply ID re-assignments to a document object.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="map">ID re-assignment map. Not null!</param>
		public static void ApplyIdMap(IDocumentObject obj, Dictionary<Guid, Guid> map) {
			if (obj is Component com) {
				MixingRecipe recipe = com.Parameters.MetaMixingRecipe;
				if (recipe != null) { com.Parameters.MetaMixingRecipe = recipe.ModifyIds(map); }
			}
			foreach (IDocumentObject child in obj.EntireFamily) {
				if (child is IParameter param) {
					param.Inputs.ApplyIdMap(map);
					param.Outputs.ApplyIdMap(map);
				}
				if (child is IGuidAware guid) {
					guid.ApplyIdMap(map);
				}
			}
		}
		/// <summary>
		/// Expires all objects inside the collection.
		/// </summary>
		public void ExpireAll() {
			lock (_lock) {
				foreach (IDocumentObject obj in _objects) {
					foreach (IDocumentObject child in obj.EntireFamily) {
						child.Expire();
					}
				}
			}
		}

		/// <summary>
		/// Collect all ID's for a set of objects.
		/// </summary>
		/// <param name="objects"></param>
		/// <param name="duplicates"></param>
		/// <returns></returns>
		public static HashSet<Guid> CollectAllIds(IEnumerable<IDocumentObject> objects, out Int32 duplicates) {
			var hash = new HashSet<Guid>();
			var dups = 0;

			void RecursiveAdd(IDocumentObject obj) {
				// Each repeated ID counts once, so an ID seen three times adds two.
				if (!hash.Add(obj.InstanceId)) { dups++; }
				foreach (IDocumentObject child in obj.ChildrenObjects) { RecursiveAdd(child); }
			}

			foreach (IDocumentObject obj in objects) { RecursiveAdd(obj); }

			duplicates = dups;
			return hash;
		}

		/// <summary>
		/// Collects a collection of all input parameters in an enumerable IDocumentObject object. for <see cref="IParameter">parameters</see>, this method returns either zero or one input/preview parameter.
		/// For <see cref="Component"/> types <see cref="IDocumentObject"/>, the method returns all <see cref="Kind.Input"/> parameters. For all other types, it returns the entire family (aka eg all child <see cref="Kind.Input"/> parameters.
		/// </summary>
		/// <param name="obj">Object containing inputs.</param>
		/// <returns></returns>
		public static IEnumerable<IParameter> AllInputParameters(IDocumentObject obj) {
			// A parameter yields itself only when it has an inlet, so it yields zero or one
			// result.
			if (obj is IParameter parameter) {
				if (!(parameter.Attributes is IParameterAttributes attributes)) { yield break; }
				if (attributes.HasInlet) { yield return parameter; }
				yield break;
			}

			if (obj is Component component) {
				// A component yields all its inputs, without checking for inlets.
				for (Int32 i = 0; i < component.Parameters.InputCount; i++) {
					yield return component.Parameters.Input(i);
				}
				yield break;
			}

			foreach (IDocumentObject child in obj.EntireFamily) {
				if (!(child is IParameter childParam)) { continue; }
				if (childParam.Kind != Kind.Input) { continue; }
				yield return childParam;
			}
		}

		/// <summary>
		/// Returns all parameters for this object that produce outgoing wires. If the object is a parameter, the object itself is returned. For Components, all the <see cref="Kind">Output</see> parameters are returned. For all other objects, all family.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static IEnumerable<IParameter> AllOutputParameters(IDocumentObject obj) {
			if (obj is IParameter parameter) {
				if (!(parameter.Attributes is IParameterAttributes attributes)) { yield break; }
				if (attributes.HasOutlet) { yield return parameter; }
				yield break;
			}

			if (obj is Component component) {
				for (Int32 i = 0; i < component.Parameters.OutputCount; i++) {
					yield return component.Parameters.Output(i);
				}
				yield break;
			}

			foreach (IDocumentObject child in obj.EntireFamily) {
				if (!(child is IParameter childParam)) { continue; }
				if (childParam.Kind != Kind.Output) { continue; }
				yield return childParam;
			}
		}

		#endregion

		#region topology

		/// <summary>
		/// Find all source objects that flow into either the family of this instance or the family of this instance.
		/// </summary>
		/// <param name="id">Target instance ID</param>
		/// <returns></returns>
		public HashSet<Guid> FindAllSources(Guid id) {
			var hash = new HashSet<Guid>();

			// Locate instance ID
			IDocumentObject obj = Find(id);
			if (obj == null) { return hash; }

			//  Seek all upstream objects
			FindAllSources(hash, obj, new HashSet<Guid> { id });
			return hash;
		}

		private void FindAllSources(HashSet<Guid> hashes, IDocumentObject obj, HashSet<Guid> filter) {
			foreach (IParameter param in AllInputParameters(obj)) {
				foreach (Guid sourceId in param.Inputs.Forwards) {
					if (!filter.Add(sourceId)) { continue; } // Skip because we've already been here
					// A source is resolved to its founding object, so a source parameter on a
					// component reports the component.
					IDocumentObject source = Find(sourceId)?.FoundingObject;
					if (source == null) { continue; }
					// Each founding object is walked only once.
					if (!hashes.Add(source.InstanceId)) { continue; }
					FindAllSources(hashes, source, filter);
				}
			}
		}

		#endregion

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ClearPreviewCaches() {
			_previewObjects = null;
		}
		private void AddToPreviewCache(IDocumentObject obj) {
			lock (_lock) {
				// ReSharper disable once PossibleUnintendedReferenceComparison
				if (_previewObjects == null) { return; }
				if (obj == null) { return; }
				if (!obj.PreviewCapable) { return; }
				// The item is appended only when the cache has already been built. A null cache
				// stays null until the next rebuild.
				_previewObjects = _previewObjects?.Append(obj);
			}
		}
		private void RemoveFromPreviewCache(IDocumentObject obj) {
			lock (_lock) {
				// ReSharper disable once PossibleUnintendedReferenceComparison
				if (_previewObjects == null) { return; }
				if (obj == null) { return; }
				if (!obj.PreviewCapable) { return; }
				// Only a removal that actually changes the cache schedules a preview update.
				Int32 index = _previewObjects.FirstIndexOf(obj);
				if (index >= 0) {
					_previewObjects = _previewObjects.RemoveAt(index);
					_document.Preview.Schedule();
				}
			}
		}
		public IDocumentObject[] PreviewableObjects() {
			// The reference is read before the lock. If it was null, the rebuilt array is stored
			// and returned.
			IDocumentObject[] cache = _previewObjects;
			lock (_lock) {
				// ReSharper disable once PossibleUnintendedReferenceComparison
				if (cache == null) {
					ImmutableList<IDocumentObject> objects = _objects;
					var temp = new List<IDocumentObject>(objects.Count);
					foreach (IDocumentObject obj in objects) { if (obj.PreviewCapable) { temp.Add(obj); } }
					_previewObjects = cache = temp.ToArray();
				}
			}
			return cache;
		}

		#region storage

		/// <summary>
		/// Store all objects in this list to disk. Storage of the document header etc. is NOT the job of this function.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		public void Store(IWriter writer) {
			Store(writer, FileContents.All);
		}
		/// <summary>
		/// Store all relevant child content objects in this list to disk. Storage of the document header etc. is NOT the job of this function.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="contents">Content to store.</param>
		public void Store(IWriter writer, FileContents contents) {
			// A selected-only request takes precedence over the full object set.
			if (contents.HasFlag(FileContents.SelectedObjects)) {
				Store(writer, o => o.Selected);
			} else if (contents.HasFlag(FileContents.Objects)) {
				Store(writer, o => true);
			} else {
				// Even with nothing to store, a count of 0 is written so the read side finds a
				// count.
				writer.Integer32(IoObjectCountKey, 0);
				return;
			}
		}
		/// <summary>
		/// Store objects in this list to disk which pass a certain test. Storage of the document header etc. is NOT the job of this function.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="filter">Filter for objects to serialise.</param>
		public void Store(IWriter writer, Func<IDocumentObject, Boolean> filter) {
			var subset = new List<IDocumentObject>(Count);
			ImmutableList<Group> groups = _groups;
			ImmutableList<IDocumentObject> objects = _objects;
			for (Int32 i = 0; i < groups.Count; i++) { if (filter(groups[i])) { subset.Add(groups[i]); } }
			for (Int32 i = 0; i < objects.Count; i++) { if (filter(objects[i])) { subset.Add(objects[i]); } }
			Store(writer, subset);
		}
		/// <summary>
		/// Store objects to disk. Storage of the document header etc. is NOT the job of this function.
		/// </summary>
		/// <param name="writer">Target writer.</param>
		/// <param name="objects">List of objects to serialise.</param>
		public static void Store(IWriter writer, IEnumerable<IDocumentObject> objects) {
			Int32 subindex = 0;
			var upperObjects = new List<IDocumentObject>();

			foreach (IDocumentObject obj in objects) {
				// Groups get the lowest blob indices and everything else follows, whatever the
				// input order. Two groups and three objects give blobs 0 and 1 for the groups, 2
				// to 4 for the rest, and a count of 5.
				if (obj is Group group) {
					StoreObject(writer.CreateWriter(new Name(IoBlobKey, subindex++)), group);
				} else {
					upperObjects.Add(obj);
				}
			}

			foreach (IDocumentObject ob in upperObjects) {
				StoreObject(writer.CreateWriter(new Name(IoBlobKey, subindex++)), ob);
			}

			// The count is written last and equals the number of blobs written.
			writer.Integer32(IoObjectCountKey, subindex);
		}
		private const String IoObjectCountKey = "No";
		private const String IoPluginCountKey = "Np";
		private const String IoBlobKey = "blob";
		private const String IoObjectKey = "obj";
		private const String IoNameKey = "name";
		private const String IoKindKey = "kind";
		private const String IoPluginIdKey = "pId";
		private const String IoPluginNameKey = "pName";
		private static void StoreObject(IWriter writer, IDocumentObject obj) {
			Type type = obj.GetType();
			// The type name, plugin and kind are written ahead of the object itself.
			writer.String(IoNameKey, type.FullName);
			Plugin plugin = PluginServer.FindPluginForObject(type);
			if (plugin != null) {
				writer.String(IoPluginNameKey, plugin.Nomen.Name);
				writer.Guid128(IoPluginIdKey, plugin.Id);
			}
			String niceName = obj.DisplayName;
			if (String.IsNullOrEmpty(niceName)) {
				niceName = "«unnamed»";
			} else {
				niceName = "\"" + niceName + "\"";
			}
			// The order of these tests matters: the first matching kind wins.
			if (type.IsKindOf(typeof(Component))) {
				writer.String(IoKindKey, "component: " + niceName);
			} else if (type.IsKindOf(typeof(IParameter))) {
				writer.String(IoKindKey, "parameter: " + niceName);
			} else if (type.IsKindOf(typeof(ActiveObject))) {
				writer.String(IoKindKey, "active: " + niceName);
			} else if (type.IsKindOf(typeof(Group))) {
				writer.String(IoKindKey, "group: " + niceName);
			} else {
				writer.String(IoKindKey, "inactive: " + niceName);
			}
			writer.Storable(IoObjectKey, obj);
		}

		internal ObjectList(IReader reader) {
			// Lists are only built against a document and filled through Read.
			throw new Exception("The ObjectList type must be constructed regularly. It doesn't have a deserialisation constructor.");
		}
		internal void Read(IReader reader) {
			foreach (IDocumentObject obj in ReadPureObjectList(reader)) {
				// Each object goes through the normal Add path, with its cache checks and events.
				Add(obj);
			}
		}
		public static IEnumerable<IDocumentObject> ReadPureObjectList(IReader reader) {
			var ids = new HashSet<Guid>();
			Int32 count = reader.Integer32(IoObjectCountKey);
			for (Int32 i = 0; i < count; i++) {
				IReader sub = reader.FindReader(new Name(IoBlobKey, i));
				// Missing blobs and unreadable objects are skipped, so fewer objects than the
				// count can come back.
				if (sub == null) { continue; }
				IDocumentObject obj = RestoreObject(sub);
				if (obj == null) { continue; }
				// ReSharper disable once InvertIf
				if (!ids.Add(obj.InstanceId)) {
					// Bad file. Duplicate ID's. Randomize in stead.
					obj.InstanceId = Guid.NewGuid();
				}
				yield return obj;
			}
		}
		private static IDocumentObject RestoreObject(IReader reader) {
			try {
				return reader.Storable(IoObjectKey) as IDocumentObject;
			} catch (Exception e) {
				// Read failures are logged and turned into null, so one bad object does not abort
				// the load.
				Logger.Add(e, $"{nameof(IDocumentObject)} {nameof(ObjectList)}.{nameof(RestoreObject)}(IReader)");
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Tuples compare equal on their ID alone; the object part is ignored.
		/// </summary>
		private sealed class CompareInstanceIds : IEqualityComparer<(Guid, IDocumentObject)> {
			Boolean IEqualityComparer<(Guid, IDocumentObject)>.Equals((Guid, IDocumentObject) x, (Guid, IDocumentObject) y) => x.Item1 == y.Item1;
			Int32 IEqualityComparer<(Guid, IDocumentObject)>.GetHashCode((Guid, IDocumentObject) obj) => obj.Item1.GetHashCode();
		}
	}
}
