/*
 * Holds the result of one solution: data trees keyed by Guid, an accumulated Messages value and
 * optional named custom objects. Trees and custom data each use their own lock for reads and
 * writes. Messages is replaced by the value returned from With, Merge or MergeLasting. The
 * factories produce an empty instance, one with a single tree under Guid.Empty, or one that
 * carries only messages built from an exception.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Data;

namespace Grasshopper.Doc
{
  public class StateData
  {
    /// <summary>
    /// Created lazily by SetCustomData; null means no custom data has been set, and IsEmpty and
    /// GetCustomData both allow for that.
    /// </summary>
    private Dictionary<string, object> _custom;
    private readonly Dictionary<Guid, ITree> _trees = new Dictionary<Guid, ITree>();
    private readonly object _customLock = new object();

    public Messages Messages { get; private set; } = Messages.Empty;

    private StateData(SolutionId id, TimeSpan duration)
    {
      Id = id;
      Duration = duration;
    }

    /// <summary>
    /// Each access builds a new instance, so changes made to one Empty result never reach another.
    /// </summary>
    public static StateData Empty =>
      new StateData(SolutionId.None, TimeSpan.MinValue);

    public static StateData FromData(SolutionId id, TimeSpan duration, ITree tree)
    {
      var sd = new StateData(id, duration);
      sd.SetTree(tree);

      return sd;
    }

    public static StateData FromException(SolutionId id, Exception exception)
    {
      return new StateData(id, TimeSpan.MinValue)
      {
        Messages = Messages.FromException(exception)
      };
    }

    public SolutionId Id { get; }

    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Indicate whether the state data contains any content at all, or whether it is
    /// an empty state data.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        // Only content counts: Id and Duration do not affect whether the data is empty.
        if (_trees.Count > 0) return false;
        if (Messages.Count > 0) return false;
        if (_custom != null && _custom.Count > 0) return false;

        return true;
      }
    }

    /// <summary>
    /// The unkeyed overloads use Guid.Empty as the default tree slot.
    /// </summary>
    public ITree Tree()
    {
      return Tree(Guid.Empty);
    }

    public ITree Tree(Guid key)
    {
      lock (_trees)
      {
        if (_trees.TryGetValue(key, out var tree))
          return tree;
      }

      // A missing key yields null rather than an exception.
      return null;
    }

    public void SetTree(ITree tree)
    {
      SetTree(Guid.Empty, tree);
    }

    public void SetTree(Guid key, ITree tree)
    {
      lock (_trees)
      {
        // Remove then Add replaces an existing tree under the same key without a duplicate-key
        // exception.
        _trees.Remove(key);
        _trees.Add(key, tree);
      }
    }

    public void SetCustomData(string name, object value)
    {
      lock (_customLock)
      {
        if (_custom == null)
          _custom = new Dictionary<string, object>();

        // Same replace pattern as SetTree: a later value under the same name overwrites the
        // earlier one.
        _custom.Remove(name);
        _custom.Add(name, value);
      }
    }

    public bool GetCustomData<T>(string name, out T value)
    {
      value = default(T);
      lock (_customLock)
      {
        if (_custom == null) return false;
        if (!_custom.TryGetValue(name, out var obj)) return false;
        // A stored value of the wrong type gives false and leaves value at default(T).
        if (!(obj is T tobj)) return false;
        value = tobj;
        return true;
      }
    }

    public void AddMessage(Message message)
    {
      if (message != null) Messages = Messages.With(message);
    }

    public void AddMessages(params Message[] messages)
    {
      // Null or empty input is ignored, as in the other Add methods.
      if (messages != null && messages.Length > 0) AddMessages(new Messages(messages));
    }

    public void AddMessages(Messages messages)
    {
      if (messages != null && messages.Count > 0) Messages = Messages.Merge(messages);
    }

    public void AddLastingMessages(Messages messages)
    {
      if (messages != null && messages.Count > 0) Messages = Messages.MergeLasting(messages);
    }
  }
}
