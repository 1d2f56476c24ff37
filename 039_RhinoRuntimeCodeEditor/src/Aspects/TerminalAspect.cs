namespace Rhino.Runtime.Code.Editor.Aspects
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading;
  using Rhino.Runtime.Code.Editing;
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Execution;
  using Rhino.Runtime.Code.Execution.Debugging;
  using Rhino.Runtime.Code.Serialization;
  using Rhino.Runtime.Code.Editor.Models;

  /// <summary>
  /// Encapsulates <see cref="ITerminal"/> and <see cref="ITerminalError"/>.
  /// </summary>
  public abstract class TerminalAspect : AspectWithPrefs, ITerminalAspect
  {
    /// <summary>
    /// Encapsulates <see cref="ITerminal"/> for a specific <see cref="Code.Id"/>.
    /// </summary>
    public class Buffer : ITerminal
    {
      /// <summary>
      /// Gets the <see cref="Code.Id"/> this instance is associated with.
      /// </summary>
      public Guid Id { get; }

      /// <summary>
      /// Indicates the model that owns this instance.
      /// </summary>
      protected TerminalAspect m_model;

      /// <summary>
      /// Storage for <see cref="CaptureOutputLineByLine"/>.
      /// </summary>
      protected bool m_captureLineByLine;

      /// <summary>
      /// Cancellation tokens for the standard output streams of this instance.
      /// </summary>
      protected readonly AutoTokenSource m_stdoutTokens = new AutoTokenSource();

      /// <summary>
      /// Storage for <see cref="Text"/>.
      /// </summary>
      protected string m_text = string.Empty;

      /// <summary>
      /// Storage for <see cref="SelectedText"/>.
      /// </summary>
      protected string m_selected = string.Empty;

      /// <summary>
      /// Initializes a new instance of the <see cref="Buffer"/> class.
      /// </summary>
      /// <param name="model"> The owning <see cref="TerminalAspect"/> model. </param>
      /// <param name="id"> The <see cref="Code.Id"/> this instance is associated with. </param>
      public Buffer(TerminalAspect model, Guid id)
      {
        m_model = model;

        Id = id;
      }

      /// <inheritdoc/>
      public void Clear()
      {
        SetText(string.Empty);
      }

      /// <summary>
      /// Allows derived classes to add text to this container.
      /// </summary>
      /// <param name="text"> The text to be added. </param>
      public void Append(string text)
      {
        // The model is copied to a local before the delegate is queued, so a later Dispose that
        // nulls m_model does not affect a delegate already queued.
        var model = m_model;
        // InvokeEvent waits for the UI thread, so the text is appended before Append returns.
        model.InvokeEvent
        (
          delegate
          {
            SetText(Text + text);
          }
        );
      }

      /// <summary>
      /// Allows derived classes to add text to this container.
      /// </summary>
      /// <param name="text"> The text to be added. </param>
      /// <param name="token"> The <see cref="CancellationToken"/>. </param>
      public void AppendAsync(string text, CancellationToken token)
      {
        var model = m_model;
        model.InvokeAsyncEvent
        (
          delegate
          {
            // The token is checked when the delegate runs, not when it is queued, so output queued
            // before Text was reset is dropped.
            if (token.IsCancellationRequested)
            {
              return;
            }
            SetText(Text + text);
          }
        );
      }

      /// <inheritdoc/>
      public EditorStream GetStdout(bool platformWrite)
      {
        return GetStdout(BuildKind.Run, platformWrite);
      }

      /// <inheritdoc/>
      public EditorStream GetStderr(bool platformWrite)
      {
        return GetStderr(BuildKind.Run, platformWrite);
      }

      /// <inheritdoc/>
      public EditorStream GetStdout(BuildKind buildKind, bool platformWrite)
      {
        // Only stdout streams share the cancellable token; assigning Text cancels pending stdout
        // writes. Stderr uses None and is never cancelled this way.
        return new Stream(this, GetSyncWrite(buildKind), platformWrite, false, m_stdoutTokens.Token);
      }

      /// <inheritdoc/>
      public EditorStream GetStderr(BuildKind buildKind, bool platformWrite)
      {
        return new Stream(this, GetSyncWrite(buildKind), platformWrite, true, CancellationToken.None);
      }

      /// <summary>
      /// Used to determine the "sync write" param for debug and release modes.
      /// </summary>
      /// <param name="buildKind"> The <see cref="BuildKind"/>. </param>
      /// <returns> True for <see cref="BuildKind.Debug"/>, otherwise null. </returns>
      protected static bool? GetSyncWrite(BuildKind buildKind)
      {
        // Debug forces line-by-line writing. Null lets each Stream follow
        // Buffer.CaptureOutputLineByLine when it writes.
        return BuildKind.Debug == buildKind ? (bool?) true : null;
      }

      /// <inheritdoc/>
      public bool HasText => !string.IsNullOrEmpty(m_text);

      /// <inheritdoc/>
      public bool HasSelectedText => !string.IsNullOrEmpty(m_selected);

      /// <inheritdoc/>
      public string Text
      {
        get => m_text;
        set
        {
          var value_ = value ?? string.Empty;
          if (m_text != value_)
          {
            // Replacing the text cancels stdout writes still in flight, so stale output is not
            // appended onto the new text.
            m_stdoutTokens.Cancel();
            SetText(value_);
          }
        }
      }

      /// <inheritdoc/>
      public string SelectedText
      {
        get => m_selected;
        set
        {
          var value_ = value ?? string.Empty;
          // A selection is accepted only if it occurs in the current text. The empty string always
          // occurs, so clearing the selection always works.
          if (m_selected != value_ && m_text.Contains(value_))
          {
            m_selected = value_;
            m_model.OnSelectedTextChanged();
          }
        }
      }

      /// <inheritdoc/>
      public bool CaptureOutputLineByLine
      {
        get => m_captureLineByLine;
        set
        {
          if (m_captureLineByLine != value)
          {
            m_captureLineByLine = value;
            m_model.OnCaptureOutputLineByLineChanged();
          }
        }
      }

      /// <summary>
      /// Assigns the text and clears the selection.
      /// </summary>
      /// <param name="text"> The new text. </param>
      protected void SetText(string text)
      {
        // Assigning through SetText does not cancel tokens; only the public Text setter does. This
        // lets Append and Clear keep streams alive.
        m_text = text;
        m_model.OnTextChanged();
        // Any text change clears the selection, since the old selection may no longer match the
        // text.
        SelectedText = string.Empty;
      }

      /// <inheritdoc/>
      public void Dispose()
      {
        m_stdoutTokens.Dispose();
        // m_model is nulled, so a Buffer must not be used after Dispose; its methods would then
        // throw on m_model.
        m_model = null;

        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Encapsulates <see cref="ITerminalError"/> for a specific <see cref="Code.Id"/>.
    /// </summary>
    public class Error : ChoiceListAspect<ExecuteTraceLine>, ITerminalError
    {
      /// <summary>
      /// Gets the <see cref="Code.Id"/> this instance is associated with.
      /// </summary>
      public Guid Id { get; }

      /// <inheritdoc/>
      public string StackTrace { get; protected set; } = string.Empty;

      /// <summary>
      /// Initializes a new instance of the <see cref="Error"/> class.
      /// </summary>
      /// <param name="id"> The <see cref="Code.Id"/> this instance is associated with. </param>
      public Error(Guid id) : base(-1)
      {
        Id = id;
      }

      /// <inheritdoc/>
      public virtual void SetLines(ExecuteException exception)
      {
        // The trace lines are replaced wholesale, so earlier lines from a previous failure never
        // remain.
        m_items.Reset(exception.Trace);
        StackTrace = exception.StackTrace;
        OnPropertyChanged(nameof(StackTrace));
      }

      /// <inheritdoc/>
      public void Clear()
      {
        // When there are no lines nothing is reset or raised, so clearing repeatedly causes no
        // extra notifications.
        if (m_items.Count > 0)
        {
          m_items.Reset();
          StackTrace = string.Empty;
          OnPropertyChanged(nameof(StackTrace));
        }
      }
    }

    /// <summary>
    /// Storage for <see cref="Codes"/>.
    /// </summary>
    protected ICodesList m_codes;

    /// <summary>
    /// Storage for buffers, <see cref="ITerminal"/> instances that can be keyed on
    /// <see cref="Code.Id"/> for <see cref="Text"/> and <see cref="SelectedText"/>
    /// properties.
    /// </summary>
    protected readonly Dictionary<Guid, Buffer> m_buffers = new Dictionary<Guid, Buffer>();

    /// <summary>
    /// Storage for <see cref="Error"/> instances that can be keyed on
    /// <see cref="Code.Id"/> for <see cref="Errors"/> properties.
    /// </summary>
    protected readonly Dictionary<Guid, Error> m_errors = new Dictionary<Guid, Error>();

    /// <summary>
    /// Storage for <see cref="Title"/>.
    /// </summary>
    protected string m_title = string.Empty;

    /// <inheritdoc/>
    public string Title
    {
      get => m_title;
      protected set
      {
        var value_ = value ?? string.Empty;
        if (m_title != value_)
        {
          m_title = value_;
          OnPropertyChanged(nameof(Title));
        }
      }
    }

    /// <summary>
    /// Indicates the environment..<see cref="ExecutionContext"/> having a specific
    /// <see cref="Code.Language"/> selected.
    /// </summary>
    protected ContextIdentity m_contextId = ContextIdentity.Empty;

    /// <summary>
    /// Storage for the <see cref="Code.Language"/> environment..<see cref="IDebugControls"/>.
    /// </summary>
    protected IDebugControls m_controls;

    /// <summary>
    /// Indicates <see cref="m_contextId"/> needs to be tracked.
    /// </summary>
    protected bool m_trackContextId;

    /// <summary>
    /// Indicates old and new <see cref="m_contextId"/> values.
    /// </summary>
    protected bool m_newContextId;

    /// <inheritdoc/>
    public ICodesList Codes
    {
      get => m_codes;
      set
      {
        if (m_codes == value)
        {
          return;
        }

        // The old list is unbound first, so its handlers are detached and its buffers removed
        // before the new list's items are added.
        EndCodes(m_codes);
        m_codes = value;
        BeginCodes(m_codes);

        OnPropertyChanged(nameof(Codes));
      }
    }

    /// <inheritdoc/>
    public bool HasText => GetBuffer().HasText;

    /// <inheritdoc/>
    public bool HasSelectedText => GetBuffer().HasSelectedText;

    /// <inheritdoc/>
    public string Text
    {
      get => GetBuffer().Text;
      set => GetBuffer().Text = value;
    }

    /// <inheritdoc/>
    public string SelectedText
    {
      get => GetBuffer().SelectedText;
      set => GetBuffer().SelectedText = value;
    }

    /// <inheritdoc/>
    public ITerminalError Errors => GetErrors();

    /// <inheritdoc/>
    public bool CaptureOutputLineByLine
    {
      get => GetBuffer().CaptureOutputLineByLine;
      set => GetBuffer().CaptureOutputLineByLine = value;
    }

    /// <inheritdoc/>
    public float Zoom
    {
      get => m_zoom;

      set
      {
        if (m_zoom != value)
        {
          m_zoom = value;
          
          OnPropertyChanged(nameof(Zoom));
          OnZoomChanged();
        }
      }
    }

    /// <summary>
    /// Storage for <see cref="Zoom"/>.
    /// </summary>
    protected float m_zoom = 1.0f;

    /// <inheritdoc/>
    public IToggleCommand ToggleCaptureLineByLineCommand
    {
      get => m_toggleCaptureLineByLineCmd;
      set
      {
        if (m_toggleCaptureLineByLineCmd == value)
        {
          return;
        }

        m_toggleCaptureLineByLineCmd = value;
        OnPropertyChanged(nameof(ToggleCaptureLineByLineCommand));
      }
    }

    /// <inheritdoc/>
    public IToggleCommand ToggleAutoClearCommand
    {
      get => m_toggleAutoClearCmd;
      set
      {
        if (m_toggleAutoClearCmd == value)
        {
          return;
        }

        m_toggleAutoClearCmd = value;
        OnPropertyChanged(nameof(ToggleAutoClearCommand));
      }
    }

    /// <inheritdoc/>
    public ICommand<ExecuteTraceLine> OpenSourceCommand
    {
      get => m_openSourceCmd;
      set
      {
        if (m_openSourceCmd == value)
        {
          return;
        }

        m_openSourceCmd = value;
        OnPropertyChanged(nameof(OpenSourceCommand));
      }
    }

    /// <inheritdoc/>
    public ICommand ResetZoomCommand
    {
      get => m_resetZoomCmd;
      set
      {
        if (m_resetZoomCmd == value)
        {
          return;
        }

        m_resetZoomCmd = value;
        OnPropertyChanged(nameof(ResetZoomCommand));
      }
    }

    /// <inheritdoc/>
    public ICommand CopyContentsCommand
    {
      get => m_copyContentsCmd;
      set
      {
        if (m_copyContentsCmd == value)
        {
          return;
        }

        m_copyContentsCmd = value;
        OnPropertyChanged(nameof(CopyContentsCommand));
      }
    }

    /// <inheritdoc/>
    public ICommand ClearCommand
    {
      get => m_clearCmd;
      set
      {
        if (m_clearCmd == value)
        {
          return;
        }

        m_clearCmd = value;
        OnPropertyChanged(nameof(ClearCommand));
      }
    }

    /// <summary>
    /// Storage for <see cref="ToggleCaptureLineByLineCommand"/>.
    /// </summary>
    protected IToggleCommand m_toggleCaptureLineByLineCmd;

    /// <summary>
    /// Storage for <see cref="ToggleAutoClearCommand"/>.
    /// </summary>
    protected IToggleCommand m_toggleAutoClearCmd;

    /// <summary>
    /// Storage for <see cref="OpenSourceCommand"/>.
    /// </summary>
    protected ICommand<ExecuteTraceLine> m_openSourceCmd;

    /// <summary>
    /// Storage for <see cref="ResetZoomCommand"/>.
    /// </summary>
    protected ICommand m_resetZoomCmd;

    /// <summary>
    /// Storage for <see cref="CopyContentsCommand"/>.
    /// </summary>
    protected ICommand m_copyContentsCmd;

    /// <summary>
    /// Storage for <see cref="ClearCommand"/>.
    /// </summary>
    protected ICommand m_clearCmd;

    /// <summary>
    /// Invokes the action on the UI thread and waits for it.
    /// </summary>
    /// <param name="action"> The action to invoke. </param>
    protected abstract void InvokeEvent(Action action);

    /// <summary>
    /// Invokes the action on the UI thread without waiting for it.
    /// </summary>
    /// <param name="action"> The action to invoke. </param>
    protected abstract void InvokeAsyncEvent(Action action);

    /// <summary>
    /// Initializes a new instance of the <see cref="TerminalAspect"/> class.
    /// </summary>
    public TerminalAspect()
    {
      // The Guid.Empty entries are fallbacks that GetBuffer and GetErrors return for unknown ids
      // or when no code is current; they must never be removed.
      m_buffers[Guid.Empty] = new Buffer(this, Guid.Empty);
      m_errors[Guid.Empty] = new Error(Guid.Empty);
    }

    /// <inheritdoc/>
    public void Clear(Guid id)
    {
      GetBuffer(id).Clear();
    }

    /// <inheritdoc/>
    public void Clear()
    {
      GetBuffer().Clear();
      GetErrors().Clear();
    }

    /// <inheritdoc/>
    public virtual EditorStream GetStdout(bool platformWrite)
    {
      return GetStdout(BuildKind.Run, platformWrite);
    }

    /// <inheritdoc/>
    public virtual EditorStream GetStderr(bool platformWrite)
    {
      return GetStderr(BuildKind.Run, platformWrite);
    }

    /// <inheritdoc/>
    public virtual EditorStream GetStdout(BuildKind buildKind, bool platformWrite)
    {
      return GetBuffer().GetStdout(buildKind, platformWrite);
    }

    /// <inheritdoc/>
    public virtual EditorStream GetStderr(BuildKind buildKind, bool platformWrite)
    {
      return GetBuffer().GetStderr(buildKind, platformWrite);
    }

    /// <summary>
    /// Returns the <see cref="Buffer"/> for the specified <see cref="CodeBase.Id"/> value.
    /// </summary>
    /// <param name="id"> The <see cref="CodeBase.Id"/> value. </param>
    /// <returns> The <see cref="Buffer"/>. </returns>
    protected Buffer GetBuffer(Guid id)
    {
      // An unknown id falls back to the shared Guid.Empty buffer rather than throwing.
      return m_buffers.TryGetValue(id, out var value) ? value : m_buffers[Guid.Empty];
    }

    /// <summary>
    /// Returns the <see cref="Buffer"/> for the <see cref="Code.Id"/> value of the codes'
    /// <see cref="ICodesList.Current"/> code.
    /// </summary>
    /// <returns> The <see cref="Buffer"/>. </returns>
    [SuppressMessage("Style", "IDE0019:Use pattern matching", Justification = "Format.")]
    protected Buffer GetBuffer()
    {
      var current = m_codes?.Current;
      // With no list, no current code, or an id not registered, the shared Guid.Empty buffer is
      // returned.
      return null != current && m_buffers.TryGetValue(current.Id, out var value) ? value : m_buffers[Guid.Empty];
    }

    /// <summary>
    /// Returns the <see cref="Error"/> for the <see cref="Code.Id"/> value of the codes'
    /// <see cref="ICodesList.Current"/> code.
    /// </summary>
    /// <returns> The <see cref="Error"/>. </returns>
    [SuppressMessage("Style", "IDE0019:Use pattern matching", Justification = "Format.")]
    protected Error GetErrors()
    {
      var current = m_codes?.Current;
      return null != current && m_errors.TryGetValue(current.Id, out var value) ? value : m_errors[Guid.Empty];
    }

    /// <summary>
    /// If <see cref="m_codes"/> implements <see cref="INotifyCollectionChanged"/>, bind this handler.
    /// </summary>
    /// <param name="sender"> The sender instance, should be <see cref="m_codes"/> instance. </param>
    /// <param name="e"> The event args. </param>
    protected void OnCodesListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Move and Reset are ignored: Move keeps the same ids, and buffers of items lost in a Reset
      // stay until removed some other way.
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
        {
          AddCodes(e.NewItems);
          break;
        }

        case NotifyCollectionChangedAction.Remove:
        {
          RemoveCodes(e.OldItems);
          break;
        }

        case NotifyCollectionChangedAction.Replace:
        {
          RemoveCodes(e.OldItems);
          AddCodes(e.NewItems);
          break;
        }

        case NotifyCollectionChangedAction.Move:
        case NotifyCollectionChangedAction.Reset:
        default:
        {
          break;
        }
      }
    }

    /// <summary>
    /// If <see cref="m_codes"/> implements <see cref="INotifyPropertyChanged"/>, bind this handler.
    /// </summary>
    /// <param name="sender"> The sender instance, should be <see cref="m_codes"/> instance. </param>
    /// <param name="e"> The event args. </param>
    protected void OnCodesListPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if ("CurrentIndex" == e.PropertyName)
      {
        // Changing the current code switches the buffer that every proxied property reads, so all
        // of them are re-announced.
        OnTextChanged();
        OnSelectedTextChanged();
        OnErrorsChanged();
        OnCaptureOutputLineByLineChanged();

        // The error state is then rebuilt from the newly current code's result.
        RefreshBuffer();
      }
      else if ("CurrentResult" == e.PropertyName)
      {
        RefreshBuffer();
      }
    }

    /// <summary>
    /// Add <see cref="Code.Id"/> keys for each item in arg.
    /// </summary>
    /// <param name="items"> A list of <see cref="Code"/> instances. </param>
    protected void AddCodes(IEnumerable items)
    {
      // Only Code instances contribute ids, and a null list adds nothing.
      foreach
      (
        var key in (
             items?
               .OfType<Code>()
               .Select(c => c.Id)
             as IEnumerable<Guid>
           ) ?? Enumerable.Empty<Guid>()
      )
      {
        // Existing entries are kept, so an id added twice keeps its text and errors.
        if (!m_buffers.ContainsKey(key))
        {
          m_buffers[key] = new Buffer(this, key);
        }

        if (!m_errors.ContainsKey(key))
        {
          m_errors[key] = new Error(key);
        }
      }
    }

    /// <summary>
    /// Remove <see cref="Code.Id"/> keys for each item in arg.
    /// </summary>
    /// <param name="items"> A list of <see cref="Code"/> instances. </param>
    protected void RemoveCodes(IEnumerable items)
    {
      foreach
      (
        var key in (
             items?
               .OfType<Code>()
               .Select(c => c.Id)
             as IEnumerable<Guid>
           ) ?? Enumerable.Empty<Guid>()
      )
      {
        // Only entries that exist are removed and disposed. If the Guid.Empty id ever came through
        // here, the fallbacks would be lost and GetBuffer would throw.
        if (m_buffers.TryGetValue(key, out var buffer))
        {
          m_buffers.Remove(key);
          buffer.Dispose();
        }

        if (m_errors.TryGetValue(key, out var errors))
        {
          m_errors.Remove(key);
          errors.Dispose();
        }
      }
    }

    /// <summary>
    /// Updates the current <see cref="TerminalAspect.Error"/> and
    /// <see cref="TerminalAspect.Buffer.Text"/> from the codes' current result.
    /// </summary>
    protected virtual void RefreshBuffer()
    {
      var errors = GetErrors();
      // A null list or a missing result clears the errors of the current code.
      var result = m_codes?.CurrentResult;
      if (null == result)
      {
        errors.Clear();
        return;
      }

      // Restore errors and failures with no exception are treated like success and leave no error
      // lines.
      if (result.Failure && !result.IsRestoreError && result.TryGetException(out Exception exception))
      {
        // A structured trace is shown only when it has at least one line; otherwise the full
        // exception text replaces the console text instead.
        if
        (
          result.TryGetException(out ExecuteException runtime) &&
          runtime.Trace.Count > 0
        )
        {
          errors.SetLines(runtime);
        }
        else
        {
          errors.Clear();
          var errs = exception.ToString();
          // Assigning through Text also cancels pending stdout writes, so late output cannot be
          // appended after the exception text.
          GetBuffer().Text = errs;
        }
      }
      else
      {
        errors.Clear();
      }
    }

    /// <summary>
    /// Notifies observers that <see cref="Text"/> has been set.
    /// </summary>
    protected virtual void OnTextChanged()
    {
      OnPropertyChanged(nameof(Text));
      OnPropertyChanged(nameof(HasText));
    }

    /// <summary>
    /// Notifies observers that <see cref="SelectedText"/> has been set.
    /// </summary>
    protected virtual void OnSelectedTextChanged()
    {
      OnPropertyChanged(nameof(SelectedText));
      OnPropertyChanged(nameof(HasSelectedText));
    }

    /// <summary>
    /// Notifies observers that <see cref="CaptureOutputLineByLine"/> has been set.
    /// </summary>
    protected virtual void OnCaptureOutputLineByLineChanged()
    {
      OnPropertyChanged(nameof(CaptureOutputLineByLine));
    }

    /// <summary>
    /// Notifies observers that <see cref="Errors"/> has been set.
    /// </summary>
    protected virtual void OnErrorsChanged()
    {
      OnPropertyChanged(nameof(Errors));
    }

    /// <summary>
    /// Notifies observers that <see cref="Zoom"/> has been set.
    /// </summary>
    protected virtual void OnZoomChanged()
    {
    }

    /// <summary>
    /// Invoked when <see cref="Codes"/> is assigned, but before
    /// <see cref="OnPropertyChanged"/> is invoked.
    /// </summary>
    /// <param name="codes"> The <see cref="Codes"/> value being bound. </param>
    protected virtual void BeginCodes(ICodesList codes)
    {
      if (null != codes)
      {
        var codes_ = codes;
        // Ids already in the list are registered before subscribing, so buffers exist for items
        // present before binding.
        AddCodes(codes_.GetItems());
        codes_.CollectionChanged += OnCodesListCollectionChanged;
        codes_.PropertyChanged += OnCodesListPropertyChanged;
        m_controls = codes.DebugControls;
      }
    }

    /// <summary>
    /// Invoked prior to another <see cref="Codes"/> value being assigned, and prior to
    /// <see cref="OnPropertyChanged"/> is invoked.
    /// </summary>
    /// <param name="codes"> The <see cref="Codes"/> value being un-bound. </param>
    protected virtual void EndCodes(ICodesList codes)
    {
      if (null != codes)
      {
        var codes_ = codes;
        codes_.CollectionChanged -= OnCodesListCollectionChanged;
        codes_.PropertyChanged -= OnCodesListPropertyChanged;
        // Unsubscribing first means that removing the buffers cannot re-enter through the list's
        // change events.
        RemoveCodes(codes_.GetItems());
      }
    }

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only buffers are disposed here; error entries are just dropped from the dictionary.
        foreach (var value in m_buffers.Values)
        {
          value.Dispose();
        }

        m_buffers.Clear();
        m_errors.Clear();
        // Setting Codes to null runs EndCodes on the old list; by then the dictionaries are
        // already empty, so its removals find nothing.
        Codes = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Streams content to an underlying <see cref="Buffer.Text"/> of a
    /// <see cref="TerminalAspect"/>.
    /// </summary>
    public class Stream : EditorStream
    {
      /// <summary>
      /// Indicates the <see cref="Buffer"/> that owns this instance.
      /// </summary>
      protected Buffer m_buffer;

      /// <summary>
      /// Stores <see cref="EditorStream.WriteSynchronously"/> for the owner.
      /// </summary>
      protected readonly bool? m_syncWrite;

      /// <summary>
      /// Stores <see cref="Stream(Buffer, bool?, bool, bool, CancellationToken)"/> arg.
      /// </summary>
      protected readonly CancellationToken m_token;

      /// <summary>
      /// Initializes a new instance of the <see cref="Stream"/> class.
      /// </summary>
      /// <param name="buffer"> The owning <see cref="Buffer"/> instance. </param>
      /// <param name="syncWrite">
      /// Set to null will use <see cref="Buffer.CaptureOutputLineByLine"/> from
      /// <see cref="Buffer"/>, non-null will override.
      /// </param>
      /// <param name="platformWrite">
      /// If true, invokes <see cref="Console.WriteLine(string)"/> too (for most platforms).
      /// </param>
      /// <param name="errorStream"> If true, used for stderr streaming. </param>
      /// <param name="token"> The <see cref="CancellationToken"/>. </param>
      public Stream(Buffer buffer, bool? syncWrite,
                    bool platformWrite, bool errorStream, CancellationToken token)
        : base(platformWrite, errorStream)
      {
        m_syncWrite = syncWrite;
        m_buffer = buffer;
        m_token = token;
      }

      /// <inheritdoc/>
      public override void Reset()
      {
        // The collected contents are flushed to the buffer before the base reset discards them.
        WriteBuffer(m_buffer.AppendAsync, m_token);
        base.Reset();
      }

      /// <summary>
      /// Invokes <see cref="EditorStream.Write(string)"/> and writes to underlying
      /// <see cref="Buffer"/> now, if <see cref="m_syncWrite"/> is true, or it is null and
      /// <see cref="Buffer.CaptureOutputLineByLine"/> is true.
      /// </summary>
      /// <param name="text"> The text to write. </param>
      protected override void Write(string text)
      {
        // Line-by-line mode is decided on every write, so a change to the buffer setting affects a
        // stream that is already open. Otherwise text is only collected and flushed later by
        // WriteBuffer.
        if (m_syncWrite ?? m_buffer.CaptureOutputLineByLine)
        {
          // Stderr text never reaches the buffer directly; it is only passed to the base writer.
          if (!m_errorStream)
          {
            if (!m_token.IsCancellationRequested)
            {
              m_buffer.Append(text);
            }
          }

          base.Write(text);
        }
      }

      /// <summary>
      /// Writes the collected contents to the underlying <see cref="Buffer"/> through
      /// <paramref name="writer"/>, unless the contents were already written line by line.
      /// </summary>
      /// <param name="writer"> The write instance and method. </param>
      /// <param name="token"> The <see cref="CancellationToken"/>. </param>
      protected void WriteBuffer(Action<string, CancellationToken> writer, CancellationToken token)
      {
        // Contents already written line by line are not written again, so they are never
        // duplicated.
        if (m_syncWrite ?? m_buffer.CaptureOutputLineByLine)
        {
          return;
        }

        var text = GetContents();
        if (!m_errorStream)
        {
          if (!m_token.IsCancellationRequested)
          {
            writer(text, token);
          }
        }

        base.Write(text);
      }

      /// <inheritdoc/>
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          // The flush must happen before m_buffer is nulled; after Dispose the stream cannot flush
          // again.
          WriteBuffer(m_buffer.AppendAsync, m_token);

          m_buffer = null;
        }
        base.Dispose(disposing);
      }
    }
  }
}
