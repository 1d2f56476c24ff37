/*
 * Starts, jumps within, or closes an in-place block edit through the per-document Editor. An
 * interactive run while an edit is open either moves the edit form to a picked nested block or
 * just reports that editing is already running. A scripted run offers Open, SaveAndClose and
 * DiscardAndCancel. Open and fresh runs fall through to Editor.BeginInPlaceEdit, which can return
 * a linked instance id by ref; the command then stores the document serial number and mode and
 * retries on the next Idle event with linked editing forced. A failed start tells the editor the
 * form closed.
 */
using System;
using System.Runtime.InteropServices;
using BlockEdit.UI;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;

namespace BlockEdit.Commands
{
  [Guid("dd171fc6-2b66-468c-870c-687fa0617da5")]
  [CommandStyle(Style.NotUndoable)]
  public class BlockEditCommand : Command
  {
    /// <summary>
    /// Document serial number and run mode captured for the deferred Idle retry; meaningful only
    /// while RhinoAppOnIdle is subscribed.
    /// </summary>
    private uint _runCommandDocSn;
    private RunMode _runCommandMode;
    /// <summary>
    /// Set by BeginInPlaceEdit through a ref argument. A non-empty value after a successful run
    /// schedules the Idle retry, and ClearIdleHook resets it to Empty.
    /// </summary>
    private Guid _linkedInstanceToEdit = Guid.Empty;

    public BlockEditCommand()
    {
      Instance = this;
    }

    public static BlockEditCommand Instance { get; private set; }

    /// <summary>
    /// Does nothing until a BlockEditCommand has been constructed and stored in Instance.
    /// </summary>
    public static void DoHelp()
    {
      if (Instance != null)
        RhinoHelp.Show("commands/blockedit.htm");
    }

    public override string EnglishName => LOC.COMMANDNAME(nameof(BlockEdit));

    /// <summary>
    /// True only while a scripted close option is closing the form, and reset at the start of every
    /// run.
    /// </summary>
    public bool InCloseOption { get; set; }

    /// <summary>
    /// True only while the edit form is switched to a nested item, as the comment below explains.
    /// </summary>
    public bool InSubEditOption { get; set; }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      InCloseOption = false;

      // The remaining code assumes doc is not null
      if (doc == null)
        return Result.Failure;

      if (mode == RunMode.Interactive)
      {
        var editor = Editor.GetEditor(doc.RuntimeSerialNumber);
        if (editor is {InPlaceEditIsRunning: true})
        {
          // If the user picked a block instance that is a child of a multiple level
          // edit, open the edit window for the instance definition
          if (editor.GetBlockToEdit(mode, false, out var instance) == Result.Success && instance != null)
          {
            var userData = BlockEditUserData.Get(instance);
            if (userData != null)
            {
              var instanceId = userData.InstanceId;
              // Lookup order is the edit item id stored in the user data, then a reference under
              // the current edit item, then any item referencing the instance id; the first
              // non-null result wins.
              var item = editor.Collection.ItemFromUuid(userData.EditItemId) ??
                         editor.Collection.EditItem?.FindRefItem(instanceId) ??
                         editor.Collection.ItemFromIRefUuid(instanceId);
              if (item != null)
              {
                InSubEditOption = true; // avoid user data tests that will ask to close the main edit block
                doc.Objects.UnselectAll(); // force a redraw to avoid artifacts
                editor.EditForm.SetSelectedItem(item); // avoid recursion into BlockEdit()
                InSubEditOption = false;
                return Result.Success;
              }
            }
          }
          // Reached when the pick fails, the instance has no block edit user data, or no matching
          // item exists.
          RhinoApp.WriteLine(Localization.LocalizeString("BlockEdit already running.", 72));
          return Result.Success;
        }
      }

