/*
 * Base for borderless, fixed-size prompt windows whose result is awaited. ShowAsync hands out a
 * task that Release completes with true on both submit and cancel, so callers read Canceled to
 * tell the two apart. m_action records one outcome per showing: OnShown resets it to None, Submit
 * or OnCancelling sets it once, and losing focus cancels. A bound MessageStack colours the
 * background by its most recent message, using the error or the default colour.
 */
using Eto.Drawing;
using Eto.Forms;
using System.Collections.Specialized;
using System.ComponentModel;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// A base class for forms with prompt fields.
  /// </summary>
  public abstract class PromptForm : BaseForm
  {
    /// <summary>
    /// None means the current showing has no outcome yet; Submit and OnCancelling set an outcome
    /// only from None.
    /// </summary>
    protected enum Action
    {
      None = 0,
      Submit = 1,
      Cancel = 2,
    }

    protected Action m_action;
    protected TaskCompletionSource<bool> m_processTask;
    protected MessageStack m_messages;
    protected bool m_disposed;

    public bool Canceled => Action.Cancel == m_action;

    /// <summary>
    /// A new binding object is created on each access, bound to Messages by name.
    /// </summary>
    public BindableBinding<PromptForm, MessageStack> MessagesBinding =>
      new BindableBinding<PromptForm, MessageStack>(this, Binding.Property<MessageStack>(nameof(Messages)));

    /// <summary>
    /// Get/set the bound message stack.
    /// </summary>
    public MessageStack Messages
    {
      get => m_messages;
      set
      {
        if (m_messages == value)
          return;

        // The old stack is unsubscribed before the new one is subscribed, so only the current
        // stack's changes reach OnMessagesChanged. The colour is then refreshed from the new stack
        // at once.
        EndMessages(m_messages);
        m_messages = value;
        BeginMessages(m_messages);

        OnMessagesChanged();
        OnPropertyChanged(nameof(Messages));
      }
    }

    /// <summary>
    /// Create a new prompt form.
    /// </summary>
    protected PromptForm(Window owner) : base(owner)
    {
      // A one-unit border is drawn on every OS except Windows.
      m_bg.Thickness = RhinoCode.TargetOS != TargetOS.Windows ? 1 : 0;
      m_bg.ThemeBinding.Bind(this, r => r.Theme);
      m_bg.Padding = new Padding(5);
      Resizable = false;
      WindowStyle = WindowStyle.None;
    }

    #region Methods

    /// <summary>
    /// Cancel any active prompts, create a task for processing, compute the layout, and show the form.
    /// </summary>
    public virtual Task ShowAsync()
    {
      // A still-pending task from an earlier call is cancelled, so its awaiter gets a
      // TaskCanceledException before a new task replaces it.
      m_processTask?.SetCanceled();
      m_processTask = new TaskCompletionSource<bool>();
      Show();
      return m_processTask.Task;
    }

    /// <summary>
    /// Closes the active cancellable prompts, then reshow the command entry.
    /// </summary>
    public virtual void Show()
    {
      OnPromptShowing();
      base.Show();
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();

      m_defaultColor = Theme.PromptFieldColor;
      m_defaultTextColor = Theme.TextActiveColor;
      m_errorColor = Theme.GetMessageColor(MessageKind.Error);
      m_errorTextColor = Theme.MessageTextColor;
      BackgroundColor = Theme.PromptFieldColor;
    }

    /// <inheritdoc/>
    protected override void OnShown(EventArgs e)
    {
      // Resetting here lets a form that is shown again take a new submit or cancel.
      m_action = Action.None;
      base.OnShown(e);
    }

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus(e);

      if (m_disposed)
        return;

      // Losing focus counts as a cancel unless the form has been disposed.
      Cancel();
    }

    protected virtual void Submit()
    {
      // A second submit, or a submit after a cancel in the same showing, is ignored.
      if (Action.None != m_action)
        return;

      m_action = Action.Submit;
      Release();
    }

    protected virtual void Cancel()
    {
      OnCancelling();
      // OnCancelling sets Cancel only from None, and the overload taking CancelEventArgs can veto
      // it. A veto leaves the action at None and the form open.
      if (Action.Cancel == m_action)
      {
        Release();
      }
    }

    protected virtual void OnPromptShowing() { }
    protected virtual void InvokeAction(bool cancelled) { }

    protected virtual void OnMessagesChanged()
    {
      if (m_messages?.TryPeek(out Message recent) ?? false)
      {
        // Kinds ordered at or below Error take the error colour; a null or empty stack falls
        // through to the default colour.
        if (recent.Kind <= MessageKind.Error)
        {
          OnErrorPushed(recent.Text);
        }
        else
        {
          OnMessagePushed(recent.Text);
        }

        return;
      }

      OnMessagePushed(string.Empty);
    }

    protected virtual void OnMessagePushed(string message)
    {
      BackgroundColor = m_defaultColor;
    }

    protected virtual void OnErrorPushed(string message)
    {
      BackgroundColor = m_errorColor;
    }

    protected virtual void OnCancelling(CancelEventArgs args) { }

    protected void OnCancelling()
    {
      if (Action.None != m_action)
        return;

      CancelEventArgs e = new CancelEventArgs();
      OnCancelling(e);

      if (e.Cancel)
      {
        return;
      }

      m_action = Action.Cancel;
    }

    protected void Release()
    {
      Close();

      // The form closes in every case, but the task is completed only once and is not completed
      // after disposal.
      if (m_disposed || m_processTask?.Task.IsCompleted == true)
        return;

      m_processTask?.SetResult(true);
      m_processTask = null;
    }

    #endregion

    #region Events

    protected void OnMessageStackChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // The update runs through Application.Instance.Invoke, so the colour change happens on the
      // UI thread.
      Application.Instance.Invoke(() => OnMessagesChanged());
    }

    protected void BeginMessages(MessageStack messages)
    {
      if (messages is not null)
      {
        messages.CollectionChanged += OnMessageStackChanged;
      }
    }

    protected void EndMessages(MessageStack messages)
    {
      if (messages is not null)
      {
        messages.CollectionChanged -= OnMessageStackChanged;
      }
    }

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Set before Messages is cleared, so OnLostFocus no longer cancels and Release no longer
        // completes the task. The null assignment also unsubscribes from the old stack.
        m_disposed = true;
        // Clear bound properties.
        Messages = null;
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Fields

    protected readonly SimpleBorder m_bg = new SimpleBorder();

    #endregion

    #region Theming

    /// <summary>
    /// These defaults apply until OnThemeChanged replaces them from the theme.
    /// </summary>
    protected Color m_defaultColor = SystemColors.ControlBackground;
    protected Color m_defaultTextColor = SystemColors.ControlText;
    protected Color m_errorColor = Colors.Red;
    protected Color m_errorTextColor = SystemColors.ControlText;

    #endregion
  }
}
