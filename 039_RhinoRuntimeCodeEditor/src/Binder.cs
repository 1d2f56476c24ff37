/*
 * Gives UI components a property-change event and a set of Bind overloads that all forward to one
 * owned BinderBindings instance, so a component can subscribe actions to properties of other
 * notifiers and release them together. Derived classes raise changes through SetField or
 * OnPropertyChanged. Dispose marks the object disposed and unbinds everything through the virtual
 * Dispose(bool).
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Editor;


using static Binding;

/// <summary>
/// A base-class for all UI components (controls and windows) that use data-binding.
/// </summary>
public abstract class Binder
  : IBinder
{
  protected bool m_disposed;

  public BinderBindings Bindings { get; } = new BinderBindings();

  public event PropertyChangedEventHandler PropertyChanged;

  public IBinding Bind(Action trigger, INotifier notifier, string name)
    => Bindings.Bind(trigger, notifier, name);

  public IBinding Bind(Action trigger, INotifier notifier, params string[] names)
    => Bindings.Bind(trigger, notifier, names);

  public IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, string name)
    => Bindings.Bind(setter, notifier, name);

  public IBinding Bind<TValue>(Action<TValue> setter, INotifier notifier, params string[] names)
    => Bindings.Bind(setter, notifier, names);

  public IBinding Bind<T>(Action trigger, T notifier, Expression<Func<T, object>> expr) where T : INotifier
    => Bindings.Bind(trigger, notifier, expr);

  public IBinding Bind<T, TValue>(Action<TValue> setter, T notifier, Expression<Func<T, TValue>> expr) where T : INotifier
    => Bindings.Bind(setter, notifier, expr);

  public void Unbind()
  {
    Bindings.Unbind();
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string propName = null)
  {
    // A null or empty name passed explicitly is ignored, so handlers never receive a blank
    // property name.
    if (string.IsNullOrEmpty(propName))
    {
      return;
    }
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
  }

  /// <summary>
  /// Stores the value and raises the change only when it differs from the one held.
  /// </summary>
  protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propName = null)
  {
    // The default comparer uses IEquatable or Equals, so setting 5 over an existing 5 returns
    // false and raises no event.
    if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
    {
      return false;
    }
    field = value;
    OnPropertyChanged(propName);
    return true;
  }

  public void Dispose()
  {
    m_disposed = true;
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Overrides should call this base method, because it is what unbinds every binding held in
  /// Bindings.
  /// </summary>
  protected virtual void Dispose(bool disposing)
  {
    if (disposing)
    {
      Bindings.Dispose();
    }
  }
}
