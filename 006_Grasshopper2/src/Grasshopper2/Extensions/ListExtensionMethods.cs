/*
 * Extension helpers for List<T> and arrays: checked first and last access, wrap-around indexing,
 * numbered text output, splitting and fixed-size chunking, grouping items by integer meta-data
 * into twigs, and a binary search driven by a caller-supplied comparison. Both formatting paths
 * render item positions through FormatNumeral in the chosen numeral system.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Data.Meta;

namespace Grasshopper2.Extensions
{
  public static class ListExtensionMethods
  {
    public static T First<T>(this List<T> list)
    {
      if (list is null)
        throw new NullReferenceException();
      if (list.Count == 0)
        throw new IndexOutOfRangeException("List does not have a first item.");
      return list[0];
    }
    public static T Last<T>(this List<T> list)
    {
      if (list is null)
        throw new NullReferenceException();
      if (list.Count == 0)
        throw new IndexOutOfRangeException("List does not have a last item.");
      return list[list.Count - 1];
    }
    /// <summary>
    /// The index wraps around the list in either direction. With 3 items, -1 gives item 2 and 7
    /// gives item 1. The loops take about |index|/len steps, and a one-item list returns that item
    /// for any index.
    /// </summary>
    public static T Element<T>(this List<T> list, int index)
    {
      if (list is null)
        throw new NullReferenceException();
      var len = list.Count;
      if (len == 0)
        throw new ArgumentException("list contains no items.");
      if (len == 1)
        return list[0];

      if (index < 0)
        while (index < 0)
          index += len;
      while (index >= len)
        index -= len;
      return list[index];
    }

    internal static string FormatNumeral(int number, NumeralSystem numeralSystem)
    {
      switch (numeralSystem)
      {
        case NumeralSystem.ArabicZeroBased:
          return number.ToString();
        case NumeralSystem.ArabicOneBased:
          // Adding 1L widens the value to long, so int.MaxValue becomes 2147483648 instead of
          // overflowing.
          return (number + 1L).ToString();
        case NumeralSystem.HexadecimalZeroBased:
          // Uppercase hexadecimal: 255 gives "FF", and its one-based form gives "100".
          return string.Format("{0:X}", number);
        case NumeralSystem.HexadecimalOneBased:
          return string.Format("{0:X}", number + 1L);
        case NumeralSystem.RomanOneBased:
          return (number + 1).ToRomanNumeral();
        default:
          throw new InvalidOperationException("Unrecognized numeral system");
      }
    }
    public static string Format<T>(this List<T> list, string format, string separator)
    {
      return Format(list, format, separator, NumeralSystem.ArabicZeroBased);
    }
    /// <summary>
    /// Each item is passed to the format as {0} and its numeral position as {1}. With format
    /// "{1}={0}" and separator ", ", the list [a, b] gives "0=a, 1=b". A null format shows only the
    /// item.
    /// </summary>
    public static string Format<T>(this List<T> list, string format, string separator, NumeralSystem numerals)
    {
      if (list == null)
        throw new ArgumentNullException(nameof(list));

      if (list.Count == 0)
        return string.Empty;
      if (format == null)
        format = "{0}";
      if (separator == null)
        separator = string.Empty;

      var items = new string[list.Count];
      for (var i = 0; i < list.Count; i++)
        items[i] = string.Format(format, list[i], FormatNumeral(i, numerals));
      return string.Join(separator, items);
    }
    public static string FormatList<T>(this List<T> list, string format, int maxCount)
    {
      return FormatList(list, format, maxCount, NumeralSystem.ArabicZeroBased);
    }
    /// <summary>
    /// A maxCount below zero means no limit, and zero returns empty text. Each output line reads
    /// "position. item", where the item is formatted by format alone.
    /// </summary>
    public static string FormatList<T>(this List<T> list, string format, int maxCount, NumeralSystem numerals)
    {
      if (list == null)
        throw new ArgumentNullException(nameof(list));

      if (list.Count == 0)
        return string.Empty;
      if (maxCount == 0)
        return string.Empty;
      if (format == null)
        format = "{0}";
      if (maxCount < 0)
        maxCount = int.MaxValue;

      var items = new List<string>();

      if (list.Count <= maxCount)
      {
        for (var i = 0; i < list.Count; i++)
        {
          items.Add(string.Format(@"{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));
        }
      }
      else
      {
        // When the list is longer than maxCount, maxCount/2 items from each end are kept around a
        // "..." line, and they keep their original positions. For example, 10 items with maxCount
        // 4 give 0, 1, ..., 8, 9. An odd maxCount rounds down, so maxCount 1 yields only "...".
        var skip = maxCount / 2;
        for (var i = 0; i < skip; i++)
        {
          items.Add(string.Format(@"{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));
        }
        items.Add("...");
        for (var i = list.Count - skip; i < list.Count; i++)
        {
          items.Add(string.Format(@"{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));
        }
      }

      return string.Join(Environment.NewLine, items);
    }

    /// <summary>
    /// The index must lie in [0, Count), so after always holds at least one item while before may
    /// be empty. An empty list always throws. Both parts are new lists made by GetRange.
    /// </summary>
    public static void Split<T>(this List<T> list, int index, out List<T> before, out List<T> after)
    {
      if (index < 0)
        throw new IndexOutOfRangeException("Splitting index must be equal to or larger than zero.");

      if (index >= list.Count)
        throw new IndexOutOfRangeException("Splitting index must be smaller than the list count.");

      before = list.GetRange(0, index);
      after = list.GetRange(index, list.Count - index);
    }
    public static List<T>[] Posterize<T>(this List<T> list, int size)
    {
      if (list == null)
        throw new ArgumentNullException(nameof(list));

      if (size <= 0)
        throw new ArgumentException("size must be larger than zero");

      // The chunk count rounds up. For example, 7 items at size 3 give 2 with remainder 1, so
      // there are 3 chunks of 3, 3 and 1 items; the last chunk is cut short by the Math.Min below.
      // An empty list gives an empty array.
      var count = Math.DivRem(list.Count, size, out int remainder);
      if (remainder > 0)
        count++;

      var pile = new List<T>[count];

      for (var i = 0; i < count; i++)
      {
        var i0 = i * size;
        var i1 = i0 + size;
        i1 = Math.Min(i1, list.Count);
        pile[i] = list.GetRange(i0, i1 - i0);
      }

      return pile;
    }

    /// <summary>
    /// Sorts a list of items by the indices stored in their meta-data.
    /// </summary>
    /// <param name="pears">Items to sort.</param>
    /// <param name="name">Meta-data name containing index values.</param>
    /// <returns>Twigs of items sorted by indices.</returns>
    public static Data.Twig<T>[] GraftIntegersInMetaData<T>(this IEnumerable<Data.Pear<T>> pears, Data.Meta.MetaName name)
    {
      var nulls = new List<Data.Pear<T>>();         // Null items.
      var anon = new List<Data.Pear<T>>();          // Anonymous items.
      var tuples = new SortedList<int, List<Data.Pear<T>>>();     // Indexed items.

      // Each pear goes into one of three buckets. Null pears go to nulls. Pears with no meta-data,
      // or with no integer under name, go to anon. The rest are grouped by that integer.
      foreach (Data.Pear<T> pear in pears)
      {
        if (pear == null)
        {
          nulls.Add(pear);
          continue;
        }

        if (pear.Meta.IsNullOrEmpty())
        {
          anon.Add(pear);
          continue;
        }

        if (pear.Meta.TryGet<int>(name, out int i))
        {
          if (tuples.TryGetValue(i, out List<Data.Pear<T>> list))
          {
            list.Add(pear);
            continue;
          }

          tuples.Add(i, new List<Data.Pear<T>> { pear });
          continue;
        }

        anon.Add(pear);
      }

      // Twigs come out in a fixed order: the indexed groups in ascending key order (SortedList
      // keeps its keys sorted), then one twig of anonymous items, then one of nulls. Empty buckets
      // add no twig, and items inside a group keep their input order.
      var twigs = new List<Data.Twig<T>>();
      for (var i = 0; i < tuples.Count; i++)
        twigs.Add(Data.Garden.TwigFromPears(tuples.Values[i]));
      if (anon.Count > 0)
        twigs.Add(Data.Garden.TwigFromPears(anon));
      if (nulls.Count > 0)
        twigs.Add(Data.Garden.TwigFromPears(nulls));

      return twigs.ToArray();
    }

    /// <summary>
    /// The comparison must return a negative value when the element sorts before the target, zero
    /// on a match, and a positive value after it. With no match, the bitwise complement of the
    /// insertion point is returned, so a negative result r means "insert at ~r", as with
    /// List&lt;T&gt;.BinarySearch.
    /// </summary>
    public static int BinarySearch<T>(this List<T> list, Func<T, int> comparison)
    {
      int lo = 0;
      int hi = list.Count - 1;

      while (lo <= hi)
      {
        // Computing middle this way avoids the overflow that (lo + hi) / 2 could hit on very large
        // ranges.
        int middle = lo + ((hi - lo) / 2);
        int result = comparison(list[middle]);

        if (result == 0)
          return middle;

        if (result < 0)
          lo = middle + 1;
        else
          hi = middle - 1;
      }

      return ~lo;
    }
    /// <summary>
    /// The same search and the same return convention as the list overload, applied to an array.
    /// </summary>
    public static int BinarySearch<T>(this T[] array, Func<T, int> comparison)
    {
      int lo = 0;
      int hi = array.Length - 1;

      while (lo <= hi)
      {
        int middle = lo + ((hi - lo) / 2);
        int result = comparison(array[middle]);

        if (result == 0)
          return middle;

        if (result < 0)
          lo = middle + 1;
        else
          hi = middle - 1;
      }

      return ~lo;
    }
  }
}
