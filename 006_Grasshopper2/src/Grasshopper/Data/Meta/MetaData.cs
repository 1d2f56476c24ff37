/*
 * Holds an immutable set of meta-data name/value pairs, keyed by MetaName, and builds every change
 * as a new instance rather than mutating one. Instances come from name/value tuples, from loose
 * object arrays parsed by TryCreate, from an IReader, or from the add, merge, remove and transform
 * methods, which copy the single ImmutableDictionary field and wrap the result. Merging, equality,
 * ordering and finding data shared across many instances all compare values through MetaValue.
 * Names flagged as transformable let geometric values follow a Transform or SpaceMorph, and a
 * static validation event lets outside handlers reject pairs. Null and empty are often treated
 * alike, and several methods return null rather than an empty instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Text;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Data.Meta
{
  /// <summary>
  /// Identifier used by the GrasshopperIO storage system for this storable type; Store and the
  /// IReader constructor must stay in step with each other.
  /// </summary>
  [IoIdAttribute("00000000-3083-4573-b36e-50803b2b2e3f")]
  public sealed class MetaData : IStorable
  {
    #region Statics

    /// <summary>
    /// Shared instance built by the private constructor, so its dictionary is the field's empty
    /// default; TryCreate returns it for null or empty input.
    /// </summary>
    public static MetaData Empty { get; } = new MetaData();
    #endregion

    #region Static Methods

    /// <summary>
    /// Tries to create a <see cref="MetaData"/> instance.
    /// Method implements a parsing strategy that can be used for i.e. revival.
    /// </summary>
    public static MetaData TryCreate(params object[] namesAndValues)
    {
      if (namesAndValues == null || namesAndValues.Length == 0) return Empty;
      // Items alternate name, value, name, value, so an odd length would leave a name without a
      // value. For example ("Width", 5, "Visible", true) yields two pairs.
      if (namesAndValues.Length % 2 != 0)
        throw new ArgumentException(nameof(namesAndValues) + " must be an array with an even number of items.");

      var result = new (MetaName Name, MetaValue Value)[namesAndValues.Length / 2];
      for (int i = 0; i < result.Length; i++)
      {
        int nameIndex = i * 2;
        int valueIndex = nameIndex + 1;

        // First Name
        MetaName name = namesAndValues[nameIndex] as MetaName;
        // A name may arrive as a MetaName or as a string handed to MetaName.Parse; anything else,
        // or a parse that gives null, throws.
        if (name == null && namesAndValues[nameIndex] is string s)
          name = MetaName.Parse(s);
        if (name == null)
          throw new ArgumentException($"Name [{i / 2}] cannot be converted to a valid {nameof(MetaName)}.");

        // Then a Value
        MetaValue value;
        // A value that is already a MetaValue is taken as it is; any other object goes through
        // MetaValue.TryCreate, whose failure reason becomes the exception message.
        switch (namesAndValues[valueIndex])
        {
          case MetaValue metaValue:
            value = metaValue;
            result[i] = (name, value);
            break;
          default:
            if (MetaValue.TryCreate(namesAndValues[valueIndex], out value, out var failureReason))
              result[i] = (name, value);
            else throw new ArgumentException(failureReason);
            break;
        }
      }

      // Duplicate names are not checked in the loop; the tuple constructor throws when a name
      // occurs twice.
      return new MetaData(result);
    }
    #endregion

    #region Construction

    private MetaData()
    {
    }

    /// <summary>
    /// Builds from tuples, rejecting null names and repeated names with ArgumentException; a null
    /// array gives an empty instance.
    /// </summary>
    public MetaData(params (MetaName Name, MetaValue Value)[] namesAndValues)
    {
      var dict = new Dictionary<MetaName, MetaValue>();
      if (namesAndValues != null)
      {
        foreach (var tuple in namesAndValues)
        {
          var name = tuple.Name ?? throw new ArgumentException("Null name in collection.");
          if (dict.ContainsKey(name)) throw new ArgumentException($"Name {name} supplied twice.");
          dict.Add(name, tuple.Value);
        }
      }
      _dictionary = dict.ToImmutableDictionary();
    }

    /// <summary>
    /// Wraps an existing immutable dictionary as it is; the add, merge, remove and transform paths
    /// use it to return their results.
    /// </summary>
    internal MetaData(ImmutableDictionary<MetaName, MetaValue> dictionary)
    {
      _dictionary = dictionary ?? throw new ArgumentNullException(nameof(dictionary));
    }

    /// <summary>
    /// Starts from the field's empty default and adds the pairs; null or empty input leaves it
    /// empty. AddRange on an immutable dictionary rejects a repeated key with a different value.
    /// </summary>
    internal MetaData(ICollection<KeyValuePair<MetaName, MetaValue>> dictionary)
    {
      if (dictionary == null || dictionary.Count == 0) return;
      _dictionary = _dictionary.AddRange(dictionary);
    }
    #endregion

    #region Operators

    /// <summary>
    /// Create a new MetaData instance, my merging two instances.
    /// This operator uses the <see cref="MergeBehaviour.Keep"/> rule.
    /// </summary>
    public static MetaData operator +(MetaData a, MetaData b)
    {
      // Null and empty operands short-circuit, so the other operand is returned as the same
      // instance; with both non-empty, names already in a win and b only fills the gaps.
      if (a == null) return b;
      if (b == null) return a;
      if (a.IsEmpty) return b;
      if (b.IsEmpty) return a;
      return a.Merge(b, MergeBehaviour.Keep);
    }

    /// <summary>
    /// Create a new MetaData instance, my adding a new meta-data pair to an existing meta-data collection.
    /// </summary>
    public static MetaData operator +(MetaData data, (MetaName Name, MetaValue Value) pair)
    {
      // A pair with a null name is ignored. Because Keep is used, adding a name that already
      // exists leaves the old value in place, unlike Add, which replaces it.
      if (pair.Item1 == null) return data;
      if (data.IsNullOrEmpty())
        return new MetaData(pair);
      return data.Merge(new MetaData(pair), MergeBehaviour.Keep);
    }

    /// <summary>
    /// Create a new MetaData instance, my removing a name from an existing meta-data collection.
    /// </summary>
    public static MetaData operator -(MetaData data, MetaName name)
    {
      // Returns data unchanged for null or empty data or a null name; removing the last pair
      // yields null through Remove.
      if (data.IsNullOrEmpty() || name == null) return data;
      return data.Remove(name);
    }
    #endregion

    #region Methods

    public static MetaData Merge(MergeBehaviour behaviour, params MetaData[] metaData)
    {
      return Merge(behaviour, null, metaData);
    }

    /// <summary>
    /// Folds the instances left to right with the instance Merge, skipping null and empty ones; the
    /// first non-empty instance is the starting result. Returns null when the array is null or
    /// empty or holds only empties. Conflicting names from each step are appended to conflicts when
    /// a list is given, so a name can appear in it more than once.
    /// </summary>
    public static MetaData Merge(MergeBehaviour behaviour, List<MetaName> conflicts, params MetaData[] metaData)
    {
      if (metaData.IsNullOrEmpty()) return null;
      MetaData result = null;
      foreach (var instance in metaData)
      {
        if (instance.IsNullOrEmpty()) continue;
        if (result == null) result = instance;
        else
        {
          if (conflicts == null)
            result = result.Merge(instance, behaviour);
          else
          {
            result = result.Merge(instance, behaviour, out var local);
            if (local != null)
              conflicts.AddRange(local);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// The four delegates cover both null, either one null, and neither null; in the one-null cases
    /// the other instance counts as equal only if it is also null or empty.
    /// </summary>
    public static bool Equals(MetaData a, MetaData b)
    {
      return Maths.DoubleIf(a == null, b == null,
        () => true,
        () => EqualsWithNull(b),
        () => EqualsWithNull(a),
        () => EqualsWithoutNulls(a, b));
    }
    private static bool EqualsWithNull(MetaData data)
    {
      // if both collections are null or empty, they're equal.
      if (data == null) return true;
      if (data.Count == 0) return true;
      // meaning that *only* a is null or empty. they're not equal.
      return false;
    }
    /// <summary>
    /// Cheap checks run first: the same Count and the same number of transformable names. Then
    /// every name of a must exist in b with a value that MetaValue.Equals accepts; equal counts
    /// make this a full two-way check.
    /// </summary>
    private static bool EqualsWithoutNulls(MetaData a, MetaData b)
    {
      if (a.Count != b.Count) return false;
      if (a.TransformableCount != b.TransformableCount) return false;
      foreach (var pair in a._dictionary)
      {
        if (!b._dictionary.TryGetValue(pair.Key, out var otherValue)) return false;
        if (!MetaValue.Equals(pair.Value, otherValue)) return false;
      }

      return true;
    }

    /// <summary>
    /// Null and empty sort first. Otherwise both name sets are sorted and compared pairwise, then
    /// by count, then by the values of a's names in order. Example: names {A, C} against {A, B}
    /// return C compared to B; {A} against {A, B} returns -1 by count.
    /// </summary>
    public static int Compare(MetaData a, MetaData b)
    {
      if (a.IsNullOrEmpty())
      {
        if (b.IsNullOrEmpty()) return 0;
        return -1;
      }

      if (b.IsNullOrEmpty()) return +1;
      var keys1 = a._dictionary.Keys.ToArray();
      Array.Sort(keys1);
      var keys2 = b._dictionary.Keys.ToArray();
      Array.Sort(keys2);

      for (int i = 0; i < Math.Min(keys1.Length, keys2.Length); i++)
      {
        int comparison = keys1[i].CompareTo(keys2[i]);
        if (comparison != 0) return comparison;
      }

      int cmp = keys1.Length.CompareTo(keys2.Length);
      if (cmp != 0) return cmp;

      for (int i = 0; i < keys1.Length; i++)
      {
        // Reached only when both sorted name arrays are identical, so b always holds a value for
        // keys1[i].
        int comparison = a[keys1[i]].CompareTo(b[keys1[i]]);
        if (comparison != 0) return comparison;
      }

      return keys1.Length.CompareTo(keys2.Length);
    }

    public static MetaData FindCommonData(IEnumerable<MetaData> stream)
    {
      return FindCommonData(stream, out _);
    }

    /// <summary>
    /// Collects the pairs on which no two inputs disagree. A name seen in only some instances is
    /// kept. Once two values for a name differ, it is removed and recorded, so later matching
    /// values cannot bring it back. Example: {X=1}, {X=2}, {X=1} gives no X, with X in conflicts. A
    /// null stream gives null and no conflicts, and so does a result with no surviving pairs.
    /// </summary>
    public static MetaData FindCommonData(IEnumerable<MetaData> stream, out IEnumerable<MetaName> conflicts)
    {
      if (stream == null)
      {
        conflicts = Array.Empty<MetaName>();
        return null;
      }
      var result = new Dictionary<MetaName, MetaValue>();
      var conflictList = new HashSet<MetaName>();
      conflicts = conflictList;
      foreach (var metaData in stream)
      {
        if (metaData.IsNullOrEmpty()) continue;
        foreach (var pair in metaData._dictionary)
        {
          // Names already in conflict are skipped for every later instance.
          if (conflictList.Contains(pair.Key)) continue;
          if (result.TryGetValue(pair.Key, out var otherValue))
          {
            if (!otherValue.Equals(pair.Value))
            {
              result.Remove(pair.Key);
              conflictList.Add(pair.Key);
            }
          }
          else
          {
            result.Add(pair.Key, pair.Value);
          }
        }
      }

      if (result.Count == 0) return null;
      return new MetaData(result);
    }
    
    /// <summary>
    /// Builds a fixed sample covering primitive, Eto colour and Rhino geometry values. The Guid and
    /// DateTime.Now entries change from call to call.
    /// </summary>
    public static MetaData DebugData()
    {
      return new MetaData(ImmutableDictionary<MetaName, MetaValue>.Empty
        .Add(new MetaName("Debug", "Primitive", "Boolean1"), true)
        .Add(new MetaName("Debug", "Primitive", "Boolean2"), false)
        .Add(new MetaName("Debug", "Primitive", "Integer"), 16)
        .Add(new MetaName("Debug", "Primitive", "Long"), long.MaxValue)
        .Add(new MetaName("Debug", "Primitive", "Guid"), Guid.NewGuid())
        .Add(new MetaName("Debug", "Primitive", "Single1"), 0.5f)
        .Add(new MetaName("Debug", "Primitive", "Single2"), float.NaN)
        .Add(new MetaName("Debug", "Primitive", "Double1"), 3.1415926535897932)
        .Add(new MetaName("Debug", "Primitive", "Double2"), double.PositiveInfinity)
        .Add(new MetaName("Debug", "Primitive", "DateTime1"), DateTime.Now)
        .Add(new MetaName("Debug", "Primitive", "DateTime2"), DateTime.MinValue)
        .Add(new MetaName("Debug", "Primitive", "TimeSpan1"), TimeSpan.FromDays(4.6))
        .Add(new MetaName("Debug", "Primitive", "TimeSpan2"), TimeSpan.FromSeconds(2.71828182845904523536))
        .Add(new MetaName("Debug", "Primitive", "String1"), string.Empty)
        .Add(new MetaName("Debug", "Primitive", "String2"), "x")
        .Add(new MetaName("Debug", "Primitive", "String3"), "Rutabaga")

        .Add(new MetaName("Debug", "Eto", "Color1"), Colors.Maroon)
        .Add(new MetaName("Debug", "Eto", "Color2"), Color.FromArgb(255, 155, 0, 255))

        .Add(new MetaName("Debug", "Rhino", "Vector1"), Vector3d.XAxis)
        .Add(new MetaName("Debug", "Rhino", "Vector2"), new Vector3d(Math.PI, Math.E, Math.Log10(13)))

        .Add(new MetaName("Debug", "Rhino", "Point1"), Point3d.Origin)
        .Add(new MetaName("Debug", "Rhino", "Point2"), new Point3d(4, 5, 6))

        .Add(new MetaName("Debug", "Rhino", "Plane1"), Plane.WorldXY)
        .Add(new MetaName("Debug", "Rhino", "Plane2"), Plane.WorldZX)

        .Add(new MetaName("Debug", "Rhino", "Transform", "Identity"), Rhino.Geometry.Transform.Identity)
        .Add(new MetaName("Debug", "Rhino", "Transform", "Translation"), Rhino.Geometry.Transform.Translation(0.5, 2.5, 7.8)));
    }

    /// <summary>
    /// Builds the same primitive sample plus an Angle, with no Eto or Rhino types.
    /// </summary>
    public static MetaData DebugDataSmall()
    {
      return new MetaData(ImmutableDictionary<MetaName, MetaValue>.Empty
        .Add(new MetaName("Debug", "Primitive", "Boolean1"), true)
        .Add(new MetaName("Debug", "Primitive", "Boolean2"), false)
        .Add(new MetaName("Debug", "Primitive", "Integer"), 16)
        .Add(new MetaName("Debug", "Primitive", "Long"), long.MaxValue)
        .Add(new MetaName("Debug", "Primitive", "Guid"), Guid.NewGuid())
        .Add(new MetaName("Debug", "Primitive", "Single1"), 0.5f)
        .Add(new MetaName("Debug", "Primitive", "Single2"), float.NaN)
        .Add(new MetaName("Debug", "Primitive", "Double1"), 3.1415926535897932)
        .Add(new MetaName("Debug", "Primitive", "Double2"), double.PositiveInfinity)
        .Add(new MetaName("Debug", "Primitive", "Angle"), Angle.FromDegrees(45))
        .Add(new MetaName("Debug", "Primitive", "DateTime1"), DateTime.Now)
        .Add(new MetaName("Debug", "Primitive", "DateTime2"), DateTime.MinValue)
        .Add(new MetaName("Debug", "Primitive", "TimeSpan1"), TimeSpan.FromDays(4.6))
        .Add(new MetaName("Debug", "Primitive", "TimeSpan2"), TimeSpan.FromSeconds(2.71828182845904523536))
        .Add(new MetaName("Debug", "Primitive", "String1"), string.Empty)
        .Add(new MetaName("Debug", "Primitive", "String2"), "x")
        .Add(new MetaName("Debug", "Primitive", "String3"), "Rutabaga"));
    }

    /// <summary>
    /// Public event that is called in the validation process of data.
    /// </summary>
    /// <remarks>You can/should subscribe custom event receivers to this event to validate data during the MetaData.Validate method.</remarks>
    public static event EventHandler<MetaDataValidationEventArgs> ValidationRequired;

    /// <summary>
    /// Validates a MetaData instance.
    /// The validation process calls all the subscribers of MetaData.ValidationRequired event.
    /// </summary>
    public static bool Validate(MetaData data, out string[] reasonsWhyNotValid)
    {
      // Starts with no reasons so the early returns report valid; null or empty data and a missing
      // subscriber list count as valid.
      reasonsWhyNotValid = Array.Empty<string>();
      var handlers = ValidationRequired;
      if (handlers == null || data.IsNullOrEmpty()) return true;

      var invocationList = handlers.GetInvocationList();
      if (invocationList.Length == 0) return true; // Nobody has validators.

      // One bag collects reasons from all pairs; each pair gets its own event args that wrap the
      // shared bag.
      var bag = new ConcurrentBag<string>();
      foreach (var pair in data._dictionary)
      {
        var args = new MetaDataValidationEventArgs(pair.Key, pair.Value, bag);
        foreach (var validator in invocationList)
        {
          // Only a growing bag count marks the pair as invalid, and that skips the remaining
          // validators for this pair.
          int countBefore = bag.Count;
          // DynamicInvoke passes the MetaData as sender; an exception from a handler reaches the
          // caller wrapped in TargetInvocationException.
          validator.DynamicInvoke(data, args);
          int countAfter = bag.Count;

          if (countBefore != countAfter)
          {
            // This name/value pair is determined to be invalid. No need to test it further.
            break;
          }
        }
      }

      // The result is valid exactly when no validator added a reason.
      if (!bag.IsEmpty) reasonsWhyNotValid = bag.ToArray();
      return reasonsWhyNotValid.Length == 0;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this <see cref="MetaData"/> collection is empty or not.
    /// </summary>
    public bool IsEmpty => _dictionary.Count == 0;

    /// <summary>
    /// Gets the item count in this meta-data collection.
    /// </summary>
    public int Count => _dictionary.Count;

    /// <summary>
    /// Gets a value indicating whether this <see cref="MetaData"/> collection contains at least one transformable meta value.
    /// </summary>
    public bool ContainsTransformable
    {
      get
      {
        // Transformability is decided by each name's IsTransformable flag, not by the value's
        // type.
        foreach (var key in _dictionary.Keys)
          if (key.IsTransformable) return true;
        return false;
      }
    }

    /// <summary>
    /// Gets the number of transformable meta value pairs in this <see cref="MetaData"/> collection.
    /// </summary>
    public int TransformableCount
    {
      get
      {
        // The Transform methods use a zero result here to return the same instance untouched.
        int count = 0;
        foreach (var key in _dictionary.Keys)
          if (key.IsTransformable) count++;
        return count;
      }
    }
    #endregion

    #region Formatting Methods

    /// <inheritdoc />
    public override string ToString()
    {
      // Zero pairs give only the count, one pair is shown inline in braces, and more pairs get one
      // line each between brace lines.
      var result = new StringBuilder(100);

      result.Append($"Count: {this.Count}");
      switch (Count)
      {
        case 0:
          break;
        case 1:
          var key = _dictionary.Keys.First();
          var value = $"  {key}: {_dictionary[key]}";
          result.Append('{');
          result.Append(value);
          result.Append('}');
          break;
        default:
          result.AppendLine();
          result.AppendLine("{");
          foreach (var pair in _dictionary.Keys)
            result.AppendLine($"  {pair}: {_dictionary[pair]}");
          result.AppendLine("}");
          break;
      }
      return result.ToString();
    }

    /// <summary>
    /// Placeholders: {0} is Count, {1} the comma-joined names and {2} the comma-joined name: value
    /// pairs; each list is built only when its placeholder appears. Example: "{0} items: {1}" with
    /// two names gives "2 items: " followed by both names.
    /// </summary>
    public string ToString(string format)
    {
      string names = format.Contains("{1}") ? FormatNames() : string.Empty;
      string nameValuePairs = format.Contains("{2}") ? FormatNameValuePairs() : string.Empty;
      return string.Format(format, Count, names, nameValuePairs);
    }
    private string FormatNames()
    {
      var list = new List<string>(Count);
      foreach (var key in _dictionary.Keys)
        list.Add(key.ToString());
      return string.Join(", ", list);
    }
    private string FormatNameValuePairs()
    {
      var list = new List<string>(Count);
      foreach (var pair in _dictionary)
      {
        // Tabs and line feeds inside values are encoded so each pair stays on one line within the
        // joined text.
        string value = pair.Value.ToString().EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);
        list.Add($"{pair.Key}: {value}");
      }
      return string.Join(", ", list);
    }
    #endregion

    #region Query Methods

    /// <summary>
    /// Order follows the immutable dictionary's hashing and is not sorted.
    /// </summary>
    public IEnumerable<MetaName> Names()
    {
      return _dictionary.Keys;
    }
    public IEnumerable<MetaName> Names(string pattern)
    {
      foreach (var key in _dictionary.Keys)
        if (key.Match(pattern))
          yield return key;
    }
    /// <summary>
    /// Static so that a null MetaData simply yields nothing.
    /// </summary>
    internal static IEnumerable<MetaValue> ValuesByPattern(MetaData meta, string pattern)
    {
      if (meta == null) yield break;
      foreach (var pair in meta._dictionary)
        if (pair.Key.Match(pattern))
          yield return pair.Value;
    }
    public IEnumerable<MetaName> TransformableNames()
    {
      foreach (var key in _dictionary.Keys)
        if (key.IsTransformable)
          yield return key;
    }
    #endregion

    #region Add and Remove Methods

    /// <summary>
    /// Create a new meta data object by merging data instance with self.
    /// </summary>
    public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour)
    {
      return Merge(other, mergeBehaviour, out _, out _);
    }

    /// <summary>
    /// With Keep, this instance is the base and only names missing from it are added from other;
    /// with Overwrite the two dictionaries swap roles, so other's values win and this only fills
    /// gaps. Shared names count as identicals when values are equal and as collisions otherwise.
    /// Example: this {A=1,B=2}, other {B=3,C=4}: Keep gives {A=1,B=2,C=4}, Overwrite gives
    /// {A=1,B=3,C=4}, each with one collision.
    /// </summary>
    public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour, out int identicals, out int collisions)
    {
      identicals = 0;
      collisions = 0;
      // Empty inputs return an existing instance instead of a copy, so both counters stay zero.
      if (other == null || other.Count == 0) return this;
      if (Count == 0) return other;

      var lhs = _dictionary;
      var rhs = other._dictionary;

      // Any behaviour other than Overwrite keeps the lhs/rhs roles of Keep.
      if (mergeBehaviour == MergeBehaviour.Overwrite)
        Maths.Swap(ref rhs, ref lhs);

      // rhs will contain only valid entries to add to lhs.
      foreach (var pair in rhs)
      {
        if (!lhs.TryGetValue(pair.Key, out var element))
        {
          lhs = lhs.Add(pair.Key, pair.Value);
          continue;
        }

        if (MetaValue.Equals(pair.Value, element))
          identicals += 1;
        else
          collisions += 1;
      }

      return new MetaData(lhs);
    }

    /// <summary>
    /// Same merge as above, but records each shared name whose two values differ; conflicts stays
    /// null when there are none.
    /// </summary>
    public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour, out MetaName[] conflicts)
    {
      conflicts = null;
      if (other == null || other.Count == 0) return this;
      if (Count == 0) return other;

      var lhs = _dictionary;
      var rhs = other._dictionary;

      if (mergeBehaviour == MergeBehaviour.Overwrite)
        Maths.Swap(ref rhs, ref lhs);

      // rhs will contain only valid entries to add to lhs.
      foreach (var pair in rhs)
      {
        if (!lhs.TryGetValue(pair.Key, out var element))
        {
          lhs = lhs.Add(pair.Key, pair.Value);
          continue;
        }

        if (MetaValue.Equals(pair.Value, element)) continue;
        if (conflicts == null) conflicts = new[] {pair.Key};
        else conflicts = conflicts.Append(pair.Key);
      }

      return new MetaData(lhs);
    }

    /// <summary>
    /// Replaces any existing value for name. The old key is removed first because
    /// ImmutableDictionary.Add rejects an existing key with a different value.
    /// </summary>
    private MetaData AddInternal(MetaName name, MetaValue value)
    {
      if (name == null) throw new ArgumentNullException(nameof(name));
      var dictionary = _dictionary;
      if (dictionary.ContainsKey(name)) dictionary = dictionary.Remove(name);
      dictionary = dictionary.Add(name, value); // don't collapse with previous line, the operation does not mutate the instance.
      return new MetaData(dictionary);
    }

    public MetaData Add(MetaName name, bool value) => AddInternal(name, value);
    public MetaData Add(MetaName name, int value) => AddInternal(name, value);
    public MetaData Add(MetaName name, BigInteger value) => AddInternal(name, value);
    public MetaData Add(MetaName name, DateTime value) => AddInternal(name, value);
    public MetaData Add(MetaName name, TimeSpan value) => AddInternal(name, value);
    public MetaData Add(MetaName name, double value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Angle value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Guid value) => AddInternal(name, value);
    public MetaData Add(MetaName name, string value)
    {
      // Null strings are stored as empty strings.
      if (value == null) value = string.Empty;
      return AddInternal(name, value);
    }
    public MetaData Add(MetaName name, Eto.Drawing.Color value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Colour value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Point3d value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Vector3d value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Plane value) => AddInternal(name, value);
    public MetaData Add(MetaName name, Transform value) => AddInternal(name, value);
    public MetaData Add(MetaName name, byte[] array) => AddInternal(name, array.Duplicate());
    public MetaData AddRhinoId(Guid id)
    {
      return Add(StandardNames.Rhino.Id, id);
    }
    /// <summary>
    /// Chaining works because each Add returns a new instance; the index goes under the standard
    /// Rhino index name.
    /// </summary>
    public MetaData AddRhinoId(Guid id, int index)
    {
      return Add(StandardNames.Rhino.Id, id).Add(StandardNames.Rhino.Index, index);
    }

    /// <summary>
    /// Fills parallel arrays of text forms, then sorts by name and carries each value along with
    /// its name through the two-array Array.Sort overload. Empty data gives two empty arrays.
    /// </summary>
    public void GetNamesAndValues(out string[] names, out string[] values)
    {
      names = new string[_dictionary.Count];
      values = new string[_dictionary.Count];
      if (_dictionary.Count == 0) return;
      int i = -1;
      foreach (var pair in _dictionary)
      {
        i++;
        names[i] = pair.Key.ToString();
        values[i] = pair.Value.ToString();
      }
      Array.Sort(names, values);
    }
    /// <summary>
    /// Create a new meta data object by removing a name and its value from this instance.
    /// MetaData instances are not guaranteed to remain non-empty after removal of items.
    /// </summary>
    /// <returns>A new instance without the supplied name, or null if no name-value pairs remain.</returns>
    public MetaData Remove(string name)
    {
      return Remove(new MetaName(name));
    }
    /// <summary>
    /// Create a new meta data object by removing a name and its value from this instance.
    /// MetaData instances are not guaranteed to remain non-empty after removal of items.
    /// </summary>
    /// <returns>A new instance without the supplied name, or null if no name-value pairs remain.</returns>
    public MetaData Remove(MetaName name)
    {
      // An absent name returns this same instance; removing the last pair returns null, not Empty.
      if (!_dictionary.ContainsKey(name)) return this;
      var dictionary = _dictionary.Remove(name);
      if (dictionary.Count == 0) return null;
      return new MetaData(dictionary);
    }

    /// <summary>
    /// Unlike Remove, this returns a new instance even when nothing matched or nothing remains,
    /// never null.
    /// </summary>
    public MetaData RemovePattern(string pattern)
    {
      if (pattern == null) throw new ArgumentNullException(nameof(pattern));
      var names = new List<MetaName>(_dictionary.Count);
      foreach (var key in _dictionary.Keys)
        if (key.Match(pattern))
          names.Add(key);
      return new MetaData(_dictionary.RemoveRange(names));
    }
    #endregion

    #region Transform

    /// <summary>
    /// Rebuilds every pair, transforming values under transformable names: points, vectors and
    /// planes through their own Transform methods on a local struct copy, and stored transforms by
    /// left-multiplying. Any other value type under a transformable name throws
    /// InvalidCastException.
    /// </summary>
    public MetaData Transform(Transform transform)
    {
      if (TransformableCount == 0) return this;
      // A builder gathers the rebuilt pairs before they are frozen into the new instance's
      // dictionary.
      var builder = ImmutableDictionary<MetaName, MetaValue>.Empty.ToBuilder();
      foreach (var pair in _dictionary)
      {
        var value = pair.Value;
        if (pair.Key.IsTransformable)
        {
          switch (pair.Value.Type)
          {
            case MetaType.Point:
              pair.Value.Get(out Point3d p);
              p.Transform(transform);
              value = p;
              break;
            case MetaType.Vector:
              pair.Value.Get(out Vector3d v);
              v.Transform(transform);
              value = v;
              break;
            case MetaType.Plane:
              pair.Value.Get(out Plane pl);
              pl.Transform(transform);
              value = pl;
              break;
            case MetaType.Transform:
              pair.Value.Get(out Transform tr);
              // The stored transform applies first: a stored translation T and a new rotation R
              // give R * T, which translates a point and then rotates it.
              tr = transform * tr;
              value = tr;
              break;
            default:
              throw new InvalidCastException($"Meta-data of type '{pair.Value.Type}' cannot be transformed.");
          }
        }
        builder.Add(pair.Key, value);
      }

      return new MetaData(builder.ToImmutableDictionary());
    }

    /// <summary>
    /// Only points and planes are morphed; other value types under transformable names pass through
    /// unchanged, with no exception.
    /// </summary>
    public MetaData Transform(SpaceMorph deform)
    {
      if (TransformableCount == 0) return this;
      var builder = ImmutableDictionary<MetaName, MetaValue>.Empty.ToBuilder();
      foreach (var pair in _dictionary)
      {
        var value = pair.Value;
        if (pair.Key.IsTransformable)
        {
          switch (pair.Value.Type)
          {
            case MetaType.Point:
              pair.Value.Get(out Point3d p);
              p = deform.MorphPoint(p);
              value = p;
              break;

            case MetaType.Plane:
              pair.Value.Get(out Plane pl);
              // Morph takes the plane by reference and updates the local copy, which is then
              // stored.
              deform.Morph(ref pl);
              value = pl;
              break;
          }
        }
        builder.Add(pair.Key, value);
      }

      return new MetaData(builder.ToImmutableDictionary());
    }
    #endregion

    #region Access Methods

    public bool ContainsName(MetaName name)
    {
      if (name == null) throw new ArgumentNullException(nameof(name));
      return _dictionary.ContainsKey(name);
    }

    /// <remarks>Query method.</remarks>
    public bool Matches(params string[] patterns)
    {
      // True when any name matches any pattern; an empty pattern list or empty data gives false.
      foreach (var key in _dictionary.Keys)
      {
        foreach (var t in patterns)
        {
          if (key.Match(t)) return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Missing names return MetaValue.Null instead of throwing; a null name throws.
    /// </summary>
    public MetaValue this[MetaName name]
    {
      get
      {
        if (name == null) throw new ArgumentNullException(nameof(name));
        if (_dictionary.TryGetValue(name, out var val)) return val;
        return MetaValue.Null;
      }
    }

    /// <summary>
    /// Tries in order the stored object as T, then Convert.ChangeType for IConvertible data with
    /// any exception swallowed, then a few custom conversions. A failed lookup or conversion gives
    /// default(T) and false.
    /// </summary>
    public bool Get<T>(MetaName name, out T value)
    {
      if (name == null) throw new ArgumentNullException(nameof(name));
      var meta = this[name];
      // Reading an unset value counts as not found.
      if (meta.Type == MetaType.Unset)
      {
        value = default;
        return false;
      }

      object data = meta.InternalData;
      if (data is T elementTpe)
      {
        value = elementTpe;
        return true;
      }
      // A double asked for as int is normally converted here, where ChangeType rounds to the
      // nearest value (2.9 gives 3), so the truncating branch below only sees doubles that
      // ChangeType rejected.
      if (meta.InternalData is IConvertible)
      {
        try
        {
          object convert = Convert.ChangeType(meta.InternalData, typeof(T));
          if (convert is T t)
          {
            value = t;
            return true;
          }
        }
        catch
        {
        }
      }

      #region Custom Transformations

      // Colour values become Eto colours through ToEto when T is Eto.Drawing.Color.
      if (typeof(T) == typeof(Eto.Drawing.Color))
      {
        // Convert from Colour to Color.
        if (meta.InternalData is Colour color)
        {
          value = (T)(object)color.ToEto();
          return true;
        }
      }

      // Int32 data is widened to BigInteger, a target that IConvertible does not offer.
      if (typeof(T) == typeof(BigInteger))
      {
        // Promote from Int32 to BigInteger.
        data = meta.InternalData;
        if (data is int bigInteger)
        {
          value = (T)(object)new BigInteger(bigInteger);
          return true;
        }
      }

      if (typeof(T) == typeof(float))
      {
        // Truncate from Double to Float.
        data = meta.InternalData;
        if (data is double unboxedDouble)
        {
          value = (T)(object)(float)unboxedDouble;
          return true;
        }
      }

      if (typeof(T) == typeof(int))
      {
        // Truncate from Double to Int32.
        data = meta.InternalData;
        if (data is double unboxedDouble)
        {
          value = (T)(object)(int)unboxedDouble;
          return true;
        }
      }

      #endregion

      value = default;
      return false;
    }

    public bool Get<T>(MetaName name, MetaName alternate, out T value)
    {
      // The alternate is tried only when name fails; value ends as whatever the last attempt
      // produced.
      if (Get(name, out value)) return true;
      return Get(alternate, out value);
    }
    #endregion

    #region Serialization

    public void Store(IWriter writer)
    {
      // Writes Count, then each pair into a child writer named from the prefix "i" and a running
      // index from 0 to Count-1, holding the name under the "n" key plus the value's own stored
      // fields.
      writer.Integer32("Count", Count);
      const string metaPrefix = "i";
      int id = -1;
      foreach (var pair in _dictionary)
      {
        id++;
        var w = writer.CreateWriter(new Name(metaPrefix, id));
        w.Storable(MetaData.IoNameKey, pair.Key);
        pair.Value.Store(w);
      }
    }
    /// <summary>
    /// Mirrors Store: reads Count, then children by index from 0 to Count-1. A missing child throws
    /// StorableException, and a repeated name throws from Dictionary.Add. A count of zero leaves
    /// the empty default dictionary.
    /// </summary>
    public MetaData(IReader reader)
    {
      const string metaPrefix = "i";
      int count = reader.Integer32("Count");
      if (count == 0) return;

      var dictionary = new Dictionary<MetaName, MetaValue>();
      for (int i = 0; i < count; i++)
      {
        var r = reader.FindReader(new Name(metaPrefix, i));
        if (r == null)
          throw new StorableException($"Missing meta data node at '{metaPrefix}#{i}'.");
        var name = r.Storable<MetaName>(MetaData.IoNameKey);
        var value = MetaValue.Restore(r);
        dictionary.Add(name, value);
      }
      _dictionary = dictionary.ToImmutableDictionary();
    }
    #endregion

    #region Private Fields

    /// <summary>
    /// The instance's only state; it starts as Empty so that constructors which return early still
    /// leave a usable empty dictionary.
    /// </summary>
    private readonly ImmutableDictionary<MetaName, MetaValue> _dictionary = ImmutableDictionary<MetaName, MetaValue>.Empty;
    private const string IoNameKey = "n";
    private const string IoItemKey = "i";
    private const string IoTypeKey = "t";
    private const string IoValueKey = "v";
    #endregion

    /// <summary>
    /// Handed to each ValidationRequired handler for one pair; its bag is shared by all pairs of
    /// one Validate call.
    /// </summary>
    public sealed class MetaDataValidationEventArgs : EventArgs
    {
      private readonly ConcurrentBag<string> _bag;
      public MetaDataValidationEventArgs(MetaName name, MetaValue value, ConcurrentBag<string> bag)
      {
        Name = name;
        Value = value;
        _bag = bag ?? throw new ArgumentNullException(nameof(bag));
      }

      public MetaName Name { get;}
      public MetaValue Value { get; }

      /// <summary>
      /// Flag the current name/value pair as invalid.
      /// The reason will be stored in the validation event results set.
      /// </summary>
      public void FlagAsInvalid(string reason)
      {
        // Null or whitespace reasons are ignored, so they neither mark the pair invalid nor stop
        // later validators.
        if(!string.IsNullOrWhiteSpace(reason))
          _bag.Add(reason);
      }
    }
  }
}
