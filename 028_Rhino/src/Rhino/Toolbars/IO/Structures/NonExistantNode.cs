/*
 * Stands in as the Parent of detached nodes. Its Id is the empty Guid, it has no children, and
 * writes to Name and Parent are ignored. As a record with no fields, every instance equals every
 * other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Rhino.Toolbars.IO.Structures
{
    internal record NonExistantNode : IToolbarNode
    {
        public Guid Id => Guid.Empty;
        public LocaleText Name { get => "NonExistantNode"; set { } }
        public IToolbarNode Parent { get => new NonExistantNode(); set { } }
        public IReadOnlyCollection<IToolbarNode> Children => new List<IToolbarNode>();

        public override string ToString() => nameof(NonExistantNode);

        public IToolbarNode ReturnCopy(bool recursive)
        {
            return new NonExistantNode();
        }
    }
}
