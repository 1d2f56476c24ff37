using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistants;
using Grasshopper.Types.Data;
using Grasshopper.Types.Numeric;
using Grasshopper.UI;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


#nullable enable

namespace Grasshopper.Types.Assistant
{
  /// <summary>
  /// Defines a type assistant base class that implements high level
  /// functionality on a specific type.
  /// </summary>
  /// <typeparam name="T">A type.</typeparam>
  public abstract class TypeAssistant<T> : ITypeAssistant<T>
  {
    #region base class implementation

    /// <summary>
    /// Prepares a new type assistant.
    /// </summary>
    /// <param name="name">The name of the type, usually this is the "untouched" type name, without [Namespace] info but with capitalisation.</param>
    protected TypeAssistant(string name)
    {
      // Whitespace-only names are rejected as well as null, because the stored Name is trimmed and
      // would otherwise end up empty.
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));

      Type = typeof(T);
      Name = name.Trim();

      // Search through implemented methods to find useful overrides.
      Type baseType = typeof(TypeAssistant<T>);

      // Get all public instance methods, in a somewhat pointless effort to minimize risk of false positives.
      var methods = GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

      // Each Zupports flag is fixed once, at construction, by inspecting which virtual members the
      // concrete subclass overrides. Callers check these flags instead of calling a method and
      // getting its default "not supported" result.
      ZupportsLink = IsImplemented(methods, baseType, nameof(Link));
      ZupportsPick = IsImplemented(methods, baseType, nameof(Pick));
      ZupportsReadWrite = IsImplemented(methods, baseType, nameof(Write), nameof(Read));
      ZupportsFullRoundTripping = IsImplemented(methods, baseType, nameof(Format), nameof(Parse));
      // Full and partial round tripping are exclusive. Pick and the formatting helpers try full
      // first, so a partial implementation next to a full one would never be reached.
      ZupportsPartialRoundTripping = IsImplemented(methods, baseType, nameof(FormatPartial), nameof(ParsePartial));
      if (ZupportsFullRoundTripping && ZupportsPartialRoundTripping)
      {
        // When both are present, full round tripping wins. Partial is switched off and the
        // conflict is logged rather than thrown, so a faulty assistant still loads.
        ZupportsPartialRoundTripping = false;
        Diagnostics.Logger.Add(Diagnostics.Level.Error, $"Type assistant for {Name} ought not to implement both full and partial round tripping.");
      }

      // Storables do IO by themselves.
      if ((typeof(T)).IsKindOf(typeof(IStorable)))
        ZupportsReadWrite = true;

