using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Numerics;
using System.Text;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Plane = Rhino.Geometry.Plane;
#pragma warning disable CS0419

namespace Grasshopper2.Data.Meta;

/// <summary>
/// Stores versioned meta data through a set of name-value pairs.
/// </summary>
[IoId("00000000-3083-4573-b36e-50803b2b2e3f")]
public sealed class MetaData : IStorable
{
  /// <summary>
  ///   An empty MetaData collection.
  /// </summary>
  public static MetaData Empty { get; } = new MetaData();

  #region Construction
  /// <summary>
  /// Backs the shared Empty instance. Both arrays are empty, so Count and TransformableCount are
  /// zero.
  /// </summary>
  MetaData()
  {
    this.Count = 0;
    this.TransformableCount = 0;
    this._keys = Array.Empty<MetaName>();
    this._vals = Array.Empty<MetaValue>();
  }
  /// <summary>
  /// Initializes a new instance of the <see cref="MetaData"/> class.
  /// </summary>
  /// <param name="namesAndValues">Pairs of name/values that can be added.</param>
  public MetaData(params (MetaName, MetaValue)[] namesAndValues)
  {
    // A null or zero-length argument list gives an empty collection, not an exception.
    if (namesAndValues.IsNullOrEmpty())
    {
      this.Count = 0;
      this.TransformableCount = 0;
      this._keys = Array.Empty<MetaName>();
      this._vals = Array.Empty<MetaValue>();
      return;
    }

    this.Count = namesAndValues.Length;
    this.TransformableCount = 0;
    this._keys = new MetaName[this.Count];
    this._vals = new MetaValue[this.Count];
    // The duplicate check is quadratic in the number of pairs. The check against earlier names
    // runs only after both nulls are rejected, so a null name or value throws first.
    for (int i = 0; i < namesAndValues.Length; i++)
    {
      this._keys[i] = namesAndValues[i].Item1;
      if (this._keys[i] is null)
        throw new ArgumentException($"Null name in collection.");
      if (this._keys[i].IsTransformable)
        this.TransformableCount++;

      this._vals[i] = namesAndValues[i].Item2;
      if (this._vals[i] is null)
        throw new ArgumentException($"Null value in collection.");

      // Check for repeated keys.
      for (int k = 0; k < i; k++)
      {
        if (this._keys[k] == this._keys[i])
          throw new ArgumentException($"Name '{this._keys[i]}' supplied twice.");
      }
    }
  }
  /// <summary>
  /// Initializes a new instance of the <see cref="MetaData"/> class.
  /// </summary>
  /// <param name="names">Names to add.</param>
  /// <param name="values">Values for <paramref name="names"/>For example, the provided
  ///   data must be already checked with 'name is not null'.</param>
  MetaData(MetaName[] names, MetaValue[] values)
  {
    this._keys = names;
    this._vals = values;
    this.Count = names.Length;
    this.TransformableCount = 0;
    for (int k = 0; k < names.Length; k++)
    {
      if (names[k].IsTransformable)
        this.TransformableCount++;
    }
  }
  #endregion

  #region Logical operators
  /// <summary>
  /// Creates a new instance by merging two MetaData objects. Common name instances keep the values of <paramref name="a"/>.
  /// </summary>
  /// <param name="a">While left operand.</param>
  /// <param name="b">The right operand, whose names that are common with left are ignored.</param>
  /// <returns>The merged data, or one of the two operands in case of emptyish input.</returns>
  public static MetaData operator +(MetaData? a, MetaData? b)
  {
    if (a is null)
      return b;
    if (b is null)
      return a;
    if (a.Count == 0)
      return b;
    if (b.Count == 0)
      return a;

    // Return a new instance.
    return a.Merge(b, MergeBehaviour.Keep);
  }
  /// <summary>
  /// Creates a new instance by merging the data with a name-value tuple. 
  /// Common name instances keep the values of <paramref name="data"/>.
  /// </summary>
  /// <param name="data">While left operand.</param>
  /// <param name="pair">The right name-value pair, which doesn't replace existing values.</param>
  /// <returns>The merged data.</returns>
  public static MetaData operator +(MetaData? data, (MetaName Name, MetaValue Value) pair)
  {
    // A pair with a null name leaves data unchanged, which may be null. A null value still reaches
    // the public constructor, which throws.
    if (pair.Name is null)
      return data;
    if (data.IsNullOrEmpty())
      return new MetaData(pair);

    return data.Merge(new MetaData(pair), MergeBehaviour.Keep);
  }
  /// <summary>
  /// Creates a new instance by removing one name from an existing collection of key-value pairs.
  /// </summary>
  /// <param name="data">The existing data.</param>
  /// <param name="name">The name to remove.</param>
  /// <returns>A collection of data, which is guaranteed to not contain the given <paramref name="name"/>.
  /// The returned value will be <paramref name="data"/> i.e. the left operand if the name cannot be found.</returns>
  public static MetaData? operator -(MetaData? data, MetaName? name)
  {
    // Returns data itself, including null, when there is nothing to remove.
    return
      data.IsNullOrEmpty() || name is null
      ? data
      : data.Remove(name);
  }

  /// <summary>
  /// Merges two or more collections of meta data into a single, new, not-null collection of meta data.
  /// <para>This operation never fails and when the right operand is null the left operand is returned.</para>
  /// </summary>
  /// <param name="behaviour">Merge behaviour to use when meta data has colliding names.</param>
  /// <param name="metaData">Metadata to merge.</param>
  /// <returns>A merged collection of data.</returns>
  public static MetaData? Merge(MergeBehaviour behaviour, params MetaData?[] metaData)
  {
    return Merge(behaviour, default, metaData);
  }
  /// <summary>
  /// Merges two or more collections of meta data into a single, new, not-null collection of meta data.
  /// <para>This operation never fails and when the right operand is null the left operand is returned.</para>
  /// </summary>
  /// <param name="behaviour">Merge behaviour to use when meta data has colliding names.</param>
  /// <param name="conflicts">A collection or null. In case <see cref="behaviour"/> is set to 
  ///   <see cref="MergeBehaviour.Keep"/>, this collection will be filled with all conflicting names.</param>
  /// <param name="metaData">Metadata to merge.</param>
  /// <returns>A merged collection of data.</returns>
  public static MetaData? Merge(MergeBehaviour behaviour, List<MetaName>? conflicts, params MetaData?[] metaData)
  {
    if (metaData.IsNullOrEmpty())
      return null;

    MetaData? result = null;
    foreach (MetaData? collection in metaData)
    {
      if (collection.IsNullOrEmpty())
        continue;

      if (result is null)
        result = collection;
      else if (conflicts is null)
        result = result.Merge(collection, behaviour);
      else
      {
        // Conflicts are gathered per pairwise merge. A name that clashes with several later
        // collections is added once for each clash.
        result = result.Merge(collection, behaviour, out MetaName[] conts);
        conflicts.AddRange(conts);
      }
    }
    return result;
  }
  #endregion
  #region Collection operators
  /// <summary>
  /// Compares between two instances of <see cref="MetaData"/>. Whether keys or values possess
  /// redundancy or not, only present elements are compared such that the number of
  /// redundant elements in one instance doesn't change the result of comparison.
  /// </summary>
  /// <param name="a">Left operand collection.</param>
  /// <param name="b">Right operand collection.</param>
  /// <returns><c>true</c> on identical collections and <c>false</c> otherwise.</returns>
  public static bool Equals(MetaData? a, MetaData? b)
  {
    // Null and empty count as the same: null vs null is true, and null vs an empty collection is
    // also true.
    return Maths.DoubleIf
    (
      a is null, b is null,
      () => true,
      () => EqualsWithNull(b),
      () => EqualsWithNull(a),
      () => EqualsWithoutNulls(a, b)
    );
  }

