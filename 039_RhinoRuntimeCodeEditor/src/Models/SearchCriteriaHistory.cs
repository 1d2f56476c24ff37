/*
 * Keeps a bounded list of distinct search terms, newest last, with a cursor for stepping back and
 * forth through them. Push appends a term, moving any existing copy to the end, and puts the
 * cursor on it. PushAsync does the same after a cancellable delay. TryGetPrev and TryGetNext move
 * the cursor and return the term under it.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Rhino.Runtime.Code.Text;

// ReSharper disable once CheckNamespace
namespace Rhino.Runtime.Code.Editor.Models
{
  public class SearchCriteriaHistory
  {
    protected readonly int m_capacity;
    protected readonly List<string> m_terms = new List<string>();
    protected int m_position;

    public int Count => m_terms.Count;

    public SearchCriteriaHistory(int capacity)
    {
      if (capacity <= 0)
        throw new System.ArgumentOutOfRangeException(nameof(capacity));
      m_capacity = capacity;
    }

    public async Task PushAsync(SearchCriteria criteria, int delay, CancellationToken token)
    {
      // Task.Delay throws if the token is cancelled during the wait, so the check after it only
      // catches cancellation requested right as the delay ends.
      await Task.Delay(delay, token);
      if (token.IsCancellationRequested)
        return;
      Push(criteria);
    }

    public void Push(SearchCriteria criteria)
    {
      // The oldest term is dropped when the list is full, even if the pushed term is a duplicate
      // or empty. For example, with capacity 3 and [a, b, c], pushing b gives [b, c], then [c],
      // then [c, b].
      if (m_terms.Count == m_capacity)
        m_terms.RemoveAt(0);
      if (criteria.HasSearchTerm)
      {
        if (m_terms.Contains(criteria.SearchTerm))
          m_terms.Remove(criteria.SearchTerm);
        m_terms.Add(criteria.SearchTerm);
        m_position = (m_terms.Count - 1);
      }
      else
      {
        // An empty search puts the cursor one past the end, so the next TryGetPrev returns the
        // newest term.
        m_position = m_terms.Count;
      }
    }

    public bool TryGetPrev(out string prevTerm)
    {
      prevTerm = null;
      int position = m_position - 1;
      // The cursor stops at index 0, so repeated calls keep returning the oldest term. An empty
      // list returns false.
      position = position <= 0 ? 0 : position;
      if (position < m_terms.Count)
      {
        prevTerm = m_terms[position];
        m_position = position;
        return true;
      }
      return false;
    }

    public bool TryGetNext(out string nextTerm)
    {
      nextTerm = null;
      int position = m_position + 1;
      // The cursor never goes past the end: at the last term this returns false and the cursor
      // stays put.
      position = position < m_terms.Count ? position : m_terms.Count;
      if (position < m_terms.Count)
      {
        nextTerm = m_terms[position];
        m_position = position;
        return true;
      }
      return false;
    }
  }
}
