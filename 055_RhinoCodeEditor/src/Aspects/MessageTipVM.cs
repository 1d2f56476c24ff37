/*
 * Thin tip view models over the editor's aspect base classes. TipVM passes its arguments straight
 * through. MessageTipVM can also be built from a library or scope item, taking the message kind,
 * the title and the text. For scope items whose error message carries an exception, it uses that
 * exception's message as the extra text. It picks a localized header from the message kind, raises
 * events on the UI thread, and adds a message stack only when AddMessageStack is called.
 */
using System;

using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

namespace RhinoCodeEditor.Aspects;

public class TipVM : TipAspect
{
  public TipVM(MessageKind kind, string header, string tip)
    : base(kind, header, tip)
  { }
  public TipVM(MessageKind kind, string header, string tip, string linkText, Uri linkUri)
    : base(kind, header, tip, linkText, linkUri)
  { }
}

public class MessageTipVM : MessageTipAspect
{
  /// <summary>
  /// Exists for the shared Empty instance.
  /// </summary>
  protected MessageTipVM() { }
  public MessageTipVM(MessageKind kind, string header, string tip)
    : base(kind, header, tip)
  { }
  public MessageTipVM(MessageKind kind, string header, string tip, string linkText, Uri linkUri)
    : base(kind, header, tip, linkText, linkUri)
  { }

  public MessageTipVM(ILibraryItem item)
    : base(item.Message.Kind, item.Title, item.Message.Text)
  { }
  public MessageTipVM(IScopeItem item)
    : base(item.Message.Kind, item.Title, item.Message.Text)
  {
    TipMoreText = GetMoreText(item);
  }

  /// <summary>
  /// One instance is shared by all callers, so any change to it is seen everywhere.
  /// </summary>
  public static MessageTipVM Empty { get; } = new MessageTipVM();

  /// <summary>
  /// Adds messages.
  /// </summary>
  public MessageTipVM AddMessageStack()
  {
    // A stack is created only if none exists, so repeated calls keep the same one. Returning this
    // lets the call be chained after a constructor.
    if (m_messages is null)
    {
      Messages = new MessageStack();
    }

    return this;
  }

  protected override string GetMessageHeader(Message message)
  {
    switch (message.Kind)
    {
      // Critical, platform and ordinary errors all share the Error header. Information and any
      // unlisted kind fall back to Tip.
      case MessageKind.CriticalError:
      case MessageKind.PlatformError:
      case MessageKind.Error:
        return Localization.LocalizeString("Error", 173);
      case MessageKind.Warning:
        return Localization.LocalizeString("Warning", 182);
      case MessageKind.Information:
      default:
        return Localization.LocalizeString("Tip", 183);
    }
  }
  protected override void InvokeEvent(Action action)
  {
    Application.Instance.Invoke(action);
  }

  protected static string GetMoreText(IScopeItem item)
  {
    // The extra text is filled only for an ErrorMessage that holds an exception. Any other message
    // gives an empty string.
    if (item.Message is ErrorMessage errMsg &&
        errMsg.TryGetException(out var exception))
    {
      return exception.Message;
    }

    return string.Empty;
  }
}