  static bool EqualsWithNull(MetaData? data)
  {
    if (data is null)
      return true;
    if (data.Count == 0)
      return true;
    return false;
  }
  static bool EqualsWithoutNulls(MetaData? a, MetaData? b)
  {
    // Names are unique within a collection. So equal counts, plus every name of a being found in b
    // with an equal value, means both hold the same set of entries.
    if (a!.Count != b!.Count)
      return false;
    // This is a cheap early exit. Equal entries would give equal transformable counts anyway.
    if (a.TransformableCount != b.TransformableCount)
      return false;

    // Check for each name in 'a' if there's also a value in 'b'
    for (int k = 0; k < a._keys.Length; k++)
    {
      MetaValue? valueB = null;
      for (int j = 0; j < b._keys.Length; j++)
      {
        if (a._keys[k] == b._keys[j])
        {
          valueB = b._vals[j];
          break;
        }
      }
      if (valueB is null)
        return false;

      MetaValue valueA = a._vals[k];
      if (!MetaValue.Equals(valueA, valueB))
        return false;
    }
    return true;
  }

  /// <summary>
  /// Compares between two instances of <see cref="MetaData"/>. Whether keys or values possess
  /// redundancy or not, only present elements are compared such that the number of redundant
  /// elements in one instance doesn't change the result of comparison.
  /// </summary>
  /// <param name="a">Left operand collection.</param>
  /// <param name="b">Right operand collection.</param>
  /// <returns>0 on identical collections.</returns>
  public static int Compare(MetaData? a, MetaData? b)
  {
    // Null and empty sort before any non-empty collection.
    if (a.IsNullOrEmpty())
    {
      return b.IsNullOrEmpty() ? 0 : -1;
    }
    if (b.IsNullOrEmpty())
      return 1;

    // Copies are sorted, so the stored order of entries, which is insertion order, never affects
    // the result.
    MetaName[] keysA = a._keys.Duplicate();
    MetaName[] keysB = b._keys.Duplicate();
    Array.Sort(keysA);
    Array.Sort(keysB);

    int compare;
    for (int i = 0; i < Math.Min(keysA.Length, keysB.Length); i++)
    {
      compare = keysA[i].CompareTo(keysB[i]);
      if (compare != 0)
        return compare;
    }
    // If one sorted name list is a prefix of the other, the shorter one sorts first.
    compare = keysA.Length.CompareTo(keysB.Length);
    if (compare != 0)
      return compare;

    // Only reached when both collections have the same sorted names, so b[keysA[i]] always finds a
    // value.
    for (int i = 0; i < keysA.Length; i++)
    {
      compare = a[keysA[i]].CompareTo(b[keysA[i]]);
      if (compare != 0)
        return compare;
    }

    return keysA.Length.CompareTo(keysB.Length);
  }
  #endregion

  #region Static methods
  /// <summary>
  /// Iterates through a stream and attempts to find common data between instances.
  /// </summary>
  /// <param name="stream">A stream of data.</param>
  /// <returns>A new instance of the largest chunk of identically named and valued 
  /// meta data between all given collections.</returns>
  public static MetaData? FindCommonData(IEnumerable<MetaData?>? stream)
  {
    return FindCommonData(stream, out _);
  }
  /// <summary>
  /// Iterates through a stream and attempts to find common data between instances.
  /// </summary>
  /// <param name="stream">A stream of data.</param>
  /// <param name="conflicts">Enumeration of names whose values are in conflict across the given stream of data.</param>
  /// <returns>A new instance of the largest chunk of identically named and valued 
  /// meta data between all given collections.</returns>
  public static MetaData? FindCommonData(IEnumerable<MetaData?>? stream, out IEnumerable<MetaName> conflicts)
  {
    if (stream is null)
    {
      conflicts = Array.Empty<MetaName>();
      return null;
    }

    List<MetaName> keys = new List<MetaName>();
    List<MetaValue> vals = new List<MetaValue>();
    HashSet<MetaName> conflictingNames = new HashSet<MetaName>();
    conflicts = conflictingNames;
    foreach (MetaData? item in stream)
    {
      if (item.IsNullOrEmpty())
        continue;
      for (int k = 0; k < item._keys.Length; k++)
      {
        MetaName key = item._keys[k];
        MetaValue val = item._vals[k];

        // Once a name has conflicted, it stays excluded, even if later values agree with one of
        // the earlier ones.
        if (conflictingNames.Contains(key))
          continue;

        // See if we already have the name.
        int index = keys.IndexOf(key);
        if (index >= 0)
        {
          // Uses the instance Equals here, while Merge uses the static MetaValue.Equals.
          if (vals[index].Equals(val))
            continue;
          
          // Conflicting names need to be dropped from the results,
          // because how on Earth to choose between conflicting names in the first place?
          keys.RemoveAt(index);
          vals.RemoveAt(index);
          conflictingNames.Add(key);

        }
        else
        {
          keys.Add(key);
          vals.Add(val);
        }
      }
    }

    // Null, not Empty, signals that nothing is common.
    if (keys.Count == 0)
      return null;

    return new MetaData(keys.ToArray(), vals.ToArray());
  }

  /// <summary>
  /// Attempts to find common data amongst an indexed list of <see cref="MetaData"/>.
  /// </summary>
  /// <param name="collection">A list of meta data collections.</param>
  /// <param name="indices">The list of indices to compare within.</param>
  /// <param name="conflicts">Enumeration of names whose values are in conflict across the given data.</param>
  public static MetaData? FindCommonData(IList<MetaData?>? collection, IEnumerable<int>? indices,
    out IEnumerable<MetaName> conflicts)
  {
    List<MetaData?> subset = new List<MetaData?>();
    // Out-of-range indices are skipped silently. A collection argument is only dereferenced when
    // at least one index is given.
    foreach (int index in indices)
    {
      if (index < 0 || index >= collection!.Count)
        continue;

      subset.Add(collection[index]);
    }

    return FindCommonData(subset, out conflicts);
  }
  /// <summary>
  /// Attempts to find common data amongst an indexed list of <see cref="MetaData"/>.
  /// </summary>
  /// <param name="pears">A list of pears.</param>
  /// <param name="indices">The list of indices to compare within.</param>
  /// <param name="conflicts">Enumeration of names whose values are in conflict across the given pears.</param>
  public static MetaData? FindCommonData(IList<IPear>? pears, IEnumerable<int>? indices,
    out IEnumerable<MetaName> conflicts)
  {
    List<MetaData?> subset = new List<MetaData?>();
    foreach (int index in indices)
    {
      if (index < 0 || index >= pears!.Count)
        continue;

      // A null slot in the pears list is not guarded here. Its Meta is read directly.
      subset.Add(pears[index]!.Meta);
    }

    return FindCommonData(subset, out conflicts);
  }
  /// <summary>
  /// Attempts to find common data amongst an indexed list of <see cref="MetaData"/>.
  /// </summary>
  /// <param name="twig">A twig.</param>
  /// <param name="indices">The list of indices to compare within.</param>
  /// <param name="conflicts">Enumeration of names whose values are in conflict across the given twig.</param>
  public static MetaData? FindCommonData(ITwig twig, IEnumerable<int>? indices,
    out IEnumerable<MetaName> conflicts)
  {
    List<MetaData?> subset = new List<MetaData?>();
    foreach (int index in indices)
    {
      if (index < 0 || index >= twig.LeafCount)
        continue;

      subset.Add(twig.MetaAt(index));
    }

    return FindCommonData(subset, out conflicts);
  }

