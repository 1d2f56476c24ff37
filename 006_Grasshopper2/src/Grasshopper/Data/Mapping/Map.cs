using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Grasshopper.Data.Mapping
{
  /// <summary>
  /// Represents a map that can be used to describe an item in a <see cref="IGH_Structure"/>.
  /// </summary>
  [DebuggerDisplay("ToString()")]
  public sealed class Map
  {
    #region [array      ]
    /// <summary>
    /// Store the path in an immutable array. No list wrapper is used since manipulations are discouraged.
    /// </summary>
    private readonly string[] _path;
    #endregion
    #region [properties ]
    /// <summary>
    /// Gets the item descriptor of this path. This may be an empty string in case only a path was supplied.
    /// </summary>
    private readonly string _item;
    #endregion
    #region [constructor]
    /// <summary>
    /// Map constructor.
    /// </summary>
    /// <param name="map">The map to parse. This must resemble a path/item descriptor e.g. {0;*}[0] or {0}.</param>
    /// <exception cref="MappingException">Thrown whenever <paramref name="map"/> is either null, 
    /// an empty string or does not contain at least a single path element.</exception>
    public Map(string map)
    {
      // Whitespace-only input is rejected here too, so "   " raises a MappingException rather than
      // reaching the parser.
      if (string.IsNullOrWhiteSpace(map)) { throw new MappingException("map must contain at least a single path element descriptor"); }

      // The parser fills both fields; the item may come back null or blank and is canonicalised
      // just below.
      Grasshopper.Data.Path.ParsePattern(map, out _path, out _item);

      // Canonicalise item. We don't canonicalise the path as we parse it as that would just slow everything down.
      // For the item, a null descriptor is identical to an empty descriptor.
      if (string.IsNullOrWhiteSpace(_item)) { _item = string.Empty; }

      // Runs after the item is canonicalised, so the null-item check can only trip if the path
      // itself is null or empty.
      ValidateMap();
    }
    /// <summary>
    /// Map constructor.
    /// </summary>
    /// <param name="pathElements">The descriptor path elements.</param>
    /// <param name="itemElement">The descriptor item element.</param>
    public Map(IEnumerable<string> pathElements, string itemElement)
    {
      // A null sequence is an argument error, whereas an empty sequence passes here and fails
      // later in ValidateMap as a MappingException.
      if (pathElements == null) { throw new ArgumentNullException(nameof(pathElements)); }

      // Make a copy to prevent ommissions.
      _path = pathElements.ToArray();

      // Canonicalise item.
      if (string.IsNullOrWhiteSpace(itemElement)) { _item = string.Empty; }
      else { _item = itemElement; }

      // An empty pathElements sequence yields a zero-length array, which is rejected here.
      ValidateMap();
    }
    /// <summary>
    /// Validates the current state of this class.
    /// </summary>
    private void ValidateMap()
    {
      if (_item == null) { throw new MappingException("Map item is a null descriptor."); }
      if (_path == null) { throw new MappingException("Map path is a null descriptor."); }
      // PathCount relies on this check to stay at 1 or more.
      if (_path.Length == 0) { throw new MappingException("Map path is an empty descriptor."); }
    }
    #endregion
    #region [properties ]
    /// <summary>
    /// Indicates whether the map has an item identifier or whether it should be considered a data holder descriptor only.
    /// </summary>
    public bool HasItem => _item.Length != 0;
    /// <summary>
    /// Gets the size of the map path. Never returns something less than 1.
    /// </summary>
    public int PathCount => _path.Length;
    /// <summary>
    /// Gets the item region of this Map. This is never null, but may be empty.
    /// </summary>
    public string Item => _item;
    #endregion
    #region [methods    ]
    /// <summary>
    /// Gets the path element at the <paramref name="index"/>-th element of this Map.
    /// </summary>
    /// <param name="index">The path element index to retrieve.</param>
    /// <returns>A single path element.</returns>
    /// <exception cref="IndexOutOfRangeException">Thrown if <paramref name="index"/> is smaller than 0 or not smaller 
    /// than <see cref="PathCount"/>.</exception>
    public string Path(int index) => _path[index];
    /// <summary>
    /// Returns a String that represents the current Object.
    /// </summary>
    /// <returns>Returns a String that represents the current Object.</returns>
    public override string ToString()
    {
      // The item is appended in brackets only when present, so a path-only map prints without a
      // trailing "[]".
      string result = Grasshopper.Data.Path.FormatPathLikeString(_path);
      if (HasItem) { result += $"[{_item}]"; }

      return result;
    }
    #endregion
  }
}
