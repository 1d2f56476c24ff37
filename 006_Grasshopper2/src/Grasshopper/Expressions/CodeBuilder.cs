using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Grasshopper.Extensions;
using Eto.Drawing;

namespace Grasshopper.Expressions
{
  /// <summary>
  /// Provides a programmatic API for construct multi-line textual expressions.
  /// </summary>
  public sealed class CodeBuilder
  {
    #region Fields

    /// <summary>
    /// This single buffer holds all content. Every append method writes into it.
    /// </summary>
    private readonly StringBuilder _builder;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeBuilder"/> class.
    /// </summary>
    public CodeBuilder()
    {
      _builder = new StringBuilder();
      DepthText = "  ";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeBuilder"/> class.
    /// </summary>
    /// <param name="capacity">Initial internal buffer capacity. A buffer of at least this many
    /// characters will be allocated</param>
    public CodeBuilder(int capacity)
    {
      _builder = new StringBuilder(capacity);
      DepthText = "  ";
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeBuilder"/> class.
    /// </summary>
    /// <param name="content">Initial builder content.</param>
    public CodeBuilder(string content)
    {
      _builder = new StringBuilder(content);
      DepthText = "  ";
    }

    #endregion

    #region  Properties
    /// <summary>
    /// Gets the length of the internal content buffer.
    /// </summary>
    public int Length => _builder.Length;

    /// <summary>
    /// Gets the current indentation level. Use the <see cref="Indent()"/> methods to change it.
    /// </summary>
    public int Depth { get; private set; }

    /// <summary>
    /// Gets or sets current representation for a single indentation level.
    /// Default value is "  " (2 spaces).
    /// </summary>
    public string DepthText { get; set; }

    /// <summary>
    /// Prefix is rebuilt from DepthText on each access, so changing DepthText affects the next line
    /// written. With Depth 3 and two-space DepthText it is six spaces. A zero or negative Depth
    /// gives an empty prefix.
    /// </summary>
    public string Prefix
    {
      get
      {
        if (Depth <= 0) return string.Empty;
        if (string.IsNullOrEmpty(DepthText)) return string.Empty;

        var single = DepthText.ToCharArray();
        var bigger = new char[single.Length * Depth];
        for (var i = 0; i < Depth; ++i)
          Array.Copy(single, 0, bigger, i * single.Length, single.Length);
        return new string(bigger);
      }
    }

    #endregion

    #region Append Methods
    /// <summary>
    /// Adds a new text-line to the builder.
    /// </summary>
    /// <param name="line">Line content.</param>
    public void AddLine(string line)
    {
      // Single-line text is written as one prefixed line.
      if (line.IsSingleLineString())
      {
        _builder.AppendLine(Prefix + line);
        return;
      }

      var lines = line.SplitLines();
      if (0 == lines.Length)
      {
        AddLine();
        return;
      }

      // Blank lines are dropped. If nothing remains, a bare unprefixed newline is written.
      lines = lines.RemoveAll(string.IsNullOrWhiteSpace);
      if (0 == lines.Length)
      {
        AddLine();
        return;
      }

      // The first line goes at the current depth and the remaining lines one level deeper, giving
      // a hanging indent.
      _builder.AppendLine(Prefix + lines[0]);

      using (Indent())
      {
        for (var i = 1; i < lines.Length; ++i)
          _builder.AppendLine(Prefix + lines[i]);
      }
    }

    /// <summary>
    /// Adds a new text-line to the builder.
    /// </summary>
    /// <param name="line">Line content format.</param>
    /// <param name="arguments">Line content arguments.</param>
    public void AddLine(string line, params object[] arguments)
    {
      AddLine(string.Format(line, arguments));
    }

    /// <summary>
    /// Adds a new line.
    /// </summary>
    public void AddLine()
    {
      // Empty lines never receive the indentation prefix.
      _builder.AppendLine();
    }

    /// <summary>
    /// Ensures that if the current content does not end in a new-line, a line break is added.
    /// </summary>
    public void EnsureNewLine()
    {
      if (_builder.Length == 0)
        return; // Empty buffers are always 'new lines'.

      // Either line-break character counts as a line end, so text ending in "\r\n" or a lone "\r"
      // needs no extra break.
      var last = _builder[_builder.Length - 1];
      if (last == '\n') return;
      if (last == '\r') return;

      AddLine();
    }

    /// <summary>
    /// Appends a fragment to the builder.
    /// </summary>
    /// <param name="fragment">Fragment to append.</param>
    public void Add(string fragment)
    {
      // Fragments get no prefix and no line break. They continue the current line.
      _builder.Append(fragment);
    }

    /// <summary>
    /// Append a formatted fragment to the builder.
    /// </summary>
    /// <param name="fragment">Fragment format string.</param>
    /// <param name="arguments">Arguments.</param>
    public void Add(string fragment, params object[] arguments)
    {
      Add(string.Format(fragment, arguments));
    }

    /// <summary>
    /// Adds multiple lines that represent a sequence of arguments, and adds a comma after
    /// each one except for the last. This is an aesthetic method.
    /// </summary>
    /// <param name="arguments">Arguments to add.</param>
    public void AddMultiLineArgList(IEnumerable<string> arguments)
    {
      // The arguments are materialised first so the last element is known and gets no comma. Each
      // argument is one level deeper. An empty list writes nothing.
      var args = arguments.ToArray();
      using (Indent())
      {
        for (var i = 0; i < args.Length; ++i)
        {
          var com = i < args.Length - 1 ? "," : string.Empty;
          AddLine(args[i] + com);
        }
      }
    }
    #endregion

    #region Scope Methods
    /// <summary>
    /// Increase the indentation depth by one, and return an instance that will automatically
    /// decrease the depth when it's disposed.
    /// </summary>
    /// <returns>A disposable instance.</returns>
    public IDisposable Indent()
    {
      return new Indentation(this);
    }

    /// <summary>
    /// Increase the indentation depth by the given amount, and return an instance that will automatically
    /// restore the depth when it's disposed.
    /// </summary>
    /// <param name="amount">Number of indentation levels to add.</param>
    /// <returns>A disposable instance.</returns>
    public IDisposable Indent(int amount)
    {
      return new Indentation(this, amount);
    }

    /// <summary>
    /// Increase the indentation depth by one, and return an instance that will automatically
    /// decrease the depth when it's disposed. Append a terminal statement when exiting.
    /// </summary>
    /// <returns>A disposable instance.</returns>
    /// <param name="terminus">Statement to append when exiting indented block.</param>
    public IDisposable Indent(string terminus)
    {
      return new Indentation(this, 1, terminus);
    }

    /// <summary>
    /// Creates a C# { } scope in the code.
    /// </summary>
    /// <param name="suffix">Suffix that should follow closing brace.</param>
    /// <returns>An object that, when disposed, will close the scope.</returns>
    public IDisposable Scope(string suffix = null)
    {
      if (suffix == null) suffix = string.Empty;
      return new CsScope(this, suffix);
    }

    private sealed class Indentation : IDisposable
    {
      /// <summary>
      /// The depth at creation is stored and restored on dispose, rather than subtracting amount.
      /// Nested scopes therefore return exactly to their starting level.
      /// </summary>
      private readonly int _depth;
      private CodeBuilder _builder;
      private readonly string _terminus;

      /// <param name="builder">The builder to unwind once disposed.</param>
      /// <param name="amount">Number of indentation levels to add.</param>
      /// <param name="terminus">The terminus statement.</param>
      /// <exception cref="ArgumentNullException"><paramref name="builder"/>
      /// is <c>null</c>.</exception>
      public Indentation(CodeBuilder builder, int amount = 1, string terminus = null)
      {
        _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        _depth = builder.Depth;
        _terminus = terminus;
        builder.Depth += amount;
      }

      public void Dispose()
      {
        // The builder reference is cleared so a second Dispose does nothing.
        var builder = _builder;
        _builder = null;
        if (null == builder)
          return;

        builder.Depth = _depth;
        // The terminus is written after the depth is restored, so it sits at the outer level.
        if (!string.IsNullOrWhiteSpace(_terminus))
          builder.AddLine(_terminus);
      }
    }

    private sealed class CsScope : IDisposable
    {
      private readonly int _depth;
      private readonly string _suffix;
      private CodeBuilder _builder;

      public CsScope(CodeBuilder builder, string suffix)
      {
        _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        _suffix = suffix ?? throw new ArgumentNullException(nameof(builder));
        _depth = builder.Depth;

        // The opening brace goes at the outer depth, and the content that follows goes one level
        // deeper.
        builder.AddLine("{");
        builder.Depth += 1;
      }

      #region Implicit IDisposable
      public void Dispose()
      {
        var builder = _builder;
        _builder = null;
        if (null == builder)
          return;

        builder.Depth = _depth;
        // This puts the closing brace on its own line even when the last Add left a partial line.
        builder.EnsureNewLine();
        builder.AddLine("}" + _suffix);
      }
      #endregion
    }

    #endregion

    #region ToString
    public override string ToString()
    {
      return _builder.ToString();
    }
    #endregion

    #region Static Methods
    # region Literal Constructors

    private static string DecimalFormat(int index, int accuracy)
    {
      // This builds a composite format item. Index 0 with accuracy 3 gives "{0:0.###}". Accuracy
      // is capped at 12, and '#' drops trailing zeros.
      if (accuracy <= 0)
        return "{" + index + ":0}";

      accuracy = Math.Min(accuracy, 12);
      return "{" + index + ":0." + new string('#', accuracy) + "}";
    }

    /// <summary>
    /// Converts a Boolean to its textual C# equivalent.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>A literal, textual representation of the value.</returns>
    public static string Cs(bool value)
    {
      return value ? "true" : "false";
    }

    /// <summary>
    /// Converts a number to its textual C# representation.
    /// </summary>
    /// <param name="number">Number to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the number.</returns>
    public static string Cs(float number, int accuracy = -1)
    {
      if (Single.IsPositiveInfinity(number))
        return "float.PositiveInfinity";

      if (Single.IsNegativeInfinity(number))
        return "float.NegativeInfinity";

      if (Single.IsNaN(number))
        return "float.NaN";

      if (accuracy < 0)
      {
        // Values within 1e-8 of their integer part are written without a fraction.
        if (Math.Abs((int) number - number) < 1e-8)
          return FormattableString.Invariant($"{number:0}");

        return FormattableString.Invariant($"{number:0.##}f");
      }

      if (accuracy == 0)
        return FormattableString.Invariant($"{number:0}");

      // 1.23456f with accuracy 2 becomes "1.23f".
      return string.Format(CultureInfo.InvariantCulture, DecimalFormat(0, accuracy) + "f", number);
    }

    /// <summary>
    /// Converts a number to its textual C#  representation.
    /// </summary>
    /// <param name="number">Number to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the number.</returns>
    public static string Cs(double number, int accuracy = -1)
    {
      if (Double.IsPositiveInfinity(number))
        return "double.PositiveInfinity";

      if (Double.IsNegativeInfinity(number))
        return "double.NegativeInfinity";

      if (Double.IsNaN(number))
        return "double.NaN";

      if (accuracy < 0)
      {
        // Values within 1e-8 of their integer part are written without a fraction.
        if (Math.Abs((int) number - number) < 1e-8)
          return FormattableString.Invariant($"{number:0}");

        // This keeps at most six fractional digits: 0.1234567 becomes "0.123457".
        return FormattableString.Invariant($"{number:0.######}");
      }

      if (accuracy == 0)
        return FormattableString.Invariant($"{number:0}");

      // The invariant culture makes the decimal separator always '.', whatever the current
      // culture.
      return string.Format(CultureInfo.InvariantCulture, DecimalFormat(0, accuracy), number);
    }

    /// <summary>
    /// Converts a number to its textual C#  representation.
    /// </summary>
    /// <param name="number">Number to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the number.</returns>
    public static string Cs(decimal number, int accuracy = -1)
    {
      // The extreme and common values are written as named constants.
      if (decimal.MaxValue == number)
        return "decimal.MaxValue";

      if (decimal.MinValue == number)
        return "decimal.MinValue";

      if (number == decimal.Zero)
        return "decimal.Zero";

      if (number == decimal.One)
        return "decimal.One";

      if (accuracy < 0)
      {
        // A fraction smaller than 1e-8 counts as a whole number.
        if (Math.Abs(decimal.Truncate(number) - number) < 0.00000001m)
          return FormattableString.Invariant($"{number:0}");

        return FormattableString.Invariant($"{number:0.####}m");
      }

      if (accuracy == 0)
        return FormattableString.Invariant($"{number:0}");

      // The "m" suffix marks the text as a decimal literal.
      return string.Format(CultureInfo.InvariantCulture, DecimalFormat(0, accuracy) + "m", number);
    }

    /// <summary>
    /// Converts a point to its textual C# constructor.
    /// </summary>
    /// <param name="point">Point to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the point.</returns>
    public static string Cs(PointF point, int accuracy = -1)
    {
      // Accuracy 0 switches to the integral Point type with rounded coordinates.
      return accuracy == 0
        ? "new Point(" + Cs(point.X, 0) + ", " + Cs(point.Y, 0) + ")"
        : "new PointF(" + Cs(point.X, accuracy) + ", " + Cs(point.Y, accuracy) + ")";
    }

    /// <summary>
    /// Converts a size to its textual C# constructor.
    /// </summary>
    /// <param name="size">Size to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the size.</returns>
    public static string Cs(SizeF size, int accuracy = -1)
    {
      // Accuracy 0 switches to the integral Size type.
      return accuracy == 0
        ? "new Size(" + Cs(size.Width, 0) + ", " + Cs(size.Height, 0) + ")"
        : "new SizeF(" + Cs(size.Width, accuracy) + ", " + Cs(size.Height, accuracy) + ")";
    }

    /// <summary>
    /// Converts a rectangle to its textual C# constructor.
    /// </summary>
    /// <param name="rectangle">Rectangle to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the rectangle.</returns>
    public static string Cs(RectangleF rectangle, int accuracy = -1)
    {
      // Accuracy 0 switches to the integral Rectangle type.
      return accuracy == 0
        ? "new Rectangle(" + Cs(rectangle.X, 0) + ", " + Cs(rectangle.Y, 0) + ", " + Cs(rectangle.Width, 0) + ", " +
          Cs(rectangle.Height, 0) + ")"
        : "new RectangleF(" + Cs(rectangle.X, accuracy) + ", " + Cs(rectangle.Y, accuracy) + ", " +
          Cs(rectangle.Width, accuracy) + ", " + Cs(rectangle.Height, accuracy) + ")";
    }

    /// <summary>
    /// Converts a line to its textual C#  constructor.
    /// </summary>
    /// <param name="line">Line to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the line.</returns>
    public static string Cs(LineF line, int accuracy = -1)
    {
      return "new LineF(" + Cs(line.Start, accuracy) + ", " + Cs(line.End, accuracy) + ")";
    }

    /// <summary>
    /// Converts a circle to its textual C#  constructor.
    /// </summary>
    /// <param name="circle">Circle to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the circle.</returns>
    public static string Cs(CircleF circle, int accuracy = -1)
    {
      return "new CircleF(" + Cs(circle.Centre, accuracy) + ", " + Cs(circle.Radius, accuracy) + ")";
    }

    /// <summary>
    /// Converts an arc to its textual C#  constructor.
    /// </summary>
    /// <param name="arc">Arc to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the arc.</returns>
    public static string Cs(ArcF arc, int accuracy = -1)
    {
      return "new ArcF(" + Cs(arc.Centre, accuracy) + ", " + Cs(arc.Radius, accuracy) + ", " + Cs(arc.Start, accuracy) +
             ", " + Cs(arc.Sweep, accuracy) + ")";
    }

    /// <summary>
    /// Converts an ellipse to its textual C#  constructor.
    /// </summary>
    /// <param name="ellipse">Ellipse to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the ellipse.</returns>
    public static string Cs(EllipseF ellipse, int accuracy = -1)
    {
      return "new EllipseF(" + Cs(ellipse.Centre, accuracy) + ", " + Cs(ellipse.RadiusX, accuracy) + ", " +
             Cs(ellipse.RadiusY, accuracy) + ", " + Cs(ellipse.Angle, accuracy) + ")";
    }

    /// <summary>
    /// Converts a Bezier curve to its textual C#  constructor.
    /// </summary>
    /// <param name="bezier">Bezier curve to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If negative, all digits will be included.</param>
    /// <returns>A literal, textual representation of the curve.</returns>
    public static string Cs(BezierF bezier, int accuracy = -1)
    {
      return "new BezierF(" + Cs(bezier.P0.X, accuracy) + ", " + Cs(bezier.P0.Y, accuracy) + ", " +
             Cs(bezier.P1.X, accuracy) + ", " + Cs(bezier.P1.Y, accuracy) + ", " + Cs(bezier.P2.X, accuracy) + ", " +
             Cs(bezier.P2.Y, accuracy) + ", " + Cs(bezier.P3.X, accuracy) + ", " + Cs(bezier.P3.Y, accuracy) + ")";
    }

    /// <summary>
    /// Converts a colour to its textual C#  constructor.
    /// If possible, the static properties of the Eto Colors type are used.
    /// </summary>
    /// <param name="colour">Colour to convert.</param>
    /// <returns>A literal, textual representation of the colour.</returns>
    public static string Cs(Color colour)
    {
      if (colour.TryMatchEtoColorName(out var name))
        return "Colors." + name;

      // If the colour round-trips through byte channels without change, the byte form is used.
      // Otherwise float channels are written with six digits.
      if (Color.FromArgb(colour.Rb, colour.Gb, colour.Bb, colour.Ab).Equals(colour))
        return Cs(colour, 0);

      return Cs(colour, 6);
    }

    /// <summary>
    /// Converts a colour to its textual C#  constructor.
    /// </summary>
    /// <param name="colour">Colour to convert.</param>
    /// <param name="accuracy">Number of fractional digits to include. If zero or negative, byte channels are used.</param>
    /// <returns>A literal, textual representation of the colour.</returns>
    public static string Cs(Color colour, int accuracy)
    {
      // Fully opaque colours omit the alpha argument.
      if (accuracy <= 0)
        return colour.A >= 1f
          ? $"Color.FromArgb({colour.Rb}, {colour.Gb}, {colour.Bb})"
          : $"Color.FromArgb({colour.Rb}, {colour.Gb}, {colour.Bb}, {colour.Ab})";

      return colour.A >= 1.0
        ? "new Color(" + Cs(colour.R, accuracy) + ", " + Cs(colour.G, accuracy) + ", " + Cs(colour.B, accuracy) + ")"
        : "new Color(" + Cs(colour.R, accuracy) + ", " + Cs(colour.G, accuracy) + ", " + Cs(colour.B, accuracy) + ", " +
          Cs(colour.A, accuracy) + ")";
    }

    /// <summary>
    /// Convert a string instance into an escaped C# string literal.
    /// </summary>
    /// <param name="text">Text to convert.</param>
    /// <returns>A classical C# string literal.</returns>
    public static string Cs(string text)
    {
      if (null == text)
        return "null";

      if (text.Length == 0)
        return "string.Empty";

      // Backslashes are escaped first so the backslashes added by the later replacements are not
      // doubled again.
      text = text.Replace("\\", "\\\\");
      text = text.Replace("\"", "\\\"");
      text = text.Replace("\t", "\\t");
      text = text.Replace("\n", "\\n");
      text = text.Replace("\r", "\\r");
      return "\"" + text + "\"";
    }

    /// <summary>
    /// Convert an array of strings into a more elaborate array creation initialiser.
    /// </summary>
    /// <param name="elements">Collection of pre-converted C# elements.</param>
    /// <returns>A classical C# expression.</returns>
    public static string Cs(params string[] elements)
    {
      // The untyped "new[]" form relies on the compiler inferring the element type.
      return Cs(string.Empty, false, elements);
    }

    /// <summary>
    /// Convert an array of strings into a more elaborate array creation initialiser.
    /// </summary>
    /// <typeparam name="T">Type of the elements.</typeparam>
    /// <param name="elements">Collection of pre-converted C# elements.</param>
    /// <returns>A classical C# expression.</returns>
    public static string Cs<T>(params string[] elements)
    {
      // Type.Name is the short name without namespace; int gives "Int32".
      return Cs(typeof(T).Name, true, elements);
    }

    /// <summary>
    /// Convert an array of strings into a more elaborate array creation initialiser.
    /// </summary>
    /// <param name="type">Type of the elements.</param>
    /// <param name="includeTypeName"><c>true</c> if the <paramref name="type"/> parameter must be appended.</param>
    /// <param name="elements">Collection of pre-converted C# elements.</param>
    /// <returns>A classical C# expression.</returns>
    public static string Cs(string type, bool includeTypeName, params string[] elements)
    {
      if (includeTypeName)
      {
        // The leading space separates the type from "new".
        type = $" {type.Trim()}";
      }
      else
      {
        type = string.Empty;
      }

      var builder = new StringBuilder();
      builder.Append($"new{type}[]");
      // Fewer than seven elements stay on one line. Longer lists are written inside braces with
      // six elements per row, and each full row ends in a comma when more elements follow.
      if (elements.Length < 7)
      {
        builder.Append(" { ");
        builder.Append(string.Join(", ", elements));
        builder.Append(" }");
      }
      else
      {
        builder.AppendLine();
        builder.AppendLine("{");

        for (var i = 0; i < elements.Length; ++i)
        {
          if (i % 6 == 0)
          {
            builder.Append(elements[i]);
          }
          else
          {
            builder.Append(", " + elements[i]);

            if (i % 6 == 5)
            {
              if (i != elements.Length - 1)
                builder.AppendLine(",");
              else
                builder.AppendLine(" ");
            }
          }
        }

        builder.AppendLine("}");
      }

      return builder.ToString();
    }

    #endregion
    #endregion
  }
}
