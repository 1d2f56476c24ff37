/*
 * Collects into one set the Guid stored under the reserved identifier item of this node and of
 * every descendant, depth first. An identifier item of another data type is skipped, and duplicate
 * Guids collapse in the set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    public HashSet<Guid> AllTypeIdentifiers()
    {
      var collection = new HashSet<Guid>();
      CollectTypeIdentifiers(collection);
      return collection;
    }
    internal void CollectTypeIdentifiers(HashSet<Guid> collection)
    {
      if (ItemCount > 0)
      {
        if (SafeItems.TryFind(IdentifierLocation, out var item))
        {
          if (item.Type == DataType.Guid128)
            collection.Add(item.Value.GetGuid);
        }
      }
      if (NodeCount > 0)
      {
        foreach (var node in Nodes)
          node.CollectTypeIdentifiers(collection);
      }
    }
  }
}
