/*
 * Runs one block-editing session per Rhino document, kept in a static registry keyed by the
 * document's runtime serial number. BeginInPlaceEdit picks an instance, builds the root EditItem
 * and shows the form. PrepareModelForInPlaceEdit then tags model objects with BlockEditUserData
 * that records their earlier hidden or locked state, and isolates the objects outside the edit.
 * While the session runs, document and command event handlers mark the model as modified, drop
 * deleted nested instances from the tree and re-hide or re-lock isolated objects. UpdateBlock,
 * reached through a scripted command, moves the editable geometry back to block space and rewrites
 * the definition, while RestoreModelToPreviousState puts tagged objects back. Linked blocks are
 * edited outside the document by opening their source 3dm file, then relinking or refreshing the
 * definition.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using BlockEdit.Commands;
using BlockEdit.UI;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using Command = Rhino.Commands.Command;

namespace BlockEdit
{
  /// <summary>
  /// Holds the per-document edit state (the EditItem tree, isolation bookkeeping, undo serial
  /// numbers and the remap list) and the handlers that keep the model consistent while an in-place
  /// edit runs.
  /// </summary>
  class Editor
  {
    /// <summary>
    /// Each access takes a lock on the dictionary itself. Entries are created lazily by
    /// GetOrCreateEditor and dropped by RemoveEditor, so a document has at most one Editor at a
    /// time.
    /// </summary>
    private static readonly Dictionary<uint, Editor> g_editors = new Dictionary<uint, Editor>();
    public static Editor GetEditor(uint documentSerialNumber)
    {
      lock (g_editors)
      {
        // TryGetValue leaves e null when the document has no session, so callers receive null
        // instead of an exception.
        g_editors.TryGetValue(documentSerialNumber, out Editor e);
        return e;
      }
    }

    public static Editor GetEditor(RhinoDoc doc)
    {
      return doc == null ? null : GetEditor(doc.RuntimeSerialNumber);
    }

    public static Editor GetOrCreateEditor(uint documentSerialNumber)
    {
      // A serial number of zero is treated as "no document", and no editor is created for it.
      if (documentSerialNumber == 0)
        return null;
      lock (g_editors)
      {
        // The lookup and the insert happen under the same lock, so two callers asking for the same
        // document get the same instance.
        if (!g_editors.TryGetValue(documentSerialNumber, out Editor editor))
        {
          // Construction has side effects: it subscribes the instance event handlers and, the
          // first time, the static close-document hook.
          editor = new Editor(documentSerialNumber);
          g_editors[documentSerialNumber] = editor;
        }
        return editor;
      }
    }

    public static Editor GetOrCreateEditor(RhinoDoc doc)
    {
      return doc == null ? null : GetOrCreateEditor(doc.RuntimeSerialNumber);
    }

    public static bool RemoveEditor(uint documentSerialNumber)
    {
      // The lookup takes the lock on its own, and the removal below takes it again, so the Editor
      // is torn down outside the lock.
      Editor editor = GetEditor(documentSerialNumber);
      if (editor == null)
        return false;

      // Handlers are unhooked before the form is closed, so object changes made from here on are
      // not seen by this editor's handlers.
      editor.DisableEventWatchers();

      // The Editor and BlockEditForm classes do not know about each other. The form contains a reference to
      // the Editor (m_editor, set by the form's constructor). However, the Editor does not contain a reference
      // to the form and must be told to close. However, if the _editor to remove is null, don't bother because
      // it is also the case that the form was never created
      BlockEditForm.CloseForm(editor, true);
      // Drops the cached linked-block helper. LinkedBlockEditor creates a new one if this Editor
      // is used again.
      editor.m_linded_block_editor = null;

      lock (g_editors)
      {
        // Returns whether the entry was still present. It is false if another caller removed it
        // between the lookup and this point.
        return g_editors.Remove(documentSerialNumber);
      }
    }

    internal static bool RemoveEditor(RhinoDoc doc)
    {
      return doc != null && RemoveEditor(doc.RuntimeSerialNumber);
    }

    /// <summary>
    /// One delegate shared by every Editor. The first constructor hooks it to
    /// RhinoDoc.CloseDocument, so closing any document removes that document's editor.
    /// </summary>
    private static EventHandler<DocumentEventArgs> g_close_document;
    /// <summary>
    /// Called for every closing document. RemoveEditor returns false and does nothing when that
    /// document never had an editor.
    /// </summary>
    private static void OnStaticCloseDocument(object sender, DocumentEventArgs args)
    {
      if (args != null)
        RemoveEditor(args.DocumentSerialNumber);
    }

    /// <summary>
    /// Stops EnableEventWatchers from subscribing twice, because a second += would make every
    /// handler run twice per event. DisableEventWatcher reads it to decide whether to re-enable on
    /// dispose.
    /// </summary>
    private bool m_event_watchers_enabled;
    EditLinkedBlock m_linded_block_editor;
    /// <summary>
    /// Carries the outcome from ApplyInPlaceEditItemChangesCommand back to
    /// ApplyInPlaceEditItemChanges, because the work runs inside a command started by script and
    /// not as a direct call.
    /// </summary>
    Result m_apply_in_place_edit_item_changes_command_result = Result.Cancel;
    /// <summary>
    /// True only while ApplyInPlaceEditItemChanges runs its scripted command. UpdateBlock receives
    /// it so that it writes to the command line instead of showing dialogs.
    /// </summary>
    bool m_apply_quietly;

    /// <summary>
    /// Set when InPlaceEditHelper is constructed and cleared on failure, undo abort or reset.
    /// BeginInPlaceEdit returns at once while it is set, and it is exposed as InPlaceEditIsRunning.
    /// </summary>
    private bool m_in_place_edit;
    /// <summary>
    /// True only while BeginInPlaceEdit's helper is alive. IsCommandRunning uses it so that the
    /// single command running at that time does not count as blocking.
    /// </summary>
    private bool m_in_in_place_edit_run_command;

    /// <summary>
    /// Write times of the external file, taken before and after a linked edit. Both start at
    /// MinValue, so until they are set their difference is zero and LastLinkedEditFileModified is
    /// false.
    /// </summary>
    DateTime m_edit_linked_instance_object_last_write_time_start = DateTime.MinValue;
    DateTime m_edit_linked_instance_object_last_write_time_end = DateTime.MinValue;

    /// <summary>
    /// Pairs of original and copied instance-reference ids, recorded as temporary objects are
    /// created. GetTopRemap follows chains through this list.
    /// </summary>
    readonly List<RemapInstanceRef> m_remap_array = new List<RemapInstanceRef>();

    /// <summary>
    /// Edit state read in with a file. OnEndOpenDocument copies it into Collection to resume a
    /// session, and clears it in every case.
    /// </summary>
    EditItemCollection m_read_collection;
    public EditItemCollection Collection { get; private set; }
    public BlockEditForm EditForm { get; set; }
    public BlockEditPanel EditPanel { get; set; }

    /// <summary>
    /// The collection is bound to the same document serial number, and the watchers are live as
    /// soon as the Editor exists.
    /// </summary>
    private Editor(uint documentSerialNumber)
    {
      DocumentSerialNumber = documentSerialNumber;
      Collection = new EditItemCollection(documentSerialNumber);
      EnableEventWatchers();
      // The static hook is added only while the shared delegate field is still null, so it is
      // subscribed once however many editors are created.
      if ( g_close_document == null )
      {
        g_close_document = OnStaticCloseDocument;
        RhinoDoc.CloseDocument += g_close_document;
      }
    }

    public uint DocumentSerialNumber { get; private set; }
    /// <summary>
    /// Resolved from the serial number on each access, so it becomes null once the document closes.
    /// This is why nearly every method checks for null first.
    /// </summary>
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);

    internal void BlockFormLoadComplete()
    {
    }

    /// <summary>
    /// Closing with the OK button keeps temporary objects, and any other close destroys them.
    /// Because forcefully is false, a running command makes the cancel return Nothing without
    /// restoring the model, while the collection below is cleared regardless.
    /// </summary>
    internal void BlockEditFormClosing(bool okButtonClosed)
    {
      // Cancel in-place editing if the user closed the form with the close box or Cancel button
      CancelInPlaceEditItem(!okButtonClosed, false, false);
      ClearInPlaceEditCollection();
      Document?.Views.Redraw();
      // Gives keyboard focus back to the main Rhino window after the form goes away.
      RhinoApp.SetFocusToMainWindow(Document);
    }

    /// <summary>
    /// RemoveEditor ends this Editor's registration, so a later GetOrCreateEditor for the document
    /// builds a fresh one.
    /// </summary>
    internal void BlockEditFormClosed(bool okButtonClosed)
    {
      DisableEventWatchers();
      RemoveEditor(DocumentSerialNumber);
    }

    public void EnableEventWatchers()
    {
      // Returns early when already subscribed, which keeps the subscription count at one.
      if (m_event_watchers_enabled)
        return;
      RhinoDoc.CloseDocument += OnCloseDocumentEvent;
      RhinoDoc.EndOpenDocument += OnEndOpenDocument;
      Command.UndoRedo += OnUndoRedo;
      RhinoDoc.AddRhinoObject += OnAddRhinoObject;
      RhinoDoc.DeleteRhinoObject += OnDeleteRhinoObject;
      RhinoDoc.ReplaceRhinoObject += OnReplaceRhinoObject;
      RhinoDoc.ModifyObjectAttributes += OnModifyObjectAttributes;
      Command.EndCommand += OnEndCommand;
      m_event_watchers_enabled = true;
    }

    /// <summary>
    /// Unsubscribes every handler without checking the flag, then marks the watchers as off.
    /// </summary>
    public void DisableEventWatchers()
    {
      RhinoDoc.CloseDocument -= OnCloseDocumentEvent;
      RhinoDoc.EndOpenDocument -= OnEndOpenDocument;
      Command.UndoRedo -= OnUndoRedo;
      RhinoDoc.AddRhinoObject -= OnAddRhinoObject;
      RhinoDoc.DeleteRhinoObject -= OnDeleteRhinoObject;
      RhinoDoc.ReplaceRhinoObject -= OnReplaceRhinoObject;
      RhinoDoc.ModifyObjectAttributes -= OnModifyObjectAttributes;
      Command.EndCommand -= OnEndCommand;
      m_event_watchers_enabled = false;
    }

    /// <summary>
    /// Rhino's events are static and shared by all open documents, while each Editor subscribes on
    /// its own, so every handler first filters to its own document.
    /// </summary>
    private bool EventFromThisDocument(RhinoObject obj)
    {
      return obj != null && EventFromThisDocument(obj.Document);
    }

    /// <summary>
    /// A null document never matches, which covers objects that are not attached to a document.
    /// </summary>
    private bool EventFromThisDocument(RhinoDoc doc)
    {
      return doc != null && doc.RuntimeSerialNumber == DocumentSerialNumber;
    }

    /// <summary>
    /// Closes the form, clears the EditItem tree and drops any pending read-in state. The registry
    /// entry itself is removed by the static close hook.
    /// </summary>
    private void OnCloseDocumentEvent(object sender, DocumentEventArgs e)
    {
      if (!EventFromThisDocument(e.Document))
        return;
      BlockEditForm.CloseForm(this, true);
      ClearInPlaceEditCollection();
      ReadCollection = null;
    }

    /// <summary>
    /// Merged (imported) and reference opens are ignored, so only a real open of this document can
    /// resume a saved edit.
    /// </summary>
    private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)
    {
      if (!EventFromThisDocument(e.Document) || e.Merge || e.Reference)
        return;
      // A saved session is resumed only when its root reference id still finds an InstanceObject
      // in the opened model. Otherwise the edit state is discarded.
      bool restore = ReadCollection?.RootItem != null && e.Document.Objects.FindId(ReadCollection.RootItem.ReferenceId) is InstanceObject;
      if (restore)
      {
        Collection.CopyFrom(ReadCollection);
        ReadCollection = null;

        // The edit is marked as running before the form is shown, so the form finds an active
        // session.
        m_in_place_edit = true;
        BlockEditForm.ShowForm(Document);
      }
      else
        ClearInPlaceEditCollection();
      // The read-in collection is used once: it is cleared on both branches.
      ReadCollection = null;
    }

    /// <summary>
    /// The event arguments carry no document, so the active document is checked. Only the start of
    /// an undo for a record older than the session triggers an abort. For example, with
    /// StartingUndoRecordSerialNumber 120, undoing record 119 aborts the edit, while undoing 120 or
    /// later is ignored.
    /// </summary>
    private void OnUndoRedo(object sender, UndoRedoEventArgs e)
    {
      if (!EventFromThisDocument(RhinoDoc.ActiveDoc))
        return;
      if (!e.IsBeginUndo)
        return;
      if (e.UndoSerialNumber >= StartingUndoRecordSerialNumber)
        return;

      if (!Collection.ModelPreparedForEdit)
        return;
      // Temporary geometry is destroyed and tagged objects go back to their earlier hidden or
      // locked state before the session is marked inactive.
      if (Document != null)
        RestoreModelToPreviousState(true, false);
      Collection.ModelPreparedForEdit = false;
      m_in_place_edit = false;
      // Closing the form is deferred to an idle event, because the undo is still in progress here.
      RhinoApp.Idle += OnIdleAfterUndoAbort;
    }

    private void OnIdleAfterUndoAbort(object sender, EventArgs e)
    {
      // While another command runs (other than the BlockEdit close option), the handler stays
      // subscribed and tries again on the next idle.
      if (Command.InCommand() && !BlockEditCommand.Instance.InCloseOption)
        return;
      // Unsubscribes first, so the message and the close happen exactly once.
      RhinoApp.Idle -= OnIdleAfterUndoAbort;
      RhinoApp.Write(Localization.LocalizeString("Aborting BlockEdit, undoing past the initial BlockEdit command.\n", this, 17));
      // Redo records are cleared, so a redo cannot bring back objects from the aborted edit.
      Document?.ClearRedoRecords();
      BlockEditForm.CloseForm(this, false);
    }


    /// <summary>
    /// Any add marks the model as modified and ends a pending replace, so the next delete is
    /// treated as a real delete again.
    /// </summary>
    private void OnAddRhinoObject(object sender, RhinoObjectEventArgs args)
    {
      if (EventFromThisDocument(args.TheObject))
      {
        Modified = true;
        InRhinoReplaceObject = false;
      }
    }

    /// <summary>
    /// Deleting a tagged nested instance removes its child EditItem from the current item and
    /// reloads the tree. Deletes that are part of a replace, or that happen while the collection is
    /// switching edit items, are ignored.
    /// </summary>
    private void OnDeleteRhinoObject(object sender, RhinoObjectEventArgs args)
    {
      if (!EventFromThisDocument(args.TheObject)) return;
      Modified = true;

      if (InRhinoReplaceObject || Collection.InSetEditItem)
        return;

      if (!(args.TheObject is InstanceObject))
        return;

      var ud = BlockEditUserData.Get(args.TheObject);
      // An InstanceId of Guid.Empty means the object is not linked to a nested reference.
      // RemoveInstanceDef searches only the direct children of the current edit item.
      if (ud != null && ud.InstanceId != Guid.Empty && RemoveInstanceDef(Collection.EditItem, ud.InstanceId, args.TheObject as InstanceObject))
      {
        EditForm?.ReloadTree();
      }
    }

    private bool InRhinoReplaceObject { get; set; }
    private void OnReplaceRhinoObject(object sender, RhinoReplaceObjectEventArgs args)
    {
      if (EventFromThisDocument(args.Document))
      {
        Modified = true;
        // The delete that follows a replace is ignored, unless it comes from undo or redo
        InRhinoReplaceObject = args.Document.UndoActive == false && args.Document.RedoActive == false;
      }
    }

    /// <summary>
    /// Attribute changes on tagged objects that are isolated or are the selected instance come from
    /// the editor's own hiding and locking, so they do not mark the model as modified. Any other
    /// change does.
    /// </summary>
    private void OnModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
    {
      if (!EventFromThisDocument(e.Document))
        return;
      var ud = InPlaceEditIsRunning && e.RhinoObject != null ? BlockEditUserData.Get(e.RhinoObject) : null;
      if (!(ud != null && (ud.SelectedInstance || ud.CurrentMode != ObjectMode.Normal)))
        Modified = true;
      // The top-level reference is kept hidden during the edit. If anything shows it again, it is
      // hidden right away.
      if (e.RhinoObject != null && InstanceRefToEventWatch != Guid.Empty && e.RhinoObject.Id == InstanceRefToEventWatch && e.RhinoObject.Attributes.Visible)
      {
        // hide the reference so that people do not move it
        e.RhinoObject.CommitChanges();
        e.Document.Objects.Hide(e.RhinoObject, true);
      }

      // Outside of commands, a tagged object that was revealed by mistake is re-isolated at once.
      // During a command, OnEndCommand does the same for every object when the command ends.
      if (ud is not null
          && !ud.SelectedInstance
          && !Command.InCommand()
          && ReapplyIsolation(e.RhinoObject, ud))
      {
        e.Document?.Views.Redraw();
      }
    }


    // Watch for end command events. This is used to keep all temporary object hidden or locked
    // see the comments in ReapplyIsolation for more info
    private void OnEndCommand(object sender, CommandEventArgs e)
    {
      // not editing a block, so ignore command
      if (e.DocumentRuntimeSerialNumber != DocumentSerialNumber || !InPlaceEditIsRunning || InPlaceEditSubCommandFlag.IsCommandRunning)
        return;

      // The returned total is hiddenCount plus lockedCount, so zero means no object needed
      // changing.
      if (this.ReapplyIsolation(out int hiddenCount, out int lockedCount) < 1)
        return; // All source block geometry fully isolated already; nothing to reapply

      // A message is written only for the kinds that actually changed. For example, 2 re-hidden
      // objects and 0 re-locked ones give one hidden message.
      if (hiddenCount > 0)
        WriteCountMessage(hiddenCount,
          Localization.LocalizeString("1 object left hidden because it is not part of the block being edited.", 12),
          Localization.LocalizeString("{0} objects left hidden because they are not part of the block being edited.", 82));
      if (lockedCount > 0)
        WriteCountMessage(lockedCount,
          Localization.LocalizeString("1 object left locked because it is not part of the block being edited.", 83),
          Localization.LocalizeString("{0} objects left locked because they are not part of the block being edited.", 84));
      Document?.Views.Redraw();
    }

    /// <summary>
    /// Exactly one selects the singular text, and any other count formats the plural. For example,
    /// 3 gives "3 objects left hidden because ...".
    /// </summary>
    static void WriteCountMessage(int count, string singular, string plural) =>
      RhinoApp.WriteLine(count == 1 ? singular : string.Format(plural, count));


    #region Block Edit
    /// <summary>
    /// True if RhinoObjects in model have been modified
    /// </summary>
    public bool Modified { get; set; }

    /// <summary>
    /// Reference to top level InstanceObject in the model. We monitor this object
    /// to see if is unlocked or shown.
    /// </summary>
    public Guid InstanceRefToEventWatch { get; set; }

    /// <summary>
    /// Starts an edit session. It returns Success with instanceObjectId set when the picked block
    /// is linked, so the caller calls again with forceLinkedBlockEdit true. It returns Success
    /// without doing anything when an edit is already running.
    /// </summary>
    public Result BeginInPlaceEdit(RunMode mode, bool forceLinkedBlockEdit, ref Guid instanceObjectId)
    {
      var doc = Document;
      if (doc == null)
        return Result.Failure;
      if (m_in_place_edit)
        return Result.Success;

      // Both serial numbers start at the document's next undo serial. OnUndoRedo aborts the
      // session when an undo goes below this value.
      StartingUndoRecordSerialNumber = NextUndoRecordSerialNumber = doc.NextUndoRecordSerialNumber;

      // The helper clears the remap list and the collection and sets the running flags. Unless
      // Success is set before it is disposed, it undoes those flags, so every early return below
      // cancels the session.
      using (var helper = new InPlaceEditHelper(this))
      {
        // The given id is reused only on the forced second pass. Otherwise the user is prompted.
        InstanceObject instanceObject =
          forceLinkedBlockEdit && instanceObjectId != Guid.Empty ? doc.Objects.FindId(instanceObjectId) as InstanceObject : null;
        // Cleared at once, so the caller sees a non-empty id only when a second pass is requested.
        instanceObjectId = Guid.Empty;

        Result result = instanceObject != null ? Result.Success : GetBlockToEdit(mode, true, out instanceObject);
        if (result != Result.Success)
          return result;

        // Deselects the picked instance and redraws, so its selection highlight does not stay
        // during the edit.
        instanceObject.Select(false);
        doc.Views.Redraw();

        // Only Static and Embedded definitions can be edited in place. Linked definitions go
        // through the external-file path.
        if (!LinkStyleAllowsUpdating(instanceObject, out var isEmbedded))
        {
          if (!forceLinkedBlockEdit)
          {
            // This causes the calling block edit command to call this method again and set forceLinkedBlocEdit correctly
            instanceObjectId = instanceObject.Id;
            return Result.Success;
          }

          // When block_edited is true the external path was taken, and its result is returned
          // without starting an in-place session.
          result = PromptToEditLinedAndEmbeddedBlock(isEmbedded, instanceObject, out var block_edited);
          if (block_edited || result != Result.Success)
            return result;
        }

        // Removes edit tags left on objects by an earlier session before the new root item is
        // built.
        CleanUpBogusUserData();
        var xform = Transform.Identity; // Top level instance has no transform
        // The root has no parent, so every parent id is empty and its parent flags are true.
        ProcessInstanceObject(Guid.Empty, Guid.Empty, Guid.Empty, true, true, false, xform, instanceObject, Collection);
        // ProcessInstanceObject adds nothing when the instance has no definition, which leaves the
        // collection empty.
        if (Collection.Count < 1)
          return ReturnMessage(Localization.LocalizeString("Unable to locate block definition", 20), mode);
        // Only the root item may be in the collection at this point. Nested items are added
        // elsewhere.
        if (Collection.Count != 1)
          return ReturnMessage(Localization.LocalizeString("There can only be one root definition", 21), mode);

        EnableEventWatchers();
        // The watched reference id drives both the hiding in OnModifyObjectAttributes and the
        // space and viewport assignment in PinToEditTargetSpace.
        InstanceRefToEventWatch = instanceObject.Id;
        BlockEditForm.ShowForm(Document);
        // Marks the session as successful, so disposing the helper keeps the new state.
        helper.Success = true;
        return Result.Success;
      }
    }

    /// <summary>
    /// For a linked-and-embedded block the user first chooses the kind of edit. Choosing a
    /// non-document edit turns the block into a plain embedded block. Otherwise the source file is
    /// opened externally and the definition is refreshed afterwards.
    /// </summary>
    private Result PromptToEditLinedAndEmbeddedBlock(bool linkedAndEmbedded, InstanceObject instanceObject, out bool linkedBlockEdited)
    {
      linkedBlockEdited = false;
      var block = instanceObject.InstanceDefinition;
      if (block == null)
        return Result.Cancel;

      // Without the linked-and-embedded form, the external document edit is the default.
      var documentDdit = true;
      // Starts from the plugin setting. It is forced to false once the user has already chosen
      // through the form.
      var setPromptShellExecuteFalse = BlockEditPlugIn.PromptToShellExecute;
      if (linkedAndEmbedded)
      {
        var result = EditLinkedAndEmbeddedForm.ShowForm(null, Document, block, out documentDdit);
        if (result != Result.Success)
          return result;
        // User has already chosen whether to do an external or document edit using EditLinkedAndEmbeddedForm
        // so don't bother prompting them again asking what to do
        setPromptShellExecuteFalse = false;
        if (!documentDdit)
        {
          // Makes in-document edit of an embedded block
          uint serialNumber = Document.BeginUndoRecord(Localization.LocalizeString("BlockEdit - Convert linked and embedded block to embedded block", this, 22));
          var rc = Document.InstanceDefinitions.DestroySourceArchive(block, false);
          // BeginUndoRecord gives zero when no record was started, and only a started record is
          // ended.
          if (serialNumber > 0)
            Document.EndUndoRecord(serialNumber);
          return rc ? Result.Success : Result.Failure;
        }
      }

      if (!documentDdit)
        return Result.Cancel; // no document edit so don't do edit

      // Set before the external edit, so BeginInPlaceEdit returns without an in-place session even
      // when the steps below cancel.
      linkedBlockEdited = true;
      string foundSourceArchive;
      if (!EditLinkedInstanceObject(block, setPromptShellExecuteFalse, out foundSourceArchive))
        return Result.Cancel;

      // For a linked-only block whose file did not change, a refresh happens only if the file was
      // found under a different path. The same path, compared without case, cancels with nothing
      // to refresh.
      if (!LastLinkedEditFileModified && !linkedAndEmbedded)
      {
        if (string.IsNullOrEmpty(foundSourceArchive) || foundSourceArchive.Equals(block.SourceArchive, StringComparison.OrdinalIgnoreCase))
          return Result.Cancel;
      }

      // Passes a null parent window. RefreshLinkedBlock relinks first when the found path differs
      // from the stored one.
      if (!RefreshLinkedBlock(block, foundSourceArchive, null))
        return Result.Cancel;

      return Result.Success;
    }

    /// <summary>
    /// Positive only when the end stamp is later than the start. For example, an end stamp 500 ms
    /// after the start gives 500 &gt; 0, so the file counts as modified.
    /// </summary>
    public bool LastLinkedEditFileModified =>
      (m_edit_linked_instance_object_last_write_time_end - m_edit_linked_instance_object_last_write_time_start).TotalMilliseconds > 0;

    /// <summary>
    /// Asks for one block instance. An option result stores the toggle value in the plugin setting
    /// and asks again. Any result other than an object returns Nothing.
    /// </summary>
    public Result GetBlockToEdit(RunMode mode, bool enablePostSelect, out InstanceObject instanceObject)
    {
      instanceObject = null;

      // Select block to edit
      GetObject go = new GetObject();
      go.SetCommandPrompt(Localization.LocalizeString("Select block to edit", 23));
      // Only instance references can be picked, and worksession reference objects are excluded.
      go.GeometryFilter = ObjectType.InstanceReference;
      go.ReferenceObjectSelect = false;
      // Preselected objects are accepted, and unacceptable preselected ones are ignored instead of
      // failing the get.
      go.EnablePreSelect(true, true);
      go.EnablePostSelect(enablePostSelect);

      OptionToggle promptToShellExecute = new OptionToggle(BlockEditPlugIn.PromptToShellExecute,
        Localization.LocalizeCommandOptionValue("No", 43),
        Localization.LocalizeCommandOptionValue("Yes", 44));

      while (true)
      {
        GetResult rc = go.Get();
        if (rc == GetResult.Option)
        {
          BlockEditPlugIn.PromptToShellExecute = promptToShellExecute.CurrentValue;
          continue;
        }
        if (rc != GetResult.Object)
          return Result.Nothing;
        break;
      }

      // Only the first selected object is used.
      ObjRef objRef = go.Object(0);
      if (objRef == null)
        return ReturnMessage(Localization.LocalizeString("Nothing selected", 24), mode);

      instanceObject = objRef.Object() as InstanceObject;
      if (instanceObject != null)
        return Result.Success;

      return ReturnMessage(Localization.LocalizeString("Selected object is not a block instance", 25), mode);
    }

    /// <summary>
    /// Appends one EditItem for the instance to the collection and returns the number of items
    /// added (1), or -1 with nothing added when the instance has no definition. The item keeps its
    /// own instance transform in XForm and the accumulated parent transform in XFormParent.
    /// </summary>
    public int ProcessInstanceObject(Guid parentId, Guid parentRefId, Guid uuidParentIDef, 
      bool bIRefParentIsUniformScale, bool bParentLinkStyleAllowsUpdating, bool bParentLinkedAndEmbedded, 
      Transform xform, InstanceObject instanceObject, TreeGridItemCollection collection)
    {
      var idef = instanceObject.InstanceDefinition;
      if (idef == null)
        return -1;

      // The count before the add, so the return value is the number of items this call added.
      int count = collection.Count;
      var item = new EditItem(DocumentSerialNumber);
      collection.Add(item);
      item.ParentId = parentId;
      item.ReferenceId = instanceObject.Id;
      item.ReferenceIsUniformScale = InstanceObjectIsUniformlyScaled(instanceObject);

      // Copies the definition's update type and link state, so the item can later decide whether
      // it may be edited in place.
      item.UpdateType = idef.UpdateType;
      item.LinkStyleAllowsUpdating = LinkStyleAllowsUpdating(instanceObject, out var linkedAndEmbedded);
      item.LinkedAndEmbedded = linkedAndEmbedded;

      item.ReferenceParentIsUniformScale = bIRefParentIsUniformScale;
      item.ParentLinkStyleAllowsUpdating = bParentLinkStyleAllowsUpdating;
      item.XForm = instanceObject.InstanceXform;
      item.XFormParent = xform;
      item.DefinitionParentId = uuidParentIDef;
      item.ReferenceParentId = parentRefId;
      item.InstanceDefinitionId = idef.Id;
      item.InstanceDefinitionName = idef.Name;

      // Make sure the item contains a correct text fields list.
      item.RebuildNestedRefList(idef);

      return collection.Count - count;
    }

    #endregion

    #region Linked Block Editing

    /// <summary>
    /// If the found file differs from the stored source archive (compared without case), the
    /// definition is relinked inside an undo record and then refreshed. Otherwise it is only
    /// refreshed, and true is returned whatever the refresh result.
    /// </summary>
    public bool RefreshLinkedBlock(InstanceDefinition block, string foundSourceArchive, Window parent)
    {
      var doc = Document;
      if (doc == null)
        return false;

      // if the filename has changed, relink to the new source
      if (!string.IsNullOrEmpty(foundSourceArchive) && !foundSourceArchive.Equals(block.SourceArchive, StringComparison.OrdinalIgnoreCase))
      {
        uint undo_sn = doc.BeginUndoRecord(Localization.LocalizeString("BlockEdit - file block is linked to", this, 26));
        Guid id = block.Id;
        var file_ref = FileReference.CreateFromFullPath(foundSourceArchive);
        // Keeps the existing update type while swapping the file reference.
        bool rc = doc.InstanceDefinitions.ModifySourceArchive(block.Index, file_ref, block.UpdateType, false);
        doc.EndUndoRecord(undo_sn);
        if (!rc)
          return false;
        // Looked up again by id after the change, so the refresh uses the definition's current
        // state instead of the object captured before the change.
        var refreshedDef = doc.InstanceDefinitions.Find(id, true);
        return refreshedDef != null && doc.InstanceDefinitions.RefreshLinkedBlock(refreshedDef);
      }

      doc.InstanceDefinitions.RefreshLinkedBlock(block);
      return true;
    }


    #endregion

    #region Utility


    /// <summary>
    /// Do a final check for any RhinoObjects that are associated with BlockEditUserData.
    /// We don't want to write this stuff out to the file.
    /// </summary>
    private void CleanUpBogusUserData()
    {
      var doc = Document;
      if (doc == null)
        return;
      // The UndeletedObjects filter includes hidden, locked, reference objects and lights, so no
      // tagged object is missed.
      var rhinoObjects = doc.Objects.FindByFilter(UndeletedObjects);
      if (rhinoObjects == null)
        return;
      foreach (var rhinoObj in rhinoObjects)
      {
        var ud = BlockEditUserData.Get(rhinoObj);
        if (ud == null)
          continue;
        // Removing the user data takes effect only after the object is committed.
        rhinoObj.Attributes.UserData.Remove(ud);
        rhinoObj.CommitChanges();
      }
    }

    /// <summary>
    /// Counts the commands on the stack. With none, nothing is running. With exactly one, it counts
    /// as running unless BeginInPlaceEdit's helper or a sub-command flag is active. Two or more
    /// always count as running.
    /// </summary>
    private bool IsCommandRunning
    {
      get
      {
        Guid[] runningCommandIds = Command.GetCommandStack();
        int count = runningCommandIds?.Length ?? 0;
        switch (count)
        {
          case 0:
            return false;
          // NOTE: Inside in-place editing must call Rhino commands (Point, Move) to pick points
          // we have an IsCommandRunning property that checks to see if a
          // command is running. This method makes sure that these specific block
          // creation related commands are NOT running
          case 1:
            return !m_in_in_place_edit_run_command && !InPlaceEditSubCommandFlag.IsCommandRunning;
          default:
            return true;
        }
      }
    }

    /// <summary>
    /// The out flag is set before the null check, so a missing definition gives false for both
    /// results.
    /// </summary>
    private static bool LinkStyleAllowsUpdating(InstanceObject instanceObject, out bool linkedAndEmbedded)
    {
      var block = instanceObject.InstanceDefinition;
      linkedAndEmbedded = block != null && block.UpdateType == InstanceDefinitionUpdateType.LinkedAndEmbedded;
      if (block == null)
        return false;
      switch (block.UpdateType)
      {
        case InstanceDefinitionUpdateType.Static:
#pragma warning disable CS0618 // Type or member is obsolete
        // The obsolete Embedded value is treated like Static: both allow editing in place.
        case InstanceDefinitionUpdateType.Embedded:
#pragma warning restore CS0618 // Type or member is obsolete
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// All InstanceObjects are "forced" to be uniformly scaled for in-place editing
    /// </summary>
    private static bool InstanceObjectIsUniformlyScaled(InstanceObject iobj)
    {
      // for purposes of in-place editing, it doesn't matter whether the instance
      // is uniformly scaled. This is because even non-uniform scales keep angles
      // intacts, and that is not what we're mucking with.
      return true;
    }

    /// <summary>
    /// Returns false when no command counts as running, or when the running command is BlockEdit
    /// itself in its close or sub-edit option. Otherwise it writes the message to the command line
    /// and returns true.
    /// </summary>
    private bool IsACommandRunning(string errorMessage, bool useMessageBox)
    {
      if (!IsCommandRunning || BlockEditCommand.Instance.InCloseOption || BlockEditCommand.Instance.InSubEditOption)
        return false;
      if (!string.IsNullOrEmpty(errorMessage))
        RhinoApp.WriteLine(errorMessage);
      return true;
    }


    public static ShowMessageResult DisplayMessage(string message) => DisplayMessage(null, message, ShowMessageButton.OK);
    public static ShowMessageResult DisplayMessage(string message, ShowMessageButton messageButton) => DisplayMessage(null, message, messageButton);

    /// <summary>
    /// With no parent given, the dialog is owned by Rhino's main window. It always uses the
    /// localized "Block Edit" caption and a warning icon.
    /// </summary>
    public static ShowMessageResult DisplayMessage(object parent, string message, ShowMessageButton messageButton)
    {
      parent ??= RhinoEtoApp.MainWindow;
      string header = Localization.LocalizeString("Block Edit", 27);
      return Dialogs.ShowMessage(parent, message, header, messageButton, ShowMessageIcon.Warning);
    }

    /// <summary>
    /// An empty message returns the result silently. Otherwise the message goes to the command line
    /// and is also shown as a dialog in interactive mode. The default result is Failure.
    /// </summary>
    private static Result ReturnMessage(string message, RunMode mode, Result result = Result.Failure)
    {
      if (string.IsNullOrEmpty(message)) return result;
      RhinoApp.WriteLine(message);
      if (mode == RunMode.Interactive)
        DisplayMessage(message);
      return result;
    }

    public static void CantExternalEditNon3DmFilesMessage()
    {
      DisplayMessage(Localization.LocalizeString("Only Rhino 3dm files can be edited.", 28));
    }

    /// <summary>
    /// A null definition or archive becomes an empty string, so the extension test fails instead of
    /// throwing. ".3DM" also matches.
    /// </summary>
    public static bool SourceArchiveIsRhinoFile(InstanceDefinition definition)
    {
      var extension = Path.GetExtension(definition?.SourceArchive ?? string.Empty);
      return extension.Equals(".3dm", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A sub-command may start when no command is running or when BlockEdit is in its close option.
    /// Otherwise the user gets a dialog and false.
    /// </summary>
    private bool CanRunSubCommand
    {
      get
      {
        if (!Command.InCommand() || BlockEditCommand.Instance.InCloseOption)
          return true;
        DisplayMessage(Localization.LocalizeString("You must cancel currently running command first.", 29));
        return false;
      }
    }

    /// <summary>
    /// "!" cancels a running command before the macro runs. It is left out in the close option, so
    /// the BlockEdit command that owns that option keeps running. "_NoEcho" keeps the macro off the
    /// command history.
    /// </summary>
    private void RunCommandScript(string command)
    {
      if (!CanRunSubCommand || string.IsNullOrWhiteSpace(command)) return;
      RhinoApp.RunScript(BlockEditCommand.Instance.InCloseOption
        ? "_NoEcho _" + command
        : "_NoEcho ! _" + command, false);
    }

    /// <summary>
    /// Set only while RunCommand executes, so the scripted command can tell which action started
    /// it. It is reset to None afterwards.
    /// </summary>
    public CommandToRun CommandToRun { get; private set; }
    public void RunCommand(CommandToRun command)
    {
      CommandToRun = command;
      switch (command)
      {
        case BlockEdit.CommandToRun.AddObject:
          RunCommandScript("BlockEditAddObjects");
          break;
        case BlockEdit.CommandToRun.RemoveObject:
          RunCommandScript("BlockEditRemoveObjects");
          break;
        case BlockEdit.CommandToRun.BasePoint:
          RunCommandScript("BlockEditPickInsertionPoint");
          break;
        case BlockEdit.CommandToRun.ApplyInPlaceEditItemChanges:
          RunCommandScript("BlockEditApplyInPlaceEditItemChanges");
          break;
      }
      // The reset happens after the script returns, whichever command ran.
      CommandToRun = BlockEdit.CommandToRun.None;
    }

    /// <summary>
    /// Returns Nothing when a command blocks and forcefully is false. forcefully both skips that
    /// check and makes the restore run even if the model was never marked as prepared. Modified is
    /// cleared after the restore.
    /// </summary>
    public Result CancelInPlaceEditItem(bool destroyTemporaryObjects, bool forcefully, bool quietly)
    {
      if (!forcefully && IsACommandRunning(Localization.LocalizeString("Cannot cancel block edit while a command is running", 19), !quietly))
        return Result.Nothing;

      // The sub-command flag keeps IsCommandRunning false for a command started during the
      // restore.
      using (new InPlaceEditSubCommandFlag())
      {
        if (Document == null)
          return Result.Failure;
        RestoreModelToPreviousState(destroyTemporaryObjects, forcefully);
        Modified = false;
        return Result.Success;
      }
    }

    /// <summary>
    /// Skips everything unless the model was prepared or the restore is forced. The watched
    /// reference and the prepared flag are cleared before any object is touched.
    /// </summary>
    private void RestoreModelToPreviousState(bool destroyTemporaryGeometry, bool forceRestore)
    {
      var collection = Collection;
      if (!forceRestore && !collection.ModelPreparedForEdit)
        return;

      InstanceRefToEventWatch = Guid.Empty;
      collection.ModelPreparedForEdit = false;
      var doc = Document;
      if (doc == null)
        return;

      var rhinoObjects = doc.Objects.FindByFilter(UndeletedObjects);
      if (rhinoObjects == null)
        return;

      // Without any edit state left, deleting untagged objects would destroy the model
      if (destroyTemporaryGeometry && !rhinoObjects.Any(o => o != null && BlockEditUserData.Get(o) != null))
        return;

      // Tagged objects return to their recorded state. When destroying, untagged objects are
      // removed, except details and reference objects.
      foreach (var rhinoObject in rhinoObjects)
      {
        if (rhinoObject == null)
          continue;
        var ud = BlockEditUserData.Get(rhinoObject);
        if (ud != null)
          RestoreObjectToPreviousState(rhinoObject, ud, destroyTemporaryGeometry);
        else if (destroyTemporaryGeometry && rhinoObject.ObjectType != ObjectType.Detail && !rhinoObject.IsReference)
          doc.Objects.Delete(new ObjRef(rhinoObject), true, true);
      }
    }

    /// <summary>
    /// Removes the tag first, then deletes the object (a temporary one when destroying) or restores
    /// its lock and visibility. Modified is saved and put back, so these changes do not count as
    /// user edits.
    /// </summary>
    private void RestoreObjectToPreviousState(RhinoObject obj, BlockEditUserData ud, bool destroyTemporaryGeometry)
    {
      BlockEditUserData.Detach(obj);
      bool modified = Modified;
      if (destroyTemporaryGeometry && ud.TempObject)
      {
        obj.Document.Objects.Delete(new ObjRef(obj), true, true);
      }
      else
      {
        // The selected instance (the top-level reference) only needs to be shown again.
        if (ud.SelectedInstance)
        {
          if (obj.IsHidden)
          {
            obj.CommitChanges();
            obj.Document?.Objects.Show(obj, true);
          }
        }
        else if (ud.CurrentMode == ObjectMode.Locked)
        {
          // The editor's isolation lock is removed, but an object the user had locked beforehand
          // stays locked.
          if (obj.IsLocked && !ud.WasLocked)
          {
            obj.CommitChanges();
            obj.Document?.Objects.Unlock(obj, true);
          }
        }
        else if (ud.WasRemoved && obj.IsLocked)
        {
          obj.CommitChanges();
          obj.Document?.Objects.Unlock(obj, true);
        }

        // Applies the state recorded before the edit. For example, a curve that was hidden but
        // shown during the edit has WasHidden true and is hidden again, while one isolated by
        // hiding but not originally hidden is shown.
        if (!ud.SelectedInstance)
        {
          if (!obj.IsLocked && ud.WasLocked)
          {
            obj.CommitChanges();
            obj.Document?.Objects.Lock(obj, true);
          }
          if (!obj.IsHidden && ud.WasHidden)
          {
            obj.CommitChanges();
            obj.Document?.Objects.Hide(obj, true);
          }
          else if (obj.IsHidden && !ud.WasHidden)
          {
            obj.CommitChanges();
            obj.Document?.Objects.Show(obj, true);
          }
        }
      }
      Modified = modified;
    }

    /// <summary>
    /// Empties the EditItem tree and marks no in-place edit as running. It does not touch objects
    /// in the model.
    /// </summary>
    public void ClearInPlaceEditCollection()
    {
      Collection.Reset();
      m_in_place_edit = false;
    }

    /// <summary>
    /// Copies definition objects into the model as temporary objects and recurses down the EditItem
    /// tree. On the edited item itself every object is copied editable, and nested instances are
    /// linked to their child items. Above it, plain objects and side branches are copied isolated,
    /// and only the branch holding the edit item is expanded. Returns true if anything was created.
    /// </summary>
    public bool CreateTempInstanceObjects(EditItem parentItem, EditItem editItem, TextFieldRemapper textFieldRemapper)
    {
      var doc = Document;
      if (doc == null)
        return false;

      var definitionObjects = new List<RhinoObject>();
      if (!parentItem.GetInstanceDefinitionObjects(ref definitionObjects))
        return false;

      bool created = false;
      // The parent's DuplicateTransform places every definition object of this level in the model.
      var xform = parentItem.DuplicateTransform;
      if (editItem.Id == parentItem.Id)
      {
        foreach (var obj in definitionObjects)
        {
          Guid editItemId = Guid.Empty;
          // A nested instance is matched to its child EditItem by ReferenceId, so the copy can
          // carry that item's id in its tag.
          if (obj is InstanceObject)
          {
            var child = parentItem.Children.OfType<EditItem>().FirstOrDefault(c => c.ReferenceId == obj.Id);
            editItemId = child?.Id ?? Guid.Empty;
          }

          var newObject = CreateInstanceObject(doc, obj, xform, false, editItemId);
          if (newObject == null)
            continue;
          AddObjectToRemapArray(obj, newObject);
          textFieldRemapper?.AddPair(obj.Id, newObject.Id);
          created = true;
        }
      }
      else
      {
        foreach (var obj in definitionObjects)
        {
          // Nested instances are skipped here, because the loop over the children below copies or
          // expands them.
          if (obj == null || obj.ObjectType == ObjectType.InstanceReference)
            continue;
          var newObject = CreateInstanceObject(doc, obj, xform, true, Guid.Empty);
          if (newObject == null)
            continue;
          AddObjectToRemapArray(obj, newObject);
          textFieldRemapper?.AddPair(obj.Id, newObject.Id);
          created = true;
        }

        foreach (var child in parentItem.Children.OfType<EditItem>())
        {
          // When ItemFromUuid finds the edit item starting from this child, the branch is expanded
          // by recursion. Otherwise the child's own reference is copied whole and isolated.
          if (Collection.ItemFromUuid(editItem.Id, child) != null)
          {
            if (CreateTempInstanceObjects(child, editItem, textFieldRemapper))
              created = true;
          }
          else if (Guid.Empty != child.ReferenceId)
          {
            var reference = doc.Objects.Find(child.ReferenceId);
            // A null reference makes CreateInstanceObject return null, so a missing child
            // reference is skipped.
            var newObject = CreateInstanceObject(doc, reference, child.XFormParent, true, child.Id);
            if (newObject != null)
            {
              textFieldRemapper?.AddPair(child.ReferenceId, newObject.Id);
              created = true;
            }
          }
        }
      }

      return created;
    }

    /// <summary>
    /// Creates a transformed copy of one source object, moves it into the watched reference's
    /// space, corrects dimension scale and hatch pattern, then tags it and applies isolation.
    /// Returns null when any step cannot produce the object.
    /// </summary>
    private RhinoObject CreateInstanceObject(RhinoDoc doc, RhinoObject sourceObject, Transform xform, bool isolateObject, Guid editItemId)
    {
      if (sourceObject == null)
        return null;

      Guid newId;
      var instanceObject = sourceObject as InstanceObject;
      if (instanceObject != null)
      {
        var definition = instanceObject.InstanceDefinition;
        // The instance's own transform is applied first, then xform, because of the order of the
        // multiplication.
        newId = doc.Objects.AddInstanceObject(definition.Index, xform * instanceObject.InstanceXform, instanceObject.Attributes);
      }
      else
      {
        try
        {
          // Copies with the transform and keeps the source (deleteOriginal false). Any exception
          // becomes a null result.
          newId = doc.Objects.Transform(sourceObject.Id, xform, false);
        }
        catch
        {
          return null;
        }
      }

      var newObject = doc.Objects.Find(newId);
      if (newObject == null)
        return null;

      // A successful attribute change replaces the object, so it is looked up again by id.
      if (PinToEditTargetSpace(doc, newObject))
      {
        newObject = doc.Objects.Find(newId);
        if (newObject == null)
          return null;
      }

      // Dimensions keep their on-screen size only if their scale follows the transform. For
      // example, a uniform scale of 2 doubles DimensionScale, and UpdateBlock divides it back.
      if (newObject.Geometry is Dimension dimension && TryGetDilation(xform, out var dilation))
      {
        dimension.DimensionScale *= dilation;
        newObject.CommitChanges();
      }

      // The hatch pattern scale and base point are moved with the transform, and the pattern
      // rotation is measured again in the hatch plane.
      if (newObject is HatchObject hatchObject)
      {
        var hatch = hatchObject.HatchGeometry;
        if (hatch != null)
        {
          hatch.ScalePattern(xform);
          var basePoint = hatch.BasePoint;
          basePoint.Transform(xform);
          hatch.BasePoint = basePoint;

          double angle = hatch.PatternRotation;
          double cosAngle = Math.Cos(angle);
          double sinAngle = Math.Sin(angle);
          var plane = hatch.Plane;
          // Builds a unit direction at the current pattern angle in the plane, transforms it, then
          // reads its angle back from the dot products with the plane axes. Atan2 keeps the result
          // between -pi and pi.
          var direction = plane.PointAt(cosAngle, sinAngle) - plane.Origin;
          direction.Unitize();
          direction.Transform(xform);
          cosAngle = plane.XAxis * direction;
          sinAngle = plane.YAxis * direction;
          angle = Math.Atan2(sinAngle, cosAngle);
          hatch.PatternRotation = angle;
          hatchObject.CommitChanges();
        }
      }

      // Objects copied for isolation get the plugin's isolation mode, and editable ones stay
      // Normal. The tag marks a temporary object that is not the selected instance.
      var mode = isolateObject ? BlockEditPlugIn.IsolationMode : ObjectMode.Normal;
      BlockEditUserData.Attach(newObject, false, true, mode, false, instanceObject?.Id ?? Guid.Empty, editItemId);
      if (mode == ObjectMode.Normal)
        return newObject;

      // The object is committed before it is hidden or locked, as everywhere else in this class.
      newObject.CommitChanges();
      if (mode == ObjectMode.Hidden)
        doc.Objects.Hide(newObject, true);
      else
        doc.Objects.Lock(newObject, true);
      return newObject;
    }

    /// <summary>
    /// True only for a similarity transform whose absolute scale differs from 1 beyond tolerance.
    /// For example, a mirrored scale of -2 gives dilation 2 and true, while a pure rotation gives 1
    /// and false.
    /// </summary>
    private static bool TryGetDilation(Transform xform, out double dilation)
    {
      dilation = 1.0;
      if (xform.DecomposeSimilarity(out Vector3d translation, out double scale, out Transform rotation, RhinoMath.ZeroTolerance) == TransformSimilarityType.NotSimilarity
          || !RhinoMath.IsValidDouble(scale))
        return false;

      dilation = Math.Abs(scale);
      return dilation > RhinoMath.ZeroTolerance && Math.Abs(dilation - 1.0) > RhinoMath.ZeroTolerance;
    }

    // Moves an object into the space and viewport of the instance being edited
    private bool PinToEditTargetSpace(RhinoDoc doc, RhinoObject obj)
    {
      // Does nothing without a watched reference. Otherwise it copies that reference's space and
      // viewport id onto the object. The result is true only when the attributes were actually
      // changed.
      if (doc == null || obj == null || InstanceRefToEventWatch == Guid.Empty)
        return false;

      RhinoObject target = doc.Objects.FindId(InstanceRefToEventWatch);
      if (target == null)
        return false;

      ActiveSpace targetSpace = target.Attributes.Space;
      Guid targetViewport = target.Attributes.ViewportId;
      if (obj.Attributes.Space == targetSpace && obj.Attributes.ViewportId == targetViewport)
        return false;

      ObjectAttributes attributes = obj.Attributes.Duplicate();
      attributes.Space = targetSpace;
      attributes.ViewportId = targetViewport;
      return doc.Objects.ModifyAttributes(obj, attributes, true);
    }

    #endregion

    #region External Block Editing

    /// <summary>
    /// Only .3dm sources qualify. The file is found from the stored name or chosen by the user, and
    /// an optional prompt may cancel. A file that cannot be opened for read and write stops the
    /// edit. The found path comes back even when later steps fail.
    /// </summary>
    public bool EditLinkedInstanceObject(InstanceDefinition idef, bool promptToEdit, out string foundSourceArchive)
    {
      foundSourceArchive = string.Empty;

      var doc = Document;
      if (doc == null)
        return false;

      if (!SourceArchiveIsRhinoFile(idef))
      {
        CantExternalEditNon3DmFilesMessage();
        return false;
      }

      string filename = idef.SourceArchive;
      // An empty stored name skips the search and goes straight to the file dialog.
      foundSourceArchive = string.IsNullOrEmpty(filename) ? null : doc.FindFile(filename);
      if (string.IsNullOrEmpty(foundSourceArchive))
      {
        foundSourceArchive = RhinoGet.GetFileName(GetFileNameMode.OpenRhinoOnly,
          filename,
          Localization.LocalizeString("External File To Edit", this, 31),
          null);
        if (string.IsNullOrEmpty(foundSourceArchive))
          return false;
      }

      if (promptToEdit)
        if (!PromptToShellExecute())
          return false;

      // Opening the file for read and write is the test for a file that is in use or read-only.
      if (FileIsReadonly(foundSourceArchive))
      {
        DisplayMessage(string.Format(Localization.LocalizeString("The linked file is in use by another user or read-only, unable to edit at this time.\n\nFile name:\n\"{0}\"", this, 32), foundSourceArchive));
        return false;
      }

      return LinkedBlockEditor.EditLinkedFile(foundSourceArchive);
    }

    /// <summary>
    /// Created on first use and kept until RemoveEditor clears the field.
    /// </summary>
    EditLinkedBlock LinkedBlockEditor => m_linded_block_editor ?? (m_linded_block_editor = new EditLinkedBlock(this));

    /// <summary>
    /// Used to cache last write times of filenames for bound instance refs
    /// </summary>
    public bool SetLastWriteTime(string fileName, bool startTime)
    {
      // The start flag chooses which of the two stamps gets the file's write time. The result is
      // false when the time could not be read.
      return startTime
        ? GetLastWriteTime(fileName, out m_edit_linked_instance_object_last_write_time_start)
        : GetLastWriteTime(fileName, out m_edit_linked_instance_object_last_write_time_end);
    }

    private static bool GetLastWriteTime(string fileName, out DateTime dateTime)
    {
      // A missing file or a failed read leaves the stamp at the current time instead of MinValue.
      dateTime = DateTime.Now;
      if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
        return false;
      try
      {
        dateTime = File.GetLastWriteTime(fileName);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    private bool PromptToShellExecute()
    {
      bool result;
      // The form's boolean answer is stored negated as the PromptToShellExecute setting. Any
      // result other than Success cancels the external edit.
      var rc = PromptShellExecuteForm.ShowForm(null, out result);
      if (rc == Result.Success)
        BlockEditPlugIn.PromptToShellExecute = !result;
      return rc == Result.Success;
    }

    /// <summary>
    /// A file that does not exist counts as not read-only. When the open fails, the exception's
    /// message and stack trace are written to the command line and true is returned.
    /// </summary>
    private static bool FileIsReadonly(string fileName)
    {
      if (!File.Exists(fileName))
        return false;
      try
      {
        using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
        {
          stream.Close();
        }
        return false;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine("FileIsReadonly exception caught:");
        RhinoApp.WriteLine(ex.Message);
        RhinoApp.WriteLine(ex.StackTrace);
        return true;
      }
    }

    #endregion

    #region In Place Editing

    /// <summary>
    /// Resets the insertion point to the origin, marks the model as prepared and records the next
    /// runtime serial number. Then it tags every non-temporary object with its isolation mode and
    /// its hidden and locked state from before the edit. The top-level reference is hidden and
    /// watched instead.
    /// </summary>
    public void PrepareModelForInPlaceEdit()
    {
      var doc = Document;
      if (doc == null)
        return;

      var editItem = Collection.EditItem;
      if (editItem == null)
        return;
      Guid refId = Collection.RootItem.ReferenceId;

      Collection.InsertionPoint = Point3d.Origin;
      Collection.ModelPreparedForEdit = true;
      Collection.NextRuntimeObjectSerialNumber = RhinoObject.NextRuntimeSerialNumber;
      var undeletedObjects = doc.Objects.FindByFilter(UndeletedObjects);
      foreach (var obj in undeletedObjects)
      {
        var ud = BlockEditUserData.Get(obj);
        if (ud != null && ud.TempObject)
          continue;

        // make the top level InstanceRef unselected and hidden
        if (refId == obj.Id)
        {
          // The top-level reference gets its own tag and becomes the watched id, which
          // OnModifyObjectAttributes keeps hidden.
          Collection.TagTopLevelInstanceRef(obj as InstanceObject);
          InstanceRefToEventWatch = obj.Id;
          // make the block definition instance hidden
          if (obj.Visible)
          {
            obj.CommitChanges(); // all changes to RhinoObject must be committed
            doc.Objects.Hide(obj, true);
          }
          continue;
        }
        // figure out how the block instance wants new geometry to be created
        // at the moment block instances can only have a single object mode
        var objectMode = obj.Attributes.Mode;
        ObjectMode mode;
        // Details stay Normal, objects already hidden or locked keep that mode, normal objects
        // take the isolation mode, and anything else is left Normal. For example, a locked curve
        // gets Locked with WasLocked true, so nothing changes now and it stays locked after the
        // restore.
        if (obj.ObjectType == ObjectType.Detail)
          mode = ObjectMode.Normal; // details are not isolated
        else if (objectMode == ObjectMode.Hidden || objectMode == ObjectMode.Locked)
          mode = objectMode;
        else
          mode = obj.IsNormal ? BlockEditPlugIn.IsolationMode : ObjectMode.Normal;

        // check user data on each of these instance objects to see if any need to have
        // their visible/locked states adjusted prior to editing
        if (ud != null)
        {
          // An object tagged earlier is reset to an isolated, non-temporary object and is not the
          // selected instance.
          ud.SelectedInstance = false;
          ud.CurrentMode = mode;
          ud.TempObject = false;
        }
        else
        {
          BlockEditUserData.Attach(obj, false, false, mode, false, editItem.ReferenceId, Guid.Empty);
          ud = BlockEditUserData.Get(obj);
        }

        if (ud != null)
        {
          // These flags record the state from before the edit, which RestoreObjectToPreviousState
          // and UpdateBlock rely on to return the object to it.
          ud.WasLocked = objectMode == ObjectMode.Locked;
          ud.WasHidden = objectMode == ObjectMode.Hidden;
        }

        // NOTE: I had to move .CommitChanges here instead of few lines below
        // because there was a bug that is difficult to explain where the user data wasn't
        // properly being committed to the object
        if (mode == ObjectMode.Locked && objectMode != ObjectMode.Locked)
        {
          obj.CommitChanges();
          doc.Objects.Lock(obj, true);
        }
        else if (mode == ObjectMode.Hidden && objectMode != ObjectMode.Hidden)
        {
          obj.CommitChanges();
          doc.Objects.Hide(obj, true);
        }
      }
    }

    /// <summary>
    /// Stores the new mode in the plugin setting even when no edit is running. During an edit it
    /// switches only objects that the editor isolated, leaving originally hidden or locked objects,
    /// Normal objects, the selected instance and objects already in the new mode untouched.
    /// </summary>
    public void SetIsolationMode(ObjectMode newMode)
    {
      // this call can only set a couple of modes. Normal, Hidden, or Locked.
      // bail if some other mode is requested
      if (newMode != ObjectMode.Locked && newMode != ObjectMode.Hidden)
        return;

      BlockEditPlugIn.IsolationMode = newMode;
      var doc = Document;
      if (doc == null || !InPlaceEditIsRunning)
        return;

      var undeletedObjects = doc.Objects.FindByFilter(UndeletedObjects);
      if (undeletedObjects == null)
        return;

      // Watchers are off, so the editor's own hide and lock calls neither mark the model as
      // modified nor trigger re-isolation.
      using (new DisableEventWatcher(this))
      {
        foreach (var obj in undeletedObjects)
        {
          var ud = BlockEditUserData.Get(obj);
          if (ud == null || ud.SelectedInstance || ud.CurrentMode == ObjectMode.Normal || ud.CurrentMode == newMode || ud.WasHidden || ud.WasLocked)
            continue;

          // The old isolation is removed before the new one is applied. For example, switching
          // from Hidden to Locked first shows the object, then locks it.
          if (obj.IsLocked && !ud.WasLocked)
          {
            obj.CommitChanges();
            doc.Objects.Unlock(obj, true);
          }
          if (obj.IsHidden && !ud.WasHidden)
          {
            obj.CommitChanges();
            doc.Objects.Show(obj, true);
          }

          obj.CommitChanges(); // all changes to RhinoObject must be committed

          if (newMode == ObjectMode.Locked)
            doc.Objects.Lock(obj, true);
          else
            doc.Objects.Hide(obj, true);

          ud.CurrentMode = newMode;
        }
      }

      doc.Views.Redraw();
    }

    /// <summary>
    /// Re-asserts the hidden/locked isolation on a single source block object based on
    /// its BlockEditUserData CurrentMode. Returns true when the object's visibility/lock state
    /// was changed.
    /// </summary>
    private static bool ReapplyIsolation(RhinoObject rhinoObject, BlockEditUserData userData)
    {
      // Locked mode is checked before Hidden. Only one change is made, and true reports that it
      // happened.
      if (rhinoObject == null || userData == null)
        return false;

      if (userData.CurrentMode == ObjectMode.Locked && !rhinoObject.IsLocked)
      {
        rhinoObject.CommitChanges();
        rhinoObject.Document?.Objects.Lock(rhinoObject, true);
        return true;
      }

      if (userData.CurrentMode == ObjectMode.Hidden && !rhinoObject.IsHidden)
      {
        rhinoObject.CommitChanges();
        rhinoObject.Document?.Objects.Hide(rhinoObject, true);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Walks all source block objects and re-asserts isolation per BlockEditUserData.CurrentMode for any 
    /// object that was incorrectly revealed
    /// </summary>
    public int ReapplyIsolation(out int hiddenCount, out int lockedCount)
    {
      // Zeroed first, so the counts are valid on the early returns too.
      hiddenCount = 0;
      lockedCount = 0;
      var doc = Document;
      if (doc == null || !InPlaceEditIsRunning)
        return 0;

      var undeletedObjects = doc.Objects.FindByFilter(UndeletedObjects);
      if (undeletedObjects == null) 
        return 0;

      // Watchers are off during the loop, so these hide and lock calls do not reach
      // OnModifyObjectAttributes and set Modified.
      using (new DisableEventWatcher(this))
      {
        foreach (var obj in undeletedObjects)
        {
          var ud = BlockEditUserData.Get(obj);
          if (ud == null || ud.SelectedInstance)
            continue;

          if (!ReapplyIsolation(obj, ud))
            continue;

          // The single-object overload changes only Locked or Hidden objects, so every changed
          // object that is not Hidden was locked.
          if (ud.CurrentMode == ObjectMode.Hidden)
            hiddenCount++;
          else
            lockedCount++;
        }
      }

      return hiddenCount + lockedCount;
    }

    /// <summary>
    /// If any temp geometry is hidden or locked during editing, it will not be deleted when
    /// the info is transfered back because the instance definition can not be created with
    /// hidden or locked objects. So, Hide or Show all.
    /// </summary>
    private bool AnyTempObjectsHiddenOrLocked(ref List<RhinoObject> hiddenOrLockedObjects)
    {
      // Adds untagged hidden or locked objects (excluding reference objects, lights and details),
      // and temporary objects whose hidden or locked state does not match their mode. Locks on
      // removed objects are allowed. Returns true only when the list grew.
      var doc = Document;
      if (doc == null) return false;

      int originalObjectCount = hiddenOrLockedObjects.Count;
      var rhinoObjects = doc.Objects.FindByFilter(UndeletedObjects);
      foreach (var rhinoObject in rhinoObjects)
      {
        var ud = BlockEditUserData.Get(rhinoObject);
        if (ud == null)
        {
          if ((rhinoObject.IsHidden || rhinoObject.IsLocked) && !rhinoObject.IsReference && rhinoObject.ObjectType != ObjectType.Light && rhinoObject.ObjectType != ObjectType.Detail)
            hiddenOrLockedObjects.Add(rhinoObject);
          continue;
        }
        if (!ud.TempObject)
          continue;

        bool hiddenMismatch = rhinoObject.IsHidden && ud.CurrentMode != ObjectMode.Hidden;
        // Objects removed from the block are locked on purpose
        bool lockedMismatch = rhinoObject.IsLocked && !ud.WasRemoved && ud.CurrentMode != ObjectMode.Locked;

        if (hiddenMismatch || lockedMismatch)
          hiddenOrLockedObjects.Add(rhinoObject);
      }

      return hiddenOrLockedObjects.Count - originalObjectCount > 0;
    }

    // Normal or locked objects can be clicked on
    // Note, temp objects can not be locked so the tempobject doesn't need to be checked for.
    private static ObjectEnumeratorSettings NormalOrLockedObjects => new ObjectEnumeratorSettings
    {
      DeletedObjects = false,
      ActiveObjects = true,
      ReferenceObjects = true,
      LockedObjects = true,
      HiddenObjects = false,
      IncludeLights = true
    };

    // Get all undeleted objects (normal, hidden, locked)
    // NOTE, do not worry about IncludePhantoms because none of the GetXXX
    // get temporary objects and what not while in block creation mode
    private static ObjectEnumeratorSettings UndeletedObjects => new ObjectEnumeratorSettings
    {
      DeletedObjects = false,
      ActiveObjects = true,
      ReferenceObjects = true,
      HiddenObjects = true,
      LockedObjects = true,
      IncludeLights = true
    };

    #endregion

    #region Apply changes

    /// <summary>
    /// Runs the update through a scripted command and reads the result back from the field set by
    /// ApplyInPlaceEditItemChangesCommand. The field is reset to Nothing first, so a script that
    /// never reaches the callback reports Nothing.
    /// </summary>
    public Result ApplyInPlaceEditItemChanges(bool quietly)
    {
      if (IsACommandRunning(Localization.LocalizeString("Cannot update block definition while a command is running", 33), !quietly))
        return Result.Nothing;
      m_apply_in_place_edit_item_changes_command_result = Result.Nothing;
      m_apply_quietly = quietly;
      RunCommand(BlockEdit.CommandToRun.ApplyInPlaceEditItemChanges);
      // The quiet flag is cleared right after the script, so it applies to this call only.
      m_apply_quietly = false;
      return m_apply_in_place_edit_item_changes_command_result;
    }

    /// <summary>
    /// The command-side half of ApplyInPlaceEditItemChanges. It returns Nothing without an edit
    /// item, and Success only when UpdateBlock succeeds.
    /// </summary>
    public Result ApplyInPlaceEditItemChangesCommand(RunMode mode)
    {
      m_apply_in_place_edit_item_changes_command_result = Result.Nothing;
      var item = Collection.EditItem;
      if (item == null)
        return m_apply_in_place_edit_item_changes_command_result;
      if (UpdateBlock(item, m_apply_quietly))
        m_apply_in_place_edit_item_changes_command_result = Result.Success;

      return m_apply_in_place_edit_item_changes_command_result;
    }

    /// <summary>
    /// Writes the edited objects back into the definition. Tagged objects outside the edit are
    /// restored, and untagged or editable objects are transformed to block space and collected,
    /// then deleted from the model. The definition's geometry is replaced inside an undo scope, and
    /// its source archive and update type are put back.
    /// </summary>
    private bool UpdateBlock(EditItem item, bool quietly)
    {
      var doc = Document;
      if (doc is null) return false;
      
      // Finds the definition by id, skipping deleted definitions, and keeps its index for the
      // cycle checks and the modification below.
      var realBlock = doc.InstanceDefinitions.Find(item.InstanceDefinitionId, true);
      if (realBlock is null) return false;
      
      var definitionIndex = realBlock.Index;
      var rhinoObjects = doc.Objects.FindByFilter(UndeletedObjects);

      // The tag check runs only when the model has objects. An empty model goes on to the "at
      // least one object" message.
      if (rhinoObjects is not null && rhinoObjects.Length > 0)
      {
        // BlockEditUserData is the only mechanism that tells us which blocks are ones we added versus which
        // are ours to delete.
        bool hasValidUserData = rhinoObjects.Any(o => o is not null && BlockEditUserData.Get(o) is not null);
        if (!hasValidUserData)
        {
          DisplayMessage(Localization.LocalizeString("The block edit could not be applied because its edit state was lost. No changes were made.", this, 30));
          m_apply_in_place_edit_item_changes_command_result = Result.Failure;
          return false;
        }
      }

      List<RhinoObject> hiddenOrLockedObjects = new List<RhinoObject>();
      if (AnyTempObjectsHiddenOrLocked(ref hiddenOrLockedObjects))
      {
        // Quiet mode acts as if Yes were chosen: hidden or locked objects are left out and the
        // count is reported.
        var dialogResult = ShowMessageResult.Yes;
        if (quietly)
        {
          WriteCountMessage(hiddenOrLockedObjects.Count,
            Localization.LocalizeString("1 object left out of the block because it is hidden or locked.", 85),
            Localization.LocalizeString("{0} objects left out of the block because they are hidden or locked.", 86));
        }
        else
        {
          dialogResult = Dialogs.ShowMessage(
            Localization.LocalizeString(
              "The block contains hidden or locked objects. These are not supported by blocks.\n\n" +
              "Click \"Yes\" to leave objects hidden or locked and remove them from the block.\n\n" +
              "Click \"No\" to show and unlock all block objects.\n\n" +
              "Click \"Cancel\" to return to the block editor.", this, 34),
            Localization.LocalizeString("Block Edit", this, 35),
            ShowMessageButton.YesNoCancel,
            ShowMessageIcon.Question);
        }

        if (dialogResult == ShowMessageResult.Cancel)
        {
          m_apply_in_place_edit_item_changes_command_result = Result.Cancel;
          return false;
        }

        // No sets every still-hidden or still-locked object to Normal, so the loop below collects
        // them into the block.
        if (dialogResult == ShowMessageResult.No)
        {
          // show and unlock everything in the block
          foreach (var robj in hiddenOrLockedObjects)
          {
            if (!robj.IsHidden && !robj.IsLocked)
              continue;
            robj.Attributes.Mode = ObjectMode.Normal;
            robj.CommitChanges();
          }
          doc.Views.Redraw();
        }
      }


      // The inverse of the duplicate transform maps model geometry back to block space. A
      // transform that cannot be inverted falls back to identity.
      var objectXform = item.DuplicateTransform;
      if (!objectXform.TryGetInverse(out var blockResetTransform))
        blockResetTransform = Transform.Identity;
      // An orientation-reversing transform means the inverse mirrors too, so surface normals are
      // flipped below.
      bool mirrored = objectXform.SimilarityType == TransformSimilarityType.OrientationReversing;
      var col = Collection;
      // A moved insertion point becomes the new definition origin. For example, an insertion point
      // of (5,0,0) maps a point at (5,2,0) to (0,2,0). The translation is applied after the
      // inverse because it multiplies from the left.
      if (Collection.InsertionPoint != Point3d.Origin)
      {
        // Convert the world space bounding point to block space
        Point3d p = col.InsertionPoint;
        blockResetTransform = Transform.Translation(Point3d.Origin - p) * blockResetTransform;
      }

      // Watchers are off while objects are restored and deleted, and return to their earlier state
      // afterwards.
      using (new DisableEventWatcher(this))
      {
        // transform all block geometry and attributes back to block space.
        // Dimensions also need their scale adjusted by the dilation of the transform
        var objectsToApply = doc.Objects.FindByFilter(UndeletedObjects);
        List<GeometryBase> geometry = new List<GeometryBase>();
        List<ObjectAttributes> attributes = new List<ObjectAttributes>();
        foreach (var rhinoObject in objectsToApply)
        {
          BlockEditUserData ud = BlockEditUserData.Get(rhinoObject);

          // Reference objects are not part of the block; restore them to their previous state
          if (rhinoObject.IsReference)
          {
            if (ud != null)
              RestoreObjectToPreviousState(rhinoObject, ud, true);
            continue;
          }

          var workingUd = new BlockEditUserData();
          bool hasUserData = false;
          if (ud != null)
          {
            // Objects outside the edited block go back to their previous state
            if (ud.SelectedInstance || ud.CurrentMode != ObjectMode.Normal || ud.WasHidden || ud.WasLocked)
            {
              RestoreObjectToPreviousState(rhinoObject, ud, true);
              continue;
            }

            // From here on the object counts as editable block geometry. Its tag is copied before
            // it is detached.
            hasUserData = true;
            workingUd.CopyFrom(ud);

            // objects removed from the block stay in the model, so show and unlock them
            if (workingUd.WasRemoved)
            {
              rhinoObject.CommitChanges();
              rhinoObject.Document?.Objects.Show(rhinoObject, true);
              rhinoObject.Document?.Objects.Unlock(rhinoObject, true);
            }

            // The tag is removed, so the geometry written to the definition carries no edit state.
            BlockEditUserData.Detach(rhinoObject);
          }

          // Details are left in the model and never written to the definition.
          if (rhinoObject.ObjectType == ObjectType.Detail)
            continue;

          // Hidden or locked leftovers stay in the model. Untagged normal objects here (lights
          // added during the edit) are deleted, because definitions cannot hold them.
          if (!rhinoObject.IsNormal || rhinoObject.ObjectType == ObjectType.Light)
          {
            if (!hasUserData && rhinoObject.IsNormal)
              doc.Objects.Delete(rhinoObject, quietly, true);
            continue;
          }

          // Instance refs that use the edited definition would create a block cycle,
          // so leave them out of the definition
          if (rhinoObject is InstanceObject instanceRef)
          {
            var nestedDefinition = instanceRef.InstanceDefinition;
            if (nestedDefinition is not null && (item.InstanceDefinitionId == nestedDefinition.Id || nestedDefinition.UsesDefinition(definitionIndex) != 0))
            {
              if (!hasUserData && rhinoObject.IsNormal)
                doc.Objects.Delete(rhinoObject, quietly, true);
              continue;
            }
          }

          // Objects removed from the block stay in the model. Every other object is duplicated
          // into the definition lists and then deleted from the model.
          if (!workingUd.WasRemoved)
          {
            var geometryBase = rhinoObject.DuplicateGeometry();

            // The hatch's pattern scale, base point and rotation are brought into block space
            // together with its geometry.
            if (geometryBase is Hatch hatch)
            {
              hatch.ScalePattern(blockResetTransform);
              var point = hatch.BasePoint;
              point.Transform(blockResetTransform);
              hatch.BasePoint = point;

              double angle = hatch.PatternRotation;
              double cosAngle = Math.Cos(angle);
              double sinAngle = Math.Sin(angle);
              var plane = hatch.Plane;
              var offset = plane.PointAt(sinAngle, cosAngle) - plane.Origin;
              offset.Unitize();
              plane.Transform(blockResetTransform);
              sinAngle = plane.XAxis * offset;
              cosAngle = plane.YAxis * offset;
              angle = Math.Atan2(sinAngle, cosAngle);
              hatch.PatternRotation = angle;
            }

            var text = geometryBase as TextEntity;
            // Text whose dimension style is found uses the style-aware transform. Everything else,
            // including text without a style, gets a plain transform.
            var dimensionStyle = text == null ? null : doc.DimStyles.Find(text.DimensionStyleId, true);
            if (dimensionStyle != null)
            {
              text.Transform(blockResetTransform, dimensionStyle);
            }
            else
            {
              // Mirroring reverses orientation, so Brep, Mesh and SubD normals are flipped to keep
              // their faces the same way out.
              if (mirrored)
              {
                if (geometryBase is Brep b) b.Flip();
                else if (geometryBase is Mesh m) m.Flip(true, true, true, true);
                else if (geometryBase is SubD s) s.Flip();
              }
              geometryBase.Transform(blockResetTransform);
            }

            // Undoes the scale applied in CreateInstanceObject. For example, with dilation 2 a
            // DimensionScale of 2 goes back to 1.
            if (geometryBase is Dimension dimension &&
                TryGetDilation(item.DuplicateTransform, out var dilation))
            {
              dimension.DimensionScale /= dilation;
            }

            geometry.Add(geometryBase);

            var objectAttributes = rhinoObject.Attributes.Duplicate();
            // Attributes are transformed too, so their position-dependent data matches the
            // block-space geometry.
            objectAttributes.Transform(blockResetTransform);
            attributes.Add(objectAttributes);

            doc.Objects.Delete(rhinoObject, quietly, true);
          }
        }

        // Be more informative to the user here with a dialog, RH-26323
        if (geometry.Count < 1)
        {
          // The edit stays open when nothing would go into the definition. The objects handled
          // above have already been restored, detached or deleted.
          DisplayMessage(Localization.LocalizeString("The block was not modified, it must contain at least one object.", this, 36));
          return false;
        }

        // Both lists are reversed together, so geometry and attributes stay paired index by index.
        geometry.Reverse();
        attributes.Reverse();

        using (new UndoHelper(doc, this))
        {
          string src_filename = realBlock.SourceArchive;
          var updateType = realBlock.UpdateType;
          // Replaces the definition's geometry by index. Only on success are the saved source
          // archive (empty when null) and update type put back and the attribute keys
          // synchronized.
          var rc = doc.InstanceDefinitions.ModifyGeometry(definitionIndex, geometry, attributes);
          if (rc)
          {
            FileReference file_ref = FileReference.CreateFromFullPath(src_filename ?? string.Empty);
            // Restore updateType to it's previous state
            doc.InstanceDefinitions.ModifySourceArchive(definitionIndex, file_ref, updateType, false);
            AddMissingBlockAttributeKeys(doc, item.InstanceDefinitionId);
          }

          return rc;
        }
      }
    }

    // Tell RhinoCommon API that block attribute defs are updated.
    // This allows RhinoCommon API extensions to update aux data on instance objects that use this block
    private static void AddMissingBlockAttributeKeys(RhinoDoc doc, Guid definitionId)
    {
      // Passes the document and definition id to a named host callback. If no handler runs,
      // nothing happens. If it reports a positive fieldsAdded count, the count is written to the
      // command line.
      if (doc == null || definitionId == Guid.Empty)
        return;

      using (var args = new NamedParametersEventArgs())
      {
        args.Set("doc", doc.RuntimeSerialNumber);
        args.Set("idefId", definitionId);
        if (!HostUtils.ExecuteNamedCallback("AddMissingBlockAttributeKeys", args))
          return;
        if (args.TryGetInt("fieldsAdded", out var fieldsAdded) && fieldsAdded > 0)
          WriteCountMessage(fieldsAdded,
            Localization.LocalizeString("1 block attribute key added to the existing block instances.", 87),
            Localization.LocalizeString("{0} block attribute keys added to the existing block instances.", 88));
      }
    }

    private void AddObjectToRemapArray(RhinoObject sourceObject, RhinoObject newObject)
    {
      // Only instance-reference sources are recorded, so the remap list holds nested instances
      // only.
      if (sourceObject != null && newObject != null && sourceObject.ObjectType == ObjectType.InstanceReference)
        AddObjectToRemapArray(sourceObject.Id, newObject.Id);
    }

    private void AddObjectToRemapArray(Guid sourceObject, Guid newObject)
    {
      // An existing entry for the same original is updated in place instead of adding a duplicate.
      RemapInstanceRef rir = GetRemap(sourceObject, false);
      RemapInstanceRef newrir = rir ?? new RemapInstanceRef();
      newrir.Original = sourceObject;
      newrir.Remap = newObject;
      if (newrir != rir)
        m_remap_array.Add(newrir);
    }

    private RemapInstanceRef GetRemap(Guid uuid, bool isRemapId)
    {
      // isRemapId chooses whether uuid is matched against the copied id or the original id. The
      // first match wins.
      return m_remap_array.FirstOrDefault(map => (isRemapId && uuid == map.Remap) || (!isRemapId && uuid == map.Original));
    }

    /// <summary>
    /// Follows the chain to its last link. With entries A to B and B to C, GetTopRemap(A, false)
    /// returns the B to C entry. It returns null when nothing matches.
    /// </summary>
    public RemapInstanceRef GetTopRemap(Guid uuid, bool isRemapId)
    {
      RemapInstanceRef remap = null;
      for (RemapInstanceRef map = GetRemap(uuid, isRemapId); map != null; map = GetRemap(map.Remap, false))
        remap = map;
      return remap;
    }

    #endregion

    #region Adding Objects
    /// <summary>
    /// Unlike adding or removing objects, picking the insertion point does not check for a running
    /// command.
    /// </summary>
    public Result PickInsertionPoint(RunMode mode)
    {
      return RunSubCommand(mode, false, PickInsertionPointHelper);
    }
    private delegate Result RunSubCommandDelegate(RunMode mode, EditItem currentItem);
    /// <summary>
    /// Holds the sub-command flag while the helper runs, so commands it starts do not count as
    /// blocking. Without an edit item it reports the message and returns Nothing.
    /// </summary>
    private Result RunSubCommand(RunMode mode, bool checkForRunningCommand, RunSubCommandDelegate proc)
    {
      using (new InPlaceEditSubCommandFlag())
      {
        if ( checkForRunningCommand && IsACommandRunning(Localization.LocalizeString("Cannot add objects while a command is running", this, 37),
          mode == RunMode.Interactive) )
          return Result.Nothing;

        EditItem currentItem = Collection.EditItem;
        if (currentItem == null)
        {
          string line = Localization.LocalizeString("Not currently editing a block\n", this, 38);
          if (mode == RunMode.Interactive)
            DisplayMessage(line);
          else
            RhinoApp.WriteLine(line);
          return Result.Nothing;
        }
        
        return proc(mode, currentItem);
      }
    }
    /// <summary>
    /// The insertion point is stored in item space and shown in model space through
    /// DuplicateTransform. With a translation of (10,0,0), the origin is drawn at (10,0,0), and
    /// picking (12,0,0) stores (2,0,0). Pressing Enter leaves the point unchanged.
    /// </summary>
    private Result PickInsertionPointHelper(RunMode mode, EditItem currentItem)
    {
      GetPoint gp = new GetPoint();
      gp.SetCommandPrompt(Localization.LocalizeString("Insertion point", this, 39));
      gp.AcceptNothing(true);

      var p = Collection.InsertionPoint;
      p.Transform(currentItem.DuplicateTransform);
      gp.DrawLineFromPoint(p, true);
      gp.EnableDrawLineFromPoint(true);

      gp.Get();
      if (gp.Result() == GetResult.Nothing)
        return Result.Nothing;

      if (gp.CommandResult() != Result.Success)
        return gp.CommandResult();
      p = gp.Point();
      if (!currentItem.DuplicateTransform.TryGetInverse(out var inverseTransform))
        inverseTransform = Transform.Identity;
      p.Transform(inverseTransform);
      Collection.InsertionPoint = p;

      return Result.Success;
    }

    public Result AddObjects(RunMode mode)
    {
      return RunSubCommand(mode, true, AddObjectsHelper);
    }
    private Result AddObjectsHelper(RunMode mode, EditItem currentItem)
    {
      var doc = Document;
      if (doc == null)
        return Result.Failure;

      // A missing definition gives index -1 for the cycle checks below.
      var idef = doc.InstanceDefinitions.Find(currentItem.InstanceDefinitionId, true);
      int definitionIndex = idef?.Index ?? -1;

      // for the add method to work correct, we need to lock everything
      // that could be in the way. This includes all normal mode objects,
      // lock temporary objects that are not currently locked, and
      // show and unlock hidden and locked objects that were not temporary objects
      // be sure not to allow the top level item to be unlocked 
      var undeletedObjects = doc.Objects.FindByFilter(UndeletedObjects);
      foreach (var rhinoObject in undeletedObjects)
      {
        var ud = BlockEditUserData.Get(rhinoObject);
        // Untagged objects (the ones added during the edit) and temporary objects are locked,
        // while isolated originals are shown and unlocked. Only objects outside the block can then
        // be picked.
        if (ud == null)
        {
          // Lock any object that doesn't already have UserData associated with it.
          if (rhinoObject.IsLocked == false)
          {
            rhinoObject.CommitChanges();
            doc.Objects.Lock(rhinoObject, true);
          }
          continue;
        }

        // Lights keep their state and are never offered for adding.
        if (rhinoObject.ObjectType == ObjectType.Light)
          continue; // block definitions do not support lights
        if (rhinoObject.IsLocked == false && ud.TempObject)
        {
          rhinoObject.CommitChanges();
          doc.Objects.Lock(rhinoObject, true);
        }
        else if (ud.CurrentMode != ObjectMode.Normal &&
          ud.TempObject == false &&
          ud.SelectedInstance == false &&
          ud.WasHidden == false &&
          ud.WasLocked == false &&
          rhinoObject.Id != currentItem.ReferenceId)
        {
          // don't worry about trapping this hide/unlock because it will result
          // in objects that were hidden to be visible

          // IMPORTANT: Do not unlock instance refs the user previously locked because they
          // were recursive instances. Unlocking these will allow the user to edit the block
          // while in the middle of editing it, which we don't want.

          if (rhinoObject.ObjectType == ObjectType.InstanceReference)
          {
            if (rhinoObject is InstanceObject instanceRef)
            {
              var nestedDefinition = instanceRef.InstanceDefinition;
              // OK, we've found a recursive ref(A->A) or a reference to a nested item and
              // a user recursive tree that ends up at any item we're supposed to be editing (A->B->A)
              if (nestedDefinition != null && currentItem.InstanceDefinitionId == nestedDefinition.Id ||
                  nestedDefinition != null && nestedDefinition.UsesDefinition(definitionIndex) != 0)
              {
                // don't unlock or show these recursive instance refs. Doing so exposes the
                // user to editing something that is being edited
                continue;
              }
            }
          }

          rhinoObject.CommitChanges();
          rhinoObject.Document?.Objects.Show(rhinoObject, true);
          rhinoObject.Document?.Objects.Unlock(rhinoObject, true);
        }
      }

      // Force a redraw so that everything is visually synced before the next add operation
      // after this add operation
      doc.Views.Redraw();

      // Disposing the helper re-isolates tagged objects and unlocks everything else, whether or
      // not the selection finishes.
      using (new AddObjectesDisposableHelper(doc))
      {
        var gs = new GetObject();
        gs.SetCommandPrompt(Localization.LocalizeString("Select objects to add to block", this, 40));
        // Lights, grips, details, phantoms and clipping planes cannot be picked for the block.
        var filter = ObjectType.AnyObject & ~(ObjectType.Light | ObjectType.Grip | ObjectType.Detail | ObjectType.Phantom | ObjectType.ClipPlane);
        gs.GeometryFilter = filter;
        gs.AcceptNothing(true);
        gs.SubObjectSelect = false;
        gs.ReferenceObjectSelect = false;
        gs.GroupSelect = true;

        OptionToggle opCopy = new OptionToggle(BlockEditPlugIn.CopyAddedObjects, Localization.LocalizeCommandOptionValue("No", 69), Localization.LocalizeCommandOptionValue("Yes", 70));
        // The loop asks again after the Copy toggle is clicked. GetMultiple(1, 0) needs at least
        // one object and sets no upper limit.
        do
        {
          gs.ClearCommandOptions();
          gs.AddOptionToggle(Localization.LocalizeCommandOptionName("Copy", 68), ref opCopy);
          gs.GetMultiple(1, 0);
          if (gs.Result() == GetResult.Nothing)
            return Result.Nothing;
          if (gs.CommandResult() != Result.Success)
            return gs.CommandResult();
        } while (gs.Result() == GetResult.Option);

        // The Copy choice is stored for the next use.
        bool lastToggleValue = opCopy.CurrentValue;
        BlockEditPlugIn.CopyAddedObjects = lastToggleValue;

        foreach (ObjRef objRef in gs.Objects())
        {
          var rhinoObject = objRef.Object();
          if (rhinoObject == null)
            continue;

          if (rhinoObject.ObjectType == ObjectType.Light)
            continue; // block definitions do not support lights
          // Instances of the edited definition, or of one that uses it, are skipped so that no
          // cycle is created.
          if (rhinoObject.ObjectType == ObjectType.InstanceReference)
          {
            if (rhinoObject is InstanceObject instanceRef)
            {
              var nestedDefinition = instanceRef.InstanceDefinition;
              // OK, we've found a recursive ref(A->A) or a reference to a nested item and
              // a user recursive tree that ends up at any item we're supposed to be editing (A->B->A)
              if (nestedDefinition != null && currentItem.InstanceDefinitionId == nestedDefinition.Id ||
                  nestedDefinition != null && nestedDefinition.UsesDefinition(definitionIndex) != 0)
              {
                continue;
              }
            }
          }

          // duplicate geometry or create new instance there and attach userdata to it
          var geometry = rhinoObject.DuplicateGeometry();
          bool added = false;
          if (geometry != null)
          {
            ObjectAttributes attributes = rhinoObject.Attributes.Duplicate();

            // until we figure out how we want to expose this, default all new geometry to normal mode
            BlockEditUserData.Detach(attributes);

            // For editing purposes, these blocks will all start out as being normal, so
            // don't bother populating the attribute's display order field, just yet.
            attributes.Mode = ObjectMode.Normal;

            var instanceRef = rhinoObject as InstanceObject;

            try
            {
              // Instances are re-added by definition index with their own transform, and anything
              // else is added as plain geometry.
              if (instanceRef == null)
#pragma warning disable CS0618 // Type or member is obsolete
                added = doc.Objects.Add(geometry, attributes) != Guid.Empty;
#pragma warning restore CS0618 // Type or member is obsolete
              else
              {
                var idefRef = instanceRef.InstanceDefinition;
                added = doc.Objects.AddInstanceObject(idefRef.Index, instanceRef.InstanceXform, attributes) != Guid.Empty;
              }
            }
            catch (Exception)
            {
              // On failure the duplicate is released and added stays false, so the source object
              // is kept.
              geometry.Dispose();
            }
          }

          // deselect the source object
          rhinoObject.Select(false);

          // don't place the objects in the model if they have been added to the editing object, move or copy original
          if (added && lastToggleValue == false)
          {
            doc.Objects.Delete(rhinoObject, true);
          }
        }

        doc.Views.Redraw();
        return Result.Success;
      }
    }

    /// <summary>
    /// Holds only the document serial number and resolves the document on demand, so a document
    /// that has closed comes back as null.
    /// </summary>
    private class AddObjectesDisposableHelper : IDisposable
    {
      private uint m_doc_sn;
      public AddObjectesDisposableHelper(RhinoDoc doc)
      {
        Doc = doc;
      }

      public void Dispose()
      {
        var rhinoObjects = Doc.Objects.FindByFilter(UndeletedObjects);
        foreach (var rhinoObject in rhinoObjects)
        {
          var ud = BlockEditUserData.Get(rhinoObject);
          // Tagged objects in Locked or Hidden mode are re-isolated. Any other locked object,
          // including the block geometry locked before the selection, is shown and unlocked.
          if (ud is not null && ud.CurrentMode is ObjectMode.Locked or ObjectMode.Hidden)
            ReapplyIsolation(rhinoObject, ud);
          else if (rhinoObject.IsLocked)
          {
            rhinoObject.CommitChanges();
            rhinoObject.Document?.Objects.Show(rhinoObject, true);
            rhinoObject.Document?.Objects.Unlock(rhinoObject, true);
          }
        }
        Doc.Views.Redraw();
      }

      private RhinoDoc Doc
      {
        get { return m_doc_sn != 0 ? RhinoDoc.FromRuntimeSerialNumber(m_doc_sn) : null; }
        set { m_doc_sn = value == null ? 0 : value.RuntimeSerialNumber; }
      }
    }
    #endregion

    #region Removing Objects
    public Result RemoveObjects(RunMode mode)
    {
      return RunSubCommand(mode, true, RemoveObjectsHelper);
    }

    /// <summary>
    /// Each picked object is tagged as removed, keeping its earlier tag values, then committed and
    /// locked. Removing a nested instance also drops its child EditItem and reloads the tree.
    /// </summary>
    private Result RemoveObjectsHelper(RunMode mode, EditItem currentItem)
    {

      GetObject gs = new GetObject();
      gs.SetCommandPrompt(Localization.LocalizeString("Select objects to remove from block", this, 41));
      gs.AcceptNothing(true);
      do
      {
        gs.GetMultiple(1, 0);
        if (gs.Result() == GetResult.Nothing)
          return Result.Nothing;
        if (gs.CommandResult() != Result.Success)
          return gs.CommandResult();
      } while (gs.Result() == GetResult.Option);

      bool instanceWasRemoved = false;
      foreach (ObjRef objRef in gs.Objects())
      {
        var rhinoObject = objRef.Object();
        if (rhinoObject == null)
          continue;

        BlockEditUserData ud = BlockEditUserData.Get(rhinoObject);

        bool selectedInstance = false;
        bool tempObject = false;
        ObjectMode currentMode = ObjectMode.Normal;

        // An untagged object is linked to the current item's reference and gets Normal mode.
        Guid instanceId = currentItem.ReferenceId;
        if (ud != null)
        {
          selectedInstance = ud.SelectedInstance;
          tempObject = ud.TempObject;
          currentMode = ud.CurrentMode;
          instanceId = ud.InstanceId;
          // Did object that created this geometry provide a InstanceDef Guid that matches our own identity?
          if (RemoveInstanceDef(currentItem, instanceId, rhinoObject as InstanceObject))
            instanceWasRemoved = true;
        }

        // Attach the same UD that was on the object so that things that can be
        // removed in the current editing mode (unlocked) appear normal once they
        // are out for editing.
        // This is critical to the way updates work
        BlockEditUserData.Attach(rhinoObject, selectedInstance, tempObject, currentMode, true, instanceId, ud?.EditItemId ?? Guid.Empty);
        // The new tag takes effect only after the commit, which comes before the lock.
        rhinoObject.CommitChanges();
        // This is key: when we remove an item from a block below we might remove the last
        // object of a block instance and the block instance will be deleted. To track
        // going back, we have to lock the object so it doesn't get removed.
        rhinoObject.Document?.Objects.Lock(rhinoObject, true);
      }

      Document.Views.Redraw();
      // Reload tree since removeInstanceDef actually removes node from tree now
      if (instanceWasRemoved)
        EditForm?.ReloadTree();
      return Result.Success;
    }

    /// <summary>
    /// Searches only the direct children of the item, removes the first one whose ReferenceId
    /// matches and returns true. The instance is only checked for null.
    /// </summary>
    private bool RemoveInstanceDef(EditItem item, Guid refId, InstanceObject instance)
    {
      if (instance == null || item == null)
        return false;

      foreach (EditItem child in item.Children.OfType<EditItem>())
      {
        if (child.ReferenceId == refId)
        {
          item.Children.Remove(child);
          return true;
        }
      }

      return false;
    }
    #endregion

    #region Undos
    /// <summary>
    /// Set from the document's next undo serial when an edit begins. OnUndoRedo compares undo
    /// records with StartingUndoRecordSerialNumber.
    /// </summary>
    public uint NextUndoRecordSerialNumber { get; set; }

    public uint StartingUndoRecordSerialNumber { get; set; }

    public bool InPlaceEditIsRunning => m_in_place_edit;

    /// <summary>
    /// Set when edit state is read in with a file, and used once by OnEndOpenDocument.
    /// </summary>
    public EditItemCollection ReadCollection
    {
      get => m_read_collection;
      set => m_read_collection = value;
    }
    #endregion

    /// <summary>
    /// Turns the watchers off for a scope and turns them back on only if they were on before. In
    /// nested use the inner scope finds them off and leaves them off, and only the outer scope
    /// re-enables them.
    /// </summary>
    private class DisableEventWatcher : IDisposable
    {
      private readonly bool m_was_enabled;
      private readonly Editor m_editor;
      public DisableEventWatcher(Editor editor)
      {
        m_editor = editor;
        m_was_enabled = editor.m_event_watchers_enabled;
        m_editor.DisableEventWatchers();
      }

      public void Dispose()
      {
        if (m_was_enabled)
          m_editor.EnableEventWatchers();
      }
    }

    /// <summary>
    /// Scope for BeginInPlaceEdit. Construction clears the remap list and the collection and sets
    /// both running flags. Dispose clears the session and redraws unless Success was set, and
    /// always clears the begin-command flag.
    /// </summary>
    private class InPlaceEditHelper : IDisposable
    {
      private readonly Editor m_editor;
      public InPlaceEditHelper(Editor editor)
      {
        m_editor = editor;
        m_editor.m_remap_array.Clear();
        m_editor.Collection.Reset();
        m_editor.m_in_place_edit = true;
        m_editor.m_in_in_place_edit_run_command = true;
      }

      public void Dispose()
      {
        if (!Success)
        {
          m_editor.m_in_place_edit = false;
          m_editor.ClearInPlaceEditCollection();
          var doc = Doc;
          doc?.Views.Redraw();
        }

        // Cleared in every case, so IsCommandRunning counts a single command as blocking again
        // once the begin scope ends.
        m_editor.m_in_in_place_edit_run_command = false;
      }

      private RhinoDoc Doc => m_editor.Document;
      /// <summary>
      /// Only the owning code can set it. Dispose reads it through the private getter.
      /// </summary>
      public bool Success { private get; set; }
    }
  }
}
