using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding that has no parameters.
/// </summary>
public class TriggerBinding
  : Binding
{
  protected readonly Action m_action;

  /// <summary>
  /// Initializes a new instance of the <see cref="TriggerBinding"/> class.
  /// </summary>
  /// <param name="action">The action.</param>
  /// <param name="notifier">The property-change notifier to bind to.</param>
  /// <param name="name">The property name to bind to.</param>
  /// <exception cref="ArgumentException">If the name-specified property is not found on the given notifier.</exception>
  public TriggerBinding(Action action, INotifier notifier, string name)
    : base(notifier, name)
  {
    m_action = action;
    // This is to initially trigger the bind action on creation of the binding.
    OnPropertyChanged(notifier, new PropertyChangedEventArgs(m_prop.Name));
  }

  protected override void Invoke(INotifier notifier) { m_action(); }
}
