/*
 * Snapshots the outline of a workspace as a recall tree. The tree has a root node for the
 * workspace and one child per sidebar and per floating container, and each node holds only its
 * source Id. Deeper toolbar nodes are not replicated. PushChanged later swaps a matching node for
 * a ChangedNode that holds the live toolbar node, so a record marks which parts were changed.
 */
using System;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    internal record RecallRecord
    {
        public IRecallNode Workspace { get; set; }

        /// <summary>
        /// A null workspace gives a NullRecallNode root with no children.
        /// </summary>
        private RecallRecord(WorkspaceData data)
        {
            Workspace = Replicate(data, null);
        }

        /// <summary>
        /// Creates a tree structure of Workspace to record historic changes
        /// </summary>
        /// <param name="data">Workspace data tree</param>
        /// <returns>Recall node</returns>
        public static RecallRecord CreateTree(WorkspaceData data)
        {
            var me = new RecallRecord(data);
            if (data is null)
                return me;
            // Child order is fixed as Left, Top, Right and Bottom, followed by the floating
            // containers in dictionary order.
            me.Workspace.Children.Add(Replicate(data.Left, me.Workspace));
            me.Workspace.Children.Add(Replicate(data.Top, me.Workspace));
            me.Workspace.Children.Add(Replicate(data.Right, me.Workspace));
            me.Workspace.Children.Add(Replicate(data.Bottom, me.Workspace));

            foreach (var kvp in data.Floating)
                me.Workspace.Children.Add(Replicate(kvp.Value, me.Workspace));

            return me;
        }

        public Boolean PushChanged(IToolbarNode changedNode)
        {
            return PushChanged(changedNode, Workspace);
        }

        /// <summary>
        /// Searches depth-first by Id and stops at the first match. The root has no parent and
        /// cannot be replaced, so a match there returns false.
        /// </summary>
        private Boolean PushChanged(IToolbarNode changedNode, IRecallNode recallNode)
        {
            if (changedNode is null || recallNode is null)
                return false;
            if (changedNode.Id == recallNode.Id)
            {
                if (recallNode.Parent is not null)
                {
                    // IndexOf compares recall nodes by reference, because ChangedNode,
                    // UnchangedNode and NullRecallNode do not override Equals.
                    var findIndex = recallNode.Parent.Children.IndexOf(recallNode);
                    if (findIndex < 0)
                        return false;
                    recallNode.Parent.Children.RemoveAt(findIndex);
                    // The replacement keeps the same position and parent but starts with an empty
                    // child list.
                    ChangedNode changed = new(changedNode, recallNode.Parent);
                    recallNode.Parent.Children.Insert(findIndex, changed);
                    return true;
                }
                return false;
            }

            foreach (var child in recallNode.Children)
            {
                var childResult = PushChanged(changedNode, child);
                if (childResult)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// UnchangedNode needs a non-null node, which this check guarantees.
        /// </summary>
        private static IRecallNode Replicate(IToolbarNode node, IRecallNode parent)
        => node is null ? new NullRecallNode(parent) : new UnchangedNode(node, parent);
    }
}