  /// <summary>
  /// Creates a collection of <see cref="MetaData"/> that is useful for testing.
  /// </summary>
  /// <returns>A non-empty instance of <see cref="MetaData"/>.</returns>
  public static MetaData DebugData()
  {
    // Built through an ImmutableDictionary, so entry order follows the dictionary's enumeration
    // and not the order written here. The Guid and DateTime.Now entries differ on every call.
    ImmutableDictionary<MetaName, MetaValue> dict = ImmutableDictionary<MetaName, MetaValue>.Empty;
    dict = dict.Add(MetaName.Create("Debug", "Primitive", "Boolean1"), true)
               .Add(MetaName.Create("Debug", "Primitive", "Boolean2"), false)
               .Add(MetaName.Create("Debug", "Primitive", "Integer"), 16)
               .Add(MetaName.Create("Debug", "Primitive", "Long"), 9223372036854775808)
               .Add(MetaName.Create("Debug", "Primitive", "Guid"), Guid.NewGuid())
               .Add(MetaName.Create("Debug", "Primitive", "Single1"), 0.5)
               .Add(MetaName.Create("Debug", "Primitive", "Single2"), float.NaN)
               .Add(MetaName.Create("Debug", "Primitive", "Double1"), Math.PI)
               .Add(MetaName.Create("Debug", "Primitive", "Double2"), double.PositiveInfinity)
               .Add(MetaName.Create("Debug", "Primitive", "DateTime1"), DateTime.Now)
               .Add(MetaName.Create("Debug", "Primitive", "DateTime2"), DateTime.MinValue)
               .Add(MetaName.Create("Debug", "Primitive", "TimeSpan1"), TimeSpan.FromDays(4.6))
               .Add(MetaName.Create("Debug", "Primitive", "TimeSpan2"), TimeSpan.FromSeconds(Math.E))
               .Add(MetaName.Create("Debug", "Primitive", "String1"), string.Empty)
               .Add(MetaName.Create("Debug", "Primitive", "String2"), "x")
               .Add(MetaName.Create("Debug", "Primitive", "String3"), "Rutabaga")
               .Add(MetaName.Create("Debug", "Eto", "Color1"), Colors.Maroon)
               .Add(MetaName.Create("Debug", "Eto", "Color2"), Color.FromArgb(255, 155, 0, 255))
               .Add(MetaName.Create("Debug", "Rhino", "Vector1"), Vector3d.XAxis)
               .Add(MetaName.Create("Debug", "Rhino", "Vector2"), new Vector3d(Math.PI, Math.E, Math.Log10(13)))
               .Add(MetaName.Create("Debug", "Rhino", "Point1"), Point3d.Origin)
               .Add(MetaName.Create("Debug", "Rhino", "Point2"), new Point3d(4, 5, 6))
               .Add(MetaName.Create("Debug", "Rhino", "Plane1"), Plane.WorldXY)
               .Add(MetaName.Create("Debug", "Rhino", "Plane2"), Plane.WorldZX)
               .Add(MetaName.Create("Debug", "Rhino", "Transform", "Identity"), Rhino.Geometry.Transform.Identity)
               .Add(MetaName.Create("Debug", "Rhino", "Transform", "Translation"), Rhino.Geometry.Transform.Translation(0.5, 2.5, 7.8));

    return new MetaData(dict.Keys.ToArray(), dict.Values.ToArray());
  }
  /// <summary>
  /// Same as <see cref="DebugData"/> but produces a smaller set of entries that can fit inside a parameter's tooltip.
  /// </summary>
  /// <returns>A non-empty instance of <see cref="MetaData"/>.</returns>
  public static MetaData DebugDataSmall()
  {
    ImmutableDictionary<MetaName, MetaValue> dict = ImmutableDictionary<MetaName, MetaValue>.Empty;
    dict = dict.Add(MetaName.Create("Debug", "Primitive", "Boolean1"), true)
               .Add(MetaName.Create("Debug", "Primitive", "Boolean2"), false)
               .Add(MetaName.Create("Debug", "Primitive", "Integer"), 16)
               .Add(MetaName.Create("Debug", "Primitive", "Long"), 9223372036854775808)
               .Add(MetaName.Create("Debug", "Primitive", "Guid"), Guid.NewGuid())
               .Add(MetaName.Create("Debug", "Primitive", "Single1"), 0.5)
               .Add(MetaName.Create("Debug", "Primitive", "Single2"), float.NaN)
               .Add(MetaName.Create("Debug", "Primitive", "Double1"), Math.PI)
               .Add(MetaName.Create("Debug", "Primitive", "Double2"), double.PositiveInfinity)
               .Add(MetaName.Create("Debug", "Primitive", "Angle"), Angle.FromDegrees(45))
               .Add(MetaName.Create("Debug", "Primitive", "DateTime1"), DateTime.Now)
               .Add(MetaName.Create("Debug", "Primitive", "DateTime2"), DateTime.MinValue)
               .Add(MetaName.Create("Debug", "Primitive", "TimeSpan1"), TimeSpan.FromDays(4.6))
               .Add(MetaName.Create("Debug", "Primitive", "TimeSpan2"), TimeSpan.FromSeconds(Math.E))
               .Add(MetaName.Create("Debug", "Primitive", "String1"), string.Empty)
               .Add(MetaName.Create("Debug", "Primitive", "String2"), "x")
               .Add(MetaName.Create("Debug", "Primitive", "String3"), "Rutabaga");

    return new MetaData(dict.Keys.ToArray(), dict.Values.ToArray());
  }

  /// <summary>
  /// Validation event raised when <see cref="Validate(Grasshopper2.Data.Meta.MetaData?,out string[])"/> is invoked.
  /// <para>Note: validation happens on a per-name basis. Each instance of meta data is tested with all
  /// enumerations on this event. The difference to <see cref="MergeBehaviour"/> is that events only
  /// validate within the same collection, but not across collections like 'merge' does.</para>
  /// </summary>
  public static event EventHandler<MetaDataValidationEventArgs>? ValidationRequired;
  /// <summary>
  /// Determines if a given collection of meta data is valid.
  /// </summary>
  /// <param name="data">The collection of data to test.</param>
  /// <param name="reasonsWhyNotValid">A collection of strings (or empty) that explains the reasons why the meta data is invalid.</param>
  /// <returns><c>true</c> if the meta data is valid, otherwise <c>false</c>.
  /// Note that nulls and empty sets are always considered valid.</returns>
  public static bool Validate(MetaData? data, out string[] reasonsWhyNotValid)
  {
    reasonsWhyNotValid = new string[0];

    // The delegate is copied to a local so subscribers added or removed during validation do not
    // change this run.
    EventHandler<MetaDataValidationEventArgs>? evt = ValidationRequired;
    if (evt is null || data.IsNullOrEmpty())
      return true;

    var subs = evt.GetInvocationList();
    if (subs.Length == 0)
      return true;

    ConcurrentBag<string> bag = new ConcurrentBag<string>();
    for (int k = 0; k < data._keys.Length; k++)
    {
      MetaName name = data._keys[k];
      MetaValue value = data._vals[k];

      MetaDataValidationEventArgs args = new MetaDataValidationEventArgs(name, value, bag);
      // Subscribers run in order for each entry. The first one that adds a reason stops the rest
      // for that entry, so each entry gets at most one reason. Subscribers that flag with a blank
      // reason add nothing, so the next subscriber still runs.
      foreach (var sub in subs)
      {
        int oldCount = bag.Count;
        // DynamicInvoke passes the collection as sender. Exceptions from a handler come back
        // wrapped in TargetInvocationException.
        sub.DynamicInvoke(data, args);
        int newCount = bag.Count;
        if (oldCount != newCount)
          break;
      }
    }

    if (!bag.IsEmpty)
      reasonsWhyNotValid = bag.ToArray();

    // Valid exactly when no subscriber added a non-blank reason.
    return reasonsWhyNotValid.Length == 0;
  }
  #endregion

  /// <summary>
  /// Describes the amount of key-value pairs stored in this collection.
  /// </summary>
  public int Count { get; }
  /// <summary>
  /// Describes the amount of names that can be transformed.
  /// </summary>
  public int TransformableCount { get; }

  /// <summary>
  /// Creates a string representation of this collection of meta data.
  /// <para>Single-entry collections are formatted more tightly, while multi-entry collections
  ///   are formatted in parameter-per-line notation.</para>
  /// </summary>
  /// <returns>Returns a string that represents this instance.</returns>
  public override string ToString()
  {
    StringBuilder builder = new StringBuilder(100);
    builder.Append($"Count: {this.Count}");
    switch (this.Count)
    {
      case 1:
          MetaName key = this._keys[0];
        string one = $"  {key}: {this._vals[0]}";
        builder.Append('{');
        builder.Append(one);
        builder.Append('}');
        break;
      case > 1:
        builder.AppendLine();
        builder.AppendLine("{");
        for (int k = 0; k < this._keys.Length; k++)
          builder.AppendLine($"  {this._keys[k]}: {this._vals[k]}");

        builder.AppendLine("}");
        break;
    }
    return builder.ToString();
  }

