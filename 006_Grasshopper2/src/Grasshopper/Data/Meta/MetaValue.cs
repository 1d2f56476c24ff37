/*
 * Wraps one metadata value as a boxed object tagged with a MetaType, and converts it to and from
 * other forms. Values enter only through the implicit operators, which TryCreate, Parse and
 * Restore all call, so the tag always names the stored object's type. Store and Restore write and
 * read the tag and the value under two fixed keys. Equals, GetHashCode and CompareTo treat
 * integral doubles, ints and BigIntegers as the same number across types. The Get overloads read
 * the value back, and the numeric and string overloads also convert from neighbouring types.
 */
using System;
using System.Numerics;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Special;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Functions;
using Grasshopper.Types.Numeric;
using GrasshopperIO;
using Prose;
using Rhino.Geometry;

namespace Grasshopper.Data.Meta
{
  public struct MetaValue : IEquatable<MetaValue>, IComparable<MetaValue>
  {
    /// <summary>
    /// Boxed payload, null for None. The Function, string, Gradient and byte[] operators replace a
    /// null argument with a default, so those types never hold null.
    /// </summary>
    private readonly object _value;
    /// <summary>
    /// Key under which Store writes the MetaType as an int and Restore reads it back.
    /// </summary>
    private const string IoTypeKey = "t";
    /// <summary>
    /// Key under which the payload itself is written and read.
    /// </summary>
    private const string IoValueKey = "v";
    private readonly MetaType _type;
    /// <summary>
    /// Lazily filled cache for the Assistant property. It is not readonly so the getter can assign
    /// it, and because MetaValue is a struct each copy keeps its own cache.
    /// </summary>
    private ITypeAssistant _assistant;

    /// <summary>
    /// Has Type None and no payload, so Store writes nothing for it and Equals and CompareTo treat
    /// any two Nulls as equal.
    /// </summary>
    public static MetaValue Null => new MetaValue(MetaType.None, null);

    /// <summary>
    /// Accepts a few types that TryCreate rejects (Gradient, float goes through double), so passing
    /// this check does not guarantee TryCreate succeeds.
    /// </summary>
    public static bool IsSupportedType(object value)
    {
      switch (value)
      {
        case bool _: return true;
        case int _: return true;
        case BigInteger _: return true;
        case DateTime _: return true;
        case TimeSpan _: return true;
        case float _: return true;
        case double _: return true;
        case Angle _: return true;
        case Interval _: return true;
        case Function _: return true;
        case string _: return true;
        case Guid _: return true;
        case Color _: return true;
        case Colour _: return true;
        case Gradient _: return true;
        case Point3d _: return true;
        case Vector3d _: return true;
        case Plane _: return true;
        case Transform _: return true;
        case byte[] _: return true;
        default: return false;
      }
    }

    /// <summary>
    /// Private, so the implicit operators are the only place a type tag is paired with a value.
    /// </summary>
    private MetaValue(MetaType type, object value)
    {
      _type = type;
      _value = value;
      _assistant = null;
    }

    /// <summary>
    /// Dispatches on the runtime type to the matching implicit operator. Null input succeeds with
    /// Null, and an unsupported type returns false with Null and a readable message.
    /// </summary>
    public static bool TryCreate(object value, out MetaValue meta, out string failure)
    {
      failure = null;

      if (value == null)
      {
        meta = Null;
        return true;
      }

      switch (value)
      {
        case bool b: meta = b; return true;
        case int i: meta = i; return true;
        // The BigInteger operator narrows small values, so BigInteger 7 is stored as Integer
        // rather than IntegerX.
        case BigInteger i: meta = i; return true;
        // The float converts implicitly to double, so it is stored as Number.
        case float f: meta = f; return true;
        case double d: meta = d; return true;
        case Angle d: meta = d; return true;
        case Interval n: meta = n; return true;
        case Function fn: meta = fn; return true;
        case string t: meta = t; return true;
        case Guid g: meta = g; return true;
        case DateTime t: meta = t; return true;
        case TimeSpan t: meta = t; return true;
        // An Eto Color is stored as a Colour and comes back under MetaType.Colour.
        case Color c: meta = c; return true;
        case Colour c: meta = c; return true;
        case Point3d p: meta = p; return true;
        case Vector3d p: meta = p; return true;
        case Plane p: meta = p; return true;
        case Transform x: meta = x; return true;
        case byte[] a: meta = a; return true;
        default: break;
      }

      meta = Null;
      failure = "Values of type '" + Naming.Format(value.GetType(), GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) + "' are not allowed as meta data.";
      return false;
    }

