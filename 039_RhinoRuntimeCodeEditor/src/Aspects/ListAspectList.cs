/*
 * An observable collection with bulk and replace operations that edit the inner Items list
 * directly and then raise notifications themselves, rather than letting the base raise one per
 * insert. Each mutator calls CheckReentrancy, changes Items, then raises Count and Item[] property
 * changes followed by collection events. Bulk adds and removes report one single-item event per
 * element, while the Reset overloads send one Reset event for the whole change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  using JetBrains.Annotations;
  using Serialization;

  public class ListAspectList<T> : ObservableCollection<T>, IListAspectList<T>
  {
    /// <summary>
    /// For example Clamp(7, 0, 5) returns 5 and Clamp(-2, 0, 5) returns 0. Min is tested first, so
    /// it wins if min exceeds max.
    /// </summary>
    public static int Clamp(int value, int min, int max)
    {
      if (value < min)
        return min;
      if (value > max)
        return max;

      return value;
    }

    public bool ContainsIndex(int index) => index >= 0 && index < this.Items.Count;

    public bool TryGetItemAt(int index, out T item)
    {
      if (ContainsIndex(index))
      {
        item = this[index];
        return true;
      }

      item = default;
      return false;
    }

    public void ForEach(Action<T> action)
    {
      CheckReentrancy();

      // OfType<T> drops null entries, so action never receives null.
      foreach (var item in this.Items
                               .OfType<T>())
        action.Invoke(item);
    }
    
    public void AddMany(IEnumerable<T> items)
    {
      CheckReentrancy();

      // Takes a snapshot of the input so a lazy sequence is enumerated once; an empty input raises
      // no events at all.
      var list = items.ToArray();
      if (list.Length is 0)
        return;

      foreach (var item in list)
        this.Items.Add(item);

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Add, list);
    }

    public void RemoveMany(IEnumerable<T> items)
    {
      CheckReentrancy();

      // Only items actually found are reported. Each input item removes just its first occurrence,
      // so listing an item twice removes two copies.
      var list = new List<T>();
      foreach (var item in items.ToArray())
      {
        int index = this.Items.IndexOf(item);
        if (index < 0)
          continue;

        this.Items.RemoveAt(index);
        list.Add(item);
      }

      if (!list.Any())
        return;

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Remove, list);
    }

    public void RemoveAny()
    {
      CheckReentrancy();

      // Snapshot taken before Clear so the Remove events can name every former item. On an empty
      // list Count and Item[] are still raised but no collection event follows.
      var list = this.Items.ToArray();

      this.Items.Clear();

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Remove, list, list.Length is 0 ? -1 : 0);
    }
    
    public void Replace(T oldItem, T newItem)
    {
      CheckReentrancy();

      // Does nothing when oldItem is absent. Count is not notified because the length is
      // unchanged.
      var index = this.Items.IndexOf(oldItem);
      if (index >= 0)
      {
        this.Items.RemoveAt(index);
        this.Items.Insert(index, newItem);

        OnCollectionItemsChanged();
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, oldItem, newItem, index));
      }
    }
    void IListAspectList<T>.Move(int oldIndex, int newIndex) => Move(oldIndex, newIndex);
    public void ReplaceMove(T oldItem, T newItem, int newIndex)
    {
      CheckReentrancy();

      var index = this.Items.IndexOf(oldItem);
      if (index >= 0)
      {
        // Compensate for the removal of skipping an extra position
        var removeIndex = index >= newIndex ? newIndex
                                            : newIndex - 1;

        // Example: moving from index 1 to newIndex 4 inserts at 3, because the removal shifted the
        // later items down one; moving from 4 to 1 inserts at 1.
        this.Items.RemoveAt(index);
        this.Items.Insert(removeIndex, newItem);

        OnCollectionItemsChanged();
        // Raises a Replace event and then a Move event, with the Move carrying the actual insert
        // position.
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, oldItem, newItem));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, newItem, removeIndex, index));
      }
    }

    /// <summary>
    /// Observers see Remove events for the old items and then an Add for newItem, not a single
    /// Reset.
    /// </summary>
    public void ReplaceAny(T newItem)
    {
      CheckReentrancy();

      var list = this.Items.ToArray();

      this.Items.Clear();

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Remove, list, list.Length is 0 ? -1 : 0);

      this.Items.Add(newItem);

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Add, new[] { newItem }, 0);
    }
    public void ReplaceAny(IEnumerable<T> newItems)
    {
      CheckReentrancy();

      var list    = this.Items.ToArray();
      // Snapshot newItems before clearing, so a sequence built from this list still reads its old
      // contents.
      var newItemsList = newItems.ToArray();

      this.Items.Clear();

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Remove, list, list.Length is 0 ? -1 : 0);
      
      ReAddItems(this.Items, newItemsList);

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      SafeTriggerCollectionChanged(NotifyCollectionChangedAction.Add, newItemsList, newItemsList.Length is 0 ? -1 : 0);
    }
    
    public void Reset()
    {
      CheckReentrancy();

      this.Items.Clear();

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
    public void Reset(T newItem)
    {
      CheckReentrancy();

      this.Items.Clear();
      this.Items.Add(newItem);

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
    /// <summary>
    /// Unlike ReplaceAny, observers get one Reset event and must reread the whole list.
    /// </summary>
    public void Reset(IEnumerable<T> newItems)
    {
      CheckReentrancy();

      var newItemsList = newItems.ToArray();

      this.Items.Clear();
      ReAddItems(this.Items, newItemsList);

      OnCollectionCountChanged();
      OnCollectionItemsChanged();
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    protected void OnCollectionCountChanged() => OnPropertyChanged(new PropertyChangedEventArgs("Count"));
    protected void OnCollectionItemsChanged() => OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

    /// <summary>
    /// Sends one event per element with no index, so observers receive only single-item Add or
    /// Remove notifications.
    /// </summary>
    protected void SafeTriggerCollectionChanged(NotifyCollectionChangedAction action, System.Collections.IList items, int index)
    {
      foreach (var newItem in items)
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem));
    }
    protected void SafeTriggerCollectionChanged(NotifyCollectionChangedAction action, System.Collections.IList items)
    {
      foreach (var newItem in items)
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem));
    }
    
    protected static void ReAddItems(IList<T> items, T[] added)
    {
      foreach (var item in added)
        items.Add(item);
    }

    #region Constructors

    public ListAspectList() : base() { }
    public ListAspectList(IEnumerable<T> items): base(items) { }

    #endregion
  }
}
