/*
 * Keeps a searchable, selectable list on top of ChoiceListAspect: setting SearchTerm raises change
 * notices and starts the subclass's RefreshItems, which rebuilds m_items, without awaiting it.
 * TryGetPrev and TryGetNext step m_selected through m_items and clamp at both ends, and the
 * TrySelect variants also assign Current. The token source is owned here and disposed with the
 * aspect.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class SelectorAspect<T>(
    int defaultIndex
) : ChoiceListAspect<T>(defaultIndex), ISelectorAspect<T>
{
    protected readonly AutoTokenSource m_searchTokens = new();
    protected string m_prompt = string.Empty;
    protected string m_searchTerm = string.Empty;

    public bool HasSearchTerm
        => !string.IsNullOrWhiteSpace(m_searchTerm);

    public string Prompt
    {
        get => m_prompt;
        protected set
        {
            var newValue = value ?? string.Empty;

            if (m_prompt?.Equals(newValue) == true)
                return;

            m_prompt = newValue;
            OnPropertyChanged();
        }
    }

    public string SearchTerm
    {
        get => m_searchTerm;
        set
        {
            // Null becomes empty so HasSearchTerm and the lowercasing done by subclasses never see
            // null.
            var newValue = value ?? string.Empty;

            if (m_searchTerm?.Equals(newValue) == true)
                return;

            m_searchTerm = newValue;
            OnPropertyChanged();
            OnPropertyChanged(nameof(HasSearchTerm));
            // Fire and forget: the setter returns before the refresh finishes, and the task's
            // exceptions are not observed here.
            _ = RefreshItems(m_searchTokens.NextToken());
        }
    }

    public MessageStack Messages { get; protected set; } = new();

    protected abstract Task RefreshItems(CancellationToken token);

    public bool TrySelectPrev(out T? current)
    {
        if (!TryGetPrev(out current)) return false;
        Current = current;
        return true;
    }

    public bool TrySelectNext(out T? current)
    {
        if (!TryGetNext(out current)) return false;
        Current = current;
        return true;
    }

    public bool TryGetPrev(out T? prevItem)
    {
        prevItem = default;

        // Clamped at 0, so from -1 or 0 this yields the first item and true; on an empty list 0 <
        // 0 fails and false is returned. It moves m_selected but leaves Current alone.
        var next = m_selected - 1;
        next = next <= 0 ? 0 : next;

        if (next < m_items.Count)
        {
            prevItem = m_items[next];
            m_selected = next;
            return true;
        }

        return false;
    }

    public bool TryGetNext(out T? nextItem)
    {
        nextItem = default;

        var next = m_selected + 1;
        // Clamped to Count, which then fails the test: with 3 items and m_selected at 2 the result
        // is false and m_selected stays 2.
        next = next < m_items.Count ? next : m_items.Count;

        if (next < m_items.Count)
        {
            nextItem = m_items[next];
            m_selected = next;
            return true;
        }

        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            m_searchTokens.Dispose();
        }
        base.Dispose(disposing);
    }
}
