using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Toolbars;

namespace Rhino.UI.Generic
{
  /// <summary>
  /// A collection of the items of one kind of a toolbar file (macros, toolbars, groups, menus). It
  /// stores copies of the items it is given, tells listeners of additions and changes, and writes its
  /// items inside an element of its own.
  /// </summary>
  abstract class Collection<T> : IEnumerable<T>, IDisposable where T : RuiFileItem
  {
    public delegate void ModifyItemHandler(Collection<T> sender, T oldItem, T newItem);
    public delegate void ItemEventHandler(Collection<T> sender, int index, T item);

    public event ItemEventHandler ItemAdded;
    public event ItemEventHandler ItemDeleted;
    public event ModifyItemHandler ItemModified;

    readonly List<T> m_items = new List<T>();

    protected Collection(RuiFile file)
    {
      File = file;
    }

    public RuiFile File { get; }

    /// <summary>True after an item was added or changed, until the file is saved.</summary>
    public bool IsModified { get; set; }

    public int Count => m_items.Count;

    /// <summary>The item at the index; null outside the collection.</summary>
    public T Item(int index) => index >= 0 && index < m_items.Count ? m_items[index] : null;

    public T ItemFrom(int index) => Item(index);

    public T ItemFrom(Guid id) => id == Guid.Empty ? null : m_items.Find(item => item.ID == id);

    /// <summary>Adds a copy of the item (taking this collection's file); returns its index.</summary>
    public int AddItem(T item)
    {
      if (item == null)
        return -1;
      var copy = (T)item.CloneItem();
      copy.File = File;
      m_items.Add(copy);
      IsModified = true;
      ItemAdded?.Invoke(this, m_items.Count - 1, copy);
      return m_items.Count - 1;
    }

    /// <summary>Puts a copy of the item in the place of the item with the id, which it keeps.</summary>
    public bool ModifyItem(Guid id, T item)
    {
      int index = m_items.FindIndex(i => i.ID == id);
      if (index < 0 || item == null)
        return false;
      var old = m_items[index];
      var copy = (T)item.CloneItem();
      copy.ID = id;
      copy.File = File;
      m_items[index] = copy;
      IsModified = true;
      ItemModified?.Invoke(this, old, copy);
      old.Dispose();
      return true;
    }

    /// <summary>The name, or the name with the lowest number after it, that no item of the collection has.</summary>
    public string NewItemName(string name)
    {
      var root = string.IsNullOrWhiteSpace(name) ? typeof(T).Name : name.Trim();
      var candidate = root;
      for (int i = 1; m_items.Exists(item => string.Equals(item.TextString, candidate, StringComparison.OrdinalIgnoreCase)); i++)
        candidate = root + " " + i;
      return candidate;
    }

    /// <summary>Adds an item read from the file as it is (no copy, no event).</summary>
    protected void AddRead(T item)
    {
      item.File = File;
      m_items.Add(item);
    }

    protected abstract string NodeName { get; }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement(NodeName);
      foreach (var item in m_items)
        item.Write(writer);
      writer.WriteEndElement();
    }

    public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose()
    {
      foreach (var item in m_items)
        item.Dispose();
      m_items.Clear();
    }
  }
}
