/*
 * Keeps one editor's session state. The constructor restores the saved language spec, project and
 * open codes from the workspace, and ReturnWorkspace writes them back. It tracks an EditorState
 * that moves between idle, editing, restoring, busy, debugging and other execute states. What
 * changed is recorded as StateScope bit flags in a single reused StateChange. Each Trigger method
 * updates the state or per-code overrides, sets the matching flags and then calls Trigger. Editors
 * sharing an EditorGroup learn of each other's runs through the RCE group execute events, which
 * the constructor subscribes and Dispose removes.
 */
#region

using System.ComponentModel;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Models;

#endregion

namespace RhinoCodeEditor.Editor;

/// <summary>
/// The order of the EditorState values matters. TrySetEditOrIdleState and the restore and execute
/// methods compare states with &lt;, &lt;= and &gt;=, so reordering that enum changes which
/// transitions are allowed.
/// </summary>
internal class RCEState : WorkspaceProperty<StateScope, IStateChange>, IState
{
  /// <summary>
  /// One change record is reused for the whole life of this state. Every Trigger method sets flags
  /// on it instead of creating a new one, and its Reset clears both the editor-level and the
  /// per-code bits.
  /// </summary>
  private readonly StateChange _change = new();
  protected readonly IEditor m_model;
  /// <summary>
  /// Tags the error messages this instance pushes, such as failures to open the saved project or
  /// codes, so they share one identity per editor state.
  /// </summary>
  protected readonly Guid m_errId = Guid.NewGuid();
  private EditorState _state;
  private LibraryAspectSearchCriteria _explorerSearchCriteria = LibraryAspectSearchCriteria.None;
  private HelpTrayCriteria _helpCriteria = HelpTrayCriteria.None;
  private bool _showPrivateScope;

  public RCEState(RCE rce, Workspace workspace, IEditor model) : base(workspace)
  {
    m_model = model;
    // Debug controls must begin first, because each restored snapshot below is created with
    // m_model.Codes.DebugControls. ReturnWorkspace drops them again after removing the codes.
    m_model.Codes.BeginDebugControls();

    void NotifyError(string message)
    {
      m_model.Prompts.Messages.Push(new Message(m_errId, message, MessageKind.Error));
    }

    // The initial state, language spec, explorer directory and templates directory are all flagged
    // as changed, so listeners see them as changed on the first Trigger.
    _change.StateChanged = true;
    EditorGroup = rce.LaunchOptions.RunGroup;

    // Consume language specification.
    LanguageSpec = workspace.State.LanguageSpec;

    if (rce.LaunchOptions.LanguageSpec != LanguageSpec.Any)
    {
      // A language spec given at launch overrides the last saved language spec,
      // this may or may not match the last code in the editor.
      LanguageSpec = rce.LaunchOptions.LanguageSpec;
    }

    _change.LanguageSpecChanged = true;

    // Only a main editor restores a project; other editor models go straight to the saved codes. A
    // null storage is skipped without any message. A null project, a missing project server or any
    // other exception is logged and shown as one error message, and construction continues.
    if (m_model is IMainEditor mainModel)
    {
      // Consume project root directory.
      var projectUri = m_workspace.State.Project;

      if (projectUri is not null)
      {
        var projectStorage = RhinoCode.StorageSites.CreateStorage(projectUri);

        if (projectStorage is not null)
        {
          try
          {
            var project = RhinoCode.ProjectServers.CreateProject(projectStorage);

            if (project is not null)
            {
              mainModel.Projects.Current = mainModel.Projects.CreateStateProject(project);
              _change.ActiveProjectChanged = true;
            }
            else
            {
              RhinoCode.Logger.Error($"Error creating project from uri @ {projectUri}");
              NotifyError("Error opening project");
            }
          }
          catch (ProjectServerNotFoundException e)
          {
            RhinoCode.Logger.Error($"Project server missing | {e}");
            NotifyError("Error opening project");
          }
          catch (Exception e)
          {
            RhinoCode.Logger.Error($"Error opening project | {e}");
            NotifyError("Error opening project");
          }
        }
      }
    }

    // Consume all saved codes.
    foreach (var snapshot in m_workspace.State.Codes)
    {
      // Snapshots whose language spec does not match are skipped with a warning. ReturnWorkspace
      // rewrites the saved codes from the loaded ones, so a skipped snapshot is not written back.
      // If one code fails to be created, the failure is logged and reported, but the other codes
      // still load.
      if (LanguageSpec.Matches(snapshot.LanguageSpec))
      {
        try
        {
          var code     = snapshot.CreateCode(m_model.Codes.DebugControls);
          var codeItem = m_model.Codes.CreateStateCode(this, code);
          m_model.Codes.Add(codeItem);
        }
        catch (Exception e)
        {
          RhinoCode.Logger.Error($"Error creating code | {e}");
          NotifyError("Error opening code");
        }
      }
      else
      {
        RhinoCode.Logger.Warn($"Code \"{snapshot}\" does not match state language spec.");
      }
    }

    // Find active code.
    var current = m_model.Codes.LastOrDefault();

    // The saved index is used only when it falls inside the loaded list; otherwise the last code
    // stays current. With three codes loaded, index 1 selects the second code, while index 5 or -1
    // leaves the third. The index counts loaded codes, so snapshots skipped above shift the
    // positions.
    if (m_workspace.State.ActiveCodeIndex is { } activeIndex)
    {
      if (activeIndex >= 0 && activeIndex <= m_model.Codes.Count - 1)
      {
        current = m_model.Codes.ElementAt(activeIndex);
      }
    }

    // With no codes loaded, the current code is left unset and CurrentState keeps its initial
    // value.
    if (m_model.Codes.Any())
    {
      m_model.Codes.Current = current!;
      _change.ActiveCodeChanged = true;
      CurrentState = EditorState.EditingCode;
    }

    _change.ExplorerDirectoryChanged  = true;
    _change.TemplatesDirectoryChanged = true;

    // These events on RCE and RhinoCode.Platforms hold references to this instance until Dispose
    // removes the handlers.
    RCE.GroupBeginExecute += OnGroupBeginExecute;
    RCE.GroupEndExecute   += OnGroupEndExecute;
    RhinoCode.Platforms.Registered += OnPlatformsChanged;
  }

