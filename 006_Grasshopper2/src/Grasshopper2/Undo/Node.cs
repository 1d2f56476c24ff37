/*
 * Represents one entry in a branching undo tree whose links are stored as Guids and resolved
 * through the owning History on every access. A node keeps its parent id and an ordered list of
 * child ids. The first id is the primary child and the rest are secondary branches. Navigation
 * members such as Parent, Children, Depth and IsPrimaryNode resolve ids through History.Find, so
 * ids that no longer resolve are skipped or end a walk. The mutators keep each child's ParentId in
 * step with the parent's child list, and Store and the reader constructor round-trip the ids and
 * the Record.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Undo.Actions;
using Grasshopper2.UI.Skinning;

using GrasshopperIO;

#endregion

namespace Grasshopper2.Undo
{
    public sealed class Node
    {
        Guid[] _children;

        /// <summary>
        /// Creates a root: the parent id is empty and the record holds only a RootAction, which
        /// satisfies either test in IsRoot.
        /// </summary>
        internal Node(History history)
        {
            History     = history ?? throw new ArgumentNullException(nameof(history));

            Record      = new Record(("History", "Root"), new RootAction());
            Id          = Guid.NewGuid();
            ParentId    = Guid.Empty;
            _children   = Array.Empty<Guid>();
        }

        /// <summary>
        /// A non-root node must name a parent, which is why an empty Guid is rejected here.
        /// </summary>
        internal Node(History history, Guid parent, Record record)
        {
            if (parent == Guid.Empty)
                throw new ArgumentException("Parent ID may not be empty.");

            History     = history ?? throw new ArgumentNullException(nameof(history));
            Record      = record  ?? throw new ArgumentNullException(nameof(record));
            Id          = Guid.NewGuid();
            ParentId    = parent;
            _children   = Array.Empty<Guid>();
        }

        internal Node(History history, IReader reader)
        {
            History     = history ?? throw new ArgumentNullException(nameof(history));

            Id          = reader.Guid128("Id");
            ParentId    = reader.Guid128("ParentId");
            // ChildIds is written only when non-empty, so a missing entry reads back as an empty
            // array.
            _children   = reader.GuidArray("ChildIds") ?? Array.Empty<Guid>();
            Record      = reader.Storable<Record>("Record");
        }

        internal void Store(IWriter writer)
        {
            writer.Guid128("Id",           Id);
            writer.Guid128("ParentId",     ParentId);
            if (!_children.IsNullOrEmpty())
                writer.GuidArray("ChildIds", _children);
            writer.Storable("Record",       Record);
        }

        public override string ToString()
        {
            return $"{Record.State}:{Record.Name} ({Record.Count})";
        }

        internal History    History      { get; }
        public   Record     Record       { get; private set; }
        /// <summary>
        /// A node counts as root either by having no parent id or by carrying nothing but a single
        /// RootAction.
        /// </summary>
        public   bool       IsRoot       => ParentId == Guid.Empty ||
                                            (Record.Count == 1 && Record[0] is RootAction);
        internal Guid       Id           { get; }
        internal Guid       ParentId     { get; private set; }
        public   Node       Parent       => ParentId == Guid.Empty
                                            ? null
                                            : History.Find(ParentId);
        /// <summary>
        /// Returns the parent unless there is none or the parent is a root node, so callers can
        /// treat the root as absent.
        /// </summary>
        public   Node       ParentIfNotRoot
        {
            get
            {
                var parent = Parent;
                if (parent is null)
                    return null;
                if (parent.IsRoot)
                    return null;
                return parent;
            }
        }

        internal Guid[]     ChildIds     => _children ?? Array.Empty<Guid>();

        /// <summary>
        /// Ids that History.Find cannot resolve are skipped, so this can yield fewer nodes than
        /// ChildIds holds.
        /// </summary>
        public IEnumerable<Node> Children
        {
            get
            {
                if (_children.IsNullOrEmpty())
                    yield break;

                for (int i = 0; i < _children.Length; ++i)
                {
                    var child = History.Find(_children[i]);
                    if (!(child is null))
                        yield return child;
                }
            }
        }
        public Node PrimaryChild => _children.IsNullOrEmpty()
                                        ? null
                                        : History.Find(_children[0]);
        public IEnumerable<Node> SecondaryChildren
        {
            get
            {
                if (_children.IsNullOrEmpty())
                    yield break;

                for (int i = 1; i < _children.Length; ++i)
                {
                    var child = History.Find(_children[i]);
                    if (!(child is null))
                        yield return child;
                }
            }
        }

        /// <summary>
        /// Breadth-first: each pass gathers the children of the previous level, so results come
        /// level by level, nearest first, excluding this node.
        /// </summary>
        public Node[] AllDescendants()
        {
            if (_children.IsNullOrEmpty())
                return new Node[0];

            var list  = new List<Node>();
            var queue = new List<Node>() { this };
            while (true)
            {
                var nextQueue = new List<Node>();
                foreach (var parent in queue)
                    nextQueue.AddRange(parent.Children);

                queue = nextQueue;
                if (queue.Count == 0)
                    break;

                list.AddRange(queue);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Counts resolved ancestors, so a root is 0 and its primary child is 1. The walk stops at
        /// the first parent id that does not resolve.
        /// </summary>
        public int Depth
        {
            get
            {
                int count = 0;
                var node = Parent;
                while (!(node is null))
                {
                    ++count;
                    node = node.Parent;
                }

                return count;
            }
        }

        /// <summary>
        /// Compares resolved nodes by reference and returns the slot index in ChildIds, where 0
        /// means primary, or -1 if absent.
        /// </summary>
        public int IndexOf(Node node)
        {
            if (_children.IsNullOrEmpty() || node == null)
                return -1;

            for (int i = 0; i < _children.Length; ++i)
            {
                var child = History.Find(_children[i]);
                if (ReferenceEquals(node, child))
                    return i;
            }

            return -1;
        }

        public int IndexOf(Record record)
        {
            if (_children.IsNullOrEmpty() || record == null)
                return -1;

            for (int i = 0; i < _children.Length; ++i)
            {
                var child = History.Find(_children[i]);
                if (ReferenceEquals(record, child?.Record))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// True only when the node lies on the chain reached by repeatedly following the first
        /// child downward from here.
        /// </summary>
        public bool IsPrimaryNode(Node node)
        {
            if (node is null)
                return false;

            if (_children.IsNullOrEmpty())
                return false;

            for (var iter = PrimaryChild; iter != null; iter = iter.PrimaryChild)
            {
                if (ReferenceEquals(iter, node))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up from the node toward this one and records whether any step entered through a
        /// non-primary slot. For example, with this→A as primary and A→B as secondary, B returns
        /// true and A returns false. The method returns false if this node is never reached.
        /// </summary>
        public bool IsSecondaryNode(Node node)
        {
            if (node is null)
                return false;

            if (_children.IsNullOrEmpty())
                return false;

            bool breakFound = false;
            for (var iter = node.Parent; iter != null; iter = node.Parent)
            {
                if (!ReferenceEquals(iter.PrimaryChild, node))
                    breakFound = true;

                if (ReferenceEquals(iter, this))
                    return breakFound;

                node = iter;
            }

            return false;
        }

        public bool IsDescendantNode(Node node)
        {
            if (node is null)
                return false;

            for (node = node.Parent; node != null; node = node.Parent)
                if (ReferenceEquals(node, this))
                    return true;

            return false;
        }

        internal Node YoungestPrimaryDescendant
        {
            get
            {
                if (PrimaryChild is not Node node)
                    return null;

                while (true)
                {
                    if (node.PrimaryChild is not Node child)
                        return node;

                    node = child;
                }
            }
        }

        /// <summary>
        /// Follows the primary chain for as long as nodes are still undoable and returns the last
        /// one. It returns null when the primary child is missing or already in the Redo state.
        /// </summary>
        internal Node YoungestPrimaryUndoDescendant
        {
            get
            {
                if (PrimaryChild is not Node node)
                    return null;

                if (node.Record.State == State.Redo)
                    return null;

                while (true)
                {
                    if (node.PrimaryChild is not Node child)
                        return node;

                    if (child.Record.State == State.Redo)
                        return node;

                    node = child;
                }
            }
        }

        internal Node AddPrimaryChild(Record record)
        {
            var node = new Node(History, Id, record);
            AddPrimaryChild(node);
            return node;
        }

        /// <summary>
        /// Inserting at index 0 demotes the former primary child to the first secondary slot. A
        /// node that is already a child is ignored.
        /// </summary>
        internal void AddPrimaryChild(Node node)
        {
            if (node is null)
                return;

            if (IndexOf(node) >= 0)
                return;

            if (_children.IsNullOrEmpty())
                _children = new Guid[] { node.Id };
            else
                _children = _children.Insert(0, node.Id);

            node.ParentId = Id;
        }

        /// <summary>
        /// New ids go after the existing children, keeping the current primary in place.
        /// </summary>
        internal void AddSecondaryChildren(IEnumerable<Node> children)
        {
            var nodes = children.ToArray();
            if (nodes.IsNullOrEmpty())
                return;

            foreach (var node in nodes)
                node.ParentId = Id;

            var ids = nodes.Convert(n => n.Id);
            if (_children.IsNullOrEmpty())
                _children = ids;
            else
                _children = _children.Append(ids);
        }

        internal bool RemoveChild(Node child)
        {
            int index = IndexOf(child);
            if (index < 0)
                return false;

            _children = _children.RemoveAt(index);
            child.ParentId = Guid.Empty;
            return true;
        }

        /// <summary>
        /// On an empty child list, a null find with a non-null replace adds replace as the only
        /// child. Otherwise find must be a current child, and a null replace removes it. The old
        /// child's ParentId is cleared only if it still points here.
        /// </summary>
        internal bool ReplaceChild(Node find, Node replace)
        {
            if (_children.IsNullOrEmpty())
            {
                if (find == null && replace != null)
                {
                    _children = new Guid[] { replace.Id };
                    replace.ParentId = Id;
                    return true;
                }

                return false;
            }

            int index = IndexOf(find);
            if (index < 0)
                return false;

            if (replace == null)
                _children = _children.RemoveAt(index);
            else
            {
                replace.ParentId = Id;
                _children[index] = replace.Id;
            }

            if (find.ParentId == Id)
                find.ParentId = Guid.Empty;

            return true;
        }

        internal bool PromoteChild(Record record)
        {
            return PromoteChild(IndexOf(record));
        }

        internal bool PromoteChild(Node node)
        {
            return PromoteChild(IndexOf(node));
        }

        /// <summary>
        /// Moves the child at the index to the front. For example, [a,b,c] with index 2 becomes
        /// [c,a,b]. Index 0 is already primary and -1 means not found, so both return false.
        /// </summary>
        internal bool PromoteChild(int index)
        {
            if (index <= 0)
                return false;

            var child = _children[index];
            _children = _children.RemoveAt(index)
                                 .Insert(0, child);

            return true;
        }
    }
}
