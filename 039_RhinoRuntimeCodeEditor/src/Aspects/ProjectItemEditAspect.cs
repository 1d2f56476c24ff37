/*
 * Common base for project item editors: each instance holds its own message stack, a message id
 * and a title, and passes its message stack to the tip aspect.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class ProjectItemEditAspect
    : AspectWithPrefs, IProjectItemEditAspect
  {
    protected readonly Guid m_msgId = Guid.NewGuid();
    protected string m_title = string.Empty;

    public IMessageTipAspect Tip { get; protected set; }

    public MessageStack Messages { get; protected set; } = new MessageStack();

    public string Title
    {
      get => m_title;
      protected set
      {
        var v = value ?? string.Empty;
        if (m_title != v)
        {
          m_title = v;
          OnPropertyChanged();
        }
      }
    }

    protected ProjectItemEditAspect(IMessageTipAspect tip)
    {
      Tip = tip;
      // The callback assigns a MessageStack to Tip.Messages and is bound to this object's Messages
      // property.
      Bind<MessageStack>(ms => Tip.Messages = ms, this, nameof(Messages));
    }
  }
}