  public Guid EditorGroup { get; }

  public LanguageSpec LanguageSpec { get; }

  /// <summary>
  /// The setter writes StateChanged as whether the value actually changed. Assigning the current
  /// value again therefore clears a StateChanged flag set earlier, rather than leaving it set.
  /// </summary>
  public EditorState CurrentState
  {
    get => _state;
    private set
    {
      var changed = _state != value;
      _state                 = value;
      _change.StateChanged = changed;
    }
  }

  /// <summary>
  /// Exposes the same _change instance, so readers see the flags accumulated across calls.
  /// </summary>
  public override IStateChange CurrentChange
  {
    get => _change;
  }

  /// <summary>
  /// Set only by the group handlers below, for runs started by another workspace in the same group;
  /// this editor's own runs leave it untouched.
  /// </summary>
  public bool IsGroupExecuting { get; private set; }

  /// <summary>
  /// Waits only when a specific spec is given and QueryAwaiting returns at least one registered
  /// language for it; otherwise it returns at once without triggering. While waiting, the editor
  /// shows Busy. Afterwards the previous state comes back and LanguagesReadyChanged is flagged.
  /// </summary>
  public async Task WaitLanguageReadyAsync(LanguageSpec spec, LanguageQueryResponder responder)
  {
    if (spec != LanguageSpec.Any && RhinoCode.Languages.QueryRegistered().QueryAwaiting(spec).Any())
    {
      // The state is captured before going Busy so that the same state returns once the languages
      // are ready. Any state set by other calls during the await is overwritten by this saved
      // value.
      var prevState = CurrentState;
      CurrentState = EditorState.Busy;
      Trigger();
      await RhinoCode.Languages.WaitStatusCompleteAsync(spec, responder);

      _change.LanguagesReadyChanged = true;
      CurrentState                  = prevState;
      Trigger();
    }
  }

  /// <summary>
  /// Succeeds only from states ordered at or below EditingCode, so any higher-ordered state is
  /// never replaced here. When it succeeds it picks EditingCode if any code is open and Idle
  /// otherwise. It does not call Trigger.
  /// </summary>
  public bool TrySetEditOrIdleState()
  {
    if (CurrentState <= EditorState.EditingCode)
    {
      SetEditOrIdleState();
      return true;
    }

    return false;
  }

  /// <summary>
  /// Shared by TrySetEditOrIdleState and the parameterless end methods; it applies no ordering
  /// check of its own.
  /// </summary>
  private void SetEditOrIdleState()
  {
    CurrentState = m_model.Codes.Count > 0
      ? EditorState.EditingCode
      : EditorState.Idle;
  }

  public bool HasExplorerDirectory
  {
    get => ExplorerDirectory is not null;
  }

  public bool HasTemplatesDirectory
  {
    get => TemplatesDirectory is not null;
  }

  /// <summary>
  /// Reads and writes go straight to the workspace state, so the folder outlives ReturnWorkspace.
  /// Assigning null stores null, and HasExplorerDirectory then becomes false.
  /// </summary>
  public Uri? ExplorerDirectory
  {
    get => m_workspace.State.ExplorerFolder;
    set
    {
      m_workspace.State.ExplorerFolder = value!;
      _change.ExplorerDirectoryChanged = true;
      Trigger();
    }
  }

