using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding between two properties.
/// </summary>
public abstract class Binding
  : IBinding
{
  protected readonly System.WeakReference<INotifier> m_notifier;
  protected readonly System.ComponentModel.PropertyDescriptor m_prop;
  protected IBinding m_joined;

  /// <summary>
  /// Gets or sets a value indicating whether the data-binding state.
  /// </summary>
  /// <value>Use a value of <c>false</c> to temporarily disable the data-binding. <c>true</c> will re-enable it.</value>
  public bool Enabled { get; set; } = true;

  /// <summary>
  /// Gets a value indicating whether this binding is currently bound.
  /// </summary>
  /// <value><c>true</c> if bound; otherwise, <c>false</c>.</value>
  public bool IsBound { get; protected set; } = true;

  /// <summary>
  /// Throws if the notifier exposes no property with this name; the lookup is case-sensitive.
  /// </summary>
  protected Binding(INotifier notifier, string name)
  {
    var messenger = TypeDescriptor.GetProperties(notifier);
    var prop = messenger.Find(name, false);
    if (prop is null)
      throw new ArgumentException("Failed to find property \"" + name + "\"");
    m_prop = prop;
    // The notifier is held weakly, but the subscription below keeps this binding reachable from
    // the notifier.
    m_notifier = new WeakReference<INotifier>(notifier);
    notifier.PropertyChanged += OnPropertyChanged;
  }

  public void Join(IBinding other)
  {
    m_joined = other;
  }

  public void Unbind()
  {
    IsBound = false;
    // If the notifier has already been collected there is nothing left to unsubscribe from.
    if (m_notifier.TryGetTarget(out var notifier))
    {
      notifier.PropertyChanged -= OnPropertyChanged;
    }
  }

  protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (!Enabled || e.PropertyName != m_prop.Name)
    {
      return;
    }

    if (!(sender is INotifier notifier))
    {
      return;
    }

    // The joined binding is disabled while the action runs, so a two-way pair does not echo the
    // change back and loop.
    if (m_joined is IBinding joined)
    {
      joined.Enabled = false;
      Invoke(notifier);
      joined.Enabled = true;
    }
    else
    {
      Invoke(notifier);
    }
  }

  protected abstract void Invoke(INotifier notifier);
}
