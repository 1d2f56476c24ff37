/*
 * Builds indented SML text in a StringBuilder that starts with a fixed header line. BeginElement
 * writes an escaped name line and raises the shared Depth; disposing the returned SmlElement
 * lowers Depth and writes the closing line at the parent's indent. BeginAttribute starts a line at
 * the current indent, Add and AddValue append space-separated escaped values to it, and disposing
 * ends the line, optionally after a comment. Because Depth is shared by every block, blocks must
 * be disposed in the reverse order they were opened, usually through nested using statements, or
 * the indentation and closures will not line up.
 */
using System;
using System.Linq;
using System.Text;

namespace GrasshopperIO.DataBase
{
  /// <summary>
  /// Writes SML compliant indented text.
  /// </summary>
  public sealed class SmlWriter
  {
    #region Constants
    /// <summary>
    /// Written on its own line, at the parent's indent, when an element is disposed.
    /// </summary>
    const string Closure = "End";
    #endregion

    #region Fields
    readonly StringBuilder _text;

    #endregion

    #region Constructors
    public SmlWriter(string indent = " ")
    {
      // A null indent becomes empty, so IndentText is empty at every depth.
      IndentCode = indent ?? string.Empty;
      _text = new StringBuilder();
      _text.AppendLine("# Grasshopper 2.0 SML compliant file");
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Gets the current indentation depth.
    /// </summary>
    public int Depth { get; private set; }

    /// <summary>
    /// Gets the indentation code.
    /// </summary>
    public string IndentCode { get; }

    /// <summary>
    /// Gets the current indentation whitespace.
    /// </summary>
    public string IndentText
    {
      get
      {
        if (Depth == 0)
          return string.Empty;
        if (Depth == 1)
          return IndentCode;
        // With a one-character code such as a tab, Depth 3 gives three tabs.
        if (IndentCode.Length == 1)
          return new string(IndentCode[0], Depth);
        // For longer codes each of Depth spaces is replaced by the code, so a two-space code at
        // Depth 3 gives six spaces.
        return new string(' ', Depth).Replace(" ", IndentCode);
      }
    }
    #endregion

    #region Public methods
    public override string ToString()
    {
      // Trim drops the newline left by the last AppendLine.
      return _text.ToString().Trim();
    }

    /// <summary>
    /// Create a new Element dictionary.
    /// </summary>
    public SmlElement BeginElement(string name)
    {
      return new SmlElement(this, name);
    }

    /// <summary>
    /// Create a new Element dictionary.
    /// </summary>
    public SmlElement BeginElement(Name name)
    {
      // An indexed name such as label Point with index 2 becomes "Point[2]" and is then escaped
      // like any other name.
      if (name.IsIndexed)
        return BeginElement(name.Label + "[" + name.Index + "]");

      return BeginElement(name.Label);
    }

    /// <summary>
    /// Create a new attribute list.
    /// </summary>
    public SmlAttribute BeginAttribute(string name)
    {
      return new SmlAttribute(this, name);
    }

    /// <summary>
    /// Create a new attribute list.
    /// </summary>
    public SmlAttribute BeginAttribute(Name name)
    {
      if (name.IsIndexed)
        return BeginAttribute(name.Label + "[" + name.Index + "]");

      return BeginAttribute(name.Label);
    }
    #endregion

    #region Private methods
    void WriteLine(string line)
    {
      // A null line still produces an indented empty line.
      _text.AppendLine(IndentText + (line ?? string.Empty));
    }

    /// <summary>
    /// Escape potentially malicious text with quote symbols.
    /// </summary>
    public static string Escape(string text)
    {
      // Null is written as "-", so a literal "-" must be quoted to stay distinct from it, and an
      // empty string becomes a pair of quotes.
      if (text == null)
        return "-";
      if (text.Length == 0)
        return "\"\"";
      if (text == "-")
        return "\"-\"";

      bool whitespace = false;
      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];
        // The text is split on the first kind of line break found. For "a\r\nb" the split is on
        // '\r', and Surround removes the leftover '\n', which gives "a"/"b".
        if (c == '\n')
          return Break(text.Split('\n'));
        if (c == '\r')
          return Break(text.Split('\r'));
        // Whitespace and '#' force quoting, because this writer uses '#' to start a comment on an
        // attribute line.
        if (char.IsWhiteSpace(c))
          whitespace = true;
        else if (c == '#')
          whitespace = true;
      }

      if (whitespace)
        return Surround(text);

      return text;
    }

    /// <summary>
    /// Escape text with quotes.
    /// </summary>
    static string Surround(string text)
    {
      // Text that already starts and ends with a quote is returned unchanged, so its inner quotes
      // are not doubled.
      if (text.Length >= 2 && text[0] == '"' && text.Last() == '"')
        return text;

      // Embedded quotes are doubled, so a"b becomes "a""b".
      text = text.Replace("\"", "\"\"");
      text = text.Replace("\n", string.Empty);
      text = text.Replace("\r", string.Empty);
      return "\"" + text + "\"";
    }

    /// <summary>
    /// Join multiple lines with slashes.
    /// </summary>
    static string Break(string[] lines)
    {
      for (int i = 0; i < lines.Length; i++)
        lines[i] = Surround(lines[i]);

      return string.Join("/", lines);
    }
    #endregion

    #region Element object
    /// <summary>
    /// Represents an SML element block.
    /// </summary>
    public sealed class SmlElement : IDisposable
    {
      bool _active;
      SmlWriter _writer;