  /// <summary>
  /// Same pattern as ExplorerDirectory, backed by the workspace's templates folder and its own
  /// change flag.
  /// </summary>
  public Uri? TemplatesDirectory
  {
    get => m_workspace.State.TemplatesFolder;
    set
    {
      m_workspace.State.TemplatesFolder = value!;
      _change.TemplatesDirectoryChanged = true;
      Trigger();
    }
  }

  public LibraryAspectSearchCriteria ActiveExplorerSearchCriteria
  {
    get => _explorerSearchCriteria;
  }

  public HelpTrayCriteria ActiveHelpSearchCriteria
  {
    get => _helpCriteria;
  }

  /// <summary>
  /// Explorer and help criteria each raise their own flag. Neither sets SearchCriteriaChanged,
  /// which is a separate bit.
  /// </summary>
  public void SetExplorerSearchCriteria(LibraryAspectSearchCriteria criteria)
  {
    _explorerSearchCriteria          = criteria;
    _change.ExplorerSearchCriteriaChanged = true;
    Trigger();
  }

  public void SetHelpSearchCriteria(HelpTrayCriteria criteria)
  {
    _helpCriteria                 = criteria;
    _change.HelpSearchCriteriaChanged = true;
    Trigger();
  }

  /// <summary>
  /// The flag is raised and Trigger is called even when the value is unchanged.
  /// </summary>
  public bool ShowPrivateScopeVariables
  {
    get => _showPrivateScope;
    set
    {
      _showPrivateScope           = value;
      _change.DebuggerViewChanged = true;
      Trigger();
    }
  }

  public bool HasRecentCodes
  {
    get => m_workspace.RecentCodes.Count > 0;
  }

  /// <summary>
  /// Returns a new array, so later changes to the workspace's recent list do not appear in an array
  /// already handed out.
  /// </summary>
  public IEnumerable<RecentCode> GetRecentCodes()
  {
    return m_workspace.RecentCodes.ToArray();
  }

  /// <summary>
  /// Clears the workspace's recent list, asks RCE to refresh the workspace with this id, and then
  /// triggers with WorkspaceChanged set.
  /// </summary>
  public void ResetRecentCodes()
  {
    _change.WorkspaceChanged      = true;
    m_workspace.RecentCodes.Clear();
    RCE.RefreshWorkspace(m_workspace.Id);
    Trigger();
  }

  /// <summary>
  /// Mirrors the constructor by writing the project URI, the current code index and one snapshot
  /// per open code back to the workspace state. For a main editor, the project is closed once its
  /// URI is read; any other editor writes null for the project. Refresh then runs with no codes
  /// open, so it can only settle on Idle.
  /// </summary>
  public override void ReturnWorkspace()
  {
    Uri? project = null;

    if (m_model is IMainEditor mainModel)
    {
      var storage = mainModel.Projects.Current?.Project.Storage;
      if (storage is not null)
      {
        project = storage.Uri;
      }

      mainModel.Projects.CloseProject();
    }

    // The index and the snapshots must be taken before RemoveAll empties the list; afterwards
    // there is nothing left to index or snapshot.
    var activeIndex = m_model.Codes.CurrentIndex;
    var snapshots = m_model.Codes
      .Select(sc => new Snapshot(sc.Code))
      .ToArray();

    m_model.Codes.RemoveAll();
    m_model.Codes.DropDebugControls();
    
    m_workspace.State.Project         = project;
    m_workspace.State.ActiveCodeIndex = activeIndex;
    m_workspace.State.Codes           = snapshots;

    Refresh();
  }

  /// <summary>
  ///   Refresh the state to update UI matching current state.
  /// </summary>
  public void Refresh()
  {
    // All over an empty set is true, so a spec with no matching languages counts as ready. For
    // example, in state None with one matching language still loading, the state is left alone and
    // only Trigger runs.
    var reset = RhinoCode.Languages.WherePasses(LanguageSpec).All(l => l.Status.IsReady);

    if (CurrentState != EditorState.None || reset)
    {
      TrySetEditOrIdleState();
    }

    Trigger();
  }

  #region Triggers

  /// <summary>
  /// Adds the given scope bits to the pending change without clearing earlier ones, then triggers.
  /// </summary>
  public void Trigger(StateScope scope)
  {
    _change.SetScope(scope);
    Trigger();
  }

  /////////////////////// Trigger[operation] editor state

  #region Restore

  public void TriggerBeginRestore()
  {
    // Enters restoring only from states ordered below RestoringCode, so a second begin while
    // already restoring does nothing.
    if (CurrentState < EditorState.RestoringCode)
    {
      CurrentState = EditorState.RestoringCode;
      Trigger();
    }
  }

