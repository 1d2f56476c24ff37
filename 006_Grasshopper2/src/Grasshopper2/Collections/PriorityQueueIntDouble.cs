/*
 * Keeps integer elements in a min-priority queue backed by a four-way heap in one array, where
 * _size marks how many leading slots are live. Enqueue grows the array when full and sifts the new
 * pair up. TryDequeue reads the root through TryPeek, then refills it by sifting the last node
 * down. RemoveElements drops matching elements in one pass and rebuilds heap order from the last
 * parent back to the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Collections
{
  public class PriorityQueueIntDouble
  {
    /// <summary>
    /// Heap slots: the children of slot i are 4i+1 to 4i+4, and slots at or past _size hold no live
    /// data.
    /// </summary>
    private (int, double)[] _nodes;
    private int _size;

    public PriorityQueueIntDouble()
    {
      _nodes = new (int, double)[0];
    }

    public int Count => _size;

    public void Enqueue(int element, double priority)
    {
      int size = _size;
      if (_nodes.Length == size)
        Grow(size + 1);
      _size = size + 1;

      MoveUp((element, priority), size);
    }

    public bool TryDequeue(out int element, out double priority)
    {
      if (TryPeek(out element, out priority))
      {
        RemoveRootNode();
        return true;
      }
      return false;
    }

    public bool TryPeek(out int element, out double priority)
    {
      if (_size == 0)
      {
        // An empty queue hands back -1 and NaN along with false.
        element = -1;
        priority = double.NaN;
        return false;
      }
      (int e, double p) = _nodes[0];
      element = e;
      priority = p;
      return true;
    }

    public void RemoveElements(HashSet<int> elementsToRemove)
    {
      int newSize = 0;
      for (int i = 0; i < _size; i++)
      {
        if (!elementsToRemove.Contains(_nodes[i].Item1))
          _nodes[newSize++] = _nodes[i];
      }
      _size = newSize;

      // Starts at the parent of the last live slot, (_size-1-1)/4. With six nodes that is 1, so
      // slots 1 and 0 are sifted down. The _size > 1 guard is needed because integer division
      // truncates toward zero, which gives 0 for sizes 0 and 1.
      for (int i = (_size - 2) / 4; _size > 1 && i >= 0; i--)
        MoveDown(_nodes[i], i);
    }

    private void Grow(int minCapacity)
    {
      int oldCapacity = _nodes.Length;

      // Capacity at least doubles and never drops below 4, so an empty array grows to 4, then 8,
      // 16 and so on.
      int newCapacity = Math.Max(oldCapacity * 2,
                                 minCapacity);
      if (newCapacity < 4)
        newCapacity = 4;

      var dest = new (int, double)[newCapacity];
      if (_size > 0)
        Array.Copy(_nodes, dest, _size);

      _nodes = dest;
    }

    private void RemoveRootNode()
    {
      int newSize = --_size;
      int lastNodeIndex = newSize;
      if (lastNodeIndex > 0)
      {
        var lastNode = _nodes[lastNodeIndex];
        MoveDown(lastNode, 0);
      }
      // Resets the vacated slot past the new end to default.
      _nodes[lastNodeIndex] = default;
    }

    private void MoveUp((int, double) node, int nodeIndex)
    {
      while (nodeIndex > 0)
      {
        int parentIndex = GetParentIndex(nodeIndex);
        var parentNode = _nodes[parentIndex];

        // A plain not-less test also stops on equal priorities and on NaN, since any comparison
        // with NaN is false.
        if (!(node.Item2 < parentNode.Item2))
          break;

        _nodes[nodeIndex] = parentNode;
        nodeIndex = parentIndex;
      }

      _nodes[nodeIndex] = node;
    }

    private void MoveDown((int, double) node, int nodeIndex)
    {
      int nodeCount = _size;

      while (true)
      {
        int firstChildIndex = GetFirstChildIndex(nodeIndex);
        if (firstChildIndex >= nodeCount)
          break;

        int minChildIndex = firstChildIndex;
        double minPriority = _nodes[firstChildIndex].Item2;

        int childrenEndIndex = Math.Min(firstChildIndex + 4, nodeCount);
        for (int i = firstChildIndex + 1; i < childrenEndIndex; ++i)
        {
          double nextPriority = _nodes[i].Item2;
          if (nextPriority < minPriority)
          {
            minChildIndex = i;
            minPriority = nextPriority;
          }
        }

        if (node.Item2 <= minPriority)
          break;

        _nodes[nodeIndex] = _nodes[minChildIndex];
        nodeIndex = minChildIndex;
      }

      _nodes[nodeIndex] = node;
    }

    private static int GetParentIndex(int index) => (index - 1) / 4;
    private static int GetFirstChildIndex(int index) => (index * 4) + 1;
  }
}
