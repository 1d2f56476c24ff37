/*
 * Parses display-rule text into an immutable rule made of a command, an optional filter and an
 * optional argument. The text goes through three steps. A character scanner cuts it into raw
 * parts, the parts are classified into tokens, and neighbouring tokens are merged into arrows,
 * decimals, signed numbers, dotted names and two-character operators. The first identifier then
 * becomes the command, and the first arrow divides the filter from the argument. Syntax errors
 * give back a Note rule with an error message, while exceptions are caught by Parse and turned
 * into a null rule. Equality and hashing use the command, filter and argument, but not the user
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.Display
{
  /// <summary>
  /// The official class representing a Display Rule. This record is <b>immutable</b> and rule instances may therefore be shared.
  /// </summary>
  [IoId("00000000-afea-4271-aa91-6a1e21360a7f")]
  public sealed class DisplayRule : IEquatable<DisplayRule>
  {
    /// <summary>
    /// Bundles the fragment list so the peek helpers can read neighbours of the fragment being
    /// cleaned up, seeing every merge made so far.
    /// </summary>
    struct State
    {
      public List<Fragment> fragments;
    }

    /// <summary>
    /// Holds the cleanup loop's current index; merge steps move it back so that the loop increment
    /// lands on the right fragment after items are removed.
    /// </summary>
    struct Iterator
    {
      public int i;
    }

    /// <summary>
    /// The steps must run in this order: cleanup relies on the token types set during
    /// classification, and on parts being contiguous so that merged fragments span correct ranges.
    /// </summary>
    static Fragment[] Tokenise(string notation)
    {
      var parts = BreakNotationIntoParts(notation);
      var fragments = TurnPartsIntoFragments(parts);
      CleanUpFragments(fragments);
      return fragments.ToArray();
    }

    /// <summary>
    /// Return true if the given character is valid in a command, layer or id.
    /// </summary>
    static bool IsLiteralChar(char c) => c == '_' || char.IsLetterOrDigit(c);

    /// <summary>
    /// Scan the notation character by character to extract meaningful fragments of text.
    /// Extracted fragments may be:
    /// - Series of valid characters (e.g. identifiers, literals, words)
    /// - Single special character (e.g. punctuation, operators)
    /// - Whitespace
    /// </summary>
    static List<string> BreakNotationIntoParts(string notation)
    {
      // Null or whitespace-only text becomes a single part (null becomes empty). It is classified
      // as whitespace, so ParseInternal turns it into a blank Note without an error.
      if (string.IsNullOrWhiteSpace(notation))
      {
        return new List<string> { notation ?? string.Empty };
      }

      var parts = new List<string>();
      var part = new StringBuilder();

      // Flushes the builder only when it holds text, so calling it on every mode change never adds
      // empty parts.
      void AppendPart()
      {
        if (part.Length > 0)
        {
          parts.Add(part.ToString());
          part.Clear();
        }
      }

      // Mode flags that decide how the next character is handled; a character that ends a
      // whitespace or literal run falls through to start a new part below.
      bool isComment = false;
      bool isLiteral = false;
      bool isWhitespace = false;
      bool isSingleQuote = false;
      bool isDoubleQuote = false;

      foreach (char c in notation)
      {
        // Once a comment starts, every remaining character, quotes included, is added to it, so a
        // comment runs to the end of the notation.
        if (isComment)
        {
          part.Append(c);
          continue;
        }

        // A quoted run collects characters up to the matching quote, which closes it and is kept
        // in the part. For example, 'my layer' stays one part, space and both quotes included. An
        // unclosed quote takes the rest of the text.
        if (isSingleQuote)
        {
          part.Append(c);
          if (c == '\'')
          {
            AppendPart();
            isSingleQuote = false;
          }
          continue;
        }

        if (isDoubleQuote)
        {
          part.Append(c);
          if (c == '"')
          {
            AppendPart();
            isDoubleQuote = false;
          }
          continue;
        }

        // When a whitespace run meets a non-whitespace character, the run is flushed and the
        // character is classified below as the start of a new part.
        if (isWhitespace)
        {
          if (char.IsWhiteSpace(c))
          {
            part.Append(c);
            continue;
          }
          else
          {
            AppendPart();
            isWhitespace = false;
          }
        }
        else if (isLiteral)
        {
          // Letters, digits and underscores extend the current literal run; any other character
          // ends it and is then classified afresh.
          if (IsLiteralChar(c))
          {
            part.Append(c);
            continue;
          }
          else
          {
            AppendPart();
            isLiteral = false;
          }
        }

        // Consecutive whitespace characters join one part, so at most one whitespace fragment ever
        // sits between two other fragments.
        if (char.IsWhiteSpace(c))
        {
          AppendPart();
          isWhitespace = true;
          part.Append(c);
        }
        else if (c == '\'')
        {
          AppendPart();
          part.Append(c);
          isSingleQuote = true;
        }
        else if (c == '"')
        {
          AppendPart();
          part.Append(c);
          isDoubleQuote = true;
        }
        else if (IsLiteralChar(c))
        {
          // Starts a new literal run, flushing any pending part first.
          if (!isLiteral)
          {
            AppendPart();
            isLiteral = true;
          }
          part.Append(c);
        }
        else if (c == '/' && parts.Count > 0 && parts.Last() == "/")
        {
          isComment = true;
          part.Append("//");
          parts.RemoveAt(parts.Count - 1);
        }
        else
        {
          // Punctuation or special characters are always isolated.
          isLiteral = false;
          // Flushes the pending part before adding the single character, so the parts keep their
          // order in the notation.
          AppendPart();
          parts.Add(c.ToString());
        }
      }

      // Flushes the last run, which may be an unfinished quote or a comment.
      AppendPart();

      return parts;
    }

    /// <summary>
    /// Inspect each isolated part of the notation to determine it's meaning (i.e. token type).
    /// </summary>
    static List<Fragment> TurnPartsIntoFragments(List<string> parts)
    {
      // Each part becomes a fragment with a token type and its start and end offsets in the
      // notation.
      var fragments = new List<Fragment>(parts.Count);

      // Lookup for single-character parts; a character not listed here gets Token.None.
      var specialChars = new[]
      {
        ("-", Token.Arithmetic),
        ("+", Token.Arithmetic),
        ("*", Token.Arithmetic),
        ("/", Token.Arithmetic),

        (".", Token.Punctuation),
        (",", Token.Punctuation),
        (":", Token.Punctuation),
        (";", Token.Punctuation),

        ("=", Token.Equal),
        ("!", Token.Unequal),
        ("<", Token.Smaller),
        (">", Token.Larger),

        ("|", Token.Or),
        ("&", Token.And),
        ("^", Token.Xor),

        ("(", Token.RoundOpen),
        (")", Token.RoundClose),

        ("[", Token.SquareOpen),
        ("]", Token.SquareClose),

        ("{", Token.CurlyOpen),
        ("}", Token.CurlyClose),
      };

      int index = 0;
      foreach (var text in parts)
      {
        int index1 = index + text.Length;

        // The order of the checks matters: whitespace, then comments, then double-quoted parts as
        // text literals, then single-quoted parts as identifiers (quoted names).
        if (string.IsNullOrWhiteSpace(text))
        {
          fragments.Add(new Fragment(text, index, index1, Token.Whitespace));
        }
        else if (text.StartsWith("//"))
        {
          fragments.Add(new Fragment(text, index, index1, Token.Comment));
        }
        else if (text.StartsWith("\""))
        {
          fragments.Add(new Fragment(text, index, index1, Token.Literal));
        }
        else if (text.StartsWith("'"))
        {
          fragments.Add(new Fragment(text, index, index1, Token.Identifier));
        }
        else if (IsLiteralChar(text[0]))
        {
          // Digit-only runs that fit an int become Numeric. Mixed runs such as "64x" or "_1", and
          // digit runs too large for an int, become identifiers.
          if (int.TryParse(text, out int _))
          {
            fragments.Add(new Fragment(text, index, index1, Token.Numeric));
          }
          else
          {
            fragments.Add(new Fragment(text, index, index1, Token.Identifier));
          }
        }
        else if (text.Length == 1)
        {
          bool found = false;
          foreach ((string c, Token token) in specialChars)
          {
            if (text == c)
            {
              fragments.Add(new Fragment(text, index, index1, token));
              found = true;
              break;
            }
          }

          if (!found)
          {
            fragments.Add(new Fragment(text, index, index1, Token.None));
          }
        }
        else
        {
          fragments.Add(new Fragment(text, index, index1, Token.None));
        }

        // Parts are contiguous in the notation, so each part starts where the previous one ended;
        // for "a b" the parts get ranges 0-1, 1-2 and 2-3.
        index = index1;
      }

      return fragments;
    }

    #region Clean up fragments

    /// <summary>
    /// Merges adjacent fragments in place in one forward pass. Only direct neighbours are compared,
    /// so whitespace between two pieces stops most merges (for example "- &gt;" stays two tokens).
    /// Sign merging is the one check that looks past a single whitespace fragment.
    /// </summary>
    static void CleanUpFragments(List<Fragment> fragments)
    {
      var state = new State { fragments = fragments };
      // Iterator is a struct whose only field is set in the for-initialiser before any use.
      Iterator iterator;
      for (iterator.i = 0; iterator.i < state.fragments.Count; iterator.i++)
      {
        var f = state.fragments[iterator.i];

        if (f.Token == Token.Whitespace)
        {
          //Nothing to do.
        }
        else if (f.Text == "-" && Peek(1, ref state, ref iterator) == ">")
        {
          // Merge "-" ">" token into "->".
          state.fragments[iterator.i] = new Fragment("->", f.Index0, state.fragments[iterator.i + 1].Index1, Token.Arrow);
          // The continue skips the remaining checks for this fragment, and the loop increment
          // moves past the new arrow.
          state.fragments.RemoveAt(iterator.i + 1);
          continue;
        }
        else if (f.Text == ".")
        {
          var prev = PeekToken(-1, ref state, ref iterator);
          var next = PeekToken(1, ref state, ref iterator);

          // Number, dot, number is joined into a decimal when the result parses with the invariant
          // culture. The joined value goes into the previous slot and the dot and right-hand
          // number are removed; the index steps back so the next pass looks at the fragment after
          // the joined one. For example, "1" "." "3" becomes "1.3", but "1.3" "." "5" stays split
          // because "1.3.5" does not parse.
          if (prev == Token.Numeric && next == Token.Numeric)
          {
            var fprev = state.fragments[iterator.i - 1];
            var fnext = state.fragments[iterator.i + 1];
            string maybeDouble = fprev.Text + "." + fnext.Text;
            if (double.TryParse(maybeDouble, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double _))
            {
              // Merge '1' '.' '3' into '1.3'.
              state.fragments[iterator.i - 1] = new Fragment(
                maybeDouble,
                fprev.Index0,
                fnext.Index1,
                Token.Numeric
              );

              state.fragments.RemoveRange(iterator.i, 2);
              iterator.i--;
              continue;
            }
          }

          // A leading-dot decimal is joined only after whitespace, at the start of the list
          // (PeekToken gives None there) or after an unknown token. So ".5" and " .5" join, but
          // "-.5" stays three tokens because "-" is an arithmetic token.
          if (prev == Token.Whitespace || prev == Token.None)
          {
            if (next == Token.Numeric)
            {
              // Merge '.' '3' into '.3'.
              var fnext = state.fragments[iterator.i + 1];
              string maybeDouble = "." + fnext.Text;
              if (double.TryParse(maybeDouble, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double _))
              {
                state.fragments[iterator.i] = new Fragment(
                  maybeDouble,
                  f.Index0,
                  fnext.Index1,
                  Token.Numeric
                );

                state.fragments.RemoveAt(iterator.i + 1);
                // The joined ".3" stays at the same index and is visited again; because its text
                // is no longer ".", it passes through the other checks unchanged.
                iterator.i--;
                continue;
              }
            }
          }

          // An identifier followed by a dot and then a name or number is joined into one
          // identifier, and chains build up one link per pass. For example, "a" "." "b" "." "c"
          // first becomes "a.b", and then "a.b.c" when the loop reaches the next dot.
          if (prev == Token.Identifier)
          {
            // Merge '64' '.' 'x' into "64.x", and
            // Merge 'layer' '.' 'sublayer' into 'layer.sublayer'.
            if (next == Token.Identifier || next == Token.Numeric)
            {
              var fprev = state.fragments[iterator.i - 1];
              var fnext = state.fragments[iterator.i + 1];
              string maybeId = fprev.Text + "." + fnext.Text;

              state.fragments[iterator.i - 1] = new Fragment(
                maybeId,
                fprev.Index0,
                fnext.Index1,
                Token.Identifier
              );

              state.fragments.RemoveRange(iterator.i, 2);
              iterator.i--;
              continue;
            }
          }
        }

        // Decides whether '+' or '-' before a number is a sign or a binary operator by looking at
        // the previous non-whitespace token. A '-' that started an arrow never gets here, because
        // that branch ends with continue.
        if (f.Text == "-" || f.Text == "+")
        {
          if (PeekToken(1, ref state, ref iterator) == Token.Numeric)
          {
            var prev = PeekToken(-1, ref state, ref iterator);
            if (prev == Token.Whitespace)
            {
              prev = PeekToken(-2, ref state, ref iterator);
            }

            // After an operand or a closing bracket, the symbol stays an operator, so "x - 3" is
            // left alone. After anything else (start of text, an opening bracket or an operator)
            // it merges into the number. For example, "-" "1" "." "5" first becomes "-1", and then
            // "-1.5" when the dot is visited.
            switch (prev)
            {
              // If the previous is an identifier or value, this must be plus/minus.
              case Token.Numeric:
              case Token.Identifier:
              // If the previous is a closing bracket, then this must be minus/plus
              case Token.RoundClose:
              case Token.SquareClose:
                break;

              // If the previous is an opening bracket, then this must be minus/plus
              case Token.RoundOpen:
              case Token.SquareOpen:
              default:
                // Merge '-' or '+' with next value.
                state.fragments[iterator.i] = new Fragment(
                  f.Text + Peek(1, ref state, ref iterator),
                  f.Index0,
                  state.fragments[iterator.i + 1].Index1,
                  Token.Numeric
                );

                state.fragments.RemoveAt(iterator.i + 1);
                break;
            }
          }
        }

        // Two-character comparison operators are merged only when the two characters are adjacent.
        // A lone "!" or "=" keeps the Unequal or Equal token it was given during classification,
        // and "<>" is treated as a synonym for "!=".
        if (f.Text == "!" && Peek(1, ref state, ref iterator) == "=")
        {
          // Merge "!" "=" token into "!=" token.
          state.fragments[iterator.i] = new Fragment("!=", f.Index0, state.fragments[iterator.i + 1].Index1, Token.Unequal);
          state.fragments.RemoveAt(iterator.i + 1);
        }
        else if (f.Text == "=" && Peek(1, ref state, ref iterator) == "=")
        {
          // Merge "=" "=" token into "==" token.
          state.fragments[iterator.i] = new Fragment("==", f.Index0, state.fragments[iterator.i + 1].Index1, Token.Equal);
          state.fragments.RemoveAt(iterator.i + 1);
        }
        else if (f.Text == "<" && Peek(1, ref state, ref iterator) == "=")
        {
          // Merge "<" "=" token into "<=" token.
          state.fragments[iterator.i] = new Fragment("<=", f.Index0, state.fragments[iterator.i + 1].Index1, Token.SmallerOrEqual);
          state.fragments.RemoveAt(iterator.i + 1);
        }
        else if (f.Text == ">" && Peek(1, ref state, ref iterator) == "=")
        {
          // Merge ">" "=" token into ">=" token.
          state.fragments[iterator.i] = new Fragment(">=", f.Index0, state.fragments[iterator.i + 1].Index1, Token.LargerOrEqual);
          state.fragments.RemoveAt(iterator.i + 1);
        }
        else if (f.Text == "<" && Peek(1, ref state, ref iterator) == ">")
        {
          // Merge "<" ">" token into "<>" token.
          state.fragments[iterator.i] = new Fragment("<>", f.Index0, state.fragments[iterator.i + 1].Index1, Token.Unequal);
          state.fragments.RemoveAt(iterator.i + 1);
        }

        // Doubled "||" and "&&" keep the same Or and And tokens as their single-character forms.
        if (f.Text == "|" && Peek(1, ref state, ref iterator) == "|")
        {
          // Merge "|" "|" token into "||" token.
          state.fragments[iterator.i] = new Fragment("||", f.Index0, state.fragments[iterator.i + 1].Index1, Token.Or);
          state.fragments.RemoveAt(iterator.i + 1);
        }
        else if (f.Text == "&" && Peek(1, ref state, ref iterator) == "&")
        {
          // Merge "&" "&" token into "&&" token.
          state.fragments[iterator.i] = new Fragment("&&", f.Index0, state.fragments[iterator.i + 1].Index1, Token.And);
          state.fragments.RemoveAt(iterator.i + 1);
        }



        // The words or, and and xor are matched ignoring case and become operator tokens while
        // keeping the text as typed. Single-quoted names start with a quote, so a quoted 'or'
        // stays an identifier.
        if (f.Token == Token.Identifier)
        {
          if (f.Text.ToLowerInvariant() == "or")
          {
            state.fragments[iterator.i] = new Fragment(f.Text, f.Index0, f.Index1, Token.Or);
          }
          else if (f.Text.ToLowerInvariant() == "and")
          {
            state.fragments[iterator.i] = new Fragment(f.Text, f.Index0, f.Index1, Token.And);
          }
          else if (f.Text.ToLowerInvariant() == "xor")
          {
            state.fragments[iterator.i] = new Fragment(f.Text, f.Index0, f.Index1, Token.Xor);
          }

          continue;
        }
      }
    }

    /// <summary>
    /// Out-of-range positions report Token.None, so the start of the list counts as "no previous
    /// token"; this is what lets a leading "-3" or ".5" merge.
    /// </summary>
    static Token PeekToken(int offset, ref State state, ref Iterator iterator)
    {
      var i = iterator.i + offset;
      if (i < 0 || i >= state.fragments.Count)
      {
        return Token.None;
      }
      return state.fragments[i].Token;
    }

    static String Peek(int offset, ref State state, ref Iterator iterator)
    {
      var i = iterator.i + offset;
      if (i < 0 || i >= state.fragments.Count)
      {
        return string.Empty;
      }
      return state.fragments[i].Text;
    }

    #endregion

    #region Split fragments

    /// <summary>
    /// The command is the first identifier anywhere in the list, and every fragment before it is
    /// discarded along with it. A quoted name can also become the command, and ParseCommand then
    /// rejects it. Whitespace fragments stay in both the filter and the argument.
    /// </summary>
    static void SplitFragments(Fragment[] fragments, out Fragment command, out Fragment[] filter, out Fragment[] argument)
    {
      int indexOfFirstIdentifier = fragments.FirstIndexOf(f => f.Token == Token.Identifier);
      if (indexOfFirstIdentifier < 0)
      {
        command = null;
      }
      else
      {
        command = fragments[indexOfFirstIdentifier];
        fragments = fragments.RemoveRange(0, indexOfFirstIdentifier + 1);
      }

      // If there is no arrow, all that follows the command is the filter. If the arrow is the last
      // fragment, there is no argument and only comments are removed from the filter. Otherwise
      // the first arrow divides the filter from the argument, and any later arrows stay in the
      // argument.
      int indexOfFirstArrow = fragments.FirstIndexOf(f => f.Token == Token.Arrow);
      if (indexOfFirstArrow < 0)
      {
        filter = fragments.RemoveAll(f => f.Token == Token.Comment || f.Token == Token.Arrow);
        argument = null;
      }
      else if (indexOfFirstArrow == fragments.Length - 1)
      {
        filter = fragments.RemoveAll(f => f.Token == Token.Comment);
        argument = null;
      }
      else
      {
        filter = fragments.Slice(0, indexOfFirstArrow).RemoveAll(f => f.Token == Token.Comment);
        argument = fragments.Slice(indexOfFirstArrow + 1, fragments.Length).RemoveAll(f => f.Token == Token.Comment);
      }
    }

    #endregion // Split fragments

    /// <summary>
    /// Create a new rule instance from the specified rule text and raise an error if the text does not conform to
    /// the current syntax. 
    /// </summary>
    public static DisplayRule Parse(string notation, out string error)
    {
      try
      {
        // Ordinary syntax errors come back from ParseInternal as a blank Note rule with an error
        // message. Only an exception, such as the constructor's ArgumentException, makes this
        // method return null.
        return ParseInternal(notation, out error);
      }
      catch (Exception ex)
      {
        error = ex.Message;
        return null;
      }
    }

    /// <summary>
    /// Actual parsing code.
    /// </summary>
    static DisplayRule ParseInternal(string notation, out string error)
    {
      #region actual code

      // Blank rules keep the original text as UserText, so RuleText can show a rejected rule as a
      // comment.
      DisplayRule Blank()
      {
        return new DisplayRule(notation, RuleCommand.Note, null, null);
      }

      var fragments = Tokenise(notation);
      // Empty, whitespace-only and comment-only text is a valid Note with no error.
      if (fragments.Length == 0 || fragments.All(f => f.Token == Token.Whitespace || f.Token == Token.Comment))
      {
        error = null;
        return Blank();
      }

      SplitFragments(fragments, out Fragment command, out Fragment[] filter, out Fragment[] argument);

      if (command == null)
      {
        error = "Rule notation must start with a command instruction.";
        return Blank();
      }

      // ParseCommand returns Note only together with an error, so a Note never reaches the filter
      // checks below.
      var ruleCommand = ParseCommand(command.Text, out error);
      if (!string.IsNullOrWhiteSpace(error))
      {
        return Blank();
      }

      // Brackets are checked before the filter is parsed, so unbalanced brackets are reported with
      // these messages and not by RuleFilter.Parse.
      if (!ValidatePrecedenceBlocks(filter, out error))
      {
        return Blank();
      }

      // Command (Notes are allowed to have no filter).
      RuleFilter ruleFilter = RuleFilter.Parse(filter, out error);
      // Cite and Note must have no filter; every other command needs one. Hide, Show and Wipe may
      // have no argument, and the constructor enforces that.
      if (!string.IsNullOrWhiteSpace(error))
      {
        return Blank();
      }
      else if (ruleCommand == RuleCommand.Cite || ruleCommand == RuleCommand.Note)
      {
        if (ruleFilter != null)
        {
          error = $"A '{command}' command may not include a filter.";
          return Blank();
        }
      }
      else if (ruleFilter == null)
      {
        error = $"A '{command}' command must include a filter.";
        return Blank();
      }

      // Argument (Which can be empty for show, hide and wipe).
      RuleArgument ruleArgument = null;
      // The argument is parsed only when fragments follow the arrow; the error checked just below
      // is still the filter's (already empty) result when no argument was parsed.
      if (!argument.IsNullOrEmpty())
      {
        ruleArgument = RuleArgument.Parse(argument, ruleCommand, out error);
      }
      if (!string.IsNullOrWhiteSpace(error))
      {
        return Blank();
      }

      error = null;
      // The constructor repeats the command-specific checks and throws on a mismatch, and Parse
      // turns that exception into a null result carrying its message.
      return new DisplayRule(notation, ruleCommand, ruleFilter, ruleArgument ?? RuleArgument.Empty);
      #endregion actual code
    }
    /// <summary>
    /// Matching ignores case and accepts synonyms; for example, "Colour" and "COLOR" both map to
    /// Tint. An unknown word returns Note together with an error message.
    /// </summary>
    static RuleCommand ParseCommand(string text, out string error)
    {
      error = null;
      switch (text.ToLowerInvariant())
      {
        case "hide": return RuleCommand.Hide;
        case "show": return RuleCommand.Show;
        case "tint":
        case "color":
        case "colour":
          return RuleCommand.Tint;
        case "sign":
        case "icon":
        case "point":
        case "shape":
        case "symbol":
          return RuleCommand.Icon;
        case "size":
        case "radius":
        case "diameter":
          return RuleCommand.Size;
        case "wide":
        case "width":
        case "stroke":
        case "thickness":
          return RuleCommand.Wide;
        case "dash":
        case "dashes":
        case "pattern":
          return RuleCommand.Dash;
        case "wipe":
        case "clear":
        case "untint":
          return RuleCommand.Wipe;
        case "fade":
        case "alpha":
        case "opacity":
        case "transparent":
        case "transparency":
          return RuleCommand.Fade;
        case "cite":
        case "quote":
        case "insert":
        case "import":
        case "include":
          return RuleCommand.Cite;
        default:
          error = $"'{text}' is not a recognised display rule instruction.";
          return RuleCommand.Note;
      }
    }

    /// <summary>
    /// Keeps a running bracket depth. The check fails as soon as the depth drops below zero, so
    /// ")(" fails on its first character even though the counts balance. Any arrow at non-zero
    /// depth is rejected, and a non-zero depth at the end means an unclosed bracket.
    /// </summary>
    static bool ValidatePrecedenceBlocks(Fragment[] fragments, out string error)
    {
      int value = 0;
      for (int i = 0; i < fragments.Length; i++)
      {
        if (fragments[i].Token == Token.RoundOpen)
        {
          value++;
        }
        else if (fragments[i].Token == Token.RoundClose)
        {
          value--;
        }
        else if (fragments[i].Token == Token.Arrow && value != 0)
        {
          error = "The '->' operator must occur outside of any '(...)' blocks.";
          return false;
        }

        if (value < 0)
        {
          error = "Too many closing brackets.";
          return false;
        }
      }

      if (value != 0)
      {
        error = "Too many opening brackets.";
        return false;
      }

      error = null;
      return true;
    }

    /// <summary>
    /// A missing argument is replaced by RuleArgument.Empty, so Argument is never null after
    /// construction. The switch then enforces, per command, whether an argument is required,
    /// forbidden or must be text; it does not check whether Hide, Show or Wipe has a filter.
    /// </summary>
    DisplayRule(string userText, RuleCommand command, RuleFilter filter, RuleArgument argument)
    {
      UserText = userText;
      Command = command;
      Filter = filter;
      Argument = argument ?? RuleArgument.Empty;

      switch (command)
      {
        case RuleCommand.Hide:
        case RuleCommand.Show:
        case RuleCommand.Wipe:
          if (Argument.Type != ArgumentType.None)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', no argument may be specified.");
          }
          break;

        case RuleCommand.Tint:
        case RuleCommand.Fade:
        case RuleCommand.Icon:
        case RuleCommand.Size:
        case RuleCommand.Dash:
        case RuleCommand.Wide:
          if (Argument.Type == ArgumentType.None)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', an argument must be specified.");
          }
          break;
        case RuleCommand.Cite:
          if (Filter != null)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', no filter may be specified.");
          }

          if (Argument.Type != ArgumentType.Text)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', the argument must be of type 'Text'.");
          }
          break;
        case RuleCommand.Note:
          if (Filter != null)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', no filter may be specified.");
          }
          if (Argument.Type != ArgumentType.None)
          {
            throw new ArgumentException($"If the rule instruction is '{command}', no argument may be specified.");
          }
          break;
      }
    }

    /// <summary>
    /// Gets the originally supplied user text.
    /// </summary>
    public string UserText { get; }

    /// <summary>
    /// Gets the normalised rule text.
    /// </summary>
    public string RuleText
    {
      // For a Note, text already starting with "//" or blank is returned as is, and anything else
      // gets "// " in front, so an invalid "Tnt x -> red" reads "// Tnt x -> red". Icon, Size,
      // Wide and Dash are written with fixed keywords, not their enum names.
      get
      {
        switch (Command)
        {
          case RuleCommand.Note:
            if (UserText != null && UserText.StartsWith("//"))
            {
              return UserText;
            }
            else if (string.IsNullOrWhiteSpace(UserText))
            {
              return UserText ?? string.Empty;
            }
            return $"// {UserText}";

          case RuleCommand.Cite:
            return $"Cite -> {Argument.Code}";

          case RuleCommand.Hide:
          case RuleCommand.Show:
          case RuleCommand.Wipe:
            return $"{Command} {Filter}";

          case RuleCommand.Tint:
          case RuleCommand.Fade:
            return $"{Command} {Filter} -> {Argument}";

          case RuleCommand.Icon:
            return $"Symbol {Filter} -> {Argument}";

          case RuleCommand.Size:
            return $"Radius {Filter} -> {Argument}";

          case RuleCommand.Wide:
            return $"Stroke {Filter} -> {Argument}";

          case RuleCommand.Dash:
            return $"Dashes {Filter} -> {Argument}";

          default:
            return "// Invalid rule.";
        }
      }
    }

    /// <summary>
    /// Gets the parse failure for this rule.
    /// If the parse was successful, this property will return null.
    /// If the parse failed, this property may be null. This method only reports information about the first encountered parse error.
    /// </summary>
    public Parsing.IResult ParseFailure { get; }

    /// <summary>
    /// Gets command instruction for this rule.
    /// Comments and empty or invalid rules show up as a note command.
    /// </summary>
    public RuleCommand Command { get; }

    /// <summary>
    /// Gets the filter for this rule.
    /// Notes and citations have no filter and return null.
    /// </summary>
    public RuleFilter Filter { get; }

    /// <summary>
    /// Gets the argument for this rule.
    /// Rules without an argument return the empty argument.
    /// </summary>
    public RuleArgument Argument { get; }

    /// <summary>
    /// Returns the rule's <seealso cref="UserText"/>.
    /// </summary>
    public override string ToString() => UserText;

    public override int GetHashCode()
    {
      // Built from the same three parts Equals compares, and UserText is left out, so rules typed
      // differently but with equal command, filter and argument text hash the same.
      return $"{Command} {Filter} {Argument}".GetHashCode();
    }

    public override bool Equals(object obj)
    {
      return obj is DisplayRule other && Equals(other);
    }

    /// <summary>
    /// Equality ignores UserText. The command must match, and filters are compared only when both
    /// are non-null. Arguments are always compared for rules built by the constructor, since it
    /// never leaves Argument null.
    /// </summary>
    public bool Equals(DisplayRule other)
    {
      if (other is null)
      {
        return false;
      }

      if (Command != other.Command)
      {
        return false;
      }

      if (Filter != null && other.Filter != null && !Filter.Equals(other.Filter))
      {
        return false;
      }

      if (Argument != null && other.Argument != null && !Argument.Equals(other.Argument))
      {
        return false;
      }

      return true;
    }
  }
}
