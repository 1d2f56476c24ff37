/*
 * Holds an ordered list of toolbars or panels without band rows or percentages. The constructor
 * taking a WorkspaceData sets that workspace as Parent. Nodes are appended or inserted at a
 * checked index, and both adds set the node's Parent to this container. ReturnCopy keeps the Id
 * and appends the copied children in the order CopyMany returns them.
 */
using System;
using System.Collections.Generic;
using Rhino.Toolbars.IO.Helpers;

namespace Rhino.Toolbars.IO.Structures
{
    sealed class UnOrientatedContainerData : IToolbarNode
    {
        private List<IToolbarOrPanel> InternalChildren { get; }

        public Guid Id { get; }
        public IReadOnlyCollection<IToolbarNode> Children => InternalChildren;
        public LocaleText Name { get; set; } = LocaleText.Default;
        public IToolbarNode Parent { get; set; } = new NonExistantNode();

        public UnOrientatedContainerData(WorkspaceData parent) : this(Guid.NewGuid())
        {
            Parent = parent;
        }
        public UnOrientatedContainerData() : this(Guid.NewGuid())
        {

        }

        /// <summary>
        /// The id argument becomes the Id, so copies made through ReturnCopy keep the Id.
        /// </summary>
        private UnOrientatedContainerData(Guid id) : base()
        {
            Id = id;
            InternalChildren = new List<IToolbarOrPanel>();
        }

        /// <summary>
        /// Returns true in every case that does not throw, because there is no refusal path before
        /// the append.
        /// </summary>
        public bool TryAdd(IToolbarOrPanel node)
        {
            InternalChildren.Add(node);
            node.Parent = this;
            return true;
        }

        /// <summary>
        /// The index must be between 0 and Count inclusive. Like the single-argument add, this
        /// sets the node's Parent.
        /// </summary>
        public bool TryAdd(IToolbarOrPanel node, int index)
        {
            if(index < 0)
            {
                return false;
            }

            if(index > InternalChildren.Count)
            {
                return false;
            }

            InternalChildren.Insert(index, node);
            node.Parent = this;
            return true;
        }

        /// <summary>
        /// The count before and after List.Remove shows whether a match was found. Unlike the band
        /// container, the removed node's Parent is left as it was.
        /// </summary>
        public bool TryRemove(IToolbarOrPanel node)
        {
            if (node == null)
            {
                return false;
            }

            var count = InternalChildren.Count;

            InternalChildren.Remove(node);

            return count != InternalChildren.Count;
        }

        public IToolbarNode ReturnCopy(bool recursive)
        {
            var copy = new UnOrientatedContainerData(Id);

            var children = Copier.CopyMany(InternalChildren, recursive);
            foreach (var child in children)
            {
                copy.TryAdd(child);
            }

            return copy;
        }

        public override string ToString()
        {
            return $"UnOrientated Container {Children.Count}";
        }
    }
}
