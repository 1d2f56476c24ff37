using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Selector over a fixed snapshot of items, filtered again on every search.
/// </summary>
public abstract class SelectorOfArrayAspect<T> : SelectorAspect<T>
{
    protected readonly T[] m_source;
    protected bool m_monoFilter = true;

    protected SelectorOfArrayAspect(IEnumerable<T> items) : base(-1)
    {
        // Copied once, so later changes to the passed sequence are never seen.
        m_source = items.ToArray();
        _ = RefreshItems(m_searchTokens.NextToken());
    }

    protected override Task RefreshItems(CancellationToken token)
    {
        // The term is lowered before filtering, so FilterItems receives a lower-case term and must
        // compare against lower-cased item text.
        var term = m_searchTerm.ToLower();
        // -1 can never equal a length, so with monofilter off the list is always reset.
        var count = m_monoFilter ? m_items.Count : -1;
        var filterItems = FilterItems(m_source, term).ToArray();

        // finish early if monofilter and we got the same item count to avoid
        // selection jumping around erratically when refreshing items
        if (m_monoFilter && filterItems.Length == count)
        {
            return Task.CompletedTask;
        }

        m_items.Reset(filterItems);

        // re-select to default index when empty otherwise set it to first item
        SetSelected(string.IsNullOrEmpty(term) ? m_defaultIndex : 0);

        return Task.CompletedTask;
    }

    protected abstract IEnumerable<T> FilterItems(IEnumerable<T> items, string term);
}
