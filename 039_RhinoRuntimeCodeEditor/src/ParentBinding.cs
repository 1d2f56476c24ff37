using System;
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor;


/// <summary>
/// Represents a one-way binding between two properties.
/// </summary>
public abstract class ParentBinding
  : IBinding
{
  protected readonly string[] m_names;
  protected readonly int m_index;

  protected readonly System.WeakReference<INotifier> m_notifier;
  protected readonly System.ComponentModel.PropertyDescriptor m_prop;

  protected IBinding m_joined;
  protected IBinding m_child;

  protected bool m_enabled = true;

  /// <summary>
  /// Gets or sets a value indicating whether the data-binding state.
  /// </summary>
  /// <value>Use a value of <c>false</c> to temporarily disable the data-binding. <c>true</c> will re-enable it.</value>
  public bool Enabled { get => m_enabled; set { m_enabled = value; if (m_child is IBinding child) { child.Enabled = value; } } }

  /// <summary>
  /// Gets a value indicating whether this binding is currently bound.
  /// </summary>
  /// <value><c>true</c> if bound; otherwise, <c>false</c>.</value>
  public bool IsBound { get; protected set; } = true;

  /// <summary>
  /// Binds names[index] on this notifier and rebuilds the rest of the path each time that property
  /// changes.
  /// </summary>
  public ParentBinding(INotifier notifier, string[] names, int index)
  {
    string name = names[index];
    PropertyDescriptorCollection messenger = TypeDescriptor.GetProperties(notifier);
    PropertyDescriptor? prop = messenger.Find(names[index], false);
    if (prop is null)
      throw new ArgumentException("Failed to find property \"" + name + "\"");

    m_names = names;
    m_index = index;
    m_prop = prop;
    m_notifier = new WeakReference<INotifier>(notifier);
    notifier.PropertyChanged += OnPropertyChanged;
  }

  public void Join(IBinding other)
  {
    m_joined = other;
    // Passes the join down so the leaf that actually invokes the action suppresses the partner.
    m_child?.Join(other);
  }

  public void Unbind()
  {
    IsBound = false;
    if (m_notifier.TryGetTarget(out var notifier))
    {
      notifier.PropertyChanged -= OnPropertyChanged;
    }
    m_child?.Unbind();
    m_child = null;
  }

  protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    if (!Enabled || e.PropertyName != m_prop.Name)
    {
      return;
    }

    // The old child is detached first, so no handler remains on a previous intermediate object.
    m_child?.Unbind();

    if (m_prop.GetValue(sender) is INotifier notifier)
    {
      int nextIndex = m_index + 1;
      // For names ["A", "B", "C"] at index 0, the next index 1 creates a branch on A; from index
      // 1, index 2 is last and creates a leaf on B.
      m_child = nextIndex == m_names.Length - 1 ? CreateLeaf(notifier, m_names[nextIndex])
              : nextIndex < m_names.Length ? CreateBranch(notifier, m_names, nextIndex)
              : null;

      if (m_joined is IBinding joined)
      {
        m_child?.Join(joined);
      }
    }
    else
    {
      // A null or non-notifying intermediate value leaves the path unbound until this property
      // changes again.
      m_child = null;
    }
  }

  protected abstract IBinding CreateBranch(INotifier notifier, string[] names, int index);
  protected abstract IBinding CreateLeaf(INotifier notifier, string name);
}
