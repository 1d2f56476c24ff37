/*
 * Extension and helper methods for arrays and sequences: building and copying arrays, editing them
 * by position or by repeating boolean patterns, compacting, normalising, finding local extremes,
 * merging intervals, resampling to a new length, several kinds of sort, and converting to and from
 * bytes, coordinates and hashes. Editing methods such as Push, Insert, RemoveRange, Keep and
 * PadLeft return new arrays and leave the input alone. Inject, Withdraw, SetAll, Stack,
 * CollateNulls, CollateMap, Normalise, SortStable, ReorderByKey and ReplaceWithinIntervals write
 * into the array they are given. Some copy-returning methods hand back the input instance itself
 * when there is nothing to change, so a result may alias its source. ShrinkArray and ExpandArray
 * pick source indices through the matching Map methods, and FromFunc and Flip pass per-index work
 * to ArrayPopulator and ParallelFlip through the ParallelProcess base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parallel;
using Rhino.Geometry;
using ShrinkMethod = Grasshopper2.Data.ShrinkMethod;
using ExpandMethod = Grasshopper2.Data.ExpandMethod;

namespace Grasshopper2.Extensions
{
  public static class ArrayEx
  {
    /// <summary>
    /// Returns a new one-dimensional array of the given width with every slot set to initialValue;
    /// for reference types every slot holds the same instance.
    /// </summary>
    public static T[] Create<T>(this T initialValue, int width)
    {
      var array = new T[width];
      array.SetAll(initialValue);

      return array;
    }

    /// <summary>
    /// Builds a jagged width-by-height array by filling the first row once and cloning it for the
    /// other rows. Each row is a separate array that can be edited on its own, but reference-type
    /// elements are still shared. array[0] is written unconditionally, so width must be positive.
    /// </summary>
    public static T[][] Create<T>(this T initialValue, int width, int height)
    {
      T[][] array = new T[width][];
      array[0] = new T[height];
      array[0].SetAll(initialValue);

      // Clone gives each row its own storage; storing array[0] itself in every slot would make all
      // rows alias one array.
      for (int i = 1; i < width; i++)
        array[i] = array[0].Duplicate();

      return array;
    }

    /// <summary>
    /// Three-level jagged array: each of the width outer slots gets its own height-by-depth block
    /// from the two-level overload, so no level is shared between slots.
    /// </summary>
    public static T[][][] Create<T>(T initialValue, int width, int height, int depth)
    {
      T[][][] array = new T[width][][];

      for (int i = 0; i < width; i++)
        array[i] = Create(initialValue, height, depth);

      return array;
    }

    /// <summary>
    /// Four-level version built the same way, with one three-level block per outer slot from the
    /// overload above.
    /// </summary>
    public static T[][][][] Create<T>(T initialValue, int width, int height, int depth, int plonk)
    {
      T[][][][] array = new T[width][][][];

      for (int i = 0; i < width; i++)
        array[i] = Create(initialValue, height, depth, plonk);

      return array;
    }

    /// <summary>
    /// Collects the non-NaN values of a sequence into a tightly sized array. Each time the buffer
    /// is full, capacity grows by the current count clipped to 16..65536: 0→16→32→64→…, doubling
    /// until the step reaches 65536, after which it grows by that fixed amount. An empty or all-NaN
    /// sequence gives a zero-length array.
    /// </summary>
    public static double[] Create(IEnumerable<double> values)
    {
      var result = new double[0];

      int i = 0;
      foreach (double value in values)
      {
        // NaN entries are dropped without leaving a gap, so output indices don't match input
        // positions.
        if (double.IsNaN(value))
          continue;

        if (result.Length == i)
          Array.Resize(ref result, i + IntegerExtensionMethods.Clip(i, 16, 65536));

        result[i++] = value;
      }

      // Trims the spare capacity to exactly i items; Array.Resize allocates a new array when the
      // size changes.
      Array.Resize(ref result, i);
      return result;
    }

    /// <summary>
    /// Collects, in order, the elements whose flag is true. The buffer starts at 64 and each growth
    /// adds min(count, 65536), so it doubles (64→128→256…) until the increment is capped; the
    /// result is trimmed to the kept count.
    /// </summary>
    public static T[] Create<T>(IEnumerable<(T, bool)> elements)
    {
      var result = new T[64];

      int i = 0;
      foreach ((T element, bool valid) in elements)
      {
        if (!valid)
          continue;

        if (result.Length == i)
          Array.Resize(ref result, i + Math.Min(i, 65536));

        result[i++] = element;
      }

      Array.Resize(ref result, i);
      return result;
    }

    /// <summary>
    /// Builds an array of the given length whose element k is method(k). The index array from
    /// 0.ArrayTo(length) is handed to Perform on ArrayPopulator, a ParallelProcess subclass, which
    /// calls method through Process. A zero length returns an empty array before the null check, so
    /// a null method is accepted in that case.
    /// </summary>
    public static T[] FromFunc<T>(int length, Func<int, T> method)
    {
      if (length < 0)
        throw new ArgumentOutOfRangeException("length");

      if (length == 0)
        return new T[0];

      if (method == null)
        throw new ArgumentNullException("method");

      var populator = new ArrayPopulator<T>(method);
      return populator.Perform(0.ArrayTo(length));
    }

    /// <summary>
    /// Lazy iterator; elements are read from the array during enumeration, so writes made between
    /// MoveNext calls are seen.
    /// </summary>
    public static IEnumerable<T> ForEachForwards<T>(this T[] array)
    {
      for (int i = 0; i < array.Length; i++)
        yield return array[i];
    }

    /// <summary>
    /// Lazy iterator from the last index down to zero; an empty array yields nothing.
    /// </summary>
    public static IEnumerable<T> ForEachBackwards<T>(this T[] array)
    {
      for (int i = array.Length - 1; i >= 0; i--)
        yield return array[i];
    }

    /// <summary>
    /// Adds map(item) for every item; an empty collection gives 0. The float and double overloads
    /// below differ only in accumulator type.
    /// </summary>
    public static int SumTotal<T>(this IEnumerable<T> collection, Func<T, int> map)
    {
      int result = 0;

      foreach (var item in collection)
        result += map(item);

      return result;
    }

    /// <summary>
    /// Same accumulation with a float total.
    /// </summary>
    public static float SumTotal<T>(this IEnumerable<T> collection, Func<T, float> map)
    {
      float result = 0;

      foreach (var item in collection)
        result += map(item);

      return result;
    }

    /// <summary>
    /// Same accumulation with a double total.
    /// </summary>
    public static double SumTotal<T>(this IEnumerable<T> collection, Func<T, double> map)
    {
      double result = 0;

      foreach (var item in collection)
        result += map(item);

      return result;
    }

    /// <summary>
    /// Non-generic form for any System.Array, including multi-dimensional arrays, where Length is
    /// the total element count.
    /// </summary>
    public static bool IsNullOrEmpty(this Array array)
    {
      if (array == null)
        return true;

      return array.Length == 0;
    }

    /// <summary>
    /// Generic overload, chosen over the System.Array one for T[] arguments; gives the same result.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this T[] array)
    {
      if (array == null)
        return true;

      if (array.Length == 0)
        return true;

      return false;
    }

    /// <summary>
    /// True for null, empty, or arrays in which every slot is null. For a value-type T no element
    /// compares equal to null, so a non-empty array returns false. OrderedHash and UnorderedHash
    /// rely on this to return 0.
    /// </summary>
    public static bool IsNullOrOnlyHasNulls<T>(this T[] array)
    {
      if (array == null)
        return true;

      if (array.Length == 0)
        return true;

      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] != null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Returns the input itself, without copying, when it already is a T[], so the result shares
    /// storage with the source. Null becomes an empty array; any other sequence is materialised
    /// with Enumerable.ToArray.
    /// </summary>
    internal static T[] ToArrayUnsafe<T>(this IEnumerable<T> collection)
    {
      if (collection == null)
        return new T[0];

      if (collection is T[] array)
        return array;

      return Enumerable.ToArray<T>(collection);
    }

    /// <summary>
    /// Maps each element through conversion into a new array of equal length. The conversion is
    /// checked first, so a null conversion throws even when array is null; a null array returns
    /// null.
    /// </summary>
    public static TQ[] Convert<T, TQ>(this T[] array, Func<T, TQ> conversion)
    {
      if (conversion == null)
        throw new ArgumentNullException("conversion");

      if (array == null)
        return null;

      if (array.Length == 0)
        return new TQ[0];

      var result = new TQ[array.Length];
      for (int i = 0; i < array.Length; i++)
        result[i] = conversion(array[i]);

      return result;
    }

    /// <summary>
    /// Converts each row with the one-dimensional overload; since that returns null for a null
    /// array, null rows stay null in the result.
    /// </summary>
    public static TQ[][] Convert<T, TQ>(this T[][] array, Func<T, TQ> conversion)
    {
      if (conversion == null)
        throw new ArgumentNullException("conversion");

      if (array == null)
        return null;

      if (array.Length == 0)
        return new TQ[0][];

      var result = new TQ[array.Length][];
      for (int i = 0; i < array.Length; i++)
        result[i] = array[i].Convert(conversion);

      return result;
    }

    /// <summary>
    /// Finds the most specific runtime type shared by the array's elements, skipping null entries
    /// and those flagged in nulls (which, when given, must be at least as long as array). Returns
    /// typeof(T) if nothing qualifies. Otherwise it starts from the first qualifying element's type
    /// and widens it through Data.TypeOverlap as each later element's type is included.
    /// </summary>
    public static Type MostDerivedTypeConstraint<T>(this T[] array, bool[] nulls = null)
    {
      if (array.IsNullOrEmpty())
        return typeof(T);

      int i = 0;
      Type type = null;
      for (; i < array.Length; i++)
      {
        if (array[i] != null && (nulls == null || !nulls[i]))
        {
          type = array[i].GetType();
          break;
        }
      }
      if (type == null)
        return typeof(T);

      if (i == array.Length)
        return type;

      // Runtime element type of the array object, which can be more derived than T through array
      // covariance, e.g. a string[] passed as object[].
      var inputType = array.GetType().GetElementType();
      // Every element is an instance of the array's element type or a subtype, so when the first
      // element is exactly that type the shared type cannot be narrower and the scan is skipped.
      if (type == inputType)
        return inputType;

      var typeOverlap = new Data.TypeOverlap(type);
      for (; i < array.Length; i++)
      {
        if (array[i] != null && (nulls == null || !nulls[i]))
        {
          if (typeOverlap.Include(array[i].GetType()) == Data.Overlap.Modified)
          {
            // Stops early once the common type has widened to object or to the array's element
            // type: every later element is assignable to either, so none can widen it further.
            if (typeOverlap.CommonType == typeof(object) || typeOverlap.CommonType == inputType)
              return typeOverlap.CommonType;
          }
        }
      }

      return typeOverlap.CommonType;
    }

    /// <summary>
    /// Transposes a jagged array whose outer entries are columns: result row k holds element k of
    /// every column, e.g. [[1,2,3],[4,5,6]] becomes [[1,4],[2,5],[3,6]]. The row count comes from
    /// the first column, so every column must be at least that long. ParallelFlip builds one result
    /// row per index.
    /// </summary>
    public static T[][] Flip<T>(this T[][] array)
    {
      if (array == null)
        throw new ArgumentNullException("array");
      if (array.Length == 0)
        throw new ArgumentException("Array contains no columns.");
      if (array[0].Length == 0)
        throw new ArgumentException("Array contains no rows.");

      var populator = new ParallelFlip<T>(array);
      return populator.Perform(0.ArrayTo(array[0].Length));
    }

    /// <summary>
    /// Returns a new array with each flag inverted; null stays null.
    /// </summary>
    public static bool[] Negate(this bool[] array)
    {
      if (array == null)
        return null;

      if (array.Length == 0)
        return new bool[0];

      var result = new bool[array.Length];
      for (int i = 0; i < array.Length; i++)
        result[i] = !array[i];

      return result;
    }

    /// <summary>
    /// Keeps the elements whose pattern flag is true, repeating the pattern along the array:
    /// pattern [true,false] on [a,b,c,d,e] keeps a, c and e. An empty pattern keeps everything. For
    /// a non-null array the result is a new array.
    /// </summary>
    public static T[] Keep<T>(this T[] array, bool[] pattern)
    {
      if (pattern == null)
        throw new ArgumentNullException("pattern");

      if (array == null)
        return null;

      if (array.Length == 0)
        return new T[0];

      if (pattern.Length == 0)
        return array.Duplicate();

      // Shortcut scan over only the pattern entries that will actually be used (at most
      // array.Length of them). It stops as soon as it has seen both a true and a false. If all
      // used flags agree, the whole array is copied or an empty array returned without running the
      // cycling loop.
      bool allKeep = true;
      bool allCull = true;

      int l = Math.Min(pattern.Length, array.Length);
      for (int i = 0; i < l; i++)
      {
        if (pattern[i])
        {
          allCull = false;
          if (allKeep)
            continue;
          else
            break;
        }
        else
        {
          allKeep = false;
          if (!allCull)
            break;
        }
      }

      if (allKeep)
        return array.Duplicate();
      else if (allCull)
        return new T[0];

      // p walks the pattern independently of i and wraps to 0 at its end; r counts kept items and
      // the buffer is trimmed to r.
      var result = new T[array.Length];
      int r = 0;
      int p = 0;
      for (int i = 0; i < array.Length; i++)
      {
        if (pattern[p])
          result[r++] = array[i];

        p++;
        if (p >= pattern.Length)
          p = 0;
      }

      Array.Resize(ref result, r);
      return result;
    }

    /// <summary>
    /// Inverse of Keep: removes the elements whose repeating pattern flag is true, so [true,false]
    /// on [a,b,c,d,e] leaves b and d. The same shortcut scan handles the uniform cases, with their
    /// outcomes swapped.
    /// </summary>
    public static T[] Cull<T>(this T[] array, bool[] pattern)
    {
      if (pattern == null)
        throw new ArgumentNullException("pattern");

      if (array == null)
        return null;

      if (array.Length == 0)
        return new T[0];

      if (pattern.Length == 0)
        return array.Duplicate();

      bool allKeep = true;
      bool allCull = true;

      int l = Math.Min(pattern.Length, array.Length);
      for (int i = 0; i < l; i++)
      {
        if (pattern[i])
        {
          allCull = false;
          if (allKeep)
            continue;
          else
            break;
        }
        else
        {
          allKeep = false;
          if (!allCull)
            break;
        }
      }

      // All used flags false means nothing is culled and a copy is returned; all true means
      // everything is culled.
      if (allCull)
        return array.Duplicate();
      else if (allKeep)
        return new T[0];

      var result = new T[array.Length];
      int r = 0;
      int p = 0;
      for (int i = 0; i < array.Length; i++)
      {
        if (!pattern[p])
          result[r++] = array[i];

        p++;
        if (p >= pattern.Length)
          p = 0;
      }

      Array.Resize(ref result, r);
      return result;
    }

    /// <summary>
    /// Moves every null entry to one end in place and keeps the relative order of the non-null
    /// entries, e.g. [a,null,b,null] becomes [null,null,a,b] with NullsInFront and [a,b,null,null]
    /// otherwise. For a value-type T nothing is null, so the array is unchanged.
    /// </summary>
    public static void CollateNulls<T>(this T[] array, CollateDirection direction)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (direction == CollateDirection.NullsInFront)
      {
        // j is the next free slot counted from the back. Walking backwards, each non-null item is
        // written at or after its own position, so no unread item is overwritten.
        int j = array.Length;
        for (int i = array.Length - 1; i >= 0; i--)
        {
          if (array[i] != null)
          {
            j--;
            array[j] = array[i];
          }
        }
        // The slots before j held entries that have been moved or were null, so they are cleared
        // to default.
        for (int i = 0; i < j; i++)
          array[i] = default;
      }
      else
      {
        // Mirror image: j is the last filled slot from the front, and each non-null item moves to
        // a slot at or before its own, behind the read position.
        int j = -1;
        for (int i = 0; i < array.Length; i++)
        {
          if (array[i] != null)
          {
            j++;
            array[j] = array[i];
          }
        }
        for (int i = j + 1; i < array.Length; i++)
          array[i] = default;
      }
    }

    /// <summary>
    /// Compacts the array in place using map as a keep flag per element, restarting the map
    /// whenever it runs out so it repeats along the array. Returns how many leading entries now
    /// hold the kept elements; later entries keep whatever they held. The map is enumerated once
    /// per pass, so it must be re-enumerable and yield the same flags each time. Example:
    /// [a,b,c,d,e] with [false,true] puts b and d in slots 0 and 1 and returns 2.
    /// </summary>
    public static int CollateMap<T>(this T[] array, IEnumerable<bool> map)
    {
      if (array == null)
        throw new ArgumentNullException("array");
      if (map == null)
        throw new ArgumentNullException("map");

      // Empty arrays cull very quickly.
      if (array.Length == 0)
        return 0;

      // a is the read index and c the last written index; both start at -1 because they are
      // incremented before use.
      int a = -1;
      int c = -1;

      while (true)
      {
        bool anyCull = false;
        bool anyKeep = false;

        foreach (bool keep in map)
        {
          a++;
          // Reaching the array's end mid-pass ends the compaction, and c + 1 is the kept count.
          if (a == array.Length)
            return c + 1;

          if (keep)
          {
            anyKeep = true;
            c++;
            array[c] = array[a];
          }
          else
            anyCull = true;
        }

        // A mixed pass goes on with the next repetition of the map. A pass with no flags at all
        // means the map is empty. A pass without keeps returns 0. A pass with only keeps means
        // every element stays, so the full length is returned.
        if (anyKeep && anyCull)
          continue;
        else if (!anyKeep && !anyCull)
          throw new ArgumentException("Map is empty");
        else if (!anyKeep)
          return 0;
        else if (!anyCull)
          break;
      }

      return array.Length;
    }

    /// <summary>
    /// Returns null when the array has no non-null entry, including the zero-length case; otherwise
    /// returns the same array instance.
    /// </summary>
    public static T[] NullIfEmpty<T>(this T[] array)
    {
      if (array == null)
        return null;

      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] != null)
          return array;
      }

      return null;
    }
    
    /// <summary>
    /// Searches from index 0 using value.Equals, so for reference types value must not be null.
    /// </summary>
    public static int FirstIndexOf<T>(this T[] array, T value)
    {
      return FirstIndexOf(array, value, 0);
    }

    /// <summary>
    /// Linear search from start upward using value.Equals(element). Returns -1 when the value is
    /// absent or start is at or past the end; start must not be negative.
    /// </summary>
    public static int FirstIndexOf<T>(this T[] array, T value, int start)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Length == 0)
        return -1;

      for (int i = start; i < array.Length; i++)
      {
        if(value.Equals(array[i]))
          return i;
      }

      return -1;
    }

    public static int FirstIndexOf<T>(this T[] array, Func<T, bool> predicate)
    {
      return FirstIndexOf(array, predicate, 0);
    }

    /// <summary>
    /// Same forward scan as the value overload, testing predicate(element) instead of equality.
    /// </summary>
    public static int FirstIndexOf<T>(this T[] array, Func<T, bool> predicate, int start)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Length == 0)
        return -1;

      for (int i = start; i < array.Length; i++)
      {
        if (predicate(array[i]))
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Searches backwards from the last element. For an empty array start becomes -1, which the
    /// empty check in the called overload handles.
    /// </summary>
    public static int LastIndexOf<T>(this T[] array, T value)
    {
      return LastIndexOf(array, value, array.Length - 1);
    }

    /// <summary>
    /// Backward linear search from start down to 0; start must lie inside the array.
    /// </summary>
    public static int LastIndexOf<T>(this T[] array, T value, int start)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Length == 0)
        return -1;

      for (int i = start; i >= 0; i--)
      {
        if (value.Equals(array[i]))
          return i;
      }

      return -1;
    }

    /// <summary>
    /// Returns a new array one longer with item at the end; the input is not modified, so callers
    /// must use the returned array.
    /// </summary>
    public static T[] Push<T>(this T[] array, T item)
    {
      int l = array.Length;

      Array.Resize(ref array, l + 1);
      array[l] = item;
      return array;
    }

    /// <summary>
    /// Appends all items after the existing elements in one resize and copy; with no items the same
    /// instance is returned rather than a copy.
    /// </summary>
    public static T[] Push<T>(this T[] array, params T[] items)
    {
      if (items == null)
        throw new ArgumentNullException("items");

      int cI = items.Length;
      if (cI == 0)
        return array;

      int cA = array.Length;
      Array.Resize(ref array, cA + cI);
      Array.Copy(items, 0, array, cA, cI);

      return array;
    }

    /// <summary>
    /// Returns a new array without the last element; a single-element array yields a fresh empty
    /// array and an empty one throws.
    /// </summary>
    public static T[] Pop<T>(this T[] array)
    {
      int l = array.Length;

      if (l == 0)
        throw new ArgumentException("Items cannot be popped off an empty array");

      if (l == 1)
        return new T[0];

      Array.Resize(ref array, l - 1);

      return array;
    }

    /// <summary>
    /// Returns a new array with item at index 0. The resize creates the new array first, then
    /// Array.Copy shifts the elements up by one within it; Array.Copy handles the overlapping
    /// ranges.
    /// </summary>
    public static T[] PushFirst<T>(this T[] array, T item)
    {
      int l = array.Length;

      Array.Resize(ref array, l + 1);
      Array.Copy(array, 0, array, 1, l);
      array[0] = item;
      return array;
    }

    /// <summary>
    /// Returns a new array without the first element; an empty array throws.
    /// </summary>
    public static T[] PopFirst<T>(this T[] array)
    {
      int l = array.Length;

      if (l == 0)
        throw new ArgumentException("Items cannot be popped off an empty array");

      if (l == 1)
        return new T[0];

      // The shift below works in place, so the array is duplicated first to keep the caller's
      // array untouched.
      array = array.Duplicate();
      Array.Copy(array, 1, array, 0, l - 1);
      Array.Resize(ref array, l - 1);

      return array;
    }

    /// <summary>
    /// Returns a new array of targetLength with the padding before the original elements, e.g.
    /// [a,b] padded to 4 gives [p,p,a,b]. An array already that long or longer is cloned unchanged,
    /// never truncated.
    /// </summary>
    public static T[] PadLeft<T>(this T[] array, int targetLength, T padding)
    {
      int pad = targetLength - array.Length;
      if (pad <= 0)
        return (T[])array.Clone();

      var result = new T[targetLength];
      Array.Copy(array, 0, result, pad, array.Length);
      for (int i = 0; i < pad; i++)
        result[i] = padding;

      return result;
    }

    /// <summary>
    /// Like PadLeft with the padding after the elements: [a,b] padded to 4 gives [a,b,p,p].
    /// </summary>
    public static T[] PadRight<T>(this T[] array, int targetLength, T padding)
    {
      int pad = targetLength - array.Length;
      if (pad <= 0)
        return (T[])array.Clone();

      var result = new T[targetLength];
      Array.Copy(array, 0, result, 0, array.Length);
      for (int i = array.Length; i < targetLength; i++)
        result[i] = padding;

      return result;
    }

    /// <summary>
    /// Returns the last element; an empty array throws ArgumentException instead of an index error.
    /// </summary>
    public static T Last<T>(this T[] array)
    {
      int l = array.Length;

      if (l == 0)
        throw new ArgumentException("Array must contain at least one element");

      return array[l - 1];
    }

    /// <summary>
    /// Reads with an index that may lie outside the array; Maths.Wrap maps it into 0..Length-1
    /// first, so callers can index cyclically.
    /// </summary>
    public static T Item<T>(this T[] array, int cyclicalIndex)
    {
      if (array.Length == 0)
        throw new ArgumentException("array must contain at least one element.");

      int index_Cyclical = Maths.Wrap(cyclicalIndex, 0, array.Length);
      return array[index_Cyclical];
    }

    /// <summary>
    /// Writing counterpart of the cyclic reader, wrapping the index the same way.
    /// </summary>
    public static void Item<T>(this T[] array, int cyclicalIndex, T item)
    {
      if (array.Length == 0)
        throw new ArgumentException("array must contain at least one element.");

      int index_Cyclical = Maths.Wrap(cyclicalIndex, 0, array.Length);
      array[index_Cyclical] = item;
    }

    /// <summary>
    /// Exchanges two entries in place with tuple assignment; both indices must be valid.
    /// </summary>
    public static void Swap<T>(this T[] array, int index0, int index1)
    {
      (array[index0], array[index1]) = (array[index1], array[index0]);
    }

    /// <summary>
    /// Picks a uniformly random element. Random.Next's upper bound is exclusive, so index l is
    /// never produced; a single-element array returns without drawing a number.
    /// </summary>
    public static T Random<T>(this T[] array, Random random)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (random == null)
        throw new ArgumentNullException("random");

      int l = array.Length;
      if (l == 0)
        throw new ArgumentException("Array is empty.");

      if (l == 1)
        return array[0];

      return array[random.Next(0, l)];
    }

    /// <summary>
    /// Returns a new array with item at index and the later elements moved up one; an index equal
    /// to the length appends. The input is not modified.
    /// </summary>
    public static T[] Insert<T>(this T[] array, int index, T item)
    {
      int l = array.Length;

      if (index < 0)
        throw new IndexOutOfRangeException("index must be larger than or equal to zero");

      if (index > l)
        throw new IndexOutOfRangeException("index must be smaller than or equal to the length of the array.");

      Array.Resize(ref array, l + 1);
      // When index equals the old length there is nothing to shift.
      if (index < l)
        Array.Copy(array, index, array, index + 1, l - index);

      array[index] = item;
      return array;
    }

    /// <summary>
    /// Inserts a block of items at index with one resize and copy, e.g. [a,b,c] with index 1 and
    /// [x,y] gives [a,x,y,b,c]. Null or empty items return the input instance itself rather than a
    /// copy.
    /// </summary>
    public static T[] Insert<T>(this T[] array, int index, params T[] items)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (index < 0)
        throw new IndexOutOfRangeException("index must be larger than or equal to zero");

      if (index > array.Length)
        throw new IndexOutOfRangeException("index must be smaller than or equal to the length of the array.");

      if (items == null || items.Length == 0)
        return array;

      int l = array.Length;
      Array.Resize(ref array, l + items.Length);

      if (index < l)
        Array.Copy(array, index, array, index + items.Length, l - index);

      Array.Copy(items, 0, array, index, items.Length);
      return array;
    }

    /// <summary>
    /// Adds one item at the end through Insert; a null or empty array gives a new one-element
    /// array.
    /// </summary>
    public static T[] Append<T>(this T[] array, T item)
    {
      if (array == null || array.Length == 0)
        return new T[] { item };
      else
        return Insert(array, array.Length, item);
    }

    /// <summary>
    /// Concatenates two arrays. When either side is null or empty the other side is returned as it
    /// is, without copying, so the result can be one of the inputs or null.
    /// </summary>
    public static T[] Append<T>(this T[] array, params T[] items)
    {
      if (array.IsNullOrEmpty())
        return items;
      else if (items.IsNullOrEmpty())
        return array;
      else
        return Insert(array, array.Length, items);
    }

    /// <summary>
    /// Removes one element through RemoveRange, so index must lie inside the array.
    /// </summary>
    public static T[] RemoveAt<T>(this T[] array, int index)
    {
      return RemoveRange(array, index, 1);
    }

    /// <summary>
    /// Returns a new array without the length elements starting at index. Example: [a,b,c,d,e] with
    /// index 1 and length 2 copies the prefix [a] and the tail from index 3, giving [a,d,e].
    /// </summary>
    public static T[] RemoveRange<T>(this T[] array, int index, int length)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      int index0 = index;
      int index1 = index + length;

      int l = array.Length;

      if (index0 < 0)
        throw new IndexOutOfRangeException("Index must be equal to or larger than zero.");

      // index1 is index + length, so it lies below index0 exactly when length is negative.
      if (index1 < index0)
        throw new ArgumentException("Length may not be negative.");

      if (l < index1)
        throw new IndexOutOfRangeException("Index+Length may not exceed the length of the array.");

      if (index0 == 0 && index1 == l)
        return new T[0];

      // A zero-length removal still returns a copy, so the result is never the input itself.
      if (index0 == index1)
        return array.Duplicate();

      var result = new T[index0 + (l - index1)];
      if (index0 > 0)
        Array.Copy(array, 0, result, 0, index0);
      if (index1 < l)
        Array.Copy(array, index1, result, index0, l - index1);

      return result;
    }

    /// <summary>
    /// Removes repeats under the default equality, keeping the first occurrence of each value in
    /// the original order.
    /// </summary>
    public static T[] RemoveDuplicates<T>(this T[] array)
    {
      var comparer = EqualityComparer<T>.Default;
      return RemoveDuplicates(array, comparer);
    }

    /// <summary>
    /// Wraps the delegate in RemoveDuplicatedEqualityComparer, which hashes with each element's own
    /// GetHashCode. HashSet only calls the delegate for elements with equal hashes, so values it
    /// calls equal but that hash differently are both kept.
    /// </summary>
    public static T[] RemoveDuplicates<T>(this T[] array, Func<T, T, bool> comparer)
    {
      return RemoveDuplicates(array, new RemoveDuplicatedEqualityComparer<T>(comparer));
    }

    /// <summary>
    /// Arrays of length 0 or 1 come back as copies. Otherwise a HashSet records the values seen so
    /// far.
    /// </summary>
    public static T[] RemoveDuplicates<T>(this T[] array, IEqualityComparer<T> comparer)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (comparer == null)
        throw new ArgumentNullException("comparer");

      if (array.Length <= 1)
        return array.Duplicate();

      var set = new HashSet<T>(comparer);

      var result = new T[array.Length];
      int c = 0;
      for (int i = 0; i < array.Length; i++)
      {
        // HashSet.Add returns false for a value already seen, so only first occurrences reach the
        // result.
        if (set.Add(array[i]))
          result[c++] = array[i];
      }

      Array.Resize(ref result, c);
      
      return result;
    }

    /// <summary>
    /// Returns a new array without the entries equal to item under object.Equals, which treats two
    /// nulls as equal and boxes value types.
    /// </summary>
    public static T[] RemoveAll<T>(this T[] array, T item)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Length == 0)
        return new T[0];

      var result = new T[array.Length];
      int c = 0;
      for (int i = 0; i < array.Length; i++)
      {
        if (!Equals(array[i], item))
          result[c++] = array[i];
      }

      Array.Resize(ref result, c);
      return result;
    }

    /// <summary>
    /// Returns a new array without the entries for which predicate is true, keeping the order of
    /// the rest.
    /// </summary>
    public static T[] RemoveAll<T>(this T[] array, Predicate<T> predicate)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (predicate == null)
        throw new ArgumentNullException("predicate");

      if (array.Length == 0)
        return new T[0];

      var result = new T[array.Length];
      int c = 0;
      for (int i = 0; i < array.Length; i++)
      {
        if (!predicate(array[i]))
          result[c++] = array[i];
      }

      Array.Resize(ref result, c);
      return result;
    }

    /// <summary>
    /// Inserts item at index in place and keeps the length: later elements shift right and the last
    /// one falls off, so [a,b,c,d] with index 1 becomes [a,x,b,c].
    /// </summary>
    public static void Inject<T>(this T[] array, int index, T item)
    {
      int l = array.Length;

      if (index < 0)
        throw new IndexOutOfRangeException("index must be equal to or larger than zero.");

      if (index >= l)
        throw new IndexOutOfRangeException("index must be smaller than the length of the array.");

      if (index < l - 1)
        Array.Copy(array, index, array, index + 1, l - index - 1);
      array[index] = item;
    }

    /// <summary>
    /// Removes the element at index in place and keeps the length: later elements shift left and
    /// the last slot keeps its old value, so [a,b,c,d] with index 1 becomes [a,c,d,d]. Withdrawing
    /// the last index changes nothing.
    /// </summary>
    public static void Withdraw<T>(this T[] array, int index)
    {
      int l = array.Length;

      if (index < 0)
        throw new IndexOutOfRangeException("index must be equal to or larger than zero.");

      if (index >= l)
        throw new IndexOutOfRangeException("index must be smaller than the length of the array.");

      if (index < l - 1)
        Array.Copy(array, index + 1, array, index, l - index - 1);
    }

    /// <summary>
    /// Overwrites every slot with value in place.
    /// </summary>
    public static void SetAll<T>(this T[] array, T value)
    {
      for (int i = 0, l = array.Length; i < l; i++)
        array[i] = value;
    }

    /// <summary>
    /// Writes value into slots index..index+length-1. A range past the end throws from the indexer
    /// part-way, after the earlier slots were written.
    /// </summary>
    public static void SetAll<T>(this T[] array, T value, int index, int length)
    {
      for (int i = 0; i < length; i++)
        array[index + i] = value;
    }

    /// <summary>
    /// Copies the first n items of source to the start of target; an n below 1 copies nothing.
    /// </summary>
    public static void CopyFirstItems<T>(this T[] source, T[] target, int n)
    {
      if (n < 1)
        return;

      Array.Copy(source, target, n);
    }

    /// <summary>
    /// Copies the last n items of source into the last n slots of target, aligning the two ends;
    /// ExpandArray uses it to place the tail of its input.
    /// </summary>
    public static void CopyLastItems<T>(this T[] source, T[] target, int n)
    {
      if (n < 1)
        return;

      Array.Copy(source, source.Length - n, target, target.Length - n, n);
    }

    /// <summary>
    /// Sets both ends; in a single-element array the slot ends up holding last.
    /// </summary>
    public static void SetFirstAndLast<T>(this T[] array, T first, T last)
    {
      array[0] = first;
      array[array.Length - 1] = last;
    }

    /// <summary>
    /// Fills array in place by repeating the concatenation of elements: elements [A,B,C] and an
    /// array of length 7 give A,B,C,A,B,C,A. The element arrays must hold at least one item in
    /// total; an empty target returns only after those checks. ExpandArray uses this for its Wrap,
    /// Flip and ZigZag modes.
    /// </summary>
    public static void Stack<T>(this T[] array, params T[][] elements)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (elements == null || elements.Length == 0)
        throw new ArgumentNullException("elements");

      // max is first the total length of the concatenated pattern and later the size of each chunk
      // copied into the target.
      int max = 0;
      for (int i = 0; i < elements.Length; i++)
        max += elements[i].Length;

      if (max == 0)
        throw new ArgumentException("Stacking element arrays need to contain at least one item in total.");

      if (array.Length == 0)
        return;

      var stack = new T[max];

      int o = 0;
      for (int i = 0; i < elements.Length; i++)
      {
        Array.Copy(elements[i], 0, stack, o, elements[i].Length);
        o += elements[i].Length;
      }

      o = 0;
      int remaining = array.Length;
      // Each pass copies one full pattern at offset o; the last pass is cut to the remaining slots
      // and ends the loop.
      while (true)
      {
        if (max > remaining)
          max = remaining;
        Array.Copy(stack, 0, array, o, max);
        if (max == remaining)
          break;
        o += max;
        remaining -= max;
      }
    }

    /// <summary>
    /// Slice from start to end-1, same as js Array.prototype.slice
    /// </summary>
    /// <param name="array"></param>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    public static T[] Slice<T>(this T[] array, int start, int end)
    {
      int length = array.Length;

      // A start equal to the length returns an empty array before the other checks, so end is not
      // validated then. Example: [a,b,c,d] sliced from 1 to 3 gives [b,c].
      if (start == length)
        return new T[0];

      if (start < 0)
        throw new IndexOutOfRangeException("start index must be equal to or larger than zero.");

      if (start > length)
        throw new IndexOutOfRangeException("start index must be less than the length of the array.");

      if (end < start)
        throw new IndexOutOfRangeException("end index must be equal to or larger than the start index.");

      if (end > length)
        throw new IndexOutOfRangeException("end index must be less than or equal to the length of the array.");

      if (start == end)
        return new T[0];

      int altLength = end - start;
      var result = new T[altLength];
      Array.Copy(array, start, result, 0, altLength);

      return result;
    }

    /// <summary>
    /// Get up to (but not including) the trimming value.
    /// </summary>
    /// <returns></returns>
    public static T[] Trim<T>(this T[] array, T trimmingValue)
    {
      // Array.IndexOf uses default equality. When the value is absent the whole array is copied;
      // otherwise only the items before its first occurrence are kept.
      int index = Array.IndexOf(array, trimmingValue);
      if (index < 0)
        return array.Duplicate();

      var result = new T[index];
      Array.Copy(array, result, index);
      return result;
    }

    /// <summary>
    /// Returns the elements whose filter flag is true, in order. Unlike Keep the filter does not
    /// repeat: it may be shorter than the array, and only that many leading elements are
    /// considered, so [false,true] on [a,b,c] gives [b]. A null or empty filter gives an empty
    /// array, and a filter longer than the array throws.
    /// </summary>
    public static T[] Copy<T>(this T[] array, bool[] filter)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (filter == null || filter.Length == 0)
        return new T[0];

      if (filter.Length > array.Length)
        throw new ArgumentException("Filter may not be longer than array.");

      int filterCount = 0;
      for (int i = 0; i < filter.Length; i++)
      {
        if (filter[i])
          filterCount++;
      }

      if (filterCount == 0)
        return new T[0];

      return array.Copy(filter, filterCount);
    }

    /// <summary>
    /// Trusts filterCount to equal the number of true flags: a smaller count throws an index error
    /// while writing, and a larger one leaves default slots at the end.
    /// </summary>
    internal static T[] Copy<T>(this T[] array, bool[] filter, int filterCount)
    {
      if (filter == null || filter.Length == 0)
        return new T[0];

      var result = new T[filterCount];
      int j = -1;
      for (int i = 0; i < filter.Length; i++)
      {
        if (filter[i])
        {
          j++;
          result[j] = array[i];
        }
      }

      return result;
    }

    /// <summary>
    /// Shallow copy through Array.Clone: a new array whose slots refer to the same objects.
    /// </summary>
    public static T[] Duplicate<T>(this T[] array)
    {
      return (T[])array.Clone();
    }

    /// <summary>
    /// Clones each row so rows can be changed independently; the elements themselves are shared.
    /// </summary>
    public static T[][] Duplicate<T>(this T[][] array)
    {
      var result = new T[array.Length][];
      for (int i = 0; i < array.Length; i++)
        result[i] = array[i].Duplicate();

      return result;
    }

    /// <summary>
    /// Rebuilds the two outer levels and clones the innermost arrays, so no array at any level is
    /// shared with the input.
    /// </summary>
    public static T[][][] Duplicate<T>(this T[][][] array)
    {
      var result = new T[array.Length][][];
      for (int i = 0; i < array.Length; i++)
      {
        result[i] = new T[array[i].Length][];
        for (int j = 0; j < array[i].Length; j++)
          result[i][j] = array[i][j].Duplicate();
      }

      return result;
    }

    /// <summary>
    /// Returns a reversed copy and leaves the input untouched; null returns null.
    /// </summary>
    public static T[] Reverse<T>(this T[] array)
    {
      if (array == null)
        return null;
      array = array.Duplicate();
      Array.Reverse(array);
      return array;
    }

    /// <summary>
    /// Searches from firstIndex to the end of the array.
    /// </summary>
    public static bool FindRange<T>(this T[] array, Predicate<T> predicate, int firstIndex, out int index0, out int index1)
    {
      return array.FindRange(predicate, firstIndex, array.Length-1, out index0, out index1);
    }

    /// <summary>
    /// Finds the first run of consecutive elements matching predicate inside firstIndex..lastIndex;
    /// index0 is the run's first index and index1 its last, inclusive. Example: predicate x &gt; 0
    /// on [0,3,5,0,2] from 0 gives index0 = 1 and index1 = 2. When the scan reaches the end of the
    /// array without a match, both outs are -1 and the result is false.
    /// </summary>
    public static bool FindRange<T>(this T[] array, Predicate<T> predicate, int firstIndex, int lastIndex, out int index0, out int index1)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (predicate == null)
        throw new ArgumentNullException("predicate");

      if (lastIndex < firstIndex)
        throw new ArgumentException("lastIndex must be equal to or larger than firstIndex");

      // Clamping comes after the order check, so a lastIndex past the end is accepted and treated
      // as the last index.
      lastIndex = Math.Min(lastIndex, array.Length - 1);

      index1 = 0;
      for (index0 = firstIndex; index0 <= lastIndex; index0++)
      {
        if (predicate(array[index0]))
        {
          // The inner loop stops at the first non-matching element or one past lastIndex; stepping
          // back one makes index1 the last match.
          index1 = index0 + 1;
          for (; index1 <= lastIndex; index1++)
          {
            if (!predicate(array[index1]))
              break;
          }
          index1--;
          return true;
        }
      }

      if (index0 < array.Length)
      {
        index1 = index1.Clip(index0, lastIndex);
        return true;
      }

      index0 = -1;
      index1 = -1;
      return false;
    }

    /// <summary>
    /// Default overload; equality is a.Equals(b).
    /// </summary>
    public static void CreatePluralityMap<T>(this IEnumerable<T> collection, out T[] map, out int[] valence)
    {
      bool eq(T a, T b) { return a.Equals(b); }
      CreatePluralityMap(collection, eq, out map, out valence);
    }

    /// <summary>
    /// Counts how often each distinct value occurs: map receives the distinct values and valence
    /// their counts at matching indices, e.g. [a,b,a] gives map [a,b] and valence [2,1]. The order
    /// follows the Dictionary's enumeration. A null collection gives two empty arrays; a null
    /// element throws, because Dictionary rejects null keys.
    /// </summary>
    public static void CreatePluralityMap<T>(this IEnumerable<T> collection, Func<T, T, bool> equality, out T[] map, out int[] valence)
    {
      if (equality == null)
        throw new ArgumentNullException("equality");

      if (collection == null)
      {
        map = new T[0];
        valence = new int[0];
        return;
      }

      // ComparerWrapper hashes with each value's own GetHashCode, so the equality delegate must
      // agree with it; values it calls equal but that hash differently are counted separately.
      var d = new Dictionary<T, int>(new ComparerWrapper<T>(equality));
      foreach (T t in collection)
      {
        if (d.ContainsKey(t))
          d[t]++;
        else
          d[t] = 1;
      }

      map = new T[d.Count];
      valence = new int[d.Count];
      int x = 0;

      foreach (var pair in d)
      {
        map[x] = pair.Key;
        valence[x] = pair.Value;
        x++;
      }
    }

    /// <summary>
    /// Scales the values so they sum to 1.
    /// </summary>
    public static bool Normalise(this float[] array)
    {
      return array.Normalise(1f);
    }

    /// <summary>
    /// Scales the array in place so its elements sum to target, e.g. [1,3] with target 1 becomes
    /// [0.25,0.75]. A single element is simply set to target. A zero sum returns false and leaves
    /// the array untouched. A negative sum is allowed and flips the sign of every element for a
    /// positive target.
    /// </summary>
    public static bool Normalise(this float[] array, float target)
    {
      if (array == null || array.Length == 0)
        throw new ArgumentNullException("array");

      if (array.Length == 1)
      {
        array[0] = target;
        return true;
      }

      float sum = 0.0f;
      for (int i = 0; i < array.Length; i++)
        sum += array[i];

      // A float cannot hold a nonzero magnitude below 1e-64, so for float sums this test holds
      // only at zero.
      if (Math.Abs(sum) < 1e-64)
        return false;

      // Sum already equal to the target within the tolerance: nothing to scale.
      if (Math.Abs(target - sum) < 1e-64)
        return true;

      if (target.Equals(0f))
      {
        for (int i = array.Length - 1; i >= 0; i--)
          array[i] = 0f;
        return true;
      }

      float multiplier = target / sum;
      for (int i = array.Length - 1; i >= 0; i--)
        array[i] *= multiplier;

      return true;
    }
    
    /// <summary>
    /// Scales the values so they sum to 1.
    /// </summary>
    public static bool Normalise(this double[] array)
    {
      return array.Normalise(1.0);
    }

    /// <summary>
    /// Double version of the flat float Normalise. Here the 1e-128 threshold is representable, so
    /// sums extremely close to zero also return false.
    /// </summary>
    public static bool Normalise(this double[] array, double target)
    {
      if (array == null || array.Length == 0)
        throw new ArgumentNullException("array");

      if (array.Length == 1)
      {
        array[0] = target;
        return true;
      }

      double sum = 0.0;
      for (int i = 0; i < array.Length; i++)
        sum += array[i];

      if (Math.Abs(sum) < 1e-128)
        return false;

      if (Math.Abs(target - sum) < 1e-128)
        return true;

      if (target.Equals(0.0))
      {
        for (int i = array.Length - 1; i >= 0; i--)
          array[i] = 0.0;
        return true;
      }

      double multiplier = target / sum;
      for (int i = array.Length - 1; i >= 0; i--)
        array[i] *= multiplier;

      return true;
    }

    /// <summary>
    /// Scales all rows together so their total is 1.
    /// </summary>
    public static bool Normalise(this float[][] array)
    {
      return array.Normalise(1f);
    }

    /// <summary>
    /// Scales every element of every row by one factor so that the total over the whole jagged
    /// array equals target. Unlike the flat overload there is no single-element shortcut. An array
    /// whose rows hold no elements at all throws.
    /// </summary>
    public static bool Normalise(this float[][] array, float target)
    {
      if (array == null || array.Length == 0)
        throw new ArgumentNullException("array");

      float sum = 0.0f;
      int count = 0;
      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
        {
          count++;
          sum += array[i][j];
        }
      }

      if (count == 0)
        throw new ArgumentException("Arrays must contain at least one item amongst themselves.");

      if (Math.Abs(sum) < 1e-64)
        return false;

      if (Math.Abs(target - sum) < 1e-64)
        return true;

      if (target.Equals(0f))
      {
        for (int i = 0; i < array.Length; i++)
        {
          for (int j = 0; j < array[i].Length; j++)
            array[i][j] = 0f;
        }
        return true;
      }

      float multiplier = target / sum;
      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
          array[i][j] *= multiplier;
      }

      return true;
    }

    /// <summary>
    /// Scales all rows together so their total is 1.
    /// </summary>
    public static bool Normalise(this double[][] array)
    {
      return array.Normalise(1.0);
    }

    /// <summary>
    /// Double version of the jagged float overload, using the 1e-128 threshold.
    /// </summary>
    public static bool Normalise(this double[][] array, double target)
    {
      if (array == null || array.Length == 0)
        throw new ArgumentNullException("array");

      double sum = 0.0;
      int count = 0;
      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
        {
          count++;
          sum += array[i][j];
        }
      }

      if (count == 0)
        throw new ArgumentException("Arrays must contain at least one item amongst themselves.");

      if (Math.Abs(sum) < 1e-128)
        return false;

      if (Math.Abs(target - sum) < 1e-128)
        return true;

      if (target.Equals(0.0))
      {
        for (int i = 0; i < array.Length; i++)
        {
          for (int j = 0; j < array[i].Length; j++)
            array[i][j] = 0.0;
        }
        return true;
      }

      double multiplier = target / sum;
      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
          array[i][j] *= multiplier;
      }

      return true;
    }

    /// <summary>
    /// Searches the whole array from index 0.
    /// </summary>
    public static int FindLocalMaximum(this double[] array)
    {
      return array.FindLocalMaximum(0, array.Length - 1);
    }

    /// <summary>
    /// Searches from index0 towards the last index.
    /// </summary>
    public static int FindLocalMaximum(this double[] array, int index0)
    {
      return array.FindLocalMaximum(index0, array.Length - 1);
    }

    /// <summary>
    /// Walks from index0 towards index1, backwards when index1 is smaller, and returns the first
    /// index whose value is strictly greater than both neighbours, or -1. Neighbours are clamped to
    /// the array, so the first and last elements are compared with themselves and never qualify.
    /// index1 itself is not tested unless it equals index0. Example: [1,3,2] returns 1.
    /// </summary>
    public static int FindLocalMaximum(this double[] array, int index0, int index1)
    {
      int sign = 1;
      if (index1 < index0)
        sign = -1;

      int i = index0;

      do
      {
        int i0 = i - 1;
        int i1 = i + 1;

        if (i0 < 0)
          i0 = 0;
        if (i1 >= array.Length)
          i1 = array.Length - 1;

        bool isMaximum = (array[i] > array[i0] && array[i] > array[i1]);
        if (isMaximum)
          return i;

        i += sign;
        // Forward walks stop on reaching index1; backward walks continue while i is still above
        // index1.
        if (sign > 0 && i >= index1)
          break;

      } while (sign >= 0 || i > index1);


      return -1;
    }

    /// <summary>
    /// Searches the whole array from index 0.
    /// </summary>
    public static int FindLocalMinimum(this double[] array)
    {
      return array.FindLocalMinimum(0, array.Length - 1);
    }

    public static int FindLocalMinimum(this double[] array, int index0)
    {
      return array.FindLocalMinimum(index0, array.Length - 1);
    }

    /// <summary>
    /// Same walk as FindLocalMaximum, but looks for a value strictly smaller than both neighbours,
    /// e.g. [3,1,2] returns 1.
    /// </summary>
    public static int FindLocalMinimum(this double[] array, int index0, int index1)
    {
      int sign = 1;
      if (index1 < index0)
        sign = -1;

      int i = index0;

      do
      {
        int i0 = i - 1;
        int i1 = i + 1;

        if (i0 < 0)
          i0 = 0;
        if (i1 >= array.Length)
          i1 = array.Length - 1;

        bool isMaximum = (array[i] < array[i0] && array[i] < array[i1]);
        if (isMaximum)
          return i;

        i += sign;
        if (sign > 0 && i >= index1)
          break;

      } while (sign >= 0 || i > index1);

      return -1;
    }
    
    public static int FindLocalMaximum(this int[] array)
    {
      return array.FindLocalMaximum(0, array.Length - 1);
    }

    public static int FindLocalMaximum(this int[] array, int index0)
    {
      return array.FindLocalMaximum(index0, array.Length - 1);
    }

    /// <summary>
    /// int version of the local-maximum walk, with the same clamped neighbours and range rules.
    /// </summary>
    public static int FindLocalMaximum(this int[] array, int index0, int index1)
    {
      int sign = 1;
      if (index1 < index0)
        sign = -1;

      int i = index0;

      do
      {
        int i0 = i - 1;
        int i1 = i + 1;

        if (i0 < 0)
          i0 = 0;
        if (i1 >= array.Length)
          i1 = array.Length - 1;

        bool isMaximum = (array[i] > array[i0] && array[i] > array[i1]);
        if (isMaximum)
          return i;

        i += sign;
        if (sign > 0 && i >= index1)
          break;

      } while (sign >= 0 || i > index1);

      return -1;
    }

    public static int FindLocalMinimum(this int[] array)
    {
      return array.FindLocalMinimum(0, array.Length - 1);
    }

    public static int FindLocalMinimum(this int[] array, int index0)
    {
      return array.FindLocalMinimum(index0, array.Length - 1);
    }

    /// <summary>
    /// int version of the local-minimum walk.
    /// </summary>
    public static int FindLocalMinimum(this int[] array, int index0, int index1)
    {
      int sign = 1;
      if (index1 < index0)
        sign = -1;

      int i = index0;

      do
      {
        int i0 = i - 1;
        int i1 = i + 1;

        if (i0 < 0)
          i0 = 0;
        if (i1 >= array.Length)
          i1 = array.Length - 1;

        bool isMaximum = (array[i] < array[i0] && array[i] < array[i1]);
        if (isMaximum)
          return i;

        i += sign;
        if (sign > 0 && i >= index1)
          break;

      } while (sign >= 0 || i > index1);

      return -1;
    }

    /// <summary>
    /// Returns the index of the first interval that includes value under
    /// Interval.IncludesParameter, or -1 for a null or empty array or no match.
    /// </summary>
    public static int FindInclusion(this Interval[] array, double value)
    {
      if(!array.IsNullOrEmpty())
      {
        for(int i = 0; i<array.Length; i++)
        {
          if (array[i].IncludesParameter(value))
            return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Returns the intervals sorted by start, with decreasing ones flipped and overlapping or
    /// touching ones merged, e.g. [0,2],[5,6],[1,3] becomes [0,3],[5,6]. The input is copied before
    /// its first modification. With fewer than two intervals, or when no step changes anything, the
    /// input instance itself is returned.
    /// </summary>
    public static Interval[] SortAndMerge(this Interval[] array)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (array.Length < 2)
        return array;

      bool duplicated = false;
      for (int i = 0; i < array.Length; i++)
      {
        if (array[i].IsDecreasing)
        {
          if (!duplicated)
          {
            array = array.Duplicate();
            duplicated = true;
          }

          // Decreasing intervals are rebuilt from Min and Max, so every interval runs upward
          // before sorting and merging compare T0 and T1.
          array[i] = new Interval(array[i].Min, array[i].Max);
        }
      }

      bool needsSorting = false;
      // Cheap sortedness check, so an already ordered array skips both the copy and the sort.
      for (int i = 0; i < array.Length - 1; i++)
      {
        if (array[i].T0 > array[i + 1].T0)
        {
          needsSorting = true;
          break;
        }
      }
      if (needsSorting)
      {
        if (!duplicated)
        {
          array = array.Duplicate();
          duplicated = true;
        }

        // Ye old ABV sort.
        var keys = new double[array.Length];
        for (int i = 0; i < array.Length; i++)
          keys[i] = array[i].T0;

        // Array.Sort with a keys array sorts the start values and applies the same moves to the
        // intervals.
        Array.Sort(keys, array);
      }

      bool resizeNeeded = false;
      // Intervals that touch, where T1 equals the next T0, count as overlapping and are merged
      // too.
      for (int i = 0; i < array.Length - 1; i++)
      {
        if (array[i].T1 >= array[i + 1].T0)
        {
          resizeNeeded = true;
          break;
        }
      }

      if (resizeNeeded)
      {
        if (!duplicated)
          array = array.Duplicate();

        // target is the write index, current the interval being grown and next the candidate to
        // absorb. target never exceeds current, so no write lands on an interval that is still to
        // be read.
        int target = 0;
        int current = 0;
        int next = 1;
        while (true)
        {
          if (current >= array.Length - 1)
          {
            array[target] = array[current];
            break;
          }

          var a = array[current];
          var b = array[next];
          // On a gap the finished interval is stored and the walk moves on. Otherwise next is
          // absorbed by extending current to the larger T1, and the merged interval is also stored
          // at target so it survives if the loop ends here.
          if (a.T1 < b.T0)
          {
            array[target] = array[current];
            target++;
            current = next;
            next = current + 1;
          }
          else
          {
            array[current] = new Interval(a.T0, Math.Max(a.T1, b.T1));
            array[target] = array[current];
            next++;
            if (next >= array.Length)
              break;
          }
        }

        // Trace for [0,2],[1,3],[5,6]: [1,3] merges into [0,3] at slot 0, [5,6] leaves a gap and
        // is written to slot 1, and target + 1 = 2 intervals are kept.
        Array.Resize(ref array, target + 1);
      }

      return array;
    }

    /// <summary>
    /// Sets to replacement every value of an ascending array that lies inside any of the domains,
    /// which go through SortAndMerge first. With strict, values equal to a domain's ends are left
    /// alone. Example: [0,1,2,3,4] with domain [1,3] replaces indices 1..3, or only index 2 when
    /// strict.
    /// </summary>
    public static void ReplaceWithinIntervals(this double[] array, Interval[] domains, double replacement, bool strict)
    {
      domains = domains.SortAndMerge();

      int[] i0s = new int[domains.Length];
      int[] i1s = new int[domains.Length];
      int i0Count = -1;
      foreach (Interval domain in domains)
      {
        i0Count++;

        // Array.BinarySearch needs the array sorted ascending. A negative result is the bitwise
        // complement of the insertion point, and among repeated values any matching index may be
        // returned.
        int testI0 = Array.BinarySearch(array, domain.T0);
        int testI1 = Array.BinarySearch(array, domain.T1);

        int i0;
        int i1;

        // i0 is the first index to replace and i1 one past the last; strict moves an exact hit on
        // either end inward.
        if (testI0 < 0)
          i0 = ~testI0;
        else if (strict)
          i0 = testI0 + 1;
        else
          i0 = testI0;

        if (testI1 < 0)
          i1 = ~testI1;
        else if (!strict)
          i1 = testI1 + 1;
        else
          i1 = testI1;

        // One domain covering the whole array replaces everything and returns at once.
        if (i0 == 0 && i1 >= array.Length)
        {
          for (int j = 0; j < array.Length; j++)
            array[j] = replacement;

          return;
        }

        // Empty ranges are stored as 0..0, so the replacement loop skips them.
        if (i0 >= i1 || i0 >= array.Length || i1 <= 0)
        {
          i0s[i0Count] = 0;
          i1s[i0Count] = 0;
        }
        else
        {
          i0s[i0Count] = i0;
          i1s[i0Count] = i1;
        }
      }

      // Replacement waits until every range is found, because BinarySearch needs the values still
      // sorted while later domains are searched.
      for (int i = 0; i < i0s.Length; i++)
      {
        for (int j = i0s[i]; j < i1s[i]; j++)
          array[j] = replacement;
      }

      return;
    }

    /// <summary>
    /// Counts the entries that are non-null and hold at least one item.
    /// </summary>
    public static int MetaDataCount(this Data.Meta.MetaData[] array)
    {
      int result = 0;

      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] != null && array[i].Count > 0)
          result++;
      }

      return result;
    }

    /// <summary>
    /// Packs one 4-byte hash per object in sequence order, using GetHashCode for non-null entries
    /// and the index's own hash for nulls; an int hashes to its own value, so a null at index 3
    /// contributes 3. BitConverter writes in the machine's byte order.
    /// </summary>
    public static byte[] ToHashByteArray(this IEnumerable<object> objects)
    {
      if (objects == null)
        throw new ArgumentNullException("objects");

      if (!(objects is object[] array))
        array = objects.ToArray();

      var bytes = new byte[array.Length * 4];
      for (int i = 0; i < array.Length; i++)
      {
        int hash = i.GetHashCode();
        if (array[i] != null)
          hash = array[i].GetHashCode();

        Array.Copy(BitConverter.GetBytes(hash), 0, bytes, i * 4, 4);
      }

      return bytes;
    }

    /// <summary>
    /// Lazily yields each flag negated.
    /// </summary>
    public static IEnumerable<bool> Invert(IEnumerable<bool> enumeration)
    {
      foreach (bool b in enumeration)
        yield return !b;
    }

    /// <summary>
    /// Lazily yields process applied to each element.
    /// </summary>
    public static IEnumerable<T> Process<T>(IEnumerable<T> enumeration, Func<T, T> process)
    {
      foreach (var e in enumeration)
        yield return process(e);
    }

    /// <summary>
    /// Lazy projection of each item through converter.
    /// </summary>
    public static IEnumerable<TQ> Wrap<T, TQ>(this IEnumerable<T> collection, Func<T, TQ> converter)
    {
      foreach (T item in collection)
        yield return converter(item);
    }

    /// <summary>
    /// Shrinks using the array's full length as the old count.
    /// </summary>
    public static T[] ShrinkArray<T>(this T[] array, int newCount, ShrinkMethod method)
    {
      return array.ShrinkArray(array.Length, newCount, method);
    }

    /// <summary>
    /// Returns a new array of newCount elements taken from the first oldCount entries according to
    /// method. The Retain modes copy one contiguous block whose start comes from Map, RetainExtreme
    /// copies a head and a tail, and Interpolate samples evenly spaced indices through Map.
    /// newCount must not exceed oldCount, and zero gives an empty array.
    /// </summary>
    public static T[] ShrinkArray<T>(this T[] array, int oldCount, int newCount, ShrinkMethod method)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (oldCount > array.Length)
        throw new ArgumentException("oldCount must be equal to or smaller than array.Length");

      if (newCount < 0)
        throw new ArgumentException("newCount must be larger than or equal to zero.");
      else if (newCount == 0)
        return new T[0];
      else if (newCount > oldCount)
        throw new ArgumentException("newCount may not be larger than oldCount.");

      var result = new T[newCount];

      if (array.Length <= 1 && newCount < oldCount)
        return result;

      if (newCount == oldCount)
      {
        Array.Copy(array, 0, result, 0, newCount);
        return result;
      }

      switch (method)
      {
        case ShrinkMethod.RetainLeading:
        case ShrinkMethod.RetainTrailing:
        case ShrinkMethod.RetainInner:
          {
            int s = method.Map(oldCount, newCount, 0);
            Array.Copy(array, s, result, 0, newCount);
          }
          break;
        case ShrinkMethod.RetainExtreme:
          // Splits newCount between head and tail with the head taking the extra item: 5 gives 3
          // leading and 2 trailing, 4 gives 2 and 2.
          int i0 = newCount / 2;
          int i1 = newCount - i0;
          if (i0 < i1)
          {
            i0++;
            i1--;
          }
          Array.Copy(array, 0, result, 0, i0);
          Array.Copy(array, oldCount - i1, result, i0, i1);
          break;
        case ShrinkMethod.Interpolate:
          for (int i = 0; i < newCount; i++)
            result[i] = array[method.Map(oldCount, newCount, i)];
          break;
        default:
          throw new InvalidOperationException("Unrecoginized ShrinkMethod enumeration: " + method);
      }

      return result;
    }

    /// <summary>
    /// Returns the index in the unshrunk array that supplies position shrunkIndex of the shrunk
    /// one, or -1 when shrunkIndex is out of range. With 10 items shrunk to 4, RetainLeading maps
    /// to 0..3 and RetainTrailing to 6..9.
    /// </summary>
    public static int Map(this ShrinkMethod method, int unshrunkCount, int shrunkCount, int shrunkIndex)
    {
      if (shrunkIndex < 0 || shrunkIndex >= shrunkCount)
        return -1;

      if (unshrunkCount == shrunkCount)
        return shrunkIndex;

      switch (method)
      {
        case ShrinkMethod.RetainLeading:
          return shrunkIndex;
        case ShrinkMethod.RetainTrailing:
          return unshrunkCount - shrunkCount + shrunkIndex;
        case ShrinkMethod.RetainExtreme:
          // Same head and tail split as ShrinkArray's RetainExtreme; indices past the head map
          // into the tail.
          int i0 = shrunkCount / 2;
          int i1 = shrunkCount - i0;
          if (i0 < i1)
          {
            i0++;
            i1--;
          }
          if (shrunkIndex < i0)
            return shrunkIndex;
          return unshrunkCount - shrunkCount + shrunkIndex;
        case ShrinkMethod.RetainInner:
          // Drops (unshrunk − shrunk) / 2 items from the front, rounded down, and the rest from
          // the back: 10 shrunk to 3 drops 3 and 4 and maps to 3, 4 and 5.
          i0 = (unshrunkCount - shrunkCount) / 2;
          i1 = unshrunkCount - i0 - shrunkCount;
          if (i0 > i1)
          {
            i0--;
            i1++;
          }
          return i0 + shrunkIndex;
        case ShrinkMethod.Interpolate:
          // A single output maps to the first element and avoids dividing by zero below.
          if (shrunkCount == 1)
            return 0;
          // Spreads the picks evenly from 0 to unshrunkCount − 1, both ends included: 10 shrunk to
          // 4 gives 0, 3, 6, 9. Math.Round rounds halves to even, so with 4 shrunk to 3 index 1
          // maps from 1.5 to 2.
          double q = (double)shrunkIndex / (double)(shrunkCount - 1);
          return (int)Math.Round((unshrunkCount - 1) * q);
        default:
          throw new InvalidOperationException("Unrecoginized ShrinkMethod enumeration: " + method);
      }
    }

    /// <summary>
    /// Expands using the array's full length as the old count.
    /// </summary>
    public static T[] ExpandArray<T>(this T[] array, int newCount, ExpandMethod method)
    {
      return array.ExpandArray(array.Length, newCount, method);
    }

    /// <summary>
    /// Returns a new array of newCount elements built from the first oldCount entries according to
    /// method; newCount must be larger than oldCount. An empty array gives all default values, and
    /// a single-element array fills every slot with that element.
    /// </summary>
    public static T[] ExpandArray<T>(this T[] array, int oldCount, int newCount, ExpandMethod method)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (oldCount > array.Length)
        throw new ArgumentException("oldCount must be equal to or smaller than array.Length");

      if (newCount < 0)
        throw new ArgumentException("newCount must be larger than or equal to zero.");

      if (newCount <= oldCount)
        throw new ArgumentException("newCount may not be smaller than oldCount.");

      var result = new T[newCount];

      if (array.Length == 0)
        return result;

      if (array.Length == 1)
      {
        result.SetAll(array.First());
        return result;
      }

      if (newCount == oldCount)
      {
        Array.Copy(array, 0, result, 0, newCount);
        return result;
      }

      switch (method)
      {
        // Fills the added front slots with array[0] and puts the last oldCount items of array at
        // the end: ABC expanded to 5 gives AAABC.
        case ExpandMethod.RepeatLeading:
          for (int i = 0; i < newCount - oldCount; i++)
            result[i] = array[0];
          array.CopyLastItems(result, oldCount);
          break;
        case ExpandMethod.RepeatTrailing:
          // Copies the items and repeats the item at oldCount − 1: ABC expanded to 5 gives ABCCC.
          array.CopyFirstItems(result, oldCount);
          for (int i = oldCount; i < newCount; i++)
            result[i] = array[oldCount - 1];
          break;
        case ExpandMethod.RepeatExtremes:
          // The added slots are split with the front taking the extra one: ABC expanded to 6 adds
          // 3, two in front and one behind, giving AAABCC. The back padding uses the array's last
          // element.
          int i0 = (newCount - oldCount) / 2;
          int i1 = (newCount - oldCount) - i0;
          if (i0 < i1)
          {
            i0++;
            i1--;
          }
          Array.Copy(array, 0, result, i0, oldCount);
          for (int i = 0; i < i0; i++)
            result[i] = array[0];
          for (int i = newCount - i1; i < newCount; i++)
            result[i] = array[array.Length - 1];
          break;
        case ExpandMethod.RepeatInner:
          // Keeps the first i0 and last i1 items, with the front taking the extra one, and repeats
          // the item before the split in between: ABC expanded to 5 keeps AB and C and gives
          // ABBBC.
          i0 = oldCount / 2;
          i1 = oldCount - i0;
          if (i0 < i1)
          {
            i0++;
            i1--;
          }
          array.CopyFirstItems(result, i0);
          array.CopyLastItems(result, i1);
          for (int i = i0; i < newCount - i1; i++)
            result[i] = array[i0 - 1];
          break;
        case ExpandMethod.Interpolate:
          // Each output position takes the input index chosen by ExpandMethod.Map, spreading the
          // repeats evenly.
          for (int i = 0; i < newCount; i++)
            result[i] = array[method.Map(oldCount, newCount, i)];
          break;
        case ExpandMethod.Wrap:
          // ABC → ABCABC...
          result.Stack(array);
          break;
        case ExpandMethod.Flip:
          // ABC → ABCCBA...
          var flip = array.Duplicate();
          Array.Reverse(flip);
          result.Stack(array, flip);
          break;
        case ExpandMethod.ZigZag:
          // ABC → ABCBABC...
          var zigZag = new T[array.Length - 2];
          // The interior without its end items, reversed, forms the return leg, so the ends aren't
          // doubled at the turns; a two-item array gets an empty leg and plain repetition.
          Array.Copy(array, 1, zigZag, 0, zigZag.Length);
          Array.Reverse(zigZag);
          result.Stack(array, zigZag);
          break;
        default:
          throw new InvalidOperationException("Unrecoginized ExpandMethod enumeration: " + method);
      }

      return result;
    }

    /// <summary>
    /// Returns the input index that supplies position expandedIndex of the expanded array, or -1
    /// when it is out of range; each case matches ExpandArray's layout. With ABC expanded to 5,
    /// RepeatLeading maps 0,1,2,3,4 to 0,0,0,1,2.
    /// </summary>
    public static int Map(this ExpandMethod method, int unexpandedCount, int expandedCount, int expandedIndex)
    {
      if (expandedIndex < 0 || expandedIndex >= expandedCount)
        return -1;

      if (unexpandedCount == expandedCount)
        return expandedIndex;

      int added = expandedCount - unexpandedCount;

      switch (method)
      {
        case ExpandMethod.RepeatLeading:
          if (expandedIndex >= added)
            return expandedIndex - added;
          else
            return 0;
        case ExpandMethod.RepeatTrailing:
          if (expandedIndex < unexpandedCount)
            return expandedIndex;
          else
            return unexpandedCount - 1;
        case ExpandMethod.Interpolate:
          double q = (double)expandedIndex / (double)(expandedCount - 1);
          return (int)Math.Round((unexpandedCount - 1) * q);
        case ExpandMethod.RepeatInner:
          // Head length: 3 items give a head of 2 (AB) and a tail of 1 (C). For 5 outputs, indices
          // 0 and 1 stay, index 4 maps to 2, and indices 2 and 3 repeat index 1.
          int i0 = unexpandedCount / 2;
          int i1 = unexpandedCount - i0;
          if (i0 < i1)
            i0++;
          if (expandedIndex < i0)
            return expandedIndex;
          if (expandedIndex >= expandedCount - (unexpandedCount - i0))
            return expandedIndex - added;
          else
            return i0 - 1;

        case ExpandMethod.RepeatExtremes:
          // The front padding is computed as in ExpandArray: ABC expanded to 6 gives i0 = 2, so
          // indices shift down by 2 and clip to 0..2, giving 0,0,0,1,2,2.
          i0 = added / 2;
          i1 = (added - i0);
          if (i0 < i1)
          {
            i0++;
            i1--;
          }
          return (expandedIndex - i0).Clip(0, unexpandedCount - 1);
        case ExpandMethod.Wrap:
          // Plain modulo: ABC expanded to 7 gives 0,1,2,0,1,2,0.
          return expandedIndex % unexpandedCount;
        case ExpandMethod.Flip:
          // Period of twice the count: ABC repeats as A,B,C,C,B,A, so index 3 maps to 6 − 1 − 3 =
          // 2.
          int flipIndex = expandedIndex % (2 * unexpandedCount);
          if (flipIndex < unexpandedCount)
            return flipIndex;
          else
            return 2 * unexpandedCount - 1 - flipIndex;
        case ExpandMethod.ZigZag:
          // Period of twice (count − 1), with the end items not repeated: ABC repeats as A,B,C,B,
          // so index 3 maps to 4 − 3 = 1.
          flipIndex = expandedIndex % (2 * (unexpandedCount - 1));
          if (flipIndex < unexpandedCount)
            return flipIndex;
          else
            return 2 * (unexpandedCount - 1) - flipIndex;
        default:
          throw new InvalidOperationException("Unrecoginized ShrinkMethod enumeration: " + method);
      }
    }

    /// <summary>
    /// Renders a jagged array as a boxed block of text. Every cell is right-aligned to the widest
    /// cell anywhere, cells in a row are joined with ", ", rows are padded to the longest row, and
    /// box-drawing characters frame the block. Elements must be non-null, since ToString is called
    /// on each.
    /// </summary>
    public static string Format<T>(this T[][] array)
    {
      int max = 0;
      var items = new string[array.Length][];

      for (int i = 0; i < array.Length; i++)
      {
        items[i] = new string[array[i].Length];
        max = Math.Max(max, array[i].Length);
      }

      int w = 0;
      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
        {
          items[i][j] = array[i][j].ToString();
          w = Math.Max(w, items[i][j].Length);
        }
      }

      for (int i = 0; i < array.Length; i++)
      {
        for (int j = 0; j < array[i].Length; j++)
          items[i][j] = items[i][j].PadLeft(w);
      }

      int h = 0;
      var rows = new string[items.Length];
      for (int i = 0; i < items.Length; i++)
      {
        rows[i] = string.Join(", ", items[i]);
        h = Math.Max(h, rows[i].Length);
      }

      for (int i = 0; i < rows.Length; i++)
        rows[i] = rows[i].PadRight(h);

      var builder = new StringBuilder();
      builder.AppendLine("╭" + new string(' ', h) + "╮");
      for (int i = 0; i < array.Length; i++)
        builder.AppendLine(string.Format("│{0}│", rows[i]));
      builder.Append("╰" + new string(' ', h) + "╯");
      return builder.ToString();
    }

    /// <summary>
    /// Formats each element with string.Format(pattern, element) and joins them with separator. It
    /// stops after maximumElements elements, or as soon as the text reaches maximumCharacters,
    /// which is checked after each element. An ellipsis is added when the loop ended before the
    /// last index.
    /// </summary>
    public static string Format<T>(this T[] array, string pattern, string separator = ", ", int maximumCharacters = int.MaxValue, int maximumElements = int.MaxValue)
    {
      var b = new StringBuilder();

      int i = 0;
      for (; i < Math.Min(array.Length, maximumElements); i++)
      {
        b.Append(string.Format(pattern, array[i]));

        if (b.Length >= maximumCharacters)
          break;

        b.Append(separator);
      }

      if (i < array.Length - 1)
        b.Append("…");

      return b.ToString();
    }

    #region convert

    /// <summary>
    /// Reads the coordinates as interleaved x,y pairs, so [1,2,3,4] gives (1,2) and (3,4); the
    /// length must be even.
    /// </summary>
    public static Point2d[] ToPoint2dArray(this double[] coordinates)
    {
      if (coordinates == null)
        throw new ArgumentNullException("coordinates");

      if (coordinates.Length % 2 != 0)
        throw new ArgumentException("Coordinate array must be a multiple of 2.");

      var points = new Point2d[coordinates.Length / 2];
      for (int i = 0; i < points.Length; i++)
      {
        int j = i * 2;
        points[i] = new Point2d(coordinates[j], coordinates[j + 1]);
      }

      return points;
    }

    /// <summary>
    /// Reads interleaved x,y,z triples, one Point3d each; the length must be a multiple of three.
    /// </summary>
    public static Point3d[] ToPoint3dArray(this double[] coordinates)
    {
      if (coordinates == null)
        throw new ArgumentNullException("coordinates");

      if (coordinates.Length % 3 != 0)
        throw new ArgumentException("Coordinate array must be a multiple of 3.");

      var points = new Point3d[coordinates.Length / 3];
      for (int i = 0; i < points.Length; i++)
      {
        int j = i * 3;
        points[i] = new Point3d(coordinates[j], coordinates[j + 1], coordinates[j + 2]);
      }

      return points;
    }

    /// <summary>
    /// Same triple layout as ToPoint3dArray, producing vectors.
    /// </summary>
    public static Vector3d[] ToVector3dArray(this double[] coordinates)
    {
      if (coordinates == null)
        throw new ArgumentNullException("coordinates");

      if (coordinates.Length % 3 != 0)
        throw new ArgumentException("Coordinate array must be a multiple of 3.");

      var vectors = new Vector3d[coordinates.Length / 3];
      for (int i = 0; i < vectors.Length; i++)
      {
        int j = i * 3;
        vectors[i] = new Vector3d(coordinates[j], coordinates[j + 1], coordinates[j + 2]);
      }

      return vectors;
    }

    /// <summary>
    /// Same triple layout, producing Locus values through their three-coordinate constructor.
    /// </summary>
    public static Locus[] ToSpatialVectorArray(this double[] coordinates)
    {
      if (coordinates == null)
        throw new ArgumentNullException("coordinates");

      if (coordinates.Length % 3 != 0)
        throw new ArgumentException("Coordinate array must be a multiple of 3.");

      var vectors = new Locus[coordinates.Length / 3];
      for (int i = 0; i < vectors.Length; i++)
      {
        int j = i * 3;
        vectors[i] = new Locus(coordinates[j], coordinates[j + 1], coordinates[j + 2]);
      }

      return vectors;
    }

    /// <summary>
    /// Inverse of ToPoint2dArray: writes X and Y of each point into consecutive slots.
    /// </summary>
    public static double[] ToCoordinateArray(this Point2d[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");

      var coordinates = new double[points.Length * 2];
      for (int i = 0; i < points.Length; i++)
      {
        int j = i * 2;
        coordinates[j] = points[i].X;
        coordinates[j + 1] = points[i].Y;
      }

      return coordinates;
    }

    /// <summary>
    /// Inverse of ToPoint3dArray, three slots per point.
    /// </summary>
    public static double[] ToCoordinateArray(this Point3d[] points)
    {
      if (points == null)
        throw new ArgumentNullException("points");

      var coordinates = new double[points.Length * 3];
      for (int i = 0; i < points.Length; i++)
      {
        int j = i * 3;
        coordinates[j] = points[i].X;
        coordinates[j + 1] = points[i].Y;
        coordinates[j + 2] = points[i].Z;
      }

      return coordinates;
    }

    /// <summary>
    /// Inverse of ToVector3dArray, three slots per vector.
    /// </summary>
    public static double[] ToCoordinateArray(this Vector3d[] vectors)
    {
      if (vectors == null)
        throw new ArgumentNullException("vectors");

      var coordinates = new double[vectors.Length * 3];
      for (int i = 0; i < vectors.Length; i++)
      {
        int j = i * 3;
        coordinates[j] = vectors[i].X;
        coordinates[j + 1] = vectors[i].Y;
        coordinates[j + 2] = vectors[i].Z;
      }

      return coordinates;
    }

    /// <summary>
    /// Inverse of ToSpatialVectorArray, three slots per Locus.
    /// </summary>
    public static double[] ToCoordinateArray(this Locus[] vectors)
    {
      if (vectors == null)
        throw new ArgumentNullException("vectors");

      var coordinates = new double[vectors.Length * 3];
      for (int i = 0; i < vectors.Length; i++)
      {
        int j = i * 3;
        coordinates[j] = vectors[i].X;
        coordinates[j + 1] = vectors[i].Y;
        coordinates[j + 2] = vectors[i].Z;
      }

      return coordinates;
    }

    #endregion

    #region sort

    /// <summary>
    /// Sorts two arrays in bulk. Fast version.
    /// </summary>
    /// <remarks>Probably should TimSort instead, 
    /// https://en.wikipedia.org/wiki/Timsort
    /// </remarks>
    public static void SortStable<T>(this int[] keys, T[] values)
    {
      // Counting sort on keys that applies the same moves to values, in place; equal keys keep
      // their original relative order. Keys must be non-negative, and memory grows with the
      // largest key. Example: keys [2,0,2,1] with values [a,b,c,d] become [0,1,2,2] with
      // [b,d,a,c].
      if (keys == null)
        throw new ArgumentNullException("keys");

      if (values == null)
        throw new ArgumentNullException("values");

      if (keys.Length != values.Length)
        throw new ArgumentException("An equal number of keys and array is required.");

      int cKey = 0;
      for (int i = 0; i < keys.Length; i++)
      {
        if (keys[i] < 0)
          throw new ArgumentException("Negative sorting keys are not allowed.");

        // An int.MaxValue key would make cKey + 1 overflow when the count array is sized.
        if (keys[i] == int.MaxValue)
          throw new ArgumentException("I did say you should use small array for keys.");

        cKey = Math.Max(cKey, keys[i]);
      }

      // sort first holds how many times each key occurs.
      var sort = new int[cKey + 1];
      for (int i = 0; i < keys.Length; i++)
        sort[keys[i]]++;

      // Turns counts into start offsets: counts [1,1,2] for keys 0, 1 and 2 become offsets
      // [0,1,2].
      int cSort = 0;
      for (int i = 0; i < sort.Length; i++)
      {
        int v = sort[i];
        sort[i] = cSort;
        cSort += v;
      }

      // The inputs are copied so the original order can still be read while keys and values are
      // overwritten.
      var k = keys.Duplicate();
      var v2 = values.Duplicate();

      // Walking the copies in original order and advancing each key's offset after use places
      // equal keys in their original order, which makes the sort stable.
      for (int i = 0; i < k.Length; i++)
      {
        int dID = k[i];
        int t = sort[dID];
        keys[t] = k[i];
        values[t] = v2[i];
        sort[dID]++;
      }
    }

    #region ReorderByKey

    /// <summary>
    /// Reorders in place the elements found in keys so that, across the slots they occupy, they
    /// follow the order of keys; elements not in keys stay put. Example: keys [x,y,z] and array
    /// [z,q,x,y] give [x,q,y,z]. The rewritten slots receive the entries of keys, which equal the
    /// originals under the default comparer. Fewer than two matches leave the array unchanged.
    /// </summary>
    public static void ReorderByKey<T>(this T[] array, T[] keys)
    {
      if (array.IsNullOrEmpty() || keys.IsNullOrEmpty())
        return;

      int[] mapping = new int[array.Length];
      int[] sorting = new int[array.Length];
      int counter = 0;

      EqualityComparer<T> comparer = EqualityComparer<T>.Default;

      // Linear lookup of the first equal key, so each element costs up to keys.Length comparisons.
      int IndexOfKey(T a)
      {
        for (int i = 0; i < keys.Length; i++)
        {
          if (comparer.Equals(a, keys[i]))
            return i;
        }
        return -1;
      }

      // mapping[i] is the rank of slot i among the matching slots, or -1, and sorting[rank] is the
      // key index of that slot's element; counter and lastKey advance together.
      int lastKey = 0;
      for (int i = 0; i < array.Length; i++)
      {
        mapping[i] = -1;
        int keyIndex = IndexOfKey(array[i]);
        if (keyIndex >= 0)
        {
          counter++;
          mapping[i] = lastKey;
          sorting[lastKey] = keyIndex;
          lastKey++;
        }
      }

      if (counter < 2)
        return;

      // Sorting just the first counter key indices puts them in key order; writing them back
      // through mapping fills the matching slots in sequence.
      Array.Sort(sorting, 0, counter);

      for (int i = 0; i < array.Length; i++)
      {
        if (mapping[i] >= 0)
          array[i] = keys[sorting[mapping[i]]];
      }
    }

    #endregion

    /// <summary>
    /// Builds an index map that lists the null-flagged positions first, in original order, then the
    /// other positions ordered by their values under comparer. Example: [c,_,a,b] with only index 1
    /// flagged gives [1,2,3,0]. The array itself is not reordered, and a null comparer means
    /// Comparer&lt;T&gt;.Default.
    /// </summary>
    public static Maths.IndexMap SortMapWithNulls<T>(this T[] array, bool[] nullMap, IComparer<T> comparer)
    {
      if (array.Length != nullMap.Length)
        throw new ArgumentException("array and nullMap must be of equal size.");

      if (array.Length == 0)
        return new Maths.IndexMap(Array.Empty<int>());

      if (array.Length == 1)
        return new Maths.IndexMap(new int[1]);

      if (comparer == null)
        comparer = Comparer<T>.Default;

      int l = array.Length;

      int n = 0;
      for (int i = 0; i < l; i++)
      {
        if (nullMap[i])
          n++;
      }

      // All flagged gives the identity map; none flagged gives the plain SortMap result.
      if (n == l)
        return Maths.IndexMap.Identity(l);
      else if (n == 0)
      {
        array.SortMap(out var sortMap, comparer);
        return sortMap;
      }

      var a = new T[l - n];
      var imap = new int[l - n];
      int j = 0;
      // Every slot is overwritten below: the first n by flagged indices, the rest by the sorted
      // indices.
      var map = Create(-1, l);

      int m = 0;
      for (int i = 0; i < l; i++)
      {
        if (nullMap[i])
          map[m++] = i;
        else
        {
          imap[j] = i;
          a[j] = array[i];
          j++;
        }
      }

      // Array.Sort with a parallel items array moves each original index along with its value.
      // This sort is not stable, so equal values may come out in any order.
      Array.Sort(a, imap, comparer);

      Array.Copy(imap, 0, map, n, imap.Length);
      return new Maths.IndexMap(map);
    }
    
    /// <summary>
    /// Sorts with the default comparer for T.
    /// </summary>
    public static T[] SortMap<T>(this T[] array, out Maths.IndexMap map)
    {
      return array.SortMap(out map, Comparer<T>.Default);
    }

    /// <summary>
    /// Returns a sorted copy plus a map giving, for each sorted position, the original index of
    /// that element; the input is left untouched. The map starts as the identity and is sorted
    /// alongside the copy.
    /// </summary>
    public static T[] SortMap<T>(this T[] array, out Maths.IndexMap map, IComparer<T> comparer)
    {
      switch (array.Length)
      {
        case 0:
          map = new Maths.IndexMap(Array.Empty<int>());
          return new T[0];
        case 1:
          map = new Maths.IndexMap(new int[1]);
          return new T[] { array[0] };
      }

      array = array.Duplicate();
      map = Maths.IndexMap.Identity(array.Length);

      Array.Sort(array, map.Array, comparer);

      return array;
    }

    #endregion

    /// <summary>
    /// Orders the elements so that for every edge (a, b) element a comes before element b. Edges
    /// are validated here, with indices inside the array and no self-loops, before the unchecked
    /// sort runs; with no edges a copy is returned.
    /// </summary>
    public static T[] SortTopological<T>(this T[] array, params (int, int)[] edges)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (edges == null || edges.Length == 0)
        return array.Duplicate();

      var edges0 = new int[edges.Length];
      var edges1 = new int[edges.Length];
      int max = array.Length - 1;
      for (int i = 0; i < edges.Length; i++)
      {
        edges0[i] = edges[i].Item1;
        edges1[i] = edges[i].Item2;

        if (edges0[i] < 0 || edges1[i] < 0)
          throw new ArgumentException(string.Format("Edges may not point to negative indices: ({0}, {1})", edges0[i], edges1[i]));
        if (edges0[i] > max || edges1[i] > max)
          throw new ArgumentException(string.Format("Edges may not exceed the array length: ({0}, {1})", edges0[i], edges1[i]));
        if(edges0[i] == edges1[i])
          throw new ArgumentException("Edges must start and stop at different indices.");
      }

      return array.SortTopologicalUnsafe(edges);
    }

    /// <summary>
    /// Zips two parallel index arrays into edge tuples and sends them through the validating
    /// overload.
    /// </summary>
    public static T[] SortTopological<T>(this T[] array, int[] edge0, int[] edge1)
    {
      if (array == null)
        throw new ArgumentNullException("array");

      if (edge0 == null)
        throw new ArgumentNullException("edge0");

      if (edge1 == null)
        throw new ArgumentNullException("edge1");

      if (edge0.Length != edge1.Length)
        throw new ArgumentException("Edge arrays must be the same size.");

      if (edge0.Length == 0)
        return array.Duplicate();

      var edges = new (int, int)[edge0.Length];
      for (int i = 0; i < edge0.Length; i++)
        edges[i] = (edge0[i], edge1[i]);

      return SortTopological(array, edges);
    }

    /// <summary>
    /// https://en.wikipedia.org/wiki/Topological_sorting
    /// </summary>
    static T[] SortTopologicalUnsafe<T>(this T[] array, (int, int)[] edges)
    {
      // Kahn's algorithm without argument checks: nodes with no incoming edges are queued in index
      // order, each dequeued node is emitted and its outgoing edges removed, and targets left with
      // no incoming edges join the queue. Example: [a,b,c] with edges (2,0) and (0,1) gives
      // [c,a,b]. Each dequeue scans all edges, so the cost is nodes times edges.
      if (array.Length == 0)
        return new T[0];

      if (array.Length == 1)
        return array.Duplicate();

      if (edges.Length == 0)
        return array.Duplicate();

      int[] enters = new int[array.Length];
      // Incoming-edge count per node; a repeated edge counts once per copy and is also removed
      // once per copy.
      for (int i = 0; i < edges.Length; i++)
        enters[edges[i].Item2]++;

      // resolved marks edges already removed, so later scans skip them.
      bool[] resolved = new bool[edges.Length];
      bool[] hasBeenQueued = new bool[array.Length];

      var results = new T[array.Length];
      int d = 0;

      var queue = new Queue<int>();
      for (int i = 0; i < enters.Length; i++)
      {
        if (enters[i] == 0)
        {
          queue.Enqueue(i);
          hasBeenQueued[i] = true;
        }
      }

      // With no node free of incoming edges nothing can start; this case is reported apart from
      // the cycle check below.
      if (queue.Count == 0)
        throw new ArgumentException("Every node in the edge graph depends on at least one other node.");

      while (queue.Count > 0)
      {
        int n = queue.Dequeue();
        results[d++] = array[n];

        for (int i = 0; i < edges.Length; i++)
        {
          if (resolved[i])
            continue;

          if (edges[i].Item1 == n)
          {
            resolved[i] = true;
            int n1 = edges[i].Item2;
            enters[n1]--;
            if (enters[n1] == 0)
            {
              queue.Enqueue(n1);
              hasBeenQueued[n1] = true;
            }
          }
        }
      }

      // Nodes on a cycle never reach zero incoming edges, so fewer than all elements are emitted.
      if (d != results.Length)
        throw new ArgumentException("Topological edges contain at least one cycle.");

      return results;
    }

    /// <summary>
    /// Unwraps each Pear's Item, using default for null entries.
    /// </summary>
    public static T[] ToItemArray<T>(this Data.Pear<T>[] array)
    {
      var result = new T[array.Length];
      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] == null)
          result[i] = default;
        else
          result[i] = array[i].Item;
      }

      return result;
    }

    /// <summary>
    /// Applies Data.Pear.TryMeta to each entry, one result per position.
    /// </summary>
    public static Data.Meta.MetaData[] ToMetaArray<T>(this Data.Pear<T>[] array)
    {
      var result = new Data.Meta.MetaData[array.Length];
      for (int i = 0; i < array.Length; i++)
        result[i] = Data.Pear.TryMeta(array[i]);

      return result;
    }

    /// <summary>
    /// True marks positions that hold no Pear.
    /// </summary>
    public static bool[] ToNullArray<T>(this Data.Pear<T>[] array)
    {
      var result = new bool[array.Length];
      for (int i = 0; i < array.Length; i++)
        result[i] = array[i] == null;

      return result;
    }

    /// <summary>
    /// Reads each entry's Type; entries must be non-null.
    /// </summary>
    public static Type[] ToTypeArray<T>(this Data.Pear<T>[] array)
    {
      var types = new Type[array.Length];
      for (int i = 0; i < array.Length; i++)
        types[i] = array[i].Type;

      return types;
    }

    /// <summary>
    /// Stops at the first pear for which Data.Pear.HasMeta is true.
    /// </summary>
    public static bool ContainsMetaData<T>(this IEnumerable<Data.Pear<T>> pears)
    {
      foreach (var pear in pears)
      {
        if (Data.Pear.HasMeta(pear))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Same check for sequences of IPear.
    /// </summary>
    public static bool ContainsMetaData(this IEnumerable<Data.IPear> pears)
    {
      foreach (var pear in pears)
      {
        if (Data.Pear.HasMeta(pear))
          return true;
      }

      return false;
    }

    /// <summary>
    /// An empty array counts as all null.
    /// </summary>
    public static bool AllNull<T>(this Data.Pear<T>[] pears)
    {
      for (int i = 0; i < pears.Length; i++)
      {
        if (pears[i] != null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// An empty array counts as having no null entry.
    /// </summary>
    public static bool NoneNull<T>(this Data.Pear<T>[] pears)
    {
      for (int i = 0; i < pears.Length; i++)
      {
        if (pears[i] == null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// An empty array returns false.
    /// </summary>
    public static bool AnyNull<T>(this Data.Pear<T>[] pears)
    {
      for (int i = 0; i < pears.Length; i++)
      {
        if (pears[i] == null)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Stops at the first entry for which Data.Pear.HasMeta is true.
    /// </summary>
    public static bool AnyMeta<T>(this Data.Pear<T>[] pears)
    {
      for (int i = 0; i < pears.Length; i++)
      {
        if (Data.Pear.HasMeta(pears[i]))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Lazily yields initial followed by each subsequent sequence; null sequences are skipped
    /// instead of throwing.
    /// </summary>
    public static IEnumerable<T> Chain<T>(this IEnumerable<T> initial, params IEnumerable<T>[] subsequent)
    {
      if (initial != null)
      {
        foreach (var item in initial)
          yield return item;
      }

      if (subsequent != null)
      {
        for (int i = 0; i < subsequent.Length; i++)
        {
          if (subsequent[i] != null)
          {
            foreach (var item in subsequent[i])
              yield return item;
          }
        }
      }
    }

    /// <summary>
    /// Returns the count only when it is available without enumerating, through the generic or
    /// non-generic ICollection; otherwise defaultCount. A null sequence counts as 0, not as
    /// defaultCount.
    /// </summary>
    public static int CountOrDefault<T>(this IEnumerable<T> enumerable, int defaultCount)
    {
      if (enumerable == null)
        return 0;

      if (enumerable is ICollection<T> collection)
        return collection.Count;
      else if (enumerable is ICollection anti)
        return anti.Count;

      return defaultCount;
    }

    /// <summary>
    /// Four bytes per int through BitConverter, in the machine's byte order; ToIntArray reverses
    /// it.
    /// </summary>
    public static byte[] ToByteArray(this int[] array)
    {
      var bytes = new byte[array.Length * 4];

      for (int i = 0; i < array.Length; i++)
      {
        var temp = BitConverter.GetBytes(array[i]);
        Array.Copy(temp, 0, bytes, i * 4, temp.Length);
      }

      return bytes;
    }

    /// <summary>
    /// Eight bytes per long; ToLongArray reverses it.
    /// </summary>
    public static byte[] ToByteArray(this long[] array)
    {
      var bytes = new byte[array.Length * 8];

      for (int i = 0; i < array.Length; i++)
      {
        var temp = BitConverter.GetBytes(array[i]);
        Array.Copy(temp, 0, bytes, i * 8, temp.Length);
      }

      return bytes;
    }

    /// <summary>
    /// Four bytes per float; ToFloatArray reverses it.
    /// </summary>
    public static byte[] ToByteArray(this float[] array)
    {
      var bytes = new byte[array.Length * 4];

      for (int i = 0; i < array.Length; i++)
      {
        var temp = BitConverter.GetBytes(array[i]);
        Array.Copy(temp, 0, bytes, i * 4, temp.Length);
      }

      return bytes;
    }

    public static byte[] ToByteArray(this double[] array)
    {
      var bytes = new byte[array.Length * 8];

      for (int i = 0; i < array.Length; i++)
      {
        var temp = BitConverter.GetBytes(array[i]);
        Array.Copy(temp, 0, bytes, i * 8, temp.Length);
      }

      return bytes;
    }

    /// <summary>
    /// Reads consecutive 4-byte groups back into ints; a length not divisible by four throws.
    /// </summary>
    public static int[] ToIntArray(this byte[] array)
    {
      int l = array.Length / 4;
      if (l * 4 != array.Length)
        throw new ArgumentException("Byte array length must be a multiple of four.");

      var result = new int[l];
      for (int i = 0; i < l; i++)
        result[i] = BitConverter.ToInt32(array, i * 4);

      return result;
    }

    /// <summary>
    /// Reads consecutive 8-byte groups back into longs; a length not divisible by eight throws.
    /// </summary>
    public static long[] ToLongArray(this byte[] array)
    {
      int l = array.Length / 8;
      if (l * 8 != array.Length)
        throw new ArgumentException("Byte array length must be a multiple of eight.");

      var result = new long[l];
      for (int i = 0; i < l; i++)
        result[i] = BitConverter.ToInt64(array, i * 8);

      return result;
    }

    /// <summary>
    /// Reads 4-byte groups back into floats.
    /// </summary>
    public static float[] ToFloatArray(this byte[] array)
    {
      int l = array.Length / 4;
      if (l * 4 != array.Length)
        throw new ArgumentException("Byte array length must be a multiple of four.");

      var result = new float[l];
      for (int i = 0; i < l; i++)
        result[i] = BitConverter.ToSingle(array, i * 4);

      return result;
    }

    /// <summary>
    /// Reads 8-byte groups back into doubles.
    /// </summary>
    public static double[] ToDoubleArray(this byte[] array)
    {
      int l = array.Length / 8;
      if (l * 8 != array.Length)
        throw new ArgumentException("Byte array length must be a multiple of eight.");

      var result = new double[l];
      for (int i = 0; i < l; i++)
        result[i] = BitConverter.ToDouble(array, i * 8);

      return result;
    }

    /// <summary>
    /// Pairwise comparison through a.Equals(b); params lets the other array be written inline.
    /// </summary>
    public static bool EntrywiseEquals<T>(this T[] array, params T[] other)
    {
      return array.EntrywiseEquals(other, (a, b) => a.Equals(b));
    }

    /// <summary>
    /// True when both arrays are null or empty (the two count as the same), or when they have equal
    /// length and each pair is the same reference or passes areEqual. A pair with exactly one null
    /// entry differs without calling areEqual.
    /// </summary>
    public static bool EntrywiseEquals<T>(this T[] array, T[] other, Func<T, T, bool> areEqual)
    {
      bool nullA = array.IsNullOrEmpty();
      bool nullB = other.IsNullOrEmpty();

      if (nullA && nullB)
        return true;

      if (nullA | nullB)
        return false;

      if (array.Length != other.Length)
        return false;

      for (int i = 0; i < array.Length; i++)
      {
        if (!ReferenceEquals(array[i], other[i]))
        {
          if (array[i] == null || other[i] == null)
            return false;

          if (!areEqual(array[i], other[i]))
            return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Compares strings pairwise with string.Equals under the given StringComparison.
    /// </summary>
    public static bool EntrywiseEquals(this string[] array, string[] other, StringComparison comparison)
    {
      return array.EntrywiseEquals(other, (a, b) => string.Equals(a, b, comparison));
    }

    /// <summary>
    /// Checks whether all entries in the input array equal a single value.
    /// </summary>
    /// <param name="array">Input array, an empty or null array always matches.</param>
    /// <param name="match">Value to compare every entry to.</param>
    /// <returns>True if all its entries match the value, false otherwise.</returns>
    public static bool AllElementsEqual<T>(this T[] array, T match)
    {
      return array.AllElementsEqual(match, (x, y) => x.Equals(y));
    }

    /// <summary>
    /// For a type that TypeUtility reports as a struct, every entry is checked with
    /// comparison(match, entry). Otherwise a null match requires every entry to be null, and a
    /// non-null match is passed first, so the default comparison calls match.Equals.
    /// </summary>
    public static bool AllElementsEqual<T>(this T[] array, T match, Func<T, T, bool> comparison)
    {
      if (comparison == null)
        throw new ArgumentNullException("comparison");

      if (array.IsNullOrEmpty())
        return true;

      if (Types.TypeUtility.DetermineFlavour<T>() == Types.TypeFlavour.Struct)
      {
        for (int i = 0; i < array.Length; i++)
        {
          if (!comparison(match, array[i]))
            return false;
        }
      }
      else
      {
        if (match == null)
        {
          for (int i = 0; i < array.Length; i++)
          {
            if (array[i] != null)
              return false;
          }
        }
        else
        {
          for (int i = 0; i < array.Length; i++)
          {
            if (!comparison(match, array[i]))
              return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Returns a copy with the first occurrence replaced, or the input instance when search is
    /// absent.
    /// </summary>
    public static T[] ReplaceFirst<T>(this T[] array, T search, T replace)
    {
      int index = array.FirstIndexOf(search);
      if (index >= 0)
      {
        array = array.Duplicate();
        array[index] = replace;
      }

      return array;
    }

    /// <summary>
    /// Returns a copy with the last occurrence replaced, or the input instance when search is
    /// absent.
    /// </summary>
    public static T[] ReplaceLast<T>(this T[] array, T search, T replace)
    {
      int index = array.LastIndexOf(search);
      if (index >= 0)
      {
        array = array.Duplicate();
        array[index] = replace;
      }

      return array;
    }

    /// <summary>
    /// Position-dependent hash: before each element's hash is XOR-ed in, a prime picked by its
    /// position ((i + 1) modulo Maths.PrimeCount, at least 1) is subtracted, so reordering the same
    /// elements changes the result. Null entries count as hash 0 before that offset. Null, empty
    /// and all-null arrays hash to 0.
    /// </summary>
    public static int OrderedHash<T>(this T[] array)
    {
      if (array.IsNullOrOnlyHasNulls())
        return 0;

      int h = 0;
      for (int i = 0; i < array.Length; i++)
      {
        int p = (i + 1) % Maths.PrimeCount;
        if (p < 1)
          p = 1;

        int prime = Maths.NthPrime(p);
        int ha = 0;
        if (array[i] != null)
          ha = array[i].GetHashCode();

        h ^= ha - prime;
      }

      return h;
    }

    /// <summary>
    /// XOR of the non-null element hashes, so any permutation gives the same value; two equal
    /// entries cancel each other out.
    /// </summary>
    public static int UnorderedHash<T>(this T[] array)
    {
      if (array.IsNullOrOnlyHasNulls())
        return 0;

      int h = 0;
      for (int i = 0; i < array.Length; i++)
      {
        if (array[i] != null)
          h ^= array[i].GetHashCode();
      }

      return h;
    }

    /// <summary>
    /// For an ascending array, finds where constant falls: index is the start of the enclosing
    /// segment and partial the fraction along it, e.g. [0,10,20] with 15 gives index 1 and partial
    /// 0.5. Exact hits give partial 0. Values outside the first..last range return false with index
    /// -1 and partial NaN.
    /// </summary>
    public static bool HorizontalIntersect(this double[] array, double constant, out int index, out double partial)
    {
      int end = array.Length - 1;

      if (constant < array[0] || constant > array[end])
      {
        index = -1;
        partial = double.NaN;
        return false;
      }

      if (constant.Equals(array[0]))
      {
        index = 0;
        partial = 0.0;
        return true;
      }

      if (constant.Equals(array[end]))
      {
        index = end;
        partial = 0.0;
        return true;
      }

      index = Array.BinarySearch(array, constant);

      if (index >= 0)
      {
        partial = 0.0;
        return true;
      }

      // A negative BinarySearch result is the complement of the first larger element's index; one
      // less is the segment start, and both neighbours exist because the end cases returned
      // earlier.
      index = ~index - 1;

      double a = array[index];
      double b = array[index + 1];

      partial = (constant - a) / (b - a);

      return true;
    }

    /// <summary>
    /// True when every entry holds the same access value, which is returned in access. access holds
    /// the first entry even when the result is false; an empty array returns false with default.
    /// </summary>
    public static bool SameAccess(this Parameters.Access[] array, out Parameters.Access access)
    {
      if(array.Length == 0)
      {
        access = default;
        return false;
      }

      access = array[0];
      for (int i = 1; i < array.Length; i++)
      {
        if (array[i] != access)
          return false;
      }

      return true;
    }
    /// <summary>
    /// First index where pattern occurs as a contiguous run in source, comparing at every start
    /// position; -1 for null or empty inputs, a longer pattern, or no match. A one-item pattern
    /// goes through Array.IndexOf.
    /// </summary>
    public static int IndexOf(this Guid[] source, Guid[] pattern)
    {
      if (source.IsNullOrEmpty() || pattern.IsNullOrEmpty())
        return -1;

      if (pattern.Length > source.Length)
        return -1;

      if (pattern.Length == 1)
        return Array.IndexOf(source, pattern[0]);

      for (int i = 0; i <= source.Length - pattern.Length; i++)
      {
        bool match = true;
        for (int j = 0; j < pattern.Length; j++)
        {
          if (!source[i + j].Equals(pattern[j]))
          {
            match = false;
            break;
          }
        }

        if (match)
          return i;
      }

      return -1;
    }
    
    /// <summary>
    /// Replaces each occurrence of pattern, scanning left to right without overlaps, with a single
    /// replacement Guid, e.g. [A,B,A,B,C] with pattern [A,B] gives [R,R,C]. Null or empty inputs,
    /// or a pattern longer than source, return source itself; otherwise a new array comes back even
    /// when nothing matched.
    /// </summary>
    public static Guid[] ReplacePattern(this Guid[] source, Guid[] pattern, Guid replacement)
    {
      if (source.IsNullOrEmpty() || pattern.IsNullOrEmpty())
        return source;

      if (pattern.Length > source.Length)
        return source;

      var buffer = new List<Guid>(source.Length);
      int i = 0;

      while (i < source.Length)
      {
        bool match = false;

        // A full match is only possible while enough items remain; past that point items are
        // copied one by one.
        if (i <= source.Length - pattern.Length)
        {
          match = true;
          for (int j = 0; j < pattern.Length; j++)
          {
            if (!source[i + j].Equals(pattern[j]))
            {
              match = false;
              break;
            }
          }
        }

        if (match)
        {
          buffer.Add(replacement);
          // Skipping the whole matched run keeps matches from overlapping.
          i += pattern.Length;
        }
        else
        {
          buffer.Add(source[i]);
          i++;
        }
      }

      return buffer.ToArray();
    }
  }
}
