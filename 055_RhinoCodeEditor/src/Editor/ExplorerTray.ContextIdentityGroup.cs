/*
 * Keeps a set of execution context identities with no duplicates and reports each real change to
 * CollectionChanged listeners, so a bound view can follow membership. Add and Remove raise an
 * event only when the underlying HashSet says the item was actually added or removed, while Clear
 * raises a Reset every time.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

using Execution = Rhino.Runtime.Code.Execution;

#pragma warning disable CA1003
#pragma warning disable CA1010

namespace RhinoCodeEditor.Editor
{
  internal sealed class ContextIdentityGroup : IEnumerable<Execution.ContextIdentity>, INotifyCollectionChanged
  {
    #region · Properties ·

    public int Count => _contexts.Count;

    #endregion

    #region · Methods ·

    public bool Contains(Execution.ContextIdentity contextId)
    {
      return _contexts.Contains(contextId);
    }

    /////

    public void Add(Execution.ContextIdentity contextId)
    {
      // HashSet.Add returns false for an identity already present, so adding a repeat stays
      // silent.
      if (_contexts.Add(contextId))
      {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, contextId));
      }
    }

    public void Remove(Execution.ContextIdentity contextId)
    {
      if (_contexts.Remove(contextId))
      {
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, contextId));
      }
    }

    public void Clear()
    {
      _contexts.Clear();
      // Reset fires even when the set was already empty.
      CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    #endregion

    #region · Methods — IEnumerable<Execution.ContextIdentity> ·

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Enumerates the live set, so changing the set during enumeration makes the enumerator throw.
    /// </summary>
    public IEnumerator<Execution.ContextIdentity> GetEnumerator()
    {
      return _contexts.GetEnumerator();
    }

    #endregion

    #region · Events ·

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    #region · Fields ·

    private readonly HashSet<Execution.ContextIdentity> _contexts = [];

    #endregion
  }
}
