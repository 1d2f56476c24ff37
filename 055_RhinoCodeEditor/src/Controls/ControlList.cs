/*
 * Shows a scrollable, vertically stacked list of items that can be filtered by text and navigated
 * with the Up and Down keys. All items live in one inner StackLayout, exposed through
 * ItemCollection, which casts each layout entry back to the item type. Selection is kept as an
 * index into all items. UpdateSelectedIndex snaps a requested index onto a visible, selectable
 * item through IndexRoller, then repaints item highlights and scrolls the chosen item into view.
 * The Filter setter only toggles item visibility. Showing the control clears both filter and
 * selection unless ResetFilterOnOpen is turned off.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Controls
{
  internal class ControlList<TListItem> : BaseScrollable where TListItem : ControlListItem
  {
    #region fields..

    /// <summary>
    /// Holds every item, stretched so each item spans the list's width.
    /// </summary>
    private readonly StackLayout _itemsContainer = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch };
    /// <summary>
    /// Index into all items, hidden ones included; -1 means nothing is selected.
    /// </summary>
    private int _index = -1;
    private string _filter = string.Empty;

    #endregion fields..

    #region methods..

    public ControlList() : base()
    {
      Items = new ItemCollection(_itemsContainer);
      Content = _itemsContainer;
    }

    /// <summary>
    /// With stops 1, 3 and 4 and item 4 selected, the request 5 finds no stop at or above it and
    /// wraps to 1.
    /// </summary>
    public void SelectNext() => UpdateSelectedIndex(_index + 1, 1);

    /// <summary>
    /// With stops 1, 3 and 4 and item 1 selected, the request 0 finds no stop at or below it and
    /// wraps to 4. With nothing selected the request is -2, so the selection stays cleared.
    /// </summary>
    public void SelectPrevious() => UpdateSelectedIndex(_index - 1, -1);

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      if (ResetFilterOnOpen)
      {
        Filter = string.Empty;
        SelectedIndex = -1;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Keys.Up:
          // Marked handled so the base control does not also act on the arrow key.
          e.Handled = true;
          SelectPrevious();
          break;

        case Keys.Down:
          e.Handled = true;
          SelectNext();
          break;

        default: base.OnKeyDown(e); break;
      }
    }

    /// <summary>
    /// A rollDirection of 0, used by the SelectedIndex setter, clamps instead of wrapping: with
    /// stops 1, 3 and 4, setting 2 selects 3 and setting 9 selects 4. A negative request, or a list
    /// with no visible selectable item, clears the selection.
    /// </summary>
    private void UpdateSelectedIndex(int newIndex, int rollDirection = 0)
    {
      int currIndex = 0;
      var indices = new List<int>();

      // Collects the positions of items that are both visible and selectable. Hidden items still
      // advance the counter, so the positions match Items indices.
      foreach (var control in Items)
      {
        if (control.Visible && control.Selectable)
          indices.Add(currIndex);
        currIndex++;
      }

      if (newIndex >= 0 && indices.Any())
      {
        var roller = new IndexRoller(newIndex, indices) { RotateStops = rollDirection != 0, Reverse = rollDirection < 0 };
        _index = roller.Step();
      }
      else _index = -1;

      UpdateItemsSelection();
      UpdateScrollPosition();
    }

    private void UpdateItemsSelection()
    {
      // Suspends layout so the per-item background changes are applied in one pass.
      _itemsContainer.SuspendLayout();
      int index = 0;

      foreach (var control in Items)
      {
        control.Focused = index == _index;
        index++;
      }

      _itemsContainer.ResumeLayout();
    }

    /// <summary>
    /// Scrolls the minimum distance needed to show the selected item fully. Nothing happens when
    /// there is no selection or when the item already lies strictly inside the visible rectangle.
    /// </summary>
    private void UpdateScrollPosition()
    {
      if (SelectedItem is not null)
      {
        var tBounds = SelectedItem.Bounds;
        int highTry = tBounds.Top;
        int lowTry = tBounds.Bottom;

        var cBounds = Bounds;
        var visibleRect = VisibleRect;
        int highShown = visibleRect.Top;
        int lowShown = visibleRect.Bottom;

        if (highShown < highTry && lowTry < lowShown) return;

        if (highTry < highShown)
        {
          // Item above the view: with the view at 100..300 and the item top at 80, the offset
          // drops by 20, never below 0.
          int target = ScrollPosition.Y - Math.Abs(highShown - highTry);
          ScrollPosition = new Point(0, (target <= 0) ? 0 : target);
        }
        else if (lowShown < lowTry)
        {
          // Item below the view: the offset grows by how far the item's bottom passes the visible
          // bottom.
          int newOffset = ScrollPosition.Y + Math.Abs(lowTry - lowShown);
          ScrollPosition = new Point(0, newOffset);
        }
      }
    }

    #endregion methods..

    #region properties..

    public ItemCollection Items { get; }

    /// <summary>
    /// Returns null, the type default, when nothing is selected.
    /// </summary>
    public TListItem SelectedItem => (_index > -1) ? Items[_index] : default;

    public bool ResetFilterOnOpen { get; set; } = true;

    public bool HideDisabledItems { get; set; }

    /// <summary>
    /// Getting returns the stored index. Setting goes through the clamping snap in
    /// UpdateSelectedIndex, then rehighlights and scrolls.
    /// </summary>
    public int SelectedIndex
    {
      get => _index;
      set => UpdateSelectedIndex(value);
    }

    public int Count => _itemsContainer.Items.Count;

    public string Filter
    {
      get => _filter;
      set
      {
        // Null becomes empty. An item is shown only if it passes the text test and, when
        // HideDisabledItems is set, is also enabled.
        _filter = value ?? string.Empty;
        foreach (var item in Items)
        {
          var passes = item.Passes(_filter);
          item.Visible = (HideDisabledItems is false || item.Enabled) && passes;
        }
      }
    }

    #endregion properties..

    #region ItemCollection class

    /// <summary>
    /// Presents the layout's entries as a typed list. Reading throws a cast exception for any entry
    /// whose control is not a TListItem.
    /// </summary>
    public sealed class ItemCollection : IList<TListItem>
    {
      private readonly StackLayout _control;

      public ItemCollection(StackLayout control)
      {
        _control = control;
      }

      public void AddRange(IEnumerable<TListItem> items)
      {
        foreach (TListItem item in items)
          _control.Items.Add(item);
      }

      public TListItem this[int index]
      {
        get => (TListItem)_control.Items[index].Control;
        // Replacing is a removal followed by an insertion at the same index.
        set { RemoveAt(index); Insert(index, value); }
      }

      /// <summary>
      /// Matches by reference, comparing each entry's control with the item.
      /// </summary>
      public int IndexOf(TListItem item)
      {
        int idx = 0;
        foreach (var control in _control.Items)
        {
          if (control.Control == item)
            return idx;
          idx++;
        }
        return -1;
      }

      public void Insert(int index, TListItem item) => _control.Items.Insert(index, item);

      public void RemoveAt(int index) => _control.Items.RemoveAt(index);

      public int Count => _control.Items.Count;

      public bool IsReadOnly { get; } = false;

      public bool Contains(TListItem item) => IndexOf(item) >= 0;

      public void Add(TListItem item) => _control.Items.Add(item);

      public bool Remove(TListItem item)
      {
        int index = IndexOf(item);
        if (index < 0) return false;
        RemoveAt(index);
        return true;
      }

      public void Clear() => _control.Items.Clear();

      /// <summary>
      /// Copies through a temporary list built by enumerating this collection.
      /// </summary>
      public void CopyTo(TListItem[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

      public IEnumerator<TListItem> GetEnumerator()
      {
        foreach (var item in _control.Items)
          yield return (TListItem)item.Control;
      }
    }

    #endregion ItemCollection class

    #region IndexRoller class

    /// <summary>
    /// Finds the nearest allowed index (a stop) to a starting position, searching forward or, when
    /// Reverse is set, backward. When no stop lies in that direction, RotateStops chooses between
    /// wrapping to the opposite end and stopping at the nearest end.
    /// </summary>
    private sealed class IndexRoller
    {
      public List<int> Stops { get; }

      public bool RotateStops { get; set; } = true;

      public bool Reverse { get; set; } = false;

      public int Position { get; private set; }

      public IndexRoller(int position, List<int> stops)
      {
        if (stops is null) throw new ArgumentNullException(nameof(stops));
        if (stops.Count is 0) throw new Exception($"At least one stop must be specified");

        Position = position;
        Stops = stops;
      }

      public int First() => Stops.First();

      public int Last() => Stops.Last();

      /// <summary>
      /// For stops 2, 5 and 7 at position 6, previous is 5 and next is 7. At position 9, next falls
      /// back to First (2) when rotating, or to Last (7) when not.
      /// </summary>
      public int Step()
      {
        if (Stops.Any() is false) Position = -1;
        else
        {
          var lower = RotateStops ? Last() : First();
          var upper = RotateStops ? First() : Last();

          var previous = Stops.Where(s => s <= Position).DefaultIfEmpty(lower).Max();
          var next = Stops.Where(s => s >= Position).DefaultIfEmpty(upper).Min();

          Position = (Reverse) ? previous : next;
        }
        return Position;
      }
    }

    #endregion IndexRoller class
  }
}