    /// <summary>
    /// Tries the general text parsers first and uses the hint's type assistant only when none of
    /// them match. Null or empty text gives Null, and text nothing can parse stays Text.
    /// </summary>
    public static MetaValue Parse(string text, MetaValue hint)
    {
      if (string.IsNullOrEmpty(text))
        return Null;

      // Whitespace-only text is kept as Text with its whitespace intact rather than treated as
      // empty.
      if (string.IsNullOrWhiteSpace(text))
        return text;

      var parser = Parser.Booleans
                 | Parser.Numbers
                 | Parser.Angles
                 | Parser.Times
                 | Parser.Dates
                 | Parser.Vectors
                 | Parser.Points
                 | Parser.Planes
                 | Parser.Guids
                 | Parser.Colours;

      // Interpret reports which parser flag matched, and that flag alone picks the branch below.
      // No case matching means nothing was recognised.
      var p = ValueObject.Interpret(text, parser, out var value);

      switch (p)
      {
        case Parser.Booleans:
          return (bool)value;
        case Parser.Numbers:
          if (value is int i) return i;
          if (value is double d) return d;
          if (value is BigInteger b) return b;
          // Only int, double and BigInteger are expected from the numeric parser, and any other
          // type throws.
          throw new Exception("Unrecognised numeric type.");
        case Parser.Angles: return (Angle)value;
        case Parser.Colours: return (Colour)value;
        case Parser.Guids: return (Guid)value;
        case Parser.Dates: return (DateTime)value;
        case Parser.Times: return (TimeSpan)value;
        case Parser.Points: return (Point3d)value;
        case Parser.Vectors: return (Vector3d)value;
        case Parser.Planes: return (Plane)value;
        case Parser.Text: return (string)value;
      }

      // A byte-array hint is dropped, so such text is never parsed as bytes and ends up as Text.
      if (hint.Type == MetaType.ByteArray)
        hint = Null;

      if (hint.Type != MetaType.None)
      {
        var assistant = hint.Assistant;
        if (assistant != null)
        {
          // Partial parsing gets the hint's current value as its base, so it can change part of
          // that value from the text. Full parsing is tried only if this fails.
          if (assistant.ZupportsPartialRoundTripping)
          {
            if (assistant.ParsePartial(text, hint._value, out var t, out _))
              if (TryCreate(t, out var m, out _))
                return m;
          }

          if (assistant.ZupportsFullRoundTripping)
          {
            if (assistant.Parse(text, out var t, out _))
              if (TryCreate(t, out var m, out _))
                return m;
          }
        }
      }

      return text;
    }

