using System;
using System.Globalization;
using System.Text;

using Grasshopper2.Extensions;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Represents a sequence of compilable C# code lines and fragments.
  /// </summary>
  public sealed class CodeBuilder
  {
    #region fields/ctor
    private readonly StringBuilder _builder;
    /// <summary>
    /// Initializes a new code block compiler instance.
    /// </summary>
    public CodeBuilder()
    {
      _builder = new StringBuilder();
      DepthText = "  ";
    }
    /// <summary>
    /// Initializes a new code block compiler instance with an explicit capacity, to reduce memory fragmentation.
    /// </summary>
    /// <param name="capacity">Estimated capacity.</param>
    public CodeBuilder(int capacity)
    {
      _builder = new StringBuilder(capacity);
      DepthText = "  ";
    }
    /// <summary>
    /// Initializes a new code builder instance with prepopulated content.
    /// </summary>
    /// <param name="content"></param>
    public CodeBuilder(string content)
    {
      _builder = new StringBuilder(content);
      DepthText = "  ";
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the length of the renderer code buffer.
    /// </summary>
    public int Length { get { return _builder.Length; } }
    /// <summary>
    /// Gets the current indentation depth.
    /// </summary>
    public int Depth { get; private set; }
    /// <summary>
    /// Gets or sets the text used for a single depth level of indentation. May be an empty string, but not null.
    /// </summary>
    public string DepthText { get; set; }
    /// <summary>
    /// Gets the current line-prefix used for indentation.
    /// </summary>
    public string Prefix
    {
      get
      {
        // Depth zero or below yields no indentation, so a negative depth from Indent with a
        // negative amount never throws here.
        if (Depth <= 0) { return string.Empty; }
        // An empty DepthText gives an empty prefix at any depth; a null one is treated the same
        // way.
        if (string.IsNullOrEmpty(DepthText)) { return string.Empty; }
        // The unit is repeated Depth times. For example, with DepthText "  " and Depth 3, the
        // result is six spaces.
        var prefix = DepthText.ToCharArray();
        var target = new char[prefix.Length * Depth];
        for (var i = 0; i < Depth; i++)
          Array.Copy(prefix, 0, target, i * prefix.Length, prefix.Length);
        return new string(target);
      }
    }
    #endregion
    #region methods

    #region stringbuilder

    public override string ToString()
    {
      return _builder.ToString();
    }

    #endregion

    #region code lines

    /// <summary>
    /// Verifies that the last character is a Line-Return or Carriage-Return, and if
    /// not records a Write-NewLine instruction.
    /// </summary>
    public void EnsureNewLine()
    {
      // An empty buffer counts as already being at a line start, so no leading blank line is
      // written.
      if (_builder.Length == 0) { return; }
      var ch = _builder[_builder.Length - 1];
      // Either line-ending character counts, so text ending in "\r\n" or a lone "\r" gets no extra
      // line.
      if (ch == '\n') { return; }
      if (ch == '\r') { return; }
      AddLine();
    }
    /// <summary>
    /// Writes an empty line.
    /// </summary>
    public void AddLine()
    {
      _builder.AppendLine();
    }
    /// <summary>
    /// Writes a full or partial line of code.
    /// This method handles subsequent lines within <paramref name="line" /> correctly, even if they're not properly idented.
    /// </summary>
    /// <param name="line">A compilable fragment of C# code.</param>
    public void AddLine(string line)
    {
      // Single-line text is written with the current prefix and a line ending.
      if (line.IsSingleLineString())
      {
        _builder.AppendLine(Prefix + line);
        return;
      }

      // Multi-line string detected!
      var lines = line.SplitLines();

      // Text that splits into no lines still writes one empty line, so the call always advances
      // the output.
      if (lines.Length == 0)
      {
        AddLine();
        return;
      }

      // Blank and whitespace-only lines are dropped, so blank lines inside a multi-line fragment
      // never reach the output.
      lines = lines.RemoveAll(string.IsNullOrWhiteSpace);

      if (lines.Length == 0)
      {
        AddLine();
        return;
      }

      // The first line keeps the current depth. Every later line is pushed one level deeper,
      // whatever its own leading whitespace. For example, "if (x)\nreturn;" at depth 1 gives two
      // spaces before "if (x)" and four before "return;".
      _builder.AppendLine(Prefix + lines[0]);
      // The indentation is restored when this block ends, so the caller's depth is unchanged
      // afterwards.
      using (Indent())
      {
        for (var i = 1; i < lines.Length; i++)
        {
          _builder.AppendLine(Prefix + lines[i]);
        }
      }
    }
    /// <summary>
    /// Writes a full or partial line of code with unindented formatting rules.
    /// This method handles subsequent lines within <paramref name="line" /> correctly, even if they're not properly idented.
    /// </summary>
    /// <param name="line">A compilable fragment of C# code.</param>
    /// <param name="arguments"></param>
    public void AddLine(string line, params object[] arguments)
    {
      // The line is formatted first and then goes through the multi-line handling, so formatted
      // arguments may themselves contain line breaks.
      AddLine(string.Format(line, arguments));
    }
    /// <summary>
    /// Writes a fragment of text, without Line-Returns or special control characters.
    /// </summary>
    /// <param name="fragment">A non-compilable fragment of text.</param>
    public void Add(string fragment)
    {
      // Text is appended with no prefix and no line ending, so it continues the current line.
      _builder.Append(fragment);
    }

    /// <summary>
    /// Writes a fragment of text, without Line-Returns or special control characters.
    /// </summary>
    /// <param name="fragment">A non-compilable fragment of text.</param>
    /// <param name="arguments"></param>
    public void Add(string fragment, params object[] arguments)
    {
      Add(string.Format(fragment, arguments));
    }

    /// <summary>
    /// Increments the current indentation depth by 1.
    /// </summary>
    /// <returns>An <see cref="IDisposable"/> instance that can be used to clear the indentation increase.</returns>
    public IDisposable Indent() { return new Indentation(this); }
    /// <summary>
    /// Increments the current indentation depth.
    /// </summary>
    /// <param name="amount">A positive integer number by which to increment the indentation depth.</param>
    /// <returns>An <see cref="IDisposable"/> instance that can be used to clear the indentation increase.</returns>
    public IDisposable Indent(int amount) { return new Indentation(this, amount); }

    /// <summary>
    /// Increments the current indentation depth by 1.
    /// </summary>
    /// <param name="terminus">A line of text that should be output at the final 'outer' indentation
    /// depth after this indentation helper is disposed.</param>
    /// <returns>An <see cref="IDisposable"/> instance that can be used to clear the indentation increase.</returns>
    public IDisposable Indent(string terminus) { return new Indentation(this, 1, terminus); }

    /// <summary>
    /// Adds an open/close bracket pair on the next available line.
    /// Inside these brackets, indentation level will automatically be 1 higher than on the outside.
    /// The indentation returns to the outer context when you Dispose the output.
    /// </summary>
    /// <param name="suffix">A single line of output that will be added after the final closing bracket.</param>
    public IDisposable Scope(string suffix = null)
    {
      // A null suffix becomes empty, so the closing line is a bare "}".
      if (suffix == null) { suffix = string.Empty; }
      // The opening brace is written at the current depth. The depth then rises by one until the
      // result is disposed.
      return new CsScope(this, suffix);
    }

    #endregion

    #region static utilities
    /// <summary>
    /// Builds a composite format item for argument index. For example, index 0 with accuracy 3
    /// gives "{0:0.###}". Accuracy is capped at 12 digits, and zero or below rounds to a whole
    /// number.
    /// </summary>
    private static string DecimalFormat(int index, int accuracy)
    {
      if (accuracy <= 0)
        return "{" + index + ":0}";
      accuracy = Math.Min(accuracy, 12);
      return "{" + index + ":0." + new string('#', accuracy) + "}";
    }
    private static string Cs(float number, int accuracy = -1)
    {
      // Non-finite values have no numeric literal, so they are emitted as the float constants.
      if (float.IsPositiveInfinity(number)) { return "float.PositiveInfinity"; }
      if (float.IsNegativeInfinity(number)) { return "float.NegativeInfinity"; }
      if (float.IsNaN(number)) { return "float.NaN"; }

      if (accuracy < 0)
      {
        // With no accuracy given, a value within 1e-8 of its truncation is written as an integer
        // with no "f" suffix. Other values are written with up to two decimals and an "f" suffix.
        // For example, 3.0 gives "3" and 0.125 gives "0.13f".
        var diff = Math.Abs((int)number - number);
        if (diff < 0.00000001) { return string.Format(CultureInfo.InvariantCulture, "{0:0}", number); }
        return string.Format(CultureInfo.InvariantCulture, "{0:0.##}f", number);
      }

      // Accuracy zero rounds to a whole number and omits the "f" suffix.
      if (accuracy == 0)
        return string.Format(CultureInfo.InvariantCulture, "{0:0}", number);

      // For example, accuracy 6 on 0.5 gives "0.5f", because trailing zeros are dropped by the "#"
      // placeholders.
      return string.Format(CultureInfo.InvariantCulture, DecimalFormat(0, accuracy) + "f", number);
    }
    /// <summary>
    /// Converts an Eto.Drawing.Color instance into a C# snippet for embedding colour constructors in code.
    /// </summary>
    /// <param name="colour">Colour to convert to C#.</param>
    public static string Cs(global::Eto.Drawing.Color colour)
    {
      // A named Eto colour is emitted as its named constant, which is shorter than a constructor
      // call.
      if (colour.TryMatchEtoColorName(out var name)) { return $"Colors.{name}"; }

      // Turns out sometimes, colours have been created using Rhino, which means R, G and B were
      // defined as floats. Fortunately, we can tell easily whether the colour can be completely
      // defined with only 3 bytes without loss.

      var check = global::Eto.Drawing.Color.FromArgb(colour.Rb, colour.Gb, colour.Bb, colour.Ab);
      // If rebuilding the colour from its byte channels reproduces it exactly, integer byte syntax
      // loses nothing. Otherwise, float channels with six decimals are used.
      if (check.Equals(colour))
        return Cs(colour, 0);

      return Cs(colour, 6);
    }
    /// <summary>
    /// Converts an Eto.Drawing.Color instance into a C# snippet for embedding colour constructors in code.
    /// </summary>
    /// <param name="colour">Colour to convert to C#.</param>
    /// <param name="accuracy">
    /// A value from 0 to 12 inclusive, indicating the floating point precision to be used in the conversion.
    /// Using a negative value is a signal to use byte-based integers.
    /// </param>
    public static string Cs(global::Eto.Drawing.Color colour, int accuracy)
    {
      // Accuracy zero or below emits byte channels. The alpha argument is left out when the colour
      // is fully opaque.
      if (accuracy <= 0)
      {
        if (colour.A >= 1.0f)
        {
          return $"Color.FromArgb({colour.Rb}, {colour.Gb}, {colour.Bb})";
        }
        else
        {
          return $"Color.FromArgb({colour.Rb}, {colour.Gb}, {colour.Bb}, {colour.Ab})";
        }
      }

      // Float channels are used here. Alpha is passed only when it is below 1.
      if (colour.A >= 1)
        return "new Color(" + Cs(colour.R, accuracy) + ", " + Cs(colour.G, accuracy) + ", " + Cs(colour.B, accuracy) + ")";
      return "new Color(" + Cs(colour.R, accuracy) + ", " + Cs(colour.G, accuracy) + ", " + Cs(colour.B, accuracy) + ", " + Cs(colour.A, accuracy) + ")";
    }

    #endregion
    #endregion

    #region helpers

    /// <summary>
    /// Provides an implementation of indentation that allows outputs to be brought back
    /// to their earlier output position when the program state is being rewinded.
    /// </summary>
    private sealed class Indentation : IDisposable
    {
      #region fields
      /// <summary>
      /// This is the depth captured before the increase. Dispose restores this absolute value
      /// instead of subtracting, so nested helpers disposed out of order still reset to their own
      /// starting depth.
      /// </summary>
      private readonly int _depth;
      private CodeBuilder _builder;
      private readonly string _terminus;
      #endregion

      #region constructors
      public Indentation(CodeBuilder builder, int amount = 1, string terminus = null)
      {
        // The builder reference is cleared on the first Dispose, so repeated disposal does
        // nothing.
        _builder = builder ?? throw new ArgumentNullException(nameof(builder));

        _depth = builder.Depth;
        _terminus = terminus;

        // The amount is added as given. A negative amount lowers the depth, and the Prefix
        // property treats values at or below zero as no indentation.
        builder.Depth += amount;
      }
      #endregion

      #region methods
      public void Dispose()
      {
        var b = _builder;
        _builder = null;

        if (b == null) { return; }

        // Depth is restored before the terminus is written, so the terminus appears at the outer
        // indentation.
        b.Depth = _depth;
        // A terminus that is null, empty or whitespace writes nothing.
        if (!string.IsNullOrWhiteSpace(_terminus))
          b.AddLine(_terminus);
      }
      #endregion
    }

    /// <summary>
    /// Writes "{" at construction and "}" plus the suffix on disposal. The braces are at the outer
    /// depth and the content is one level deeper.
    /// </summary>
    private sealed class CsScope : IDisposable
    {
      #region fields
      private readonly int _depth;
      private readonly string _suffix;
      private CodeBuilder _builder;
      #endregion

      #region ctor
      public CsScope(CodeBuilder builder, string suffix)
      {
        _builder = builder ?? throw new ArgumentNullException(nameof(builder));
        _suffix = suffix ?? throw new ArgumentNullException(nameof(builder));

        _depth = builder.Depth;

        // The opening brace is written before the depth increase, so it lines up with the
        // enclosing code.
        builder.AddLine("{");
        builder.Depth += 1;
      }
      #endregion

      #region Methods
      public void Dispose()
      {
        var b = _builder;
        _builder = null;

        if (b == null) { return; }

        // Absolute restore, as in Indentation. The closing brace therefore matches the opening
        // brace's depth.
        b.Depth = _depth;
        // Guarantees the closing brace starts on its own line, even after a trailing Add fragment.
        b.EnsureNewLine();
        b.AddLine("}" + _suffix);
      }
      #endregion
    }

    #endregion
  }
}
