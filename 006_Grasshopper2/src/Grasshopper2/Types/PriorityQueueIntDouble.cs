/*
 * Keeps integer elements in a min-heap stored in a flat array, where each node has four children,
 * so TryDequeue yields an element with the lowest priority. Enqueue grows the array when it is
 * full, puts the new element in the slot after the last one and moves it up. TryDequeue takes the
 * root, then moves the former last node down from the root.
 */
using System;
using System.Runtime.CompilerServices;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Lightweight priority queue of integer elements with double priorities.
    /// </summary>
    public class PriorityQueueIntDouble
    {
        /// <summary>
        /// Slots 0 to _size-1 hold the heap. The node at index i has its parent at (i-1)/4 and its
        /// children at 4i+1 to 4i+4.
        /// </summary>
        private (int Element, double Priority)[] _nodes;
        private int _size;

        public PriorityQueueIntDouble()
        {
            _nodes = new (int, double)[0];
        }

        public int Count => _size;

        public void Enqueue(int element, double priority)
        {
            int currentSize = _size;
            // Grow doubles the capacity with a minimum of 4. From an empty queue the first Enqueue
            // gives 4 slots, the fifth gives 8, then 16.
            if (_nodes.Length == currentSize)
            {
                Grow(currentSize + 1);
            }
            
            // Size is raised before MoveUp, so the new slot counts as part of the heap while
            // MoveUp fills the hole at index currentSize.
            _size = currentSize + 1;

            MoveUp((element, priority), currentSize);
        }

        public bool TryDequeue(out int currentTvi, out double currentPriority)
        {
            if (_size == 0)
            {
                // On an empty queue the outputs are -1 and NaN and the method returns false.
                currentTvi = -1;
                currentPriority = double.NaN;

                return false;
            }

            currentTvi = _nodes[0].Element;
            currentPriority = _nodes[0].Priority;
            RemoveRootNode();

            return true;

        }


        private void Grow(int minCapacity)
        {
            int newcapacity = Math.Max(_nodes.Length * 2, minCapacity);
            if (newcapacity < 4)
            {
                newcapacity = 4;
            }

            var nt = new (int, double)[newcapacity];
            if (_size > 0)
            {
                Array.Copy(_nodes, nt, _size);
            }
            _nodes = nt;
        }



        private void RemoveRootNode()
        {
            // The last node is sifted down from the root hole. When the root was the only node,
            // nothing moves.
            int lastNodeIndex = --_size;
            if (lastNodeIndex > 0)
            {
                var formerLastNode = _nodes[lastNodeIndex];
                MoveDown(formerLastNode, 0);
            }
            // Clears the vacated slot. When only one node was left, this clears the root itself.
            _nodes[lastNodeIndex] = default;
        }

        private void MoveUp((int element, double priority) node, int nodeIndex)
        {
            while (nodeIndex > 0)
            {
                int parentIndex = GetParentIndex(nodeIndex);
                var parentNode = _nodes[parentIndex];
                // Only a strictly lower priority moves up, so a node with an equal priority stays
                // under its parent.
                if (!(node.priority < parentNode.Priority))
                {
                    break;
                }
                _nodes[nodeIndex] = parentNode;
                nodeIndex = parentIndex;
            }
            _nodes[nodeIndex] = node;
        }

        private void MoveDown((int element, double priority) node, int nodeIndex)
        {
            int size = _size;
            while (true)
            {
                int firstChildIndex = GetFirstChildIndex(nodeIndex);
                if (firstChildIndex >= size)
                {
                    break;
                }

                int minChildIndex = firstChildIndex;
                double minP = _nodes[firstChildIndex].Priority;
                // Scans up to four children, clipped at size. For example, node 0 with size 3
                // checks only children 1 and 2.
                for (int lastChildIndex = Math.Min(firstChildIndex + Arity, size), k = firstChildIndex + 1; k < lastChildIndex; ++k)
                {
                    double p = _nodes[k].Priority;
                    if (p < minP)
                    {
                        minChildIndex = k;
                        minP = p;
                    }
                }
                // Stops when no child has a strictly lower priority, so the moved node settles
                // above children with equal priority.
                if (minP >= node.priority)
                {
                    break;
                }
                _nodes[nodeIndex] = _nodes[minChildIndex];
                nodeIndex = minChildIndex;
            }
            _nodes[nodeIndex] = node;
        }

        private const int Arity = 4;
        private const int Log2Arity = 2;

        private static int GetParentIndex(int index)
        {
            // For example, index 5 gives parent (5-1)/4 = 1, and indices 1 to 4 give parent 0.
            return (index - 1) / Arity;
        }

        private static int GetFirstChildIndex(int index)
        {
            // Shifting by Log2Arity multiplies by four, so index 1 gives first child 5 and has
            // children 5 to 8.
            return (index << Log2Arity) + 1;
        }

    }
}
