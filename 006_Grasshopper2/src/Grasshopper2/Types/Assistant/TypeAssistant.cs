using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


#nullable enable

namespace Grasshopper2.Types.Assistant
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
      ZupportsRoundTripping = IsImplemented(methods, baseType, nameof(Format), nameof(Parse));

      // Storables do IO by themselves.
      if ((typeof(T)).IsKindOf(typeof(IStorable)))
        ZupportsReadWrite = true;

      ZupportsDraw = IsImplemented(methods, baseType, nameof(Draw));
      ZupportsBake = IsImplemented(methods, baseType, nameof(ToGeometry));
      ZupportsTransform = IsImplemented(methods, baseType, nameof(Transform));
      ZupportsDeform = IsImplemented(methods, baseType, nameof(Deform));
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
    /// The icon of this type. Assistants that do not override it show the generic parameter icon.
    /// </summary>
    public virtual IIcon Icon => StandardIcons.Parameters.Generic;

    /// <summary>
    /// True if this assistant reimplements methods of another type.
    /// </summary>
    public bool IsReimplementation { get; }

    /// <summary>
    /// If this assistant is a reimplementation, this is the base assistant.
    /// </summary>
    public ITypeAssistant? ReimplementationBase { get; }

    /// <summary>
    /// Conversion order: null input, then a pear already of type T, then an item
    /// assignable to T, then Convert.ChangeType. The metadata is carried over in each successful
    /// case.
    /// </summary>
    private static Pear<T> ToPearOfT(IPear pear)
    {
      // A null pear is the empty pear, and stays null.
      if (pear is null) return null;

      if (pear is Pear<T> typedPear) return typedPear;

      object item = pear.Item;
      if (item is T typedItem) return Pear<T>.Create(typedItem, pear.Meta);

      // ChangeType throws for items that are not IConvertible or cannot be converted. Those
      // failures are swallowed and end as null rather than an exception.
      try
      {
        item = Convert.ChangeType(pear.Item, typeof(T));
        if (item is T lastCast) return Pear<T>.Create(lastCast, pear.Meta);
      }
      catch { }

      return null;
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
    public bool ZupportsRoundTripping { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Deform"/>.
    /// </summary>
    public bool ZupportsDeform { get; }

    /// <summary>
    /// True if this assistant can be sent to <see cref="Transform"/>.
    /// </summary>
    public bool ZupportsTransform { get; }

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
      // The null default doubles as "cannot format". Callers such as ToStringWithFallback replace null with
      // an empty string.
      return default;
    }

    /// <summary>
    /// Parses text to create an instance.
    /// </summary>
    /// <param name="constructor">The name of the notation, or null for the default one.</param>
    /// <param name="text">The text to parse.</param>
    /// <param name="existing">The current value that the parse may build on, or null.</param>
    /// <returns>The parsed instance, or a failure explaining why the text could not be parsed.</returns>
    /// <remarks>
    /// The inverse of this method is <see cref="Format"/>.
    /// </remarks>
    public virtual Result<T> Parse(string constructor, string text, Pear<T> existing)
    {
      // The default always fails. The failure message names the type so the user can see which
      // data could not be parsed.
      return Result<T>.Fail($"Data of type '{Name}' cannot be created from text.", text ?? string.Empty);
    }

    /// <summary>
    /// The names of the notations <see cref="Parse"/> understands. None by default.
    /// </summary>
    public virtual IEnumerable<string> Constructors => Array.Empty<string>();

    /// <summary>
    /// Gets an instance of number formats.
    /// </summary>
    /// <param name="minDecimals">Minimum number of visible decimals.</param>
    /// <param name="maxDecimals">Maximum number of visible decimals.</param>
    /// <returns>A number format.</returns>
    private static NumberFormat StandardFormat(int minDecimals, int maxDecimals)
    {
      // Fraction and exponent digits use the same bounds. For example, StandardFormat(1, 4) shows
      // at least 1 and at most 4 decimals. The e-notation limits are wide enough to never apply.
      return new NumberFormat(false, false, false, false, false, minDecimals, maxDecimals, false, minDecimals, maxDecimals, -100, 21, false);
    }

    /// <summary>
    /// Gets a low precision number format.
    /// </summary>
    public static readonly NumberFormat FormatMin = StandardFormat(1, 4);

    /// <summary>
    /// Gets a mid precision number format.
    /// </summary>
    public static readonly NumberFormat FormatMid = StandardFormat(1, 6);

    /// <summary>
    /// Gets a high precision number format.
    /// </summary>
    public static readonly NumberFormat FormatMax = StandardFormat(2, 9);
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
    public virtual string DescribePrimary(Pear<T> pear)
    {
      // Assistants without a description of their own show the instance's own text.
      return pear is null ? string.Empty : pear.Item?.ToString() ?? string.Empty;
    }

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
    public virtual IValueDisplay Show(Pear<T> pear)
    {
      // The display gets lazy descriptions, which respect the SlowDescription attribute on the
      // assistant's type.
      return new DefaultValueDisplay<T>(pear, this.DescribeLazyBoth(pear));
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
      if (existing is not null)
        text = Format(existing.Item);

      if (ZupportsRoundTripping)
      {
        // If the dialog is cancelled or the text fails to parse, execution falls through to the
        // empty result. The parse failure is not shown to the user.
        if (Rhino.UI.Dialogs.ShowEditBox("New Value", $"Specify a new {Name} value.", text, false, out string text2))
        {
          var result = Parse(null, text2, existing);
          if (result.Success)
          {
            pear = Pear<T>.Create(result.Value);
            return true;
          }
        }
      }

      // Not supported or user cancelled.
      pear = null;
      return false;
    }

    /// <summary>
    /// Tries to re-establish a potential existing link between a Grasshopper instance and its Rhino reference, if any.
    /// </summary>
    /// <param name="existing">An existing instance to relink.</param>
    /// <param name="relinked">A new instance, without a reference, or the existing one if no link was made.</param>
    /// <param name="document">The context document.</param>
    /// <returns>Whether the link failed, stayed as it was, or was relinked.</returns>
    public virtual LinkResult Link(Pear<T> existing, out IPear? relinked, RhinoDoc document)
    {
      // By default the input pear is passed back unchanged.
      relinked = existing;
      return LinkResult.Unchanged;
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
    public virtual void Draw(Pear<T> pear, DisplayBag bag)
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
    /// Modifies the bake attributes that are used to add to a file instead of a document.
    /// </summary>
    public virtual ObjectAttributes ModifyBakeAttributes(Pear<T> pear, File3dm file, ObjectAttributes initial)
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

    /// <summary>
    /// Returns a point far beyond the box, on the side opposite the locus. The point of an instance
    /// closest to it stands in for the point furthest from the locus.
    /// </summary>
    protected static Point3d DistantLocus(BoundingBox box, Point3d locus)
    {
      Point3d centre = box.Center;
      Vector3d direction = centre - locus;
      if (!direction.Unitize())
        direction = Vector3d.XAxis;

      double distance = Math.Max(box.Diagonal.Length, 1.0) * 1000.0;
      return centre + direction * distance;
    }

    /// <summary>
    /// Returns the candidate furthest from the locus, or an unset point if there are none.
    /// </summary>
    protected static Point3d FurthestOf(Point3d locus, IEnumerable<Point3d> candidates)
    {
      Point3d furthest = Point3d.Unset;
      double maximum = double.MinValue;
      foreach (Point3d candidate in candidates)
      {
        double distance = locus.DistanceToSquared(candidate);
        if (distance > maximum)
        {
          maximum = distance;
          furthest = candidate;
        }
      }
      return furthest;
    }

    /// <summary>
    /// Merges the user strings of a relinked object's attributes into its existing meta data. With
    /// overwrite, user strings replace entries of the same name; otherwise existing entries win.
    /// </summary>
    protected static MetaData RelinkMetaDataFromUserStrings(MetaData existing, ObjectAttributes attributes, bool overwrite)
    {
      if (attributes is null || attributes.UserStringCount == 0)
        return existing;

      var behaviour = overwrite ? MergeBehaviour.Overwrite : MergeBehaviour.Keep;
      return MetaData.Merge(behaviour, existing, attributes.GetUserStrings().ToMetaData());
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
    LinkResult ITypeAssistant.Link(IPear existing, out IPear? relinked, RhinoDoc document)
    {
      // Pears that cannot be converted arrive as null, so Link still runs and returns that
      // pear as relinked.
      return Link(ToPearOfT(existing), out relinked, document);
    }
    #endregion

    #region 4 ui
    ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial)
    {
      return ModifyBakeAttributes(ToPearOfT(pear), document, initial);
    }

    ObjectAttributes ITypeAssistant.ModifyBakeAttributes(IPear pear, File3dm file, ObjectAttributes initial)
    {
      return ModifyBakeAttributes(ToPearOfT(pear), file, initial);
    }

    IEnumerable<GeometryBase>? ITypeAssistant.ToGeometry(IPear value)
    {
      return ToGeometry(ToPearOfT(value));
    }

    IValueDisplay ITypeAssistant.Show(IPear value)
    {
      return Show(ToPearOfT(value));
    }

    void ITypeAssistant.Draw(IPear value, DisplayBag bag)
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
      bool rc = Pick(existing as Pear<T>, out Pear<T> resultPear);
      pear = resultPear;
      return rc;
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

    IResult ITypeAssistant.Parse(string constructor, string text, IPear existing)
    {
      return Parse(constructor, text, ToPearOfT(existing));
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
