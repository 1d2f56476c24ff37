/*
 * Holds one entry of the tabbed panel: a Nomen that places it by chapter, section, slot, rank and
 * sort key, plus an id, a visibility flag and an icon fetched lazily. Each With method returns the
 * same instance when nothing would change and a new item otherwise, so Composition.ApplyFunc can
 * spot real modifications by reference comparison. Placement changes all go through WithNomen,
 * while visibility is copied on its own. Sort matches an item by its Guid list when one is given,
 * or else by a wildcard on its name.
 */
using Eto.Drawing;
using Grasshopper.UI.Icon;
using System;
using System.Linq;

namespace Grasshopper.UI.TabbedPanel
{
    public sealed class CompositionItem
    {
        private Func<IIcon> _iconRetriever;
        private IIcon _icon;


        public CompositionItem(Nomen nomen, Func<IIcon> icon, Guid id, bool visible)
          : this(nomen, icon, null, id, visible) { }

        private CompositionItem(Nomen nomen, Func<IIcon> iconFunction, IIcon icon, Guid id, bool visible)
        {
            Id = id;
            _icon = icon;
            _iconRetriever = iconFunction;

            Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
            Visible = visible;
        }



        public IIcon Icon
        {
            get
            {
                // The first read calls the retriever and caches the result, then drops the
                // retriever. If it returned null, later reads return null without calling it
                // again.
                var icon = _icon;
                if (icon is null)
                {
                    icon = _iconRetriever?.Invoke();
                    _icon = icon ?? _icon;
                    _iconRetriever = null;
                }

                return icon;
            }
        }
        public Guid Id { get; }
        public Nomen Nomen { get; }
        public bool Visible { get; }

        public Bitmap IconDropShadow => null;

        #region With Methods

        internal CompositionItem WithNomen(Nomen nomen)
        {
            if (Nomen.Equals(nomen))
                return this;

            // The copy keeps the retriever and any icon already cached, so an icon fetched earlier
            // is reused rather than fetched again.
            return new CompositionItem(nomen, _iconRetriever, _icon, Id, Visible);
        }

        internal CompositionItem WithSlot(int slot)
        {
            if (Nomen.Slot == slot)
                return this;

            return WithNomen(Nomen.WithSlot(slot));
        }

        internal CompositionItem WithRank(Rank rank)
        {
            if (Nomen.Rank == rank)
                return this;

            return WithNomen(Nomen.WithRank(rank));
        }

        internal CompositionItem WithSort(string key)
        {
            if (Nomen.SortKey.Equals(key))
                return this;

            return WithNomen(Nomen.WithSortKey(key));
        }

        internal CompositionItem WithChapter(string chapter)
        {
            if (Nomen.Chapter.Equals(chapter, StringComparison.Ordinal))
                return this;

            return WithNomen(Nomen.WithChapter(chapter));
        }

        internal CompositionItem WithSection(string section)
        {
            if (Nomen.Section.Equals(section, StringComparison.Ordinal))
                return this;

            return WithNomen(Nomen.WithSection(section));
        }

        internal CompositionItem WithVisibility(bool visibility)
        {
            if (Visible == visibility)
                return this;

            return new CompositionItem(Nomen, _iconRetriever, _icon, Id, visibility);
        }

        #endregion

        internal CompositionItem Sort(Selector selector, string replacement)
        {
            // With no Guid list, the item name is matched against the selector's item pattern.
            // Otherwise only whether Id is in the list counts, and the name is ignored.
            if (selector.Guids is null)
            {
                // string match
                if (Nomen.Name.WildcardMatch(selector.Item))
                    return WithSort(replacement);
            }
            else
            {
                if (selector.Guids.Contains(Id))
                    return WithSort(replacement);
            }

            return this;
        }
    }
}
