/*
 * A minimal tree node with a Guid, a read-only parent link and a mutable child list.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Structures.Recall
{
    internal interface IRecallNode
    {
        Guid Id { get; }
        IRecallNode Parent { get; }
        List<IRecallNode> Children { get; }
    }
}
