/*
 * Represents one block instance reference as a row in an Eto tree grid, carrying the instance's
 * ids, its scale and link-style flags and its inner and outer transforms, and nesting child items
 * for the references found inside its block definition. RebuildNestedRefList fills the children
 * through the Editor obtained from the stored document serial number, which passes along combined
 * flags and the accumulated transform. Edit and EditLinked use those flags, together with the
 * parent item's flags, to decide between in-place editing, launching the linked file or refusing
 * with a message. WriteDocument and ReadDocument store the whole subtree recursively as nested 3dm
 * chunks, so a child's record sits inside its parent's record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.UI;
using BlockEdit.UI;

namespace BlockEdit
{
  /// <summary>
  /// Items compare equal when their display Text matches ignoring case, and they order by Rhino's
  /// logical string sort of Text, which is what SortChildrenLogical relies on.
  /// </summary>
  public class EditItem : TreeGridItem, IEquatable<EditItem>, IComparable<EditItem>
  {
    /// <summary>
    /// Chunk tags for serialization: the outer chunk holds one item, ItemsChunkType wraps its child
    /// list, each child sits in an ItemChunkType chunk, and EndOfItemsChunkType marks the end of
    /// the list.
    /// </summary>
    private const uint EditItemChunkType = 1073774592u;
    private const uint ItemsChunkType = 268435456u;
    private const uint ItemChunkType = 536870912u;
    private const uint EndOfItemsChunkType = uint.MaxValue;

    /// <summary>
    /// Two unnamed items are equal because both fall back to the same localized label; a null other
    /// yields false because Text is compared with null.
    /// </summary>
    public bool Equals(EditItem other) => Text.Equals(other?.Text, StringComparison.OrdinalIgnoreCase);

    public int CompareTo(EditItem other) => Rhino.UI.Localization.LogicalSort(Text, other?.Text);

    /// <summary>
    /// Used when a dialog item needs to be displayed but not added to a list, since the correct parent has not been yet established.
    /// </summary>
    /// <param name="documentSerialNumber">document serial number</param>
    public EditItem(uint documentSerialNumber)
    {
      // The serial number is set before Construct, so Document and Editor lookups work from the
      // start.
      DocumentSerialNumber = documentSerialNumber;
      Expanded = true;  // Set in the constructor because Eto.Forms.TreeGridItem.OnExpandedChanged does not work
      Construct();
    }

    private void Construct()
    {
      // A fresh random Id is assigned on every construction; ReadDocument overwrites it with the
      // stored Id.
      Id = Guid.NewGuid();
      ParentId = Guid.Empty;  // Parent arg
      InstanceDefinitionId = Guid.Empty;
      ReferenceParentId = Guid.Empty;
      DefinitionParentId = Guid.Empty;
      // The defaults assume a uniformly scaled, updatable, non-linked-and-embedded reference, so a
      // new item passes every check in Edit until these flags are set otherwise.
      ReferenceIsUniformScale = true;
      UpdateType = InstanceDefinitionUpdateType.Static;
      LinkStyleAllowsUpdating = true;
      LinkedAndEmbedded = false;
      ParentLinkedAndEmbedded = false;
      ReferenceParentIsUniformScale = true;
      ParentLinkStyleAllowsUpdating = true;
      // With both transforms at identity, DuplicateTransform is also identity until the editor
      // assigns real values.
      XForm = Transform.Identity;  // Instance inner transform.
      XFormParent = Transform.Identity;  // Instance outer transform.
    }

    public string Text
    {
      // Falls back to a localized label when InstanceDefinitionName is null, empty or whitespace.
      get => !string.IsNullOrWhiteSpace(InstanceDefinitionName) ? InstanceDefinitionName : Rhino.UI.Localization.LocalizeString("UnNamed block reference", this, 6);
      // Setting renames the block definition in the document; the cached name changes only after
      // Modify succeeds, so blank values, a closed document, a missing definition or a rejected
      // rename all leave Text unchanged.
      set
      {
        //  Check for invalid parameters.
        if (string.IsNullOrWhiteSpace(value))
          return;
        // Trimming before the comparison means " Door " is treated as "Door" and ignored if that
        // is already the name.
        value = value.Trim();
        //  Redundant check plus both types of Equals should have been done by now.
        if (value.Equals(InstanceDefinitionName, StringComparison.Ordinal))
          return;
        //  Find Block Definition in Rhino
        RhinoDoc doc = Document;
        if (doc == null)
          return;
        InstanceDefinition idef = doc.InstanceDefinitions.Find(InstanceDefinitionId, true);
        if (idef == null)
          return;
        //  Modify Block Definition
        if (!doc.InstanceDefinitions.Modify(idef, value, idef.Description, false))
          return;
        InstanceDefinitionName = value;
      }
    }

    public string Key => Id.ToString();

    public Image Image
    {
      get
      {
        // Maps the definition's update type to a 16x16 icon; Embedded and any unlisted type show
        // no icon.
        switch (UpdateType)
        {
          case InstanceDefinitionUpdateType.Static:
            return GetImageAsset(Rhino.Resources.ResourceIds.Svg_BlockManagerEmbeddedBlockSvg);
          case InstanceDefinitionUpdateType.LinkedAndEmbedded:
            return GetImageAsset(Rhino.Resources.ResourceIds.Svg_BlockManagerEmbeddedandLinkedBlockSvg);
          case InstanceDefinitionUpdateType.Linked:
            return GetImageAsset(Rhino.Resources.ResourceIds.Svg_BlockManagerLinkedBlockSvg);
          case InstanceDefinitionUpdateType.Embedded:
          default:
            return null;
        }
      }
    }

    private static Image GetImageAsset(string resourceId)
    {
      var size = new Size(16, 16);
      return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(resourceId, size);
    }

    /// <summary>
    /// Only the serial number is kept; Document resolves it on each access and yields null once
    /// that document no longer exists.
    /// </summary>
    public uint DocumentSerialNumber { get; private set; }

    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

    public Guid Id { get; protected set; }
    public Guid ParentId { get; set; }
    public string InstanceDefinitionName { get; set; }
    public Guid ReferenceId { get; set; }
    public bool ReferenceIsUniformScale { get; set; }
    public bool ReferenceParentIsUniformScale { get; set; }
    public InstanceDefinitionUpdateType UpdateType { get; set; }
    public bool LinkStyleAllowsUpdating { get; set; }
    public bool ParentLinkStyleAllowsUpdating { get; set; }
    public bool LinkedAndEmbedded { get; set; }
    public bool ParentLinkedAndEmbedded { get; set; }
    public Guid InstanceDefinitionId { get; set; }
    public Guid ReferenceParentId { get; set; }
    public Guid DefinitionParentId { get; set; }
    public Transform XForm { get; set; }
    public Transform XFormParent { get; set; }
    /// <summary>
    /// With Rhino's matrix product, a point is transformed by XForm first and then by XFormParent.
    /// </summary>
    public Transform DuplicateTransform => XFormParent * XForm;

    /// <summary>
    /// Rebuilds the child order by clearing and re-adding, because the Children collection order is
    /// the display order; any child that is not an EditItem is dropped by OfType.
    /// </summary>
    private void SortChildrenLogical()
    {
      var items = Children.OfType<EditItem>().OrderBy(item => item).ToList();
      Children.Clear();
      foreach (var item in items)
      {
        Children.Add(item);
      }
    }

    /// <summary>
    /// Appends the definition's objects to the caller's list without clearing it, so several items
    /// can accumulate into one list; returns true only if at least one object was added.
    /// </summary>
    public bool GetInstanceDefinitionObjects(ref List<RhinoObject> outObjects)
    {
      var doc = Document;
      if (doc == null)
        return false;
      var idef = doc.InstanceDefinitions.Find(InstanceDefinitionId, true);
      if (idef == null)
        return false;
      int initialCount = outObjects.Count;
      var objs = idef.GetObjects();
      if(objs != null && objs.Length > 0)
        outObjects.AddRange(objs);
      return outObjects.Count > initialCount;
    }

    /// <summary>
    /// Depth-first search over descendants only, not this item itself; the first match in child
    /// order wins, and null means no descendant has that reference id.
    /// </summary>
    public EditItem FindRefItem(Guid id)
    {
      foreach (EditItem child in Children)
      {
        if (child.ReferenceId == id)
          return child;
        EditItem id2 = child.FindRefItem(id);
        if (id2 != null)
          return id2;
      }
      return null;
    }

    /// <summary>
    /// Children are cleared before any check, so on failure the item ends up childless; -1 means no
    /// document, -2 means the id is not a block instance, -3 means the instance has no definition,
    /// otherwise the child count.
    /// </summary>
    public int RebuildNestedRefList()
    {
      Children.Clear();
      //  Check for valid data.
      var doc = Document;
      if (doc == null)
        return -1;
      RhinoObject rhObj = doc.Objects.Find(ReferenceId);
      if (!(rhObj is InstanceObject instanceObj))
        return -2;
      InstanceDefinition idef = instanceObj.InstanceDefinition;
      if (idef == null)
        return -3;
      return RebuildNestedRefList(idef);
    }

    /// <summary>
    /// Returns 0 without touching Children when the definition or editor is missing; otherwise
    /// every nested InstanceObject in the definition is handed to the editor, which adds items to
    /// Children.
    /// </summary>
    public int RebuildNestedRefList(InstanceDefinition definition)
    {
      if (definition == null)
        return 0;
      var editor =  Editor.GetOrCreateEditor(DocumentSerialNumber);
      if (editor == null)
        return 0;      
      Children.Clear();
      foreach (RhinoObject childObj in definition.GetObjects())
      {
        if (childObj == null)
          continue;
        // Each nested reference receives this item's ids, scale and link flags combined with its
        // parent's (true only if both are), and the accumulated transform, so transforms compose
        // down the tree level by level.
        if (childObj is InstanceObject refObj)
          editor.ProcessInstanceObject(Id, ReferenceId, InstanceDefinitionId, ((ReferenceIsUniformScale && ReferenceParentIsUniformScale)),
                  (LinkStyleAllowsUpdating && ParentLinkStyleAllowsUpdating), ParentLinkedAndEmbedded, XFormParent * XForm, refObj, Children);
      }
      return Children.Count;
    }

    /// <summary>
    /// The parent is the collection root when ParentId is empty; otherwise it is looked up by id,
    /// and a missing parent aborts the edit.
    /// </summary>
    public bool Edit(ref bool needToEditLinkedBlock)
    {
      //  Check the given values.
      if (Document == null)
        return false;
      var editor = Editor.GetOrCreateEditor(DocumentSerialNumber);
      if (editor == null)
        return false;

      var parent = ParentId == Guid.Empty ? editor.Collection.RootItem : editor.Collection.ItemFromUuid(ParentId);
      if (parent == null)
        return false;

      //  Find out if reference object has a combination of type and scale that is favorable to editing.
      bool canEdit = true;
      string notEditable = string.Empty;
      if (!ReferenceIsUniformScale)
      {
        canEdit = false;
        notEditable = string.Format(Rhino.UI.Localization.LocalizeString("Unable to edit non-uniformly scaled block instance \"{0}\"", 7), InstanceDefinitionName);
      }
      if (!LinkStyleAllowsUpdating)
      {
        canEdit = false;
        notEditable = string.Format(Rhino.UI.Localization.LocalizeString("Unable to edit linked block instance \"{0}\"", 8), InstanceDefinitionName);
        // Only this item's own link style sets the flag; the method never resets it to false, so
        // it keeps whatever value the caller passed in.
        needToEditLinkedBlock = true;
      }
      if (!ReferenceParentIsUniformScale || !parent.ReferenceIsUniformScale || !parent.ReferenceParentIsUniformScale)
      {
        canEdit = false;
        notEditable = string.Format(Rhino.UI.Localization.LocalizeString("Unable to edit non-uniformly scaled block instance \"{0}\", the parent is not scaled uniformially", 9), InstanceDefinitionName);
      }
      if (!ParentLinkStyleAllowsUpdating || !parent.LinkStyleAllowsUpdating || !parent.ParentLinkStyleAllowsUpdating)
      {
        canEdit = false;
        notEditable = string.Format(Rhino.UI.Localization.LocalizeString("Unable to edit linked block instance \"{0}\", the parent is a linked block", 10), InstanceDefinitionName);
      }
      if (canEdit)
      {
        // When editing is allowed, temporary instance objects are created from the root down to
        // this item, and text fields are remapped before the remapper is disposed.
        notEditable = string.Format(Rhino.UI.Localization.LocalizeString("Block Editing part \"{0}\"", 11), InstanceDefinitionName);
        using (TextFieldRemapper trmap = new TextFieldRemapper(editor.Document))
        {
          editor.CreateTempInstanceObjects(editor.Collection.RootItem, this, trmap);
          trmap.Remap();
        }
      }
      // A message is set on every path by this point, either a refusal reason or the editing
      // notice.
      if (!string.IsNullOrEmpty(notEditable))
        RhinoApp.WriteLine(notEditable);
      if (!canEdit)
        return false;
      //  Create edit environment
      editor.PrepareModelForInPlaceEdit();
      // Clearing Modified after preparing the model means the edit session starts as unmodified.
      editor.Modified = false;
      return true;
    }

    /// <summary>
    /// Only applies to linked-and-embedded definitions; removing the source archive turns the
    /// definition into an embedded one, wrapped in a single undo record.
    /// </summary>
    public bool DestroySourceArchive()
    {
      var doc = Document;
      if (doc == null)
        return false;
      var rhObj = doc.Objects.Find(ReferenceId);
      if (!(rhObj is InstanceObject instanceObj))
        return false;
      var sidef = instanceObj.InstanceDefinition;
      if (sidef == null || sidef.UpdateType != InstanceDefinitionUpdateType.LinkedAndEmbedded)
        return false;
      uint undoRecordSerialNumber = doc.BeginUndoRecord(Rhino.UI.Localization.LocalizeString("BlockEdit - Convert linked and embedded block to embedded block", this, 13));
      var result = doc.InstanceDefinitions.DestroySourceArchive(sidef, false);
      if (result)
      {
        // Only this item and its direct children get their link flags updated; deeper descendants
        // keep their stored values.
        LinkedAndEmbedded = false;
        LinkStyleAllowsUpdating = true;
        foreach (EditItem child in Children)
          child.ParentLinkStyleAllowsUpdating = true;
      }
      // The undo record is ended only when BeginUndoRecord returned a nonzero serial number.
      if (undoRecordSerialNumber > 0U)
        doc.EndUndoRecord(undoRecordSerialNumber);
      return result;
    }

    public bool EditLinked(bool bPromptToUpdate, out bool editEmbeddedBlock)
    {
      editEmbeddedBlock = false;
      var doc = Document;
      // Returns false for items whose link style already allows updating, since those are edited
      // in place rather than through the linked file.
      if (doc == null || LinkStyleAllowsUpdating)
        return false;
      var refObj = doc.Objects.Find(ReferenceId) as InstanceObject;
      if (refObj == null)
        return false;
      var rdef = refObj.InstanceDefinition;
      bool result = false;
      if (Editor.SourceArchiveIsRhinoFile(refObj.InstanceDefinition))
      {
        // The default Yes means the linked file is launched unless the Yes/No prompt below is shown
        // and answered No. For linked-and-embedded definitions, the form's choice replaces that
        // prompt.
        ShowMessageResult r = ShowMessageResult.Yes;
        if(rdef != null && rdef.UpdateType == InstanceDefinitionUpdateType.LinkedAndEmbedded)
        {
          // Cancelling the form returns false; choosing the embedded copy returns true with
          // editEmbeddedBlock set and no external edit.
          if (EditLinkedAndEmbeddedForm.ShowForm(null, doc, rdef, out bool editLinkedFile) != Rhino.Commands.Result.Success)
            return false;
          editEmbeddedBlock = !editLinkedFile;
          if (editEmbeddedBlock)
            return true;
        }
        else if(bPromptToUpdate)
          r = Dialogs.ShowMessage(Rhino.UI.Localization.LocalizeString("Do you want to launch another copy of Rhino\nto edit the selected, linked block", 14), Rhino.UI.Localization.LocalizeString("Edit Linked Block", 15), ShowMessageButton.YesNo, ShowMessageIcon.Question);          
        if (r == ShowMessageResult.Yes)
        {
          //  Open another app to the linked 3dm file
          var editor = Editor.GetOrCreateEditor(DocumentSerialNumber);
          // After the linked file is edited, the definition is refreshed only when that file was
          // modified, and Modified is reset so the refresh itself is not treated as a pending
          // change.
          if (editor != null && editor.EditLinkedInstanceObject(rdef, false, out string linkedFileName))
          {
            if (rdef != null && editor.LastLinkedEditFileModified)
            {
              editor.RefreshLinkedBlock(rdef, linkedFileName, null);
              editor.Modified = false;
            }
            result = true;
          }
        }
      }
      else
      {
        // For source files that are not 3dm files, the method returns false and shows a message
        // only when prompting is requested.
        if (bPromptToUpdate)
          Editor.CantExternalEditNon3DmFilesMessage();
      }
      return result;
    }

    // Used for comparing "Definition" structures
    public bool NestedIRefsDifferent(EditItem other)
    {
      // Reports a difference when the child counts differ or when any child here has a ReferenceId
      // missing from the other's children; only direct children are compared, so [A, A] against
      // [A, B] reports no difference.
      bool needModify = Children.Count != other.Children.Count;
      for (int i = 0; !needModify && Children.Count == other.Children.Count && i < Children.Count; ++i)
      {
        int index = 0;
        while(index < other.Children.Count && ((EditItem)Children[i]).ReferenceId != ((EditItem)other.Children[index]).ReferenceId)
          ++index;
        needModify = index >= other.Children.Count;
      }
      return needModify;
    }

    // Used for copying "Definition" structures
    public bool ModifyNestedIRefsList(EditItem modify)
    {
      // Copying only happens between items with the same Id; the children are moved rather than
      // copied, leaving modify with none.
      if (Id != modify.Id)
        return false;
      Children.Clear();
      EditItem[] colIRefs = modify.Children.OfType<EditItem>().ToArray();
      modify.Children.Clear();
      foreach (EditItem iref in colIRefs)
        Children.Add(iref);
      if(BlockEditPlugIn.Instance.SortBlockList)
        SortChildrenLogical();
      return true;
    }

    internal void DebugDump()
    {
      // Prints definition names recursively, adding one tab per nesting level.
      DebugDumpHelper("");
    }

    private void DebugDumpHelper(string tabs)
    {
      RhinoApp.WriteLine($"{tabs}Definition name: {InstanceDefinitionName}");
      var treeList = Children.OfType<EditItem>();
      foreach (var child in treeList)
        child.DebugDumpHelper($"{tabs}\t");
    }

    // Chunk Version 1 writes out the following values:
    //  string        - InstanceDefinitionName
    //  Guid          - Id
    //  Guid          - ParentId
    //  Guid          - ReferenceId
    //  bool          - ReferenceIsUniformScale
    //  bool          - ReferenceParentIsUniformScale
    //  Guid          - InstanceDefinitionId
    //  Guid          - ReferenceParentId
    //  Guid          - DefinitionParentId
    //  Transform     - XForm
    //  Transform     - XFormParent
    //
    // Chunk Version 1
    //  bool - LinkStyleAllowsUpdating
    //  bool - ParentLinkStyleAllowsUpdating
    //
    // Chunk Version 2
    //  bool - LinkedAndEmbedded
    //  bool - ParentLinkedAndEmbedded

    public bool WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions fileWriteOptions)
    {
      // The outer chunk is written as version 1.1; once it begins, it is always ended, even after
      // a failure, and each failure skips every later section.
      bool rc = archive.BeginWrite3dmChunk(EditItemChunkType, 1, 1);
      if (!rc)
        return false;
      try
      {
        // Chunk Version 1
        archive.WriteString(InstanceDefinitionName);
        archive.WriteGuid(Id);
        archive.WriteGuid(ParentId);
        archive.WriteGuid(ReferenceId);
        archive.WriteBool(ReferenceIsUniformScale);
        archive.WriteBool(ReferenceParentIsUniformScale);
        archive.WriteGuid(InstanceDefinitionId);
        archive.WriteGuid(ReferenceParentId);
        archive.WriteGuid(DefinitionParentId);
        archive.WriteTransform(XForm);
        archive.WriteTransform(XFormParent);
        if (archive.WriteErrorOccured)
          rc = false;
      }
      catch (Exception)
      {
        rc = false;
      }

      if (rc)
      {
        rc = archive.BeginWrite3dmChunk(ItemsChunkType, 1, 0);
        if (rc)
        { 
          // Each child is wrapped in its own ItemChunkType chunk that contains the child's full
          // recursive record, and the loop stops at the first child that fails.
          foreach (EditItem child in Children)
          {
            rc = archive.BeginWrite3dmChunk(ItemChunkType, (long)1);
            if (!rc)
              break;
            rc = child.WriteDocument(doc, archive, fileWriteOptions);
            if (!archive.EndWrite3dmChunk())
              rc = false;
            if (!rc)
              break;
          }
          
          // The terminator chunk stores the child count as its value, and the reader's loop stops
          // when it reaches it.
          if (archive.BeginWrite3dmChunk(EndOfItemsChunkType, (long)Children.Count) && !archive.EndWrite3dmChunk())
            rc = false;
          
          if (!archive.EndWrite3dmChunk())
            rc = false;
        }       
      }

      if (rc)
      {
        try
        {
          // Chunk Version 1
          archive.WriteBool(LinkStyleAllowsUpdating);
          archive.WriteBool(ParentLinkStyleAllowsUpdating);
          if (archive.WriteErrorOccured)
            rc = false;
        }
        catch (Exception)
        {
          rc = false;
        }
      }

      if (rc)
      {
        try
        {
          // Chunk Version 2
          archive.WriteBool(LinkedAndEmbedded);
          archive.WriteBool(ParentLinkedAndEmbedded);
          if (archive.WriteErrorOccured)
            rc = false;
        }
        catch (Exception)
        {
          rc = false;
        }
      }
      if (!archive.EndWrite3dmChunk())
        rc = false;
      return rc;
    }

    public bool ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions fileReadOptions)
    {
      bool rc;
      // Only major version 1 is read field by field; the final EndRead3dmChunk(true) skips any
      // content that was not read.
      rc = archive.BeginRead3dmChunk(EditItemChunkType, out int majorVersion, out int minorVersion);
      if (!rc)
        return false;
      if (majorVersion == 1 && minorVersion >= 0)
      {
        try
        {
          // Chunk Version 1
          InstanceDefinitionName = archive.ReadString();
          Id = archive.ReadGuid();
          ParentId = archive.ReadGuid();
          ReferenceId = archive.ReadGuid();
          ReferenceIsUniformScale = archive.ReadBool();
          ReferenceParentIsUniformScale = archive.ReadBool();
          InstanceDefinitionId = archive.ReadGuid();
          ReferenceParentId = archive.ReadGuid();
          DefinitionParentId = archive.ReadGuid();
          XForm = archive.ReadTransform();
          XFormParent = archive.ReadTransform();
          if (archive.ReadErrorOccured)
            rc = false;
        }
        catch (Exception)
        {
          rc = false;
        }

        if (rc)
        {
          rc = archive.BeginRead3dmChunk(ItemsChunkType, out int _, out int _);
          if (rc)
          {            
            bool bNotDone = true;
            while (rc && bNotDone)
            {
              // Ending each sub-chunk with true skips its unread bytes, so chunk types not handled
              // in the switch are passed over.
              rc = archive.BeginRead3dmChunk(out uint chunkType, out long _);
              if (!rc)
                continue;
              switch (chunkType)
              {
                case 32767:
                  return true;
                case ItemChunkType:
                  {
                    // A child takes this item's document serial number; its random Id is replaced
                    // by the stored one, and it is added even if its read fails, which ends the
                    // loop.
                    EditItem child = new EditItem(DocumentSerialNumber);
                    rc = child.ReadDocument(doc, archive, fileReadOptions);
                    Children.Add(child);
                  }
                  break;
                case EndOfItemsChunkType:
                  bNotDone = false;
                  break;
              }
              if (!archive.EndRead3dmChunk(true))
                rc = false;
            }
            // Sorting after the whole list is read keeps the displayed order independent of the
            // stored order when the plug-in setting is on.
            if (BlockEditPlugIn.Instance.SortBlockList)
              SortChildrenLogical();

            if (!archive.EndRead3dmChunk(true))
              rc = false;
          }
        }
        // Files with minor version 0 lack these flags, so the defaults from Construct stay in
        // place.
        if (rc && minorVersion >= 1)
        {
          try
          {
            // Chunk Version 1
            LinkStyleAllowsUpdating = archive.ReadBool();
            ParentLinkStyleAllowsUpdating = archive.ReadBool();
            if (archive.ReadErrorOccured)
              rc = false;
          }
          catch (Exception)
          {
            rc = false;
          }
        }

        if (rc && minorVersion >= 1)
        {
          try
          {
            // Chunk Version 2
            LinkedAndEmbedded = archive.ReadBool();
            ParentLinkedAndEmbedded = archive.ReadBool();
            if (archive.ReadErrorOccured)
              rc = false;
          }
          catch (Exception)
          {
            rc = false;
          }
        }
      }

      if (!archive.EndRead3dmChunk(true))
        rc = false;
      return rc;
    }
  }
}
