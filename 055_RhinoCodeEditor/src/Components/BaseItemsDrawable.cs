using System.Collections.Generic;
using System.Collections.Specialized;
using Eto.Forms;


namespace RhinoCodeEditor.Components;

/// <summary>
/// <para>
/// Base class that can be inherited by any drawble which requires drawing items,
/// such as a custom ComboBox, a list, or a NodeView.
/// </para>
/// <para>
/// It provides the basic DataStoreProperty, which allows a naming scheme shared b
/// y all items to be consistent, and properly hooking up <see cref="INotifyCollectionChanged"/>
/// to avoid stale-caches or data not being displayed due to outside modifications
/// done to the collection.
/// </para>
/// </summary>
/// <typeparam name="TItem"></typeparam>
public abstract class BaseItemsDrawable<TItem> : BaseDrawable
{
  /// <summary>
  /// May be null; the begin and end hooks ignore anything that is not INotifyCollectionChanged.
  /// </summary>
  protected IEnumerable<TItem> m_datastore;

  #region Bindable
  public BindableBinding<BaseItemsDrawable<TItem>, IEnumerable<TItem>> DataStoreBinding
    => new BindableBinding<BaseItemsDrawable<TItem>, IEnumerable<TItem>>(this, Binding.Property<IEnumerable<TItem>>(nameof(DataStore)));

  public IEnumerable<TItem> DataStore
  {
    get => m_datastore;
    set
    {
      // Reassigning the same instance returns early, which also prevents subscribing to
      // CollectionChanged twice.
      if (ReferenceEquals(m_datastore, value))
        return;

      // Unsubscribe from the old collection before switching, or its later changes would keep
      // invalidating this control.
      EndDataStore(m_datastore);
      m_datastore = value;
      BeginDataStore(m_datastore);
      OnPropertyChanged(nameof(DataStore));
    }
  }
  #endregion Bindable

  protected virtual void BeginDataStore(IEnumerable<TItem> datastore)
  {
    if (datastore is INotifyCollectionChanged ncc)
      ncc.CollectionChanged += OnDataStoreChanged;
  }
  protected virtual void EndDataStore(IEnumerable<TItem> datastore)
  {
    if (datastore is INotifyCollectionChanged ncc)
      ncc.CollectionChanged -= OnDataStoreChanged;
  }

  protected void OnDataStoreChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    // Any collection change only schedules a repaint; subclasses holding item caches have to
    // refresh them while drawing.
    Invalidate();
  }
}
