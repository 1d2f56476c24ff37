using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Coordinates
{
  /// <summary>
  /// Simple element structure suitable for creating custom <see cref="CoordinateSystem"/> subclasses.
  /// </summary>
  public sealed class CoordinateElement : ICoordinateElement, IStorable
  {
    /// <summary>
    /// These keys are shared by the reader constructor and Store. Renaming one breaks files that
    /// are already saved.
    /// </summary>
    const string IoNameKey = "Name";
    const string IoInfoKey = "Info";
    const string IoSymbolKey = "Symbol";
    const string IoTypeKey = "Type";
    const string IoDefaultKey = "Default";
    const string IoOptionalKey = "Optional";

    private CoordinateElement(string symbol, string name, string info, bool optional, ElementType type, object defaultValue)
    {
      // Validation happens only in this constructor. The reader constructor accepts whatever
      // strings it finds in the file.
      if (string.IsNullOrWhiteSpace(symbol))
        throw new ArgumentException("Symbol may not be null or whitespace only.");
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("Name may not be null or whitespace only.");
      if (string.IsNullOrWhiteSpace(info))
        throw new ArgumentException("Info may not be null or whitespace only.");

      Type = type;
      Name = name;
      Info = info;
      Symbol = symbol;
      Optional = optional;
      // Default holds a boxed value whose runtime type matches Type. Store unboxes it using Type,
      // so the factory methods must keep the two in step.
      Default = defaultValue;
    }

    /// <summary>
    /// Constructs a new <see cref="ElementType.Boolean"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateBoolean(string symbol, string name, string info, bool optional, bool defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Boolean, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Integer"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateInteger(string symbol, string name, string info, bool optional, int defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Integer, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Number"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateNumber(string symbol, string name, string info, bool optional, double defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Number, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Angle"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateAngle(string symbol, string name, string info, bool optional, Angle defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Angle, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Vector2"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateVector2(string symbol, string name, string info, bool optional, Vector2d defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Vector2, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Vector3"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreateVector3(string symbol, string name, string info, bool optional, Vector3d defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Vector3, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Point2"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreatePoint2(string symbol, string name, string info, bool optional, Point2d defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Point2, defaultValue);

    /// <summary>
    /// Constructs a new <see cref="ElementType.Point3"/> element.
    /// </summary>
    /// <param name="symbol">Symbol text to use when defining a custom coordinate system using text notation. The symbol should match the <see cref="Name"/> in most cases. Symbols are case-sensitive.</param>
    /// <param name="name">Name of the element.</param>
    /// <param name="info">Information string about the element.</param>
    /// <param name="optional">If true, the correct value may also be the constant <c>null</c>.</param>
    /// <param name="defaultValue">Default value for this element.</param>
    public static CoordinateElement CreatePoint3(string symbol, string name, string info, bool optional, Point3d defaultValue)
      => new CoordinateElement(symbol, name, info, optional, ElementType.Point3, defaultValue);

    /// <summary>
    /// Gets whether or not the correct value is allowed to be null.
    /// </summary>
    public bool Optional { get; }
    /// <summary>
    /// Gets the element type.
    /// </summary>
    public ElementType Type { get; }
    /// <summary>
    /// Gets the default value.
    /// </summary>
    public object Default { get; }
    /// <summary>
    /// Gets the human readable name.
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Gets information about this element.
    /// </summary>
    public string Info { get; }
    /// <summary>
    /// Gets symbol text to use when defining a custom coordinate system using text notation.
    /// </summary>
    public string Symbol { get; }

    /// <summary>
    /// Constructs an element from an I/O reader.
    /// </summary>
    public CoordinateElement(IReader reader)
    {
      // Type must be read before Default, because Type decides which reader call retrieves
      // Default.
      Name = reader.String(IoNameKey);
      Info = reader.String(IoInfoKey);
      Symbol = reader.String(IoSymbolKey);
      // The enum is stored as a plain integer, so renumbering ElementType changes the meaning of
      // saved files.
      Type = (ElementType)reader.Integer32(IoTypeKey);
      Optional = reader.Boolean(IoOptionalKey);

      // Each case must read the same kind of value that the matching case in Store writes.
      switch (Type)
      {
        case ElementType.Boolean:
          Default = reader.Boolean(IoDefaultKey);
          break;
        case ElementType.Integer:
          Default = reader.Integer32(IoDefaultKey);
          break;
        case ElementType.Number:
          Default = reader.Number64(IoDefaultKey);
          break;
        case ElementType.Angle:
          // Angle is read as a storable object rather than as a primitive.
          Default = reader.Storable<Angle>(IoDefaultKey);
          break;
        case ElementType.Vector2:
          Default = reader.Vector2d(IoDefaultKey);
          break;
        case ElementType.Vector3:
          Default = reader.Vector3d(IoDefaultKey);
          break;
        case ElementType.Point2:
          Default = reader.Point2d(IoDefaultKey);
          break;
        case ElementType.Point3:
          Default = reader.Point3d(IoDefaultKey);
          break;
        // An unknown type code stops the read with an exception instead of leaving Default null.
        default:
          throw new InvalidOperationException("Unrecognized component type code");
      }
    }

    /// <inheritdoc/>
    public void Store(IWriter writer)
    {
      writer.String(IoNameKey, Name);
      writer.String(IoInfoKey, Info);
      writer.String(IoSymbolKey, Symbol);
      // The type code is written before Default so that the reader knows how to decode Default.
      writer.Integer32(IoTypeKey, (int)Type);
      writer.Boolean(IoOptionalKey, Optional);

      // Each cast unboxes Default. If its runtime type differs from Type, for example an int held
      // for Number, an InvalidCastException is thrown.
      switch (Type)
      {
        case ElementType.Boolean:
          writer.Boolean(IoDefaultKey, (bool)Default);
          break;
        case ElementType.Integer:
          writer.Integer32(IoDefaultKey, (int)Default);
          break;
        case ElementType.Number:
          writer.Number64(IoDefaultKey, (double)Default);
          break;
        case ElementType.Angle:
          // Angle is written through its IStorable implementation, to match Storable<Angle> in the
          // reader.
          IStorable stor = (Angle)Default;
          writer.Storable(IoDefaultKey, stor);
          break;
        case ElementType.Vector2:
          writer.Vector2d(IoDefaultKey, (Vector2d)Default);
          break;
        case ElementType.Vector3:
          writer.Vector3d(IoDefaultKey, (Vector3d)Default);
          break;
        case ElementType.Point2:
          writer.Point2d(IoDefaultKey, (Point2d)Default);
          break;
        case ElementType.Point3:
          writer.Point3d(IoDefaultKey, (Point3d)Default);
          break;
        default:
          // Only reachable if Type holds a value outside the declared element types.
          throw new InvalidOperationException("Unrecognized component type code");
      }
    }
  }
}
