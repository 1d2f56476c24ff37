using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Numerics;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Numeric;
using Rhino.Collections;
using Rhino.Geometry;

namespace Grasshopper.Data.Meta {
  /// <summary>
  /// Extension helpers for MetaData: pairing it with values, typed lookup with fallback
  /// conversions, comparison against constants, reference ids, storage in user dictionaries, and
  /// type icons and editing hints.
  /// </summary>
  public static class MetaDataExtensions {
    /// <summary>
    ///   Zips a tuple of a sequence of <typeparamref name="T" /> and a sequence of <see cref="MetaData " /> into a sequence of <see cref="Pear{T}" />.
    /// </summary>
    /// <remarks>All values are zipped from FIRST to LAST without consideration for tree path.</remarks>
    /// <param name="contents">A tuple containing a sequence of T instances, and a sequence of MetaData instances.</param>
    /// <typeparam name="T">Any type.</typeparam>
    /// <returns>A sequence of <see cref="Pear{T}" /> associating values and metadata together.</returns>
    public static IEnumerable<Pear<T>> Zip<T>(this (IEnumerable<T> items, IEnumerable<MetaData> metaData) contents) {
      // Enumerable.Zip stops at the shorter sequence, so surplus items or metadata are dropped
      // silently. Evaluation is deferred until the result is enumerated.
      return contents.Item1.Zip(contents.Item2, (item, meta) => new Pear<T>(item, meta));
    }

    /// <summary>
    ///   Zips a sequence of <typeparamref name="T" /> and a sequence of <see cref="MetaData" /> into a sequence of <see cref="Pear{T}" />.
    /// </summary>
    /// <remarks>All values are zipped from FIRST to LAST without consideration for tree path.</remarks>
    /// <param name="items">A sequence of values.</param>
    /// <param name="metaData">A sequence of metadata.</param>
    /// <typeparam name="T">Any type.</typeparam>
    /// <returns>A sequence of <see cref="Pear{T}" /> associating values and metadata together.</returns>
    public static IEnumerable<Pear<T>> Zip<T>(this IEnumerable<T> items, IEnumerable<MetaData> metaData) {
      // As above: the result has the length of the shorter input and is built lazily.
      return items.Zip(metaData, (item, meta) => new Pear<T>(item, meta));
    }

    /// <summary>
    ///   Test whether a metadata instance is null or empty.
    /// </summary>
    public static bool IsNullOrEmpty(this MetaData meta) {
      if (meta is null) return true;
      return meta.IsEmpty;
    }

    /// <summary>
    ///   Attempts to reduce an underlying data value to a specified type. Will not throw errors.
    /// </summary>
    /// <typeparam name="T">Target type</typeparam>
    /// <param name="meta">MetaData, must not be null.</param>
    /// <param name="name"><see cref="MetaName" /> to look up.</param>
    /// <param name="value">Target output value, will be initialised to default(<typeparamref name="T">T</typeparamref>).</param>
    public static bool TryGet<T>(this MetaData meta, MetaName name, out T value) {
      // A null instance yields default(T) and false instead of throwing.
      if (meta is null) {
        value = default;
        return false;
      }
      return meta.Get(name, out value);
    }


    public static bool TryGet<T>(this MetaData meta, MetaName name, MetaName alternate, out T value) {
      if (meta is null) {
        value = default;
        return false;
      }
      return meta.Get(name, alternate, out value);
    }

    /// <summary>
    ///   Check whether any of the items in a sequence of MetaData contain any MetaValues.
    /// </summary>
    public static bool AnyMetaData(this IEnumerable<MetaData> items) {
      // Null entries are tolerated and count as having no metadata.
      return items.Any(a => a != null && a.Count > 0);
    }

    /// <summary>
    ///   Check whether any of the items in an array of MetaData contain any MetaValues.
    /// </summary>
    public static bool AnyMetaData(this MetaData[] items) {
      // This array overload avoids LINQ but follows the same null rule as the sequence version.
      for (var i = 0; i < items.Length; ++i)
        if (items[i] != null && items[i].Count > 0) return true;
      return false;
    }

