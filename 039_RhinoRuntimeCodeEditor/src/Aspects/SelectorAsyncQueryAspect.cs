/*
 * Loads its source items from an async query started in the constructor, then filters them by the
 * search term through the locked refresh path. QueryItems sets IsQuerying around the load, falls
 * back to an empty source on failure and calls OnQueryTaskCompleted either way.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class SelectorAsyncQueryAspect<T> : SelectorAsyncAspect<T>
{
    protected T[] m_source = [];
    protected bool m_monoFilter = true;

    protected SelectorAsyncQueryAspect(
        Func<Task<T[]>> queryTask) : base(-1)
    {
        // Not awaited; if the query completes synchronously, FilterItems and OnQueryTaskCompleted
        // overrides run before the derived constructor body.
        _ = QueryItems(queryTask);
    }

    protected override Task SafeRefreshItems(CancellationToken token)
    {
        if (m_source is null)
            return Task.CompletedTask;

        var term = m_searchTerm.ToLower();
        // -1 never equals a length, so with m_monoFilter off every refresh resets. With it on, 5
        // shown items and 5 filtered items skip the reset even if the items differ.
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

    protected virtual void OnQueryTaskCompleted()
    {
    }

    protected async Task QueryItems(Func<Task<T[]>> itemsTask)
    {
        try
        {
            IsQuerying = true;
            m_source = await itemsTask.Invoke();
            OnQueryTaskCompleted();
            await RefreshItems(m_searchTokens.NextToken());
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Error querying prompt commands async | {ex}");
            m_source = [];
            OnQueryTaskCompleted();
        }
        finally
        {
            IsQuerying = false;
        }
    }

    protected abstract IEnumerable<T> FilterItems(IEnumerable<T> items, string term);
}
