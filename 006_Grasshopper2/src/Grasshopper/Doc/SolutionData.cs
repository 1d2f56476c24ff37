/*
 * Holds one solution result: a primary tree, optional trees keyed by Guid, accumulated messages,
 * custom data and a run duration. Empty and FromException store TimeSpan.MinValue as the duration;
 * Solution's ordering treats any negative duration as one second. The key Guid.Empty always maps
 * to the primary tree. Keyed trees live in two parallel lists that are created on the first
 * non-empty keyed SetTree and are read and written under lock(this).
 */
using Grasshopper.Data;
using System;
using System.Collections.Generic;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents a time-stamped data-result of a completed solution.
  /// </summary>
  public sealed class SolutionData
  {
    #region members
    private ITree _tree;
    /// <summary>
    /// Index i here pairs with index i in _alternateTrees; both stay null until a non-empty key is
    /// set.
    /// </summary>
    private List<Guid> _alternateGuids;
    private List<ITree> _alternateTrees;
    #endregion members

    #region properties
    public Messages Messages { get; private set; } = Messages.Empty;
    #endregion properties

    #region constructors
    private SolutionData(SolutionId id, TimeSpan duration)
    {
      Id = id;
      Duration = duration;
      CustomData = new FleetingCustomData();
    }
    #endregion constructors

    #region factories
    public static SolutionData Empty(SolutionId id) => new SolutionData(id, TimeSpan.MinValue);

    public static SolutionData FromData(SolutionId id, TimeSpan duration, ITree tree)
    {
      var data = new SolutionData(id, duration);
      data.SetTree(tree);
      return data;
    }


    public static SolutionData FromException(SolutionId id, Exception exception) => new SolutionData(id, TimeSpan.MinValue)
    {
      Messages = Messages.FromException(exception)
    };
    #endregion factories

    #region propities
    public SolutionId Id { get; }

    public TimeSpan Duration { get; set; }

    public bool IsEmpty
    {
      get
      {
        // Id and Duration are not considered, so a result with only timing still counts as empty.
        if (_tree is not null) return false;
        if (Messages.Count > 0) return false;
        if (KeyedTreeCount > 0) return false;
        if (CustomData.Count > 0) return false;
        return true;
      }
    }
    #endregion properties

    #region getters
    /// <summary>
    /// Gets the primary data tree.
    /// </summary>
    public ITree Tree() => _tree;

    /// <summary>
    /// Gets a keyed data tree.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public ITree Tree(Guid key)
    {
      if (key == Guid.Empty) return _tree;
      // Checked outside the lock as a fast path when no keyed tree was ever stored.
      if (_alternateGuids is null) return null;

      lock (this)
      {
        // Linear search; a key appears at most once because SetTree overwrites an existing key
        // rather than appending.
        for (int i = 0; i < _alternateGuids.Count; i++)
          if (_alternateGuids[i] == key)
            return _alternateTrees[i];
      }

      return null;
    }
    #endregion getters

    #region setters
    public void SetTree(ITree tree) => _tree = tree;

    public void SetTree(Guid key, ITree tree)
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
          _alternateTrees = new List<ITree>();

          _alternateGuids.Add(key);
          _alternateTrees.Add(tree);

          return;
        }
        else
        {
          for (int i = 0; i < _alternateGuids.Count; i++)
            if (_alternateGuids[i] == key)
            {
              _alternateTrees[i] = tree;
              return;
            }

          // New keys append to both lists together, keeping the indices aligned.
          _alternateGuids.Add(key);
          _alternateTrees.Add(tree);

          return;
        }
      }
    }

    /// <summary>
    /// Gets the number of keyed trees.
    /// </summary>
    public int KeyedTreeCount => _alternateTrees is null ? 0 : _alternateTrees.Count;

    public FleetingCustomData CustomData { get; }

    public void AddMessage(Message message)
    {
      if (message is null) return;
      this.Messages = Messages.With(message);
    }

    public void AddMessages(params Message[] messages)
    {
      if (messages is null) return;
      if (messages.Length == 0) return;
      // Routes through the Messages overload so both overloads merge the same way.
      this.AddMessages(new Messages(messages));
    }

    public void AddMessages(Messages messages)
    {
      if (messages is null) return;
      // Empty input leaves the existing Messages value unreplaced.
      if (messages.Count == 0) return;

      this.Messages = this.Messages.Merge(messages);
    }
    #endregion setters
  }
}