    /// <summary>
    /// Writes the type tag and then the payload. None writes neither key.
    /// </summary>
    public void Store(IWriter writer)
    {
      if (Type == MetaType.None)
        return;

      // The enum is stored as its integer value, so renumbering MetaType would change how stored
      // data restores.
      writer.Integer32(IoTypeKey, (int)Type);

      switch (Type)
      {
        case MetaType.Boolean: writer.Boolean(IoValueKey, (bool)_value); break;
        case MetaType.Integer: writer.Integer32(IoValueKey, (int)_value); break;
        case MetaType.IntegerX: writer.IntegerXx(IoValueKey, (BigInteger)_value); break;
        case MetaType.DateTime: writer.DateTime(IoValueKey, (DateTime)_value); break;
        // TimeSpan is stored as ticks, and Restore reads it back as ticks.
        case MetaType.TimeSpan: writer.Integer64(IoValueKey, ((TimeSpan)_value).Ticks); break;
        case MetaType.Guid: writer.Guid128(IoValueKey, (Guid)_value); break;
        case MetaType.Number: writer.Number64(IoValueKey, (double)_value); break;
        case MetaType.Interval: writer.Interval(IoValueKey, (Interval)_value); break;
        case MetaType.Angle: writer.Storable(IoValueKey, (Angle)_value); break;
        case MetaType.Text: writer.String(IoValueKey, (string)_value); break;
        case MetaType.Colour: writer.Storable(IoValueKey, (Colour)_value); break;
        case MetaType.Gradient: writer.Storable(IoValueKey, (Gradient)_value); break;
        case MetaType.Function: writer.Storable(IoValueKey, (Function)_value); break;
        case MetaType.Point: writer.Point3d(IoValueKey, (Point3d)_value); break;
        case MetaType.Vector: writer.Vector3d(IoValueKey, (Vector3d)_value); break;
        case MetaType.Plane: writer.Plane(IoValueKey, (Plane)_value); break;
        case MetaType.Transform: writer.Transform(IoValueKey, (Transform)_value); break;
        case MetaType.ByteArray: writer.Integer8Array(IoValueKey, (byte[])_value); break;
        // Reached only if a MetaType value has no case above.
        default: throw new InvalidOperationException("Unrecognized meta data type: " + Type);
      }
    }

    /// <summary>
    /// Reads the tag, then the payload for that tag, and each result goes back through the implicit
    /// operators.
    /// </summary>
    public static MetaValue Restore(IReader reader)
    {
      var type = (MetaType)reader.Integer32(IoTypeKey);

      switch (type)
      {
        case MetaType.None: return Null;
        case MetaType.Boolean: return reader.Boolean(IoValueKey);
        case MetaType.Integer: return reader.Integer32(IoValueKey);
        // Passing through the BigInteger operator means a stored IntegerX within int range comes
        // back as Integer.
        case MetaType.IntegerX: return reader.IntegerXx(IoValueKey);
        case MetaType.Interval: return reader.Interval(IoValueKey);
        case MetaType.DateTime: return reader.DateTime(IoValueKey);
        case MetaType.TimeSpan: return TimeSpan.FromTicks(reader.Integer64(IoValueKey));
        case MetaType.Guid: return reader.Guid128(IoValueKey);
        case MetaType.Number: return reader.Number64(IoValueKey);
        case MetaType.Function: return reader.Storable<Function>(IoValueKey);
        case MetaType.Angle: return reader.Storable<Angle>(IoValueKey);
        case MetaType.Text: return reader.String(IoValueKey);
        // Two stored forms are accepted: an HSL colour array item read as an Eto colour and
        // converted, or otherwise a storable Colour.
        case MetaType.Colour:
          var item = reader.FindItem(IoValueKey);
          if (item != null && item.IsArray && item.Type == GrasshopperIO.DataBase.DataType.HSLColour)
            return Colour.FromEto(reader.EtoColor(IoValueKey));
          return reader.Storable<Colour>(IoValueKey);
        case MetaType.Gradient: return reader.Storable<Gradient>(IoValueKey);
        case MetaType.Point: return reader.Point3d(IoValueKey);
        case MetaType.Vector: return reader.Vector3d(IoValueKey);
        case MetaType.Plane: return reader.Plane(IoValueKey);
        case MetaType.Transform: return reader.Transform(IoValueKey);
        // The byte[] operator copies the array read here.
        case MetaType.ByteArray: return reader.Integer8Array(IoValueKey);
        default: throw new InvalidOperationException("Unrecognized meta data type: " + type);
      }
    }

