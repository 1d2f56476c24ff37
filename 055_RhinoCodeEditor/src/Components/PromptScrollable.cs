using System.Collections;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Represents a control that allows scrolling items that inherit from <see cref="PromptItem"/>.
/// </summary>
public class PromptScrollable<TListItem> : BaseScrollable
    where TListItem : PromptItem
{
    /// <summary>
    /// Gets a collection of <see cref="PromptItem"/> that can be manipulated.
    /// </summary>
    public ItemCollection Items { get; }

    /// <summary>
    /// Gets the selected <see cref="PromptItem"/>.
    /// </summary>
    public TListItem? SelectedItem =>
        _index > -1 ? Items[_index] : default;

    /// <summary>
    /// Gets or sets a value determining whether disabled items should be filtered out.
    /// </summary>
    public bool HideDisabledItems { get; set; }

    /// <summary>
    /// Gets or sets a value determining whether the filter should be reset when the control is shown again.
    /// </summary>
    public bool ResetFilterOnOpen { get; set; } = true;

    /// <summary>
    /// Gets or sets the index of the selected <see cref="PromptItem"/>.
    /// </summary>
    public int SelectedIndex
    {
        get => _index;
        set => UpdateSelectedIndex(value);
    }

    /// <summary>
    /// Gets the number of items in the control.
    /// </summary>
    public int Count => _itemsContainer.Items.Count;

    /// <summary>
    /// Gets or sets the search term used in <see cref="PromptItem.Passes"/>.
    /// </summary>
    public string Filter
    {
        get => _filter;
        set
        {
            // Visibility is recomputed for every item each time the filter is set, so a change to
            // HideDisabledItems only takes effect on the next set.
            _filter = value ?? string.Empty;

            foreach (var item in Items)
            {
                var passes = item.Passes(_filter);
                item.Visible = (!HideDisabledItems || item.Enabled) && passes;
            }
        }
    }

    private readonly StackLayout _itemsContainer = new()
    {
        HorizontalContentAlignment = HorizontalAlignment.Stretch
    };
    private int _index = -1;
    private string _filter = string.Empty;

    /// <summary>
    /// Initializes a new instance of <see cref="PromptScrollable"/>.
    /// </summary>
    public PromptScrollable()
    {
        Items = new ItemCollection(_itemsContainer);
        Content = _itemsContainer;
    }

    /// <summary>
    /// Selects the next item in the collection whilst updating the scroll position.
    /// </summary>
    public void SelectNext()
    {
        UpdateSelectedIndex(_index + 1, 1);
    }

    /// <summary>
    /// Selects the previous item in the collection whilst updating the scroll position.
    /// </summary>
    public void SelectPrevious()
    {
        UpdateSelectedIndex(_index - 1, -1);
    }

    /// <inheritdoc />
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        // Clearing the filter before the index means the reset index is applied over the full
        // list.
        if (ResetFilterOnOpen)
        {
            // Reset
            Filter = string.Empty;
            SelectedIndex = -1;
        }
    }

    /// <inheritdoc />
    protected override void OnKeyDown(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Keys.Up:
                e.Handled = true;
                SelectPrevious();
                break;
            case Keys.Down:
                e.Handled = true;
                SelectNext();
                break;
            default:
                base.OnKeyDown(e);
                break;
        }
    }

    /// <summary>
    /// Builds the list of stops from items that are both visible and selectable, so group headers
    /// and filtered-out items are skipped; a negative index or no stops clears the selection to -1.
    /// </summary>
    private void UpdateSelectedIndex(int newIndex, int rollDirection = 0)
    {
        var count = 0;

        List<int> stops = [];
        foreach (var item in Items)
        {
            if (item is { Visible: true, Selectable: true })
                stops.Add(count);

            count++;
        }

        if (newIndex >= 0 && stops.Any())
        {
            // With a direction, stepping past the last stop wraps to the first (and past the first
            // wraps to the last when reversed); a direct set instead snaps to the nearest stop at
            // or after the index, or at or before it.
            var roller = new IndexRoller(newIndex, stops)
            {
                RotateStops = rollDirection is not 0,
                Reverse = rollDirection is < 0
            };

            _index = roller.Step();
        }
        else
            _index = -1;

        UpdateItemsSelection();
        UpdateScrollPosition();
    }

    private void UpdateItemsSelection()
    {
        // Layout is suspended so that changing focus on many items triggers only one relayout.
        _itemsContainer.SuspendLayout();

        var count = 0;
        foreach (var item in Items)
        {
            item.Focused = count == _index;
            count++;
        }

        _itemsContainer.ResumeLayout();
    }

    private void UpdateScrollPosition()
    {
        var selectedItem = SelectedItem;
        if (selectedItem is null)
            return;

        var stackBounds = selectedItem.Bounds;
        var stackTop = stackBounds.Top;
        var stackBottom = stackBounds.Bottom;

        var bounds = Bounds;

        var visibleRect = VisibleRect;
        var visibleRectTop = visibleRect.Top;
        var visibleRectBottom = visibleRect.Bottom;

        // An item that already lies fully inside the visible area leaves the scroll position
        // unchanged.
        if (visibleRectTop < stackTop && stackBottom < visibleRectBottom)
            return;

        if (stackTop < visibleRectTop)
        {
            // Scrolls up by exactly the hidden part so the item's top lines up with the view's
            // top, and never above the start of the content.
            var top = ScrollPosition.Y - Math.Abs(visibleRectTop - stackTop);
            ScrollPosition = new Point(0, top <= 0 ? 0 : top);
        }
        else if (visibleRectBottom < stackBottom)
        {
            // Scrolls down just enough for the item's bottom edge to come into view.
            var bottom = ScrollPosition.Y + Math.Abs(stackBottom - visibleRectBottom);
            ScrollPosition = new Point(0, bottom);
        }
    }

    private sealed class IndexRoller(int position, List<int> stops)
    {
        public bool Reverse { get; set; }
        public bool RotateStops { get; set; } = true;
        public int Position { get; private set; } = position;
        public List<int> Stops { get; } = stops switch
        {
            null => throw new ArgumentNullException(nameof(stops)),
            { Count: 0 } => throw new Exception("At least one stop must be specified"),
            _ => stops
        };

        public int First() => Stops.First();
        public int Last() => Stops.Last();
        public int Step()
        {
            if (!Stops.Any())
            {
                Position = -1;
            }
            else
            {
                var head = RotateStops ? Last() : First();
                var tail = RotateStops ? First() : Last();
                // Example with stops 2,5,8: from position 6, floor is 5 and ceiling is 8; from 9
                // going forward no stop is at or above it, so the ceiling falls back to the first
                // stop, 2.
                var floor = Stops.Where(s => s <= Position).DefaultIfEmpty(head).Max();
                var ceiling = Stops.Where(s => s >= Position).DefaultIfEmpty(tail).Min();
                Position = Reverse ? floor : ceiling;
            }

            return Position;
        }
    }

    public sealed class ItemCollection : IList<TListItem>
    {
        private readonly StackLayout _control;
        public ItemCollection(StackLayout control)
        {
            _control = control;
        }

        public void AddRange(IEnumerable<TListItem> items)
        {
            foreach (var item in items)
                _control.Items.Add(item);
        }

        public TListItem this[int index]
        {
            // Assumes every layout entry holds a TListItem; anything else added to the stack
            // throws here and during enumeration.
            get => (TListItem)_control.Items[index].Control;
            // Setting by index replaces the item at that index.
            set { RemoveAt(index); Insert(index, value); }
        }

        public int IndexOf(TListItem item)
        {
            var count = 0;
            foreach (var control in _control.Items)
            {
                if (ReferenceEquals(control.Control, item))
                    return count;

                count++;
            }

            return -1;
        }

        public void Insert(int index, TListItem item)
        {
            _control.Items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _control.Items.RemoveAt(index);
        }

        public int Count => _control.Items.Count;
        public bool IsReadOnly { get; }

        public bool Contains(TListItem item) => IndexOf(item) >= 0;
        public void Add(TListItem item) => _control.Items.Add(item);
        public bool Remove(TListItem item)
        {
            var index = IndexOf(item);
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }
        public void Clear() => _control.Items.Clear();
        /// <summary>
        /// Goes through a temporary list because the layout's entries are not TListItem instances.
        /// </summary>
        public void CopyTo(TListItem[] array, int arrayIndex) =>
            this.ToList().CopyTo(array, arrayIndex);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<TListItem> GetEnumerator()
        {
            foreach (var layoutItem in _control.Items)
                yield return (TListItem)layoutItem.Control;
        }
    }
}
