using Rhino.Toolbars.IO.Structures;
using System;

namespace Rhino.Toolbars.IO.Helpers
{
    /// <summary>
    /// Decides whether a toolbar node may be attached under a parent. Both nodes need non-empty,
    /// distinct Ids and must not be the same object. The child's Id must also not appear anywhere
    /// in the tree that contains the parent. That tree is found by walking Parent links up to the
    /// root and is then searched depth-first.
    /// </summary>
    internal static class AddRemoveHelper
    {
        public static Boolean TryAddValidation(IToolbarNode newChild, IToolbarNode parent)
        {
            if (newChild is null)
                return false;
            if (parent is null)
                return false;
            if (newChild.Id == Guid.Empty)
                return false;
            if (parent.Id == Guid.Empty)
                return false;
            if (parent.Id == newChild.Id)
                return false;
            if (parent == newChild)
                return false;
            if (ChildIsInParentTreeAlready(newChild, parent))
                return false;
            return true;
        }

        /// <summary>
        /// Also returns true, which blocks the add, when no root can be reached.
        /// </summary>
        private static Boolean ChildIsInParentTreeAlready(IToolbarNode newChild, IToolbarNode parent)
        {
            if (!TryGetRoot(parent, out var Root))
                return true; // failed to get root, don't treat as attainable due to possible inconsistent object headers
            if (IdExistsInTree(Root, newChild.Id))
                return true;
            return false;
        }

        /// <summary>
        /// The root is the first ancestor whose Parent is NonExistantNode. Reaching null or
        /// NonExistantNode first yields false, with a NonExistantNode placeholder as root.
        /// </summary>
        private static Boolean TryGetRoot(IToolbarNode parent, out IToolbarNode root)
        {
            if (parent is null or NonExistantNode)
            {
                root = new NonExistantNode();
                return false;
            }
            if (parent.Parent is NonExistantNode)
            {
                root = parent;
                return true;
            }
            return TryGetRoot(parent.Parent, out root);
        }

        /// <summary>
        /// Searches depth-first and stops at the first node whose Id matches.
        /// </summary>
        private static Boolean IdExistsInTree(IToolbarNode node, Guid id)
        {
            if (node.Id == id)
                return true;
            foreach (var child in node.Children)
                if (IdExistsInTree(child, id))
                    return true;
            return false;
        }
    }
}