  /// <summary>
  /// Also gives the code read-only and lock overrides for the length of the restore;
  /// TriggerEndRestore(ICodeItem) clears both. The explicit cast throws if the item is not a
  /// CodeItem, even when the state check would fail.
  /// </summary>
  public void TriggerBeginRestore(ICodeItem stateCode)
  {
    var code = (CodeItem)stateCode;

    if (CurrentState < EditorState.RestoringCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      code.SetReadOnlyOverride(true);
      _change.CodeChange.ReadonlyChanged = true;
      code.SetLockOverride(true);
      _change.CodeChange.LockChanged = true;

      CurrentState = EditorState.RestoringCode;
      Trigger();
    }
  }

  /// <summary>
  /// Leaves the state alone unless it is RestoringCode. It then returns to editing or idle,
  /// depending on whether codes are open.
  /// </summary>
  public void TriggerEndRestore()
  {
    if (EditorState.RestoringCode == CurrentState)
    {
      SetEditOrIdleState();
      Trigger();
    }
  }

  /// <summary>
  /// Unlike the parameterless form, this always returns to EditingCode, even when no codes are
  /// open.
  /// </summary>
  public void TriggerEndRestore(ICodeItem stateCode)
  {
    var code = (CodeItem)stateCode;

    if (EditorState.RestoringCode == CurrentState)
    {
      _change.CodeChange.Set(stateCode.Code);
      code.SetReadOnlyOverride(false);
      _change.CodeChange.ReadonlyChanged = true;
      code.SetLockOverride(false);
      _change.CodeChange.LockChanged = true;

      if (CurrentState != EditorState.EditingCode)
      {
        CurrentState = EditorState.EditingCode;
      }

      Trigger();
    }
  }

  #endregion

  #region Execute

  /// <summary>
  /// Ignored when the state is DebuggingCode or above. The given state is cast to int for BeginRun.
  /// RCE announces the group run with this workspace's id, which this editor's own group handler
  /// skips.
  /// </summary>
  public void TriggerBeginExecute(EditorState state)
  {
    if (CurrentState < EditorState.DebuggingCode)
    {
      CurrentState = state;
      m_model.Codes.BeginRun((int)state);
      RCE.OnGroupBeginExecute(EditorGroup, m_workspace.Id);
      Trigger();
    }
  }

  /// <summary>
  /// Also resets the code's locked debugger contexts and sets read-only and lock overrides before
  /// the state changes; TriggerEndExecute(ICodeItem) undoes these.
  /// </summary>
  public void TriggerBeginExecute(EditorState state, ICodeItem stateCode)
  {
    var code = (CodeItem)stateCode;

    if (CurrentState < EditorState.DebuggingCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      code.ResetLockedContexts();
      _change.CodeChange.DebuggerLockedContextsChange = true;
      code.SetReadOnlyOverride(true);
      _change.CodeChange.ReadonlyChanged = true;
      code.SetLockOverride(true);
      _change.CodeChange.LockChanged = true;

      CurrentState = state;
      m_model.Codes.BeginRun((int)state);
      RCE.OnGroupBeginExecute(EditorGroup, m_workspace.Id);
      Trigger();
    }
  }

  /// <summary>
  /// Ends only when the state is DebuggingCode or above. The new state is triggered before EndRun
  /// runs and before other editors in the group are told the run ended.
  /// </summary>
  public void TriggerEndExecute()
  {
    if (CurrentState >= EditorState.DebuggingCode)
    {
      SetEditOrIdleState();
      Trigger();
      m_model.Codes.EndRun();
      RCE.OnGroupEndExecute(EditorGroup, m_workspace.Id);
    }
  }

  /// <summary>
  /// Clears the overrides, returns to EditingCode, and then releases every code whose DependencyOf
  /// equals this code's id, which TriggerDebuggerPaused sets on codes shown while paused. For
  /// example, if a paused frame opened another file as a dependent, that file's read-only and lock
  /// flags are cleared here.
  /// </summary>
  public void TriggerEndExecute(ICodeItem stateCode)
  {
    var code = (CodeItem)stateCode;

    if (CurrentState >= EditorState.DebuggingCode)
    {
      _change.CodeChange.Set(stateCode.Code);
      code.ResetLockedContexts();
      _change.CodeChange.DebuggerLockedContextsChange = true;
      code.SetReadOnlyOverride(false);
      _change.CodeChange.ReadonlyChanged = true;
      code.SetLockOverride(false);
      _change.CodeChange.LockChanged = true;

      if (CurrentState != EditorState.EditingCode)
      {
        CurrentState = EditorState.EditingCode;
      }

      var code1 = code.Code;
      var stateGuid = code1.Id;

      // Dependents are released through SetReadOnly and SetLock rather than the override setters,
      // matching how TriggerDebuggerPaused locked them.
      foreach (var dependent in m_model.Codes)
      {
        if (dependent.DependencyOf == stateGuid)
        {
          _change.CodeChange.DependentsChanged = true;
          dependent.SetReadOnly(false);
          dependent.SetLock(false);
        }
      }
      
      Trigger();
      m_model.Codes.EndRun();
      RCE.OnGroupEndExecute(EditorGroup, m_workspace.Id);
    }
  }