      // A cancelled or failed option prompt returns its own result unchanged.
      if (mode == RunMode.Scripted)
      {
        var go = new GetOption();
        go.SetCommandPrompt(Localization.LocalizeString("Choose block edit option", 73));
        var openOption = go.AddOption(Localization.LocalizeCommandOptionName("Open", 75));
        var closeAndSaveOption = go.AddOption(Localization.LocalizeCommandOptionName("SaveAndClose", 76));
        var closeAndCancelOption = go.AddOption(Localization.LocalizeCommandOptionName("DiscardAndCancel", 77));
        go.Get();
        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        var option = go.Option();
        if (option == null)
          return Result.Failure;
        // Open only rejects an edit that is already running; otherwise it falls through to the
        // shared start path below.
        if (option.Index == openOption)
        {
          var editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
          if (editor is {InPlaceEditIsRunning: true})
          {
            RhinoApp.WriteLine(Localization.LocalizeString("BlockEdit already running.", 74));
            return Result.Success;
          }
        }
        else if (option.Index == closeAndSaveOption)
        {
          var editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
          if (editor == null || !editor.InPlaceEditIsRunning)
            return Result.Failure;
          var form = BlockEditForm.TryGet(doc.RuntimeSerialNumber);
          if (form == null)
            return Result.Failure;
          // The flag is raised for the duration of ApplyAndClose(true) and dropped right after.
          InCloseOption = true;
          form.ApplyAndClose(true);
          InCloseOption = false;
          return Result.Success;
        }
        else if (option.Index == closeAndCancelOption)
        {
          var editor = Editor.GetOrCreateEditor(doc.RuntimeSerialNumber);
          if (editor == null || !editor.InPlaceEditIsRunning)
            return Result.Failure;
          var form = BlockEditForm.TryGet(doc.RuntimeSerialNumber);
          if (form == null)
            return Result.Failure;
          InCloseOption = true;
          // Close without ApplyAndClose, so the edit is discarded rather than saved.
          form.Close();
          InCloseOption = false;
          return Result.Success;
        }
      }

      // Drops any retry left by an earlier run, which also resets the linked id to Empty before
      // BeginInPlaceEdit sees it.
      ClearIdleHook();
      // On Windows the first attempt already forces linked-block editing; elsewhere it does not,
      // while the Idle retry always does.
      var rc = RunCommandHelper(doc, mode, HostUtils.RunningOnWindows, ref _linkedInstanceToEdit);
      if (rc == Result.Success)
      {
        // A successful start that produced a linked instance id finishes later, once Rhino is
        // idle.
        if (_linkedInstanceToEdit != Guid.Empty)
        {
          _runCommandDocSn = doc.RuntimeSerialNumber;
          _runCommandMode = mode;
          RhinoApp.Idle += RhinoAppOnIdle;
          return rc;
        }
        return rc;
      }
      // Any non-success result, Cancel included, is reported to the editor as the form closing,
      // with false.
      var ed = Editor.GetOrCreateEditor(doc?.RuntimeSerialNumber ?? 0);
      ed?.BlockEditFormClosed(false);
      return rc;
    }

    /// <summary>
    /// Returns Failure when no editor is obtained; a null doc maps to serial number 0.
    /// </summary>
    private Result RunCommandHelper(RhinoDoc doc, RunMode mode, bool forceEditLinkedBlock, ref Guid instanceObjectId)
    {
      var editor = Editor.GetOrCreateEditor(doc?.RuntimeSerialNumber ?? 0);
      if (editor != null)
      {
        return editor.BeginInPlaceEdit(mode, forceEditLinkedBlock, ref instanceObjectId);
      }
      return Result.Failure;
    }

    private void ClearIdleHook()
    {
      RhinoApp.Idle -= RhinoAppOnIdle;
      _runCommandDocSn = 0;
      _linkedInstanceToEdit = Guid.Empty;
    }

    /// <summary>
    /// One-shot handler. It copies the serial number and id first because ClearIdleHook zeroes them
    /// and unsubscribes, then retries only when no command is running, ignoring the result.
    /// </summary>
    private void RhinoAppOnIdle(object sender, EventArgs e)
    {
      var doc = RhinoDoc.FromRuntimeSerialNumber(_runCommandDocSn);
      var guid = _linkedInstanceToEdit;
      ClearIdleHook();
      if (!InCommand())
        RunCommandHelper(doc, _runCommandMode, true, ref guid);
    }
  }
}
