/*
 * Defines the base grid row: whether it has a name and an item and whether each is editable, its
 * current display text, and an optional in-place edit field for one of those two parts at a time.
 * Activation methods open, move or close that edit field, and the EditField setter sends edited
 * text to SetName or SetItem, which subclasses implement. Character-rectangle measurements within
 * the Layout bounds turn a mouse x-coordinate into a caret position, a block selection or a whole
 * word. Prev and Next walk an ordered sequence of entries, optionally skipping MakeEntry rows.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Prose;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    public abstract class GridEntry
    {
        /// <summary>
        /// At most one of the two edit fields is non-null at a time, because each activation clears
        /// the other; EntryMode and EditField rely on this.
        /// </summary>
        TextWithCaret? _itemEditField;
        TextWithCaret? _nameEditField;

        public abstract bool HasName { get; }
        public abstract bool CanEditName { get; }
        public abstract bool HasItem { get; }
        public abstract bool CanEditItem { get; }

        public abstract void SetName(string text);
        public abstract void SetItem(string text);
        public abstract bool Undo();
        public abstract bool Redo();

        public GridEntry()
        {
            // -1 is the starting value, before any hover box has been set.
            HoverBox = -1;
            // Both texts start as empty and without failure, so drawing and measuring never see
            // null before a subclass sets them.
            NameText = new TextAndFailure(string.Empty, null);
            ItemText = new TextAndFailure(string.Empty, null);
        }

        public EntryMode EntryMode
        {
            get
            {
                // Name is checked first, although the activation methods never leave both fields
                // open at once.
                if (_nameEditField != null) return EntryMode.Name;
                if (_itemEditField != null) return EntryMode.Item;
                return EntryMode.None;
            }
        }

        internal int HoverBox { get; set; }

        public int Index { get; internal set; }

        // If the index is overridden, this is the index the grid-entry wishes to be displayed at. This is useful
        // if an entry is destined to behave in special ways, such as the path entry.
        public virtual int? IndexOverride => null;

        public virtual string NamePlaceholder => null;
        public virtual string ItemPlaceholder => null;

        public virtual TextAlignment NameAlignment => TextAlignment.Left;
        public TextAndFailure NameText { get; protected set; }

        public virtual TextAlignment ItemAlignment => TextAlignment.Left;
        public TextAndFailure ItemText { get; protected set; }

        public virtual bool HasMeta => false;
        public virtual bool CanEditMeta => false;
        public virtual bool HasPick => false;
        public virtual bool CanPick => false;
        public virtual IIcon Icon => null;
        public virtual string IconTitle => "Generic Title";
        public virtual string IconMessage => "This message should have told you something about the icon, but " +
                                              "instead it's just this default text.";

        public virtual Data.Meta.MetaData MetaData { get => null; set { } }
        public virtual void RunPick() { }

        public bool Selected { get; internal set; }
        internal Layout Layout { get; set; }

        public event EventHandler? Modified;

        protected void OnModified() => Modified?.Invoke(this, new EventArgs());

        /// <summary>
        /// Called after the displayed text has been replaced, for example by undo or a load; it
        /// rebuilds whichever edit field is open with the new text but keeps its caret and block,
        /// so the field doesn't keep showing stale text.
        /// </summary>
        protected void OnTextModified()
        {
            if (_itemEditField is not null)
                _itemEditField = new TextWithCaret(ItemText.Text, _itemEditField.Caret, _itemEditField.Block);

            if (_nameEditField is not null)
                _nameEditField = new TextWithCaret(NameText.Text, _nameEditField.Caret, _nameEditField.Block);
        }

        internal void ActivateName()
        {
            if (!HasName) return;
            // Opening the name field closes the item field.
            _itemEditField = null;

            // If the field is already active, then we're done here.
            if (_nameEditField is not null) return;

            // Otherwise, we need to create the field.
            _nameEditField = new TextWithCaret(NameText.Text);
        }

        internal void ActivateItem()
        {
            if (!HasItem) return;
            _nameEditField = null;

            // If the field is already active, then we're done here.
            if (_itemEditField is not null) return;

            // Otherwise, we need to create the field.
            _itemEditField = new TextWithCaret(ItemText.Text);
        }

        internal void Deactivate()
        {
            _itemEditField = null;
            _nameEditField = null;
        }

        /// <summary>
        /// 0 puts the caret at the start when the field is entered from the left, and int.MaxValue
        /// is passed when it is entered from the right.
        /// </summary>
        internal bool TryActivateName(bool fromTheLeft) => TryActivateName(fromTheLeft ? 0 : int.MaxValue);

        internal bool TryActivateName(int caret)
        {
            // Returns false so that a caller moving through the row can try the next part when
            // this entry has no name.
            if (!HasName) return false;
            ActivateName();
            _nameEditField = _nameEditField?.WithCaret(caret);
            return true;
        }

        internal bool TryActivateItem(bool fromTheLeft) => TryActivateItem(fromTheLeft ? 0 : int.MaxValue);

        internal bool TryActivateItem(int caret)
        {
            if (!HasItem) return false;
            ActivateItem();
            _itemEditField = _itemEditField?.WithCaret(caret);
            return true;
        }

        internal TextWithCaret? EditField
        {
            get => _nameEditField ?? _itemEditField;

            set
            {
                // A null value throws here; closing the field has to go through Deactivate.
                if (value is null)
                    throw new ArgumentException("Only Deactivate() may be used to assign a null to the Field.");

                var nameField = _nameEditField;
                if (nameField is not null)
                {
                    if (!HasName)
                        throw new InvalidOperationException("An entry without a name nevertheless has a Name Edit Field.");

                    // An editable field takes the new value and its text is parsed at once through
                    // SetName; a read-only field keeps its own text and takes only the caret and
                    // block from value, so selection still works.
                    if (CanEditName)
                    {
                        _nameEditField = value;
                        SetName(value.Text);
                        return;
                    }

                    _nameEditField = new TextWithCaret(nameField.Text, value.Caret, value.Block);
                    return;
                }

                var itemField = _itemEditField;
                if (itemField is not null)
                {
                    if (!HasItem)
                        throw new InvalidOperationException(
                            "Unselectable or uneditable items cannot have edit fields associated with them.");

                    if (CanEditItem)
                    {
                        _itemEditField = value;
                        SetItem(value.Text);
                        return;
                    }

                    _itemEditField = new TextWithCaret(itemField.Text, value.Caret, value.Block);
                    return;
                }
            }
        }

        internal RectangleF[] NameCharacters(Font font)
        {
            return HasName
                ? Characters(font, NameText.Text, NameAlignment, Layout.NameBounds)
                : new RectangleF[0];
        }

        internal RectangleF[] ItemCharacters(Font font)
        {
            return HasItem
                ? Characters(font, ItemText.Text, ItemAlignment, Layout.ItemBounds)
                : new RectangleF[0];
        }

        /// <summary>
        /// Measures one rectangle per character inside bounds and always returns at least one
        /// rectangle, so callers can safely use cs[0] and cs.Last().
        /// </summary>
        private RectangleF[] Characters(Font font, string text, TextAlignment alignment, RectangleF bounds)
        {
            var cs = GraphicsExtensionMethods.MeasureCharacterRanges(font, text ?? string.Empty, bounds, alignment);

            if (cs.Length == 0)
            {
                // The computer disagrees about the string. So a character should exist at either the left, middle,
                // or right. That means the sensor for a miss should be there.
                float x = bounds.Left;
                if (alignment == TextAlignment.Center) x = bounds.MiddleX;
                else if (alignment == TextAlignment.Right) x = bounds.Right;
                // The fallback is zero-width and placed at the left edge, the middle or the right
                // edge to match the alignment, which is where an empty string's caret would
                // appear.
                cs = new[] { new RectangleF(x, bounds.Y, 0.0f, bounds.Height) };
            }

            return cs;
        }

        /// <summary>
        /// Maps x to a caret boundary between characters: it returns the index of the first
        /// character whose midpoint is at or beyond x, or the length if x is past the last
        /// midpoint; with midpoints 5, 15 and 25, x = 12 gives 1 and x = 30 gives 3.
        /// </summary>
        internal int NameCharBoundaryAt(Font font, float x)
        {
            if (!HasName) return 0;
            if (string.IsNullOrEmpty(NameText.Text)) return 0;
            var cs = NameCharacters(font);
            if (x >= cs.Last().MiddleX) return cs.Length;
            for (int j = 0; j < cs.Length; j++)
                if (x <= cs[j].MiddleX) return j;
            return 0;
        }

        internal int ItemCharBoundaryAt(Font font, float x)
        {
            if (!HasItem) return 0;
            if (string.IsNullOrEmpty(ItemText.Text)) return 0;
            var cs = ItemCharacters(font);
            if (x >= cs.Last().MiddleX) return cs.Length;
            for (int j = 0; j < cs.Length; j++)
                if (x <= cs[j].MiddleX) return j;
            return 0;
        }

        /// <summary>
        /// Maps x to the character under it, or -1 if x is left of the first character or right of
        /// the last; within that span it returns the first character whose right edge is at or
        /// beyond x.
        /// </summary>
        internal int NameCharAt(Font font, float x)
        {
            if (!HasName) return -1;
            if (string.IsNullOrEmpty(NameText.Text)) return -1;
            var cs = NameCharacters(font);
            if (x < cs[0].Left) return -1;
            if (x > cs.Last().Right) return -1;
            for (int j = 0; j < cs.Length; j++)
                if (x <= cs[j].Right) return j;
            return -1;
        }

        internal int ItemCharAt(Font font, float x)
        {
            if (!HasItem) return -1;
            if (string.IsNullOrEmpty(ItemText.Text)) return -1;
            var cs = ItemCharacters(font);
            if (x < cs[0].Left) return -1;
            if (x > cs.Last().Right) return -1;
            for (int j = 0; j < cs.Length; j++)
                if (x <= cs[j].Right) return j;
            return -1;
        }

        /// <summary>
        /// Collapses the block to zero and moves the caret to the boundary nearest x, as a plain
        /// click would; it does nothing if no field is open.
        /// </summary>
        internal void SetCaret(Font font, float x)
        {
            switch (EntryMode)
            {
                case EntryMode.Name:
                    {
                        var itemEditField = _nameEditField;
                        int boundaryAt = NameCharBoundaryAt(font, x);
                        _nameEditField = itemEditField.WithBlock(0).WithCaret(boundaryAt);
                        break;
                    }
                case EntryMode.Item:
                    {
                        var itemEditField = _itemEditField;
                        int boundaryAt = ItemCharBoundaryAt(font, x);
                        _itemEditField = itemEditField.WithBlock(0).WithCaret(boundaryAt);
                        break;
                    }
            }
        }

        /// <summary>
        /// Keeps the caret as the anchor and stretches the block from it to the boundary at x; the
        /// block is signed, so it is negative when x is left of the caret, for example -3 when the
        /// caret is 5 and the boundary is 2.
        /// </summary>
        internal void SetBlock(Font font, float x)
        {
            switch (EntryMode)
            {
                case EntryMode.Name:
                    {
                        var editField = _nameEditField;
                        NameCharBoundaryAt(font, x);
                        _nameEditField = editField.WithBlock(NameCharBoundaryAt(font, x) - editField.Caret);
                        break;
                    }
                case EntryMode.Item:
                    {
                        var editField = _itemEditField;
                        ItemCharBoundaryAt(font, x);
                        _itemEditField = editField.WithBlock(ItemCharBoundaryAt(font, x) - editField.Caret);
                        break;
                    }
            }
        }

        internal void SetWordBlock(Font font, float x)
        {
            switch (EntryMode)
            {
                case EntryMode.Name:
                    {
                        var editField = _nameEditField;
                        // Exits without changing the selection when x is not over a character,
                        // because WordRange throws on a negative index.
                        int wordStart = NameCharAt(font, x);
                        if (wordStart < 0) return;
                        var range = WordRange(editField.Text, wordStart);
                        _nameEditField = new TextWithCaret(editField.Text, range.Start, range.Length);
                        break;
                    }
                case EntryMode.Item:
                    {
                        var editField = _itemEditField;
                        int wordStart = ItemCharAt(font, x);
                        if (wordStart < 0) return;
                        var range = WordRange(editField.Text, wordStart);
                        _itemEditField = new TextWithCaret(editField.Text, range.Start, range.Length);
                        break;
                    }
            }
        }

        /// <summary>
        /// Works on the item text only; the index it passes is -1 when x is not over an item
        /// character.
        /// </summary>
        internal Yanker DigitYanker(Font font, float x) => Yanker.Find(ItemText.Text, ItemCharAt(font, x));

        /// <summary>
        /// Returns the entry just before this one, skipping MakeEntry rows unless includeMake is
        /// set; it returns null when this entry is first or is not in the sequence, and it compares
        /// by reference.
        /// </summary>
        internal GridEntry? Prev (IEnumerable <GridEntry> entries, bool includeMake)
        {
            GridEntry? result = null;

            foreach(var entry in entries)
            {
                if (!includeMake && entry is MakeEntry) continue;
                if (ReferenceEquals(entry, this)) return result;
                result = entry;
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry after this one that passes the same MakeEntry filter, or null if
        /// there is none or this entry is never found.
        /// </summary>
        internal GridEntry? Next(IEnumerable<GridEntry> entries, bool includeMake)
        {
            var foundThis = false;
            foreach (var entry in entries)
            {
                if (!includeMake && entry is MakeEntry) continue;
                if (ReferenceEquals(entry, this)) foundThis = true;
                else if (foundThis) return entry;
            }
            return null;
        }

        /// <summary>
        /// Chooses the selection kind from the character at index: whitespace, word-like characters
        /// (letters, digits, symbols, '.', '-' and '+') or other punctuation, and then selects the
        /// run of that kind around index.
        /// </summary>
        internal static (int Start, int Length) WordRange(string text, int index)
        {
            if (index < 0) throw new IndexOutOfRangeException(nameof(index));
            var startChar = text[index];

            (int, int) region;
            if (char.IsWhiteSpace(startChar))
                region = text.FindWhiteRegion(index);
            // Otherwise, this is not a white-space-select.
            else if (char.IsLetterOrDigit(startChar) || char.IsSymbol(startChar) ||
                startChar == '.' || startChar == '-' || startChar == '+')
                region = text.FindWordRegion(index);
            else
                region = text.FindSymbolRegion(index);

            // The region's second value is taken as the position just before the run and the first
            // as the position just after it, so a region of (5, 1) becomes start 2 and length 3.
            return (region.Item2 + 1, region.Item1 - region.Item2 - 1);
        }
    }
}
