using System;
using System.Collections.Generic;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Types;

namespace Grasshopper.Extensions;

/// <summary>
///   Contains extensions related to operations on <see cref="ITwig"/>s.
/// </summary>
public static class TwigExtensionMethods
{
  /// <summary>
  ///   Gets a twig of the same length as <paramref name="twig"/> but
  ///   new starting items at <paramref name="newStartIndex"/>.
  /// </summary>
  public static Twig<T> Cycle<T>(this Twig<T> twig, int newStartIndex)
  {
    // A zero start index returns the same twig instance rather than a copy.
    if (newStartIndex == 0)
      return twig;

    // With fewer than two leaves any rotation gives the same order, so the input is returned.
    if (twig.LeafCount < 2)
      return twig;

    // A twig of nulls only looks identical after rotation, so it is returned unchanged.
    if (twig.NullCount == twig.LeafCount)
      return twig;

    var items = new T[twig.LeafCount];
    // Metadata slots are only allocated when the source carries metadata.
    MetaData?[]? racks = twig.MetaCount == 0
      ? null
      : new MetaData?[twig.LeafCount];
    // An explicit null mask is only created when there are nulls to record.
    bool[]? nulls = twig.NullCount == 0
      ? null
      : new bool[twig.LeafCount];

    // The mask is kept only for struct items; other flavours pass no mask.
    if (twig.Flavour != TypeFlavour.Struct)
      nulls = null;

    for (int i = 0; i < twig.LeafCount; ++i)
    {
      // Example: four leaves with newStartIndex 3 read indices 3, 0, 1, 2. Wrapping keeps context
      // in range for negative start indices too.
      int context = Maths.Wrap(newStartIndex + i, 0, twig.LeafCount);
      if (twig.NullAt(context))
      {
        // Null leaves are copied as default items with no metadata, preserving their positions.
        items[i] = default!;
        if (racks is not null)
          racks[i] = null;
        if (nulls is not null)
          nulls[i] = true;
      }
      else
      {
        items[i] = twig.ItemAt(context);
        if (racks is not null)
          racks[i] = twig.MetaAt(context);
        if (nulls is not null)
          nulls[i] = false;
      }
    }

    // The result has the same length as the source, with items, metadata and nulls all shifted
    // together.
    return Garden.TwigFromList(items, racks, nulls);
  }

  /// <summary>
  ///   Enumerates items in the twig in wrapping index order,
  ///   starting at the specified valid index.
  /// </summary>
  /// <param name="twig">Twig to operate on.</param>
  /// <param name="firstIndex">
  ///   Valid index of first item to return.
  ///   If invalid, wraps using <see cref="Maths.Wrap"/>.
  /// </param>
  /// <typeparam name="T">Type of items in <paramref name="twig"/>.</typeparam>
  /// <returns>
  ///   Items with indices increasing from <paramref name="firstIndex"/>,
  ///   wrapping around when the end is reached.
  /// </returns>
  public static IEnumerable<T> ItemsForwards<T>(this Twig<T> twig, int firstIndex)
  {
    // A twig with no non-null items yields nothing rather than iterating over empty slots.
    if (twig.ItemCount == 0)
      yield break;

    int n = twig.LeafCount;

    // Wrapping brings any start index, including negative ones, into [0, n).
    firstIndex = Maths.Wrap(firstIndex, 0, n);

    for (int i = 0; i < n; ++i)
    {
      // Null leaves are skipped, so the sequence can be shorter than the leaf count.
      int context = (firstIndex + i) % n;
      if (!twig.NullAt(context))
        yield return twig.ItemAt(context);
    }
  }

  /// <summary>
  ///   Enumerates items in the twig in wrapping backwards index order,
  ///   starting at the specified valid index.
  /// </summary>
  /// <param name="twig">Twig to operate on.</param>
  /// <param name="firstIndex">
  ///   Valid index of first item to return.
  ///   If invalid, wraps using <see cref="Maths.Wrap"/>.
  /// </param>
  /// <typeparam name="T">Type of items in <paramref name="twig"/>.</typeparam>
  /// <returns>
  ///   Items with indices decreasing from <paramref name="firstIndex"/>,
  ///   wrapping around when the beginning is reached.
  /// </returns>
  public static IEnumerable<T> ItemsBackwards<T>(this Twig<T> twig, int firstIndex)
  {
    // Same empty check as ItemsForwards.
    if (twig.ItemCount == 0)
      yield break;

    int n = twig.LeafCount;

    firstIndex = Maths.Wrap(firstIndex, 0, n);

    for (int i = 0; i < n; ++i)
    {
      // Adding n keeps the operand non-negative before the modulo. Example: n=4, firstIndex 1
      // visits 1, 0, 3, 2.
      int context = (firstIndex - i + n) % n;
      if (!twig.NullAt(context))
        yield return twig.ItemAt(context);
    }
  }

