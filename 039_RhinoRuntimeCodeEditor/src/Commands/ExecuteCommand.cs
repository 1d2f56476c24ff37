/*
 * ExecuteCommand decides whether the current code can be run from the running state, the preview
 * state and the code itself, and it starts a run or a debug session through the codes aspect.
 * ExecuteAsyncCommand also follows the current code item: it subscribes to the item's text changes
 * and recomputes an async flag after a 100 ms delay. The debug-control commands are available only
 * while a Debug-kind run has active controls and no preview is showing. Each one forwards to the
 * current code's debug controls and passes the item's locked contexts when there are any. Every
 * Execute catches exceptions, logs them and pushes an error message instead of rethrowing.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Projects;
using System;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExecuteCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.IsRunning));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));

      // Only a main editor exposes projects, so the current project is tracked just for main
      // editors; a plain editor's availability depends on the code and preview state alone.
      if (editor is IMainEditor mainEditor)
      {
        Bind(OnModelChanged,
          mainEditor.Projects, nameof(IProjectsAspect.Current));
      }
    }

    protected virtual void OnModelChanged()
    {
      // Three conditions must all hold: nothing is running, no preview is showing, and there is a
      // current code. For example, while IsRunning is true the no-code branch sets CanExecute to
      // false even though a code is open.
      if (!m_editor.Codes.IsRunning && !m_editor.Preview.IsViewing &&
        m_editor.Codes.TryGetCurrent(out Code code) == true)
      {
        OnModelChangedWithCode(code);
      }
      else
        OnModelChangedNoCode();
    }
    protected virtual void OnModelChangedWithCode(Code code)
    {
      // Availability starts from the code's own CanRun. For a main editor, the matching project
      // code's CanExecute is combined with it.
      CanExecute = code.CanRun;

      if (m_editor is IMainEditor mainEditor)
      {
        // pcode is null when there is no current project or the lookup finds nothing, and then
        // CanRun alone decides.
        var pcode = mainEditor.Projects.Current?.Find(code.Id);
        if (pcode is not null)
          CanExecute &= pcode.CanExecute;
      }
    }
    protected virtual void OnModelChangedNoCode() => CanExecute = false;


    /// <summary>
    /// Picks RestoreAndDebug or RestoreAndRun for the current code and returns that task. When
    /// there is no current code, or a synchronous exception is caught, it returns a completed task.
    /// The returned task is not awaited here, so exceptions raised inside it reach the caller
    /// rather than this catch block.
    /// </summary>
    protected Task ExecuteCode(BuildKind kind)
    {
      try
      {
        if (m_editor.Codes.TryGetCurrent(out var item) == true)
        {
          // Error messages are popped before the new run starts.
          m_editor.Messages.PopErrors();

          return BuildKind.Debug == kind ?
            m_editor.Codes.RestoreAndDebug(item) :
            m_editor.Codes.RestoreAndRun(item);
        }
      }
      catch (Exception e)
      {
        // This word only selects the wording of the log entry, so one handler serves both kinds.
        var act = (kind == BuildKind.Debug ? "debugging" : "running");
        RhinoCode.Logger.Error($"Error {act} code | {e}");
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }
  }

  public abstract class ExecuteAsyncCommand<TEditor>
  : ExecuteCommand<TEditor> where TEditor : IEditor
  {
    /// <summary>
    /// Supplies the token that each delayed text-change update checks after its wait.
    /// OnCurrentCodeChanged calls Cancel on this source when the current code switches.
    /// </summary>
    protected readonly AutoTokenSource m_textTokens = new AutoTokenSource();
    /// <summary>
    /// Holds the last async flag computed from execution specs. It is false whenever the no-code
    /// branch runs, and OnAsyncChanged is called after every assignment.
    /// </summary>
    protected bool m_isAsync = false;
    /// <summary>
    /// The code whose Text.Changed event is currently subscribed; it is kept so the handler can be
    /// detached before another code takes its place.
    /// </summary>
    protected Code? m_code = default;

    protected ExecuteAsyncCommand() : base() { }

    /// <summary>
    /// Called after every update of m_isAsync, so subclasses can react to the new flag.
    /// </summary>
    protected abstract void OnAsyncChanged();
    /// <summary>
    /// Receives the delayed text-change update; when and on which thread it runs is left to the
    /// subclass.
    /// </summary>
    protected abstract void InvokeAsyncEvent(Action action);

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      // Switching the current item moves the text subscription and recomputes availability for the
      // new item.
      Bind<ICodeEditItem>(i =>
      {
        OnCurrentCodeChanged(i);
      }, editor.Codes, nameof(ICodesAspect.Current));
    }

    protected override void OnModelChangedWithCode(Code code)
    {
      base.OnModelChangedWithCode(code);
      // The async flag is read only after availability has been computed for the same code.
      SetAsyncState(code);
    }
    protected override void OnModelChangedNoCode()
    {
      base.OnModelChangedNoCode();
      // With no usable code, for example while a run is in progress, the flag falls back to false
      // even if the code is async.
      SetAsyncState(false);
    }

    /// <summary>
    /// Order matters. Pending updates are cancelled first. The handler then moves from the old code
    /// to the new one, so at most one code is subscribed at a time. Only after that is availability
    /// recomputed. A null item leaves nothing subscribed.
    /// </summary>
    protected void OnCurrentCodeChanged(ICodeEditItem? item)
    {
      m_textTokens.Cancel();

      if (m_code is not null)
        m_code.Text.Changed -= OnCodeTextChanged;

      m_code = item?.Code;

      if (m_code is not null)
        m_code.Text.Changed += OnCodeTextChanged;

      OnModelChanged();
    }

    protected void OnCodeTextChanged(
      Code code, Code.TextChangedArgs args)
    {
      // The token is taken before the delay and checked after it. For example, if an edit is
      // followed by a code switch within 100 ms, and that switch cancels the token, the old code's
      // async flag is never recomputed.
      var token = m_textTokens.NextToken();

      InvokeAsyncEvent(async () =>
      {
        await Task.Delay(100);
        if (token.IsCancellationRequested)
          return;

        // Uses the code passed in by the event rather than m_code, so the flag comes from the text
        // that was actually edited.
        SetAsyncState(code);
      });
    }

    /// <summary>
    /// Reads the async setting from the text's execution specs; a missing setting counts as false.
    /// </summary>
    protected void SetAsyncState(Code code)
      => SetAsyncState(
        code.Text.GetExecSpecs().GetAsyncOrDefault(false)
        );

    protected void SetAsyncState(bool isAsync)
    {
      m_isAsync = isAsync;
      OnAsyncChanged();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The token source is disposed only on an explicit dispose, before the base cleanup runs.
        m_textTokens.Dispose();
      }
      base.Dispose(disposing);
    }
  }

  public abstract class RunCommand<TEditor> : ExecuteAsyncCommand<TEditor>
    where TEditor : IEditor
  {
    protected RunCommand() { }

    /// <summary>
    /// The cancellation token is not used; the run goes through ExecuteCode with the Run kind.
    /// </summary>
    public override Task Execute(System.Threading.CancellationToken token)
      => ExecuteCode(BuildKind.Run);
  }

  public abstract class DebugCommand<TEditor> : ExecuteAsyncCommand<TEditor>
    where TEditor : IEditor
  {
    protected DebugCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.CanDebug));
    }

    public override Task Execute(System.Threading.CancellationToken token)
      => ExecuteCode(BuildKind.Debug);

    protected override void OnModelChangedWithCode(Code code)
    {
      base.OnModelChangedWithCode(code);
      // Debugging also requires the code's CanDebug, so a code that can run but not debug leaves
      // Run enabled and Debug disabled. SetAsyncState in the base has already run before this
      // narrowing is applied.
      CanExecute &= code.CanDebug;
    }
  }

  public abstract class DebugControlsCommand<TEditor>
  : EditorCommand<TEditor> where TEditor : IEditor
  {
    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, nameof(ICodesAspect.RunKind));
      Bind(OnModelChanged,
        editor.Codes, nameof(ICodesAspect.DebugControlsState));
      Bind(OnModelChanged, editor.Preview, nameof(IPreviewAspect.IsViewing));
    }

    protected virtual void OnModelChanged()
      => CanExecute = m_editor.Codes.RunKind == BuildKind.Debug &&
        m_editor.Codes.DebugControlsState == DebugControlsState.Active &&
        !m_editor.Preview.IsViewing;

    protected DebugControlsCommand() { }
  }

  public abstract class DebugContinueCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugContinueCommand() { }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var item = m_editor.Codes.Current;
        // Both a current item and debug controls are required; otherwise the command silently does
        // nothing.
        if (item is not null && item.Code.HasDebugControls)
        {
          // A non-empty locked-context set is passed to ContinueWith; an empty set uses the plain
          // Continue.
          if (item.LockedContexts.Count > 0)
            item.Code.DebugControls.ContinueWith(item.LockedContexts);
          else
            item.Code.DebugControls.Continue();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error continuing debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }
  }

  public abstract class DebugStepOverCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugStepOverCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      // Also follows the current item's debug frame, because stepping availability depends on that
      // frame's event.
      Bind(OnModelChanged, editor.Codes, new[] { nameof(ICodesAspect.Current), nameof(ICodeItem.DebugFrame) });
    }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var item = m_editor.Codes.Current;
        if (item is not null && item.Code.HasDebugControls)
        {
          if (item.LockedContexts.Count > 0)
            item.Code.DebugControls.StepOverWith(item.LockedContexts);
          else
            item.Code.DebugControls.StepOver();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error stepping-over debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }

    protected override void OnModelChanged()
    {
      base.OnModelChanged();

      // Stepping is disabled while the current frame's event is an exception. When there is no
      // current item or frame, ExecFrame.Empty is checked instead of dereferencing null.
      CanExecute &= !((m_editor.Codes.Current?.DebugFrame ?? ExecFrame.Empty)
        .Event == ExecEvent.Exception);
    }
  }

  public abstract class DebugStepIntoCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugStepIntoCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, new[] { nameof(ICodesAspect.Current), nameof(ICodeItem.DebugFrame) });
    }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var item = m_editor.Codes.Current;
        if (item is not null && item.Code.HasDebugControls)
        {
          // Locked contexts are passed to the step when there are any, as with Continue.
          if (item.LockedContexts.Count > 0)
            item.Code.DebugControls.StepInWith(item.LockedContexts);
          else
            item.Code.DebugControls.StepIn();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error stepping-into debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }

    protected override void OnModelChanged()
    {
      base.OnModelChanged();

      // Uses the same exception-frame rule and Empty fallback as step-over.
      CanExecute &= !((m_editor.Codes.Current?.DebugFrame ?? ExecFrame.Empty)
        .Event == ExecEvent.Exception);
    }
  }

  public abstract class DebugStepOutCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugStepOutCommand() { }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);

      Bind(OnModelChanged, editor.Codes, new[] { nameof(ICodesAspect.Current), nameof(ICodeItem.DebugFrame) });
    }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var item = m_editor.Codes.Current;
        if (item is not null && item.Code.HasDebugControls)
        {
          // Locked contexts are passed to the step-out when there are any, as with Continue.
          if (item.LockedContexts.Count > 0)
            item.Code.DebugControls.StepOutWith(item.LockedContexts);
          else
            item.Code.DebugControls.StepOut();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error stepping-out debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }

    protected override void OnModelChanged()
    {
      base.OnModelChanged();

      // Uses the same exception-frame rule and Empty fallback as the other step commands.
      CanExecute &= !((m_editor.Codes.Current?.DebugFrame ?? ExecFrame.Empty)
        .Event == ExecEvent.Exception);
    }
  }

  public abstract class DebugStopCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugStopCommand() { }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var code = m_editor.Codes.Current?.Code;
        if (code is not null && code.HasDebugControls)
        {
          // Unlike Continue and the step commands, Stop takes no locked contexts.
          code.DebugControls.Stop();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error stopping debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }
  }

  public abstract class DebugDisconnectCommand<TEditor>
  : DebugControlsCommand<TEditor> where TEditor : IEditor
  {
    protected DebugDisconnectCommand() { }

    public override Task Execute(System.Threading.CancellationToken token)
    {
      try
      {
        var code = m_editor.Codes.Current?.Code;
        if (code is not null && code.HasDebugControls)
        {
          // Disconnect also takes no locked contexts; the current code and its debug controls are
          // the only requirements.
          code.DebugControls.Disconnect();
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error(string.Format(
          "Error disconnecting debug controls | {0}", e
          ));
        m_editor.Messages.Push(new Message(
          m_msgId, GetErrorMessage(), MessageKind.Error
          ));
      }
      return Task.CompletedTask;
    }
  }
}
