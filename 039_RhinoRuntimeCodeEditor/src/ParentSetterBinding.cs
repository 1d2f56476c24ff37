using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding of a value to an object.
/// </summary>
/// <typeparam name="TValue">The value-type for the bound variable.</typeparam>
public class ParentSetterBinding<TValue>
  : ParentBinding
{
  protected readonly Action<TValue> m_action;

  /// <summary>
  /// Initializes a new instance of the <see cref="ParentSetterBinding{TValue}"/> class.
  /// </summary>
  /// <param name="action">The action.</param>
  /// <param name="notifier">The property-change notifier to bind to.</param>
  /// <param name="names">The property names to bind to.</param>
  /// <param name="index">The index of the property name bound by this binding.</param>
  /// <exception cref="ArgumentException">If the name-specified property is not found on the given notifier.</exception>
  public ParentSetterBinding(Action<TValue> action, INotifier notifier, string[] names, int index)
    : base(notifier, names, index)
  {
    m_action = action;
    // This is to initially trigger the bind action on creation of the binding.
    OnPropertyChanged(notifier, new PropertyChangedEventArgs(m_prop.Name));
  }

  protected override IBinding CreateBranch(INotifier notifier, string[] names, int index)
  {
    // Branches share the root's action and full name array, differing only in index.
    return new ParentSetterBinding<TValue>(m_action, notifier, m_names, index);
  }

  protected override IBinding CreateLeaf(INotifier notifier, string name)
  {
    // The leaf is a plain setter binding that reads the last property and passes its value.
    return new SetterBinding<TValue>(m_action, notifier, name);
  }
}
