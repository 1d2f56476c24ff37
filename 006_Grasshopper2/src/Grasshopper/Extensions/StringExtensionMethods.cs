/*
 * Extension methods for string work: a compact 17-character Guid encoding and its inverse,
 * counting, length trimming with ellipsis marks, mask-aware finding and replacing, brace matching,
 * stripping, wildcard matching, splitting, width-balanced breaking, whitespace marking, prefix
 * consumption and finding regions around a seed index. The only shared state is the read-only Guid
 * table, its prefix token and the two ellipsis constants. Some methods build on others: SplitLines
 * normalises through SimplifyNewLines, Break feeds break positions to the index-based Split and
 * merges pieces by measured width, WildcardMatch compiles through ToRegexPattern, and the
 * set-based Consume overloads finish through the count-based one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Prose;

using Eto.Drawing;

using Grasshopper.Diagnostics;

namespace Grasshopper.Extensions
{
  /// <summary>
  ///   Contains extension methods for <see cref="string"/> and <see cref="StringBuilder"/> instances.
  /// </summary>
  public static class StringExtensionMethods
  {
#pragma warning disable IDE1006
    /// <summary>
    /// Prefix placed before the sixteen encoded bytes; FromShortGuidString requires it at position
    /// 0 and gives it a separate error message when it appears later.
    /// </summary>
    private static readonly char _idMapToken = '→';
    /// <summary>
    /// Lookup table indexed directly by byte value, so every value from 0 to 255 is used as an
    /// index. FromShortGuidString finds characters with a binary search, so the entries must stay
    /// distinct and in ascending ordinal char order for decoding to return the right bytes.
    /// </summary>
    private static readonly char[] _idMap = "-0123456789:?ABCDEFGHIJKLMNOPQRSTUVWXYZ_|~ÀÁÂÃÄÅÆÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝĀĂĄĆĈĊČĎĒĔĖĘĚĜĞĠĢĤĬĲĴĶŁŃŅŇŊŌŎŐŒŔŘŚŜŞŠŢŤŦŨŪŬŮŰŲŴŶŸŹŻŽǍǏǑǓǦǨȀȂȄȆȈȊȌȎȐȒȔȖȘȚȞάέήίαβγδεζηθικλμνξοπρςστυφχψωϊϋόύώἀἁἂἃἄἅἆἇἐἑἒἓἔἕἠἡἢἣἤἥἰἱἲἳἴἵὀὁὂὃὄὅὐὑὒὓὔὕὠὡὢὣὤὥὰάὲέὴήὶίὸόὺύὼώᾶῃῐῑῖῠῡῤῥῦῶ₀₁₂₃₄₅₆₇₈₉".ToCharArray();
#pragma warning restore IDE1006

    /// <summary>
    /// One-character mark, so the ellipsis methods in Trim keep length - 1 characters of the text.
    /// </summary>
    private const string Ellipsis = "…";
    /// <summary>
    /// Three-character mark, so the quote methods in Trim keep length - 3 characters and need a
    /// length of at least 3.
    /// </summary>
    private const string QuoteEllipses = "[…]";


    /// <summary>
    ///   Converts a <see cref="Guid"/> instance to a 17-character string representation.
    /// </summary>
    /// <param name="id">Guid identifier to convert.</param>
    /// <returns>
    ///   A string with 17 valid characters describing a <see cref="Guid"/>.
    /// </returns>
    /// <remarks>
    ///   A short Guid string uses a lot less memory in text-mode.
    ///   Short Guid strings are not compatible with standard Microsoft Guid string expressions.
    ///   The string format does not allow for segmented hyphenation.
    ///   Bytes in the 128-bit <see cref="Guid"/> value are mapped to a list of 255 characters.
    /// </remarks>
    /// <seealso cref="FromShortGuidString(string)"/>
    public static string ToShortGuidString(this Guid id)
    {
      // Sixteen bytes come back, giving a 17-character result: the token followed by one table
      // character per byte.
      byte[] ba = id.ToByteArray();
      char[] rc = new char[ba.Length + 1];
      rc[0] = _idMapToken;

      for (int i = 0; i < ba.Length; ++i)
        rc[i + 1] = _idMap[ba[i]];

      return new string(rc);
    }

    /// <summary>
    ///   Converts a short <see cref="Guid"/> expression string to an actual <see cref="Guid"/> instance.
    /// </summary>
    /// <param name="data">
    ///   A string with 17 valid characters describing a <see cref="Guid"/>.
    /// </param>
    /// <returns>
    ///   A valid Guid instance. If the conversion fails, an exception will be thrown.
    /// </returns>
    /// <remarks>
    ///   See <see cref="ToShortGuidString"/> for more information.
    /// </remarks>
    /// <seealso cref="ToShortGuidString"/>
    public static Guid FromShortGuidString(this string data)
    {
      // Ensure this instance is clean and valid.
      data = data.Trim();

      // Surrounding whitespace was removed above, so only the significant characters count: one
      // token plus sixteen byte characters.
      if (data.Length != 17)
        throw new ArgumentException("A valid short Guid string must have exactly 17 characters.");

      if (data[0] != _idMapToken)
        throw new ArgumentException($"A valid short Guid string must start with the '{_idMapToken}' symbol.");

      // Decode the string back into Guid.
      byte[] ba = new byte[16];

      for (int i = 0; i < ba.Length; ++i)
      {
        char c = data[i + 1];
        // The position of the character in the table is the byte value it encodes, reversing the
        // lookup in ToShortGuidString; BinarySearch gives a negative number when the character is
        // absent.
        int index = Array.BinarySearch(_idMap, c);

        // Throw if the character was not found in the map.
        if (index < 0)
        {
          // In this branch the token was not found in the table, so a second token in the body
          // gets its own message.
          if (c == _idMapToken)
            throw new ArgumentException($"A valid short Guid string may only contain the '{c}' symbol once.");

          throw new ArgumentException($"A valid short Guid string may not contain the '{c}' symbol.");
        }

        ba[i] = (byte)index;
      }

      // The byte-array constructor reads bytes in the same order ToByteArray writes them, so
      // encoding then decoding gives back an equal Guid.
      return new Guid(ba);
    }

    /// <summary>
    ///   Returns true if the text does not contain any line breaks.
    /// </summary>
    public static bool IsSingleLineString(this string text)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      // A line feed or a carriage return on its own counts as a break.
      return text.IndexOfAny(new char[] { '\n', '\r' }) < 0;
    }

    /// <summary>
    /// Null yields no lines while an empty string yields one empty line. Otherwise all three
    /// line-ending styles become '\n' before splitting, so "a\r\nb\rc" gives {"a","b","c"}, and a
    /// trailing break gives a trailing empty entry, as "a\n" gives {"a",""}.
    /// </summary>
    public static string[] SplitLines(this string text)
    {
      if (text == null)
        return new string[0];

      if (text.Length == 0)
        return new string[] { string.Empty };

      string test = SimplifyNewLines(text);
      return test.Split(new char[] { '\n' });
    }

    /// <summary>
    /// "\r\n" must be replaced before a lone '\r', or each Windows line ending would become two
    /// line feeds; the last pass then swaps '\n' for the requested line ending.
    /// </summary>
    public static string SimplifyNewLines(this string text, string newLineString = "\n")
    {
      text = text.Replace("\r\n", "\n");
      text = text.Replace("\r", "\n");

      if (newLineString != "\n")
        text = text.Replace("\n", newLineString);

      return text;
    }

    /// <summary>
    /// Ordinal character count; null and empty both give 0.
    /// </summary>
    public static int Count(this string text, char character)
    {
      if (string.IsNullOrEmpty(text))
        return 0;

      int rc = 0;
      foreach (char c in text)
      {
        if (c == character)
          rc++;
      }

      return rc;
    }

    /// <summary>
    /// Counts non-overlapping ordinal occurrences by removing them all and dividing the lost length
    /// by the segment length: for "abcabc" and "bc" the 6 characters drop to 2, so (6 - 2) / 2 = 2,
    /// while "aaa" and "aa" give (3 - 1) / 2 = 1.
    /// </summary>
    public static int Count(this string text, string segment)
    {
      if (string.IsNullOrEmpty(text)) return 0;
      if (string.IsNullOrEmpty(segment)) return 0;

      int L0 = text.Length;
      int L1 = segment.Length;

      if (L1 > L0)
        return 0;

      int L2 =
        text.Replace(segment, string.Empty).Length;

      return (L0 - L2) / L1;
    }

    /// <summary>
    /// Uses culture-aware matching from the given CompareInfo and moves only one character past
    /// each hit, so overlapping occurrences all count: "aaa" and "aa" give 2 here but 1 in the
    /// ordinal overload.
    /// </summary>
    public static int Count(this string text, string segment, CompareInfo compare)
    {
      if (string.IsNullOrEmpty(text)) return 0;
      if (string.IsNullOrEmpty(segment)) return 0;

      int rc = 0;
      int index = 0;

      while (true)
      {
        index = compare.IndexOf(text, segment, index);
        if (index < 0) break;

        rc++;
        index++;
      }

      return rc;
    }

    /// <summary>
    /// Returns text of at most length characters. Null text or a zero length gives an empty string,
    /// a negative length throws, and text that already fits is returned as is. The first switch
    /// settles sizes too small for the chosen mark; the second builds the result, which then is
    /// exactly length characters long.
    /// </summary>
    public static string Trim(this string text, int length, TrimmingMethod method)
    {
      if (text == null || length == 0)
        return string.Empty;

      if (length < 0)
        throw new ArgumentException("length may not be a negative integer");

      int n = text.Length;
      if (n <= length) return text;

      switch (method)
      {
        case TrimmingMethod.EllipsisStart:
        case TrimmingMethod.EllipsisEnd:
          if (n == 1) return Ellipsis;
          break;

        case TrimmingMethod.EllipsisMiddle:
          if (n == 1) return Ellipsis;
          // Two characters cut to one leave no room for text on both sides, so the end variant is
          // used, giving only the mark.
          if (n == 2) return Trim(text, length, TrimmingMethod.EllipsisEnd);
          break;

        case TrimmingMethod.QuoteEllipsisStart:
          // With room for exactly three characters only the bracketed mark fits; below that the
          // single-character mark is used instead.
          if (length == 3) return QuoteEllipses;
          if (length < 3) return Trim(text, length, TrimmingMethod.EllipsisStart);
          break;

        case TrimmingMethod.QuoteEllipsisEnd:
          if (length == 3) return QuoteEllipses;
          if (length < 3) return Trim(text, length, TrimmingMethod.EllipsisEnd);
          break;
      }

      switch (method)
      {
        // Keeps the last length characters.
        case TrimmingMethod.TrimStart:
          return text.Substring(n - length);

        // For "abcdefghij" cut to 5, idx_a is 2 and idx_b is 10 - 3 = 7, giving "ab" + "hij"; an
        // odd length puts the extra character at the end.
        case TrimmingMethod.TrimMiddle:
          int idx_a = length / 2;
          int idx_b = n - (length - idx_a);
          return text.Substring(0, idx_a) + text.Substring(idx_b);

        case TrimmingMethod.TrimEnd:
          return text.Substring(0, length);

        case TrimmingMethod.EllipsisStart:
          return Ellipsis + text.Substring(n - (length - 1));

        // The mark takes one of the length slots: for "abcdefghij" cut to 5, idx_j is 2 and idx_k
        // is 10 - 2 = 8, giving "ab…ij".
        case TrimmingMethod.EllipsisMiddle:
          int idx_j = (length - 1) / 2;
          int idx_k = n - (length - 1 - idx_j);
          return text.Substring(0, idx_j) + Ellipsis + text.Substring(idx_k);

        case TrimmingMethod.EllipsisEnd:
          return text.Substring(0, length - 1) + Ellipsis;

        case TrimmingMethod.QuoteEllipsisStart:
          return QuoteEllipses + text.Substring(n - (length - 3));

        // For "abcdefghij" cut to 5 this keeps "ab" and appends the three-character mark, giving
        // "ab[…]".
        case TrimmingMethod.QuoteEllipsisEnd:
          return text.Substring(0, length - 3) + QuoteEllipses;

        // Reached only for TrimmingMethod values not listed above.
        default:
          throw new ArgumentException("Unrecognized trimming method");
      }
    }

    /// <summary>
    /// Removes trailing characters from the set, but no more than maximum of them: when the plain
    /// TrimEnd would remove more, exactly maximum characters are cut from the end instead. For
    /// "abc!!!!" with maximum 2 and '!', the full trim leaves 3 characters, fewer than 7 - 2 = 5,
    /// so the result is "abc!!". As with string.TrimEnd, an empty set means whitespace; a maximum
    /// of zero or less leaves the text unchanged.
    /// </summary>
    public static string TrimEnd(this string text, int maximum, params char[] characters)
    {
      if (maximum <= 0) return text;

      var trimmed = text.TrimEnd(characters);
      if (trimmed.Length >= text.Length - maximum)
        return trimmed;
      else
        return text.Substring(0, text.Length - maximum);
    }

    /// <summary>
    /// Mirror of the TrimEnd overload above for the start: at most maximum leading set characters
    /// go, and when more would, exactly the first maximum characters are cut.
    /// </summary>
    public static string TrimStart(this string text, int maximum, params char[] characters)
    {
      if (maximum <= 0) return text;

      var trimmed = text.TrimStart(characters);
      if (trimmed.Length >= text.Length - maximum)
        return trimmed;
      else
        return text.Substring(maximum);
    }

    /// <summary>
    /// Searches the whole string; null or empty text gives no hits without consulting the mask.
    /// </summary>
    public static int[] Find(this string text, char character, Mask mask)
    {
      if (string.IsNullOrEmpty(text))
        return new int[0];

      return Find(text, character, mask, 0, text.Length - 1);
    }

    /// <summary>
    /// Returns ascending positions in the inclusive range firstChar to lastChar where the character
    /// sits at a position the mask leaves unmasked. The mask must be exactly as long as the text; a
    /// fully masked text or a reversed range gives an empty array.
    /// </summary>
    public static int[] Find(this string text, char character, Mask mask, int firstChar, int lastChar)
    {
      if (mask.Length != text.Length)
        throw new ArgumentException("Mask must have the same length as the string.");

      if (mask.UnmaskedCount == 0)
        return new int[0];

      if (firstChar > lastChar)
        return new int[0];

      var rc = new List<int>();

      for (int i = firstChar; i <= lastChar; i++)
        if (mask.IsUnmasked(i) && text[i] == character)
          rc.Add(i);

      return rc.ToArray();
    }

    /// <summary>
    /// Returns the first unmasked occurrence at or after startChar, or -1 when there is none or
    /// everything is masked.
    /// </summary>
    public static int FindNext(this string text, char character, Mask mask, int startChar)
    {
      if (mask.Length != text.Length)
        throw new ArgumentException("Mask must have the same length as the string.");

      if (mask.UnmaskedCount == 0)
        return -1;

      for (int i = startChar; i < mask.Length; ++i)
        if (mask.IsUnmasked(i) && text[i] == character)
          return i;

      return -1;
    }

    /// <summary>
    /// Start should point just past an opening brace. Each further opening brace raises the depth,
    /// and a closing brace at depth zero is the match. Without a match the result is negative:
    /// minus the number of braces left open, or -1 when none are, so "a(b(c" from 0 gives -2 while
    /// a single unclosed brace also gives -1.
    /// </summary>
    public static int FindMatchingBrace(this string text, int start, char open = '(', char close = ')')
    {
      var nested = 0;
      for (int i = start; i < text.Length; i++)
      {
        if (text[i] == open)
          nested++;
        else if (text[i] == close)
        {
          if (nested == 0)
            return i;

          nested--;
        }
      }

      return nested > 0 ? -nested : -1;
    }

    /// <summary>
    /// Removes one pair of braces enclosing the whole text apart from surrounding whitespace, then
    /// calls itself again, so " ((a)) " becomes " (a) " and then " a ". Text like "(a)(b)" stays as
    /// is because the first brace closes before the end. When replacement is given, both braces are
    /// replaced by it instead of dropped.
    /// </summary>
    public static string RemoveSurroundingBraces(this string text, char open = '(', char close = ')', string replacement = null)
    {
      if (text.Length < 2)
        return text;

      int index0 = 0;
      // Only whitespace may precede the first opening brace; any other character first means the
      // text is not enclosed.
      for (; index0 < text.Length - 1; index0++)
      {
        if (text[index0] == open)
          break;
        if (!char.IsWhiteSpace(text[index0]))
          return text;
      }

      // The search starts after the opening brace, as FindMatchingBrace expects; each negative
      // result means no match and the text is returned.
      int index1 = FindMatchingBrace(text, index0 + 1, open, close);
      if (index1 < 0)
        return text;

      // Only whitespace may follow the matching brace.
      for (int i = index1 + 1; i < text.Length; i++)
        if (!char.IsWhiteSpace(text[i]))
          return text;

      string leading  = text.Substring(0, index0);
      string trailing = text.Substring(index1 + 1);
      string inner    = text.Substring(index0 + 1, index1 - index0 - 1);

      string result;
      if (string.IsNullOrEmpty(replacement))
        result = leading + inner + trailing;
      else
        result = leading + replacement + inner + replacement + trailing;


      // Another pass strips the next layer; once a pass leaves the text unchanged the recursion
      // ends.
      if (!string.Equals(result, text))
        return result.RemoveSurroundingBraces(open, close, replacement);

      return text;
    }

    /// <summary>
    /// Returns ascending positions of characters from the set. The buffer starts at the text
    /// length, the most hits possible, and is shrunk to the count found.
    /// </summary>
    public static int[] FindAll(this string text, params char[] characters)
    {
      if (string.IsNullOrEmpty(text))
        return new int[0];

      if (characters == null || characters.Length == 0)
        return new int[0];

      int[] rc = new int[text.Length];
      int nc = 0;
      for (int i = 0; i < text.Length; i++)
      {
        for (int j = 0; j < characters.Length; j++)
        {
          if (text[i] == characters[j])
          {
            rc[nc++] = i;
            break;
          }
        }
      }

      Array.Resize(ref rc, nc);
      return rc;
    }

    /// <summary>
    /// Same as the overload above, except that positions the filter masks are skipped.
    /// </summary>
    public static int[] FindAll(this string text, Mask filter, params char[] characters)
    {
      if (string.IsNullOrEmpty(text))
        return new int[0];

      if (characters == null || characters.Length == 0)
        return new int[0];

      int[] rc = new int[text.Length];
      int nc = 0;
      for (int i = 0; i < text.Length; i++)
      {
        if (!filter.IsUnmasked(i)) continue;
        for (int j = 0; j < characters.Length; j++)
        {
          if (text[i] == characters[j])
          {
            rc[nc++] = i;
            break;
          }
        }
      }

      Array.Resize(ref rc, nc);
      return rc;
    }

    /// <summary>
    ///   Checks whether or not the text contains the pattern.
    ///   Partial substring matches will be ignored.
    /// </summary>
    /// <param name="text">Text to check.</param>
    /// <param name="pattern">Pattern to find.</param>
    /// <param name="comparisonType">Type of comparison.</param>
    /// <returns>True if the text contains the pattern, false if not.</returns>
    public static bool ContainsIsolated(this string text, string pattern, StringComparison comparisonType)
    {
      return ContainsIsolated(text, pattern, 0, comparisonType);
    }

    public static bool ContainsIsolated(this string text, string pattern, int startIndex, StringComparison comparisonType)
    {
      int index = FindIsolated(text, pattern, startIndex, comparisonType);
      return index >= 0;
    }

    public static int FindIsolated(this string text, string pattern, StringComparison comparisonType)
    {
      return FindIsolated(text, pattern, 0, comparisonType);
    }

    /// <summary>
    /// Finds the first occurrence of pattern from startIndex whose neighbours are not letters,
    /// digits or underscores: in "foobar foo" the hit at 0 is rejected because 'b' follows it, and
    /// the hit at 7 is returned. Null text throws ArgumentNullException and a null or empty pattern
    /// throws ArgumentException.
    /// </summary>
    public static int FindIsolated(this string text, string pattern, int startIndex, StringComparison comparisonType)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));
      if (string.IsNullOrEmpty(pattern))
        throw new ArgumentException(nameof(pattern));

      int index;
      while (true)
      {
        index = text.IndexOf(pattern, startIndex, comparisonType);
        if (index < 0)
          return -1;

        if (index > 0)
        {
          char cLeft = text[index - 1];
          if (cLeft == '_' || char.IsLetterOrDigit(cLeft))
          {
            // A rejected hit moves the search start one character forward and searches again.
            startIndex++;
            continue;
          }
        }

        // A hit ending at the last character has no right neighbour and is accepted.
        if (index >= text.Length - pattern.Length)
          break;

        char cRight = text[index + pattern.Length];
        if (cRight == '_' || char.IsLetterOrDigit(cRight))
        {
          startIndex++;
          continue;
        }
        break;
      }

      return index;
    }

    public static string Replace(this string text, string search, string replace, Mask mask, StringComparison comparison)
    {
      return Replace(text, search, replace, mask, comparison, 0);
    }

    /// <summary>
    /// Rebuilds the text, replacing each occurrence of search only when all its characters are
    /// unmasked. Text before startIndex is copied unchanged, a startIndex past the end or a fully
    /// masked text returns the input, and a null replace deletes the matches.
    /// </summary>
    public static string Replace(this string text, string search, string replace, Mask mask, StringComparison comparison, int startIndex)
    {
      if (text.Length != mask.Length)
        throw new ArgumentException("Mask must have the same length as the string.");

      if (string.IsNullOrEmpty(search))
        throw new ArgumentException("Search string may not be null or empty");

      if (startIndex >= text.Length)
        return text;

      if (mask.UnmaskedCount == 0)
        return text;

      if (replace == null)
        replace = string.Empty;

      StringBuilder builder = new StringBuilder();
      if (startIndex > 0)
        builder.Append(text.Substring(0, startIndex));

      int substart = startIndex;

      while (true)
      {
        // With no further hit, the rest from substart is copied and the loop ends.
        int index = text.IndexOf(search, substart, comparison);

        if (index < 0)
        {
          builder.Append(text.Substring(substart));
          break;
        }

        if (index > substart)
          builder.Append(text.Substring(substart, index - substart));

        // A partly masked hit contributes only its first character and the search resumes one
        // character later, so an overlapping hit can still be replaced: in "abab" with only
        // position 0 masked, the hit at 0 keeps "a", the next search finds position 2, and the
        // result is "ab" followed by replace.
        if (mask.IsFullyUnmasked(index, search.Length))
        {
          builder.Append(replace);
          substart = index + search.Length;
        }
        else
        {
          builder.Append(text[index]);
          substart = index + 1;
        }
      }

      return builder.ToString();
    }

    /// <summary>
    /// Builds a set for constant-time lookups and passes it to the set overload.
    /// </summary>
    public static string Replace(this string text, IEnumerable<char> search, char replace)
    {
      return Replace(text, new HashSet<char>(search), replace);
    }

    /// <summary>
    /// Each character in the set becomes replace, so the length never changes.
    /// </summary>
    public static string Replace(this string text, HashSet<char> search, char replace)
    {
      if (string.IsNullOrEmpty(text))
        return text;

      char[] temp = text.ToCharArray();
      for (int i = 0; i < temp.Length; i++)
      {
        if (search.Contains(temp[i]))
          temp[i] = replace;
      }

      return new string(temp);
    }

    /// <summary>
    /// Applies each search string in turn with culture-aware matching from culture, so later
    /// searches also see text produced by earlier replacements; replacements counts all
    /// substitutions made.
    /// </summary>
    public static string Replace(this string text, string[] search, string[] replace, CultureInfo culture, out int replacements)
    {
      replacements = 0;
      for (int i = 0; i < search.Length; i++)
      {
        string s = search[i];
        if (string.IsNullOrEmpty(s)) continue;

        // A shorter replace array reuses its last entry, so search {"a","b"} with replace {"x"}
        // turns both into "x"; a null entry deletes.
        string r = replace[Math.Min(i, replace.Length - 1)] ?? string.Empty;

        var compare = culture.CompareInfo;
        var start = 0;

        while (true)
        {
          start = compare.IndexOf(text, s, start);
          if (start < 0)
            break;

          string leading = text.Substring(0, start);
          string trailing = text.Substring(start + s.Length);
          text = leading + r + trailing;

          // Searching resumes after the inserted text, so a replacement containing its own search
          // string is not matched again.
          start += r.Length;
          replacements++;
        }
      }

      return text;
    }

    /// <summary>
    /// Repeats a full ordinal replace until a pass changes nothing, so "a    b" with search "  "
    /// and replace " " goes to "a  b" and then "a b". Null or empty text is returned as given.
    /// </summary>
    public static string ReplaceRepeatedly(this string text, string search, string replace)
    {
      if (string.IsNullOrEmpty(text))
        return text;

      while (true)
      {
        var result = text.Replace(search, replace);
        if (string.Equals(result, text, StringComparison.Ordinal))
          return result;

        text = result;
      }
    }

    /// <summary>
    /// Removes each character in the set. Null text throws; empty text or a null or empty set
    /// returns the input, and the same instance comes back when nothing was removed.
    /// </summary>
    public static string Strip(this string text, params char[] characters)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      if (text.Length == 0)
        return text;

      if (characters == null)
        return text;

      if (characters.Length == 0)
        return text;

      HashSet<char> all = new HashSet<char>(characters);

      char[] buffer = new char[text.Length];
      int n = 0;

      for (int i = 0; i < text.Length; i++)
      {
        if (!all.Contains(text[i]))
          buffer[n++] = text[i];
      }

      if (n == text.Length)
        return text;

      Array.Resize(ref buffer, n);
      return new string(buffer);
    }

    /// <summary>
    /// Ordinal variant of the sequence overload below.
    /// </summary>
    public static string Strip(this string text, params string[] sequences)
    {
      return text.Strip(StringComparison.Ordinal, sequences);
    }

    /// <summary>
    /// Removes each occurrence of each sequence in the order given, and repeats the whole pass
    /// while the text keeps shrinking, because a removal can join pieces into a new occurrence:
    /// stripping "ab" from "aabb" leaves "ab" after the first pass and "" after the second. Null
    /// text throws and empty text returns an empty string.
    /// </summary>
    public static string Strip(this string text, StringComparison comparison, params string[] sequences)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      if (text.Length == 0)
        return string.Empty;

      if (sequences == null)
        return text;

      if (sequences.Length == 0)
        return text;

      // With ordinal comparison, a sequence can only occur if all of its characters are present in the text. Checking this
      // first is a cheap way to drop sequences that cannot match.
      HashSet<char> allChars = new HashSet<char>(text);

      // Prefilter sequence set so we only need to compare sequences that exist in the input string.
      string[] validSequences = new string[sequences.Length];
      int validSequenceCount = 0;

      foreach (string s in sequences)
      {
        // The character-superset test applies only to ordinal comparison; other comparisons can
        // match sequences whose characters differ, so those sequences are always kept.
        if (!string.IsNullOrEmpty(s) && (comparison != StringComparison.Ordinal || allChars.IsSupersetOf(s)))
          validSequences[validSequenceCount++] = s;
      }

      if (validSequenceCount == 0)
        return text;

      Array.Resize(ref validSequences, validSequenceCount);

      while (true)
      {
        int length = text.Length;

        // There's no point if the input string is empty.
        if (length == 0)
          return string.Empty;

        // Strip out all the remaining sequences.
        foreach (string sequence in validSequences)
        {
          int i = 0;
          while (true)
          {
            // After a removal the search resumes at the same position, so a match formed across
            // the cut is left for the next outer pass.
            i = text.IndexOf(sequence, i, comparison);
            if (i < 0) break;

            text = text.Remove(i, sequence.Length);
            if (text.Length == 0)
              return string.Empty;
          }
        }

        // If we didn't strip out any sequences, we're done.
        if (text.Length == length)
          break;
      }

      return text;
    }

    /// <summary>
    /// Null text matches only a null entry; for non-null text, null entries are skipped and any
    /// other entry equal under comparison returns true.
    /// </summary>
    public static bool EqualsAny(this string text, StringComparison comparison, params string[] matches)
    {
      if (text == null)
      {
        foreach (string m in matches)
          if (m == null)
            return true;

        return false;
      }

      foreach (string m in matches)
        if (m != null && string.Equals(text, m, comparison))
          return true;

      return false;
    }

    /// <summary>
    /// Keeps only characters from the set. Null text throws, and a null or empty set returns the
    /// text unchanged rather than emptying it.
    /// </summary>
    public static string StripAllExcept(this string text, params char[] characters)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      if (text.Length == 0)
        return text;

      if (characters == null)
        return text;

      if (characters.Length == 0)
        return text;

      HashSet<char> all = new HashSet<char>(characters);

      char[] buffer = new char[text.Length];
      int n = 0;

      for (int i = 0; i < text.Length; i++)
      {
        if (all.Contains(text[i]))
          buffer[n++] = text[i];
      }

      if (n == text.Length)
        return text;

      Array.Resize(ref buffer, n);
      return new string(buffer);
    }

    /// <summary>
    /// Each character of allowedSet is allowed.
    /// </summary>
    public static string StripAllExcept(this string text, string allowedSet)
    {
      return text.StripAllExcept(allowedSet.ToCharArray());
    }

    /// <summary>
    /// Escapes regex metacharacters, then turns the escaped '*' and '?' back into ".*" and ".",
    /// anchored at both ends: "a*.txt" becomes "^a.*\.txt$".
    /// </summary>
    public static string ToRegexPattern(this string pattern)
    {
      if (pattern == null)
        throw new ArgumentNullException(nameof(pattern));

      return '^' + System.Text.RegularExpressions.Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + '$';
    }

    public static bool WildcardMatch(this string text, string pattern)
    {
      return text.WildcardMatch(pattern, StringComparison.Ordinal);
    }

    /// <summary>
    /// Null arguments throw. A lone "*" matches at once; other patterns go through ToRegexPattern,
    /// so '*' and '?' act like regex '.' and by default do not match '\n'.
    /// </summary>
    public static bool WildcardMatch(this string text, string pattern, StringComparison comparison)
    {
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      if (pattern == null)
        throw new ArgumentNullException(nameof(pattern));

      if (pattern.Length == 1 && pattern[0] == '*')
        return true;

      pattern = pattern.ToRegexPattern();

      System.Text.RegularExpressions.RegexOptions option;
      // Ordinal and InvariantCulture share culture-invariant options and their IgnoreCase pairs
      // add case folding; current-culture comparisons and unlisted values use the default options.
      switch (comparison)
      {
        case StringComparison.InvariantCulture:
        case StringComparison.Ordinal:
          option = System.Text.RegularExpressions.RegexOptions.CultureInvariant;
          break;

        case StringComparison.InvariantCultureIgnoreCase:
        case StringComparison.OrdinalIgnoreCase:
          option = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant;
          break;

        case StringComparison.CurrentCulture:
          option = System.Text.RegularExpressions.RegexOptions.None;
          break;

        case StringComparison.CurrentCultureIgnoreCase:
          option = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
          break;

        default:
          option = System.Text.RegularExpressions.RegexOptions.None;
          break;
      }

      return System.Text.RegularExpressions.Regex.IsMatch(text, pattern, option);
    }

    /// <summary>
    /// Cuts the text at the given positions, which need not be sorted or unique. Null text throws;
    /// empty text or no indices returns the text as the only fragment. For "abcdef" cut at 2,
    /// SegmentsBetweenIndices gives "ab" and "def", SegmentsWithFirstIndex "ab" and "cdef",
    /// SegmentWithLastIndex "abc" and "def", and SegmentWithBothIndices "abc" and "cdef".
    /// </summary>
    public static string[] Split(this string text, IEnumerable<int> splitIndices, SplitOptions options)
    {
      //Validate parameters
      if (text == null)
        throw new ArgumentNullException(nameof(text));

      if (text.Length == 0)
        return new string[] { text };

      if (splitIndices == null)
        return new string[] { text };

      List<int> indices = new List<int>(splitIndices);
      if (indices.Count == 0)
        return new string[] { text };

      int max = text.Length - 1;

      int x = int.MaxValue;
      int y = int.MinValue;
      foreach (int i in indices)
      {
        if (i < x) x = i;
        if (i > y) y = i;
      }

      // Sentinels one before the start and one past the end make the first and last pieces reach
      // the text ends; each is added only when no index already lies at or beyond that edge.
      if (x > 0) indices.Insert(0, -1);
      if (y < max + 1) indices.Add(max + 1);

      indices.Sort();

      List<string> fragments = new List<string>(indices.Count - 1);
      for (int i = 0; i < indices.Count - 1; i++)
      {
        int i0 = indices[i];
        int i1 = indices[i + 1];
        switch (options)
        {
          case SplitOptions.SegmentsBetweenIndices:
            i0++;
            i1--;
            break;
          case SplitOptions.SegmentsWithFirstIndex:
            i1--;
            break;
          case SplitOptions.SegmentWithLastIndex:
            i0++;
            break;
          case SplitOptions.SegmentWithBothIndices:
            break;
        }

        // Duplicate or adjacent indices can cross after adjustment and give an empty fragment;
        // otherwise both bounds are clipped into the text before cutting.
        if (i0 > i1)
          fragments.Add(string.Empty);
        else
        {
          i0 = i0.Clip(0, max);
          i1 = i1.Clip(0, max);
          fragments.Add(text.Substring(i0, i1 - i0 + 1));
        }
      }

      return fragments.ToArray();
    }

    /// <summary>
    /// Splits at runs of symbol at least minRepeat long, while shorter runs stay in the text. A run
    /// at the very end makes no empty last fragment, but a run at the start makes an empty first
    /// one. For "a--b-c--" with minRepeat 2 the result is {"a", "b-c"}; null or empty text comes
    /// back as the only element.
    /// </summary>
    public static string[] Split(this string text, char symbol, int minRepeat)
    {
      if (string.IsNullOrEmpty(text))
        return new string[] { text };

      List<StringBuilder> builders = new List<StringBuilder>();
      StringBuilder builder = new StringBuilder();
      builders.Add(builder);
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] != symbol)
          builder.Append(text[i]);
        else
        {
          int k = i + 1;
          for (; k < text.Length; k++)
          {
            if (text[k] != symbol)
              break;
          }
          int n = k - i;
          if (n < minRepeat)
            builder.Append(text.Substring(i, k - i));
          else
          {
            if (k == text.Length)
              break;

            builder = new StringBuilder();
            builders.Add(builder);
          }
          // Jumps to the last character of the run just handled; the loop increment then moves
          // past it.
          i = k - 1;
        }
      }

      string[] rc = new string[builders.Count];
      for (int i = 0; i < builders.Count; i++)
        rc[i] = builders[i].ToString();

      return rc;
    }

    /// <summary>
    /// Splits text into at most fragments pieces. Candidate break positions are found first, then
    /// the adjacent pair whose joined, trimmed text measures narrowest in font is merged until the
    /// count fits, and each piece is trimmed at the end. A count of 1 or blank text returns the
    /// text alone.
    /// </summary>
    public static string[] Break(this string text, Font font, int fragments, char[] leadingBreaks = null, char[] trailingBreaks = null)
    {
      if (fragments < 0)
        throw new ArgumentOutOfRangeException("The number of fragments must be strictly positive.");

      if (fragments == 1 || string.IsNullOrWhiteSpace(text))
        return new string[] { text };

      // Find potential split indices.
      List<int> indices = new List<int>();

      // Without any break characters a space is used as the leading break.
      if (leadingBreaks.IsNullOrEmpty() && trailingBreaks.IsNullOrEmpty())
        leadingBreaks = new char[] { ' ' };

      // A leading-break character closes the piece before the cut, while a trailing-break
      // character opens the piece after it, since its index minus one is recorded. The first and
      // last characters are never break points.
      if (!leadingBreaks.IsNullOrEmpty())
      {
        for (int i = 1; i < text.Length - 1; i++)
          if (leadingBreaks.Contains(text[i]))
            indices.Add(i);
      }

      if (!trailingBreaks.IsNullOrEmpty())
      {
        for (int i = 1; i < text.Length - 1; i++)
          if (trailingBreaks.Contains(text[i]))
            indices.Add(i - 1);
      }


      // SegmentWithLastIndex puts the character at each index at the end of the earlier piece. For
      // "one two three" with space breaks this gives "one ", "two " and "three"; with fragments 2
      // the narrower of "one two" and "two three" is merged.
      string[] rc = text.Split(indices, SplitOptions.SegmentWithLastIndex);

      while (rc.Length > fragments)
      {
        int index = -1;
        float span = float.PositiveInfinity;

        for (int i = 0; i < rc.Length - 1; i++)
        {
          var merge = (rc[i] + rc[i + 1]).Trim();
          var ssize = font.MeasureString(merge).Width;

          if (ssize < span)
          {
            span = ssize;
            index = i;
          }
        }

        // The winning pair is joined untrimmed, so break characters survive until the final trim.
        rc[index] = rc[index] + rc[index + 1];
        rc = rc.RemoveAt(index + 1);
      }

      for (int i = 0; i < rc.Length; i++)
        rc[i] = rc[i].Trim();


      return rc;
    }

    /// <summary>
    /// With inclusive false both end positions are excluded; bounds are then clamped into the text
    /// and a crossed range gives an empty string, so "abcdef" with 1, 4 and false gives "cd".
    /// </summary>
    public static string Substring(this string text, int index0, int index1, bool inclusive)
    {
      if (!inclusive)
      {
        index0++;
        index1--;
      }

      index0 = Math.Max(index0, 0);
      index1 = Math.Min(index1, text.Length - 1);

      if (index0 > index1)
        return string.Empty;

      return text.Substring(index0, 1 + index1 - index0);
    }

    /// <summary>
    /// Returns everything after the first marker, or an empty string without one.
    /// </summary>
    public static string Substring(this string text, char marker)
    {
      return text.Substring(marker, 0, text.Length);
    }

    public static string Substring(this string text, char marker, int length)
    {
      return text.Substring(marker, 0, length);
    }

    /// <summary>
    /// Returns up to length characters after the first marker at or after startIndex; "key=value"
    /// with '=' gives "value". Length is cut down to what remains after the marker.
    /// </summary>
    public static string Substring(this string text, char marker, int startIndex, int length)
    {
      int index = text.IndexOf(marker, startIndex);

      // IndexOf gives -1 for a missing marker, which this test also catches.
      if (index < startIndex)
        return string.Empty;

      length = Math.Min(length, text.Length - (index + 1));
      return text.Substring(index + 1, length);
    }

    /// <summary>
    /// Splits into text elements rather than chars, so a surrogate pair or a base character with
    /// combining marks stays one entry. The array is sized to the char count, the most elements
    /// possible, and shrunk afterwards; null or empty text gives an empty array.
    /// </summary>
    public static string[] ToStringArray(this string text)
    {
      if (string.IsNullOrEmpty(text))
        return new string[0];

      var enumerator = StringInfo.GetTextElementEnumerator(text);

      string[] rc = new string[text.Length];
      int cnt = 0;

      while (enumerator.MoveNext())
        rc[cnt++] = enumerator.GetTextElement();

      Array.Resize(ref rc, cnt);
      return rc;
    }

    /// <summary>
    /// A run length of 0 removes all whitespace.
    /// </summary>
    public static string RemoveWhiteSpace(this string text)
    {
      return text.RemoveWhiteSpace(0);
    }

    /// <summary>
    /// A whitespace character is kept only when one of the next allowedRunLength - 1 characters
    /// differs from it. Runs of one repeated whitespace character shrink to their last
    /// allowedRunLength - 1 characters, and such a run ending the text is removed entirely. A value
    /// of 1 keeps all whitespace and 0 keeps none; with 2, "a  b" becomes "a b" and "a " becomes
    /// "a". Null or empty text gives an empty string.
    /// </summary>
    public static string RemoveWhiteSpace(this string text, int allowedRunLength)
    {
      if (string.IsNullOrEmpty(text))
        return string.Empty;

      char[] rc = new char[text.Length];
      int cnt = 0;

      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];

        if (char.IsWhiteSpace(c))
        {
          // When this ends up true the character is kept.
          bool strip = allowedRunLength == 1;

          int k1 = Math.Min(i + allowedRunLength, text.Length);
          for (int k = i + 1; k < k1; k++)
          {
            if (c != text[k])
            {
              strip = true;
              break;
            }
          }

          if (strip)
            rc[cnt++] = c;
        }
        else
        {
          rc[cnt++] = c;
        }
      }

      if (cnt < rc.Length)
        Array.Resize(ref rc, cnt);

      return new string(rc);
    }

    /// <summary>
    /// Turns each whitespace run, of any mix of characters, into one symbol, or removes runs
    /// entirely when symbol is '\0': "a \t b" with ' ' gives "a b". Null or empty text gives an
    /// empty string.
    /// </summary>
    public static string CollapseWhiteSpace(this string text, char symbol = '\0')
    {
      if (string.IsNullOrEmpty(text))
        return string.Empty;

      StringBuilder rc = new StringBuilder();

      bool wasWhite = false;

      for (int i = 0; i < text.Length; i++)
      {
        char c = text[i];

        if (char.IsWhiteSpace(c))
        {
          if (!wasWhite)
          {
            wasWhite = true;
            if (symbol != '\0')
              rc.Append(symbol);
          }
        }
        else
        {
          wasWhite = false;
          rc.Append(c);
        }
      }

      return rc.ToString();
    }

    /// <summary>
    /// Replaces the chosen whitespace kinds with visible marks: '·' for spaces, '»' for tabs and
    /// '¶' for line breaks.
    /// </summary>
    public static string EncodeWhitespace(this string text, WhitespaceType types)
    {
      if (string.IsNullOrEmpty(text))
        return text;

      if (types.HasFlag(WhitespaceType.Space))
        text = text.Replace(" ", "·");
      if (types.HasFlag(WhitespaceType.Tab))
        text = text.Replace("\t", "»");
      if (types.HasFlag(WhitespaceType.LineFeed))
      {
        // Environment.NewLine goes first so a full platform line ending becomes one mark; leftover
        // lone '\n' and '\r' are then marked one by one.
        text = text.Replace(Environment.NewLine, "¶");
        text = text.Replace("\n", "¶");
        text = text.Replace("\r", "¶");
      }

      return text;
    }

    /// <summary>
    /// Reverses EncodeWhitespace, but each '¶' becomes Environment.NewLine, so line endings of
    /// another style come back in the platform style, and marks already present in the original
    /// text also turn into whitespace.
    /// </summary>
    public static string DecodeWhitespace(this string text, WhitespaceType types)
    {
      if (string.IsNullOrEmpty(text))
        return text;

      if (types.HasFlag(WhitespaceType.Space))
        text = text.Replace("·", " ");
      if (types.HasFlag(WhitespaceType.Tab))
        text = text.Replace("»", "\t");
      if (types.HasFlag(WhitespaceType.LineFeed))
        text = text.Replace("¶", Environment.NewLine);

      return text;
    }

    /// <summary>
    /// Decodes a string encoded with C# string escaping. This means escaped characters like "\t" will be decoded as their actual representation, e.g. the tab character, while "\\t" will be decoded as "\t".
    /// </summary>
    public static string DecodeCSharpEscaping(this string text)
    {
      // Text without a backslash has nothing to decode.
      if (!text.Contains("\\"))
        return text;

      try
      {
        // The text is wrapped in quotes and parsed as a C# expression, and the token value is the
        // string with escapes resolved, so a backslash followed by t becomes a tab. If parsing
        // yields anything other than a literal expression the cast throws, and the failure is
        // logged and the input returned.
        var token =
            ((Microsoft.CodeAnalysis.CSharp.Syntax.LiteralExpressionSyntax)
            Microsoft.CodeAnalysis.CSharp.SyntaxFactory.ParseExpression("\"" + text + "\""))
            .Token;
        return (string)token.Value;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "StringExtensionMethods.DecodeCSharpEscaping()");
        return text;
      }
    }

    /// <summary>
    /// Splits after the given number of characters: the head is returned and the rest goes to
    /// remainder. A count of zero or less returns nothing and leaves everything as remainder; a
    /// count at or past the end returns all of it.
    /// </summary>
    public static string Consume(this string text, out string remainder, int characters)
    {
      if (string.IsNullOrEmpty(text))
      {
        remainder = string.Empty;
        return string.Empty;
      }

      if (characters <= 0)
      {
        remainder = text;
        return string.Empty;
      }

      if (characters >= text.Length)
      {
        remainder = string.Empty;
        return text;
      }

      remainder = text.Substring(characters);
      return text.Substring(0, characters);
    }

    /// <summary>
    /// Returns the leading run of characters from the set and puts the rest in remainder; "  abc"
    /// with ' ' gives "  " and "abc". When every character is in the set the whole text is
    /// returned.
    /// </summary>
    public static string Consume(this string text, out string remainder, params char[] characters)
    {
      if (string.IsNullOrEmpty(text))
      {
        remainder = string.Empty;
        return string.Empty;
      }

      for (int i = 0; i < text.Length; i++)
      {
        bool match = false;
        for (int k = 0; k < characters.Length; k++)
        {
          if (characters[k] == text[i])
          {
            match = true;
            break;
          }
        }

        if (!match)
          return text.Consume(out remainder, i);
      }

      remainder = string.Empty;
      return text;
    }

    /// <summary>
    /// Opposite of the overload above: returns everything before the first character from the set,
    /// so "key=value" with '=' gives "key" and remainder "=value".
    /// </summary>
    public static string ConsumeUntil(this string text, out string remainder, params char[] characters)
    {
      if (string.IsNullOrEmpty(text))
      {
        remainder = string.Empty;
        return string.Empty;
      }

      for (int i = 0; i < text.Length; i++)
      {
        bool match = true;
        for (int k = 0; k < characters.Length; k++)
        {
          if (characters[k] == text[i])
          {
            match = false;
            break;
          }
        }

        if (!match)
          return text.Consume(out remainder, i);
      }

      remainder = string.Empty;
      return text;
    }

    /// <summary>
    /// Grows an inclusive range outward from seed while neighbours are whitespace; the seed
    /// character itself is not tested, and a side that reaches the text end keeps 0 or Length - 1.
    /// In "ab   cd" a seed of 3 gives (2, 4).
    /// </summary>
    public static (int, int) FindWhiteRegion(this string text, int seed)
    {
      int index0 = 0;
      int index1 = text.Length - 1;

      for (int i = seed - 1; i >= 0; i--)
      {
        if (!char.IsWhiteSpace(text[i]))
        {
          index0 = i + 1;
          break;
        }
      }

      for (int i = seed + 1; i < text.Length; i++)
      {
        if (!char.IsWhiteSpace(text[i]))
        {
          index1 = i - 1;
          break;
        }
      }

      return (index0, index1);
    }

    /// <summary>
    /// Grows an inclusive range around seed over letters and digits, also taking decimal dots
    /// between digits and hyphens between letters, and on the left side a '+' or '-' before a digit
    /// when whitespace or '\0' precedes it. In "x = -1.5 y" a seed of 5 gives (4, 7), covering
    /// "-1.5".
    /// </summary>
    public static (int, int) FindWordRegion(this string text, int seed)
    {
      bool IsWhite(char c) => c == '\0' || char.IsWhiteSpace(c);

      int index0 = 0;
      int index1 = text.Length - 1;

      // Neighbour positions i - 1 and i + 1 are read through chars; at the ends they can be -1 or
      // text.Length.
      CharIndexer chars = new CharIndexer(text);

      for (int i = seed - 1; i >= 0; i--)
      {
        var c = text[i];
        if (!char.IsLetterOrDigit(c))
        {
          if (c == '+')
          {
            if (char.IsDigit(chars[i + 1]) && IsWhite(chars[i - 1]))
              continue; // We include a 'floating' plus followed by a digit (e.g. +2)
          }
          else if (c == '-')
          {
            if (char.IsDigit(chars[i + 1]) && IsWhite(chars[i - 1]))
              continue; // We include a floating minus symbol (e.g. -1)

            if (char.IsLetter(chars[i + 1]) && char.IsLetter(chars[i - 1]))
              continue; // We include dashes between letters (e.g. one-two)
          }
          else if (c == '.')
          {
            if (char.IsDigit(chars[i + 1]) && char.IsDigit(chars[i - 1]))
              continue; // We skip decimal dots (0.1234)
          }

          index0 = i + 1;
          break;
        }
      }

      for (int i = seed + 1; i < text.Length; i++)
      {
        var c = text[i];
        if (!char.IsLetterOrDigit(c))
        {
          if (c == '-')
          {
            if (char.IsLetter(chars[i + 1]) && char.IsLetter(chars[i - 1]))
              continue; // We include dashes between letters (e.g. one-two)
          }
          else if (c == '.')
          {
            if (char.IsDigit(chars[i + 1]) && char.IsDigit(chars[i - 1]))
              continue; // We skip decimal dots (0.1234)
          }

          index1 = i - 1;
          break;
        }
      }

      return (index0, index1);
    }

    /// <summary>
    /// Grows an inclusive range over the run of the character found at seed: in "a***b" a seed of 2
    /// gives (1, 3).
    /// </summary>
    public static (int, int) FindSymbolRegion(this string text, int seed)
    {
      int index0 = 0;
      int index1 = text.Length - 1;

      for (int i = seed - 1; i >= 0; i--)
      {
        if (text[i] != text[seed])
        {
          index0 = i + 1;
          break;
        }
      }

      for (int i = seed + 1; i < text.Length; i++)
      {
        if (text[i] != text[seed])
        {
          index1 = i - 1;
          break;
        }
      }

      return (index0, index1);
    }
    /// <summary>
    /// Lazily yields each maximal run of letters and digits, so "foo, bar2" yields "foo" and
    /// "bar2"; null or whitespace-only text yields nothing.
    /// </summary>
    public static IEnumerable<string> Words(this string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        yield break;

      for (int i = 0; i < text.Length; ++i)
      {
        if (char.IsLetterOrDigit(text[i]))
        {
          int next = FindWordEnd(text, i);

          var str = text.Substring(i, next - i);
          // The character at next is a delimiter or the end, so jumping there and letting the loop
          // increment skips it without missing a word.
          i = next; // step past the delimiter

          yield return str;
        }
      }
    }
    /// <summary>
    /// Returns the first position after start that is not a letter or digit, or the text length.
    /// </summary>
    private static int FindWordEnd(string text, int start)
    {
      int i = start + 1;
      for (; i < text.Length; ++i)
      {
        if (!char.IsLetterOrDigit(text[i]))
          return i;
      }
      return i;
    }
    /// <summary>
    /// Maps superscript digits, signs, parentheses and the letters i and n to their plain forms;
    /// any other character comes back unchanged.
    /// </summary>
    public static char DropSuperScript(this char c)
    {
      switch (c)
      {
        case '⁰':
          return '0';
        case '¹':
          return '1';
        case '²':
          return '2';
        case '³':
          return '3';
        case '⁴':
          return '4';
        case '⁵':
          return '5';
        case '⁶':
          return '6';
        case '⁷':
          return '7';
        case '⁸':
          return '8';
        case '⁹':
          return '9';
        case '⁻':
          return '-';
        case '⁺':
          return '+';
        case '⁼':
          return '=';
        case 'ⁱ':
          return 'i';
        case 'ⁿ':
          return 'n';
        case '⁽':
          return '(';
        case '⁾':
          return ')';
      }

      return c;
    }
  }
}
