using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Provides a base tip aspect that uses messages to display tip information.
  /// </summary>
  public abstract class MessageTipAspect : TipAspect, IMessageTipAspect
  {
    #region Properties

    /// <inheritdoc />
    public bool IsShowingMessage
    {
      get => m_isShowingMsg;
      protected set
      {
        if (m_isShowingMsg == value)
          return;

        m_isShowingMsg = value;
        OnPropertyChanged(nameof(IsShowingMessage));
      }
    }

    /// <inheritdoc />
    public MessageStack Messages
    {
      get { return m_messages; }
      set
      {
        if (m_messages == value)
          return;

        // The handler is moved from the old stack to the new one so events from the old stack no
        // longer update the tip.
        EndMessages(m_messages);
        m_messages = value;
        BeginMessages(m_messages);
        OnPropertyChanged(nameof(Messages));
      }
    }

    #endregion

    #region Data
    protected MessageStack m_messages;

    protected MessageKind m_defaultTipKind
      = MessageKind.Information;

    protected string m_defaultTipHeader
      = string.Empty;

    protected string m_defaultTip
      = string.Empty;

    protected bool m_isShowingMsg;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageTipAspect"/> class
    /// with default constructor.
    /// </summary>
    protected MessageTipAspect() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageTipAspect"/> class.
    /// </summary>
    /// <param name="kind">
    /// The default kind of tip message.
    /// </param>
    /// <param name="header">
    /// The tip default heading text.
    /// </param>
    /// <param name="tip">
    /// The default tip message text text.
    /// </param>
    public MessageTipAspect(MessageKind kind, string header,
      string tip)
      : base(kind, header, tip)
    {
      // These defaults are kept apart from the live Tip* values, which messages overwrite; the tip
      // reverts to them when the stack empties.
      m_defaultTipKind = kind;
      m_defaultTipHeader = header;
      m_defaultTip = tip;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageTipAspect"/> class.
    /// </summary>
    /// <param name="kind">
    /// The default kind of tip message.
    /// </param>
    /// <param name="header">
    /// The tip default heading text.
    /// </param>
    /// <param name="tip">
    /// The default tip message text text.
    /// </param>
    /// <param name="linkText">
    /// The link label text.
    /// </param>
    /// <param name="linkUri">
    /// The link <see cref="Uri"/> to open on request.
    /// </param>
    public MessageTipAspect(MessageKind kind, string header,
      string tip, string linkText, Uri linkUri)
      : base(kind, header, tip, linkText, linkUri)
    {
      m_defaultTipKind = kind;
      m_defaultTipHeader = header;
      m_defaultTip = tip;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the message stack header text for the specified
    /// <see cref="Message"/>.
    /// </summary>
    /// <param name="message">
    /// The <see cref="Message"/> to get header text for.
    /// </param>
    /// <returns>
    /// Header text <see cref="string"/>.
    /// </returns>
    protected abstract string GetMessageHeader(Message message);

    /// <summary>
    /// Handles the change of a <see cref="MessageStack"/> when it's
    /// <see cref="MessageStack.CollectionChanged"/> event is raised.
    /// </summary>
    /// <param name="sender">
    /// The sending object.
    /// </param>
    /// <param name="e">
    /// The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/>
    /// </param>
    protected void OnMessageStackChanged(object sender,
      NotifyCollectionChangedEventArgs e)
    {
      // Collection events may arrive off the UI thread, so the bound tip properties are updated
      // through InvokeEvent.
      InvokeEvent(() =>
      {
        Message message = default;
        // A null stack or empty stack both fall through to the default tip.
        if (m_messages?.TryPeek(out message) ?? false)
        {
          // The newest message replaces the tip kind, header and text, but the link and more text
          // stay as they were.
          TipKind = message.Kind;
          TipHeader = GetMessageHeader(message);
          TipText = message.Text;
          IsShowingMessage = true;
          return;
        }

        // revert to default tip state
        TipKind = m_defaultTipKind;
        TipHeader = m_defaultTipHeader;
        TipText = m_defaultTip;
        // IsShowingMessage is set last, after the tip text has been updated.
        IsShowingMessage = false;
      });
    }

    /// <summary>
    /// Invokes an <see cref="System.Action"/> on the UI thread.
    /// </summary>
    /// <param name="action">
    /// The <see cref="System.Action"/> to execute on the UI thread.
    /// </param>
    protected abstract void InvokeEvent(Action action);

    /// <summary>
    /// Registers a message stack collection changed event.
    /// </summary>
    /// <param name="messages">
    /// The message stack to register handler for.
    /// </param>
    protected void BeginMessages(MessageStack messages)
    {
      // A null stack is allowed, so clearing Messages detaches without failing.
      if (messages != null)
        messages.CollectionChanged += OnMessageStackChanged;
    }

    /// <summary>
    /// Unregisters a message stack collection changed event.
    /// </summary>
    /// <param name="messages">
    /// The message stack to unregister handler for.
    /// </param>
    protected void EndMessages(MessageStack messages)
    {
      if (messages != null)
        messages.CollectionChanged -= OnMessageStackChanged;
    }

    #endregion
  }
}
