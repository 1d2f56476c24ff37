using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding of a value to an object.
/// </summary>
/// <typeparam name="TValue">The value-type for the bound variable.</typeparam>
public class SetterBinding<TValue>
  : Binding
{
  protected readonly Action<TValue> m_action;

  /// <summary>
  /// Initializes a new instance of the <see cref="SetterBinding{TValue}"/> class.
  /// </summary>
  /// <param name="action">The action.</param>
  /// <param name="notifier">The property-change notifier to bind to.</param>
  /// <param name="name">The property name to bind to.</param>
  /// <exception cref="ArgumentException">If the name-specified property is not found on the given notifier.</exception>
  public SetterBinding(Action<TValue> action, INotifier notifier, string name)
    : base(notifier, name)
  {
    m_action = action;
    // This is to initially trigger the bind action on creation of the binding.
    OnPropertyChanged(notifier, new PropertyChangedEventArgs(m_prop.Name));
  }

  protected override void Invoke(INotifier notifier)
  {
    // The cast throws if the property value is not a TValue; a null reaching a non-nullable value
    // type also throws.
    TValue value = (TValue)m_prop.GetValue(notifier);
    m_action(value);
  }
}
