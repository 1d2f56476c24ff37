/*
 * Answers every item's expanded query with one fixed value chosen by Expanded() or Reduced();
 * TryGetExpanded always hands out that value and returns true only when the item is expandable.
 */
namespace Rhino.Runtime.Code.Editor.Models
{
    public class AnyExpanded<TItem> : IExpandStates<TItem> where TItem : IExpandable
    {
        protected bool m_expanded;

        public static AnyExpanded<TItem> Expanded()
        {
            return new AnyExpanded<TItem>(expanded: true);
        }

        public static AnyExpanded<TItem> Reduced()
        {
            return new AnyExpanded<TItem>(expanded: false);
        }

        protected AnyExpanded(bool expanded)
        {
            m_expanded = expanded;
        }

        /// <inheritdoc />
        public bool TryGetExpanded(TItem item, out bool expanded)
        {
            expanded = m_expanded;
            return item.IsExpandable;
        }
    }
}
