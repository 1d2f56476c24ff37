using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Helpers on twigs: rotation, wrapped iteration in either direction, mapping between leaf and
  /// non-null indices, and type detection.
  /// </summary>
  public static class TwigExtensionMethods
  {
    /// <summary>
    /// Cycles the elements of this twig so that the element at the specified targetStartIndex offset becomes the first
    /// element. The rest of the list is shifted to accommodate.
    /// </summary>
    public static Twig<T> Cycle<T>(this Twig<T> twig, int newStartIndex)
    {
      // Early exits return the same twig instance, not a copy.
      if (newStartIndex == 0)
        return twig;

      // The modulo below is by LeafCount, so an empty twig would divide by zero.
      if (twig.LeafCount < 2)
        return twig; // Cycling a zero or single element has no effect

      if (twig.NullCount == twig.LeafCount)
        return twig; // Cycling nulls has no effect

      T[] items = new T[twig.LeafCount];
      // Side arrays are allocated only when the source has metadata or nulls, so an untouched twig
      // yields null arrays.
      MetaData[]? meta = twig.MetaCount == 0 ? null : new MetaData[twig.LeafCount];
      bool[]? nulls = twig.NullCount == 0 ? null : new bool[twig.LeafCount];

      // If we don't specifically treat the twig as a struct twig, we do not keep track of result nulls.
      if (twig.Flavour != TypeFlavour.Struct)
        nulls = null;

      for (int i = 0; i < twig.LeafCount; i++)
      {
        // Wrapping keeps negative start indices in range; with newStartIndex = -1 and 5 leaves,
        // i = 0 gives j = 4.
        int j = Maths.Wrap(newStartIndex + i, 0, twig.LeafCount);

        if (twig.NullAt(j))
        {
          items[i] = default!;
          if (meta != null)
            meta[i] = null!;
          if (nulls != null)
            nulls[i] = true;
        }
        else
        {
          items[i] = twig.ItemAt(j);
          if (meta != null)
            meta[i] = twig.MetaAt(j);
          if (nulls != null)
            nulls[i] = false;
        }
      }

      // A null leaf gets a null meta entry; the nulls array survives only for struct twigs.
      return Garden.TwigFromList(items, meta, nulls);
    }

    /// <summary>
    /// Iterates the non-null items of this twig in order, starting at the specified index.
    /// If the specified index points to a null leaf, that leaf is skipped.
    /// </summary>
    public static IEnumerable<T> ItemsForwards<T>(this Twig<T> twig, int firstIndex)
    {
      // Measured against ItemCount, which already leaves out nulls; a twig whose leaves are all
      // null yields nothing.
      if (twig.ItemCount == 0)
        yield break;

      int n = twig.LeafCount;
      // Wrap lets any start index be passed, so -1 on 5 leaves starts at the last leaf.
      firstIndex = Maths.Wrap(firstIndex, 0, n);

      for (int i = 0; i < n; i++)
      {
        // A full lap from the start: items are visited at most once each, leaves before the start
        // come last.
        int j = (firstIndex + i) % n;
        if (twig.NullAt(j))
          continue;

        yield return twig.ItemAt(j);
      }
    }

    /// <summary>
    /// Iterates the non-null items of this twig in reverse order, starting at the specified index.
    /// If the specified index points to a null leaf, that leaf is skipped.
    /// </summary>
    public static IEnumerable<T> ItemsBackwards<T>(this Twig<T> twig, int firstIndex)
    {
      if (twig.ItemCount == 0)
        yield break;

      int n = twig.LeafCount;
      firstIndex = Maths.Wrap(firstIndex, 0, n);

      // j = firstIndex - i % n will always be greater than -n
      for (int i = 0; i < n; i++)
      {
        // Adding n keeps the dividend non-negative, since C# % keeps the sign of the left operand;
        // firstIndex 0, i 1, n 5 gives 4.
        int j = (firstIndex - i + n) % n;
        if (twig.NullAt(j))
          continue;

        yield return twig.ItemAt(j);
      }
    }

    /// <summary>
    /// Iterates the pears of this twig in order, starting at the specified index.
    /// </summary>
    public static IEnumerable<Pear<T>> PearsForwards<T>(this Twig<T> twig, int firstIndex)
    {
      // Unlike the Items variants, null leaves are included, so every leaf yields a pear.
      int n = twig.LeafCount;
      if (n == 0)
        yield break;

      firstIndex = Maths.Wrap(firstIndex, 0, n);

      for (int i = 0; i < n; i++)
        yield return twig[(firstIndex + i) % n];
    }

    /// <summary>
    /// Yields every pear, nulls included, from firstIndex down through the wrapped tail; firstIndex
    /// 1 on 4 leaves gives 1, 0, 3, 2.
    /// </summary>
    public static IEnumerable<Pear<T>> PearsBackwards<T>(this Twig<T> twig, int firstIndex)
    {
      int n = twig.LeafCount;
      if (n == 0)
        yield break;

      firstIndex = Maths.Wrap(firstIndex, 0, n);

      // j = firstIndex - i % n will always be greater than -n
      for (int i = 0; i < n; i++)
        yield return twig[(firstIndex - i + n) % n];
    }

    /// <summary>
    /// Returns the leaf indices of non-null entries in ascending order, sized by ItemCount.
    /// </summary>
    public static int[] NonNullIndices(this ITwig twig)
    {
      if (twig.ItemCount == 0)
        return Array.Empty<int>();

      // No nulls means every leaf index is an item index, so the scan is skipped.
      if (twig.NullCount == 0)
        return IntegerExtensionMethods.ArrayTo(0, twig.LeafCount);

      int[] indices = new int[twig.ItemCount];
      int nonNull = 0;

      for (int i = 0; i < twig.LeafCount; i++)
      {
        if (!twig.NullAt(i))
          indices[nonNull++] = i;
      }

      return indices;
    }

    /// <summary>
    /// Efficiently retrieves the leaf index that corresponds to a given index within the twig's
    /// non-null items. Supports sequential indexing in amortized O(1) time.
    /// </summary>
    public static int GetNonNullIndex(this ITwig twig, int targetNonNullIndex)
    {
      // Sequential callers reuse the partial map, so asking for 0, 1, 2 scans each leaf once
      // overall.
      if (twig == null)
        throw new ArgumentNullException(nameof(twig));
      if (targetNonNullIndex < 0)
        throw new ArgumentOutOfRangeException(nameof(targetNonNullIndex));

      // The table holds twigs weakly, so a map is dropped when its twig is collected; the map
      // assumes the twig's null layout never changes.
      List<int> map = _indexMapCache.GetOrCreateValue(twig);

      // Locking the list serialises scans from threads sharing one twig.
      lock (map)
      {
        // If we've already cached enough, return directly
        if (targetNonNullIndex < map.Count)
          return map[targetNonNullIndex];

        // Start scanning from the last known leaf index + 1
        int current = map.Count == 0 ? 0 : map[map.Count - 1] + 1;

        while (map.Count <= targetNonNullIndex)
        {
          // The map keeps entries found before the throw, so later calls resume from there.
          if (current >= twig.LeafCount)
            throw new IndexOutOfRangeException("Not enough non-null elements.");

          if (!twig.NullAt(current))
            map.Add(current);

          current++;
        }

        return map[targetNonNullIndex];
      }
    }


    private static readonly ConditionalWeakTable<ITwig, List<int>> _indexMapCache = new ConditionalWeakTable<ITwig, List<int>>();

    /// <summary>
    /// Examines the contents of this twig and returns a valid <see cref="TypeOverlap"/> result.
    /// </summary>
    public static TypeOverlap? TypeOverlap(this ITwig twig)
    {
      // Empty and all-null twigs have no type to report, so null is returned.
      if (twig.LeafCount == 0)
        return null;
      if (twig.NullCount == twig.LeafCount)
        return null;

      switch (twig.Flavour)
      {
        case TypeFlavour.NullableStruct:
        case TypeFlavour.Struct:
        case TypeFlavour.Sealed:
          {
            // These flavours take the type of the first non-null item only.
            foreach (object item in twig.NonNullItems)
              return new TypeOverlap(item.GetType());

            // Reached only if NonNullItems yields nothing despite the null-count check above.
            throw new InvalidOperationException();
          }
        default:
          {
            TypeOverlap? result = null;
            // Other flavours widen the overlap across all pears until it has widened to object,
            // after which no further type can change it.
            foreach (IPear pear in twig.NonNullPears)
            {
              if (result is null)
                result = new TypeOverlap(pear.Type);
              else
              {
                Overlap overlap = result.Include(pear.Type);
                if (overlap == Data.Overlap.Modified && result.CommonType == typeof(object))
                  break;
              }
            }

            return result;
          }
      }
    }
  }
}