    public static implicit operator MetaValue(bool value) => new MetaValue(MetaType.Boolean, value);
    public static implicit operator MetaValue(int value) => new MetaValue(MetaType.Integer, value);

    /// <summary>
    /// Keeps the invariant that IntegerX holds only values outside int range. For example
    /// 2147483647 becomes Integer and 2147483648 becomes IntegerX.
    /// </summary>
    public static implicit operator MetaValue(BigInteger value)
    {
      if (value >= int.MinValue && value <= int.MaxValue)
        return new MetaValue(MetaType.Integer, (int)value);
      return new MetaValue(MetaType.IntegerX, value);
    }

    public static implicit operator MetaValue(double value) => new MetaValue(MetaType.Number, value);
    /// <summary>
    /// A null Function becomes ScalarFunction(0), so a Function payload is never null.
    /// </summary>
    public static implicit operator MetaValue(Function value) => new MetaValue(MetaType.Function, value ?? new ScalarFunction(0));
    public static implicit operator MetaValue(Angle value) => new MetaValue(MetaType.Angle, value);
    public static implicit operator MetaValue(Interval value) => new MetaValue(MetaType.Interval, value);
    public static implicit operator MetaValue(string value) => new MetaValue(MetaType.Text, value ?? string.Empty);
    public static implicit operator MetaValue(Guid value) => new MetaValue(MetaType.Guid, value);
    public static implicit operator MetaValue(DateTime value) => new MetaValue(MetaType.DateTime, value);
    public static implicit operator MetaValue(TimeSpan value) => new MetaValue(MetaType.TimeSpan, value);
    public static implicit operator MetaValue(Color value) => new MetaValue(MetaType.Colour, Colour.FromEto(value));
    public static implicit operator MetaValue(Colour value) => new MetaValue(MetaType.Colour, value);
    /// <summary>
    /// A null Gradient becomes a linear RGB gradient with one black stop at 0.
    /// </summary>
    public static implicit operator MetaValue(Gradient value) => new MetaValue(MetaType.Gradient, value ?? new GripGradient(Progression.Linear, Space.Rgb, new double[1] { 0.0 }, new Color[1] { Colors.Black }));
    public static implicit operator MetaValue(Point3d value) => new MetaValue(MetaType.Point, value);
    public static implicit operator MetaValue(Vector3d value) => new MetaValue(MetaType.Vector, value);
    public static implicit operator MetaValue(Plane value) => new MetaValue(MetaType.Plane, value);
    public static implicit operator MetaValue(Transform value) => new MetaValue(MetaType.Transform, value);

    /// <summary>
    /// Null becomes an empty array, and the input is copied so later edits to the caller's array do
    /// not reach this value.
    /// </summary>
    public static implicit operator MetaValue(byte[] value)
    {
      value = value ?? new byte[0];
      return new MetaValue(MetaType.ByteArray, value.Duplicate());
    }

    public bool Equals(MetaValue other) =>
        Equals(this, other);

    /// <summary>
    /// Different types are equal only in the numeric case, where one side is a double with an
    /// integral value and the other is an int or a BigInteger whose magnitude fits in a long. For
    /// example Number 3.0 equals Integer 3, Number 3.5 equals nothing of another type, and Integer
    /// never equals IntegerX because neither side is a double.
    /// </summary>
    public static bool Equals(MetaValue a, MetaValue b)
    {
      if (a.Type != b.Type)
      {
        if (a._value is double da && da.IsInteger64())
        {
          switch (b._value)
          {
            case int i: return i == da;
            // The BigInteger is converted to double before comparing. The magnitude guard limits
            // this to values a long can hold.
            case BigInteger bi when BigInteger.Abs(bi) <= long.MaxValue: return (double)bi == da;
          }
        }

        if (b._value is double db && db.IsInteger64())
        {
          switch (a._value)
          {
            case int i: return i == db;
            case BigInteger bi when BigInteger.Abs(bi) <= long.MaxValue: return (double)bi == db;
          }
        }

        return false;
      }

      switch (a.Type)
      {
        case MetaType.None: return true;
      }

      // Byte arrays compare by length and then element by element, so two separate arrays with the
      // same content are equal.
      if (a.Type == MetaType.ByteArray)
      {
        var bytesA = (byte[])a._value;
        var bytesB = (byte[])b._value;
        if (bytesA.Length != bytesB.Length)
          return false;

        for (var i = 0; i < bytesA.Length; i++)
          if (bytesA[i] != bytesB[i])
            return false;

        return true;
      }

      // The remaining types use the payload's own Equals, which the tag check above has already
      // limited to the same type.
      return a._value.Equals(b._value);
    }

