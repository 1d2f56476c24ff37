using System;
using System.Text;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Expands the inline markup surface <c>*bold*</c>, <c>` code `</c>, <c>$ maths $</c>,
  /// <c>^super^</c> and <c>~sub~</c> into the equivalent TeX macro calls.
  /// 
  /// This exists so that titles, descriptions, warnings and error messages can
  /// be emphasised inline without building a TeXBody.
  /// 
  /// Escaping grammar:
  ///   - a delimiter may appear as itself when doubled: `a`` is a literal backtick.
  ///   - a backslash escapes any ASCII punctuation character except the hyphen.
  ///     The escaped character passes through untouched, so it can never open a span.
  ///   - inside a span, the closing delimiter's escaped form (\` \* \$) is consumed rather than
  ///     expanded, so a span can contain its own delimiter.
  ///   - a backslash before anything else is left as a literal backslash.
  ///
  /// A delimiter with no closing occurrence is emitted literally, as is anything inside a code span.
  /// </summary>
  public static class TeXMarkup
  {
    /// <summary>
    /// Characters that may open a markup construction.
    /// </summary>
    private static readonly char[] Delimiters = new[] { '`', '$', '*', '^', '~', '_' };

    private enum MarkupContext
    {
      /// <summary>
      /// Prose: emphasis markup applies.
      /// </summary>
      Prose,

      /// <summary>
      /// Mathematics: super/subscripts apply, structural characters are escaped.
      /// </summary>
      Maths,

      /// <summary>
      /// Verbatim (`...`): no markup applies at all.
      /// </summary>
      Literal,
    }

    /// <summary>
    /// Expands inline markup in a message into TeX macro calls.
    /// Messages without delimiters or backslashes are returned unchanged.
    /// </summary>
    public static string ExpandInlineMarkup(string message) {
      if (string.IsNullOrEmpty(message)) {
        return message;
      }

      //if there is nothing to expand, can return early
      if (message.IndexOfAny(Delimiters) < 0 &&
          message.IndexOf('\\') < 0) {
        return message;
      }

      // The extra 16 characters allow for a few macro names without an early buffer resize.
      var sb = new StringBuilder(message.Length + 16);
      Expand(sb, message, 0, message.Length, MarkupContext.Prose);
      return sb.ToString();
    }

    private static void Expand(StringBuilder sb, string text, int start, int length, MarkupContext context) {
      int end = start + length;

      for (int i = start; i < end; i++) {
        char c = text[i];

        // Escape: \X emits X literally and, by virtue of emitting text rather than a delimiter,
        // suppresses any expansion it would otherwise trigger.
        if (c == '\\' && i + 1 < end && IsEscapable(text[i + 1])) {
          AppendChar(sb, text[i + 1], escape: true);
          i++;
          continue;
        }

        // In maths, ^ and _ introduce a script operand.
        if (context == MarkupContext.Maths && (c == '^' || c == '_')) {
          i = ExpandMathsScript(sb, text, i, end);
          continue;
        }

        string macro = MacroForDelimiter(c, context);

        if (macro == null) {
          // Outside prose, backslashes and braces are escaped so they are not read as macro
          // syntax.
          AppendChar(sb, c, escape: context != MarkupContext.Prose);
          continue;
        }

        // Doubled delimiter is a literal: ``  -> backtick, $$ -> $, ^^ -> ^, ~~ -> ~
        if (i + 1 < end && text[i + 1] == c) {
          AppendChar(sb, c, escape: true);
          i++;
          continue;
        }

        // Escapes are skipped while searching, so \* inside a bold span does not close it.
        int close = FindClose(text, c, i + 1, end);

        if (close < 0) {
          // Unmatched: emit the whole remainder verbatim rather than swallow it.
          AppendLiteral(sb, text, i, end - i, escape: context != MarkupContext.Prose);
          return;
        }

        sb.Append('\\').Append(macro).Append('{');
        // Contents are expanded recursively in the inner context: maths for $, literal for every
        // other delimiter.
        Expand(sb, text, i + 1, close - i - 1, ContextInside(c));
        sb.Append('}');
        i = close;
      }
    }

    /// <summary>
    /// Emits a ^ or _ together with its script operand as a \super{...} or \sub{...} macro call.
    /// If there is no usable operand, the delimiter itself is emitted escaped.
    /// Returns the index of the last character consumed.
    /// </summary>
    private static int ExpandMathsScript(StringBuilder sb, string text, int index, int end) {
      char delimiter = text[index];
      string macro = delimiter == '^' ? "super" : "sub";

      int at = index + 1;
      if (at < end && text[at] == '{') {
        int close = FindMatchingBrace(text, at, end);
        // FindMatchingBrace returns -1 when unbalanced, and open is at least 1 here, so any
        // positive value is a real match.
        if (close > 0) {
          sb.Append('\\').Append(macro).Append('{');
          Expand(sb, text, at + 1, close - at - 1, MarkupContext.Maths);
          sb.Append('}');
          return close;
        }
      } else {
        // Unbraced: take an optional sign followed by a run of letters and digits.
        // That covers n^2, x_i and a^-1; the braced form above is the way to script anything more complex.
        int run = at;
        if (run < end && (text[run] == '-' || text[run] == '+')) {
          run++;
        }
        while (run < end && char.IsLetterOrDigit(text[run])) {
          run++;
        }
        // Needs one or more characters, and a lone sign is rejected: a^- emits an escaped ^
        // followed by a minus.
        if (run > at && !(run == at + 1 && !char.IsLetterOrDigit(text[at]))) {
          sb.Append('\\').Append(macro).Append('{');
          AppendLiteral(sb, text, at, run - at, escape: true);
          sb.Append('}');
          // Returns the last character consumed so the caller's i++ moves past the operand.
          return run - 1;
        }
      }

      AppendChar(sb, delimiter, escape: true);
      return index;
    }

    private static int FindMatchingBrace(string text, int open, int end) {
      int depth = 0;
      for (int i = open; i < end; i++) {
        char c = text[i];
        if (c == '\\') {
          // Skips the escaped character, so \} does not close the group.
          i++;
        } else if (c == '{') {
          depth++;
        } else if (c == '}') {
          if (--depth == 0) {
            return i;
          }
        }
      }
      return -1;
    }

    /// <summary>
    /// Emits a raw run of characters one at a time, escaping them as AppendChar does.
    /// </summary>
    private static void AppendLiteral(StringBuilder sb, string text, int start, int length, bool escape) {
      for (int i = start; i < start + length; i++) {
        AppendChar(sb, text[i], escape);
      }
    }

    /// <summary>
    /// Emits one character. A tilde is always backslash-escaped; backslashes and braces
    /// are escaped when requested.
    /// </summary>
    private static void AppendChar(StringBuilder sb, char c, bool escape) {
      // A tilde is escaped in every context because TeX reads a bare ~ as a non-breaking space.
      if (c == '~') {
        sb.Append('\\');
      } else if (escape && (c == '\\' || c == '{' || c == '}')) {
        sb.Append('\\');
      }
      sb.Append(c);
    }

    /// <summary>
    /// True for characters that a backslash may escape: ASCII punctuation,
    /// but never the hyphen.
    /// </summary>
    private static bool IsEscapable(char c) {
      if (c == '-') {
        return false;
      }
      // Accepts printable ASCII from '!' to '~' that is neither letter nor digit, e.g. \* and \$
      // but not \a.
      return c > ' ' && c < 127 && !char.IsLetterOrDigit(c);
    }

    /// <summary>
    /// Index of the next occurrence of <paramref name="delimiter"/>, honouring
    /// escapes along the way so \` does not close a span.
    /// </summary>
    private static int FindClose(string text, char delimiter, int start, int end) {
      for (int i = start; i < end; i++) {
        char c = text[i];

        if (c == '\\') {
          i++;
          continue;
        }

        if (c == delimiter) {
          return i;
        }
      }

      return -1;
    }

    private static string MacroForDelimiter(char c, MarkupContext context) {
      // Verbatim (`...`) consumes everything up to the closing backtick within a single span
      // and does not participate in emphasis - no bold within verbatim.
      if (context == MarkupContext.Literal) {
        return null;
      }

      // Everything below is prose emphasis, which has no meaning inside mathematics.
      if (context == MarkupContext.Maths) {
        return null;
      }

      switch (c) {
        case '^': return "super";
        case '~': return "sub";
        case '`': return "code";
        case '$': return "math";
        case '*': return "bold";
        default:  return null;
      }
    }

    private static MarkupContext ContextInside(char delimiter) {
      switch (delimiter) {
        case '$': return MarkupContext.Maths;
        // Every non-$ delimiter yields a literal interior, so bold, script and code contents are
        // never expanded further.
        default:  return MarkupContext.Literal;
      }
    }
  }
}
