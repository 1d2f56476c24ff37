/*
 * Holds an unchanging list of modifier entries as three parallel arrays of icon, name and info,
 * aligned index by index. Prepend, Append and Remove leave the current instance alone and return a
 * new collection built from new arrays. Collections are usually grown from the shared Empty
 * instance.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using System;
using System.ComponentModel;
using static Grasshopper2.UI.Icon.AbstractIcon;

namespace Grasshopper2.Parameters
{
  public sealed class ModifierIcons
  {
    private readonly IIcon[] _icons;

    private readonly string[] _names;
    private readonly string[] _infos;

    /// <summary>
    /// Leaves all three arrays null, and Insert checks Count before reading them.
    /// </summary>
    private ModifierIcons()
    {
      //Create an empty collection
      Count = 0;
    }

    /// <summary>
    /// The arrays are stored as given. Count follows icons alone, so names and infos need the same
    /// length for Name and Info to work.
    /// </summary>
    internal ModifierIcons(IIcon[] icons, string[] names, string[] infos)
    {
      //Create a filled collection
      _icons = icons; _names = names; _infos = infos;
      if (icons == null)
      {
        Count = 0;
      }
      else
      {
        Count = icons.Length;
      }
    }

    public int Count { get; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ModifierIcons Prepend(IIcon icon, string name, string info)
    {
      return Insert(0, icon, name, info);
    }

    public ModifierIcons Append(IIcon icon, string name, string info)
    {
      return Insert(Count, icon, name, info);
    }

    private ModifierIcons Insert(int index, IIcon icon, string name, string info)
    {
      // A null icon falls back to a named icon, while a blank name throws.
      icon ??= FromName("ModifierFallback");

      if (string.IsNullOrWhiteSpace(name)) { throw new ArgumentNullException(nameof(name)); }

      if (Count == 0)
      {
        return new ModifierIcons(
          new[] { icon },
          new[] { name },
          new[] { info });
      }
      else
      {
        // The index is clipped to the range from 0 to Count, so with Count 2 an index of 5 becomes
        // 2 and appends.
        index = index.Clip(0, Count);
        var icons = _icons.Insert(index, icon);
        var names = _names.Insert(index, name);
        var infos = _infos.Insert(index, info);
        return new ModifierIcons(icons, names, infos);
      }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public ModifierIcons Remove(int index)
    {
      var icons = _icons.RemoveAt(index);
      var names = _names.RemoveAt(index);
      var infos = _infos.RemoveAt(index);
      return new ModifierIcons(icons, names, infos);
    }

    public IIcon Icon(int index)
    {
      return _icons[index];
    }

    public string Name(int index)
    {
      return _names[index];
    }

    public string Info(int index)
    {
      // A null info reads back as an empty string.
      return _infos[index] ?? string.Empty;
    }

    public static ModifierIcons Empty = new ModifierIcons();
  }
}