    /// <summary>
    /// Hashes numbers by their double value and byte arrays by content, so values that Equals calls
    /// equal share a hash.
    /// </summary>
    public override int GetHashCode()
    {
      switch (_value)
      {
        // A null payload hashes to -1. This is the None case.
        case null: return -1;
        // Ints and BigIntegers hash as their double value, so Integer 3 and Number 3.0, which
        // Equals treats as equal, get the same hash.
        case int i: return ((double)i).GetHashCode();
        case BigInteger bi: return ((double)bi).GetHashCode();
        case double d: return d.GetHashCode();
        case byte[] bytes:
          unchecked
          {
            // For example bytes {1, 2} start from length 2, then 2*31+1 = 63, then 63*31+2 = 1955.
            var hash = bytes.Length;
            foreach (var x in bytes)
              hash = hash * 31 + x;
            return hash;
          }
      }
      // Mixes in the type tag, so equal payloads under different tags usually hash apart.
      return _type.GetHashCode() ^ _value.GetHashCode();
    }

    public int CompareTo(MetaValue other) =>
        CompareTo(this, other);

    /// <summary>
    /// Uses the same cross-type numeric rule as Equals. Otherwise values of different types sort by
    /// the MetaType enum's numeric order.
    /// </summary>
    public static int CompareTo(MetaValue a, MetaValue b)
    {
      if (a.Type != b.Type)
      {
        if (a._value is double da && da.IsInteger64())
        {
          switch (b._value)
          {
            // Returns the sign of a compared with b, matching the branch below for b being the
            // double.
            case int i: return da.CompareTo((double)i);
            // The double is integral and within long range, so converting it to long and then
            // BigInteger keeps its value exactly.
            case BigInteger bi when BigInteger.Abs(bi) <= long.MaxValue: return ((BigInteger)(long)da).CompareTo(bi);
          }
        }

        if (b._value is double db && db.IsInteger64())
        {
          switch (a._value)
          {
            case int i: return ((double)i).CompareTo(db);
            // As in the case above, the double is integral, so casting it to long loses nothing.
            case BigInteger bi when BigInteger.Abs(bi) <= long.MaxValue: return bi.CompareTo((long)db);
          }
        }

        return a.Type.CompareTo(b.Type);
      }

      switch (a.Type)
      {
        case MetaType.None: return 0;
      }

      // Compares bytes in order up to the shorter length, then by length. So {1, 2} sorts before
      // {1, 2, 0}, and {2} sorts after {1, 9}.
      if (a.Type == MetaType.ByteArray)
      {
        var bytesA = (byte[])a._value;
        var bytesB = (byte[])b._value;
        for (var i = 0; i < bytesA.Length && i < bytesB.Length; i++)
        {
          var c = bytesA[i].CompareTo(bytesB[i]);
          if (c != 0)
            return c;
        }

        return bytesA.Length.CompareTo(bytesB.Length);
      }

      // Other types are ordered by the assistant registered for the payload's runtime type. With
      // no assistant they compare as 0, which is treated as equal.
      var assistant = TypeAssistantServer.FindByType(a._value.GetType());
      return assistant?.Sort(a._value, b._value) ?? 0;
    }

    public MetaType Type => _type;

    public override string ToString() => FormatValue(_value);

