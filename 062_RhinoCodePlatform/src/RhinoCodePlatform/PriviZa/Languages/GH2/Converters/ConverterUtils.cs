/*
 * Chooses whether a value is passed on as one item, an enumerable, or a dictionary. IronPython
 * tuples get the only depth-dependent rule; all other values go through a type switch that, with
 * expandCollections false, always yields Item.
 */
namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  using System;
  using System.Linq;
  using System.Collections;

  using Rhino.Geometry;


  internal static class ConverterUtils
  {
    private const string IPY_TUPLE = "IronPython.Runtime.PythonTuple";

    public static ExpandKind GetExpandKind(object data, int depth, bool expandCollections)
    {
      if (data is null)
        return ExpandKind.Item;

      if (data.GetType().FullName.Contains(IPY_TUPLE))
      {
        // A tuple is unpacked only at depth 0; a nested tuple stays one item.
        return depth is 0 ? ExpandKind.Enumerable : ExpandKind.Item;
      }

      return GetExpandKind(data, expandCollections);
    }

    public static ExpandKind GetExpandKind(this object data, bool expandCollections)
    {
      if (data is null)
        return ExpandKind.Item;

      if (data.GetType().FullName.Contains(IPY_TUPLE))
        return ExpandKind.Item;

      switch (data)
      {
        // These cases come before IEnumerable because each of these types is also enumerable but
        // must stay one item; IDictionary likewise precedes IEnumerable so dictionaries are not
        // treated as plain sequences.
        case string _:
          return ExpandKind.Item;

        case Polyline _:
        case PointCloud _:
        case ParticleSystem _:
          return ExpandKind.Item;

        case IDictionary _:
          return expandCollections ? ExpandKind.Dictionary : ExpandKind.Item;

        case IEnumerable _:
          return expandCollections ? ExpandKind.Enumerable : ExpandKind.Item;

        default:
          return ExpandKind.Item;
      }
    }
  }
}
