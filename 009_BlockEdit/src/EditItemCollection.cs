/*
 * Keeps the tree of edit items for one Rhino document, together with the in-place edit state:
 * which item is being edited, the insertion point and two serial counters. The document is held
 * only by its runtime serial number. Element 0 is treated as the root and is created on demand,
 * and lookups search depth-first from it by item id or by reference id. SetEditItem moves in-place
 * editing to another item: it applies or cancels pending changes through the document's editor,
 * resolves the target through a chain of fallbacks and remaps, then starts editing it.
 * WriteDocument and ReadDocument store this state in a versioned 3dm chunk, and reading fills a
 * separate collection that is handed to the editor only in specific cases.
 */
using System;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace BlockEdit
{
  class EditItemCollection : TreeGridItemCollection
  {
    /// <summary>
    /// Only the serial number is stored; the document is looked up again on each access to
    /// Document.
    /// </summary>
    public EditItemCollection(uint documentSerialNumber)
    {
      DocumentSerialNumber = documentSerialNumber;
    }

    public uint DocumentSerialNumber { get; private set; }

    /// <summary>
    /// Resolved on every call, so callers such as SetEditItem test the result for null before using
    /// it.
    /// </summary>
    public RhinoDoc Document { get => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber); }

    public EditItem RootItem
    {
      get
      {
        // This getter has a side effect: reading RootItem on an empty collection adds a new root,
        // so the tree always has a root once any lookup runs.
        if (Count == 0)
        {
          EditItem root = new EditItem(DocumentSerialNumber);
          Add(root);
        }
        if (this[0] is EditItem editItem)
          return editItem;
        return null;
      }
    }

    /// <summary>
    /// Clears the edit state and counters but leaves the items in the collection.
    /// </summary>
    public void Reset()
    {
      InsertionPoint = Point3d.Origin;
      ModelPreparedForEdit = false;
      NextRuntimeObjectSerialNumber = 0;
      m_undo_record_serial_number = 0;
      m_uuid_edit_ref_item = Guid.Empty;
      m_uuid_ref_item = Guid.Empty;
    }

    /// <summary>
    /// Adds the source's item objects themselves rather than copies, and keeps this collection's
    /// own DocumentSerialNumber.
    /// </summary>
    public void CopyFrom(EditItemCollection source)
    {
      Clear();
      foreach (var item in source)
        Add(item);
      InsertionPoint = source.InsertionPoint;
      ModelPreparedForEdit = source.ModelPreparedForEdit;
      NextRuntimeObjectSerialNumber = source.NextRuntimeObjectSerialNumber;
      m_undo_record_serial_number = source.m_undo_record_serial_number;
      m_uuid_edit_ref_item = source.m_uuid_edit_ref_item;
      m_uuid_ref_item = source.m_uuid_ref_item;
    }

    /// <summary>
    /// UUID of the top level CBlockEditHack, nil if no CBlockEditHack is attached to the object
    /// </summary>
    public Guid TopLevelItem => m_uuid_ref_item;

    /// <summary>
    /// Alias for <see cref="TopLevelItem"/>
    /// </summary>
    public Guid ItemId => m_uuid_ref_item;

    /// <summary>
    /// UUID of the CBlockEditHack for the thing that is presently in-place edited
    /// </summary>
    public Guid EditItemId => m_uuid_edit_ref_item;

    /// <summary>
    /// CBlockEditHack that is presently in-place edited
    /// Could be a child of <see cref="TopLevelItem"/>
    /// </summary>
    public EditItem EditItem
    {
      get
      {
        if (m_uuid_edit_ref_item == Guid.Empty)
          return null;
        return ItemFromUuid(m_uuid_edit_ref_item);
      }
    }

    /// <summary>
    /// Public counter, saved and restored by WriteDocument and ReadDocument.
    /// </summary>
    public uint NextRuntimeObjectSerialNumber;

    public Point3d InsertionPoint { get; set; }

    public bool ModelPreparedForEdit
    {
      get;
      set;
    }

    /// <summary>
    /// An empty id returns before RootItem is read, so such a lookup never creates a root.
    /// </summary>
    public EditItem ItemFromUuid(Guid id)
    {
      if (id == Guid.Empty)
        return null;
      return ItemFromUuid(id, RootItem);
    }

    /// <summary>
    /// Pre-order depth-first search; because Select is lazy, FirstOrDefault stops at the first
    /// subtree that returns a match, and children that are not EditItem are skipped.
    /// </summary>
    public EditItem ItemFromUuid(Guid id, EditItem item)
    {
      if (item.Id == id)
        return item;
      return item.Children.OfType<EditItem>().Select(child => ItemFromUuid(id, child)).FirstOrDefault(found => found != null);
    }

    /// <summary>
    /// Same search as ItemFromUuid, but it matches ReferenceId instead of Id.
    /// </summary>
    public EditItem ItemFromIRefUuid(Guid id)
    {
      if (id == Guid.Empty)
        return null;
      return ItemFromIRefUuid(id, RootItem);
    }

    private static EditItem ItemFromIRefUuid(Guid id, EditItem item)
    {
      if (item.ReferenceId == id)
        return item;
      return item.Children.OfType<EditItem>().Select(child => ItemFromIRefUuid(id, child)).FirstOrDefault(found => found != null);
    }

    /// <summary>
    /// true if we are inside SetEditItem()
    /// </summary>
    public bool InSetEditItem { get; private set; }

    /// <summary>
    /// Numbering starts at 1, so ChangedFromLinkedToEmbedded is 2, SelectedItemWasDeleted is 3 and
    /// Success is 4.
    /// </summary>
    public enum SetEditItemReturnCode
    {
      ChangedPrviousNestedListUpdated = 1,
      ChangedFromLinkedToEmbedded,
      SelectedItemWasDeleted,
      Success
    }

    public SetEditItemReturnCode SetEditItem(Guid uuid, bool queitly, bool startEdit, Control parent, out Guid selectedItem)
    {
      var item = ItemFromUuid(uuid);

      // Check early for no change in state
      selectedItem = m_uuid_edit_ref_item;
      // This early return happens before InSetEditItem is set, and selectedItem already holds the
      // current id.
      if (uuid == m_uuid_edit_ref_item || (item == null && m_uuid_edit_ref_item == Guid.Empty))
      {
        return SetEditItemReturnCode.Success;  // already good to go
      }

      // Re-entrancy guard.  

      InSetEditItem = true;

      // check current  state before leaving the current item
      var rc = SetEditItemReturnCode.Success;
      // Set whenever an apply, cancel or Edit call succeeds, and triggers a single redraw at the
      // end.
      var done_editing = false;

      var doc = Document;
      // The target's reference id is captured now so the item can still be found by reference id
      // after the editor calls below.
      var old_ref_id = (item != null) ? item.ReferenceId : Guid.Empty;
      var current_item = ItemFromUuid(m_uuid_edit_ref_item);
      var current_ref_id = (current_item != null) ? current_item.ReferenceId : Guid.Empty;

      var editor = Editor.GetOrCreateEditor(DocumentSerialNumber);

      if (editor != null)
      {
        // Changes count as pending if the editor reports a modification or the insertion point is
        // no longer at the origin; otherwise the current edit is simply cancelled.
        if (editor.Modified || InsertionPoint != Point3d.Origin)
        {
          // Changes are applied only when both the reference and its parent have uniform scale; in
          // every other case they are cancelled.
          if (current_item != null && current_item.ReferenceIsUniformScale && current_item.ReferenceParentIsUniformScale)
          {
            // Changes happened to a 1 object block.  To preserve the in-place edit
            // apply the identity to definition geometry and make a new reference
            // geometry.
            var result = editor.ApplyInPlaceEditItemChanges(false);
            if (result == Result.Success)
            {
              done_editing = true;
              if (doc != null)
              {
                doc.Views.Redraw();
                if (doc.Objects.Find(current_item.ReferenceId) is InstanceObject new_iref && new_iref.InstanceDefinition != null)
                {
                  var new_rebuilt = current_item;
                  new_rebuilt.RebuildNestedRefList(new_iref.InstanceDefinition);
                  var changed = current_item.NestedIRefsDifferent(new_rebuilt);
                  if (changed)
                  {
                    current_item.ModifyNestedIRefsList(new_rebuilt);
                    rc = SetEditItemReturnCode.ChangedPrviousNestedListUpdated;
                  }
                }
              }
            }
          }
          else
          {
            if (editor.CancelInPlaceEditItem(true, false, queitly) == Result.Success)
              done_editing = true;
          }
        }
        else
        {
          if (editor.CancelInPlaceEditItem(true, false, queitly) == Result.Success)
            done_editing = true;
        }
      }

      var orig_uuid_in_place = m_uuid_edit_ref_item;

      // The target is looked up again after the editor calls, falling back to its earlier
      // reference id.
      var new_item = ItemFromUuid(uuid) ?? ItemFromIRefUuid(old_ref_id);

      // Fallback order: remap of the target's old reference id, remap of the requested id, the
      // previously edited item by id or by reference id, then remap of the previous reference id;
      // the first and last remaps are matched as reference ids, the second as an item id.
      if (new_item == null && uuid != Guid.Empty)
      {
        // Failed to find the thing that was present in in-place editing last time.
        var remap = editor?.GetTopRemap(old_ref_id, false);
        if (remap != null)
          new_item = ItemFromIRefUuid(remap.Remap);

        if (new_item == null)
        {
          remap = editor?.GetTopRemap(uuid, false);
          if (remap != null)
            new_item = ItemFromUuid(remap.Remap);

          if (new_item == null)
          {
            new_item = ItemFromUuid(orig_uuid_in_place) ?? ItemFromIRefUuid(current_ref_id);
            if (new_item == null && editor != null)
            {
              remap = editor.GetTopRemap(current_ref_id, false);
              if (remap != null)
                new_item = ItemFromIRefUuid(remap.Remap);
            }
          }
        }
      }

      // If nothing was found, the requested id is kept for now; for a non-empty id the next block
      // replaces it with the root's id.
      m_uuid_edit_ref_item = new_item?.Id ?? uuid;

      var has_changed_state = false;
      // The target could not be found at all, so editing falls back to the root and the caller is
      // told that the selection was deleted.
      if (new_item == null && uuid != Guid.Empty)
      {
        // Take us to document editing *without* a CBlockEditHack/InstanceRef item open
        m_uuid_edit_ref_item = RootItem.Id;
        if (startEdit && RootItem.Edit(ref has_changed_state))
          done_editing = true;
        rc = SetEditItemReturnCode.SelectedItemWasDeleted;
      }
      else
      {
        // Changing in-place editing blocks
        if (new_item != null && startEdit && new_item.Edit(ref has_changed_state))
          done_editing = true;

        // This flag can only be set by an Edit call on a non-null new_item, so new_item is safe to
        // use here.
        if (has_changed_state)
        {
          if (new_item.EditLinked(true, out bool editEmbeddedBlock) && editEmbeddedBlock)
          {
            // Changed from linked to embedded?
            if (item != null && item.DestroySourceArchive())
              rc = SetEditItemReturnCode.ChangedFromLinkedToEmbedded;
          }
        }
      }

      if (done_editing)
      {
        doc?.Views?.Redraw();
      }

      // Reports the id that is actually being edited, which can differ from the requested uuid.
      selectedItem = m_uuid_edit_ref_item;
      InSetEditItem = false;
      return rc;
    }

    /// <summary>
    /// Make sure the top level Rhino CBlockEditHack is attached to the top level Rhino instance
    /// </summary>
    public void TagTopLevelInstanceRef(InstanceObject topLevelObject)
    {
      // A null object is ignored without error.
      if (topLevelObject == null)
        return;
      // Existing user data is updated in place; otherwise new data is attached that points to the
      // object's own id.
      var ud = BlockEditUserData.Get(topLevelObject);
      if (ud != null)
      {
        ud.SelectedInstance = true;
        ud.CurrentMode = ObjectMode.Hidden;
        ud.TempObject = false;
      }
      else
      {
        BlockEditUserData.Attach(topLevelObject, true, false, ObjectMode.Hidden, false, topLevelObject.Id, Guid.Empty);
      }
    }

    uint m_undo_record_serial_number;
    Guid m_uuid_ref_item;
    Guid m_uuid_edit_ref_item;

    /// <summary>
    /// The writer emits chunk version 1.0, and the reader accepts any minor version under major
    /// version 1.
    /// </summary>
    const uint EDITABLE_BLOCKS_CHUNK_TYPECODE = 0x40008000;

    /// <summary>
    /// Write edit block user data to a file.
    /// </summary>
    public bool WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions fileWriteOptions)
    {
      bool rc = archive.BeginWrite3dmChunk(EDITABLE_BLOCKS_CHUNK_TYPECODE, 1, 0);
      if (!rc) return false;

      try
      {
        // write out in-place edit state
        // This stuff is "document" level data and doesn't need to be attached
        // to object user data.
        var editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
        // Field order must match ReadDocument exactly: running flag, prepared flag, edit item id,
        // insertion point, undo serial, next serial, root id, then the root item's own data.
        archive.WriteBool(editor != null && editor.InPlaceEditIsRunning);
        archive.WriteBool(ModelPreparedForEdit);
        archive.WriteGuid(m_uuid_edit_ref_item);
        archive.WritePoint3d(InsertionPoint);
        archive.WriteUInt(m_undo_record_serial_number);
        archive.WriteUInt(NextRuntimeObjectSerialNumber);
        // The root's id fills the slot that ReadDocument reads back into m_uuid_ref_item.
        archive.WriteGuid(RootItem.Id);
        rc = !archive.WriteErrorOccured;
        if (rc)
          rc = RootItem.WriteDocument(doc, archive, fileWriteOptions);
      }
      catch (Exception)
      {
        // write error occured...
        rc = false;
      }

      // The chunk is always ended, even after an exception, so the archive stays balanced.
      if (!archive.EndWrite3dmChunk())
        rc = false;

      return rc;
    }

    public bool ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions fileReadOptions)
    {
      int major_version = 0, minor_version = 0;
      bool rc = archive.BeginRead3dmChunk(EDITABLE_BLOCKS_CHUNK_TYPECODE, out major_version, out minor_version);
      if (!rc) return false;

      // For any other major version the body is skipped and the chunk is just ended.
      if ((1 == major_version) && (0 <= minor_version))
      {
        try
        {
          // Data is read into a fresh collection, so this instance is never changed by reading.
          var new_collection = new EditItemCollection(doc.RuntimeSerialNumber);
          var bInPlaceEditRunning = archive.ReadBool();
          new_collection.ModelPreparedForEdit = archive.ReadBool();
          new_collection.m_uuid_edit_ref_item = archive.ReadGuid();
          new_collection.InsertionPoint = archive.ReadPoint3d();
          new_collection.m_undo_record_serial_number = archive.ReadUInt();
          new_collection.NextRuntimeObjectSerialNumber = archive.ReadUInt();
          new_collection.m_uuid_ref_item = archive.ReadGuid();

          rc = !archive.ReadErrorOccured;
          if (rc)
            rc = new_collection.RootItem.ReadDocument(doc, archive, fileReadOptions);
          // GetEditor is called before GetOrCreateEditor, so linkedEditor shows whether an editor
          // already existed; if none did and the file is not being opened, the editor created here
          // is removed.
          var linkedEditor = Editor.GetEditor(doc);
          var editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
          // The read collection is handed to the editor only when the read succeeded, the file is
          // being opened, and in-place editing was running when it was saved.
          if (rc && fileReadOptions.OpenMode && bInPlaceEditRunning)
          {
            editor.ReadCollection = new_collection;
          }

          if (!fileReadOptions.OpenMode && linkedEditor == null)
            Editor.RemoveEditor(doc.RuntimeSerialNumber);
        }
        catch (Exception)
        {
          // read error
          rc = false;
        }
      }

      if (!archive.EndRead3dmChunk(true))
        rc = false;

      return rc;

    }
  }
}
