using System;
using System.IO;
using Grasshopper.Data;
using Grasshopper.Extensions;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Data taken from a named entity in another file. The tree is either given at once or loaded on
  /// first use.
  /// </summary>
  public sealed class DependencyData
  {
    private ITree _tree;

    /// <summary>
    /// Merge a collection of dependency data.
    /// </summary>
    /// <param name="data">Data to merge. Duplicated values will be overwritten.</param>
    /// <returns>Merged dependency data.</returns>
    public static DependencyData Merge(params DependencyData[] data)
    {
      // Both null and an empty array are reported as an argument null error.
      if (data.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(data));
      // With one item, that same instance is returned, not a copy.
      if (data.Length == 1)
        return data[0];

      var tree = Garden.MergeITrees(data.Convert(d => d.Tree));

      // Any field that differs between items is cleared: Guid.Empty for the id and an empty string
      // for the name or file. File names are compared ignoring case, while names are compared
      // exactly.
      var guid = data[0].Guid;
      for (int i = 1; i < data.Length; ++i)
      {
        if (data[i].Guid == guid) continue;
        guid = Guid.Empty;
        break;
      }

      var name = data[0].Name;
      for (int i = 1; i < data.Length; ++i)
      {
        if (string.Equals(name, data[i].Name, StringComparison.Ordinal)) continue;
        name = string.Empty;
        break;
      }

      var file = data[0].File;
      for (int i = 1; i < data.Length; ++i)
      {
        if (string.Equals(file, data[i].File, StringComparison.OrdinalIgnoreCase)) continue;
        file = string.Empty;
        break;
      }
      return new DependencyData(file, name, guid, tree);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DependencyData"/> class.
    /// </summary>
    /// <param name="file">File that serves this data. Must not be null.</param>
    /// <param name="name">Name of the parameter. Must not be null.</param>
    /// <param name="id">Id of the parameter, or <see cref="Guid.Empty"/> if unknown.</param>
    /// <param name="tree">Tree of data, may be null.</param>
    public DependencyData(string file, string name, Guid id, ITree tree)
    {
      File = file ?? throw new ArgumentNullException(nameof(file));
      Name = name ?? throw new ArgumentNullException(nameof(name));
      Guid = id;
      _tree = tree ?? Garden.ITreeEmpty();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DependencyData"/> class.
    /// </summary>
    /// <param name="file">File that serves this data. Must not be null.</param>
    /// <param name="name">Name of the parameter. Must not be null.</param>
    /// <param name="id">Id of the parameter, or <see cref="Guid.Empty"/> if unknown.</param>
    /// <param name="lazyTreeMethod">Method which will return a tree of data. May not return null.</param>
    public DependencyData(string file, string name, Guid id, Func<ITree> lazyTreeMethod)
    {
      File = file ?? throw new ArgumentNullException(nameof(file));
      Name = name ?? throw new ArgumentNullException(nameof(name));
      Guid = id;
      TreeMethod = lazyTreeMethod;
    }

    /// <summary>
    /// Gets the data tree that matches this dependency.
    /// </summary>
    /// <remarks>
    /// If this structure has not previously been accessed, and was constructed
    /// via the <see cref="Func{TResult}"/> constructor, the result of the inner
    /// method will be permanently retained in memory.
    /// </remarks>
    public ITree Tree
    {
      get
      {
        // The lock uses Name, which is never null, so the lazy method runs once even when several
        // threads read Tree.
        lock (Name)
        {
          if (_tree == null)
            _tree = TreeMethod.Invoke();

          // If the lazy method returns null, an empty tree is used, so Tree never returns null.
          if (_tree == null)
            _tree = Garden.ITreeEmpty();
        }

        return _tree;
      }
    }

    /// <summary>
    /// Name of the dependency file.
    /// </summary>
    public string File { get; }

    /// <summary>
    /// Name or nickname of the dependency entity.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Globally unique id of the dependency entity.
    /// May not be resolvable in all contexts.
    /// </summary>
    public Guid Guid { get; }

    /// <summary>
    /// Method that will provide a dependency tree when called.
    /// </summary>
    private Func<ITree> TreeMethod { get; }
  }
}