    /// <summary>
    /// Produces display text. A null value gives a null string rather than an empty one.
    /// </summary>
    public static string FormatValue(object value)
    {
      if (value == null)
        return null;

      switch (value)
      {
        case bool state: return state ? "true" : "false";
        case int i: return i.ToString();
        case BigInteger i: return i.ToString();
        case DateTime i: return i.ToString();
        case TimeSpan i: return i.ToString();
        case double d: return NumberFormat.Honest.Format(d);
        case Angle d: return d.ToString();
        // Tab and line-feed characters are encoded rather than output raw.
        case string t: return t.EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed);
        case Guid g: return g.ToString();
        case Color c: return Colour.FromEto(c).ToNamedString();
        case Colour c: return c.ToNamedString();
        // When no assistant is registered for the type, a fixed word such as "point" is returned
        // instead of the coordinates.
        case Point3d p: return TypeAssistantServer.Find<Point3d>()?.Format(p) ?? "point";
        case Vector3d v: return TypeAssistantServer.Find<Vector3d>()?.Format(v) ?? "vector";
        case Plane v: return TypeAssistantServer.Find<Plane>()?.FormatPartial(v) ?? "plane";
        case Transform x: return TypeAssistantServer.Find<Transform>()?.FormatPartial(x) ?? "transform";
        // Only the length is shown, for example "byte[3]" for a three-byte array.
        case byte[] a: return string.Format("byte[{0}]", a.Length);
        default: return value.ToString();
      }
    }

    /// <summary>
    /// The first read resolves the assistant and stores it in _assistant. Copies of this struct
    /// made before that read resolve it again themselves.
    /// </summary>
    public ITypeAssistant Assistant
    {
      get
      {
        _assistant = _assistant ?? ResolveAssistant();
        return _assistant;
      }
    }

    /// <summary>
    /// None has no payload to look up, so it has no assistant.
    /// </summary>
    private ITypeAssistant ResolveAssistant()
    {
      if (Type == MetaType.None)
        return null;

      return TypeAssistantServer.FindByType(_value.GetType());
    }

    /// <summary>
    /// Returns the stored object itself. For byte arrays this is the internal array, unlike Get(out
    /// byte[]), which returns a copy.
    /// </summary>
    public object InternalData => _value;

    /// <summary>
    /// Succeeds only for the Boolean type. No other type converts to bool.
    /// </summary>
    public bool Get(out bool value)
    {
      if (Type == MetaType.Boolean)
      {
        value = (bool)_value;
        return true;
      }

      value = false;
      return false;
    }

    /// <summary>
    /// Accepts Integer, or Number when it holds an integral value in int range, so 4.0 gives 4 and
    /// 4.5 fails. IntegerX always fails, because its values lie outside int range.
    /// </summary>
    public bool Get(out int value)
    {
      if (Type == MetaType.Integer)
      {
        value = (int)_value;
        return true;
      }

      if (Type == MetaType.Number)
      {
        var d = (double)_value;
        if (d.IsInteger32())
        {
          value = (int)d;
          return true;
        }
      }

      value = 0;
      return false;
    }

    /// <summary>
    /// Widens Integer, and accepts Number when it holds an integral value within long range,
    /// converting it through long.
    /// </summary>
    public bool Get(out BigInteger value)
    {
      if (Type == MetaType.IntegerX)
      {
        value = (BigInteger)_value;
        return true;
      }

      if (Type == MetaType.Integer)
      {
        value = (int)_value;
        return true;
      }

      if (Type == MetaType.Number)
      {
        var d = (double)_value;
        if (d.IsInteger64())
        {
          value = (long)d;
          return true;
        }
      }

      value = default(BigInteger);
      return false;
    }

