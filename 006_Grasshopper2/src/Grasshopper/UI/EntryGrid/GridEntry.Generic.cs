/*
 * Backs a grid row whose name and item are typed values parsed from text, and keeps every change
 * in an undo list of name-and-item snapshots. Typed text goes through SetName or SetItem, which
 * parse it and pass the result to the CurrentName or CurrentItem setters. A changed text reaches
 * LoadName or LoadItem, which replace the current snapshot, update the displayed text and raise
 * both notifications. Undo and Redo move through the snapshots and then copy the restored snapshot
 * back into the displayed text in the same way.
 */
using Grasshopper.Collections;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;
using System;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    public abstract class GridEntry<TName, TItem> : GridEntry
    {
        private TextAndFailureAndData<TName>? _nameText;
        private TextAndFailureAndData<TItem>? _itemText;
        /// <summary>
        /// Holds EntryState snapshots; its Current entry is the source of truth for CurrentName and
        /// CurrentItem, while _nameText and _itemText only mirror it for display.
        /// </summary>
        private readonly UndoList<EntryState> _undoStack;

        protected abstract bool ParseName(string text, out TName? name, out ParseFailure? failure);
        protected abstract bool ParseItem(string text, out TItem? item, out ParseFailure? failure);

        protected GridEntry(TextAndFailureAndData<TName>? name, TextAndFailureAndData<TItem>? item)
        {
            // The constructor's arguments become the first snapshot, and only the parts the entry
            // actually has are copied into the displayed text, so a missing part keeps the base
            // class's empty text.
            _undoStack = new UndoList<EntryState>(new EntryState(name, item));
            if (HasName) NameText = CurrentName;
            if (HasItem) ItemText = CurrentItem;
        }

        /// <summary>
        /// Hides the base NameText with a typed version, and the setter writes both, so code that
        /// sees only the base class reads the same text and failure.
        /// </summary>
        public new TextAndFailureAndData<TName>? NameText
        {
            get => _nameText;
            protected set { _nameText = value; base.NameText = value; }
        }

        public new TextAndFailureAndData<TItem>? ItemText
        {
            get => _itemText;
            protected set { _itemText = value; base.ItemText = value; }
        }

        public sealed override void SetName(string text)
        {
            // When parsing fails, the previous data is kept but the new text and its failure are
            // stored, so the row shows what was typed and why it was rejected without losing the
            // last good value.
            if (ParseName(text, out var name, out ParseFailure? failure))
                CurrentName = new TextAndFailureAndData<TName>(name, text, failure);
            else
                CurrentName = new TextAndFailureAndData<TName>(CurrentName.Data, text, failure);
        }

        public sealed override void SetItem(string text)
        {
            if (ParseItem(text, out var item, out ParseFailure? failure))
                CurrentItem = new TextAndFailureAndData<TItem>(item, text, failure);
            else
                CurrentItem = new TextAndFailureAndData<TItem>(CurrentItem.Data, text, failure);
        }

        /// <summary>
        /// Does nothing for an entry without a name; otherwise it makes newName part of the current
        /// snapshot alongside the unchanged item, then refreshes any open edit field before raising
        /// Modified.
        /// </summary>
        internal void LoadName(TextAndFailureAndData<TName> newName)
        {
            if (!HasName) return;
            NameText = newName;
            _undoStack.Current = new EntryState(newName, CurrentItem);
            OnTextModified();
            OnModified();
        }

        internal void LoadItem(TextAndFailureAndData<TItem> newItem)
        {
            if (!HasItem) return;
            ItemText = newItem;
            _undoStack.Current = new EntryState(CurrentName, newItem);
            OnTextModified();
            OnModified();
        }

        internal TextAndFailureAndData<TName>? CurrentName
        {
            get => HasName ? _undoStack.Current.Name : null;
            private set
            {
                // Only an ordinal text change counts as an edit; if the text is the same, for
                // example a re-parse that only changes the failure, the snapshot is replaced
                // through SetCurrentQuietly and none of this entry's events are raised.
                if(!string.Equals(CurrentName.Text, value.Text, StringComparison.Ordinal))
                    LoadName(value);
                else
                    _undoStack.SetCurrentQuietly(new EntryState(value, CurrentItem));
            }
        }

        internal TextAndFailureAndData<TItem>? CurrentItem
        {
            get => HasItem ? _undoStack.Current.Item : null;
            private set
            {
                if(!string.Equals(CurrentItem.Text, value.Text, StringComparison.Ordinal))
                    LoadItem(value);
                else
                    _undoStack.SetCurrentQuietly(new EntryState(CurrentName, value));
            }
        }

        public sealed override bool Undo()
        {
            // Returns false, with no display update or event, when PerformUndo reports that
            // nothing happened.
            if (_undoStack.PerformUndo())
            {
                if (HasName) NameText = CurrentName;
                if (HasItem) ItemText = CurrentItem;
                OnTextModified();
                OnModified();
                return true;
            }

            return false;
        }

        public sealed override bool Redo()
        {
            if (_undoStack.PerformRedo())
            {
                if (HasName) NameText = CurrentName;
                if (HasItem) ItemText = CurrentItem;
                OnTextModified();
                OnModified();
                return true;
            }

            return false;
        }

        /// <summary>
        /// One undo step, holding the name and item together so that a single undo restores both
        /// parts of the row.
        /// </summary>
        private sealed class EntryState
        {
            public readonly TextAndFailureAndData<TName>? Name;
            public readonly TextAndFailureAndData<TItem>? Item;
            public EntryState(TextAndFailureAndData<TName>? name, TextAndFailureAndData<TItem>? item)
            {
                Name = name;
                Item = item;
            }
        }
    }
}
