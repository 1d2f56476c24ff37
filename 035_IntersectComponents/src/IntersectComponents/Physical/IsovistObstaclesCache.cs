using System.Collections.Generic;
using Grasshopper2.Data;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// Small LRU cache of parsed <see cref="IsovistObstacles"/> keyed by
    /// (input twig reference + ray cast mode).  Lets the isovist field
    /// components reuse the obstacle precomputation across solve passes
    /// without re-parsing the input each time.
    /// </summary>
    internal sealed class IsovistObstaclesCache
    {
      /// <summary>
      /// The maximum number of entries kept; the least recently used are dropped beyond it.
      /// </summary>
      private readonly int _capacity;
      private readonly LinkedList<IsovistObstacles> _entries = new LinkedList<IsovistObstacles>();
      /// <summary>
      /// The lock guards the list, so concurrent solves can share one cache.
      /// </summary>
      private readonly object _lock = new object();

      public IsovistObstaclesCache(int capacity = 8)
      {
        _capacity = capacity;
      }

      public IsovistObstacles Get(ITwig twig, RayCastMode mode)
      {
        lock (_lock)
        {
          LinkedListNode<IsovistObstacles> node = _entries.First;

          while (node is not null)
          {
            LinkedListNode<IsovistObstacles> next = node.Next;
            IsovistObstacles value = node.Value;
            ITwig cached = value.Twig;

            // Entries whose twig was garbage collected can never match again, so they are pruned
            // during the scan.
            if (cached is null)
            {
              _entries.Remove(node);
            }
            else if (ReferenceEquals(cached, twig) && value.Mode == mode)
            {
              _entries.Remove(node);
              // Moved to the front to mark it as most recently used.
              _entries.AddFirst(node);

              return value;
            }

            node = next;
          }

          // Parsing runs inside the lock, so other callers wait rather than build duplicates.
          IsovistObstacles obstacles = new IsovistObstacles(twig, mode);
          _entries.AddFirst(obstacles);

          while (_entries.Count > _capacity)
          {
            _entries.RemoveLast();
          }

          return obstacles;
        }
      }
    }
}