  #endregion

  #region Debugging

  /// <summary>
  /// Asks each open code's debug controls to stop, skipping codes without controls, all inside a
  /// Silent scope.
  /// </summary>
  public void TriggerEndDebug()
  {
    using (Silent())
    {
      foreach (var codeItem in m_model.Codes)
      {
        var code = codeItem.Code;
        code.DebugControls?.Stop();
      }
    }    
  }

  /// <summary>
  /// Ignored when already debugging. Unlike TriggerBeginExecute it does not call BeginRun, but it
  /// does announce the group run.
  /// </summary>
  public void TriggerDebuggerAttached(CodeItem stateCode)
  {
    if (EditorState.DebuggingCode != CurrentState)
    {
      RhinoCode.Logger.Info("Debugging started");

      _change.CodeChange.Set(stateCode.Code);
      stateCode.SetReadOnlyOverride(true);
      _change.CodeChange.ReadonlyChanged = true;
      stateCode.SetLockOverride(true);
      _change.CodeChange.LockChanged  = true;
      _change.CodeChange.DebuggerChange = DebuggerStateChange.Attached;
      CurrentState                    = EditorState.DebuggingCode;

      RCE.OnGroupBeginExecute(EditorGroup, m_workspace.Id);
      Trigger();
    }
  }