      public SmlElement(SmlWriter writer, string name)
      {
        _active = true;
        _writer = writer ?? throw new ArgumentNullException("writer");
        writer.WriteLine(Escape(name));
        // Depth rises after the name is written, so the name sits at the parent's indent and its
        // children sit one level deeper.
        writer.Depth++;
      }

      public void Dispose()
      {
        // The _active flag makes a second Dispose do nothing, so Depth is never lowered twice for
        // one element.
        if (_active)
        {
          _active = false;
          // Depth is lowered before writing the closure, so the closing line aligns with the
          // element's name.
          _writer.Depth--;
          _writer.WriteLine(Closure);
          _writer = null;
        }
      }
    }
    #endregion

    #region Attribute object
    /// <summary>
    /// Represents an SML attribute block.
    /// </summary>
    public sealed class SmlAttribute : IDisposable
    {
      bool _active;
      SmlWriter _writer;

      public SmlAttribute(SmlWriter writer, string name)
      {
        _active = true;
        _writer = writer ?? throw new ArgumentNullException("writer");
        // No newline is written here, so any values added before Dispose land on this same line.
        writer._text.Append(writer.IndentText);
        writer._text.Append(Escape(name));
      }

      public void Dispose(string comment)
      {
        if (_active)
        {
          if (!string.IsNullOrWhiteSpace(comment))
          {
            // A comment shares the attribute's line, so a line break in it would split the entry.
            if (comment.Contains("\n") || comment.Contains("\r"))
              throw new Exception("Sml comments may not contain line breaks.");

            _writer._text.Append(" # ");
            _writer._text.Append(comment.Trim());
          }

          Dispose();
        }
      }

      public void Dispose()
      {
        if (_active)
        {
          _active = false;
          _writer._text.AppendLine();
          _writer = null;
        }
      }

      public void Add(string value)
      {
        // Each value is preceded by a single space and escaped.
        _writer._text.Append(" " + Escape(value));
      }

      void AddTypeCode(DataType type)
      {
        switch (type)
        {
          // A type marker is written before the values for complex numbers and paths only.
          case DataType.Complex128: Add("(complex)"); break;
          case DataType.FilePath: Add("(path)"); break;
        }
      }

      public void AddValue(Value value)
      {
        AddTypeCode(value.Type);

        if (value.IsArray)
        {
          Array data = (Array)value.RawData;
          // A null or empty array is written as a single "-".
          if (data == null || data.Length == 0) { Add("-"); return; }
          foreach (object raw in data) AddItem(value.Type, raw);
        }
        else AddItem(value.Type, value.RawData);
      }

      void AddItem(DataType type, object raw)
      {
        switch (type)
        {
          case DataType.Boolean:
            Add((bool)raw ? "true" : "false");
            break;

          case DataType.Byte:
          case DataType.Integer32:
          case DataType.UInteger32:
          case DataType.Integer64:
          case DataType.UInteger64:
          case DataType.Guid128:
          case DataType.BigInteger:
            Add(raw.ToString());
            break;

          case DataType.Float32:
            string item_f = ((float)raw).ToString("R");
            // Integral results get ".0", so 3f is written 3.0, while exponent forms such as 1E+20
            // are kept as they are.
            if (!item_f.Contains('e') && !item_f.Contains('E') && !item_f.Contains('.'))
              item_f += ".0";
            Add(item_f);
            break;

          case DataType.Float64:
            string item_d = ((double)raw).ToString("R");
            if (!item_d.Contains('e') && !item_d.Contains('E') && !item_d.Contains('.'))
              item_d += ".0";
            Add(item_d);
            break;

          case DataType.Decimal96:
            // The "$" suffix marks decimals, so 1.5m is written 1.5$.
            string item_m = ((decimal)raw).ToString("G") + "$";
            Add(item_m);
            break;

          case DataType.Complex128:
            System.Numerics.Complex c = (System.Numerics.Complex)raw;
            // A plus sign is added only for a non-negative imaginary part, so (1, 2) gives 1+2i
            // and (1, -2) gives 1-2i.
            Add(c.Real.ToString("R") + (c.Imaginary >= 0 ? "+" : string.Empty) + c.Imaginary.ToString("R") + "i");
            break;

          case DataType.DateTime64:
            // Either a DateTime or a TimeSpan is accepted; any other raw value writes nothing.
            if (raw is DateTime dt)
              Add(dt.ToString("yyyy-MM-dd-HH-mm-ss(fff)"));
            else if (raw is TimeSpan ts)
              Add(ts.ToString(@"d\.hh\.mm\.ss\(fff\)"));
            break;

          case DataType.Version:
            Version v = (Version)raw;
            // System.Version reports unset Build and Revision as -1, so new Version(1, 2) is
            // written 1.2.-1.-1.
            Add(v.Major + "." + v.Minor + "." + v.Build + "." + v.Revision);
            break;

          case DataType.String:
            string text = Escape((string)raw);
            // String values are always quoted, so abc is written "abc"; multi-line output from
            // Break already starts and ends with quotes and is left as it is.
            if (!text.StartsWith("\"") && !text.EndsWith("\""))
              text = "\"" + text + "\"";
            Add(text);
            break;

          case DataType.FilePath:
            ((AbsRelPaths)raw).Write(this);
            break;

          case DataType.Serializable:
            // Any payload that is not a byte array is written as base64:-.
            if (raw is byte[] bytes)
              Add("base64:" + Convert.ToBase64String(bytes));
            else
              Add("base64:-");
            break;

          default: throw new InvalidOperationException("Unrecognized type: " + type);
        }
      }
      #endregion
    }
  }
}
