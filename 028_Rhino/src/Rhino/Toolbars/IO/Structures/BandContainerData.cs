/*
 * Keeps an ordered list of toolbars or panels. Each node's Parent is pointed at this container
 * when it is added, and reset to a placeholder node when it is removed. An add can name a
 * position, which must lie from 0 to the current count. Removal reports whether the list actually
 * shrank. The public constructor makes a fresh Id, while copies pass the existing one to the
 * private constructor.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    class BandContainerData : IToolbarNode
    {
        private List<IToolbarOrPanel> InternalChildren { get; }

        public Guid Id { get; }
        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        /// <summary>
        /// The copy keeps the same Id. Children are copied through Copier.CopyMany, and their
        /// Parent becomes the copy.
        /// </summary>
        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new BandContainerData(Id);

            var children = Copier.CopyMany(InternalChildren, recursive);
            foreach (var child in children)
            {
                copy.TryAdd(child);
            }

            return copy;
        }
        public BandContainerData() : this(Guid.NewGuid())
        {

        }

        private BandContainerData(Guid id) : base()
        {
            Id = id;
            InternalChildren = new List<IToolbarOrPanel>();
        }

        public bool TryAdd(IToolbarOrPanel node)
        {
            if (node == null)
            {
                return false;
            }

            InternalChildren.Add(node);
            node.Parent = this;

            return true;
        }

        /// <summary>
        /// An index equal to Count appends. With 3 children, index 3 adds at the end and index 4
        /// returns false without changing the list.
        /// </summary>
        public bool TryAdd(IToolbarOrPanel node, int index)
        {
            if (node == null)
            {
                return false;
            }

            if (index < 0)
            {
                return false;
            }

            if (index > InternalChildren.Count)
            {
                return false;
            }

            InternalChildren.Insert(index, node);
            node.Parent = this;

            return true;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry. Comparing the count before and after
        /// tells the caller whether anything was removed.
        /// </summary>
        public bool TryRemove(IToolbarOrPanel node)
        {
            if (node == null)
            {
                return false;
            }

            var count = InternalChildren.Count;

            InternalChildren.Remove(node);
            // Detached nodes get a placeholder Parent rather than null, so code walking up the
            // tree never meets a null reference.
            node.Parent = new NonExistantNode();

            return count != InternalChildren.Count;
        }


        public override string ToString()
        {
            return $"Band Container : {Children.Count}";
        }
    }
}
