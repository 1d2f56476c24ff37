/*
 * Placeholder recall node standing for a missing toolbar node. Its Id is always Guid.Empty and it
 * starts with no children.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    internal class NullRecallNode : IRecallNode
    {
        /// <summary>
        /// The parent is optional and may be left null.
        /// </summary>
        public NullRecallNode(IRecallNode node = null)
        {
            Children = new List<IRecallNode>();
            Parent = node;
        }

        public Guid Id => Guid.Empty;

        public IRecallNode Parent { get; }

        public List<IRecallNode> Children { get; }
    }
}