  /// <summary>
  /// Creates a formatted string representation of this collection of meta data.
  /// <para>To obtain full control over formatting, one can specify up to three arguments
  ///   that will be placed into the formatted string.</para>
  ///   <para>Argument {0} is the count of key-value pairs in this meta data collection.</para>
  ///   <para>Argument {1} contains the names of all meta data keys.</para>
  ///   <para>Argument {2} contains the name-values associations of all meta data collections.</para>
  /// </summary>
  /// <param name="format">Format to use.</param>
  /// <returns>A formatted string.</returns>
  public string ToString(string format)
  {
    // Names and pairs are only formatted when the format asks for them. Placeholder {0} is always
    // the count.
    string arg1 = format.Contains("{1}") ? FormatNames() : string.Empty;
    string arg2 = format.Contains("{2}") ? FormatNameValuePairs() : string.Empty;

    return string.Format(format, this.Count, arg1, arg2);
  }
  /// <summary>
  /// Formats the list of meta names in this instance as a string.
  /// </summary>
  /// <returns>A formatted string.</returns>
  string FormatNames()
  {
    List<string> names = new List<string>(this.Count);
    foreach (MetaName key in this._keys)
      names.Add(key.ToString()!);

    return string.Join(", ", names);
  }
  /// <summary>
  /// Formats the list of meta names and their values in this instance as a string.
  /// </summary>
  /// <returns>A formatted string.</returns>
  string FormatNameValuePairs()
  {
    List<string> pairs = new List<string>(this.Count);
    for (int e = 0; e < this._keys.Length; e++)
    {
      // Tabs and line feeds in values are encoded, so each pair stays on one line within the
      // comma-separated list.
      string value = this._vals[e].ToString()!.EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);
      pairs.Add($"{this._keys[e]}: {value}");
    }