      ZupportsDraw = IsImplemented(methods, baseType, nameof(Draw));
      ZupportsBake = IsImplemented(methods, baseType, "Bake");
      ZupportsTransform = IsImplemented(methods, baseType, nameof(Transform));
      ZupportsDeform = IsImplemented(methods, baseType, nameof(Deform));
      ZupportsControlPoints = IsImplemented(methods, baseType, nameof(ControlPointsExtract), nameof(ControlPointsAssign));
      ZupportsLength = IsImplemented(methods, baseType, nameof(Length));
      ZupportsArea = IsImplemented(methods, baseType, nameof(Area));
      ZupportsAreaCentroid = IsImplemented(methods, baseType, nameof(AreaCentroid));
      ZupportsVolume = IsImplemented(methods, baseType, nameof(Volume));
      ZupportsVolumeCentroid = IsImplemented(methods, baseType, nameof(VolumeCentroid));
      ZupportsBoundingBox = IsImplemented(methods, baseType, nameof(BoundingBox));
      ZupportsTransformBox = IsImplemented(methods, baseType, nameof(TransformBox));
      ZupportsClosestPoint = IsImplemented(methods, baseType, nameof(ClosestPoint));
      ZupportsFurthestPoint = IsImplemented(methods, baseType, nameof(FurthestPoint));
    }

    /// <summary>
    /// Returns false as soon as any of the named methods is still declared on the base type,
    /// meaning it was not overridden. So true requires every listed name to be overridden. For
    /// example, Write overridden without Read gives false. Overloads share a name, so one
    /// un-overridden public overload with that name also gives false.
    /// </summary>
    private static bool IsImplemented(IEnumerable<System.Reflection.MethodInfo> methods, Type baseType, params string[] names)
    {
      // GetMethods reports an overridden virtual method with the subclass as its DeclaringType.
      // Only methods left as the base versions still report baseType.
      foreach (var method in methods)
        foreach (string name in names)
          if (method.Name.Equals(name, StringComparison.Ordinal)
            && method.DeclaringType == baseType)
            return false;

      return true;
    }

    /// <summary>
    /// The type that this assistant takes care of.
    /// </summary>
    public Type Type
    {
      get;
    }

    /// <summary>
    /// The name of this type.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// True if this assistant reimplements methods of another type.
    /// </summary>
    public bool IsReimplementation { get; }

    /// <summary>
    /// If this assistant is a reimplementation, this is the base assistant.
    /// </summary>
    public ITypeAssistant? ReimplementationBase { get; }

    /// <summary>
    /// Conversion order: empty or null input, then a pear already of type T, then an item
    /// assignable to T, then Convert.ChangeType. The metadata is carried over in each successful
    /// case.
    /// </summary>
    private static Pear<T> ToPearOfT(IPear pear)
    {
      // Null and empty pears both map to Pear<T>.Null, so the typed overloads never receive a null
      // pear.
      if (pear is null || pear.IsEmpty) return Pear<T>.Null;

      if (pear is Pear<T> typedPear) return typedPear;

      object item = pear.Item;
      if (item is T typedItem) return new Pear<T>(typedItem, pear.Meta);

      // ChangeType throws for items that are not IConvertible or cannot be converted. Those
      // failures are swallowed and end as Pear<T>.Null rather than an exception.
      try
      {
        item = Convert.ChangeType(pear.Item, typeof(T));
        if (item is T lastCast) return new Pear<T>(lastCast, pear.Meta);
      }
      catch { }

      return Pear<T>.Null;
    }

    /// <summary>
    /// Unlike ToPearOfT, this reports a conversion failure by throwing, so ParsePartial through the
    /// interface can throw before any parsing happens.
    /// </summary>
    private static T ToT(object? obj)
    {
      if (obj is T cast) return cast;

      var result = Convert.ChangeType(obj, typeof(T));
      if (result is T cast2)
        return cast2;

      throw new InvalidCastException($"Data of type '{Naming.Format(obj.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}' cannot be converted into type '{Naming.Format<T>(GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower)}'.");
    }

    #region Functionality supported?

    /// <summary>
    /// True if this assistant can be sent to <see cref="Draw"/>.
    /// </summary>
    public bool ZupportsDraw { get; }

    /// <summary>
    /// True if this assistant supports baking.
    /// </summary>
    public bool ZupportsBake { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Link"/>.
    /// </summary>
    public bool ZupportsLink { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Pick"/>.
    /// </summary>
    public bool ZupportsPick { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Read"/> and/or <see cref="Write"/>.
    /// </summary>
    public bool ZupportsReadWrite { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Format"/> and <see cref="Parse"/>.
    /// </summary>
    public bool ZupportsFullRoundTripping { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="FormatPartial"/> and <see cref="ParsePartial"/>.
    /// </summary>
    public bool ZupportsPartialRoundTripping { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Deform"/>.
    /// </summary>
    public bool ZupportsDeform { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Transform"/>.
    /// </summary>
    public bool ZupportsTransform { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="ControlPointsExtract"/> and <see cref="ControlPointsAssign"/>.
    /// </summary>
    public bool ZupportsControlPoints { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="BoundingBox"/>.
    /// </summary>
    public bool ZupportsBoundingBox { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="TransformBox"/>.
    /// </summary>
    public bool ZupportsTransformBox { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Length"/>.
    /// </summary>
    public bool ZupportsLength { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Area"/>.
    /// </summary>
    public bool ZupportsArea { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="AreaCentroid"/>.
    /// </summary>
    public bool ZupportsAreaCentroid { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Volume"/>.
    /// </summary>
    public bool ZupportsVolume { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="VolumeCentroid"/>.
    /// </summary>
    public bool ZupportsVolumeCentroid { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="ClosestPoint"/>.
    /// </summary>
    public bool ZupportsClosestPoint { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="FurthestPoint"/>.
    /// </summary>
    public bool ZupportsFurthestPoint { get; }

    #endregion

    #region basic operations

    /// <summary>
    /// Create an instance of <see cref="IEqualityComparer{T}"/> that calls
    /// <see cref="Same"/> and <see cref="Hash"/> to determine equality between
    /// instances.
    /// </summary>
    /// <returns></returns>
    public IEqualityComparer<T> CreateComparer()
    {
      // Created lazily and cached per assistant instance. Repeated calls return the same comparer
      // object.
      _defaultEqualityComparer
        = _defaultEqualityComparer ?? new DefEqComp(this);

      return _defaultEqualityComparer;
    }

    private IEqualityComparer<T>? _defaultEqualityComparer;
    /// <summary>
    /// Adapts Same and Hash to IEqualityComparer&lt;T&gt; for hashed collections. This only works
    /// if Hash returns equal codes for every pair that Same treats as equal.
    /// </summary>
    private sealed class DefEqComp : IEqualityComparer<T>
    {
      private readonly TypeAssistant<T> _assistant;

      public DefEqComp(TypeAssistant<T> assistant)
      {
        _assistant = assistant;
      }

      bool IEqualityComparer<T>.Equals(T x, T y)
      {
        return _assistant.Same(x, y);
      }

      int IEqualityComparer<T>.GetHashCode(T obj)
      {
        return _assistant.Hash(obj);
      }
    }

    /// <summary>
    /// Creates a copy of an instance.
    /// </summary>
    /// <param name="instance">The instance to copy.</param>
    /// <returns>A copy of the instance.</returns>
    public abstract T Copy(T instance);

    /// <summary>
    /// This field is static, so one cached Comparer&lt;T&gt;.Default is shared by all assistants of
    /// the same T.
    /// </summary>
    private static Comparer<T>? _defaultComparer;
    /// <summary>
    /// Sorts two instances.
    /// </summary>
    /// <param name="a">The first instance to evaluate.</param>
    /// <param name="b">The second instance to evaluate.</param>
    /// <returns>
    /// A signed number indicating the relative values of <paramref name="a" /> and <paramref name="b" />.
    /// <para />- If the return value is less than zero, <paramref name="a" /> is considered to be less than <paramref name="b" />.
    /// <para />- If the return value is zero, <paramref name="a" /> is considered to be equal to <paramref name="b" />.
    /// <para />- If the return value is greater than zero, <paramref name="a" /> is considered to be greater than <paramref name="b" />.
    /// </returns>
    public virtual int Sort(T a, T b)
    {
      // Nulls sort before everything else. Two nulls return 0 through the ReferenceEquals check
      // above.
      if (ReferenceEquals(a, b)) return 0;

      if ((a is null)) return -1;
      if ((b is null)) return 1;

      _defaultComparer
        = _defaultComparer ?? Comparer<T>.Default;

      // Comparer<T>.Default throws at comparison time if T implements neither IComparable<T> nor
      // IComparable. Types like that need Sort overridden.
      return _defaultComparer.Compare(a, b);
    }

    /// <summary>
    /// Determines whether two instances are the same.
    /// </summary>
    /// <param name="a">The first instance to compare.</param>
    /// <param name="b">The second instance to compare.</param>
    /// <returns>True if the instances are the same, false otherwise.</returns>
    public virtual bool Same(T a, T b)
    {
      // If references are same, instances must be the same.
      if (ReferenceEquals(a, b)) return true;

      // If only one reference is null, instances cannot be the same.
      if (a is null || b is null) return false;

      // Unequal hashes end the comparison early. An override of Hash that varies for values Same
      // should treat as equal makes them compare as different.
      if (Hash(a) != Hash(b)) return false;

      #region Readable objects may be persisted

      // Persistable values are compared by their written form, which is deeper than text. Both are
      // written under the same empty name so that only the content differs.
      if (ZupportsReadWrite)
      {
        var nodeA = Node.Create();
        var nodeB = Node.Create();

        Write(nodeA, GrasshopperIO.Name.Empty, a);
        Write(nodeB, GrasshopperIO.Name.Empty, b);

        // This relies on node equality being structural. The written trees are compared, not the
        // node references.
        return nodeA.Equals(nodeB);
      }

      #endregion

      // Last attempt to compare using text.

      var txtA = Text(a);
      // The text comparison is the weakest test. Two distinct values with the same prose text and
      // the same hash count as the same.
      var txtB = Text(b);

      return txtA.Equals(txtB);
    }

    /// <summary>
    /// Gets a prosaic representation of an instance.
    /// </summary>
    /// <param name="instance">The instance to format.</param>
    /// <returns>
    /// A text to use for prosaic purposes. This text should be something that
    /// can be used within sentences for information to the user. Do not use this
    /// text for anything other than display to the user.
    /// </returns>
    public virtual Text Text(T instance)
    {
      if (instance is null)
        return "∅";

      // Falls back to ToString. The false argument is passed through to Prose.Text.Parse
      // unchanged.
      return Prose.Text.Parse(instance.ToString(), false);
    }

    /// <summary>
    /// Calculates a hash code for this instance.
    /// </summary>
    /// <param name="instance">The instance to hash.</param>
    /// <returns>A hash code.</returns>
    public virtual int Hash(T instance)
    {
      // Null hashes to 0, matching the null handling of the non-generic Hash.
      if (instance is null)
        return 0;

      return instance.GetHashCode();
    }

    /// <summary>
    /// Helper for implementing <see cref="Hash"/>. Uses the <see cref="Write(IWriter, Name, T)"/>
    /// method to compute a hash code.
    /// </summary>
    /// <param name="instance">Instance to get a hash code for.</param>
    /// <returns>A hash code.</returns>
    protected int HashUsingWriteMethod(T instance)
    {
      var node = Node.Create();
      // The fixed name "value" keeps hashes comparable across instances. The location name is part
      // of the written node.
      Write(node, "value", instance);
      return node.GetHashCode();
    }

    /// <summary>
    /// Tests an instance for validity.
    /// </summary>
    /// <param name="instance">The instance to validate.</param>
    /// <returns>true if the instance is valid; false if the instance is invalid.</returns>
    public bool Test(T instance)
    {
      return Test(instance, out _);
    }

    /// <summary>
    /// Tests an instance for validity.
    /// </summary>
    /// <param name="instance">The instance to validate.</param>
    /// <param name="invalidReason">If the instance is invalid, an explanation for why it is invalid.</param>
    /// <returns>true if the instance is valid; false if the instance is invalid.</returns>
    public virtual bool Test(T instance, out string? invalidReason)
    {
      // By default every instance is valid, including null.
      invalidReason = null;
      return true;
    }

    #region Formatting and Parsing
    /// <summary>
    /// Formats an instance as text with maximum detail.
    /// </summary>
    /// <param name="instance">The instance to format.</param>
    /// <returns>
    /// The formatted text of the instance, or null if the instance cannot be formatted
    /// as text.
    /// </returns>
    /// <remarks>
    /// Note that the text returned by <see cref="Format"/> might not be appropriate for
    /// display to users. The text is intended as an unambiguous way to persist
    /// instances as text and distribute them with text-based data format like JSON.
    /// For appropriate textual representations of instances for display to users
    /// use <see cref="Text"/>.
    /// </remarks>
    public virtual string Format(T instance)
    {
      // The null default doubles as "cannot format". Callers such as FormatLazy replace null with
      // an empty string.
      return default;
    }

    /// <summary>
    /// Parses text to create an instance.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <param name="instance">The instance created from the text, or null if parsing failed.</param>
    /// <param name="failure">An error message explaining why the parsing failed, or null if parsing succeeded.</param>
    /// <returns>true if the instance could be created from the text; false if the text could not be parsed.</returns>
    /// <remarks>
    /// The inverse of this method is <see cref="Format"/>.
    /// </remarks>
    public virtual bool Parse(string text, out T instance, [NotNullWhen(false)] out ParseFailure failure)
    {
      // The default always fails. The failure message names the type so the user can see which
      // data could not be parsed.
      instance = default;
      failure = new ParseFailure($"Data of type '{Name}' cannot be created from text.");
      return false;
    }

    /// <summary>
    /// Formats an instance as text with limited detail.
    /// </summary>
    /// <param name="instance">The instance to format, not null.</param>
    /// <returns>
    /// The text of the instance, or null if the instance contains details that it
    /// cannot represent this form.
    /// </returns>
    public virtual string FormatPartial(T instance)
    {
      return default;
    }

    /// <summary>
    /// Parses text to modify an instance.
    /// </summary>
    /// <param name="text">The text to parse containing partial data to parse.</param>
    /// <param name="existing">A existing instance to modify.</param>
    /// <param name="instance">The existing instance modified with the partial data of <paramref name="text"/>, or null if parsing failed.</param>
    /// <param name="failure">An error message explaining why the parsing failed, or null if parsing succeeded.</param>
    /// <returns>true if the instance could be modified with the text; false if the text could not be parsed.</returns>
    /// <remarks>
    /// The inverse of this method is <see cref="FormatPartial"/>.
    /// </remarks>
    public virtual bool ParsePartial(string text, T existing, out T instance, [NotNullWhen(false)] out ParseFailure failure)
    {
      instance = default;
      failure = new ParseFailure($"Data of type '{Name}' cannot be modified via text.");
      return false;
    }

    /// <summary>
    /// Gets an instance of number formats.
    /// </summary>
    /// <param name="minDecimals">Minimum number of visible decimals.</param>
    /// <param name="maxDecimals">Maximum number of visible decimals.</param>
    /// <returns>A number format.</returns>
    private static NumberFormat StandardFormat(int minDecimals, int maxDecimals)
    {
      // Fraction and exponent digits use the same bounds. For example, StandardFormat(1, 4) shows
      // at least 1 and at most 4 decimals.
      return new NumberFormat(false, false, false, false, false, minDecimals, maxDecimals, false, minDecimals, maxDecimals);
    }

    /// <summary>
    /// Gets a low precision number format.
    /// </summary>
    protected static readonly NumberFormat _formatLow = StandardFormat(1, 4);

    /// <summary>
    /// Gets a mid precision number format.
    /// </summary>
    protected static readonly NumberFormat _formatMid = StandardFormat(1, 6);

    /// <summary>
    /// Gets a high precision number format.
    /// </summary>
    protected static readonly NumberFormat _formatHigh = StandardFormat(2, 9);

    /// <summary>
    /// Gets a short explanation for when text cannot be parsed into a new
    /// instance of this type. Example: "Notation does not represent an area."
    /// </summary>
    protected string ParseFromScratchFailure
    {
      get
      {
        // Name is lowered and given its article. For a Name of "Area" this builds "Notation does
        // not represent an area."
        return $"Notation does not represent {Prose.DefaultArticle(Name)} {Name.ToLowerInvariant()}.";
      }
    }

    /// <summary>
    /// Gets a short explanation for when text cannot be parsed into a
    /// modification of an existing instance of this type. Example: "Notation
    /// does not describe a valid modification of an area."
    /// </summary>
    protected string ParseFromExistingFailure
    {
      get
      {
        return $"Notation does not describe a valid modification of {Prose.DefaultArticle(Name)} {Name.ToLowerInvariant()}.";
      }
    }

    /// <summary>
    /// Holds a value in a key holder.
    /// </summary>
    protected sealed class SingularValue<TV>
    {
      /// <summary>
      /// Prepares a new instance of <see cref="SingularValue{TV}"/>.
      /// </summary>
      public SingularValue(TV initial, ParsingMethod method)
      {
        this.Value = initial;
        // Exactly one of the two parser delegates is set, depending on which constructor was used.
        // Assign relies on this to choose between them.
        _methodA = method ?? throw new ArgumentNullException(nameof(method));
      }

      /// <summary>
      /// Prepares a new instance of <see cref="SingularValue{TV}"/>.
      /// </summary>
      public SingularValue(TV initial, ParsingMethodWithFailure method)
      {
        this.Value = initial;
        _methodB = method ?? throw new ArgumentNullException(nameof(method));
      }

      /// <summary>
      /// Prepares a singular double value.
      /// </summary>
      public static SingularValue<double> Create(double initial)
      {
        // Uses the add-on's own number parser rather than double.Parse.
        return new SingularValue<double>(initial, ParseNumber);
      }

      private static bool ParseNumber(string text, out double value)
      {
        return Maths.Parse(text, out value);
      }

      /// <summary>
      /// Prepares a singular angle value.
      /// </summary>
      public static SingularValue<Angle> Create(Angle initial)
      {
        return new SingularValue<Angle>(initial, ParseAngle);
      }

      private static bool ParseAngle(string text, out Angle value)
      {
        return Angle.TryParse(text, out value);
      }

      /// <summary>
      /// Prepares a singular interval value.
      /// </summary>
      public static SingularValue<Interval> Create(Interval initial)
      {
        return new SingularValue<Interval>(initial, ParseInterval);
      }

      private static bool ParseInterval(string text, out Interval value)
      {
        // Succeeds only when the interpreter recognises the text as an interval and produces an
        // Interval. Any other parser match is treated as a failure.
        if (Parameters.Special.ValueObject.Interpret
        (text, Parameters.Special.Parser.Intervals, out object r)
        == Parameters.Special.Parser.Intervals && r is Interval i)
        {
          value = i;
          return true;
        }

        value = default;
        return false;
      }

      /// <summary>
      /// Prepares a singular point value.
      /// </summary>
      public static SingularValue<Point3d> Create(Point3d initial)
      {
        return new SingularValue<Point3d>(initial, ParsePoint);
      }

      private static bool ParsePoint(string text, out Point3d value, out ParseFailure failure)
      {
        return Point3TypeAssistant.TryParse(text, out value, out failure);
      }

      /// <summary>
      /// Defines a method to parse a text into an instance or a single field
      /// of a partial instance with a value.
      /// </summary>
      public delegate bool ParsingMethod(string text, out TV value);

      /// <summary>
      /// Defines a method to parse a text into an instance or a single field
      /// of a partial instance with a value, that also outputs a failure when
      /// the parsing fails.
      /// </summary>
      public delegate bool ParsingMethodWithFailure(string text, out TV value, out ParseFailure failure);
      private readonly ParsingMethod _methodA;
      private readonly ParsingMethodWithFailure _methodB;

      /// <summary>
      /// The current key of the <see cref="Key"/> &amp; <see cref="Value"/> pair.
      /// </summary>
      public string Key
      {
        // Null until the first successful Assign. Afterwards it holds the fragment key exactly as
        // written.
        get; private set;
      }

      /// <summary>
      /// If true, <see cref="Assign"/> has been successfully invoked for a fragment
      /// of this instance.
      /// </summary>
      public bool HasValue
      {
        get
        {
          // This depends only on the key. OverrideValue changes Value but leaves HasValue false.
          return Key != null;
        }
      }

      /// <summary>
      /// Holds current value.
      /// </summary>
      public TV Value { get; private set; }

      /// <summary>
      /// Assigns the partial value by external force.
      /// </summary>
      public void OverrideValue(TV value)
      {
        // Does not set Key, so a later Assign is still accepted and overwrites this value.
        this.Value = value;
      }

      /// <summary>
      /// Assigns a new fragment value. Has built-in error handling. If this returns false, failure is a value.
      /// </summary>
      /// <param name="fragment">The fragment to parse.</param>
      /// <param name="failure">An explanation of failed assignment.</param>
      /// <returns>True if the assignment was successful, false if not.</returns>
      public bool Assign(KeyValueFragment fragment, out ParseFailure? failure)
      {
        TV value;

        // Already assigned?
        if (Key != null)
        {
          if (string.Equals(Key, fragment.Key, StringComparison.OrdinalIgnoreCase))
            failure = new ParseFailure($"Only one '{fragment.Key}' element is allowed per notation.", fragment.KeyStart, fragment.ValueEnd);
          else
          {
            string a = Prose.DefaultArticle(fragment.Key);
            string e = Prose.DefaultArticle(Key);
            // Both failure messages span from the fragment's KeyStart to its ValueEnd, so the
            // whole element is highlighted.
            failure = new ParseFailure($"Notation may not contain both {e} '{Key}' and {a} '{fragment.Key}' element.", fragment.KeyStart, fragment.ValueEnd);
          }

          return false;
        }

        // The plain parser cannot explain a failure, so a generic message is built here that
        // covers the whole element.
        if (_methodA != null)
        {
          // Parse the value, or fail with a specific message.
          if (!_methodA(fragment.Value, out value))
          {
            failure = new ParseFailure($"The '{fragment.Value}' notation does not represent a valid value.", fragment.KeyStart, fragment.ValueEnd);
            return false;
          }
        }
        else if (!_methodB(fragment.Value, out value, out failure))
        {
          // The failure-reporting parser only sees the value text. Adding ValueStart moves its
          // failure to the value's position within the whole notation.
          failure = failure + fragment.ValueStart;
          return false;
        }

        // Key and Value are set only on success. A failed Assign leaves the previous state
        // untouched.
        this.Key = fragment.Key;
        this.Value = value;
        failure = null;
        return true;
      }
    }
    #endregion
    #endregion
    #region ui

    /// <summary>
    /// Describes an instance as primary prosaic text.
    /// </summary>
    /// <param name="pear">The instance to describe.</param>
    /// <returns>The formatted text of the instance.</returns>
    /// <remarks>
    /// If formatting is computationally expensive, do not use this method for
    /// generating the text. This method should be fast because it is evaluated often.
    /// </remarks>
    public abstract string DescribePrimary(Pear<T> pear);

    /// <summary>
    /// Describes an instance as secondary prosaic text.
    /// </summary>
    /// <param name="pear">The instance to describe.</param>
    /// <returns>
    /// Some formatted text of the instance, providing more details about the
    /// instance, or an empty string if there are no secondary details.
    /// </returns>
    /// <remarks>
    /// This method may be slow and compute-intensive. This method is expected to be
    /// used for generating tooltips on graphical user interfaces.
    /// </remarks>
    public virtual string DescribeSecondary(Pear<T> pear)
    {
      return string.Empty;
    }

    /// <summary>
    /// Generates a human readable representation of the instance.
    /// </summary>
    /// <param name="pear">Instance to generate a display proxy of.</param>
    /// <returns>Display proxy.</returns>
    public virtual IDisplayProxy Show(Pear<T> pear)
    {
      // The proxy gets lazy descriptions, which respect the SlowDescription attribute on the
      // assistant's type.
      return new DefaultDescriptionDisplayProxy<T>(pear, this.DescribeLazyBoth(pear));
    }

    /// <summary>
    /// Creates an instance of this type from scratch. Is expected to show some kind
    /// of UI and allow the user to pick a valid value.
    /// </summary>
    /// <param name="existing">
    /// An existing instance of this type to modify, or null if no existing instance
    /// is available.
    /// </param>
    /// <param name="pear">
    /// The picked instance, or null if the user cancelled the picking operation.
    /// </param>
    /// <returns>True upon success, false upon failure.</returns>
    public virtual bool Pick(Pear<T> existing, out Pear<T> pear)
    {
      // With nothing to start from, the edit box opens empty. Format may also return null here if
      // it is not overridden.
      var text = string.Empty;

      // If an existing instance is available, format it as the initial text.
      if (!existing.IsEmpty)
        text = Format(existing.Item);

      if (ZupportsFullRoundTripping)
      {
        // If the dialog is cancelled or the text fails to parse, execution falls through to the
        // empty result. The parse failure is not shown to the user.
        if (Rhino.UI.Dialogs.ShowEditBox("New Value", $"Specify a new {Name} value.", text, false, out string text2) && Parse(text2, out T instance, out var failure))
        {
          pear = new Pear<T>(instance);
          return true;
        }
      }
      else if (ZupportsPartialRoundTripping)
      {
        // Partial editing needs an existing value to modify. It is skipped when there is no
        // starting text, which includes an empty existing pear.
        if (!string.IsNullOrEmpty(text) && Rhino.UI.Dialogs.ShowEditBox("New Value", $"Specify a modified {Name} value.", text, false, out string text3) && ParsePartial(text3, existing.Item, out T instance2, out var failure))
        {
          pear = new Pear<T>(instance2);
          return true;
        }
      }

      // Not supported or user cancelled.
      pear = Garden.PearEmpty<T>();
      return false;
    }

    /// <summary>
    /// Tries to re-establish a potential existing link between a Grasshopper instance and its Rhino reference, if any.
    /// </summary>
    /// <param name="existing">An existing instance to relink.</param>
    /// <param name="relinked">A new instance, without a reference, or null if link was not supported or no link existed.</param>
    /// <param name="document">The context document.</param>
    /// <returns>True if a link was re-established, false if not.</returns>
    public virtual bool Link(Pear<T> existing, out IPear? relinked, RhinoDoc document)
    {
      // By default the input pear is passed back unchanged, even though the method reports that no
      // link was made.
      relinked = existing;
      return false;
    }
    #endregion
    #region io

    /// <summary>
    /// Writes the content of an instance of this type to the
    /// <see cref="IWriter"/> as the specified <paramref name="location"/>.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="location"></param>
    /// <param name="instance"></param>
    /// <returns>True on success, false on failure.</returns>
    public virtual bool Write(IWriter writer, Name location, T instance)
    {
      // Storables write themselves. Any other type must override Write, or the default reports
      // false.
      if ((typeof(T)).IsKindOf(typeof(IStorable)))
      {
        writer.Storable(location, (IStorable)instance);
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Reads the content of an instance of this type from the <see cref="IReader"/>
    /// at the specified <paramref name="location"/>.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="location"></param>
    /// <param name="instance"></param>
    /// <returns>True if the operation finished successfully, otherwise false.</returns>
    public virtual bool Read(IReader reader, Name location, out T instance)
    {
      if ((typeof(T)).IsKindOf(typeof(IStorable)))
      {
        var storable = reader.Storable(location);
        // If the stored object is not a T, for example a different storable type, reading fails
        // rather than throwing.
        if (storable is T cast)
        {
          instance = cast;
          return true;
        }
      }

      instance = default;
      return false;
    }
    #endregion
    #region geometry

    /// <summary>
    /// Extracts geometry that represents this instance.
    /// </summary>
    /// <param name="pear">The instance to draw.</param>
    /// <returns>An enumeration of geometry, or null.</returns>
    public virtual IEnumerable<GeometryBase>? ToGeometry(Pear<T> pear)
    {
      return default;
    }

    /// <summary>
    /// Draws an instance using the display conduit provided.
    /// </summary>
    /// <param name="pear">An instance of this type to draw.</param>
    /// <param name="bag">A drawing conduit.</param>
    public virtual void Draw(Pear<T> pear, PreviewBag bag)
    {
    }

    /// <summary>
    /// Modifies the bake attributes that are used to add to the document.
    /// </summary>
    /// <param name="pear">The value being baked.</param>
    /// <param name="document">The document that the value is being added to.</param>
    /// <param name="initial">Initial object attributes to modify.</param>
    /// <returns>A modifed object attributes instance. or <paramref name="initial" /> if no modifications were made.</returns>
    public virtual ObjectAttributes ModifyBakeAttributes(Pear<T> pear, RhinoDoc document, ObjectAttributes initial)
    {
      return initial;
    }

    /// <summary>
    /// Applies a transformation to an instance.
    /// </summary>
    /// <param name="instance">The instance to transform.</param>
    /// <param name="matrix">The transformation to apply.</param>
    /// <returns>A modified instance, or null at failure.</returns>
    public virtual object? Transform(T instance, Transform matrix)
    {
      return default;
    }

    /// <summary>
    /// Applies a transformation to an entire space.
    /// </summary>
    /// <param name="instance">The instance to transform.</param>
    /// <param name="morph">The transformation to apply.</param>
    /// <returns>A modified instance, or null at failure.</returns>
    public virtual object? Deform(T instance, SpaceMorph morph)
    {
      return default;
    }

    /// <summary>
    /// Exports the control points of an instance.
    /// </summary>
    /// <param name="instance">The input instance.</param>
    /// <returns>An array of control points.</returns>
    /// <exception cref="ArgumentNullException">Instance cannot be null.</exception>
    /// <exception cref="InvalidOperationException">Instance contains invalid reference(s).</exception>
    public virtual ControlPoint[] ControlPointsExtract(T instance)
    {
      return Array.Empty<ControlPoint>();
    }

    /// <summary>
    /// Assigns control points to an instance.
    /// </summary>
    /// <param name="instance">The instance to augment.</param>
    /// <param name="points">A collection of control points.</param>
    /// <returns>An augmented instance.</returns>
    /// <exception cref="ArgumentNullException">An input argument is <see langword="null" />.</exception>
    /// <exception cref="ArgumentException">Control point array contains too few data, or too many data.</exception>
    /// <exception cref="InvalidOperationException">Instance already has control points, or control points array is not homogeneous.</exception>
    public virtual object? ControlPointsAssign(T instance, ControlPoint[] points)
    {
      return default;
    }
    #endregion
    #region utility

    /// <summary>
    /// Gets a bounding box for the instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <returns>A bounding box.</returns>
    public virtual BoundingBox BoundingBox(T instance)
    {
      // Unset signals that no box is available. Callers should check ZupportsBoundingBox or the
      // box's validity.
      return Rhino.Geometry.BoundingBox.Unset;
    }

    /// <summary>
    /// Apply a transformation to a local bounding box.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="transformation">The transformation to apply.</param>
    /// <returns>A transformed bounding box.</returns>
    public virtual BoundingBox TransformBox(T instance, Transform transformation)
    {
      return Rhino.Geometry.BoundingBox.Unset;
    }

    /// <summary>
    /// Gets the perimeter or length of an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="length">The length of the instance.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool Length(T instance, out double length)
    {
      length = default;
      return false;
    }

    /// <summary>
    /// Gets the area of an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="area">The area of the instance.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool Area(T instance, out double area)
    {
      area = default;
      return false;
    }

    /// <summary>
    /// Gets the volume of an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="volume">The volume of the instance.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool Volume(T instance, out double volume)
    {
      volume = default;
      return false;
    }

    /// <summary>
    /// Evaluates the area and centroid of an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="area">The area of the instance.</param>
    /// <param name="centroid">The centroid of the instance.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool AreaCentroid(T instance, out double area, out Point3d centroid)
    {
      area = default;
      // On failure the centroid falls back to the world origin, not to an unset point.
      centroid = Point3d.Origin;
      return false;
    }

    /// <summary>
    /// Evaluates the volume and centroid of an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="volume">The volume of the instance.</param>
    /// <param name="centroid">The centroid of the instance.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool VolumeCentroid(T instance, out double volume, out Point3d centroid)
    {
      volume = default;
      centroid = Point3d.Origin;
      return false;
    }

    /// <summary>
    /// Evaluates the closest point to <paramref name="locus"/> on an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="locus">The point to test distance against.</param>
    /// <param name="site">A 3D point that is closest to locus.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool ClosestPoint(T instance, Point3d locus, out Point3d site)
    {
      // On failure the locus itself is returned as the site, so the out value is always a real
      // point.
      site = locus;
      return false;
    }

    /// <summary>
    /// Evaluates the furthest point to <paramref name="locus"/> on an instance.
    /// </summary>
    /// <param name="instance">The instance to evaluate.</param>
    /// <param name="locus">The point to test distance against.</param>
    /// <param name="site">A 3D point that is furthest to locus.</param>
    /// <returns>True on success, false if this operation is not supported for this <see cref="Type"/>.</returns>
    public virtual bool FurthestPoint(T instance, Point3d locus, out Point3d site)
    {
      site = locus;
      return false;
    }
    #endregion
    #endregion
    #region reified impl
    #region 1 general
    /// <summary>
    /// The non-generic members cast to T directly. An instance of the wrong type throws
    /// InvalidCastException here instead of being converted as ToPearOfT does.
    /// </summary>
    int ITypeAssistant.Hash(object? instance)
    {
      return instance is null
        ? 0
        : Hash((T)instance);
    }

    bool ITypeAssistant.Test(object instance)
    {
      return Test((T)instance);
    }

    bool ITypeAssistant.Test(object instance, out string? invalidReason)
    {
      return Test((T)instance, out invalidReason);
    }

    Text ITypeAssistant.Text(object? instance)
    {
      if (instance is null)
        return "∅";

      return Text((T)instance);
    }

    int ITypeAssistant.Sort(object? a, object? b)
    {
      // On object parameters, == compares references, matching ReferenceEquals in the generic
      // Sort.
      if (a == b) return 0;

      if (a is null) return -1;
      if (b is null) return 1;

      return Sort((T)a, (T)b);
    }

    bool ITypeAssistant.Same(object? a, object? b)
    {
      // If references are same, instances must be the same.
      if (a == b) return true;

      // If only one reference is null, instances cannot be the same.
      if (a is null || b is null) return false;

      return Same((T)a, (T)b);
    }

    object? ITypeAssistant.Copy(object? instance)
    {
      // The direct cast of null to a value type T throws. For reference types null reaches Copy.
      return Copy((T)instance);
    }
    #endregion
    #region 2 operations
    bool ITypeAssistant.Link(IPear existing, [NotNullWhen(true)] out IPear? relinked, RhinoDoc document)
    {
      // Pears that cannot be converted arrive as Pear<T>.Null, so Link still runs and returns that
      // pear as relinked.
      return Link(ToPearOfT(existing), out relinked, document);
    }
    #endregion

    #region 4 ui
    ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial)
    {
      return ModifyBakeAttributes(ToPearOfT(pear), document, initial);
    }

    IEnumerable<GeometryBase>? ITypeAssistant.ToGeometry(IPear value)
    {
      return ToGeometry(ToPearOfT(value));
    }

    IDisplayProxy ITypeAssistant.Show(IPear value)
    {
      return Show(ToPearOfT(value));
    }

    void ITypeAssistant.Draw(IPear value, PreviewBag bag)
    {
      Draw(ToPearOfT(value), bag);
    }

    bool ITypeAssistant.Write(IWriter writer, Name location, object instance)
    {
      return Write(writer, location, (T)instance);
    }

    bool ITypeAssistant.Read(IReader reader, Name location, out object? instance)
    {
      bool rc = Read(reader, location, out T result);
      // On failure the instance is default(T), which is boxed for value types rather than null.
      instance = result;
      return rc;
    }

    bool ITypeAssistant.Pick(IPear existing, out IPear pear)
    {
      // Only an exact Pear<T> keeps its value. Any other pear, even a convertible one, is edited
      // from empty.
      if (existing is Pear<T> typedPear)
      {
        bool rc = Pick(typedPear, out Pear<T> resultPear);
        pear = resultPear;
        return rc;
      }
      else
      {
        bool rc = Pick(Garden.PearEmpty<T>(), out Pear<T> resultPear);
        pear = resultPear;
        return rc;
      }
    }

    string ITypeAssistant.DescribePrimary(IPear pear)
    {
      return DescribePrimary(ToPearOfT(pear));
    }

    string ITypeAssistant.DescribeSecondary(IPear pear)
    {
      return DescribeSecondary(ToPearOfT(pear));
    }

    string ITypeAssistant.Format(object instance)
    {
      return Format((T)instance);
    }

    bool ITypeAssistant.Parse(string text, [NotNullWhen(true)] out object? instance, [NotNullWhen(false)] out ParseFailure? failure)
    {
      if (Parse(text, out T cast, out failure))
      {
        instance = cast;
        return true;
      }

      // Instance is forced to null on failure, even though the typed Parse may have produced a
      // default value.
      instance = null;
      return false;
    }

    string ITypeAssistant.FormatPartial(object instance)
    {
      return FormatPartial((T)instance);
    }

    bool ITypeAssistant.ParsePartial(string text, object? existing, [NotNullWhen(true)] out object? instance, [NotNullWhen(false)] out ParseFailure? failure)
    {
      // ToT is applied to the existing value before parsing, and it throws if the value cannot be
      // made into a T.
      if (ParsePartial(text, ToT(existing), out T cast, out failure))
      {
        instance = cast;
        return true;
      }

      instance = null;
      return false;
    }
    #endregion
    #region 5 geometry
    object? ITypeAssistant.Transform(object instance, Transform matrix)
    {
      return Transform((T)instance, matrix);
    }

    object? ITypeAssistant.Deform(object instance, SpaceMorph morph)
    {
      return Deform((T)instance, morph);
    }

    ControlPoint[] ITypeAssistant.ControlPointsExtract(object instance)
    {
      return ControlPointsExtract((T)instance);
    }

    object? ITypeAssistant.ControlPointsAssign(object instance, ControlPoint[] points)
    {
      return ControlPointsAssign((T)instance, points);
    }

    BoundingBox ITypeAssistant.BoundingBox(object instance)
    {
      return BoundingBox((T)instance);
    }

    BoundingBox ITypeAssistant.TransformBox(object instance, Transform transformation)
    {
      return TransformBox((T)instance, transformation);
    }

    bool ITypeAssistant.Length(object instance, out double length)
    {
      return Length((T)instance, out length);
    }

    bool ITypeAssistant.Area(object instance, out double area)
    {
      return Area((T)instance, out area);
    }

    bool ITypeAssistant.Volume(object instance, out double volume)
    {
      return Volume((T)instance, out volume);
    }

    bool ITypeAssistant.AreaCentroid(object instance, out double area, out Point3d centroid)
    {
      return AreaCentroid((T)instance, out area, out centroid);
    }

    bool ITypeAssistant.VolumeCentroid(object instance, out double volume, out Point3d centroid)
    {
      return VolumeCentroid((T)instance, out volume, out centroid);
    }

    bool ITypeAssistant.ClosestPoint(object instance, Point3d locus, out Point3d site)
    {
      return ClosestPoint((T)instance, locus, out site);
    }

    bool ITypeAssistant.FurthestPoint(object instance, Point3d locus, out Point3d site)
    {
      return FurthestPoint((T)instance, locus, out site);
    }
    #endregion
    #endregion
  }
}
