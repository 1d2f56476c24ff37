using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding that has no parameters.
/// </summary>
public class ParentTriggerBinding
  : ParentBinding
{
  protected readonly Action m_action;

  /// <summary>
  /// Initializes a new instance of the <see cref="ParentTriggerBinding"/> class.
  /// </summary>
  /// <param name="action">The action.</param>
  /// <param name="notifier">The property-change notifier to bind to.</param>
  /// <param name="names">The property names to bind to.</param>
  /// <param name="index">The index of the property name bound by this binding.</param>
  /// <exception cref="ArgumentException">If the name-specified property is not found on the given notifier.</exception>
  public ParentTriggerBinding(Action action, INotifier notifier, string[] names, int index)
    : base(notifier, names, index)
  {
    m_action = action;
    // This is to initially trigger the bind action on creation of the binding.
    OnPropertyChanged(notifier, new PropertyChangedEventArgs(m_prop.Name));
  }

  protected override IBinding CreateBranch(INotifier notifier, string[] names, int index)
  {
    // Each branch reuses the same action and name array with the next index.
    return new ParentTriggerBinding(m_action, notifier, m_names, index);
  }

  protected override IBinding CreateLeaf(INotifier notifier, string name)
  {
    return new TriggerBinding(m_action, notifier, name);
  }
}
