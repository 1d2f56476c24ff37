/*
 * Holds what one solve produced for an object: a main tree, extra trees stored under Guid keys,
 * messages, custom data and the solve duration. Instances come from the factory methods, and Empty
 * and FromException set the duration to TimeSpan.MinValue. The keyed trees live in two parallel
 * lists guarded by a lock on the instance.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Doc
{
  public sealed class SolutionData
  {
    public Messages Messages { get; private set; } = Messages.Empty;
    private Data.ITree _tree;
    private List<Guid> _alternateGuids;
    private List<Data.ITree> _alternateTrees;

    private SolutionData(SolutionId id, TimeSpan duration)
    {
      Id = id;
      Duration = duration;
      CustomData = new FleetingCustomData();
    }

    public static SolutionData Empty(SolutionId id)
    {
      return new SolutionData(id, TimeSpan.MinValue);
    }

    public static SolutionData FromData(SolutionId id, TimeSpan duration, Data.ITree tree)
    {
      var data = new SolutionData(id, duration);
      data.SetTree(tree);
      return data;
    }

    public static SolutionData FromException(SolutionId id, Exception exception)
    {
      return new SolutionData(id, TimeSpan.MinValue)
      {
        Messages = Doc.Messages.FromException(exception, null)
      };
    }

    public SolutionId Id { get; }

    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Empty only when there is no main tree, no message, no keyed tree and no custom data. Id and
    /// Duration are ignored.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        if (_tree is not null)
          return false;
        if (Messages.Count > 0)
          return false;
        if (KeyedTreeCount > 0)
          return false;
        if (CustomData.Count > 0)
          return false;
        return true;
      }
    }

    public Data.ITree Tree() => _tree;

    /// <summary>
    /// Guid.Empty addresses the main tree. The check before the lock returns early when no keyed
    /// tree was ever set. Inside the lock the list is read again and searched linearly.
    /// </summary>
    public Data.ITree Tree(Guid key)
    {
      if (key == Guid.Empty)
        return _tree;

      if (_alternateGuids is null)
        return null;

      lock (this)
      {
        var guids = _alternateGuids;
        if (guids is null)
          return null;

        for (int i = 0; i < guids.Count; i++)
        {
          if (guids[i] == key)
            return _alternateTrees[i];
        }
      }

      return null;
    }

    public void SetTree(Data.ITree tree)
    {
      _tree = tree;
    }

    /// <summary>
    /// Guid.Empty writes the main tree without locking. Otherwise the first key creates both lists,
    /// a known key replaces its tree, and a new key is appended, keeping the two lists
    /// index-aligned.
    /// </summary>
    public void SetTree(Guid key, Data.ITree tree)
    {
      if (key == Guid.Empty)
      {
        _tree = tree;
        return;
      }

      lock (this)
      {
        if (_alternateGuids is null)
        {
          _alternateGuids = new List<Guid>();
          _alternateTrees = new List<Data.ITree>();
          _alternateGuids.Add(key);
          _alternateTrees.Add(tree);
          return;
        }

        for (int i = 0; i < _alternateGuids.Count; i++)
        {
          if (_alternateGuids[i] == key)
          {
            _alternateTrees[i] = tree;
            return;
          }
        }

        _alternateGuids.Add(key);
        _alternateTrees.Add(tree);
      }
    }

    public int KeyedTreeCount => _alternateTrees?.Count ?? 0;

    public FleetingCustomData CustomData { get; }

    /// <summary>
    /// Null messages are ignored. Messages is replaced by the value With returns, not changed in
    /// place here.
    /// </summary>
    public void AddMessage(Message message)
    {
      if (message is null) return;
      Messages = Messages.With(message);
    }

    /// <summary>
    /// An empty or null array returns early. Otherwise the array is wrapped and passed to the
    /// Messages overload, which merges it.
    /// </summary>
    public void AddMessages(params Message[] messages)
    {
      if (messages is null || messages.Length == 0) return;
      AddMessages(new Messages(messages));
    }

    public void AddMessages(Messages messages)
    {
      if (messages is null || messages.Count == 0) return;
      Messages = Messages.Merge(messages);
    }

    public void RemoveMessages(MessageLevel level, string filter)
    {
      if (Messages.Count == 0) return;
      Messages = Messages.Without(level, filter);
    }
  }
}