  /// <summary>
  /// Acts only while debugging. The Detached change is recorded first and stays set through
  /// TriggerEndExecute(ICodeItem), which does the unlocking, the state change and the group
  /// announcement.
  /// </summary>
  public void TriggerDebuggerDetached(CodeItem stateCode)
  {
    if (EditorState.DebuggingCode == CurrentState)
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.DebuggerChange = DebuggerStateChange.Detached;

      TriggerEndExecute(stateCode);
    }
  }

  /// <summary>
  /// Makes the code of the paused frame current. If no open code matches frame.Reference, one is
  /// created and added after the current code with debugging options. A code other than the one
  /// being debugged is marked as its dependent so TriggerEndExecute(ICodeItem) can release it; an
  /// already open one is also set read-only and locked. A frame in the debugged code itself is only
  /// made current.
  /// </summary>
  public void TriggerDebuggerPaused(CodeItem stateCode, ExecFrame frame)
  {
    if (EditorState.DebuggingCode == CurrentState)
    {
      var stateCodeId = stateCode.Code.Id;

      var codeItem = (CodeItem?)m_model.Codes.Find(frame.Reference);

      if (codeItem is null)
      {
        // Short-circuit order matters here. The add is tried only when creating the code
        // succeeded, and a successful add that returns a null item counts as failure. A failure
        // logs a warning and returns without triggering.
        if (!frame.Reference.TryCreateCode(out var code)
            || !m_model.Codes.TryAddAfterCurrent(code!, AddOptions.Debugging(), out var newCodeItem)
            || newCodeItem is null)
        {
          RhinoCode.Logger.Warn($"Could not open code for paused frame \"{frame.Reference}\"");
          return;
        }

        codeItem = (CodeItem)newCodeItem;
        codeItem.SetAsDependencyOf(stateCodeId);
        _change.StateChanged = true;
      }
      else if (codeItem.Code.Id != stateCodeId)
      {
        codeItem.SetAsDependencyOf(stateCodeId);
        codeItem.SetReadOnly(true);
        _change.CodeChange.ReadonlyChanged = true;
        codeItem.SetLock(true);
        _change.CodeChange.LockChanged = true;
      }

      _change.CodeChange.Set(codeItem.Code);
      m_model.Codes.Current             = codeItem;
      _change.CodeChange.DebuggerChange = DebuggerStateChange.Paused;
      _change.CodeChange.DebuggerFrame  = frame;
      Trigger();
    }
  }

  /// <summary>
  /// Records any debugger change for the code without checking the editor state or whether the code
  /// is current.
  /// </summary>
  public void TriggerDebuggerChange(CodeItem stateCode, DebuggerStateChange stateChange)
  {
    _change.CodeChange.Set(stateCode.Code);
    _change.CodeChange.DebuggerChange = stateChange;
    Trigger();
  }

  /// <summary>
  /// Breakpoint, expression and locked-context changes are triggered only for the current code; the
  /// same calls for other codes do nothing.
  /// </summary>
  public void TriggerDebuggerBreakpointsChange(CodeItem stateCode)
  {
    if (m_model.Codes.IsCurrent(stateCode))
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.DebuggerBreakpointsChanged = true;
      Trigger();
    }
  }

  public void TriggerDebuggerExpressionsChange(CodeItem stateCode)
  {
    if (m_model.Codes.IsCurrent(stateCode))
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.DebuggerExpressionsChanged = true;
      Trigger();
    }
  }

  public void TriggerDebuggerLockedContextsChange(CodeItem stateCode)
  {
    if (m_model.Codes.IsCurrent(stateCode))
    {
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.DebuggerLockedContextsChange = true;
      Trigger();
    }
  }

  #endregion

  #region Code property

  public void TriggerReadOnlyChange(CodeItem stateCode)
  {
    _change.CodeChange.Set(stateCode.Code);
    _change.CodeChange.ReadonlyChanged = true;
    Trigger();
  }

  /// <summary>
  /// Each text edit also pops error messages from the prompts before triggering.
  /// </summary>
  public void TriggerTextChange(CodeItem stateCode)
  {
    _change.CodeChange.Set(stateCode.Code);
    _change.CodeChange.TextChanged = true;
    m_model.Prompts.Messages.PopErrors();
    Trigger();
  }

  /// <summary>
  /// Registers the code in the workspace's recent list before flagging the storage change, with
  /// both steps run through TriggerWith.
  /// </summary>
  public void TriggerStorageChange(CodeItem stateCode)
  {
    TriggerWith(() =>
    {
      m_workspace.RecentCodes.Register(stateCode.Code);
      _change.CodeChange.Set(stateCode.Code);
      _change.CodeChange.StorageChanged = true;
    });
  }

  public void TriggerEnvironChange(CodeItem stateCode)
  {
    _change.CodeChange.Set(stateCode.Code);
    _change.CodeChange.EnvironChanged = true;
    Trigger();
  }

  #endregion

  #region Misc

  /// <summary>
  /// Sets the flag and may switch between editing and idle, but does not call Trigger itself, so
  /// the flag stays pending for a later trigger. Because TrySetEditOrIdleState assigns
  /// CurrentState, an unchanged state also clears StateChanged.
  /// </summary>
  public void TriggerActiveCodeChanged()
  {
    _change.ActiveCodeChanged = true;
    TrySetEditOrIdleState();
  }

  public void TriggerPreviewChanged()
  {
    _change.PreviewChanged = true;
    Trigger();
  }

  public void TriggerPauseOnExceptionPolicyChanged()
  {
    _change.PauseOnExceptionPolicyChanged = true;
    Trigger();
  }

  public void TriggerCurrentProjectChanged()
  {
    _change.ActiveProjectChanged = true;
    Trigger();
  }

  #endregion

  #endregion

  /// <summary>
  /// Reacts only to runs in this editor's group started by another workspace; the id check skips
  /// the announcement this editor made itself.
  /// </summary>
  private void OnGroupBeginExecute(Guid groupId, Guid editorId)
  {
    if (EditorGroup == groupId)
    {
      if (m_workspace.Id == editorId)
      {
        return;
      }

      _change.StateChanged = true;
      IsGroupExecuting   = true;
      Trigger();
    }
  }

  /// <summary>
  /// Uses the same filter as the begin handler, clearing IsGroupExecuting when another workspace in
  /// the group finishes.
  /// </summary>
  private void OnGroupEndExecute(Guid groupId, Guid editorId)
  {
    if (EditorGroup == groupId)
    {
      if (m_workspace.Id == editorId)
      {
        return;
      }

      _change.StateChanged = true;
      IsGroupExecuting   = false;
      Trigger();
    }
  }

  /// <summary>
  /// A platform registration triggers with whatever flags are pending.
  /// </summary>
  private void OnPlatformsChanged(IPlatform b)
  {
    Trigger();
  }

  /// <summary>
  /// Removes the three handlers added in the constructor before the base class disposes.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      RhinoCode.Platforms.Registered -= OnPlatformsChanged;
      RCE.GroupBeginExecute          -= OnGroupBeginExecute;
      RCE.GroupEndExecute            -= OnGroupEndExecute;
    }

    base.Dispose(disposing);
  }

  #region Changes

  /// <summary>
  /// Holds the per-code part of a change: the id of the affected code, set by Set, plus one
  /// StateScope bit per kind of code change. Each bool property reads its bit and sets or clears
  /// it, so several flags can be pending together until Reset.
  /// </summary>
  private sealed class StateCodeChange : PropertyChange<StateScope>, IStateCodeChange
  {
    private DebuggerStateChange _debugger;

    public bool ReadonlyChanged
    {
      get => Scope.HasFlag(StateScope.CodeReadonlyChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeReadonlyChange;
        }
        else
        {
          Scope &= ~StateScope.CodeReadonlyChange;
        }
      }
    }

    public bool LockChanged
    {
      get => Scope.HasFlag(StateScope.CodeLockChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeLockChange;
        }
        else
        {
          Scope &= ~StateScope.CodeLockChange;
        }
      }
    }

    public bool TextChanged
    {
      get => Scope.HasFlag(StateScope.CodeTextChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeTextChange;
        }
        else
        {
          Scope &= ~StateScope.CodeTextChange;
        }
      }
    }

    public bool StorageChanged
    {
      get => Scope.HasFlag(StateScope.CodeStorageChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeStorageChange;
        }
        else
        {
          Scope &= ~StateScope.CodeStorageChange;
        }
      }
    }

    public bool EnvironChanged
    {
      get => Scope.HasFlag(StateScope.CodeEnvironChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeEnvironChange;
        }
        else
        {
          Scope &= ~StateScope.CodeEnvironChange;
        }
      }
    }

    public bool DependentsChanged
    {
      get => Scope.HasFlag(StateScope.CodeDependentsChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeDependentsChange;
        }
        else
        {
          Scope &= ~StateScope.CodeDependentsChange;
        }
      }
    }

    /// <summary>
    /// The setter always adds CodeDebuggerChange, even when assigned NoChange. The bit therefore
    /// means a debugger change was written, not that it differs from NoChange.
    /// </summary>
    public DebuggerStateChange DebuggerChange
    {
      get => _debugger;
      set
      {
        _debugger = value;
        Scope     |= StateScope.CodeDebuggerChange;
      }
    }

    public bool DebuggerBreakpointsChanged
    {
      get => Scope.HasFlag(StateScope.CodeDebuggerBreakpointsChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeDebuggerBreakpointsChange;
        }
        else
        {
          Scope &= ~StateScope.CodeDebuggerBreakpointsChange;
        }
      }
    }

    public bool DebuggerExpressionsChanged
    {
      get => Scope.HasFlag(StateScope.CodeDebuggerExpressionsChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeDebuggerExpressionsChange;
        }
        else
        {
          Scope &= ~StateScope.CodeDebuggerExpressionsChange;
        }
      }
    }

    public bool DebuggerLockedContextsChange
    {
      get => Scope.HasFlag(StateScope.CodeDebuggerLockedContextsChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CodeDebuggerLockedContextsChange;
        }
        else
        {
          Scope &= ~StateScope.CodeDebuggerLockedContextsChange;
        }
      }
    }

    /// <summary>
    /// True when any per-code bit is set, including CodeDebuggerChange.
    /// </summary>
    public bool AnyChanges() => Scope != StateScope.None;

    public override StateScope Scope { get; protected set; }

    public ExecFrame DebuggerFrame { get; set; } = ExecFrame.Empty;

    public void Set(ICode code)
    {
      Id = code.Id;
    }

    public override void SetScope(StateScope scope)
    {
      Scope |= scope;
    }

    /// <summary>
    /// Order matters here: assigning DebuggerChange sets CodeDebuggerChange, so Scope must be
    /// cleared after it, or a reset change would still report a debugger change.
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      DebuggerChange   = DebuggerStateChange.NoChange;
      DebuggerFrame    = ExecFrame.Empty;
      Scope            = StateScope.None;
    }
  }
  
  /// <summary>
  /// Editor-wide change flags, plus the nested per-code change that the Trigger methods reach
  /// through CodeChange.
  /// </summary>
  private sealed class StateChange : PropertyChange<StateScope>, IStateChange
  {
    private readonly StateCodeChange _codeChange = new();
    private StateScope _scope;

    /// <summary>
    /// Reads combine this object's bits with the code change's bits, while writes go only to
    /// _scope. Every flag setter here reads Scope before writing it, so code bits get copied into
    /// _scope as well. For example, with _scope holding ActiveCodeChange and the code change
    /// holding CodeTextChange, setting PreviewChanged leaves _scope holding all three. Reset
    /// therefore clears both parts.
    /// </summary>
    public override StateScope Scope
    {
      get => _scope | _codeChange.Scope;
      protected set => _scope = value;
    }

    public bool StateChanged
    {
      get => Scope.HasFlag(StateScope.CurrentStateChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.CurrentStateChange;
        }
        else
        {
          Scope &= ~StateScope.CurrentStateChange;
        }
      }
    }

    public bool ActiveCodeChanged
    {
      get => Scope.HasFlag(StateScope.ActiveCodeChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.ActiveCodeChange;
        }
        else
        {
          Scope &= ~StateScope.ActiveCodeChange;
        }
      }
    }

    public bool ActiveProjectChanged
    {
      get => Scope.HasFlag(StateScope.ActiveProjectChange);
      set
      {
        if (value)
        {
          Scope |= StateScope.ActiveProjectChange;
        }
        else
        {
          Scope &= ~StateScope.ActiveProjectChange;
        }
      }
    }

    public bool SearchCriteriaChanged
    {
      get => Scope.HasFlag(StateScope.SearchCriteriaChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.SearchCriteriaChanged;
        }
        else
        {
          Scope &= ~StateScope.SearchCriteriaChanged;
        }
      }
    }

    public bool HelpSearchCriteriaChanged
    {
      get => Scope.HasFlag(StateScope.HelpSearchCriteriaChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.HelpSearchCriteriaChanged;
        }
        else
        {
          Scope &= ~StateScope.HelpSearchCriteriaChanged;
        }
      }
    }

    public bool ExplorerSearchCriteriaChanged
    {
      get => Scope.HasFlag(StateScope.ExplorerSearchCriteriaChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.ExplorerSearchCriteriaChanged;
        }
        else
        {
          Scope &= ~StateScope.ExplorerSearchCriteriaChanged;
        }
      }
    }

    public bool ExplorerDirectoryChanged
    {
      get => Scope.HasFlag(StateScope.ExplorerDirectoryChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.ExplorerDirectoryChanged;
        }
        else
        {
          Scope &= ~StateScope.ExplorerDirectoryChanged;
        }
      }
    }

    public bool TemplatesDirectoryChanged
    {
      get => Scope.HasFlag(StateScope.TemplatesDirectoryChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.TemplatesDirectoryChanged;
        }
        else
        {
          Scope &= ~StateScope.TemplatesDirectoryChanged;
        }
      }
    }

    public bool DebuggerViewChanged
    {
      get => Scope.HasFlag(StateScope.DebuggerViewChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.DebuggerViewChanged;
        }
        else
        {
          Scope &= ~StateScope.DebuggerViewChanged;
        }
      }
    }

    public bool PreviewChanged
    {
      get => Scope.HasFlag(StateScope.PreviewChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.PreviewChanged;
        }
        else
        {
          Scope &= ~StateScope.PreviewChanged;
        }
      }
    }

    public bool LanguageSpecChanged
    {
      get => Scope.HasFlag(StateScope.LanguageSpecChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.LanguageSpecChanged;
        }
        else
        {
          Scope &= ~StateScope.LanguageSpecChanged;
        }
      }
    }

    public bool PauseOnExceptionPolicyChanged
    {
      get => Scope.HasFlag(StateScope.PauseOnExceptionPolicyChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.PauseOnExceptionPolicyChanged;
        }
        else
        {
          Scope &= ~StateScope.PauseOnExceptionPolicyChanged;
        }
      }
    }

    public bool BrowserSelectionChanged
    {
      get => Scope.HasFlag(StateScope.BrowserSelectionChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.BrowserSelectionChanged;
        }
        else
        {
          Scope &= ~StateScope.BrowserSelectionChanged;
        }
      }
    }

    public bool WorkspaceChanged
    {
      get => Scope.HasFlag(StateScope.WorkspaceChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.WorkspaceChanged;
        }
        else
        {
          Scope &= ~StateScope.WorkspaceChanged;
        }
      }
    }

    public bool LanguagesReadyChanged
    {
      get => Scope.HasFlag(StateScope.LanguagesReadyChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.LanguagesReadyChanged;
        }
        else
        {
          Scope &= ~StateScope.LanguagesReadyChanged;
        }
      }
    }

    public bool RhinoCodeSettingsChanged
    {
      get => Scope.HasFlag(StateScope.RhinoCodeSettingsChanged);
      set
      {
        if (value)
        {
          Scope |= StateScope.RhinoCodeSettingsChanged;
        }
        else
        {
          Scope &= ~StateScope.RhinoCodeSettingsChanged;
        }
      }
    }

    /// <summary>
    /// Code and CodeChange return the same instance: one typed as the interface for consumers, the
    /// other as the concrete class that RCEState writes through.
    /// </summary>
    public IStateCodeChange Code
    {
      get => _codeChange;
    }

    /// <summary>
    /// True when the active code changed or any per-code bit is pending.
    /// </summary>
    public bool AnyCodeChanges()
    {
      return ActiveCodeChanged ||
             CodeChange.AnyChanges();
    }

    public bool AnyProjectChanges()
    {
      return ActiveProjectChanged;
    }

    public StateCodeChange CodeChange
    {
      get => _codeChange;
    }

    /// <summary>
    /// Adds bits to _scope, merged through the Scope getter with any code bits already pending.
    /// </summary>
    public override void SetScope(StateScope scope)
    {
      Scope |= scope;
    }

    public override void Reset()
    {
      base.Reset();
      _scope = StateScope.None;
      _codeChange.Reset();
    }
  }

  #endregion

  /// <summary>
  /// Base for objects that hold a reference to an RCEState and drop it on disposal.
  /// </summary>
  public abstract class StateObject<TObject> : IDisposable
  {
    protected RCEState? m_state;

    public StateObject(RCEState state)
    {
      m_state = state;
    }

    #region Dispose pattern

    /// <summary>
    /// Dispose(true) runs before m_state is cleared, so overrides can still reach the state while
    /// cleaning up; afterwards m_state is null.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
      m_state = null;
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    #endregion
  }
}
