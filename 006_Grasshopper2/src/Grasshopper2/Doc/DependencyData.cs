using System;

using Grasshopper2.Data;
using Grasshopper2.Extensions;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Represents data with an ID.
  /// </summary>
  public sealed class DependencyData
  {
    /// <summary>
    /// Merges data into a single coalesced tree of <see cref="DependencyData"/>.
    /// </summary>
    public static DependencyData Merge(params DependencyData[] data)
    {
      // Null and empty are both rejected with ArgumentNullException.
      if (data.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(data));
      if (data.Length == 1)
        return data[0];

      // Trees are merged in array order. For the other fields, a value shared by all entries is
      // kept; as soon as one entry differs, the field becomes Guid.Empty or an empty string.
      var trees = data.Convert(d => d.Tree);
      var tree = Garden.MergeITrees(trees);
      var guid = data[0].Guid;
      for (int i = 1; i < data.Length; i++)
      {
        if (data[i].Guid != guid)
        {
          guid = Guid.Empty; break;
        }
      }
      var name = data[0].Name;
      for (int i = 1; i < data.Length; i++)
      {
        if (!string.Equals(name, data[i].Name, StringComparison.Ordinal))
        {
          name = string.Empty; break;
        }
      }
      var file = data[0].File;
      for (int i = 1; i < data.Length; i++)
      {
        // File names are compared without regard to case, while data names must match exactly.
        if (!string.Equals(file, data[i].File, StringComparison.OrdinalIgnoreCase))
        {
          file = string.Empty; break;
        }
      }

      return new DependencyData(
        file,
        name,
        guid,
        tree);
    }

    private ITree _tree;

    /// <summary> Constructs a new <see cref="DependencyData"/> instance. </summary>
    /// <param name="file">The id of the file this dependency is contained in.</param>
    /// <param name="name">The name of this data.</param>
    /// <param name="id">The id.</param>
    /// <param name="tree">The lazy object to retrieve the data represented by this instance.</param>
    public DependencyData(string file, string name, Guid id, ITree tree)
    {
      File = file ?? throw new ArgumentNullException(nameof(file));
      Name = name ?? throw new ArgumentNullException(nameof(name));
      Guid = id;
      _tree = tree ?? Garden.ITreeEmpty();
    }

    /// <summary>
    /// Constructs a new <see cref="DependencyData"/> instance with a lazy-loaded property.
    /// </summary>
    public DependencyData(string file, string name, Guid id, Func<ITree> lazyTreeMethod)
    {
      File = file ?? throw new ArgumentNullException(nameof(file));
      Name = name ?? throw new ArgumentNullException(nameof(name));
      Guid = id;
      // Left null so the first read of Tree calls TreeMethod. If TreeMethod is null, that first
      // read throws.
      _tree = null!;
      TreeMethod = lazyTreeMethod;
    }

    /// <summary>
    /// The name of the file this data represents.
    /// </summary>
    public string File { get; }

    /// <summary>
    /// The name of the data.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The id of the dependency, if any.
    /// </summary>
    public Guid Guid { get; }

    /// <summary>
    /// Gets the data.
    /// </summary>
    public ITree Tree
    {
      get
      {
        // The Name string instance is used as the lock, so the lazy load runs at most once per
        // instance. Other code that locks the same string, for example an interned literal, will
        // contend for it.
        lock (Name)
        {
          if (_tree == null)
            _tree = TreeMethod();
          // A factory that returns null is replaced by an empty tree, so Tree never returns null.
          if (_tree == null)
            _tree = Garden.ITreeEmpty();
        }
        return _tree;
      }
    }

    private Func<ITree> TreeMethod { get; }
  }
}