    /// <summary>
    /// Embeds the given meta instance into the common user dictionary.
    /// </summary>
    /// <param name="data">Meta data to embed.</param>
    /// <param name="userDictionary">User dictionary to receive the embedded data.</param>
    /// <returns>Number of MetaValues that were embedded.</returns>
    public static int Embed(this MetaData data, ArchivableDictionary userDictionary) {
      // A null or empty instance writes nothing into the dictionary.
      if (data.IsNullOrEmpty()) return 0;

      var count = 0;
      // ReSharper disable once AssignNullToNotNullAttribute
      foreach (var name in data.Names()) {
        var value = data[name];
        // Every key gets the "GH2:" prefix so that these entries can be told apart from other keys
        // in the same user dictionary.
        var key = $"GH2:{name}";

        switch (value.Type) {
          case MetaType.None:
            // A MetaType.None value is still written, as a marker string, so that the name
            // survives even without data.
            userDictionary.Set(key, "__null__");
            break;

          case MetaType.Boolean:
            userDictionary.Set(key, (bool)value.InternalData);
            break;

          case MetaType.Integer:
            userDictionary.Set(key, (int)value.InternalData);
            break;

          case MetaType.Number:
            userDictionary.Set(key, (double)value.InternalData);
            break;

          case MetaType.Interval:
            userDictionary.Set(key, (Interval)value.InternalData);
            break;

          case MetaType.Angle:
            // Angles are stored as text holding the degree value behind a type prefix, so they can
            // be told apart from plain numbers.
            userDictionary.Set(key, $"angle=({((Angle)value.InternalData).Degrees}");
            break;

          case MetaType.DateTime:
            // Dates and time spans are written as tick counts, which keeps full precision compared
            // with a double conversion.
            userDictionary.Set(key, $"datetime=({((DateTime)value.InternalData).Ticks}");
            break;

          case MetaType.TimeSpan:
            userDictionary.Set(key, $"timespan=({((TimeSpan)value.InternalData).Ticks}");
            break;

          case MetaType.Function:
            userDictionary.Set(key, ((Function)(value.InternalData)).Notation);
            break;

          case MetaType.Guid:
            userDictionary.Set(key, ((Guid)value.InternalData));
            break;

          case MetaType.Point:
            userDictionary.Set(key, (Point3d)value.InternalData);
            break;

          case MetaType.Vector:
            userDictionary.Set(key, (Vector3d)value.InternalData);
            break;

          case MetaType.Plane:
            userDictionary.Set(key, (Plane)value.InternalData);
            break;

          case MetaType.Transform:
            userDictionary.Set(key, (Transform)value.InternalData);
            break;

          case MetaType.Colour:
            // The Colour is converted through Eto to a System.Drawing colour so that it can be
            // passed to Set.
            userDictionary.Set(key, (((Colour)(value.InternalData)).ToEto().ToGdi()));
            break;

          case MetaType.Gradient:
            userDictionary.Set(key, (((Gradient)(value.InternalData)).ToString()));
            break;

          case MetaType.Text:
            userDictionary.Set(key, (string)value.InternalData);
            break;

          case MetaType.ByteArray:
            // This cast selects the byte-sequence overload of Set.
            userDictionary.Set(key, (IEnumerable<byte>)(byte[])value.InternalData);
            break;

          default:
            continue;
        }

        count++;
      }

      return count;
    }

    public static MetaData Extract(this ArchivableDictionary userDictionary) {
      return MetaData.Empty;
    }

    public static bool HasVectorAnchor(this MetaData data) {
      return data.HasVectorAnchor(out _);
    }

    public static bool HasVectorAnchor(this MetaData data, out Point3d anchor) {
      if (data is null) {
        // A null instance reports Point3d.Unset as the anchor.
        anchor = Point3d.Unset;
        return false;
      }

      return data.Get(StandardNames.Display.Anchor, out anchor);
    }

    public static bool HasReferenceId(this MetaData data) {
      return data.HasReferenceId(out _);
    }

    public static bool HasReferenceId(this MetaData data, out Guid id) {
      if (data is null) {
        // A null instance reports Guid.Empty, which callers should not treat as a real id.
        id = Guid.Empty;
        return false;
      }

      return data.Get(StandardNames.Rhino.Id, out id);
    }