    /// <summary>
    /// Accepts every numeric type. Converting IntegerX to double can lose precision for very large
    /// values.
    /// </summary>
    public bool Get(out double value)
    {
      if (Type == MetaType.Number)
      {
        value = (double)_value;
        return true;
      }

      if (Type == MetaType.IntegerX)
      {
        value = (double)(BigInteger)_value;
        return true;
      }

      if (Type == MetaType.Integer)
      {
        value = (int)_value;
        return true;
      }

      value = 0;
      return false;
    }

    /// <summary>
    /// Like the remaining overloads below, this succeeds only for its exact type and otherwise
    /// returns the type's default.
    /// </summary>
    public bool Get(out Angle value)
    {
      if (Type == MetaType.Angle)
      {
        value = (Angle)_value;
        return true;
      }

      value = default(Angle);
      return false;
    }

    public bool Get(out DateTime value)
    {
      if (Type == MetaType.DateTime)
      {
        value = (DateTime)_value;
        return true;
      }

      value = default(DateTime);
      return false;
    }

    public bool Get(out TimeSpan value)
    {
      if (Type == MetaType.TimeSpan)
      {
        value = (TimeSpan)_value;
        return true;
      }

      value = default(TimeSpan);
      return false;
    }

    public bool Get(out Interval value)
    {
      if (Type == MetaType.Interval)
      {
        value = (Interval)_value;
        return true;
      }

      value = default(Interval);
      return false;
    }

    public bool Get(out Function value)
    {
      if (Type == MetaType.Function)
      {
        value = (Function)_value;
        return true;
      }

      value = null;
      return false;
    }

    /// <summary>
    /// Never fails for a non-None value. Types other than Text use the payload's own ToString
    /// rather than FormatValue, so Boolean true gives "True" here but "true" from ToString on the
    /// MetaValue.
    /// </summary>
    public bool Get(out string value)
    {
      if (Type == MetaType.None)
      {
        value = null;
        return false;
      }

      if (Type == MetaType.Text)
      {
        value = (string)_value;
        return true;
      }

      value = _value.ToString();
      return true;
    }

    public bool Get(out Guid value)
    {
      if (Type == MetaType.Guid)
      {
        value = (Guid)_value;
        return true;
      }

      value = default(Guid);
      return false;
    }

    /// <summary>
    /// Converts the stored Colour to an Eto Color on each call.
    /// </summary>
    public bool Get(out Color value)
    {
      if (Type == MetaType.Colour)
      {
        value = ((Colour)_value).ToEto();
        return true;
      }

      value = default(Color);
      return false;
    }

    /// <summary>
    /// Returns the stored Colour instance itself, not a converted copy.
    /// </summary>
    public bool Get(out Colour value)
    {
      if (Type == MetaType.Colour)
      {
        value = (Colour)_value;
        return true;
      }

      value = null;
      return false;
    }

    public bool Get(out Gradient value)
    {
      if (Type == MetaType.Gradient)
      {
        value = (Gradient)_value;
        return true;
      }

      value = null;
      return false;
    }

    public bool Get(out Point3d value)
    {
      if (Type == MetaType.Point)
      {
        value = (Point3d)_value;
        return true;
      }

      value = default(Point3d);
      return false;
    }

    public bool Get(out Vector3d value)
    {
      if (Type == MetaType.Vector)
      {
        value = (Vector3d)_value;
        return true;
      }

      value = default(Vector3d);
      return false;
    }

    public bool Get(out Plane value)
    {
      if (Type == MetaType.Plane)
      {
        value = (Plane)_value;
        return true;
      }

      value = default(Plane);
      return false;
    }

    public bool Get(out Transform value)
    {
      if (Type == MetaType.Transform)
      {
        value = (Transform)_value;
        return true;
      }

      value = default(Transform);
      return false;
    }

    /// <summary>
    /// Returns a copy, so editing the result does not change this value.
    /// </summary>
    public bool Get(out byte[] value)
    {
      if (Type == MetaType.ByteArray)
      {
        value = ((byte[])_value).Duplicate();
        return true;
      }

      value = null;
      return false;
    }
  }
}