    return string.Join(", ", pairs);
  }
  /// <summary>
  /// Keys and value.
  /// </summary>
  internal string ToNotation()
  {
    // Entries with an empty value notation are written as "name:" with no trailing space.
    string[] notation = new string[this.Count];
    for (int i = 0; i < this.Count; i++)
    {
      string key = this._keys[i].ToString();
      if (key.IndexOfAny(NotationDelimiters) >= 0)
        key = MetaValue.Quote(key);

      string value = this._vals[i].ToNotation();
      notation[i] = value.Length == 0 ? key + ":" : key + ": " + value;
    }
    return string.Join(", ", notation);
  }
  internal static Parsing.Result<MetaData> ParseNotation(string? text, MetaData? existing)
  {
    text = text ?? string.Empty;
    var names = new List<MetaName>();
    var values = new List<MetaValue>();

    int from = 0;
    int colon = -1;
    int depth = 0;
    char quoting = '\0';
    int quoteStart = 0;

    for (int i = 0; i < text.Length; i++)
    {
      char c = text[i];

      // Inside a quoted run, a backslash skips the next character, so an escaped quote does not
      // end the run. Commas, colons and brackets in the run are ignored.
      if (quoting != '\0')
      {
        if (c == '\\') i++;
        else if (c == quoting) quoting = '\0';
        continue;
      }

      switch (c)
      {
        // A double quote opens a quoted run anywhere, so names can be quoted. A single quote opens
        // one only after the colon, so an apostrophe in an unquoted name stays literal.
        case '"':
        case '\'' when colon >= 0:
          quoting = c; quoteStart = i; break;

        // Brackets are only counted in the value part, and a closing bracket never takes the depth
        // below zero. This keeps commas inside lists or tuples from splitting the pair.
        case '(' or '[' or '{' when colon >= 0: depth++; break;
        case ')' or ']' or '}' when colon >= 0 && depth > 0: depth--; break;

        // Only the first colon of a pair splits name from value. Later colons belong to the value,
        // as in "a: 12:30".
        case ':' when colon < 0: colon = i; break;

        // A top-level comma ends a pair. The colon is reset so the next pair looks for its own
        // first colon.
        case ',' when depth == 0:
          var error = ParsePair(from, i, colon);
          if (error is not null) return error;
          from = i + 1;
          colon = -1;
          break;
      }
    }

    // An open quote at the end of the text fails the whole parse. The error span runs from the
    // opening quote to the end of the text.
    if (quoting != '\0')
      return Parsing.Result<MetaData>.Fail($"Unterminated text, missing closing {quoting}.", text, quoteStart, text.Length);

    {
      var error = ParsePair(from, text.Length, colon);
      if (error is not null) return error;
    }

    // Blank input parses to the shared Empty instance rather than a new empty one.
    if (names.Count == 0)
      return Parsing.Result<MetaData>.Succeed(Empty, text);

    return Parsing.Result<MetaData>.Succeed(new MetaData(names.ToArray(), values.ToArray()), text);

    // Returns null on success or on an all-whitespace span, and a failed result otherwise. The
    // names and values lists are only added to on success.
    Parsing.Result<MetaData>? ParsePair(int from, int after, int colon)
    {
      // Trim whitespace
      int start = from, end = after;
      Trim(ref start, ref end);
      // Whitespace-only segments are skipped, so "a: 1, , b: 2" yields two entries.
      if (start == end)
        return null;

      if (colon < 0)
        return Parsing.Result<MetaData>.Fail("Expected a name and a value separated by a colon. Text containing commas must be quoted.", text, start, end);

      // Parse name: trim whitespace, check for empty
      int nameStart = from, nameEnd = colon;
      Trim(ref nameStart, ref nameEnd);
      if (nameStart == nameEnd)
        return Parsing.Result<MetaData>.Fail("Missing name in front of the colon.", text, colon, colon + 1);

      string nameText = text[nameStart..nameEnd];
      // The name was trimmed and checked for length above, so index 0 exists.
      bool quoted = nameText[0] == '"';
      if (quoted)
      {
        if (!TryUnquote(nameText, out nameText!))
          return Parsing.Result<MetaData>.Fail("A quoted name must end in a closing quote.", text, nameStart, nameEnd);
      }

      var nameResult = MetaName.TryParse(nameText!);
      if (!nameResult.Success)
      {
        // Positions inside an unquoted name map straight onto the source text. After unquoting and
        // unescaping they no longer do, so the error covers the whole quoted name instead.
        if (quoted)
          return Parsing.Result<MetaData>.Fail(nameResult.Error!, text, nameStart, nameEnd);

        return Parsing.Result<MetaData>.Fail(nameResult.Error!, text, nameStart + nameResult.Start, nameStart + nameResult.After);
      }

      // Duplicate names are rejected here, because the private constructor that builds the result
      // does not check for them.
      foreach (var name in names)
      {
        if (name == nameResult.Value)
          return Parsing.Result<MetaData>.Fail($"The name '{nameResult.Value}' occurs more than once.", text, nameStart, nameEnd);
      }

      // Parse value
      var value = existing is null ? MetaValue.Null : existing[nameResult.Value];
      var valueResult = MetaValue.ParseNotation(text.Substring(colon + 1, after - colon - 1), value);
      if (!valueResult.Success)
        return Parsing.Result<MetaData>.Fail(valueResult.Error!, text, colon + 1 + valueResult.Start, colon + 1 + valueResult.After);

      names.Add(nameResult.Value);
      values.Add(valueResult.Value!);

      return null;
    }

    // Helper to trim whitespace on both ends (modifies ref params)
    void Trim(ref int from, ref int after)
    {
      while (from < after && char.IsWhiteSpace(text[from])) from++;
      while (after > from && char.IsWhiteSpace(text[after - 1])) after--;
    }
  }
  /// <summary>
  /// Handles quoted text, including escaped quotes.
  /// </summary>
  static bool TryUnquote(string text, out string? content)
  {
    var sb = new StringBuilder(text.Length);
    for (int i = 1; i < text.Length; i++)
    {
      char c = text[i];
      // A backslash as the very last character has nothing to escape, so it is taken literally.
      if (c == '\\' && i + 1 < text.Length)
      {
        i++;
        switch (text[i])
        {
          case 'n': sb.Append('\n'); break;
          case 'r': sb.Append('\r'); break;
          case 't': sb.Append('\t'); break;
          case '0': sb.Append('\0'); break;
          // Any other escaped character, including a quote or a backslash, is kept as it is.
          default: sb.Append(text[i]); break;
        }
        continue;
      }
      if (c == '"')
      {
        content = sb.ToString();
        return i == text.Length - 1;
      }
      sb.Append(c);
    }
    content = null;
    return false;
  }

  #region Name and values
  /// <summary>
  /// Returns all names stored in this collection.
  /// </summary>
  /// <returns>Enumeration of all names.</returns>
  public IEnumerable<MetaName> Names()
  {
    return this._keys;
  }
  /// <summary>
  /// Returns all names stored in this collection that match a pattern.
  /// </summary>
  /// <param name="pattern">The pattern to test against, e.g. 'Geometry' or 'Geometry.*' or '*.Id'.</param>
  /// <returns>Enumeration of all names.</returns>
  public IEnumerable<MetaName> Names(string pattern)
  {
    foreach (MetaName name in this._keys)
    {
      if (name.Match(pattern))
        yield return name;
    }
  }
  /// <summary>
  /// Returns all transformable names stored in this collection.
  /// </summary>
  public IEnumerable<MetaName> TransformableNames()
  {
    foreach (MetaName name in this._keys)
    {
      if (name.IsTransformable)
        yield return name;
    }
  }

  /// <summary>
  /// Enumerates all meta values whose names match the given pattern.
  /// </summary>
  /// <param name="meta">The meta instance to query.</param>
  /// <param name="pattern">The pattern to query for.</param>
  internal static IEnumerable<MetaValue> ValuesByPattern(MetaData? meta, string pattern)
  {
    if (meta is null || meta.Count == 0)
      yield break;

    for (int i = 0; i < meta._keys.Length; i++)
    {
      if (meta._keys[i].Match(pattern))
        yield return meta._vals[i];
    }
  }

  #endregion

  #region Overrides
  /// <inheritdoc />
  public override int GetHashCode()
  {
    // An empty collection hashes to 0 without caching. This is consistent with Equals treating all
    // empty collections as equal.
    if (this._keys.Length == 0)
      return 0;

    // The hash is computed lazily and cached. Zero means "not yet computed", so a computed zero is
    // stored as 1 to keep it from being recomputed.
    if (this._hash == 0)
    {
      // Entries are combined with XOR, so the hash does not depend on entry order. That matches
      // Equals, which matches entries by name regardless of position.
      int hash = this._keys.Length;
      for (int k = 0; k < this._keys.Length; k++)
      {
        int kh = this._keys[k].GetHashCode();
        int vh = this._vals[k].GetHashCode();
        int h = 59;
        h = h * 67 + kh;
        h = h * 83 + vh;
        hash = hash ^ h;
      }
      if (hash == 0)
        hash = 1;
      this._hash = hash;
    }

    return this._hash;
  }
  #endregion

  #region Immutable operations

  /// <summary>
  /// Merges this meta data with another collection of meta data, resulting in a new collection of
  /// meta data that features unique names.
  /// </summary>
  /// <param name="other">Collection to merge with. If the other collection is null or empty, the original instance will be returned.</param>
  /// <param name="mergeBehaviour">Determines the behaviour of the merge operation when there's an overlap between both collections
  ///   in terms of names: If the value of the name matches the existing value, the behaviour given here has no effect. 
  ///   For differing values under identical names the behaviour is applied.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, unless one of the two is null or empty.</returns>
  public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour)
    => this.Merge(other, mergeBehaviour, out _, out _);
  /// <summary>
  /// Merges this meta data with another collection of meta data, resulting in a new collection of
  /// meta data that features unique names.
  /// </summary>
  /// <param name="other">Collection to merge with. If the other collection is null or empty, the original instance will be returned.</param>
  /// <param name="mergeBehaviour">Determines the behaviour of the merge operation when there's an overlap between both collections
  ///   in terms of names: If the value of the name matches the existing value, the behaviour given here has no effect. 
  ///   For differing values under identical names the behaviour is applied.</param>
  /// <param name="identicals">Outcome: The amount of non-colliding, identical name-value pairs between the collections.</param>
  /// <param name="collisions">Outcome: The amount of colliding names, i.e. the names are identical but they hold different values.
  /// For example, if this instance has a name called "a" which contains Int32 and the other has a name called "a" that holds String, the
  /// collisions count will be incremented by 1 and <paramref name="mergeBehaviour"/> is applied. For non-identical collections <paramref name="collisions"/>
  /// will be 1 and <paramref name="identicals"/> will be 0.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, unless one of the two is null or empty.</returns>
  public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour, out int identicals, out int collisions)
  {
    identicals = 0;
    collisions = 0;
    // Null or empty on either side returns the other instance unchanged, and both counters stay
    // zero.
    if (other is null || other.Count == 0)
      return this;
    if (this.Count == 0)
      return other;

    var keys = new List<MetaName>(this.Count + other.Count);
    var vals = new List<MetaValue>(this.Count + other.Count);
    // This instance's entries keep their positions. New names from other are appended in other's
    // order.
    keys.AddRange(this._keys);
    vals.AddRange(this._vals);

    for (int k = 0; k < other.Count; k++)
    {
      MetaName key = other._keys[k];
      MetaValue val = other._vals[k];
      // The linear IndexOf makes merging cost roughly the product of the two counts.
      int index = keys.IndexOf(key);
      if (index < 0)
      {
        keys.Add(key);
        vals.Add(val);
      }
      else if (MetaValue.Equals(vals[index], val))
      {
        identicals++;
      }
      else
      {
        switch (mergeBehaviour)
        {
          // Keep only records the collision and keeps the existing value. No exception is raised
          // here.
          case MergeBehaviour.Keep:
            collisions++;
            break;

          case MergeBehaviour.Overwrite:
            collisions++;
            vals[index] = val;
            break;
        }
      }
    }
    return new MetaData(keys.ToArray(), vals.ToArray());
  }
  /// <summary>
  /// Merges this meta data with another collection of meta data, resulting in a new collection of
  /// meta data that features unique names.
  /// </summary>
  /// <param name="other">Collection to merge with. If the other collection is null or empty, the original instance will be returned.</param>
  /// <param name="mergeBehaviour">Determines the behaviour of the merge operation when there's an overlap between both collections
  ///   in terms of names: If the value of the name matches the existing value, the behaviour given here has no effect. 
  ///   For differing values under identical names the behaviour is applied.</param>
  /// <param name="conflicts">A collection of names which are in conflict between both collections.
  /// This conflicting names will then be ignored depending on the <paramref name="mergeBehaviour"/>.
  /// In case of a <see cref="MergeBehaviour.Keep"/> all conflicting names are put into this collection.
  /// In case of an <see cref="MergeBehaviour.Overwrite"/> the collection will contain the names of all
  /// values that have been overwritten.
  /// </param>
  /// <returns>A new instance of <see cref="MetaData"/>, unless one of the two is null or empty.</returns>
  public MetaData Merge(MetaData other, MergeBehaviour mergeBehaviour, out MetaName[] conflicts)
  {
    if (other is null || other.Count == 0)
    {
      conflicts = Array.Empty<MetaName>();
      return this;
    }
    if (this.Count == 0)
    {
      conflicts = Array.Empty<MetaName>();
      return other;
    }

    List<MetaName> keys = new List<MetaName>(this.Count + other.Count);
    List<MetaValue> vals = new List<MetaValue>(this.Count + other.Count);
    List<MetaName> conts = new List<MetaName>();
    keys.AddRange(this._keys);
    vals.AddRange(this._vals);

    for (int k = 0; k < other.Count; k++)
    {
      MetaName key = other._keys[k];
      MetaValue val = other._vals[k];
      int index = keys.IndexOf(key);
      if (index < 0)
      {
        keys.Add(key);
        vals.Add(val);
      }
      else if (!MetaValue.Equals(vals[index], val))
      {
        switch (mergeBehaviour)
        {
          case MergeBehaviour.Keep:
            conts.Add(key);
            break;

          case MergeBehaviour.Overwrite:
            conts.Add(key);
            vals[index] = val;
            break;
        }
      }
    }
    conflicts = conts.ToArray();
    return new MetaData(keys.ToArray(), vals.ToArray());
  }

  /// <summary>
  /// Replacing a value keeps the key array shared with this instance, because both instances are
  /// immutable. Adding a name appends at the end.
  /// </summary>
  MetaData AddInternal(MetaName name, MetaValue value)
  {
    if (name is null)
      throw new ArgumentNullException(nameof(name));
    if (value is null)
      throw new ArgumentNullException(nameof(value));

    for (int k = 0; k < this._keys.Length; k++)
    {
      if (this._keys[k] == name)
      {
        // Name already exists, we need to replace it.
        MetaValue[] newVal = this._vals.Duplicate();
        newVal[k] = value;

        // A replaced key's transformable flag is unchanged, so TransformableCount stays the same.
        return new MetaData(this._keys, newVal);
      }
    }

    // New name, both lists need to be updated.
    return new MetaData(this._keys.Append(name), this._vals.Append(value));
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, bool value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Int32 value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, BigInteger value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, DateTime value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, TimeSpan value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Double value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Angle value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Guid value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, string? value)
  {
    // A null string is stored as an empty string instead of being rejected.
    value ??= string.Empty;
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Color value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Types.Colour.Colour value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Gradient value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Point3d value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Vector3d value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Plane value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="value">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, Transform value)
  {
    return AddInternal(name, value);
  }
  /// <summary>
  /// Adds or replaces a new name and value to this collection and returns a new instance.
  /// </summary>
  /// <param name="name">The name to add or replace.</param>
  /// <param name="array">The value to store.</param>
  /// <returns>A new instance of <see cref="MetaData"/>, which features the new combination of name and value.</returns>
  public MetaData Add(MetaName name, byte[] array)
  {
    // The byte array is duplicated, so later changes by the caller do not reach the stored value.
    return AddInternal(name, array.Duplicate());
  }

  /// <summary>
  /// Adds a a Rhino id.
  /// </summary>
  /// <param name="id">The Rhino id.</param>
  public MetaData AddRhinoId(Guid id)
  {
    return this.Add(StandardNames.Rhino.Id, id);
  }
  /// <summary>
  /// Adds a Rhino id and optionally extracts user strings from Rhino object attributes.
  /// </summary>
  /// <param name="id">The Rhino id.</param>
  /// <param name="attributes">The Rhino object attributes.</param>
  public MetaData AddRhinoId(Guid id, ObjectAttributes? attributes)
  {
    // Under Keep, user strings never overwrite the id, or any name already present.
    MetaData data = this.Add(StandardNames.Rhino.Id, id);
    if (attributes is not null && attributes.UserStringCount > 0)
      data = Merge(MergeBehaviour.Keep, data, attributes.GetUserStrings().ToMetaData());
    return data;
  }
  /// <summary>
  /// Adds a Rhino id and object index.
  /// </summary>
  /// <param name="id">The Rhino id.</param>
  /// <param name="index">The object index.</param>
  public MetaData AddRhinoId(Guid id, int index)
  {
    return this.Add(StandardNames.Rhino.Id, id).Add(StandardNames.Rhino.Index, index);
  }
  /// <summary>
  /// Adds a Rhino id and object index and optionally extracts user strings from Rhino object attributes.
  /// </summary>
  /// <param name="id">The Rhino id.</param>
  /// <param name="index">The object index.</param>
  /// <param name="attributes">The Rhino object attributes.</param>
  public MetaData AddRhinoId(Guid id, int index, ObjectAttributes? attributes)
  {
    MetaData data = this.Add(StandardNames.Rhino.Id, id).Add(StandardNames.Rhino.Index, index);
    if (attributes is not null && attributes.UserStringCount > 0)
      data = Merge(MergeBehaviour.Keep, data, attributes.GetUserStrings().ToMetaData());
    return data;
  }

  public void GetNamesAndValues(out MetaName[] names, out MetaValue[] values)
  {
    // Copies of the arrays are handed out, so callers cannot change this instance's arrays.
    names = this._keys.Duplicate();
    values = this._vals.Duplicate();
  }
  /// <summary>
  /// Gets the entries in this collection. The resulting arrays are clones of this instance's inner array, and
  /// as the arrays only contain strings, no immutability concerns are possible.
  /// </summary>
  /// <param name="names">Outcome: The names array.</param>
  /// <param name="values">Outcome: The values array.</param>
  public void GetNamesAndValues(out string[] names, out string[] values)
  {
    names = this._keys.Convert(k => k.ToString())!;
    values = this._vals.Convert(v => v.ToString())!;
  }

  /// <summary>
  /// Creates a new instance where a particular name has been removed. Note that <paramref name="name"/> must be exact
  /// and wildcard expressions are not supported. Use <see cref="RemovePattern"/> to specify wildcard names.
  /// </summary>
  /// <param name="name">The exact name to remove.</param>
  /// <returns>Returns a new instance of <see cref="MetaData"/> that no longer contains <paramref name="name"/>.
  /// <para>If this instance is empty or the name cannot be found, this instance is returned.</para>
  /// </returns>
  public MetaData Remove(string name)
  {
    return this.Remove(MetaName.Create(name));
  }
  /// <summary>
  /// Creates a new instance where particular names have been removed. Note that <paramref name="names"/> must be exact
  /// and wildcard expressions are not supported. Use <see cref="RemovePattern"/> to specify wildcard names.
  /// </summary>
  /// <param name="names">The names to purge.</param>
  /// <returns>Returns a new instance of <see cref="MetaData"/> that no longer contains any of the <paramref name="names"/>.
  /// <para>If this instance is empty or the name cannot be found, this instance is returned.</para>
  /// </returns>
  public MetaData Remove(params MetaName[] names)
  {
    if (names.IsNullOrEmpty() || this.Count == 0)
      return this;

    List<MetaName> keys = new List<MetaName>(this._keys.Length);
    List<MetaValue> vals = new List<MetaValue>(this._keys.Length);
    for (int k = 0; k < this._keys.Length; k++)
    {
      bool remove = false;
      for (int i = 0; i < names.Length; i++)
      {
        if (this._keys[k] != names[i])
          continue;

        remove = true;
        break;
      }
      if (remove)
        continue;

      keys.Add(this._keys[k]);
      vals.Add(this._vals[k]);
    }
    
    // No changes?
    if (keys.Count == this._keys.Length)
      return this;
    // Last name?
    if (keys.Count == 0)
      return Empty;

    return new MetaData(keys.ToArray(), vals.ToArray());
  }
  /// <summary>
  /// Creates a new instance where all names that match the given pattern have been removed.
  /// </summary>
  /// <param name="pattern">The pattern to test against.</param>
  /// <returns>Returns a new instance of <see cref="MetaData"/> that no longer contains names that match the <paramref name="pattern"/>.
  /// <para>If this instance is empty or no names were removed, this instance is returned.</para>
  /// </returns>
  public MetaData RemovePattern(string pattern)
  {
    if (this.Count == 0)
      return this;

    List<MetaName> keys = new List<MetaName>(this._keys.Length);
    List<MetaValue> vals = new List<MetaValue>(this._keys.Length);
    for (int k = 0; k < this._keys.Length; k++)
    {
      if (this._keys[k].Match(pattern))
        continue;

      keys.Add(this._keys[k]);
      vals.Add(this._vals[k]);
    }

    // No changes?
    if (keys.Count == this._keys.Length)
      return this;
    // Last name?
    if (keys.Count == 0)
      return Empty;

    return new MetaData(keys.ToArray(), vals.ToArray());
  }
  /// <summary>
  /// Creates a new instance where meta data names that are considered transient have been removed.
  /// </summary>
  /// <param name="removeTransient">Set to <c>true</c> if names marked 'transient' are to be removed.</param>
  /// <param name="removeRhinoId">Set to <c>true</c> if 'Rhino.Id' names are to be removed.</param>
  /// <param name="removeUserText">Set to <c>true</c> if 'Record.UserText' names are to be removed.</param>
  /// <returns>Returns a new instance of <see cref="MetaData"/> that features no transient names.
  /// <para>If this instance is empty or no transient names were removed, this instance is returned.</para>
  /// </returns>
  public MetaData RemoveTransient(bool removeTransient = true, bool removeRhinoId = false, bool removeUserText = false)
  {
    if (this.Count == 0)
      return this;

    int removalCount = 0;
    // The filter array is only allocated once the first entry is marked, so the no-op path
    // allocates nothing.
    bool[]? filter = default;
    void Mark(int index)
    {
      filter ??= new bool[this._keys.Length];
      filter[index] = true;
      removalCount++;
    }

    for (int k = 0; k < this._keys.Length; k++)
    {
      // Each entry is marked at most once, because of the continue statements. That keeps
      // removalCount equal to the number of dropped entries.
      if (removeTransient && this._keys[k].IsTransient)
      {
        Mark(k);
        continue;
      }
      if (removeRhinoId && this._keys[k].Equals(StandardNames.Rhino.Id))
      {
        Mark(k);
        continue;
      }
      if (removeUserText && this._keys[k].Equals(StandardNames.Record.UserText))
      {
        Mark(k);
      }
    }
    
    // No changes?
    if (removalCount == 0)
      return this;
    // Last name?
    if (removalCount == this._keys.Length)
      return Empty;

    MetaName[] keys = new MetaName[this._keys.Length - removalCount];
    MetaValue[] vals = new MetaValue[keys.Length];

    int j = 0;
    for (int k = 0; k < this._keys.Length; k++)
    {
      // filter is non-null here, because removalCount > 0 means Mark ran at least once.
      if (filter![k])
        continue;

      keys[j] = this._keys[k];
      vals[j] = this._vals[k];
      j++;
    }

    return new MetaData(keys, vals);
  }

  /// <summary>
  /// Renames a name, or removes a name if the <paramref name="find"/> exists and the <paramref name="replace"/> name also exists.
  /// If the find name does not exist, the same instance is returned.
  /// </summary>
  /// <param name="find">The name to rename.</param>
  /// <param name="replace">The renaming.</param>
  /// <returns>If successful, a new instance of <see cref="MetaData"/>, otherwise the same instance is returned.</returns>
  public MetaData Rename(MetaName find, MetaName replace)
  {
    if (this.Count == 0)
      return this;
    if (find == replace)
      return this;

    int index1 = -1;
    int index2 = -1;
    for (int k = 0; k < this._keys.Length; k++)
    {
      if (this._keys[k] == find)
      {
        index1 = k;
        break;
      }
    }
    if (index1 < 0)
      return this;
    for (int k = 0; k < this._keys.Length; k++)
    {
      if (this._keys[k] == replace)
      {
        index2 = k;
        break;
      }
    }

    MetaName[] names = this._keys.Duplicate();
    // The values array is shared with this instance when only a name changes. It is copied before
    // any change.
    MetaValue[] values = this._vals;

    // The new name's transformable flag is recounted by the private constructor, so
    // TransformableCount may change on rename.
    if (index2 < 0)
      names[index1] = replace;
    else
    {
      // Remove the 1st value in favour for the 2nd.
      values = this._vals.Duplicate();
      values[index2] = this._vals[index1];
      // Remove the old name and value.
      names = names.RemoveAt(index1);
      values = values.RemoveAt(index1);
    }

    return new MetaData(names, values);
  }

  /// <summary>
  /// Creates a new collection of meta data with transformed transformable names
  /// such as <see cref="Plane"/> and <see cref="Point3d"/>.
  /// <para>If <see cref="TransformableCount"/> is zero, this same instance will be returned.</para>
  /// </summary>
  /// <remarks>Some meta data fields cannot be transformed automatically because transformations are
  ///   both expensive and application dependent. Some fields contain tolerances, threshold or other
  ///   magnitude values, while others may choose to skip certain transformations because 
  ///   they handle them in a custom manner.</remarks>
  /// <param name="transform">The transformation to apply.</param>
  /// <returns>Always a new instance or this instance if there's nothing to do.</returns>
  /// <exception cref="InvalidCastException">Thrown when a flagged transformable is not one of the expected/supported types.</exception>
  public MetaData Transform(Transform transform)
  {
    if (this.TransformableCount == 0)
      return this;

    MetaValue[] values = this._vals.Duplicate();
    for (int k = 0; k < this._keys.Length; k++)
    {
      MetaName key = this._keys[k];
      MetaValue val = this._vals[k];
      if (key.IsTransformable)
      {
        switch (val.Type)
        {
          case MetaType.Point:
            val.Get(out Point3d p);
            p.Transform(transform);
            val = p;
            break;
          case MetaType.Vector:
            val.Get(out Vector3d v);
            v.Transform(transform);
            val = v;
            break;
          case MetaType.Plane:
            val.Get(out Plane plane);
            plane.Transform(transform);
            val = plane;
            break;
          case MetaType.Transform:
            val.Get(out Transform xform);
            // The incoming transform is applied after the stored one, as for points, vectors and
            // planes.
            xform = transform * xform;
            val = xform;
            break;
          default:
            throw new InvalidCastException($"Meta-data of type '{val.Type}' cannot be transformed.");
        }
      }
      values[k] = val;
    }

    return new MetaData(this._keys, values);
  }
  /// <summary>
  /// Creates a new collection of meta data with transformed transformable names
  /// such as <see cref="Plane"/> and <see cref="Point3d"/>.
  /// <para>If <see cref="TransformableCount"/> is zero, this same instance will be returned.</para>
  /// </summary>
  /// <remarks>Some meta data fields cannot be transformed automatically because transformations are
  ///   both expensive and application dependent. Some fields contain tolerances, threshold or other
  ///   magnitude values, while others may choose to skip certain transformations because 
  ///   they handle them in a custom manner.</remarks>
  /// <param name="deform">The deformation to apply.</param>
  /// <returns>Always a new instance or this instance if there's nothing to do.</returns>
  /// <exception cref="InvalidCastException">Thrown when a flagged transformable is not one of the expected/supported types.</exception>
  public MetaData Transform(SpaceMorph deform)
  {
    if (this.TransformableCount == 0)
      return this;

    MetaValue[] values = this._vals.Duplicate();
    for (int k = 0; k < this._keys.Length; k++)
    {
      MetaName key = this._keys[k];
      MetaValue val = this._vals[k];
      if (key.IsTransformable)
      {
        switch (val.Type)
        {
          case MetaType.Point:
            val.Get(out Point3d p);
            p = deform.MorphPoint(p);
            val = p;
            break;
          case MetaType.Plane:
            val.Get(out Plane plane);
            deform.Morph(ref plane);
            val = plane;
            break;
          default:
            throw new InvalidCastException($"Meta-data of type '{val.Type}' cannot be deformed.");
        }
      }
      values[k] = val;
    }

    return new MetaData(this._keys, values);
  }
  #endregion

  #region Immutable reads
  /// <summary>
  /// Determines whether a given name is contained in the collection.
  /// </summary>
  /// <remarks>This method should only be used for debugging purposes as it will through an exception under normal circumstances 
  /// when <paramref name="name"/> is null.</remarks>
  /// <param name="name">The name to test.</param>
  /// <returns><c>true</c> if the name is in the collection and <c>false</c> otherwise.</returns>
  public bool ContainsName(MetaName name)
  {
    if (name is null)
      throw new ArgumentNullException(nameof(name));
    for (int k = 0; k < this._keys.Length; k++)
    {
      if (this._keys[k] == name)
        return true;
    }
    return false;
  }
  /// <summary>
  /// Evaluate whether or not <see cref="MetaName"/>s in this instance are matching the given patterns.
  /// </summary>
  /// <param name="patterns">The pattern to test against.</param>
  /// <returns><c>true</c> if any name contained in this collection is matching the pattern. Otherwise <c>false</c>.</returns>
  public bool Matches(params string[] patterns)
  {
    foreach (var name in this._keys)
    {
      for (int i = 0; i < patterns.Length; i++)
      {
        if (name.Match(patterns[i]))
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Retrieval per name.
  /// </summary>
  public MetaValue this[MetaName name]
  {
    // A missing name returns MetaValue.Null, never null. Callers test Type == None to see absence.
    get
    {
      if (name is null)
        throw new ArgumentNullException(nameof(name));

      for (int k = 0; k < this._keys.Length; k++)
      {
        if (this._keys[k] == name)
          return this._vals[k];
      }
      return MetaValue.Null;
    }
  }

  /// <summary>
  /// Tests for inner data instances, and converts the data where a conversion is known.
  /// </summary>
  /// <param name="name">Name to look for.</param>
  /// <param name="value">Instance of the <see cref="IMetaData"/> inner value or, if unsuccessful, the default value.</param>
  /// <typeparam name="T">Expected type.</typeparam>
  /// <returns>True on success, false on failure.</returns>
  public bool Get<T>(MetaName name, out T? value)
  {
    if (name is null)
      throw new ArgumentNullException(nameof(name));

    var v = this[name];
    if (v.Type == MetaType.None)
    {
      value = default;
      return false;
    }

    object? data = v.InternalData;
    if (data is T t1)
    {
      value = t1;
      return true;
    }

    if (v.InternalData is IConvertible l)
    {
      // Some types can be converted, for example from double to float.
      //  Due to the general applicability, generality cost nothing so why 
      //  not try it?
      try
      {
        // ChangeType failures, such as overflow or an unsupported target type, are swallowed, so
        // lookup falls through to the explicit conversions below.
        var obj = System.Convert.ChangeType(v.InternalData, typeof(T))!;
        if (obj is T t2)
        {
          value = t2;
          return true;
        }
      }
      catch
      {
        // ignored
      }
    }

    // Grasshopper -> Eto colours.
    if (typeof(T) == typeof(Color))
    {
      if (v.InternalData is Grasshopper2.Types.Colour.Colour c)
      {
        value = (T?)(object)c.ToEto();
        return true;
      }
    }

    // Numbers
    if (typeof(T) == typeof(BigInteger))
    {
      data = v.InternalData;
      if (data is int z)
      {
        value = (T?)(object)new BigInteger(z);
        return true;
      }
    }
    if (typeof(T) == typeof(Single))
    {
      data = v.InternalData;
      if (data is double d)
      {
        value = (T?)(object)(Single)d;
        return true;
      }
    }
    if (typeof(T) == typeof(int))
    {
      data = v.InternalData;
      if (data is double d)
      {
        // The cast truncates toward zero, so 2.9 becomes 2. Out-of-range doubles give an
        // unspecified int in an unchecked context.
        value = (T?)(object)(int)d;
        return true;
      }
    }

    value = default;
    return false;
  }
  /// <summary>
  /// Tests for inner data instances, and converts the data where a conversion is known.
  /// <para>For cases where there are multiple known ways to describe the same concept, one
  /// can specify the alternate name to test against. If either of the names is successful,
  /// the retrieval is successful.</para>
  /// </summary>
  /// <param name="name">Name to look for.</param>
  /// <param name="alternate">An alternate name that describes  the same concept.</param>
  /// <param name="value">Instance of the <see cref="IMetaData"/> inner value or, if unsuccessful, the default value.</param>
  /// <typeparam name="T">Expected type.</typeparam>
  /// <returns>True on success, false on failure.</returns>
  public bool Get<T>(MetaName name, MetaName alternate, out T? value)
  {
    // The alternate name is only tried when the primary name is missing or not convertible to T.
    if (this.Get<T>(name, out value))
      return true;

    return this.Get<T>(alternate, out value);
  }
  #endregion

  #region Serialisation
  /// <summary>
  /// Any key containing a comma, colon or double quote is quoted by ToNotation, so ParseNotation
  /// can read it back as one name.
  /// </summary>
  static readonly char[] NotationDelimiters = [',', ':', '"'];

  /// <summary>Meta data key.</summary>
  const string IoMetaKey = "μ";
  /// <summary>Meta name key.</summary>
  const string IoNameKey = "n";
  /// <summary>Transformable key.</summary>
  const string IoHashKey = "τ";
  /// <summary>Data item key.</summary>
  const string IoItemKey = "i";
  /// <summary>Data type key.</summary>
  const string IoTypeKey = "t";
  /// <summary>Value key.</summary>
  const string IoValueKey = "v";

  /// <inheritdoc/>
  public void Store(IWriter writer)
  {
    // The current format writes "N" and indexed keys. Loading tells formats apart by whether
    // "Count" or "N" is present, so "Count" must never be written here.
    writer.Integer32((Name)"N", this.Count);

    Name nameKey = new Name(IoNameKey);
    Name namHashKey = new Name(IoHashKey);
    Name typeKey = new Name(IoTypeKey);
    Name valueKey = new Name(IoValueKey);

    int index = -1;
    for (int k = 0; k < this._keys.Length; k++)
    {
      index++;
      writer.StringArray(new Name(nameKey.Label, index), this._keys[k].ToArray());
      // The transformable flag is written only when true. A missing flag reads back as false.
      if (this._keys[k].IsTransformable)
        writer.Boolean(new Name(namHashKey.Label, index), true);

      this._vals[k].StoreEfficient(writer, new Name(typeKey.Label, index), new Name(valueKey.Label, index));
    }
  }

  /// <inheritdoc cref="IStorable"/>
  public MetaData(IReader reader)
  {
    // The older format is checked first. Its entry order follows dictionary enumeration, not the
    // stored order.
    if (reader.HasItem((Name)"Count"))
    {
      ImmutableDictionary<MetaName, MetaValue> dict = Deserialise_pre20250216(reader);
      this._keys = dict.Keys.ToArray();
      this._vals = dict.Values.ToArray();
    }
    else if (reader.HasItem((Name)"N"))
    {
      int count = reader.Integer32((Name)"N");
      Name nameKey = new Name(IoNameKey);
      Name numHashKey = new Name(IoHashKey);
      Name typeKey = new Name(IoTypeKey);
      Name valueKey = new Name(IoValueKey);

      this._keys = new MetaName[count];
      this._vals = new MetaValue[count];

      for (int k = 0; k < count; k++)
      {
        string[]? names = reader.StringArray(new Name(nameKey.Label, k));
        bool hash = false;
        if (reader.HasItem(new Name(numHashKey.Label, k)))
          hash = reader.Boolean(new Name(numHashKey.Label, k));
        // Names are rebuilt together with their stored transformable flag, so TransformableCount
        // below matches what was saved.
        this._keys[k] = MetaName.Create(hash, names);
        this._vals[k] = MetaValue.RestoreEfficient(reader,new Name(typeKey.Label, k), new Name(valueKey.Label, k));
      }
    }
    else
    {
      this._keys = Array.Empty<MetaName>();
      this._vals = Array.Empty<MetaValue>();
    }

    this.Count = this._keys.Length;
    this.TransformableCount = 0;
    foreach (MetaName name in this._keys)
    {
      if (name.IsTransformable)
        this.TransformableCount++;
    }
  }

  static ImmutableDictionary<MetaName, MetaValue> Deserialise_pre20250216(IReader reader)
  {
    int meta = reader.Integer32((Name)"Count");
    if (meta == 0)
      return ImmutableDictionary<MetaName, MetaValue>.Empty;

    // Read each instance.
    Dictionary<MetaName, MetaValue> temp = new Dictionary<MetaName, MetaValue>();
    for (int m = 0; m < meta; m++)
    {
      IReader child = reader.FindReader(new Name(IoItemKey, m));
      if (child is null)
        throw new StorableException($"Missing meta data node at '{IoItemKey}#{m}'.");

      // Old-format names are passed through MetaName.Share. Duplicate names make Dictionary.Add
      // throw.
      MetaName name = MetaName.Share(child.Storable<MetaName>((Name)IoNameKey)!);
      MetaValue value = MetaValue.Restore(child);
      temp.Add(name, value);
    }

    return temp.ToImmutableDictionary();
  }
  #endregion // Serialisation

  /// <summary>
  /// One instance is reused for every subscriber on the same entry. All flagged reasons go into the
  /// bag shared by the whole Validate call.
  /// </summary>
  public sealed class MetaDataValidationEventArgs : EventArgs
  {
    readonly ConcurrentBag<string> _bag;
    public MetaDataValidationEventArgs(MetaName name, MetaValue value, ConcurrentBag<string> bag)
    {
      this.Name = name;
      this.Value = value;
      this._bag = bag ?? throw new ArgumentNullException(nameof(bag));
    }
    /// <summary>
    /// Gets the name of the meta data to be validated.
    /// </summary>
    public MetaName Name { get; }
    /// <summary>
    /// Gets the value of the meta data to be validated.
    /// </summary>
    public MetaValue Value { get; }

    /// <summary>
    /// Flags the event handling as a validation failure. Optionally, one can specify a reason
    /// for the failed validation event.
    /// <para>Each flagged event will add a reason explanation, but only one event must not flag data as invalid.</para>
    /// </summary>
    /// <param name="reason">An optional reason to explain why the given name or value are invalid. 
    /// Multiple subscribers can set different reasons.</param>
    public void FlagAsInvalid(string? reason)
    {
      // Blank or null reasons are dropped. Such a flag neither fails validation nor stops later
      // subscribers.
      if (!string.IsNullOrWhiteSpace(reason))
        this._bag.Add(reason!);
    }
  }
  
  readonly MetaName[] _keys;
  readonly MetaValue[] _vals;
  /// <summary>
  /// Not readonly, because it is the lazily filled hash cache. Zero means not yet computed.
  /// </summary>
  int _hash;
}