    /// <summary>
    ///   Removes <see cref="MetaValue" />s matching an exact name from an array of <see cref="MetaData" />.
    /// </summary>
    /// <param name="array"></param>
    /// <param name="name"></param>
    /// <returns>A new array of MetaData, or the same array if no change was made.</returns>
    public static MetaData[] Remove(this MetaData[] array, MetaName name) {
      MetaData[] outs = null;

      for (var i = 0; i < array.Length; ++i)
        if (array[i] != null) {
          var result = array[i].Remove(name);
          if (!ReferenceEquals(result, array[i])) {
            // This is copy-on-write. The input array is never modified, and it is duplicated only
            // on the first real change. That relies on MetaData.Remove returning the same instance
            // when nothing matched, which the ReferenceEquals test above depends on.
            outs = outs ?? array.Duplicate();
            outs[i] = result;
          }
        }

      // Nothing changed, so the caller's own array instance comes back. Callers can use reference
      // equality to detect "no change".
      if (outs is null) return array;
      // Entries that Remove emptied come back as null. If every slot ends up null, callers get a
      // null array instead of an array full of nulls, so they must handle a null return.
      if (outs.All(m => m is null)) return null;
      return outs;
    }

    public static MetaData WithReferenceId(this MetaData data, Guid id) {
      // A null input still yields a populated instance, so the result is never null.
      if (data is null) return MetaData.Empty.Add(StandardNames.Rhino.Id, id);

      if (data.HasReferenceId(out var oId)) {
        // Returning the same instance when the id already matches avoids an allocation and lets
        // callers detect "no change" by reference.
        if (oId == id) return data;
        // Removing before adding ensures the result holds exactly one id entry rather than two
        // values under the same name.
        return data.Remove(StandardNames.Rhino.Id).Add(StandardNames.Rhino.Id, id);
      }

      return data.Add(StandardNames.Rhino.Id, id);
    }

    public static MetaData WithoutReferenceId(this MetaData data) {
      // Null stays null and empty stays empty. Neither is replaced by a new instance.
      if (data.IsNullOrEmpty()) return data;
      if (data.HasReferenceId()) return data.Remove(StandardNames.Rhino.Id);
      return data;
    }

    #region Resolve

    /// <summary>
    ///   Attempts to find the first value with a matching name/alias in this <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern"></param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out MetaValue value) {
      // Only the first value in the order produced by ValuesByPattern is returned, whatever its
      // type, so this overload never fails because of a type mismatch.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern)) {
        value = val;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="bool" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out bool value) {
      // Values whose type does not convert are skipped. The first value that converts wins, even
      // if earlier matches exist under other types.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = false;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="int" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out int value) {
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = 0;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="BigInteger" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out BigInteger value) {
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new BigInteger();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="double" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out double value) {
      // First try: test exact value
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      // Second try: try to convert from date types
      foreach (var va in MetaData.ValuesByPattern(meta, pattern)) {
        if (va.Get(out DateTime date)) {
          // Dates and time spans only count when no matching value yields a double directly. The
          // first convertible one in pattern order is used.
          value = date.ToNumber();
          return true;
        }

        if (va.Get(out TimeSpan time)) {
          value = time.ToNumber();
          return true;
        }
      }

      value = 0.0;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="DateTime" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out DateTime value) {
      // First try: test exact value
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      // Second try: try to convert from numeric
      foreach (var va in MetaData.ValuesByPattern(meta, pattern)) {
        if (va.Get(out double num)) {
          // This is a numeric fallback, reached only when no matching value is itself a DateTime.
          // Example: a DateTime listed second still beats a number listed first.
          value = num.ToDateTime();
          return true;
        }
      }

      value = new DateTime();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="TimeSpan" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out TimeSpan value) {
      // First try: test exact value
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      // Second try: try to convert from numeric
      foreach (var va in MetaData.ValuesByPattern(meta, pattern)) {
        if (va.Get(out double num)) {
          // Same rule as the DateTime overload. A real TimeSpan anywhere in the matches beats a
          // number converted here.
          value = num.ToTimeSpan();
          return true;
        }
      }

      value = new TimeSpan();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Color" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Color value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Color();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Colour" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Colour value) {
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = null;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Guid" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Guid value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Guid();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="string" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out string value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = null;
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Point3d" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Point3d value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Point3d();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Vector3d" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Vector3d value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Vector3d();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Plane" /> value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Plane value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Plane();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="Transform" /> value with a matching name/alias in this
    ///   <see cref="MetaData" /> instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out Transform value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = new Transform();
      return false;
    }

