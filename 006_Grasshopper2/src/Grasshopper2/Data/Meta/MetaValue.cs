using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text;
using Notation = Grasshopper2.Parsing.Notation;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper2.Data.Meta
{
  /// <summary>
  /// Represents a meta value that is transported inside a <see cref="MetaData"/> instance.
  /// Meta values are external and are attached to external objects. Meta values are expected to be 'general purpose'.
  /// Each <see cref="MetaType"/> has a native C# representation available for it.
  /// </summary>
  /// <remarks>
  /// Constructor is private to prevent users from making create invalid types.
  /// Use <see cref="MetaValue.TryCreate"/> to provide a managed way to create meta values.
  /// </remarks>
  public sealed class MetaValue :
    IEquatable<MetaValue>,
    IComparable<MetaValue>
  {
    #region Fields, properties and constructors
    private readonly object _value;

    /// <summary>
    /// Notations recognised when sniffing text for meta values.
    /// </summary>
    private const Notation SniffNotations =
      Notation.Null | Notation.Text | Notation.Boolean | Notation.Integer | Notation.Decimal |
      Notation.Angle | Notation.TimeSpan | Notation.DateTime | Notation.Guid | Notation.Point |
      Notation.Vector | Notation.Plane | Notation.Interval | Notation.Colour | Notation.Gradient |
      Notation.Function;

    private const string IoTypeKey = "t";
    private const string IoValueKey = "v";

    /// <summary>
    /// MetaValue instances that are initialised via <see cref="TryCreate"/> cannot refer
    /// to a type assistant specifically because the IPear world is separate to the IFormattable world.
    /// But it is useful, especially for formatting, to retain an mapping between the MetaValue and the
    /// corresponding formatting assistant.
    /// </summary>
    private ITypeAssistant _assistant;

    /// <summary>
    /// Represents a meta-value that is empty/null.
    /// </summary>
    public static MetaValue Null => new MetaValue(MetaType.None, null);

    /// <summary>
    /// Since MetaValue types are limited, not arbitrary, this function can determine if a given
    /// object can be used as a value in MetaData.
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
        case float _: case double _: return true;
        case Angle _: return true;
        case Interval _: return true;
        case Function _: return true;
        case string _: return true;
        case Guid _: return true;
        case Color _: case Colour _: return true;
        case Gradient _: return true;
        case Point3d _: case Vector3d _: case Plane _: case Transform _: return true;
        case byte[] _: return true;
        default: return false;
      }
    }

    private MetaValue(MetaType type, object value)
    {
      Type = type;
      _value = value;
      _assistant = null;
    }

    /// <summary>
    /// Tries to create a meta-value that can store the supplied data.
    /// </summary>
    /// <param name="value">Value to store.</param>
    /// <param name="meta">Created meta value, or null if the operation failed.</param>
    /// <param name="failure">If operation failed, a string message indicating reason for failure.</param>
    /// <remarks>Failures are reported as strings, not as Exceptions. This method does not throw exceptions.</remarks>
    public static bool TryCreate(object value, out MetaValue meta, out string failure)
    {
      failure = null;
      if (value == null)
      {
        // A null input succeeds and yields an empty value, not a failure.
        meta = Null;
        return true;
      }

      switch (value)
      {
        case bool b: meta = b; return true;
        case int s32: meta = s32; return true;
        case BigInteger iX: meta = iX; return true;
        // A float is widened to double, so there is no single-precision meta type. A float 0.1f is
        // stored as the double 0.100000001490116…
        case float f32: meta = (double)f32; return true;
        case double f64: meta = f64; return true;
        case Angle an: meta = an; return true;
        case Interval s2d: meta = s2d; return true;
        case Function fn: meta = fn; return true;
        case string txt: meta = txt; return true;
        case Guid uid: meta = uid; return true;
        case DateTime dt: meta = dt; return true;
        case TimeSpan ts: meta = ts; return true;
        case Color col: meta = col; return true;
        case Colour coe: meta = coe; return true;
        case Gradient grd: meta = grd; return true;
        case Point3d pt3: meta = pt3; return true;
        case Vector3d vec: meta = vec; return true;
        case Plane pln: meta = pln; return true;
        case Transform xfm: meta = xfm; return true;
        case byte[] bin: meta = bin; return true;

        default:
          // A pear is kept as prefixed serialised text ("S:", "A:" or "J:"). If serialisation
          // fails, control falls through to the failure message rather than recursing again.
          if (value is IPear pear)
          {
            if (TrySerialise(pear, out string text, out Message msg))
            {
              meta = text;
              failure = null;
              return true;
            }
          }
          else
            return TryCreate(Garden.IPear(value), out meta, out failure);
          break;
      }
      meta = Null;
      failure = $"Values of type '{Naming.Format(value.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' are not allowed as meta data.";
      return false;
    }

    /// <summary>
    /// Convert a text string to a value. If possible use the type of the supplied value as a hint.
    /// </summary>
    public static MetaValue Parse(string text, MetaValue hint)
    {
      // An empty string becomes the empty value. A string of only whitespace is kept verbatim as
      // text, so "  " round-trips.
      if (string.IsNullOrEmpty(text))
        return Null;
      if (string.IsNullOrWhiteSpace(text))
        return text;

      var fragments = Fragments.Create(text, Fragmentation.Default);
      // Recognised notations win over the hint. The hint is only consulted when sniffing produced
      // something FromSniff cannot store.
      var result = Interpret.Sniff(fragments, SniffNotations, out Notation used);
      if (used == Notation.Text)
        return (string)result.Value;

      MetaValue candidate = FromSniff(used, result.Value);
      if (candidate != null)
        return candidate;

      // Byte arrays have no text notation, so a byte hint is dropped and the text is stored as
      // text.
      if (hint.Type == MetaType.ByteArray) // We're not going to try to parse bytes from text.
        hint = Null;

      if (hint.Type != MetaType.None)
      {
        var assistant = hint.Assistant;
        // The assistant is only asked to parse when it can round-trip, so that formatting and
        // re-parsing give back the same value.
        if (assistant != null && assistant.ZupportsRoundTripping)
        {
          IPear pear = Garden.IPear(hint._value);
          result = assistant.Parse(null, text, pear);
          if (result.Success)
          {
            if (TryCreate(result.Value, out MetaValue mv, out string fail))
              return mv;
          }
        }
      }

      // Anything unrecognised is stored as plain text, so Parse never fails.
      return text;
    }

    /// <summary>
    /// Maps a sniffed notation onto the matching meta type. It returns null for notations that have
    /// no meta type, such as Null and Text, and callers treat null as "not storable".
    /// </summary>
    private static MetaValue FromSniff(Notation used, object value)
    {
      switch (used)
      {
        case Notation.Boolean: return (bool)value;

        case Notation.Integer:
          if (value is int s32)
            return s32;
          if (value is System.Numerics.BigInteger iX)
            return iX;
          // Sniffing is expected to yield only int or BigInteger for integers. Any other type is
          // treated as an internal inconsistency and throws.
          throw new Exception("Unrecognised integer type.");

        case Notation.Decimal:
          if (value is double f64)
            return f64;
          throw new Exception("Unrecognised decimal type.");

        case Notation.Interval: return (Interval)value;
        case Notation.Angle: return (Angle)value;
        case Notation.Colour: return (Colour)value;
        case Notation.Gradient: return (Gradient)value;
        case Notation.Function: return (Function)value;
        case Notation.Guid: return (Guid)value;
        case Notation.DateTime: return (DateTime)value;
        case Notation.TimeSpan: return (TimeSpan)value;
        case Notation.Point: return (Point3d)value;
        case Notation.Vector: return (Vector3d)value;
        case Notation.Plane: return (Plane)value;
      }
      return null;
    }
    #endregion

    #region Notation
    /// <summary>
    /// Returns this instance of MetaValue in notation format.
    /// This method is NOT intended to produce Json-compatible string data, but to create notation that is OUR OWN.
    /// Use this for storage in places where standard text is desired, like csv files.
    /// </summary>
    internal string ToNotation()
    {
      // Serialised text is not rendered. It is replaced by a fixed placeholder, so ToNotation is
      // not reversible for such values.
      if (IsSerialisedData)
        return "<serialised value>";

      switch (_value)
      {
        // The empty value becomes an empty string, which ParseNotation maps back to the empty
        // value.
        case null:
          return string.Empty;

        // Text is always quoted so that ParseNotation accepts it back as text.
        case string str:
          return Quote(str);

        case Point3d pt3:
          return $"({Honest(pt3.X)}, {Honest(pt3.Y)}, {Honest(pt3.Z)})";

        case Vector3d vec:
          return $"vec({Honest(vec.X)}, {Honest(vec.Y)}, {Honest(vec.Z)})";

        case Interval s2d:
          return $"{Honest(s2d.T0)} to {Honest(s2d.T1)}";

        case DateTime dt:
          // A value with no time-of-day part is written date-only. For example, midnight on a date
          // prints as "yyyy-MM-dd" without " 00:00:00".
          if (dt == dt.Date)
            return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
          else
            return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        case TimeSpan ts:
          {
            // The custom "hh:mm:ss" format carries no sign and no days, so the sign and the day
            // count are written separately. For example, minus 1 day and 2 hours gives "-1 days
            // 02:00:00".
            string prefix = ts < TimeSpan.Zero ? "-" : string.Empty;
            // Formatting is done on the absolute value, because the sign was already captured in
            // prefix.
            ts = ts.Duration();
            string time = ts.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
            if (ts.Days != 0)
              return $"{prefix}{ts.Days} days {time}";
            else
              return prefix + time;
          }

        default:
          return FormatValue(_value);
      }
    }

    private static string Honest(double value)
    {
      return NumberFormat.Honest.Format(value);
    }

    /// <summary>
    /// Puts quotes around a string, escaping inner quotes and
    /// all non-graphic characters (tab, newline, etc.)
    /// </summary>
    internal static string Quote(string text)
    {
      // The capacity is the text length plus the two quote characters; escaping can make the
      // output longer still.
      var builder = new StringBuilder(text.Length + 2);
      builder.Append('\"');
      foreach (char c in text)
      {
        switch (c)
        {
          case '"':
            builder.Append("\\\"");
            break;

          case '\\':
            builder.Append("\\\\");
            break;

          case '\n':
            builder.Append("\\n");
            break;

          case '\r':
            builder.Append("\\r");
            break;

          case '\t':
            builder.Append("\\t");
            break;

          case '\0':
            builder.Append("\\0");
            break;

          default:
            builder.Append(c);
            break;
        }
      }
      builder.Append('\"');
      return builder.ToString();
    }

    /// <summary>
    /// Attempts to parse notation into values that make conceptual sense.
    /// </summary>
    /// <returns>Successful result if text could be interpreted, a failure marker otherwise.</returns>
    internal static Result<MetaValue> ParseNotation(string text, MetaValue hint)
    {
      // A null hint behaves like an empty one.
      hint = hint ?? Null;
      // Whitespace or null text parses successfully to the empty value. The range 0..int.MaxValue
      // marks the whole input as consumed.
      if (string.IsNullOrWhiteSpace(text))
        return Result<MetaValue>.Succeed(Null, text ?? string.Empty, 0, int.MaxValue);

      if (hint.Type != MetaType.None)
      {
        // If the text is exactly the hint's own notation, the hint itself is returned. This keeps
        // the hint's exact type, for example a Number 3.0 whose notation could otherwise re-sniff
        // as Integer.
        if (string.Equals(text.Trim(), hint.ToNotation(), StringComparison.Ordinal))
          return Result<MetaValue>.Succeed(hint, text, 0, int.MaxValue);
      }

      var fragments = Fragments.Create(text, Fragmentation.Default);
      var result = Interpret.Sniff(fragments, SniffNotations, out Notation used);
      if (!result.Success) return result.WithValue<MetaValue>(null);
      if (used == Notation.Null) return result.WithValue<MetaValue>(Null);
      // Unlike Parse, strict notation only accepts text that is quoted with " or '. Bare words are
      // reported as errors.
      if (used == Notation.Text)
      {
        string trimmed = text.Trim();
        if (trimmed.Length > 0)
        {
          char c = trimmed[0];
          if (c == '"' || c == '\'')
            return result.WithValue<MetaValue>((string)result.Value);
        }

        // This string should not be interpreted as text, it is unrecognised.
        int start = text.Length - text.TrimStart().Length;
        return Result<MetaValue>.Fail("'" + trimmed + "' is not a recognised value. Text values must be enclosed in quotes.",
                                      text, start, start + trimmed.Length);
      }

      MetaValue meta = FromSniff(used, result.Value);
      if (meta == null)
        return Result<MetaValue>.Fail($"Values in '{used}' notation cannot be stored as meta data.",
                                      text, 0, int.MaxValue);

      // With a Number hint, an integer literal is promoted so the value keeps the hinted type: "3"
      // gives Number 3.0, not Integer 3.
      if (hint.Type == MetaType.Number && meta._value is int s32)
        meta = (double)s32;// <-- Important! Conversion to MetaValue is implicit.

      // A bare triple such as "(1, 2, 3)" sniffs as a point, and becomes a vector when the hint is
      // a vector.
      if (hint.Type == MetaType.Vector && meta._value is Point3d pt3) // Scalar conversion
        meta = new Vector3d(pt3);

      return result.WithValue<MetaValue>(meta);
    }
    #endregion

    #region Low-level Io
    /// <summary>
    /// Store this instance in an efficient manner, the values must be stored with stable names for restoral to work.
    /// </summary>
    internal void StoreEfficient(IWriter writer, Name typeName, Name valueName)
    {
      // MetaType is persisted as its integer value, so enum members must keep their numbers for
      // stored data to restore.
      writer.Integer32(typeName, (int)this.Type);
      switch (Type)
      {
        case MetaType.None:
          break;
        case MetaType.Boolean:
          writer.Boolean(valueName, (bool)_value);
          break;
        case MetaType.Integer:
          writer.Integer32(valueName, (int)_value);
          break;
        case MetaType.IntegerX:
          writer.IntegerXx(valueName, (BigInteger)_value);
          break;
        case MetaType.DateTime:
          writer.DateTime(valueName, (DateTime)_value);
          break;
        case MetaType.TimeSpan:
          writer.TimeSpan(valueName, (TimeSpan)_value);
          break;
        case MetaType.Guid:
          writer.Guid128(valueName, (Guid)_value);
          break;
        case MetaType.Number:
          writer.Number64(valueName, (double)_value);
          break;
        case MetaType.Interval:
          writer.Interval(valueName, (Interval)_value);
          break;
        case MetaType.Angle:
          writer.Angle(valueName, (Angle)_value);
          break;
        case MetaType.Text:
          writer.String(valueName, (string)_value);
          break;
        case MetaType.Point:
          writer.Point3d(valueName, (Point3d)_value);
          break;
        case MetaType.Vector:
          writer.Vector3d(valueName, (Vector3d)_value);
          break;
        case MetaType.Plane:
          writer.Plane(valueName, (Plane)_value);
          break;
        case MetaType.Transform:
          writer.Transform(valueName, (Transform)_value);
          break;
        // These three types persist through their own IStorable implementation.
        case MetaType.Function: case MetaType.Colour: case MetaType.Gradient:
          writer.Storable(valueName, (IStorable)_value);
          break;
        case MetaType.ByteArray:
          writer.Integer8Array(valueName, (byte[])_value);
          break;
        default:
          throw new InvalidOperationException("Unrecognized meta data type: " + Type.ToString());
      }
    }

    /// <summary>
    /// Restores this instance from stored data.
    /// </summary>
    internal static MetaValue RestoreEfficient(IReader reader, Name typeName, Name valueName)
    {
      MetaType type = (MetaType)reader.Integer32(typeName);
      switch (type)
      {
        case MetaType.None: return Null;
        case MetaType.Boolean: return new MetaValue(MetaType.Boolean, reader.Boolean(valueName));
        case MetaType.Integer: return new MetaValue(MetaType.Integer, reader.Integer32(valueName));
        case MetaType.IntegerX: return new MetaValue(MetaType.IntegerX, reader.IntegerXx(valueName));
        case MetaType.Interval: return new MetaValue(MetaType.Interval, reader.Interval(valueName));
        case MetaType.DateTime: return new MetaValue(MetaType.DateTime, reader.DateTime(valueName));
        case MetaType.TimeSpan: return new MetaValue(MetaType.TimeSpan, reader.TimeSpan(valueName));
        case MetaType.Guid: return new MetaValue(MetaType.Guid, reader.Guid128(valueName));
        case MetaType.Number: return new MetaValue(MetaType.Number, reader.Number64(valueName));
        case MetaType.Angle: return new MetaValue(MetaType.Angle, reader.Angle(valueName));
        case MetaType.Text: return new MetaValue(MetaType.Text, reader.String(valueName));
        case MetaType.Point: return new MetaValue(MetaType.Point, reader.Point3d(valueName));
        case MetaType.Vector: return new MetaValue(MetaType.Vector, reader.Vector3d(valueName));
        case MetaType.Plane: return new MetaValue(MetaType.Plane, reader.Plane(valueName));
        case MetaType.Transform: return new MetaValue(MetaType.Transform, reader.Transform(valueName));
        case MetaType.Colour: return new MetaValue(MetaType.Colour, reader.Storable<Colour>(valueName));
        case MetaType.Gradient: return new MetaValue(MetaType.Gradient, reader.Storable<Gradient>(valueName));
        case MetaType.Function: return new MetaValue(MetaType.Function, reader.Storable<Function>(valueName));
        // This goes through the byte[] conversion, so the restored array is duplicated and the
        // value owns its own copy.
        case MetaType.ByteArray: return reader.Integer8Array(valueName);
        default:
          throw new InvalidOperationException("Unrecognized meta data type: " + type.ToString());
      }
    }

    /// <summary>
    /// Store this instance in an efficient manner.
    /// </summary>
    public void Store(IWriter writer)
    {
      // The empty value writes nothing at all, not even a type entry.
      if (Type == MetaType.None)
        return;

      writer.Integer32(IoTypeKey, (int)this.Type);
      switch (Type)
      {
        case MetaType.Boolean:
          writer.Boolean(IoValueKey, (bool)_value);
          break;
        case MetaType.Integer:
          writer.Integer32(IoValueKey, (int)_value);
          break;
        case MetaType.IntegerX:
          writer.IntegerXx(IoValueKey, (BigInteger)_value);
          break;
        case MetaType.DateTime:
          writer.DateTime(IoValueKey, (DateTime)_value);
          break;
        case MetaType.TimeSpan:
          writer.Integer64(IoValueKey, ((TimeSpan)_value).Ticks);
          break;
        case MetaType.Guid:
          writer.Guid128(IoValueKey, (Guid)_value);
          break;
        case MetaType.Number:
          writer.Number64(IoValueKey, (double)_value);
          break;
        case MetaType.Interval:
          writer.Interval(IoValueKey, (Interval)_value);
          break;
        case MetaType.Angle:
          writer.Storable(IoValueKey, (Angle)_value);
          break;
        case MetaType.Text:
          writer.String(IoValueKey, (string)_value);
          break;
        case MetaType.Colour:
          writer.Storable(IoValueKey, (Colour)_value);
          break;
        case MetaType.Gradient:
          writer.Storable(IoValueKey, (Gradient)_value);
          break;
        case MetaType.Function:
          writer.Storable(IoValueKey, (Function)_value);
          break;
        case MetaType.Point:
          writer.Point3d(IoValueKey, (Point3d)_value);
          break;
        case MetaType.Vector:
          writer.Vector3d(IoValueKey, (Vector3d)_value);
          break;
        case MetaType.Plane:
          writer.Plane(IoValueKey, (Plane)_value);
          break;
        case MetaType.Transform:
          writer.Transform(IoValueKey, (Transform)_value);
          break;
        case MetaType.ByteArray:
          writer.Integer8Array(IoValueKey, (byte[])_value);
          break;
        default:
          throw new InvalidOperationException("Unrecognized meta data type: " + Type.ToString());
      }
    }

    /// <summary>
    /// Restores this instance from stored data.
    /// </summary>
    public static MetaValue Restore(IReader reader)
    {
      MetaType mt = (MetaType)reader.Integer32(IoTypeKey);
      switch (mt)
      {
        case MetaType.None: return Null;
        case MetaType.Boolean: return reader.Boolean(IoValueKey);
        case MetaType.Integer: return reader.Integer32(IoValueKey);
        case MetaType.IntegerX: return reader.IntegerXx(IoValueKey);
        case MetaType.Interval: return reader.Interval(IoValueKey);
        case MetaType.DateTime: return reader.DateTime(IoValueKey);
        case MetaType.TimeSpan: return TimeSpan.FromTicks(reader.Integer64(IoValueKey));
        case MetaType.Guid: return reader.Guid128(IoValueKey);
        case MetaType.Number: return reader.Number64(IoValueKey);
        case MetaType.Function: return reader.Storable<Function>(IoValueKey);
        case MetaType.Angle: return reader.Storable<Angle>(IoValueKey);
        case MetaType.Text: return reader.String(IoValueKey);

        // A colour may have been stored either as a raw byte array (an Eto colour) or as a Colour
        // storable. The item's shape decides which reader to use.
        case MetaType.Colour: // Colours can be Colour or byte type.
          var item = reader.FindItem(IoValueKey);
          if (item != null && item.IsArray && item.Type == GrasshopperIO.DataBase.DataType.Byte) // If it's a bunch of bytes.. try that.
            return Colour.FromEto(reader.EtoColor(IoValueKey));
          return reader.Storable<Colour>(IoValueKey);

        case MetaType.Gradient: return reader.Storable<Gradient>(IoValueKey);
        case MetaType.Point: return reader.Point3d(IoValueKey);
        case MetaType.Vector: return reader.Vector3d(IoValueKey);
        case MetaType.Plane: return reader.Plane(IoValueKey);
        case MetaType.Transform: return reader.Transform(IoValueKey);
        case MetaType.ByteArray: return reader.Integer8Array(IoValueKey);

        default:
          throw new InvalidOperationException("Unrecognized meta data type: " + mt.ToString());
      }
    }
    #endregion

    #region Text Io
    /// <summary>
    /// Do not append prefixes to these values.
    /// Use <see cref="TrySerialise"/> or <see cref="TryDeserialise"/> instead.
    /// </summary>
    public const string
      StorablePrefix = "S:",
      AssistantPrefix = "A:",
      JsonPrefix = "J:";

    /// <summary>
    /// GZip-compresses the bytes, then Base64-encodes them, so the result is safe to embed in text.
    /// </summary>
    private static string CompressAndEncode(byte[] bytes)
    {
      using (var stream = new MemoryStream())
      {
        // The GZip stream must be disposed before reading, because disposal flushes the final
        // block and footer. MemoryStream.ToArray still works after its stream is closed.
        using (GZipStream zipper = new GZipStream(stream, CompressionMode.Compress))
          zipper.Write(bytes, 0, bytes.Length);

        // Grab byte array copy BEFORE the stream is closed..
        return Convert.ToBase64String(stream.ToArray());
      }
    }

    /// <summary>
    /// The exact inverse of CompressAndEncode. Invalid Base64 or invalid gzip data throws instead
    /// of returning null.
    /// </summary>
    private static byte[] DecodeAndDecompress(string base64)
    {
      using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
      using (var zipper = new GZipStream(stream, CompressionMode.Decompress))
      using (var output = new MemoryStream())
      {
        zipper.CopyTo(output);
        return output.ToArray(); // This is a byte array copy, you can use it outside the using scope.
      }
    }

    /// <summary>
    /// This mechanism serialises maximally. It can persist just about anything, irrespective of whether it is supposed to be <see cref="MetaData"/> or not.
    /// Use this mechanism for transporting a single value in text, similar to Rhino's own Json serialisation or to convert values to notation strings.
    /// </summary>
    public static bool TrySerialise(IPear pear, out string text, out Message failure)
    {
      text = FromIStorable(pear, out failure);
      if (failure != null || text != null)
        return text != null;

      // Since some type assistants can serialise objects that are not IStorable... this function will consume those values.
      // Make sure IPears with supported 'Item' data is delegated first so that they don't end up in here.
      text = FromAssistant(pear, out failure);
      if (failure != null || text != null)
        return text != null;

      text = FromCommonObject(pear, out failure);
      if (failure != null || text != null)
        return text != null;

      failure = Message.Error("Unsupported Value",
        $"Values of type '{Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be serialised.");
      return false;
    }

    /// <summary>
    /// Expects the string to be prefixed by a valid prefix.
    /// </summary>
    public static bool TryDeserialise(string text, out IPear pear, out Message failure)
    {
      // The shortest accepted input is two characters, a prefix with an empty payload.
      if (text.Length < 2)
      {
        failure = Message.Error("Invalid Text", "The text encoding must contain at least two characters.");
        pear = null;
        return false;
      }

      string prefix = text.Substring(0, 2);
      if (!char.IsLetter(prefix[0]))
      {
        failure = Message.Error("Invalid Type", "The text encoding must start with a format identifier letter.");
        pear = null;
        return false;
      }

      if (prefix[1] != ':')
      {
        failure = Message.Error("Invalid Type", "The text encoding must start with a format identifier followed by a colon.");
        pear = null;
        return false;
      }

      text = text.Substring(2);

      // Prefix matching is case-insensitive, so "s:" is accepted like "S:". IsSerialisedData, by
      // contrast, only recognises upper-case prefixes.
      switch (prefix.ToUpperInvariant())
      {
        case StorablePrefix:
          pear = FromIStorable(text, out failure);
          return pear != null;

        case AssistantPrefix:
          pear = FromAssistant(text, out failure);
          return pear != null;

        case JsonPrefix:
          pear = FromJson(text, out failure);
          return pear != null;

        default:
          failure = Message.Error("Invalid Text", "The value text did not start with a known format identifier.");
          pear = null;
          return false;
      }
    }

    /// <summary>
    /// These keys name entries inside the serialised node, so changing them makes previously
    /// serialised text unreadable.
    /// </summary>
    const string IdValue = "DeSeVa";
    const string IdType = "DeSeTy";
    const string IdMeta = "DeSeMe";

    private static string FromIStorable(IPear pear, out Message failure)
    {
      var storable = pear.Item as IStorable;
      if (storable != null)
      {
        var write = Node.Create();
        write.Storable(IdValue, storable);
        // Meta data is written only when present. On read, a missing entry is whatever
        // reader.Storable returns for an absent key.
        if (!pear.Meta.IsNullOrEmpty())
          write.Storable(IdMeta, pear.Meta);
        var bytes = IO.WriteNodeToByteArray(write);
        // An empty byte result is reported as a failure rather than encoded as an empty payload.
        if (bytes.IsNullOrEmpty())
        {
          failure = Message.Error("Corrupt Data", "The data could not be serialised using standard mechanisms.");
          return null;
        }

        failure = null;
        return StorablePrefix + CompressAndEncode(bytes);
      }

      failure = null;
      return null;
    }

    private static string FromAssistant(IPear pear, out Message failure)
    {
      var assistant = TypeAssistantServer.FindByType(pear.Type);
      if (assistant != null)
      {
        // An assistant exists but cannot write. This returns a failure, which stops TrySerialise
        // from trying the Json route.
        if (!assistant.ZupportsReadWrite)
        {
          failure = Message.Error("Unsupported Value",
            $"Values of type '{Naming.Format(pear.Type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' cannot be serialised.");
          return null;
        }

        var write = Node.Create();
        // The CLR type is stored alongside the value, because the reader needs it to find the same
        // assistant again.
        write.Type(IdType, pear.Type);
        assistant.Write(write, IdValue, pear.Item);
        if (!pear.Meta.IsNullOrEmpty())
          write.Storable(IdMeta, pear.Meta);
        var bytes = IO.WriteNodeToByteArray(write);
        failure = null;
        return AssistantPrefix + CompressAndEncode(bytes);
      }

      failure = null;
      return null;
    }

    private static string FromCommonObject(IPear pear, out Message failure)
    {
      if (pear.Item is CommonObject co)
      {
        // These options are designed to present a clean Json string without binary data (meshes).
        var options = new SerializationOptions()
        {
          WriteUserData = true,
          WriteRenderMeshes = false,
          WriteAnalysisMeshes = false,
          RhinoVersion = SerializationOptions.MaxRhinoVersion
        };

        string json = co.ToJSON(options);
        if (string.IsNullOrWhiteSpace(json))
        {
          failure = Message.Error("Unsupported Data", "Json serialisation of a CommonObject failed.");
          return null;
        }

        if (!pear.Meta.IsNullOrEmpty())
        {
          var bytes = IO.WriteStorableToByteArray(pear.Meta);
          string base64 = Convert.ToBase64String(bytes);
          // Meta data rides inside the Json as a Base64 property named by IdMeta, and FromJson
          // reads it back from the same key.
          json = Prose.WriteToJson(json, IdMeta, base64);
        }

        failure = null;
        return JsonPrefix + json;
      }

      failure = null;
      return null;
    }

    private static IPear FromIStorable(string text, out Message failure)
    {
      var bytes = DecodeAndDecompress(text);
      if (bytes.IsNullOrEmpty())
      {
        failure = Message.Error("Invalid Text", "The text does not describe a known value.");
        return null;
      }

      var reader = IO.ReadNodeFromByteArray(bytes);
      if (reader == null)
      {
        failure = Message.Error("Invalid Text", "Reader object could not be created from text.");
        return null;
      }

      var value = reader.Storable(IdValue);
      if (value == null)
      {
        failure = Message.Error("Invalid Text", "The text could not be converted back into a value.");
        return null;
      }

      var meta = reader.Storable<MetaData>(IdMeta);
      failure = null;
      return Garden.IPear(value, meta);
    }

    private static IPear FromAssistant(string text, out Message failure)
    {
      // Decoding errors in the payload throw, rather than surfacing as a failure message.
      var reader = IO.ReadNodeFromByteArray(DecodeAndDecompress(text));
      if (reader == null)
      {
        failure = Message.Error("Invalid Text", "The text does not contain valid Grasshopper data.");
        return null;
      }

      var type = reader.Type(IdType);
      if (type == null)
      {
        failure = Message.Error("Invalid Data", "The type stored inside the text is not available to Grasshopper.");
        return null;
      }

      string typeName = Naming.Format(type, Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);
      var assistant = TypeAssistantServer.FindByType(type);
      if (assistant == null)
      {
        failure = Message.Error("Invalid Type", $"The type '{typeName}' is not supported in Grasshopper.");
        return null;
      }

      if (!assistant.ZupportsReadWrite)
      {
        failure = Message.Error("Unsupported Type", $"The type '{typeName}' can not be deserialised by Grasshopper.");
        return null;
      }

      if (!assistant.Read(reader, IdValue, out object value) || value == null)
      {
        failure = Message.Error("Read Failure", $"The assistant for '{typeName}' failed to reinstate the value.");
        return null;
      }

      MetaData meta = reader.Storable<MetaData>(IdMeta);
      failure = null;
      return Garden.IPear(value, meta);
    }

    private static IPear FromJson(string text, out Message failure)
    {
      var co = CommonObject.FromJSON(text);
      if (co == null)
      {
        failure = Message.Error("Unrecognised Json", "The Json could not be deserialised.");
        return null;
      }

      MetaData meta = MetaData.Empty;
      string base64 = Prose.ReadFromJson(text, IdMeta);
      // When no meta property is present, the pear gets MetaData.Empty.
      if (!string.IsNullOrWhiteSpace(base64))
        meta = IO.ReadStorableFromByteArray<MetaData>(Convert.FromBase64String(base64));

      failure = null;
      return Garden.IPear(co, meta);
    }
    #endregion

    #region Conversions & equality
    public static implicit operator MetaValue(bool value)
    {
      return new MetaValue(MetaType.Boolean, value);
    }

    public static implicit operator MetaValue(int value)
    {
      return new MetaValue(MetaType.Integer, value);
    }

    public static implicit operator MetaValue(BigInteger value)
    {
      // Normalisation step. BigInteger 42 becomes Integer 42, while 2^40 stays IntegerX. Equality,
      // sorting and storage all depend on Integer being the common small form.
      if (value >= int.MinValue && value <= int.MaxValue)
        return new MetaValue(MetaType.Integer, (int)value);
      else
        return new MetaValue(MetaType.IntegerX, value);
    }

    public static implicit operator MetaValue(double value)
    {
      return new MetaValue(MetaType.Number, value);
    }

    public static implicit operator MetaValue(Function value)
    {
      // A null function is replaced by the constant scalar function 0, so a Function value never
      // holds null.
      return new MetaValue(MetaType.Function, value ?? new ScalarFunction(0.0));
    }

    public static implicit operator MetaValue(Angle value)
    {
      return new MetaValue(MetaType.Angle, value);
    }

    public static implicit operator MetaValue(Interval value)
    {
      return new MetaValue(MetaType.Interval, value);
    }

    public static implicit operator MetaValue(string value)
    {
      // Null text becomes an empty string, so a Text value never holds null.
      return new MetaValue(MetaType.Text, value ?? string.Empty);
    }

    public static implicit operator MetaValue(Guid value)
    {
      return new MetaValue(MetaType.Guid, value);
    }

    public static implicit operator MetaValue(DateTime value)
    {
      return new MetaValue(MetaType.DateTime, value);
    }

    public static implicit operator MetaValue(TimeSpan value)
    {
      return new MetaValue(MetaType.TimeSpan, value);
    }

    public static implicit operator MetaValue(Color value)
    {
      // Eto colours are converted, so a Colour value always holds a Colour and never a Color.
      return new MetaValue(MetaType.Colour, Colour.FromEto(value));
    }

    public static implicit operator MetaValue(Colour value)
    {
      return new MetaValue(MetaType.Colour, value);
    }

    public static implicit operator MetaValue(Gradient value)
    {
      // A null gradient is replaced by a one-stop black linear RGB gradient.
      return new MetaValue(MetaType.Gradient, value ?? new GripGradient(Progression.Linear, Space3.Rgb, new double[1], new Color[] { Colors.Black }));
    }

    public static implicit operator MetaValue(Point3d value)
    {
      return new MetaValue(MetaType.Point, value);
    }

    public static implicit operator MetaValue(Vector3d value)
    {
      return new MetaValue(MetaType.Vector, value);
    }

    public static implicit operator MetaValue(Plane value)
    {
      return new MetaValue(MetaType.Plane, value);
    }

    public static implicit operator MetaValue(Transform value)
    {
      return new MetaValue(MetaType.Transform, value);
    }

    public static implicit operator MetaValue(byte[] value)
    {
      // Null becomes an empty array. The array is duplicated so later changes by the caller do not
      // alter the stored value.
      value = value ?? new byte[0];
      return new MetaValue(MetaType.ByteArray, value.Duplicate());
    }

    /// <summary>
    /// Determines whether the specified instance is equal to another <see cref="MetaValue"/>.
    /// Be aware that normalised numbers means that MetaValues of type <see cref="MetaType.Integer"/> or <see cref="MetaType.IntegerX"/>
    /// can compare equally to those of type <see cref="MetaType.Number"/>.
    /// </summary>
    public bool Equals(MetaValue other)
    {
      return Equals(this, other);
    }

    /// <summary>
    /// Sees whether the first instance of<see cref="MetaValue"/> is equal to the second, <paramref name="b"/>.
    /// Equality is based on the Type of both items and their internal storage value.
    /// Be aware that normalised numbers means that MetaValues of type <see cref="MetaType.Integer"/> or <see cref="MetaType.IntegerX"/>
    /// can compare equally to those of type <see cref="MetaType.Number"/>.
    /// </summary>
    public static bool Equals(MetaValue a, MetaValue b)
    {
      if (a.Type != b.Type)
      {
        // Only doubles that hold whole numbers within long range are compared across types.
        // BigIntegers beyond long range never equal a double.
        if (a._value is double f64 && f64.IsInteger64())
        {
          if (b._value is int s32)
            return (s32 == f64);
          if (b._value is BigInteger iX && BigInteger.Abs(iX) <= long.MaxValue)
            return ((double)iX == f64);
        }

        if (b._value is double f64b && f64b.IsInteger64())
        {
          if (a._value is int s32)
            return (s32 == f64b);
          if (a._value is BigInteger iX && BigInteger.Abs(iX) <= long.MaxValue)
            return ((double)iX == f64b);
        }

        // Any other pair of differing types is unequal.
        return false;
      }

      // Two empty values are always equal.
      if (a.Type == MetaType.None)
        return true;

      // Arrays are compared element by element, because Equals on arrays would only compare
      // references.
      if (a.Type == MetaType.ByteArray)
      {
        var x = (byte[])a._value;
        var y = (byte[])b._value;
        if (x.Length != y.Length)
          return false;

        for (int i = 0; i < x.Length; ++i)
        {
          if (x[i] != y[i])
            return false;
        }

        return true;
      }

      return a._value.Equals(b._value);
    }

    /// <summary>
    /// Implementation of IComparable interface to sort numeric values.
    /// UI systems following this convention will render negative numbers below positive numbers.
    /// </summary>
    public int CompareTo(MetaValue other)
    {
      return CompareTo(this, other);
    }

    /// <summary>
    /// Provide a comparison between two <see cref="MetaValue"/>!
    /// </summary>
    public static int CompareTo(MetaValue a, MetaValue b)
    {
      // Mixed numeric types order by value; all other mixed types order by the MetaType enum
      // value.
      if (a.Type != b.Type)
      {
        if (a._value is double f64 && f64.IsInteger64())
        {
          if (b._value is int s32)
            return f64.CompareTo((double)s32);
          if (b._value is BigInteger iX && BigInteger.Abs(iX) <= long.MaxValue)
            return -iX.CompareTo((long)f64);
        }

        if (b._value is double f64b && f64b.IsInteger64())
        {
          if (a._value is int s32)
            return ((double)s32).CompareTo(f64b);
          if (a._value is BigInteger iX && BigInteger.Abs(iX) <= long.MaxValue)
            return iX.CompareTo((long)f64b);
        }

        return a.Type.CompareTo(b.Type);
      }

      if (a.Type == MetaType.None)
        return 0;

      // Byte arrays sort lexicographically, with a shorter prefix first: [1,2] sorts before
      // [1,2,0], and [1,3] sorts after [1,2,9].
      if (a.Type == MetaType.ByteArray)
      {
        var x = (byte[])a._value;
        var y = (byte[])b._value;
        int count = Math.Min(x.Length, y.Length);
        for (int i = 0; i < count; ++i)
        {
          int c = x[i].CompareTo(y[i]);
          if (c != 0) return c;
        }
        return x.Length.CompareTo(y.Length);
      }

      // Values of the same type are ordered by their type assistant. Without an assistant they all
      // compare as 0, which means equal for sorting.
      var aa = TypeAssistantServer.FindByType(a._value.GetType());
      if (aa != null)
        return aa.Sort(a._value, b._value);
      else
        return 0;
    }
    #endregion

    #region As object
    /// <summary>
    /// The type of this <see cref="MetaValue"/>, must be one from
    /// <see cref="MetaType"/>
    /// </summary>
    public MetaType Type { get; }


    /// <summary>
    /// Formats meta value as text.
    /// </summary>
    public override string ToString()
    {
      if (IsSerialisedData)
        return "<serialised value>";

      return FormatValue(_value);
    }

    /// <summary>
    /// Tries to format any object as meta text.
    /// </summary>
    /// <remarks>
    /// If a type assistant is available for the value, it will be the one consulted for text formatting.
    /// If no type assistant exists and the value is constructed from known supported types, a best-effort formatting will be attempted.
    /// </remarks>
    public static string FormatValue(object value)
    {
      if (value == null)
        return string.Empty;

      switch (value)
      {
        case bool b: return b ? "true" : "false";
        case int s32: return s32.ToString();
        case BigInteger iX: return iX.ToString();
        case DateTime dt: return dt.ToString();
        case TimeSpan ts: return ts.ToString();
        case double f64: return NumberFormat.Honest.Format(f64);
        case Angle an: return an.ToString();
        case string txt: return txt.EncodeWhitespace(WhitespaceType.Tab | WhitespaceType.LineFeed); // Tabs and line feeds are encoded so the text does not delimit lines.
        case Guid uid: return uid.ToString();

        case Color col:
          return Colour.FromEto(col).ToNamedString(); // When formatting meta data, named colours are slightly more important.

        case Colour coe:
          return coe.ToNamedString();

        case Point3d pt3:
          return TypeAssistantServer.Find<Point3d>()?.Format((Point3d)value) ?? "point";

        case Vector3d vec:
          return TypeAssistantServer.Find<Vector3d>()?.Format((Vector3d)value) ?? "vector";

        case Plane pln:
          return TypeAssistantServer.Find<Plane>()?.Format((Plane)value) ?? "plane";

        case Transform xfm:
          return TypeAssistantServer.Find<Transform>()?.Format((Transform)value) ?? "transform";

        case byte[] bin:
          return $"byte[{bin.Length}]";

        default:
          return value.ToString();
      }
    }
    #endregion

    #region IEquatable and IComparable & IAutomate (for sorting)
    /// <inheritdoc />
    public override int GetHashCode()
    {
      // The empty value hashes to a fixed -1.
      if (_value == null)
        return -1;
      switch (_value)
      {
        case int s32: return ((double)s32).GetHashCode();
        case BigInteger iX: return ((double)iX).GetHashCode();
        case double f64: return f64.GetHashCode();
        case byte[] bin:
          unchecked
          {
            int hash = bin.Length;
            foreach (byte x in bin)
              hash = hash * 31 + x;
            return hash;
          }
      }
      return (Type.GetHashCode() ^ _value.GetHashCode());
    }
    #endregion

    /// <summary>
    /// Tries to find the correct <see cref="ITypeAssistant"/> for this instance of Metadata.
    /// </summary>
    public ITypeAssistant Assistant
    {
      get
      {
        // The resolved assistant is cached. A null result, as for None or a type with no
        // assistant, is looked up again on every access.
        _assistant = _assistant ?? ResolveAssistant();
        return _assistant;
      }
    }
    private ITypeAssistant ResolveAssistant()
    {
      if (Type == MetaType.None)
        return null;

      return TypeAssistantServer.FindByType(_value.GetType());
    }

    /// <summary>
    /// Gets the raw IntendedData type that was given to this MetaData instance.
    /// </summary>
    public object InternalData => _value;

    /// <summary>
    /// Gets the value, deserialised if this instance of <see cref="MetaValue"/> holds special serialised internal data.
    /// </summary>
    public object IntendedData
    {
      get
      {
        // Serialised text is decoded on each access. If decoding fails, the raw prefixed string is
        // returned instead.
        if (IsSerialisedData)
        {
          try
          {
            if (TryDeserialise((string)_value, out IPear pear, out Message failure) && pear != null)
              return pear;
          }
          catch (Exception)
          {
          }
        }

        return _value;
      }
    }
    #region Extraction of Data
    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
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
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out int value)
    {
      // Regardless of how values were stored, if we can coerce them into a nice int, do that.

      if (Type == MetaType.Integer)
      {
        value = (int)_value;
        return true;
      }

      // A Number is accepted when it holds a whole value in int range: 3.0 gives 3, while 3.5 or
      // 1e10 fail.
      if (Type == MetaType.Number)
      {
        double d64 = (double)_value;
        if (d64.IsInteger32())
        {
          value = (int)d64;
          return true;
        }
      }

      value = 0;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// In addition to <see cref="MetaType.IntegerX"/> this accessor also attempts to
    /// rescue <see cref="MetaType.Integer"/> and <see cref="MetaType.Number"/> data.
    /// Take caution when calling this accessor.
    /// </summary>
    public bool Get(out BigInteger value)
    {
      // None: Handled by default path.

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

      // Whole-valued doubles are converted through long, so only values within long range are
      // rescued.
      if (Type == MetaType.Number)
      {
        double d64 = (double)_value;
        if (d64.IsInteger64())
        {
          value = (long)d64;
          return true;
        }
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value as a floating point number. If the meta value contains an integer, it will be promoted to floating point.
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
        // Large IntegerX values may lose precision when converted to double, because a double
        // holds only 53 significant bits.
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
    /// Gets the value, if this meta value holds an angle.
    /// </summary>
    public bool Get(out Angle value)
    {
      if (Type == MetaType.Angle)
      {
        value = (Angle)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out DateTime value)
    {
      if (Type == MetaType.DateTime)
      {
        value = (DateTime)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out TimeSpan value)
    {
      if (Type == MetaType.TimeSpan)
      {
        value = (TimeSpan)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Interval value)
    {
      if (Type == MetaType.Interval)
      {
        value = (Interval)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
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
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out string value)
    {
      if (Type == MetaType.Text)
      {
        value = (string)_value;
        return true;
      }

      value = null;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Guid value)
    {
      if (Type == MetaType.Guid)
      {
        value = (Guid)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Sees whether this metavalue contains special data that needs more processing in order to become meaningful data.
    /// </summary>
    public bool IsSerialisedData
    {
      get
      {
        if (Type == MetaType.Text)
        {
          string txt = (string)_value;
          if (string.IsNullOrWhiteSpace(txt))
            return false;
          // Surrounding whitespace is ignored when detecting prefixes, and the check is
          // case-sensitive, so " S:xyz" counts but "s:xyz" does not.
          txt = txt.Trim();
          // At least one payload character is required after the two-character prefix.
          if (txt.Length < 3)
            return false;
          if (txt[1] != ':')
            return false;

          if (txt.StartsWith(AssistantPrefix)) return true;
          if (txt.StartsWith(StorablePrefix)) return true;
          if (txt.StartsWith(JsonPrefix)) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Color value)
    {
      if (Type == MetaType.Colour)
      {
        // The stored Colour is converted to an Eto colour on every call.
        value = ((Colour)_value).ToEto();
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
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

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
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

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Point3d value)
    {
      if (Type == MetaType.Point)
      {
        value = (Point3d)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Vector3d value)
    {
      if (Type == MetaType.Vector)
      {
        value = (Vector3d)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Plane value)
    {
      if (Type == MetaType.Plane)
      {
        value = (Plane)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out Transform value)
    {
      if (Type == MetaType.Transform)
      {
        value = (Transform)_value;
        return true;
      }

      value = default;
      return false;
    }

    /// <summary>
    /// Gets the value, if this meta value actually holds something relevant.
    /// </summary>
    public bool Get(out byte[] value)
    {
      if (Type == MetaType.ByteArray)
      {
        // A copy is returned so callers cannot modify the stored array.
        value = ((byte[])_value).Duplicate();
        return true;
      }

      value = null;
      return false;
    }
    #endregion
  }
}
