/*
 * Mirrors the items of an observable list aspect, filtered by the search term. Assigning Items
 * unsubscribes from the old list, refreshes from the new one and subscribes to it, and every
 * CollectionChanged then refreshes again; these refreshes run directly, without a lock or any use
 * of the token. Disposing sets Items to default, which detaches the handler.
 */
using System.Collections.Specialized;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class SelectorOfListAspect<TList, T>() : SelectorAspect<T>(-1)
    where TList : IListAspect<T>
{
    protected TList? m_source;
    protected bool m_monoFilter = true;

    public TList? Items
    {
        get => m_source;
        set
        {
            // The casts make this a reference comparison, as TList has no class constraint; for
            // value types the boxed copies never compare equal.
            if ((object?)m_source == (object?)value) return;

            // stop listening to old list aspect
            EndItemsAspect(m_source);

            // start listening to new list aspect
            m_source = value;

            // m_source must be assigned first because the refresh inside reads it. Assigning null
            // leaves m_items as they were, since RefreshItems returns early on a null source.
            BeginItemsAspect(m_source);

            OnPropertyChanged();
        }
    }

    protected override Task RefreshItems(CancellationToken token)
    {
        if (m_source is null) return Task.CompletedTask;

        var term = m_searchTerm.ToLower();
        var count = m_monoFilter ? m_items.Count : -1;
        var filterItems = FilterItems(m_source.GetItems(), term).ToArray();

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

    protected virtual void OnListAspectChanged(
        object? sender, NotifyCollectionChangedEventArgs e)
    {
        // With m_monoFilter on, a change that keeps the filtered count, such as replacing one
        // item, leaves the shown list unchanged.
        _ = RefreshItems(m_searchTokens.NextToken());
    }

    protected virtual void BeginItemsAspect(TList? aspect)
    {
        if (aspect is not null)
        {
            var listAspectNotifier = aspect;

            _ = RefreshItems(m_searchTokens.NextToken());
            listAspectNotifier.CollectionChanged += OnListAspectChanged;
        }
    }

    protected virtual void EndItemsAspect(TList? aspect)
    {
        if (aspect is not null)
        {
            var listAspectNotifier = aspect;
            listAspectNotifier.CollectionChanged -= OnListAspectChanged;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Items = default;
        }
        base.Dispose(disposing);
    }
}