    /// <summary>
    ///   Attempts to find the first matching <see cref="byte" />[] value with a matching name/alias in this <see cref="MetaData" />
    ///   instance.
    /// </summary>
    /// <param name="meta">MetaData instance to resolve against, must not be null.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="value">First value matching pattern or null.</param>
    /// <returns>True if a value was output, False if not.</returns>
    public static bool Resolve(this MetaData meta, string pattern, out byte[] value) {
      // Test exact value only.
      foreach (var val in MetaData.ValuesByPattern(meta, pattern))
        if (val.Get(out value))
          return true;

      value = null;
      return false;
    }

    #endregion

    #region Compare

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, MetaValue value) {
      switch (value.Type) {
        case MetaType.None:
          // With a null constant the comparison becomes an existence test. Equals means "some
          // value matches the pattern" and NotEquals means "none does".
          if (op == Operator.Equals)
            return PerformCompare(meta, pattern);
          if (op == Operator.NotEquals)
            return !PerformCompare(meta, pattern);

          // Ordering operators have no meaning against null, so they throw instead of returning
          // false.
          throw new ArgumentException("Only 'equals' and 'notequals' are allowed as operators for null data.");

        case MetaType.Boolean:
          return meta.PerformCompare(pattern, op, (bool)value.InternalData);

        case MetaType.Integer:
          return meta.PerformCompare(pattern, op, (int)value.InternalData);

        case MetaType.IntegerX:
          return meta.PerformCompare(pattern, op, (BigInteger)value.InternalData);

        case MetaType.Number:
          return meta.PerformCompare(pattern, op, (double)value.InternalData);

        case MetaType.Angle:
          return meta.PerformCompare(pattern, op, (Angle)value.InternalData);

        case MetaType.DateTime:
          return meta.PerformCompare(pattern, op, (DateTime)value.InternalData);

        case MetaType.TimeSpan:
          return meta.PerformCompare(pattern, op, (TimeSpan)value.InternalData);

        case MetaType.Guid:
          return meta.PerformCompare(pattern, op, (Guid)value.InternalData);

        case MetaType.Text:
          return meta.PerformCompare(pattern, op, (string)value.InternalData);

        case MetaType.Point:
          return meta.PerformCompare(pattern, op, (Point3d)value.InternalData);

        case MetaType.Vector:
          return meta.PerformCompare(pattern, op, (Vector3d)value.InternalData);

        case MetaType.Plane:
          return meta.PerformCompare(pattern, op, (Plane)value.InternalData);

        case MetaType.Transform:
          return meta.PerformCompare(pattern, op, (Transform)value.InternalData);

        case MetaType.ByteArray:
          return meta.PerformCompare(pattern, op, (byte[])value.InternalData);
      }

      // Constant types without a branch above, such as Interval, Function, Colour and Gradient,
      // always compare as false here.
      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern) {
      // Existence is enough, so the first yielded value ends the search.
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) return true;
      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, string constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // Real text values are compared first. Only if none matches the pattern are other values
        // compared through their formatted text.
        if (v.Get(out string text)) return Op(op, text, constant);
      }

      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // Text values are excluded here because they already failed Get in the first pass. The
        // first non-text value, formatted, decides the result.
        if (v.Type != MetaType.Text) return Op(op, MetaValue.FormatValue(v.InternalData), constant);
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, bool constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out bool real)) return Op(op, real, constant);
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, double constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out double real)) return Op(op, real, constant);
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, int constant) {
      // The search widens in three passes: int, then BigInteger, then double. The constant is
      // widened implicitly to match, so an exact integer comparison is preferred over a floating
      // one.
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out int real)) return Op(op, real, constant);
      }

      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out BigInteger real)) return Op(op, real, constant);
      }

      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // Reached only when no match holds an int or BigInteger. The int constant becomes a
        // double, which is exact for every int.
        if (v.Get(out double real)) return Op(op, real, constant);
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, BigInteger constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // Only BigInteger values are considered. Unlike the int overload, this one falls back to
        // nothing else.
        if (v.Get(out BigInteger real)) return Op(op, real, constant);
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, DateTime constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out DateTime real)) return Op(op, real, constant);
      }

      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // Numeric metadata is compared against the constant converted by ToNumber. This happens
        // only when no matching value is a DateTime.
        if (v.Get(out double real)) return Op(op, real, constant.ToNumber());
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, TimeSpan constant) {
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out TimeSpan real)) return Op(op, real, constant);
      }

      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        // As with dates, a number is compared only after every match has failed to read as a
        // TimeSpan.
        if (v.Get(out double real)) return Op(op, real, constant.ToNumber());
      }

      return false;
    }

    public static bool PerformCompare(this MetaData meta, string pattern, Operator op, Interval constant) {
      // Each value is tried against the types in order, and the first value that reads as any of
      // them decides the result. Values of other types are skipped.
      foreach (var v in MetaData.ValuesByPattern(meta, pattern)) {
        if (v.Get(out int real)) return Op(op, real, constant);
        // Converting a BigInteger to double can lose precision for very large values, so equality
        // near an interval bound may be approximate.
        if (v.Get(out BigInteger real2)) return Op(op, (double)real2, constant);
        if (v.Get(out double real3)) return Op(op, real3, constant);
        // Dates and time spans are compared through ToNumber, so the interval bounds must be in
        // the same numeric units.
        if (v.Get(out DateTime real4)) return Op(op, real4, constant);
        if (v.Get(out TimeSpan real5)) return Op(op, real5, constant);
      }

      return false;
    }

    #endregion

    #region Private Comparison Implementations

    private static bool Op(Operator op, bool a, bool b) {
      switch (op) {
        case Operator.Equals:
          return a == b;

        case Operator.NotEquals:
          return a != b;

        default:
          // Booleans support only Equals and NotEquals. Ordering operators throw.
          throw new ArgumentException("Unrecognised operator for booleans: " + op);
      }
    }

    private static bool Op(Operator op, double a, double b) {
      switch (op) {
        case Operator.Equals:
          // This is exact floating-point equality with no tolerance. NaN is never equal to
          // anything, including itself.
          return a == b;

        case Operator.NotEquals:
          return a != b;

        case Operator.SmallerThan:
          return a < b;

        case Operator.SmallerThanOrEqual:
          return a <= b;

        case Operator.LargerThan:
          return a > b;

        case Operator.LargerThanOrEqual:
          return a >= b;

        default:
          throw new ArgumentException("Unrecognised operator for numbers: " + op);
      }
    }

    private static bool Op(Operator op, double a, Interval b) {
      switch (op) {
        case Operator.Equals:
          // For intervals, Equals means inclusion in the interval, not equality with it.
          return b.IncludesParameter(a);

        case Operator.NotEquals:
          return !b.IncludesParameter(a);

        case Operator.SmallerThan:
          // Smaller and larger mean entirely outside the interval. Example: for the interval 2 to
          // 5, a value of 1 is SmallerThan, 6 is LargerThan, and 3 is neither.
          return a < b.Min;

        case Operator.SmallerThanOrEqual:
          // SmallerThanOrEqual still tests only against Min, so a value inside the interval above
          // Min is false here. Example: 3 against 2 to 5 is false.
          return a <= b.Min;

        case Operator.LargerThan:
          return a > b.Max;

        case Operator.LargerThanOrEqual:
          return a >= b.Max;

        default:
          throw new ArgumentException("Unrecognised operator for numbers and intervals: " + op);
      }
    }

    private static bool Op(Operator op, int a, int b) {
      switch (op) {
        case Operator.Equals:
          return a == b;

        case Operator.NotEquals:
          return a != b;

        case Operator.SmallerThan:
          return a < b;

        case Operator.SmallerThanOrEqual:
          return a <= b;

        case Operator.LargerThan:
          return a > b;

        case Operator.LargerThanOrEqual:
          return a >= b;

        default:
          throw new ArgumentException("Unrecognised operator for integers: " + op);
      }
    }

    private static bool Op(Operator op, BigInteger a, BigInteger b) {
      switch (op) {
        case Operator.Equals:
          return a == b;

        case Operator.NotEquals:
          return a != b;

        case Operator.SmallerThan:
          return a < b;

        case Operator.SmallerThanOrEqual:
          return a <= b;

        case Operator.LargerThan:
          return a > b;

        case Operator.LargerThanOrEqual:
          return a >= b;

        default:
          throw new ArgumentException("Unrecognised operator for integers: " + op);
      }
    }

    private static bool Op(Operator op, int a, Interval b) {
      switch (op) {
        case Operator.Equals:
          return b.IncludesParameter(a);

        case Operator.NotEquals:
          return !b.IncludesParameter(a);

        case Operator.SmallerThan:
          // The same semantics as the double overload, with the int widened to double.
          return a < b.Min;

        case Operator.SmallerThanOrEqual:
          return a <= b.Min;

        case Operator.LargerThan:
          return a > b.Max;

        case Operator.LargerThanOrEqual:
          return a >= b.Max;

        default:
          throw new ArgumentException("Unrecognised operator for integers and intervals: " + op);
      }
    }

    private static bool Op(Operator op, DateTime a, DateTime b) {
      switch (op) {
        case Operator.Equals:
          return a == b;

        case Operator.NotEquals:
          return a != b;

        case Operator.SmallerThan:
          return a < b;

        case Operator.SmallerThanOrEqual:
          return a <= b;

        case Operator.LargerThan:
          return a > b;

        case Operator.LargerThanOrEqual:
          return a >= b;

        default:
          throw new ArgumentException("Unrecognised operator for dates: " + op);
      }
    }

    private static bool Op(Operator op, DateTime a, Interval b) {
      // Dates are converted with ToNumber so that they share the numeric interval logic.
      return Op(op, a.ToNumber(), b);
    }

    private static bool Op(Operator op, TimeSpan a, TimeSpan b) {
      switch (op) {
        case Operator.Equals:
          return a == b;

        case Operator.NotEquals:
          return a != b;

        case Operator.SmallerThan:
          return a < b;

        case Operator.SmallerThanOrEqual:
          return a <= b;

        case Operator.LargerThan:
          return a > b;

        case Operator.LargerThanOrEqual:
          return a >= b;

        default:
          throw new ArgumentException("Unrecognised operator for times: " + op);
      }
    }

    private static bool Op(Operator op, TimeSpan a, Interval b) {
      return Op(op, a.ToNumber(), b);
    }

    private static bool Op(Operator op, string a, string b) {
      switch (op) {
        case Operator.Equals:
          // Text equality uses wildcard matching rather than ordinal string equality.
          return a.WildcardMatch(b);

        case Operator.NotEquals:
          return !a.WildcardMatch(b);

        default:
          // Strings support only equality-style operators. Ordering operators throw.
          throw new ArgumentException("Unrecognised operator: " + op);
      }
    }

    #endregion

    #region Misc Icon helpers...

    /// <summary>
    /// Lazy defers loading each icon until it is first requested. The default Lazy mode also makes
    /// that first load thread-safe.
    /// </summary>
    private static readonly Lazy<UI.Icon.IIcon> _iconBoolean = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeBoolean"));
    private static readonly Lazy<UI.Icon.IIcon> _iconNumeric = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeNumeric"));
    private static readonly Lazy<UI.Icon.IIcon> _iconFunction = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeFunction"));
    private static readonly Lazy<UI.Icon.IIcon> _iconAngle = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeAngle"));
    private static readonly Lazy<UI.Icon.IIcon> _iconDate = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeDate"));
    private static readonly Lazy<UI.Icon.IIcon> _iconTime = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeTime"));
    private static readonly Lazy<UI.Icon.IIcon> _iconInterval = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeInterval"));
    private static readonly Lazy<UI.Icon.IIcon> _iconText = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeText"));
    private static readonly Lazy<UI.Icon.IIcon> _iconGuid = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeGuid"));
    private static readonly Lazy<UI.Icon.IIcon> _iconColour = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeColour"));
    private static readonly Lazy<UI.Icon.IIcon> _iconGradient = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeGradient"));
    private static readonly Lazy<UI.Icon.IIcon> _iconPoint = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypePoint"));
    private static readonly Lazy<UI.Icon.IIcon> _iconVector = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeVector"));
    private static readonly Lazy<UI.Icon.IIcon> _iconPlane = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypePlane"));
    private static readonly Lazy<UI.Icon.IIcon> _iconTransform = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeTransform"));
    private static readonly Lazy<UI.Icon.IIcon> _iconBytes = new Lazy<UI.Icon.IIcon>(() => UI.Icon.AbstractIcon.FromName("MetaTypeByteArray"));

    #endregion
    /// <summary>
    /// MetaType.None, and any type without a case below, yields null, so callers must handle a
    /// missing icon.
    /// </summary>
    public static UI.Icon.IIcon AsIcon(this MetaType type) {
      switch (type) {
        case MetaType.None:
          return null;
        case MetaType.Boolean:
          return _iconBoolean.Value;
        case MetaType.Integer:
        case MetaType.Number:
        // All integer and number types share the numeric icon.
        case MetaType.IntegerX:
          return _iconNumeric.Value;
        case MetaType.Interval:
          return _iconInterval.Value;
        case MetaType.Angle:
          return _iconAngle.Value;
        case MetaType.Function:
          return _iconFunction.Value;
        case MetaType.DateTime:
          return _iconDate.Value;
        case MetaType.TimeSpan:
          return _iconTime.Value;
        case MetaType.Text:
          return _iconText.Value;
        case MetaType.Guid:
          return _iconGuid.Value;
        case MetaType.Colour:
          return _iconColour.Value;
        case MetaType.Gradient:
          return _iconGradient.Value;
        case MetaType.Point:
          return _iconPoint.Value;
        case MetaType.Vector:
          return _iconVector.Value;
        case MetaType.Plane:
          return _iconPlane.Value;
        case MetaType.Transform:
          return _iconTransform.Value;
        case MetaType.ByteArray:
          return _iconBytes.Value;
      }

      return null;
    }

    internal static string AssociatedMessage(this MetaType type, string text) {
      // The {type} placeholder is replaced per type. Plane, Transform and ByteArray replace the
      // whole message instead, because they warn about loss of data on edit.
      const string tmpl = @"This looks like it's meant to represent {type}.";

      var msg = tmpl;
      var hint = string.Empty;

      switch (type) {
        case MetaType.None:
          // A None type produces no message at all, not even the template.
          return string.Empty;

        case MetaType.Boolean:
          msg = tmpl.Replace("{type}", "a boolean");
          // The hint quotes the user's own text back to them, so a null text is simply dropped by
          // string.Concat.
          hint = string.Concat("If you want text instead, surround the value with double quotes: \"", text, "\".");
          break;

        case MetaType.Integer:
        case MetaType.Number:
        case MetaType.IntegerX:
          msg = tmpl.Replace("{type}", "a number");
          hint = "If you want an angle instead, append a \"deg\", \"rad\" or other angle unit symbol.";
          break;

        case MetaType.Angle:
          msg = tmpl.Replace("{type}", "an angle");
          hint = "Angle can be specified in either degrees or radians by appending \"deg\" or \"rad\".";
          break;

        case MetaType.Interval:
          msg = tmpl.Replace("{type}", "an interval");
          break;

        case MetaType.Function:
          msg = tmpl.Replace("{type}", "a function");
          hint = string.Concat("If you want text instead, surround the value with double quotes: \"", text, "\".");
          break;

        case MetaType.DateTime:
          msg = tmpl.Replace("{type}", "a date");
          break;

        case MetaType.TimeSpan:
          msg = tmpl.Replace("{type}", "a time");
          break;

        case MetaType.Guid:
          msg = tmpl.Replace("{type}", "an id");
          break;

        case MetaType.Text:
          msg = tmpl.Replace("{type}", "text");
          break;

        case MetaType.Colour:
          msg = tmpl.Replace("{type}", "a colour");
          hint = string.Concat("If you want text instead, surround the value with double quotes: \"", text, "\".");
          break;

        case MetaType.Gradient:
          msg = tmpl.Replace("{type}", "a colour gradient");
          hint = string.Concat("If you want text instead, surround the value with double quotes: \"", text, "\".");
          break;

        case MetaType.Point:
          msg = tmpl.Replace("{type}", "a point");
          hint = "If you want a vector instead, prefix the value with \"v:\".";
          break;

        case MetaType.Vector:
          msg = tmpl.Replace("{type}", "a vector");
          hint = "If you want a point instead, prefix the value with \"p:\".";
          break;

        case MetaType.Plane:
          msg = "This value represents a plane, and not all planes can be edited via text";
          hint = "If you change the text you may lose the plane data.";
          break;

        case MetaType.Transform:
          msg = "This value represents a transformation, which cannot be edited via text";
          hint = "If you change the text you will lose the transformation data.";
          break;

        case MetaType.ByteArray:
          msg = "This value represents a byte-array, which cannot be edited via text";
          hint = "If you change the text you will lose the data.";
          break;
      }

      // Types without a hint return only the message, with no trailing space.
      if (string.IsNullOrWhiteSpace(hint)) return msg;
      return string.Concat(msg, " ", hint);
    }
  }
}
