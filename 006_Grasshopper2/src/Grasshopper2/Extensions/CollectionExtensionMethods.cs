using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace Grasshopper2.Extensions;

public static class CollectionExtensionMethods
{
  /// <summary>True if any element of the collection meets the predicate.</summary>
  public static bool TrueForSome<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
  {
    return collection.Any(predicate);
  }

  /// <summary>Checks all values of an collection, if they all reference the same element then they have the same value.</summary>
  /// <param name="collection">Collection to test</param>
  /// <param name="commonValue">if true then this parameter holds the common value.</param>
  /// <returns>True if collection had a common value or was empty, false if elements differed.</returns>
  public static bool CommonValue<T>(this IEnumerable<T> collection, out T commonValue)
  {
    // This overload compares elements with the default equality comparer for T.
    return CommonValue<T>(collection, (a1, a2) => EqualityComparer<T>.Default.Equals(a1, a2), out commonValue);
  }

  /// <summary>Checks all values of an collection according to a comparison. If all the comparisons return true then they have the same value.</summary>
  /// <param name="collection">Collection to test</param>
  /// <param name="comparison">Comparison to equate two values</param>
  /// <param name="commonValue">if true then this parameter holds the common value.</param>
  /// <returns>True if collection had a common value or was empty, false if elements differed.</returns>
  public static bool CommonValue<T>(this IEnumerable<T> collection, Func<T, T, bool> comparison, out T commonValue)
  {
    if (collection is null)
      throw new ArgumentNullException(nameof(collection));
    if (comparison is null)
      throw new ArgumentNullException(nameof(comparison));

    // An empty collection returns true with commonValue left at default.
    var first = true;
    commonValue = default;
    foreach (var value in collection)
    {
      if (first)
      {
        first = false;
        commonValue = value;
        continue;
      }

      // Every element is compared with the first, not with its neighbour, so a non-transitive
      // comparison can pass pairs that differ from each other.
      if (!comparison(commonValue, value))
      {
        commonValue = default;
        return false;
      }
    }

    return true;
  }

  /// <summary>Checks all values of an collection derived from some accessor. If all return the same value then it returns that value.</summary>
  /// <param name="collection">Collection to test</param>
  /// <param name="accessor">Accessor to extract a value structure</param>
  /// <returns>If collection had a common value, that is returned. Otherwise returns null.</returns>
  public static TValue? CommonValue<TValue, TType>(this IEnumerable<TType> collection, Func<TType, TValue> accessor)
    where TValue : struct
  {
    if (collection is null)
      throw new ArgumentNullException(nameof(collection));
    if (accessor is null)
      throw new ArgumentNullException(nameof(accessor));

    var first = true;
    TValue? commonValue = default;
    foreach (var element in collection)
    {
      var value = accessor(element);
      if (first)
      {
        first = false;
        commonValue = value;
        continue;
      }

      // An empty collection returns null, the same as differing values, so callers cannot tell
      // those two apart.
      if (!commonValue.Value.Equals(value))
        return null;
    }

    return commonValue;
  }

  public static int FindFlexible(this LayerTable layers, string name)
  {
    // A full path match wins over a plain name match, so "a::b" finds the nested layer even if
    // another layer is named "a::b".
    var index = layers.FindByFullPath(name, RhinoMath.UnsetIntIndex);
    if (index >= 0)
      return index;
    var layer = layers.FindName(name, RhinoMath.UnsetIntIndex);
    // Returns -1 when no match has a valid index.
    return (layer != null && layer.HasIndex) ? layer.Index : -1;
  }

  public static int FindFlexible(this File3dmLayerTable layers, string name)
  {
    // Two passes give full-path matches priority over short-name matches in every case, not only
    // the first one found. Comparison is case-sensitive.
    foreach (var layer in layers)
    {
      if (string.Equals(layer.FullPath, name, StringComparison.InvariantCulture))
        return layer.Index;
    }

    foreach (var layer in layers)
    {
      if (string.Equals(layer.Name, name, StringComparison.InvariantCulture))
        return layer.Index;
    }

    return -1;
  }

  public static int AddFlexible(this LayerTable layers, string name)
  {
    // Holding the lock makes find-then-add one step for callers that lock the same table, so two
    // threads cannot add duplicate layers.
    lock (layers)
    {
      var index = layers.FindFlexible(name);
      if (index >= 0)
        return index;

      var colour = SuggestedLayerColour(layers.Count);
      // A name with "::" goes through AddPath so its parent layers are created too.
      if (name.Contains("::"))
        index = layers.AddPath(name, colour.ToGdi());
      else
        index = layers.Add(name, colour.ToGdi());

      return index;
    }
  }

  public static int AddFlexible(this File3dmLayerTable layers, string name)
  {
    lock (layers)
    {
      var index = layers.FindFlexible(name);
      if (index >= 0)
        return index;

      var colour = SuggestedLayerColour(layers.Count);
      index = layers.AddLayer(name, colour.ToGdi());

      return index;
    }
  }

  internal static Color SuggestedLayerColour(int currentLayerCount)
  {
    // Layer count picks a colour family between 1 and 13, so colours cycle as layers are added.
    // Family 0 is never chosen.
    var index = Maths.Wrap(currentLayerCount, 1, 13);
    return OpenColor.Create((OpenColor.Family)index, 6);
  }

  public static void Toggle<T>(this HashSet<T> hashset, T element)
  {
    if (hashset.Contains(element))
      hashset.Remove(element);
    else
      hashset.Add(element);
  }

  public static HashSet<Guid> ToInstanceIdSet(this IEnumerable<IDocumentObject> objects)
  {
    var set = new HashSet<Guid>();
    foreach (var obj in objects)
    {
      if (obj is null)
        continue;
      // Each object adds the ids of its whole family, so the set can hold ids of objects that were
      // not in the input.
      foreach (var member in obj.EntireFamily)
        set.Add(member.InstanceId);
    }

    return set;
  }
}
