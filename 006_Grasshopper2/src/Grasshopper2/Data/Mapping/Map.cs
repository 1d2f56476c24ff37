using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using Grasshopper2.Extensions;

namespace Grasshopper2.Data.Mapping
{
  /// <summary>
  /// The map description without the arrow or description separator. So basically a `Path`
  /// plus an item. The difference is that this can follow the pattern syntax.
  /// A decorated or undecorated map that represents how a dynamic path should be extended.
  /// The Map may contain special tokens.
  /// </summary>
  [DebuggerDisplay("{ToString()}")]
  public sealed class Map
  {
    private readonly string _item;
    private readonly string[] _path;

    /// <summary>
    /// Parse a map.
    /// </summary>
    /// <param name="map">The map must exist.</param>
    public Map(string map)
    {
      if (string.IsNullOrWhiteSpace(map))
        throw new MappingException("map must contain at least a single path element descriptor");

      // The parsed pattern splits into path elements and an optional item.
      var pattern = Grasshopper2.Data.Path.ParsePattern(map);

      _path = ArrayEx.Convert(pattern.Value.mask, path => path.Content());
      // A missing item is stored as the empty string, which HasItem treats as no item.
      _item = string.Empty;
      if (pattern.Value.axis != null)
        _item = pattern.Value.axis.Content();

      ValidateMap();
    }

    public Map(IEnumerable<string> pathElements, string itemElement)
    {
      if (pathElements is null)
        throw new ArgumentNullException(nameof(pathElements));

      _path = pathElements.ToArray();

      // A blank item is normalised to empty, so whitespace never counts as an item.
      if (string.IsNullOrWhiteSpace(itemElement))
        _item = string.Empty;
      else
        _item = itemElement;

      ValidateMap();
    }

    private void ValidateMap()
    {
      if (_item == null)
        throw new MappingException("Map item is a null descriptor.");

      if (_path == null)
        throw new MappingException("Map path is a null descriptor.");

      // A map needs at least one path element, whichever constructor built it.
      if (_path.Length == 0)
        throw new MappingException("Map path is an empty descriptor.");
    }

    /// <summary>
    /// Whether there is an item part of the map description.
    /// </summary>
    public bool HasItem => _item.Length != 0;

    /// <summary>
    /// The number of path elements describing this map description.
    /// </summary>
    public int PathCount => _path.Length;

    /// <summary>
    /// The item part describing this map.
    /// </summary>
    public string Item => _item;

    /// <summary>
    /// A path element describing this map.
    /// </summary>
    public string Path(int index) => _path[index];

    /// <summary>
    /// Re-create the undecorated mapping.
    /// </summary>
    public override string ToString()
    {
      string pathString = Grasshopper2.Data.Path.FormatPathLikeString(_path);

      if (HasItem)
        pathString += "[" + _item + "]";

      return pathString;
    }
  }
}
