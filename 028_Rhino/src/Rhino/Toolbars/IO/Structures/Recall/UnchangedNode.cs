using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    /// <summary>
    /// Recall node that stores only the Id of its source toolbar node, not a reference, so later
    /// edits to that node do not show through it. Its children start empty.
    /// </summary>
    internal class UnchangedNode : IRecallNode
    {
        public Guid Id { get; }

        public IRecallNode Parent { get; }

        public List<IRecallNode> Children { get; }

        /// <summary>
        /// The node must not be null, because its Id is read immediately.
        /// </summary>
        public UnchangedNode(IToolbarNode node, IRecallNode parent)
        {
            this.Id = node.Id;
            this.Parent = parent;
            Children = new List<IRecallNode>();
        }
    }
}
