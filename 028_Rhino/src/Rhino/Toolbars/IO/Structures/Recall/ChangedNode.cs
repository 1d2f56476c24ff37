/*
 * Recall-tree node that keeps a reference to a toolbar node recorded as changed. Its Id is read
 * from that node on each access and falls back to Guid.Empty when the node is null.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    internal class ChangedNode : IRecallNode
    {
        public Guid Id => Node?.Id ?? Guid.Empty;

        public IRecallNode Parent { get; }

        public List<IRecallNode> Children { get; }

        private IToolbarNode Node { get; }

        /// <summary>
        /// Gives a non-recursive copy. A null node, or a copy that is a NonExistantNode, returns
        /// false.
        /// </summary>
        public Boolean TryGetCopyOfNode(out IToolbarNode copy)
        {
            copy = Node?.ReturnCopy(false) ?? new NonExistantNode();
            return copy is not NonExistantNode;
        }

        public ChangedNode(IToolbarNode node, IRecallNode parent)
        {
            this.Node = node;
            this.Parent = parent;
            Children = new List<IRecallNode>();
        }
    }
}
