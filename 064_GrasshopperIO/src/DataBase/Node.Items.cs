/*
 * Manages the named values held directly by a node. Counts and enumeration treat a missing
 * collection as empty. Every successful change clears the cached hash of this node and its
 * ancestors, so equality and hashing see the new content.
 */
using System;
using System.Collections.Generic;

namespace GrasshopperIO.DataBase
{
  partial class Node
  {
    public int ItemCount
    {
      get
      {
        if (SafeItems != null) return SafeItems.Count;
        return 0;
      }
    }
    public IEnumerable<Item> Items
    {
      get
      {
        if (SafeItems == null) return Array.Empty<Item>();
        return SafeItems.Items;
      }
    }
    public bool HasItem(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (ItemCount == 0) return false;
      return SafeItems.Contains(name);
    }
    public bool HasItem(Name name, DataType storageType)
    {
      if (name == null) throw new ArgumentNullException("name");

      if (ItemCount == 0) return false;
      if (!SafeItems.TryFind(name, out var item)) return false;
      return item.Type == storageType;
    }
    public bool HasItemOrNode(Name name)
    {
      return HasItem(name) || HasNode(name);
    }
    public Value FindItem(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");

      return SafeItems?[name]?.Value;
    }
    public void RemoveItem(Name name)
    {
      if (name == null) throw new ArgumentNullException("name");

      // The hash is cleared only when a name was actually removed.
      if (SafeItems != null && SafeItems.RemoveName(name))
        WipeHash();
    }
    public void AddItem(Name name, Value value)
    {
      AddItem(new Item(name, value));
    }
    public void AddItem(Item item)
    {
      if (item == null) throw new ArgumentNullException("item");
      // The collection is created on first use, so a node without items holds no list.
      EnsureItemCollection();

      SafeItems.Add(item);
      WipeHash();
    }
    public void ReplaceItem(Item item)
    {
      if (item == null) throw new ArgumentNullException("item");
      EnsureItemCollection();

      SafeItems.Replace(item);
      WipeHash();
    }
  }
}
