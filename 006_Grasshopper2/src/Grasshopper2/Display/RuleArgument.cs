/*
 * Turns the text that follows a display-rule command into a typed argument, and saves and restores
 * that argument. Each command allows a set of argument kinds. The kind parsers are tried in a
 * fixed order (number, colour, gradient, symbol, dashes, expression), and the first one that
 * succeeds wins. If none succeeds, the result is an argument of kind None plus an error message.
 * There are string and fragment entry points, and both funnel into the same private parsers. The
 * result has get-only properties, round-trips through IO by kind, and equality depends only on
 * kind and source text.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;

namespace Grasshopper2.Display
{
  /// <summary>
  /// Argument used by the evaluation rules to apply various styles to scene components.
  /// <see cref="RuleArgument.Type"/> dictates what varieties of argument this can describe.
  /// </summary>
  [IoId("00000000-cda9-47e1-b803-e439a608e58b")]
  public sealed class RuleArgument : IEquatable<RuleArgument>, IStorable
  {
    #region static 
    /// <summary>
    /// Gets an empty arguyment.
    /// </summary>
    public static RuleArgument Empty => new RuleArgument(string.Empty, ArgumentType.None, null);

    /// <summary>
    /// Parses an instruction in the context of a command. 
    /// An error will be returned if the argument type is incorrec.
    /// </summary>
    public static RuleArgument Parse(string notation, RuleCommand instruction, out string error)
    {
      // Show and Hide reject any notation, even an empty one, by returning null with an error.
      // Cite takes the notation untrimmed as plain text and does no parsing.
      switch (instruction)
      {
        case RuleCommand.Show: error = $"Show instructions ought not have arguments."; return null;
        case RuleCommand.Hide: error = $"Hide instructions ought not have arguments."; return null;
        // These flags choose which parsers the allowed-types overload runs. For Tint a colour is
        // tried before a gradient, so text accepted by both becomes a colour.
        case RuleCommand.Tint: return Parse(notation, ArgumentType.Colour | ArgumentType.Gradient, out error);
        case RuleCommand.Fade: return Parse(notation, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Icon: return Parse(notation, ArgumentType.Symbol, out error);
        case RuleCommand.Size: return Parse(notation, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Wide: return Parse(notation, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Dash: return Parse(notation, ArgumentType.Dashes | ArgumentType.Expression, out error);
        case RuleCommand.Cite: error = null; return new RuleArgument(notation, ArgumentType.Text, notation);
        default: error = $"Unrecognised instruction: {instruction}"; return null;
      }
    }

    /// <summary>
    /// Parses an instruction in the context of allowed types. 
    /// An error will be returned if the argument could not be parsed.
    /// </summary>
    public static RuleArgument Parse(string notation, ArgumentType allowedTypes, out string error)
    {
      // Null counts as empty and surrounding whitespace is removed, so "  " yields a None argument
      // with no error rather than a failure.
      notation = (notation ?? string.Empty).Trim();
      error = null;
      if (string.IsNullOrEmpty(notation)) return new RuleArgument(string.Empty, ArgumentType.None, null);

      // Order matters here: the number parser runs first, so "0.5" for Fade becomes a Number and
      // never reaches expression parsing, even though Expression is allowed.
      if (allowedTypes.HasFlag(ArgumentType.Number))
      {
        var arg = ParseNumber(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Colour))
      {
        var arg = ParseColour(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Gradient))
      {
        var arg = ParseGradient(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Symbol))
      {
        var arg = ParseSymbol(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Dashes))
      {
        var arg = ParseDashes(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Expression))
      {
        var arg = ParseExpression(notation);
        if (arg is not null)
          return arg;
      }

      // A failure still returns a non-null argument of kind None that keeps the notation. Callers
      // must check the error, not the return value, to detect bad input.
      error = $"Rule argument is not formatted correctly: {notation}";
      return new RuleArgument(notation, ArgumentType.None, null);
    }

    private static RuleArgument ParseNumber(string notation)
    {
      // Any non-whitespace text from lastC onward rejects the notation. A number must therefore
      // fill the whole string, otherwise later parsers get a chance.
      if (Prose.TryParseNumber(notation, 0, out int lastC, out double output) is true)
      {
        if (lastC < notation.Length && !string.IsNullOrWhiteSpace(notation.Substring(lastC)))
          return null;

        return new RuleArgument(notation, ArgumentType.Number, (float)output);
      }

      return null;
    }

    private static RuleArgument ParseColour(string notation)
    {
      var result = Interpret.Colour(Fragments.Create(notation), false);
      if (result.Success is true)
      {
        // After conversion Value is an Eto Color, which Store casts to directly.
        var c = result.Value.ToEto();
        return new RuleArgument(notation, ArgumentType.Colour, c);
      }
      return null;
    }

    private static RuleArgument ParseGradient(string notation)
    {
      var result = Interpret.Gradient(Fragments.Create(notation));
      if (result.Success is true)
        return new RuleArgument(notation, ArgumentType.Gradient, result.Value);

      return null;
    }

    private static RuleArgument ParseDashes(string notation)
    {
      // Store casts this value to float[], so the pattern produced here must have that runtime
      // type.
      if (Data.Meta.StandardNames.Display.ParseDashPattern(notation, out var dashes) is true)
        return new RuleArgument(notation, ArgumentType.Dashes, dashes);

      return null;
    }

    private static RuleArgument ParseSymbol(string notation)
    {
      // Value becomes a (style, width) tuple. Store writes only the style, and the IO constructor
      // restores a bare Symbol, so the width does not survive a save and load.
      if (Data.Meta.StandardNames.Display.ParsePointSymbolMetaValue(notation, out var style, out double width) is true)
        return new RuleArgument(notation, ArgumentType.Symbol, (style, (float)width));

      return null;
    }

    private static RuleArgument ParseExpression(string notation)
    {
      // A null result means the notation is not a usable expression, which lets Parse report the
      // formatting error.
      var value = RuleFilter.ExpressionFilter.ExpressionWithMetaNames(notation);
      if (value is not null)
        return new RuleArgument(notation, ArgumentType.Expression, value);

      return null;
    }

    /// <summary>
    /// Parses arguments that follow an instruction token. These are usually colours (for tint) or
    /// numbers (for fade, size, wide, etc), or a string for cite. No character cleaning occurs 
    /// prior to parsing.
    /// </summary>
    internal static RuleArgument Parse(Fragment[] fragments, RuleCommand instruction, out string error)
    {
      switch (instruction)
      {
        case RuleCommand.Show: error = $"Show instructions ought not have arguments."; return null;
        case RuleCommand.Hide: error = $"Hide instructions ought not have arguments."; return null;
        case RuleCommand.Tint: return Parse(fragments, ArgumentType.Colour | ArgumentType.Gradient, out error);
        case RuleCommand.Fade: return Parse(fragments, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Icon: return Parse(fragments, ArgumentType.Symbol, out error);
        case RuleCommand.Size: return Parse(fragments, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Wide: return Parse(fragments, ArgumentType.Number | ArgumentType.Expression, out error);
        case RuleCommand.Dash: return Parse(fragments, ArgumentType.Dashes | ArgumentType.Expression, out error);
        // All fragments are joined, whitespace ones included, and then trimmed. Inner spacing of
        // the cited text is kept.
        case RuleCommand.Cite: error = null; string t = Fragment.Join(fragments).Trim(); return new RuleArgument(t, ArgumentType.Text, t);
        default: error = $"Unrecognised instruction: {instruction}"; return null;
      }
    }

    /// <summary>
    /// Parses fragments that follow a rule command which equates to an argument. 
    /// No character cleaning occurs prior to parsing.
    /// </summary>
    internal static RuleArgument Parse(Fragment[] fragments, ArgumentType allowedTypes, out string error)
    {
      // The significant fragments are used only to detect an argument that is empty or all
      // whitespace. The notation itself is joined from the full fragments array.
      var significant = fragments.RemoveAll((Fragment f) => f.Token == Token.Whitespace);
      string notation = Fragment.Join(fragments).Trim(); 
      error = null;
      // Like the string overload, an empty argument is a None result with no error, not a failure.
      if (significant.IsNullOrEmpty()) return new RuleArgument(string.Empty, ArgumentType.None, null);

      // Same parser order as the string overload, so both entry points resolve ambiguous text the
      // same way.
      if (allowedTypes.HasFlag(ArgumentType.Number))
      {
        var arg = ParseNumber(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Colour))
      {
        var arg = ParseColour(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Gradient))
      {
        var arg = ParseGradient(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Symbol))
      {
        var arg = ParseSymbol(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Dashes))
      {
        var arg = ParseDashes(notation);
        if (arg is not null)
          return arg;
      }

      if (allowedTypes.HasFlag(ArgumentType.Expression))
      {
        var arg = ParseExpression(notation);
        if (arg is not null)
          return arg;
      }

      error = $"Rule argument is not formatted correctly: {notation}";
      return new RuleArgument(notation, ArgumentType.None, null);
    }
    #endregion

    /// <summary>
    /// Every parsed argument is built here. Nothing checks that value matches type, so each parser
    /// is responsible for supplying the runtime type Store expects.
    /// </summary>
    private RuleArgument(string code, ArgumentType type, object value)
    {
      Code = code;
      Type = type;
      Value = value;
    }

    /// <summary>
    /// Reconstruct from IO.
    /// </summary>
    public RuleArgument(IReader reader)
    {
      Code = reader.String("Code");
      // The stored integer is cast back to the enum. The switch then reads the value under the
      // same key Store wrote for that kind.
      Type = (ArgumentType)reader.Integer32("Type");
      switch(Type)
      {
        case ArgumentType.None: Value = null; break;
        case ArgumentType.Number: Value = reader.Number64("Number"); break;
        case ArgumentType.Colour: Value = reader.EtoColor("Colour"); break;
        case ArgumentType.Gradient: Value = reader.Storable<Grasshopper2.Types.Colour.Gradient>("Gradient"); break;
        case ArgumentType.Dashes: Value = reader.Number32Array("Dashes"); break;
        // Only the enum is restored, not the (style, width) tuple that parsing produces.
        case ArgumentType.Symbol: Value = (Symbol)reader.Integer32("Symbol"); break;
        case ArgumentType.Expression: Value = reader.Storable<Grasshopper2.Expressions.Expression>("Expression"); break;
        // An unknown kind is logged, and a message string is put in Value instead of throwing, so
        // loading continues.
        default: Diagnostics.Logger.Add(Diagnostics.Level.Error, "Unknown rule argument type: " + Type); Value = "Unknown argument type."; break;
      }
    }

    void IStorable.Store(IWriter writer)
    {
      writer.String("Code", Code);
      writer.Integer32("Type", (int)Type);
      // None and Text write only Code and Type. Reading a Text argument therefore falls into the
      // unknown-kind branch.
      switch (Type)
      {
        case ArgumentType.Number: writer.Number64("Number", Convert.ToDouble(Value)); break;
        case ArgumentType.Colour: writer.EtoColor("Colour", (Color)Value); break;
        case ArgumentType.Gradient: writer.Storable("Gradient", (Grasshopper2.Types.Colour.Gradient)Value); break;
        case ArgumentType.Dashes: writer.Number32Array("Dashes", (float[])Value); break;
        // A freshly parsed symbol is a tuple, so its first element (the style) is taken. A
        // read-back symbol is already the bare enum and is converted directly.
        case ArgumentType.Symbol: writer.Integer32("Symbol", Convert.ToInt32(Value is System.Runtime.CompilerServices.ITuple tuple ? tuple[0] : Value)); break;
        case ArgumentType.Expression: writer.Storable("Expression", (Grasshopper2.Expressions.Expression)Value); break;
      }
    }

    /// <summary>
    /// The input text of this argument.
    /// </summary>
    public string Code { get; }

    /// <summary>
    /// Gets the argument type.
    /// </summary>
    public ArgumentType Type { get; }

    /// <summary>
    /// The value of this argument, cast as the type specified by <see cref="Type"/>.
    /// </summary>
    public object Value { get; }

    /// <inheritdoc/>
    public override string ToString()
    {
      // None arguments print as empty, even though failed parses keep their notation in Code.
      if (Type is ArgumentType.None)
        return string.Empty;

      return Code ?? string.Empty;
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
      // The hash uses only Code. This matches Equals, because equal arguments always share the
      // same Code.
      return Code.GetHashCode();
    }

    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
      return obj is RuleArgument arg && Equals(arg);
    }

    /// <inheritdoc/>
    public bool Equals(RuleArgument other)
    {
      // Value is never compared. Two arguments with the same kind and the same exact text are
      // equal, whatever their parsed values hold.
      if (Type != other.Type)
        return false;

      return string.Equals(Code, other.Code, StringComparison.Ordinal);
    }
  }
}
