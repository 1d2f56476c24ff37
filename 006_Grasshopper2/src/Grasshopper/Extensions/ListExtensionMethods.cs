/*
 * Extension helpers for `List<T>` and for sequences of pears. They cover bounds-checked first and
 * last access, index lookup that wraps around, text formatting with selectable counters, and
 * splitting into pieces. They also group pears into twigs by an integer stored in their metadata.
 * `FormatNumeral` turns a zero-based position into the counter text used by both `Format` and
 * `FormatList`. The overloads without a numeral system pass `ArabicZeroBased`.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Data;
using Grasshopper.Data.Meta;

namespace Grasshopper.Extensions
{
  public static class ListExtensionMethods
  {
    /// <summary>
    /// <para>Returns the first item in the list.</para>
    /// <para>Simple version of Linq.Enumerable.First(); for cases when you don't want or need to import System.Linq.</para>
    /// </summary>
    /// <returns>The first item in the list,.</returns>
    /// <exception cref="NullReferenceException"/>
    /// <exception cref="IndexOutOfRangeException"/>
    public static T First<T>(this List<T> list)
    {
      // The explicit null check is needed because calling an extension method on a null reference
      // does not throw by itself; `First` and `Last` raise the exception here before any indexing.
      if (list == null) throw new NullReferenceException();
      if (list.Count == 0) throw new IndexOutOfRangeException("List does not have a first item.");
      return list[0];
    }
    /// <summary>
    /// <para>Returns the last item in the list.</para>
    /// <para>Simple version of Linq.Enumerable.Last(); for cases when you don't want or need to import System.Linq.</para>
    /// </summary>
    /// <returns>The last item in the list,.</returns>
    /// <exception cref="NullReferenceException"/>
    /// <exception cref="IndexOutOfRangeException"/>
    public static T Last<T>(this List<T> list)
    {
      if (list == null) throw new NullReferenceException();
      if (list.Count == 0) throw new IndexOutOfRangeException("List does not have a last item.");
      return list[list.Count - 1];
    }

    /// <summary>
    /// Looks up an item with wrap-around indexing, so any integer index is valid once the list has
    /// items. With 5 items, index -1 gives item 4 and index 12 gives item 2 (12-5-5).
    /// </summary>
    public static T Element<T>(this List<T> list, int index)
    {
      if (list == null)
        throw new NullReferenceException();

      int count = list.Count;
      if (count is 0)
        throw new ArgumentException("list contains no items.");
      // A single item is returned for any index, which skips the wrapping loops below.
      if (count is 1)
        return list[0];

      // Each loop pass adds or removes one full count, so the work grows with how far the index
      // lies outside 0..count-1.
      while (index < 0)
        index += count;
      while (index >= count)
        index -= count;

      return list[index];
    }

    /// <summary>
    /// Converts a zero-based position into counter text. For 10, `ArabicOneBased` gives "11" and
    /// `HexadecimalOneBased` gives "B".
    /// </summary>
    internal static string FormatNumeral(int number, NumeralSystem numeralSystem)
    {
      switch (numeralSystem)
      {
      case NumeralSystem.ArabicZeroBased:
        return number.ToString();
      case NumeralSystem.ArabicOneBased:
        // The addition is done as a long, so `int.MaxValue` formats as 2147483648 instead of
        // wrapping to a negative number.
        return (number + 1L).ToString();
      case NumeralSystem.HexadecimalZeroBased:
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
      return list.Format(format, separator, NumeralSystem.ArabicZeroBased);
    }
    /// <summary>
    /// Each item is formatted with the item as {0} and its counter text as {1}, then joined with
    /// the separator. For [a, b] with format "{1}:{0}", separator ", " and `ArabicOneBased`, the
    /// result is "1:a, 2:b".
    /// </summary>
    public static string Format<T>(this List<T> list, string format, string separator, NumeralSystem numerals)
    {
      if (list == null) throw new ArgumentNullException(nameof(list));
      // An empty list returns before the null format or separator is replaced, so those defaults
      // only matter for non-empty lists.
      if (list.Count == 0) return string.Empty;

      if (format == null) format = "{0}";
      if (separator == null) separator = string.Empty;

      var formatted = new string[list.Count];
      for (int i = 0; i < list.Count; i++)
        formatted[i] = string.Format(format, list[i], FormatNumeral(i, numerals));
      return string.Join(separator, formatted);
    }

    public static string FormatList<T>(this List<T> list, string format, int maxCount)
    {
      return list.FormatList(format, maxCount, NumeralSystem.ArabicZeroBased);
    }
    /// <summary>
    /// Builds one line per item as "counter. text", where the format applies only to the item as
    /// {0}. A negative `maxCount` means no limit; zero yields an empty string.
    /// </summary>
    public static string FormatList<T>(this List<T> list, string format, int maxCount, NumeralSystem numerals)
    {
      if (list == null) throw new ArgumentNullException(nameof(list));
      if (list.Count == 0) return string.Empty;
      if (maxCount == 0) return string.Empty;

      if (format == null) format = "{0}";
      if (maxCount < 0)
        maxCount = int.MaxValue;

      var lines = new List<string>();

      if (list.Count <= maxCount)
      {
        for (int i = 0; i < list.Count; i++)
          lines.Add(string.Format("{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));
      }
      else
      {
        int leading = maxCount / 2;
        int trailing = leading;

        for (int i = 0; i < leading; i++)
          lines.Add(string.Format("{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));

        lines.Add("...");

        for (int i = list.Count - trailing; i < list.Count; i++)
          lines.Add(string.Format("{0}. {1}", FormatNumeral(i, numerals), string.Format(format, list[i])));
      }

      return string.Join(Environment.NewLine, lines);
    }
    /// <summary>
    /// Split a list at a given index.
    /// </summary>
    public static void Split<T>(this List<T> list, int index, out List<T> before, out List<T> after)
    {
      // Index 0 yields an empty `before`, and the upper bound keeps at least one item in `after`.
      // Both parts are new lists made with `GetRange`.
      if (index < 0)
        throw new IndexOutOfRangeException("Splitting index must be equal to or larger than zero.");
      if (index >= list.Count)
        throw new IndexOutOfRangeException("Splitting index must be smaller than the list count.");

      before = list.GetRange(0, index);
      after = list.GetRange(index, list.Count - index);
    }
    /// <summary>
    /// Split a list into a series of subsets.
    /// </summary>
    public static List<T>[] Posterize<T>(this List<T> list, int size)
    {
      if (list == null)
        throw new ArgumentNullException(nameof(list));
      if (size <= 0)
        throw new ArgumentException("size must be larger than zero");

      // This is ceiling division: 10 items with size 3 give 3 remainder 1, so 4 groups of 3, 3, 3
      // and 1. An empty list gives no groups.
      var count = Math.DivRem(list.Count, size, out int remainder);
      if (remainder > 0)
        ++count;

      var list2 = new List<T>[count];
      for (int i = 0; i < count; i++)
      {
        int z0 = i * size;
        int z1 = z0 + size;
        if (z1 > list.Count)
          z1 = list.Count;
        list2[i] = list.GetRange(z0, z1 - z0);
      }
      return list2;
    }

    /// <summary>
    /// Sorts each pear into one of three buckets: empty pears; pears with no metadata or no integer
    /// under `name`; and pears grouped by that integer key. Pears keep their input order within a
    /// bucket.
    /// </summary>
    public static Grasshopper.Data.Twig<T>[] GraftIntegersInMetaData<T>(this IEnumerable<Pear<T>> pears, MetaName name)
    {
      var empties = new List<Pear<T>>();
      var missings = new List<Pear<T>>();
      var metadata = new SortedList<int, List<Pear<T>>>();

      foreach (var pear in pears)
      {
        if (pear.IsEmpty)
        {
          empties.Add(pear);
          continue;
        }

        var meta = pear.Meta;
        if (meta.IsNullOrEmpty())
        {
          missings.Add(pear);
          continue;
        }

        if (meta.TryGet(name, out int key))
        {
          List<Pear<T>> list;
          if (metadata.TryGetValue(key, out list))
          {
            list.Add(pear);
          }
          else
          {
            metadata.Add(key, new List<Pear<T>> { pear });
          }
        }
        else
        {
          missings.Add(pear);
        }
      }

      // The `SortedList` yields the keyed twigs in ascending key order. After them come one twig
      // of pears without a key, then one of empty pears, each added only if non-empty. Keys 3, 1,
      // 3 plus one pear without metadata give twigs [1], [3, 3] and [missing].
      var twigs = new List<Twig<T>>();
      for (int i = 0; i < metadata.Count; i++)
      {
        var twig = Garden.TwigFromPears(metadata.Values[i]);
        twigs.Add(twig);
      }
      if (missings.Count > 0)
        twigs.Add(Garden.TwigFromPears(missings));

      if (empties.Count > 0)
        twigs.Add(Garden.TwigFromPears(empties));

      return twigs.ToArray();
    }
  }
}