  /// <summary>
  ///   Enumerates pears in the twig in wrapping index order,
  ///   starting at the specified valid index.
  /// </summary>
  /// <param name="twig">Twig to operate on.</param>
  /// <param name="firstIndex">
  ///   Valid index of first item to return.
  ///   If invalid, wraps using <see cref="Maths.Wrap"/>.
  /// </param>
  /// <typeparam name="T">Type of items in <paramref name="twig"/>.</typeparam>
  /// <returns>
  ///   Items with indices increasing from <paramref name="firstIndex"/>,
  ///   wrapping around when the end is reached.
  /// </returns>
  public static IEnumerable<Pear<T>> PearsForwards<T>(this Twig<T> twig, int firstIndex)
  {
    // Pears are yielded for every leaf including nulls, so the sequence always has exactly
    // LeafCount entries.
    int n = twig.LeafCount;

    // Without this check Wrap and the modulo would run with a zero range.
    if (n == 0)
      yield break;

    firstIndex = Maths.Wrap(firstIndex, 0, n);

    for (int i = 0; i < n; ++i)
      yield return twig[(firstIndex + i) % n];
  }

  /// <summary>
  ///   Enumerates pears in the twig in wrapping backwards index order,
  ///   starting at the specified valid index.
  /// </summary>
  /// <param name="twig">Twig to operate on.</param>
  /// <param name="firstIndex">
  ///   Valid index of first item to return.
  ///   If invalid, wraps using <see cref="Maths.Wrap"/>.
  /// </param>
  /// <typeparam name="T">Type of items in <paramref name="twig"/>.</typeparam>
  /// <returns>
  ///   Items with indices decreasing from <paramref name="firstIndex"/>,
  ///   wrapping around when the beginning is reached.
  /// </returns>
  public static IEnumerable<Pear<T>> PearsBackwards<T>(this Twig<T> twig, int firstIndex)
  {
    int n = twig.LeafCount;

    if (n == 0)
      yield break;

    // Wrapping first ensures firstIndex - i + n stays non-negative for every i below n.
    firstIndex = Maths.Wrap(firstIndex, 0, n);

    for (int i = 0; i < n; ++i)
      yield return twig[(firstIndex - i + n) % n];
  }

  /// <summary>
  ///   Gets a new array containing the indices of
  ///   non-missing values in the twig.
  /// </summary>
  public static int[] NonNullIndices(this ITwig twig)
  {
    // ItemCount appears to count only non-null leaves, since it also sizes the result array below.
    if (twig.ItemCount == 0)
      return new int[0];

    // With no nulls the indices are simply 0 to LeafCount-1.
    if (twig.NullCount == 0)
      return IntegerExtensionMethods.ArrayTo(0, twig.LeafCount);

    int[] result = new int[twig.ItemCount];
    int target = 0;

    // Indices are written in ascending order, filling exactly ItemCount slots.
    for (int source = 0; source < twig.LeafCount; ++source)
      if (!twig.NullAt(source))
        result[target++] = source;

    return result;
  }

  /// <summary>
  ///   Describes type overlap between values in this twig.
  /// </summary>
  public static TypeOverlap? TypeOverlap(this ITwig twig)
  {
    // Empty twigs and twigs with only nulls have no type to describe, so null is returned.
    if (twig.LeafCount == 0)
      return null;
    if (twig.NullCount == twig.LeafCount)
      return null;

    // For value types and sealed types every non-null item shares one type, so the first item
    // alone is enough.
    switch (twig.Flavour)
    {
      // Value-types and sealed types:
      case TypeFlavour.Primitive:
      case TypeFlavour.Struct:
      case TypeFlavour.Sealed:
        foreach (object value in twig.NonNullItems)
          return new TypeOverlap(value.GetType());
        // Unreachable under normal use, since a twig with non-null items was checked above.
        throw new InvalidOperationException();

      default:
        // Reference and erased types can differ per item, so the overlap is widened item by item.
        TypeOverlap? result = null;

        // Reference types and erased types (interfaces and Object)
        foreach (IPear pear in twig.NonNullPears)
          if (result is null)
            result = new TypeOverlap(pear.Type);
          else if (result.Include(pear.Type) == Data.Overlap.Modified
            && result.CommonType == typeof(object))
            break;

        // The loop stops early once the common type has widened to Object, since it cannot widen
        // further.
        return result;
    }
  }
}
