/*
 * Keeps a tree of constraint sketches for one Rhino document in step with the document and shows
 * it in every constraints panel open on that document. The constructor subscribes to the
 * constraint watcher, selection and settings events, then builds the tree from each sketch plane
 * object. Each event handler first checks that the event belongs to this document. It then edits
 * the shared ConstraintsCollection in place, finding nodes by id with a breadth-first search, and
 * pushes the result to the panels. Deletes go through the SDK objects first and only then change
 * the tree, with the listeners switched off meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.UI;
using Rhino.DocObjects;
using ConstraintsUI.ConstraintsSDK;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;

namespace ConstraintsUI.ConstraintsManager
{
	class ConstraintsManagerViewModel
	{
		/// <summary>
		/// Root of the tree that every panel shows; each sketch becomes a set node with three
		/// category folders below it.
		/// </summary>
		public TreeGridItemCollection ConstraintsCollection { get; private set; } = new TreeGridItemCollection();
		/// <summary>
		/// Ids of constraints that refer to any selected object; this set is rebuilt on each
		/// selection change so the previous contents can be reloaded as no longer selected.
		/// </summary>
		public HashSet<Guid> ConstraintsForSelection { get; private set; } = new HashSet<Guid>();

		/// <summary>
		/// Guards against subscribing or unsubscribing twice, so no handler is ever attached more
		/// than once.
		/// </summary>
		bool enabled = false; //is event listening enabled, only two valid values: true and false

		/// <summary>
		/// Listeners are attached before the tree is built, and BuildCollection clears the
		/// collection first, so it can be called again later.
		/// </summary>
		public ConstraintsManagerViewModel(RhinoDoc doc)
		{
			Document = doc;
			EnableEventListeners(true);

			BuildCollection();
		}

		public RhinoDoc Document { get; private set; }

		/// <summary>
		/// The panels are fetched again on every access, so panels opened or closed later are
		/// picked up without any registration.
		/// </summary>
		public ConstraintsPanel[] DocumentPanels
		{
			get
			{
				return Panels.GetPanels<ConstraintsPanel>(Document);
			}
		}

		/// <summary>
		/// Asking for the state that is already current does nothing. TryDeleteItem uses this to
		/// detach all handlers for the length of one delete.
		/// </summary>
		void EnableEventListeners(bool enable)
		{

			if (enable && !enabled)
			{
				ConstraintsEventWatcher.OnConstraintAdded += ConstraintsEventWatcher_OnConstraintAdded;
				ConstraintsEventWatcher.OnConstraintRemoved += ConstraintsEventWatcher_OnConstraintRemoved;
				ConstraintsEventWatcher.OnConstraintChanged += ConstraintsEventWatcher_OnConstraintChanged;
				ConstraintsEventWatcher.OnConstraintsChanged += ConstraintsEventWatcher_OnConstraintsChanged;
				ConstraintsEventWatcher.OnConstraintsAdded += ConstraintsEventWatcher_OnConstraintsAdded;
				ConstraintsEventWatcher.OnConstraintsRemoved += ConstraintsEventWatcher_OnConstraintsRemoved;

				ConstraintsEventWatcher.OnConstraintWidgetAdded += ConstraintsEventWatcher_OnConstraintWidgetAdded;
				ConstraintsEventWatcher.OnConstraintWidgetRemoved += ConstraintsEventWatcher_OnConstraintWidgetRemoved;

				RhinoDoc.SelectObjects += RhinoDoc_SelectObjects;
				RhinoDoc.DeselectObjects += RhinoDoc_DeselectObjects;
				RhinoDoc.DeselectAllObjects += RhinoDoc_DeselectAllObjects;

				RhinoApp.AppSettingsChanged += RhinoApp_AppSettingsChanged;
				enabled = true;
			}
			else if (!enable && enabled)
			{
				ConstraintsEventWatcher.OnConstraintAdded -= ConstraintsEventWatcher_OnConstraintAdded;
				ConstraintsEventWatcher.OnConstraintRemoved -= ConstraintsEventWatcher_OnConstraintRemoved;
				ConstraintsEventWatcher.OnConstraintChanged -= ConstraintsEventWatcher_OnConstraintChanged;
				ConstraintsEventWatcher.OnConstraintsChanged -= ConstraintsEventWatcher_OnConstraintsChanged;
				ConstraintsEventWatcher.OnConstraintsAdded -= ConstraintsEventWatcher_OnConstraintsAdded;
				ConstraintsEventWatcher.OnConstraintsRemoved -= ConstraintsEventWatcher_OnConstraintsRemoved;
				ConstraintsEventWatcher.OnConstraintWidgetAdded -= ConstraintsEventWatcher_OnConstraintWidgetAdded;
				ConstraintsEventWatcher.OnConstraintWidgetRemoved -= ConstraintsEventWatcher_OnConstraintWidgetRemoved;

				RhinoDoc.SelectObjects -= RhinoDoc_SelectObjects;
				RhinoDoc.DeselectObjects -= RhinoDoc_DeselectObjects;
				RhinoDoc.DeselectAllObjects -= RhinoDoc_DeselectAllObjects;

				RhinoApp.AppSettingsChanged -= RhinoApp_AppSettingsChanged;

				enabled = false;
			}


		}

		/// <summary>
		/// Button rows are redrawn from each panel's own current selection.
		/// </summary>
		private void RhinoApp_AppSettingsChanged(object sender, EventArgs e)
		{
			foreach (ConstraintsPanel panel in DocumentPanels)
			{
				panel.RefreshButtonRow(panel.SelectedItems);

			}
		}

		void InvalidateAllPanels()
		{
			foreach (ConstraintsPanel panel in DocumentPanels)
				panel.Invalidate();
		}

		public void RefreshAllPanelsDataStore()
		{
			foreach (ConstraintsPanel panel in DocumentPanels)
				panel.RefreshDataStore(ConstraintsCollection);
		}

		/// <summary>
		/// Every panel on this document gets the same selected item; an id that is not in the tree
		/// changes nothing.
		/// </summary>
		public void SelectItem(Guid id)
		{
			ConstraintsManagerItemBase item = ItemForId(id);
			if (item != null)
			{
				foreach (ConstraintsPanel panel in DocumentPanels)
				{
					panel.SelectedItem = item;
				}
			}
		}

		/// <summary>
		/// A breadth-first search over a copy of the root collection. Each visited node appends its
		/// children to the list being walked, so the loop reaches every depth without recursion and
		/// leaves the real collection untouched. Only nodes derived from ConstraintsManagerItemBase
		/// are matched or expanded. The first match in level order is returned, or null if there is
		/// none.
		/// </summary>
		ConstraintsManagerItemBase ItemForId(Guid id)
		{
			List<ITreeGridItem> items = new List<ITreeGridItem>(ConstraintsCollection);
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i] is ConstraintsManagerItemBase item)
				{
					if (item.Id == id)
						return item;
					items.AddRange(item.Children);
				}
			}
			return null;
		}

		/// <summary>
		/// The selection events are static and fire for every open document, so the runtime serial
		/// number keeps other documents' changes out of this tree.
		/// </summary>
		void RhinoDoc_DeselectAllObjects(object sender, Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs e)
		{
			if (e.Document != null && e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				UpdateSelection(e.Document);
			}
		}

		void RhinoDoc_DeselectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				UpdateSelection(e.Document);
			}
		}

		void RhinoDoc_SelectObjects(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				UpdateSelection(e.Document);
			}
		}

		void UpdateSelection(RhinoDoc doc)
		{
			//refresh panels for previously selected constraints 
			//such that they no longer appear as selected.
			//also refresh new selected constraints

			//reload the previously selected constraints in the
			//treegrid then clear ConstraintsForSelection in preparation
			//for the new selection

			HashSet<Guid> toBeRefreshed = new HashSet<Guid>();
			// The previous selection is copied before the set is cleared, so those nodes can still
			// be reloaded and lose their selected look.
			foreach (var id in ConstraintsForSelection)
				toBeRefreshed.Add(id);
			ConstraintsForSelection.Clear();

			// Constraints tied to any selected object are added to ConstraintsForSelection, so
			// both old and new selections end up in toBeRefreshed.
			HashSet<Guid> selectedObjectIds = new HashSet<Guid>(IdsForSelection(doc).Select(sel => sel.ObjectId));
			// A constraint counts as selected when any object it refers to is selected, whether
			// the whole object or only a sub-object. Example: old set {A, B}, new matches {B, C};
			// toBeRefreshed becomes {A, B, C}.
			foreach (SketchPlaneObject spo in SketchPlaneObject.FindAllSketchPlaneObjects(doc))
			{
				foreach (Constraint c in spo.SketchConstraints)
				{
					if (c.AssociatedIdentifiers.Any(ci => selectedObjectIds.Contains(ci.ObjectId)))
						ConstraintsForSelection.Add(c.Id);
				}
			}
			foreach (var id in ConstraintsForSelection)
				toBeRefreshed.Add(id);

			//this is pretty inefficient - loops all
			//selected constraints and each searches the tree
			foreach (ConstraintsPanel panel in DocumentPanels)
			{
				// Every id is looked up again for each panel, so the cost is panels times ids
				// times tree size. Ids with no node are skipped.
				foreach (var id in toBeRefreshed)
				{
					var item = ItemForId(id);
					if (item != null)
						panel.ReloadItem(item);
				}
			}
			InvalidateAllPanels();
		}

		/// <summary>
		/// IsSelected(true) also checks sub-objects. An entirely selected object gives one
		/// identifier with ComponentIndex.Unset, and a partly selected one gives one identifier per
		/// selected component. Any other value adds nothing.
		/// </summary>
		ConstraintObjectIdentifier[] IdsForSelection(RhinoDoc doc)
		{
			List<ConstraintObjectIdentifier> ids = new List<ConstraintObjectIdentifier>();
			foreach (RhinoObject obj in doc.Objects)
			{
				Guid id = obj.Id;
				int selType = obj.IsSelected(true);
				if (selType == 2) //full object
				{
					ids.Add(new ConstraintObjectIdentifier(id, ComponentIndex.Unset));
				}
				else if (selType == 3) //sub object
				{
					foreach (ComponentIndex ci in obj.GetSelectedSubObjects())
					{
						ids.Add(new ConstraintObjectIdentifier(id, ci));
					}
				}
			}
			return ids.ToArray();
		}

		/// <summary>
		/// Adding or removing a widget only affects the detail panel of that constraint, and only
		/// if it is currently shown.
		/// </summary>
		private void ConstraintsEventWatcher_OnConstraintWidgetAdded(object sender, ConstraintWidgetEventArgs e)
		{
			if (e.Doc.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				RefreshConstraintPanelIfSelected(e.ConstraintId);
			}
		}

		private void ConstraintsEventWatcher_OnConstraintWidgetRemoved(object sender, ConstraintWidgetEventArgs e)
		{
			if (e.Doc.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				RefreshConstraintPanelIfSelected(e.ConstraintId);
			}
		}

		/// <summary>
		/// The objects folder is reconciled first, then panels are repainted and any open detail
		/// panel for the sketch is refreshed.
		/// </summary>
		private void ConstraintsEventWatcher_OnConstraintsChanged(object sender, ConstraintsChangedArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				ValidateObjectsList(e.NewConstraints);
				InvalidateAllPanels();
				RefreshConstraintPanelIfSelected(e.NewConstraints.Id);
			}
		}

		/// <summary>
		/// The new constraint is placed under the Dimensions or the Constraints folder of its
		/// sketch. Nothing happens if the sketch node or any of its three folders is missing.
		/// </summary>
		private void ConstraintsEventWatcher_OnConstraintAdded(object sender, ConstraintAddRemEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				ConstraintsManagerItemBase parentSet = ItemForId(e.Constraints.Id);
				ConstraintsManagerObjectsItem objItem = null;
				ConstraintsManagerDimensionsItem dimsItem = null;
				ConstraintsManagerConstraintsItem conItem = null;
				if (parentSet != null && GetConstraintsItemAndDimensionItem(parentSet, out conItem, out dimsItem, out objItem))
				{
					
					if (e.Constraint.IsDimension)
					{
						AddConstraint(e.Constraint, dimsItem);
					}
					else
					{
						AddConstraint(e.Constraint, conItem);
					}

					ValidateObjectsList(e.Constraints);
				}
			}
		}

		/// <summary>
		/// Brings the Objects folder of one sketch in line with the sketch's additional objects and
		/// with every object its constraints refer to. Existing nodes are kept and relabelled,
		/// missing ones are created, and leftovers are removed. It returns early if the sketch node
		/// or its folders are not in the tree.
		/// </summary>
		void ValidateObjectsList(ConstraintsSDK.Constraints constraints)
		{
			ConstraintsManagerItemBase setItem = ItemForId(constraints.Id);
			if (setItem == null)
				return;
			ConstraintsManagerObjectsItem objItem = null;
			ConstraintsManagerDimensionsItem dimsItem = null;
			ConstraintsManagerConstraintsItem conItem = null;
			if (!GetConstraintsItemAndDimensionItem(setItem, out conItem, out dimsItem, out objItem))
				return;

			//first build a list of additional objects that we
			//already have in our tree. Additional objects in the constraints 
			//class that have no tree items will be added in the next loop

			Dictionary<Guid, ConstraintsManagerObjectItem> currentAdditionalItems = new Dictionary<Guid, ConstraintsManagerObjectItem>();
			foreach (ITreeGridItem child in objItem.Children)
			{
				if (child is ConstraintsManagerObjectItem item)
					currentAdditionalItems[item.Id] = item;
			}

			//now let's get a list of all the objects referred to by
			//the constraints class or that are in the AdditionalObjects list
			//bool values in the dictionary are: true if this is the "root" copy of
			//the object or false if it is just the sticky edge or slider.
			Dictionary<Guid, bool> goodIds = new Dictionary<Guid, bool>();
			// The constraint loop runs second, so an object that is both an additional object and
			// referenced by a constraint ends up false. Example: AdditionalObjects {P} and a
			// constraint on P and Q give {P:false, Q:false}.
			foreach (Guid goodId in constraints.AdditionalObjects)
				goodIds[goodId] = true;
			foreach (Constraint c in constraints)
			{
				foreach (ConstraintObjectIdentifier goodId in c.AssociatedIdentifiers)
					goodIds[goodId.ObjectId] = false;
			}

			//now compare our list to the actual constraints/object list
			foreach (KeyValuePair<Guid, bool> kv in goodIds)
			{
				Guid goodId = kv.Key;
				if (currentAdditionalItems.TryGetValue(goodId, out ConstraintsManagerObjectItem curAddItem))
				{
					//This object is already a child item so don't add it.
					// update whether the item is the root of a sticky edge
					// or slider or is any other item
					curAddItem.IsAdditionalObject = kv.Value;
					//remove it from the set
					currentAdditionalItems.Remove(goodId);
				}
				else
				{
					// Ids with no object in the document get no node, and any existing node for
					// them was already kept above.
					RhinoObject obj = Document.Objects.Find(goodId);
					if (obj != null)
					{
						ConstraintsManagerObjectItem newAddItem = new ConstraintsManagerObjectItem()
						{
							Id = goodId,
							DocSerial = constraints.DocSerialNumber,
							ConstraintsId = constraints.Id,
							Image = Utils.GetObjectIcon(obj, 16),
							IsAdditionalObject = kv.Value,
						};
						objItem.Children.Add(newAddItem);
					}
				}
			}

			//finally - loop through the current tree nodes for additional objects 
			//and remove any that are no longer in the constraints
			foreach (KeyValuePair<Guid, ConstraintsManagerObjectItem> item in currentAdditionalItems)
			{
				// Anything still left in this dictionary was not matched by any id the sketch
				// refers to.
				objItem.Children.Remove(item.Value);
			}

			//if we had to add or remove any items then probably
			//need to refresh the panels
			RefreshAllPanelsDataStore();
		}

		/// <summary>
		/// Scans only the direct children. If a type occurs more than once, the last one wins. It
		/// returns true only when all three folders were found, and the out values are null for any
		/// missing folder.
		/// </summary>
		bool GetConstraintsItemAndDimensionItem(ConstraintsManagerItemBase parent, out ConstraintsManagerConstraintsItem constraintsItem, out ConstraintsManagerDimensionsItem dimensionsItem, out ConstraintsManagerObjectsItem objectsItem)
		{
			constraintsItem = null;
			dimensionsItem = null;
			objectsItem = null;
			foreach (ITreeGridItem itreeGridItem in parent.Children)
			{
				if (itreeGridItem is ConstraintsManagerConstraintsItem cI)
				{
					constraintsItem = cI;
					continue;
				}
				if (itreeGridItem is ConstraintsManagerDimensionsItem dI)
				{
					dimensionsItem = dI;
					continue;
				}
				if (itreeGridItem is ConstraintsManagerObjectsItem oI)
					objectsItem = oI;
			}
			return constraintsItem != null && dimensionsItem != null && objectsItem != null;
		}

		/// <summary>
		/// The constraint node is removed whatever folder it is in, and then the Objects folder is
		/// rebuilt, since objects referenced only by that constraint must go.
		/// </summary>
		private void ConstraintsEventWatcher_OnConstraintRemoved(object sender, ConstraintAddRemEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{

				var item = ItemForId(e.Constraint.Id);
				RemoveItemFromCollection(item);
				ValidateObjectsList(e.Constraints);
				
			}
		}

		private void ConstraintsEventWatcher_OnConstraintChanged(object sender, ConstraintChangedEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				ValidateObjectsList(e.Constraints);
				InvalidateAllPanels();
				RefreshConstraintPanelIfSelected(e.NewConstraint.Id);
			}
		}

		/// <summary>
		/// Only detail panels whose ConstraintId matches are refreshed; the tree nodes themselves
		/// are not reloaded here.
		/// </summary>
		void RefreshConstraintPanelIfSelected(Guid selectedId)
		{
			foreach (ConstraintsPanel panel in DocumentPanels)
			{
				foreach(ConstraintPanel cPanel in panel.SelectedConstraintPanel)
				{
					if (cPanel.ConstraintId == selectedId)
						cPanel.RefreshPanel();
				}
			}
		}

		private void ConstraintsEventWatcher_OnConstraintsAdded(object sender, ConstraintsAddRemEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				AddConstraints(e.Constraints);
			}
		}

		/// <summary>
		/// Removing the set node takes its folders and all their children with it.
		/// </summary>
		private void ConstraintsEventWatcher_OnConstraintsRemoved(object sender, ConstraintsAddRemEventArgs e)
		{
			if (e.Document.RuntimeSerialNumber == Document.RuntimeSerialNumber)
			{
				ConstraintsManagerItemBase item = ItemForId(e.Constraints.Id);
				RemoveItemFromCollection(item);
			}
		}

		void BuildCollection()
		{
			Clear();
			foreach (SketchPlaneObject spo in SketchPlaneObject.FindAllSketchPlaneObjects(Document))
			{
				AddConstraints(spo.SketchConstraints);
			}
		}

		/// <summary>
		/// Builds one set node and its folders, then fills them. The set is added to
		/// ConstraintsCollection before ValidateObjectsList runs, because that method finds the set
		/// by id through ItemForId and would return early otherwise.
		/// </summary>
		public void AddConstraints(Constraints constraints)
		{
			Guid setId = constraints.Id;
			ConstraintsManagerSetItem managerSet = new ConstraintsManagerSetItem()
			{
				Id = setId,
				DocSerial = constraints.DocSerialNumber,
				Image = constraints.GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize).ToEto(),
			};
			managerSet.Expanded = true;
			ConstraintsCollection.Add(managerSet);

			// The folder ids come from the set id through Utils.GuidXor with a fixed constant for
			// each folder type, so ItemForId can reach each folder by an id tied to its sketch.
			ConstraintsManagerConstraintsItem categorySet = new ConstraintsManagerConstraintsItem()
			{
				Id = Utils.GuidXor(setId, 170),
				Expanded = true,
				DocSerial = constraints.DocSerialNumber
			};

			ConstraintsManagerDimensionsItem dimsCategorySet = new ConstraintsManagerDimensionsItem()
			{
				Id = Utils.GuidXor(setId, 60),
				Expanded = true,
				DocSerial = constraints.DocSerialNumber
			};

			ConstraintsManagerObjectsItem objsCategorySet = new ConstraintsManagerObjectsItem()
			{
				Id = Utils.GuidXor(setId, 85),
				Expanded = true,
				DocSerial = constraints.DocSerialNumber
			};
			// Child order decides the display order: Dimensions, then Constraints, then Objects.
			managerSet.Children.Add(dimsCategorySet);
			managerSet.Children.Add(categorySet);
			managerSet.Children.Add(objsCategorySet);
			foreach (Constraint constraint in constraints)
			{
				if (constraint.IsDimension)
				{
					AddConstraint(constraint, dimsCategorySet);
				}
				else
				{
					AddConstraint(constraint, categorySet);
				}
			}

			ValidateObjectsList(constraints);
			RefreshAllPanelsDataStore();
		}

		/// <summary>
		/// A null parent puts the node at the root of the tree. The panels are refreshed after
		/// every single add, so AddConstraints refreshes once per constraint.
		/// </summary>
		public void AddConstraint(Constraint constraint, ConstraintsManagerItemBase parent)
		{

			ConstraintsManagerConstraintItem item = new ConstraintsManagerConstraintItem()
			{
				Id = constraint.Id,
				TypeId = constraint.TypeId,
				DocSerial = constraint.DocSerialNumber,
				Image = constraint.GetIcon(ConstraintsManagerViewModelExtensions.ConstraintIconSize, false).ToEto(),
				SupportsWidget = constraint.SupportsWidget
			};
			if (parent != null)
				parent.Children.Add(item);
			else
				ConstraintsCollection.Add(item);

			RefreshAllPanelsDataStore();
		}

		public void Clear()
		{
			ConstraintsCollection.Clear();
		}

		/// <summary>
		/// All deletes share one undo record, so a single undo brings back the whole batch. Panels
		/// then rebuild their buttons and selection from what is left, and the views are redrawn.
		/// </summary>
		public void TryDeleteItems(IEnumerable<ConstraintsManagerItemBase> items)
		{
			using (new RhinoDocUndoRecord(Document, "Constraints panel deletion"))
			{
				foreach (ConstraintsManagerItemBase item in items)
				{
					TryDeleteItem(item);
				}
			}
			foreach (ConstraintsPanel panel in DocumentPanels)
			{
				panel.RefreshButtonRow(panel.SelectedItems);
				panel.RefreshSelection();
			}
			Document.Views.Redraw();
		}

		/// <summary>
		/// Returns false for null items or items that refuse deletion. The event handlers are
		/// detached while the document is changed, so watcher events raised by the change do not
		/// reach this view model. The tree is edited here directly, and only when DoDelete reports
		/// a change.
		/// </summary>
		public bool TryDeleteItem(ConstraintsManagerItemBase item)
		{
			if (item == null)
				return false;
			if (!item.CanDelete)
				return false;

			EnableEventListeners(false);
			if (DoDelete(item))
			{
				RemoveItemFromCollection(item);
				RefreshAllPanelsDataStore();
			}
			EnableEventListeners(true);
			return true;
		}

		/// <summary>
		/// A node with a TreeGridItem parent is removed from that parent's children; any other node
		/// is taken from the root collection.
		/// </summary>
		void RemoveItemFromCollection(ConstraintsManagerItemBase item)
		{
			if (item != null)
			{
				if (item.Parent is TreeGridItem parent)
					parent.Children.Remove(item);
				else
					ConstraintsCollection.Remove(item);

				RefreshAllPanelsDataStore();
			}
		}
		/// <summary>
		/// Deletes the document side of a node by its kind. A constraint is removed from its sketch
		/// and committed, a set deletes its sketch plane object, and an object node drops an
		/// additional object from its sketch. It returns true only when one of these changes
		/// happened; other node kinds return false.
		/// </summary>
		bool DoDelete(ConstraintsManagerItemBase item)
		{
			if (item is ConstraintsManagerConstraintItem consItem)
			{
				Guid constraintId = consItem.Id;
				SketchPlaneObject spo = SketchPlaneObject.FindSketchPlaneObjectForConstraint(Document, constraintId);
				if (spo != null)
				{
					SketchConstraints sc = spo.SketchConstraints;
					if (sc.Remove(constraintId))
					{
						spo.SetSketchConstraints(sc);
						using (new RhinoDocUndoRecord(Document, "Delete constraint"))
							spo.Commit(Document);
						return true;
					}
				}
			}
			else if (item is ConstraintsManagerSetItem setItem)
			{
				Guid setId = setItem.Id;
				SketchPlaneObject spo = SketchPlaneObject.FindSketchPlaneObjectForConstraints(Document, setId);
				if (spo != null)
				{
					using (new RhinoDocUndoRecord(Document, "Delete constraints sketch"))
					{ Document.Objects.Delete(spo.Id, false); }
					return true;
				}

			}
			else if (item is ConstraintsManagerObjectItem objItem)
			{
				SketchPlaneObject spo = SketchPlaneObject.FindSketchPlaneObjectForConstrainedObject(Document, objItem.Id);
				if (spo != null)
				{
					SketchConstraints sc = spo.SketchConstraints;
					if (sc.RemoveAdditionalObject(objItem.Id))
					{
						spo.SetSketchConstraints(sc);
						using (new RhinoDocUndoRecord(Document, "Remove additional object from constraints sketch"))
							spo.Commit(Document);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The tree is reordered only when TrySwapItemsInternal returns true. Siblings are swapped
		/// by their IndexInPanel positions, in the parent's children or in the root collection for
		/// top-level nodes. Panels are refreshed in every case.
		/// </summary>
		public bool TrySwapItems(ConstraintsManagerItemBase itemOne, ConstraintsManagerItemBase itemTwo)
		{
			bool rv = TrySwapItemsInternal(itemOne, itemTwo);

			if (rv)
			{
				if (itemOne.Parent is TreeGridItem parent)
					rv = Utils.Swap<ITreeGridItem>(parent.Children, itemOne.IndexInPanel, itemTwo.IndexInPanel);
				else
					rv = Utils.Swap<ITreeGridItem>(ConstraintsCollection, itemOne.IndexInPanel, itemTwo.IndexInPanel);
			}

			RefreshAllPanelsDataStore();

			return rv;
		}

		bool TrySwapItemsInternal(ConstraintsManagerItemBase itemOne, ConstraintsManagerItemBase itemTwo)
		{
			return false;
		}
	}
}
