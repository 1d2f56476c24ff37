using System;
using System.Collections.Generic;
using Grasshopper2.Diagnostics;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Unsafe cache. It is the caller's responsibility ensure that the SubDs wont be modified/disposed while this cache is used.
  /// </summary>
  internal sealed class RiskySubDToBrepCache
  {
    private readonly LinkedList<CacheItem> _list = new();
    private readonly int _capacity;
    private readonly Dictionary<IntPtr, LinkedListNode<CacheItem>> _map;
    /// <summary>
    /// Statistics are written to the log at most once a minute, from inside the lock.
    /// </summary>
    public DateTime LastLogEntry = DateTime.MinValue;
    public ulong ReusedItems, CreatedItems, DroppedItems, CleanedItems;

    private readonly object _lock = new object();

    #region LRU cache implementation
    private sealed class CacheItem
    {
      public readonly Brep Brep;
      public readonly IntPtr Pointer;
      /// <summary>
      /// A weak reference lets the cache notice a SubD that has been collected. Native memory at a
      /// reused address would otherwise return a stale brep.
      /// </summary>
      public readonly WeakReference<SubD> SubD;

      public CacheItem(IntPtr address, Brep brep, SubD subd)
      {
        Brep = brep;
        Pointer = address;
        SubD = new WeakReference<SubD>(subd);
      }
    }

    public RiskySubDToBrepCache(int capacity)
    {
      _capacity = capacity;
      _map = new Dictionary<IntPtr, LinkedListNode<CacheItem>>(capacity);
    }

    public Brep ToBrep(SubD subd)
    {
      // Disposed or null SubDs, and SubDs with no native pointer, are never cached and give null.
      if (subd is null || subd.Disposed)
        return null;

      var pointer = Rhino.Runtime.Interop.NativeGeometryConstPointer(subd);
      if (pointer == IntPtr.Zero)
        return null;

      lock (_lock)
      {
        var now = DateTime.UtcNow;
        if ((now - LastLogEntry).TotalMinutes > 1.0)
        {
          Logger.Add(Level.Info, $"SubD Cache Update. Created:{CreatedItems} Reused:{ReusedItems} Dropped:{DroppedItems} Cleaned:{CleanedItems}");
          LastLogEntry = now;
        }

        if (_map.TryGetValue(pointer, out var node))
        {
          // A hit counts only while the original SubD object is alive and not disposed. Otherwise
          // the entry is cleaned and the brep rebuilt.
          if (node.Value.SubD.TryGetTarget(out var cachedSubD) && !cachedSubD.Disposed)
          {
            ReusedItems++;

            // Move to Most Recently Used item (head of the linked list)
            if (!ReferenceEquals(_list.First!, node))
            {
              _list.Remove(node);
              _list.AddFirst(node);
            }

            return node.Value.Brep;
          }

          CleanedItems++;
          _map.Remove(pointer);
          _list.Remove(node);
        }
        CreatedItems++;

        // Cache miss - create the Brep conversion
        var brep = subd.ToBrep(SubDToBrepOptions.DefaultPacked);

        // Check if cache is at capacity
        if (_map.Count >= _capacity)
        {
          // Remove the least recently used item (tail of the linked list)
          var lruNode = _list.Last;
          // Eviction happens only on a miss, after a stale entry for this pointer has already been
          // removed, so the count never goes above capacity.
          _map.Remove(lruNode.Value.Pointer);
          _list.RemoveLast();
          DroppedItems++;
        }

        // Add the new item at the head of the list (Most Recently Used position)
        var cacheItem = new CacheItem(pointer, brep, subd);
        var newNode = new LinkedListNode<CacheItem>(cacheItem);
        _list.AddFirst(newNode);
        _map[pointer] = newNode;

        return brep;
      }
    }
    #endregion
  }
}
