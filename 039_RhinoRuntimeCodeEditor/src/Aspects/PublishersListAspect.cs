/*
 * Keeps an observable list of publishers with a current selection index and passes list changes on
 * to listeners. The inner collection hooks each added item's PropertyChanged and turns any
 * property change into a Reset event. The constructor forwards that event through this class's
 * CollectionChanged, so an edit to one publisher makes views reload the whole list. Selection is
 * tracked by index and reported through SelectedIndex.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class PublishersListAspect : Aspect, IPublishersListAspect, INotifyCollectionChanged
  {
    /// <summary>
    /// Starts at 0 even while the list is empty, so reading the selection before any publisher is
    /// added returns null.
    /// </summary>
    protected int m_selected = 0;

    public int SelectedIndex => m_selected;

    public PublisherAspect GetSelectedPublisher()
    {
      // Returns null when m_selected is out of range, for example on an empty list.
      return m_items.ElementAtOrDefault(m_selected);
    }

    public PublisherIdentity GetSelectedIdentity()
    {
      var publisher = GetSelectedPublisher();
      // Falls back to PublisherIdentity.Empty when nothing is at the selected index and also when
      // the publisher cannot form an identity.
      if (publisher != null && publisher.TryCreateIdentity(out var identity))
        return identity;
      return PublisherIdentity.Empty;
    }

    public void SelectPublisher(PublisherAspect publisher)
    {
      var index = m_items.IndexOf(publisher);
      // A publisher that is not in the list leaves both the selection and the notifications
      // untouched.
      if (index >= 0)
      {
        m_selected = index;
        OnPropertyChanged(nameof(SelectedIndex));
      }
    }

    public void SelectIdentity(PublisherIdentity publisher)
    {
      var index = 0;
      // The loop does not stop at a match, so when several publishers share the identity the last
      // one stays selected; with no match the selection is unchanged.
      foreach (var p in m_items)
      {
        if (p.Identity == publisher)
        {
          m_selected = index;
          OnPropertyChanged(nameof(SelectedIndex));
        }
        index++;
      }
    }

    /// <summary>
    /// Occurs when the collection changes.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged;
    
    protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
    {
      CollectionChanged?.Invoke(this, args);
    }

    protected PublishersCollection m_items = new PublishersCollection();

    public PublishersListAspect()
    {
      // Without this forwarding, adds, removals and the Reset raised by item edits would never
      // reach subscribers of this class.
      m_items.CollectionChanged += (s, e) => OnCollectionChanged(e);
    }

    /// <summary>
    /// Provides observability on the inner collection.
    /// </summary>
    protected class PublishersCollection : ObservableCollection<PublisherAspect>
    {
      protected override void InsertItem(int index, PublisherAspect item)
      {
        base.InsertItem(index, item);
        item.PropertyChanged += OnItemPropertyChanged;
      }

      protected override void RemoveItem(int index)
      {
        // Unhooks the handler before removal so that a removed publisher no longer triggers Reset
        // events.
        this[index].PropertyChanged -= OnItemPropertyChanged;
        base.RemoveItem(index);
      }

      protected void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
      }
    }
  }
}
