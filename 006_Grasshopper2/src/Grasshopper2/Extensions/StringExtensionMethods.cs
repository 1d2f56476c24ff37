using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Eto.Drawing;
using Grasshopper2.Diagnostics;
using static Grasshopper2.Prose;

namespace Grasshopper2.Extensions;

public static class StringExtensionMethods
{
  const string Ellipsis = "…";
  const string QuoteEllipses = "[…]";

  /// <summary>
  /// Lookup table for compressed Guid strings; each byte value 0..255 indexes one character.
  /// Decoding relies on the table being sorted by code unit and free of duplicates.
  /// </summary>
  static readonly char[] _idMap = "-0123456789:?ABCDEFGHIJKLMNOPQRSTUVWXYZ_|~ÀÁÂÃÄÅÆÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝĀĂĄĆĈĊČĎĒĔĖĘĚĜĞĠĢĤĬĲĴĶŁŃŅŇŊŌŎŐŒŔŘŚŜŞŠŢŤŦŨŪŬŮŰŲŴŶŸŹŻŽǍǏǑǓǦǨȀȂȄȆȈȊȌȎȐȒȔȖȘȚȞάέήίαβγδεζηθικλμνξοπρςστυφχψωϊϋόύώἀἁἂἃἄἅἆἇἐἑἒἓἔἕἠἡἢἣἤἥἰἱἲἳἴἵὀὁὂὃὄὅὐὑὒὓὔὕὠὡὢὣὤὥὰάὲέὴήὶίὸόὺύὼώᾶῃῐῑῖῠῡῤῥῦῶ₀₁₂₃₄₅₆₇₈₉".ToCharArray();
  const char GuidMapToken = '\u2192';

  #region string things

  /// <summary>
  ///   Tests whether or not a <see langword="string" /> contains no line breaks.
  /// </summary>
  /// <param name="text"> String to test. </param>
  /// <exception cref="ArgumentNullException"> If <paramref name="text" /> is null. </exception>
  public static bool IsSingleLineString(this string text)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    return text.IndexOfAny(new[] { '\n', '\r' }) < 0;
  }

  /// <summary>
  ///   Split lines from a single block of text.
  ///   Handles empty lines, Windows, Linux and Mac line endings.
  /// </summary>
  public static string[] SplitLines(this string text)
  {
    if (text == null)
      return Array.Empty<string>();
    if (text.Length == 0)
      return new[] { string.Empty };
    return SimplifyNewLines(text).Split('\n');
  }

  /// <summary>
  /// Replaces Windows (CRLF) and Mac (CR) newline encodings by Linux (LF).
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
  ///   Takes a set of lines and aligns them on a specific character index
  ///   by inserting whitespace.
  /// </summary>
  public static string[] OffsetAndAlign(this string[] lines, int charIndex, Font font)
  {
    if (charIndex <= 0)
      return lines;

    var indices = new int[lines.Length];
    indices.SetAll(charIndex);

    return lines.OffsetAndAlign(indices, font);
  }

  /// <summary>
  ///   Searches the lines for a specific string and uses an insertion of whitespace
  ///   to 'align' all the lines on the first occurance.
  /// </summary>
  public static string[] OffsetAndAlign(this string[] lines, string marker, Font font)
  {
    if (string.IsNullOrEmpty(marker))
      return lines;

    var indices = new int[lines.Length];
    indices.SetAll(-1);

    for (var i = 0; i < lines.Length; i++)
      indices[i] = lines[i].IndexOf(marker);

    return lines.OffsetAndAlign(indices, font);
  }

  /// <summary>
  ///   Takes a set of lines and aligns them on various character indices
  ///   by inserting whitespace minimally.
  /// </summary>
  public static string[] OffsetAndAlign(this string[] lines, int[] charIndices, Font font)
  {
    if (lines.Length != charIndices.Length)
      throw new ArgumentException("The charIndices array must be of equal size as the lines array.");

    var widths = new float[lines.Length];
    var min = float.PositiveInfinity;
    var max = 0.0f;

    for (var i = 0; i < lines.Length; i++)
    {
      // Blank lines and lines too short to contain the index are flagged with -1 and left
      // untouched; they also stay out of min and max.
      if (string.IsNullOrWhiteSpace(lines[i]) || charIndices[i] < 0 || lines[i].Length <= charIndices[i])
      {
        widths[i] = -1;
        continue;
      }

      // Measures only the part before the alignment index, so every line's marker ends up at the
      // same horizontal offset once prefixes are added.
      widths[i] = font.MeasureString(lines[i].Substring(0, charIndices[i])).Width;
      min = Math.Min(min, widths[i]);
      max = Math.Max(max, widths[i]);
    }

    const char hair = '\u200A';
    const char thin = '\u2009';
    var wHair = font.MeasureString(hair.ToString()).Width;
    var wThin = font.MeasureString(thin.ToString()).Width;

    // When all widths already agree to within one hair space, no padding could improve alignment,
    // so the original array is returned unchanged.
    if (max - min < wHair)
      return lines;

    // Works on a copy so the caller's array is only modified through the returned result.
    lines = lines.Duplicate();

    for (var i = 0; i < lines.Length; i++)
    {
      var w = widths[i];

      if (w < 0) // Value is negative if empty line.
        continue;

      var buffer = max - w;
      var prefix = string.Empty;

      // Fills the gap greedily with wider thin spaces first, then hair spaces for the remainder;
      // any leftover smaller than a hair space is dropped.
      while (buffer > wThin)
      {
        buffer -= wThin;
        prefix += thin.ToString();
      }

      while (buffer > wHair)
      {
        buffer -= wHair;
        prefix += hair.ToString();
      }

      lines[i] = prefix + lines[i];
    }

    return lines;
  }

  /// <summary>
  ///   Takes a set of lines and pads them to the width of the widest line
  ///   by inserting whitespace minimally.
  /// </summary>
  public static string[] PadToWidest(this string[] lines, Font font)
  {
    var widths = new float[lines.Length];
    var min = float.PositiveInfinity;
    var max = 0.0f;

    for (var i = 0; i < lines.Length; i++)
    {
      if (string.IsNullOrWhiteSpace(lines[i]))
      {
        widths[i] = -1;
        continue;
      }

      widths[i] = font.MeasureString(lines[i]).Width;
      min = Math.Min(min, widths[i]);
      max = Math.Max(max, widths[i]);
    }

    const char hair = '\u200A';
    const char thin = '\u2009';
    var wHair = font.MeasureString(hair.ToString()).Width;
    var wThin = font.MeasureString(thin.ToString()).Width;

    if (max - min < wHair)
      return lines;

    lines = lines.Duplicate();

    for (var i = 0; i < lines.Length; i++)
    {
      var w = widths[i];

      if (w < 0) // Value is negative if empty line.
        continue;

      var buffer = max - w;
      var suffix = string.Empty;

      while (buffer > wThin)
      {
        buffer -= wThin;
        suffix += thin.ToString();
      }

      while (buffer > wHair)
      {
        buffer -= wHair;
        suffix += hair.ToString();
      }

      // Unlike OffsetAndAlign, a leftover over half a hair space is rounded up with one extra hair
      // space.
      if (buffer > wHair / 2)
        suffix += hair.ToString();

      lines[i] = lines[i] + suffix;
    }

    return lines;
  }
  #endregion

  #region Count

  /// <summary>
  /// Computes the number of appearances of a character in a string.
  /// </summary>
  public static int Count(this string text, char character)
  {
    if (string.IsNullOrEmpty(text))
      return 0;

    var count = 0;
    foreach (var c in text)
    {
      if (c == character)
        ++count;
    }
    return count;
  }

  /// <summary>
  /// Computes the number of appearances of a specific (non-whitespace) segment of text within a string.
  /// </summary>
  /// <param name="text">Haystack.</param>
  /// <param name="segment">Needle.</param>
  public static int Count(this string text, string segment)
  {
    if (string.IsNullOrEmpty(text))
      return 0;
    if (string.IsNullOrEmpty(segment))
      return 0;

    var whole = text.Length;
    var length = segment.Length;

    if (length > whole)
      return 0;

    var removed = text.Replace(segment, string.Empty).Length;
    // Every removed occurrence shortens the text by exactly the segment length, so the length
    // difference divided by it gives the count of non-overlapping matches. For example, "abab"
    // with "ab" gives (4 - 0) / 2 = 2.
    return (whole - removed) / length;
  }

  /// <summary>
  /// Computes the number of appearances of a specific (non-whitespace) segment of text within a string.
  /// </summary>
  /// <param name="text">Haystack.</param>
  /// <param name="segment">Needle.</param>
  /// <param name="compare">Comparing strategy.</param>
  public static int Count(this string text, string segment, CompareInfo compare)
  {
    if (string.IsNullOrEmpty(text))
      return 0;
    if (string.IsNullOrEmpty(segment))
      return 0;

    var index = 0;
    var count = 0;

    while ((index = compare.IndexOf(text, segment, index)) >= 0)
    {
      ++count;
      // Advances by one rather than by the segment length, so overlapping matches are counted:
      // "aaa" with "aa" gives 2.
      ++index;
    }

    return count;
  }

  #endregion

  #region Trim

  public static string Trim(this string text, int length, TrimmingMethod method)
  {
    // A zero target length always yields an empty string, even for a trimming method that would
    // otherwise add an ellipsis.
    if (text == null || length == 0)
      return string.Empty;

    if (length < 0)
      throw new ArgumentException("length may not be a negative integer");

    #region Length sanitation

    // Preconditions:
    // 1) length >= 0
    // 2) text is at least length 1.

    var original = text.Length;

    if (original <= length)
      return text; // Nothing to trim.

    // At this point, we know the string is too large to display.
    switch (method)
    {
      case TrimmingMethod.EllipsisStart:
      case TrimmingMethod.EllipsisEnd:
        // A single character that does not fit in length 1 or more cannot happen here, since
        // original <= length returned earlier; this guards lengths where the ellipsis alone must
        // stand in.
        if (original == 1) // Well, that sucks.
          return Ellipsis;
        break;

      case TrimmingMethod.EllipsisMiddle:
        if (original == 1)
          return Ellipsis;
        if (original == 2)
          return text.Trim(length, TrimmingMethod.EllipsisEnd);
        break;

      case TrimmingMethod.QuoteEllipsisStart:
        // Quote ellipses need three characters, so shorter target lengths fall back to the
        // single-character ellipsis methods.
        if (length == 3)
          return QuoteEllipses;
        if (length < 3)
          return text.Trim(length, TrimmingMethod.EllipsisStart);
        break;

      case TrimmingMethod.QuoteEllipsisEnd:
        if (length == 3)
          return QuoteEllipses;
        if (length < 3)
          return text.Trim(length, TrimmingMethod.EllipsisEnd);
        break;

      default:
        // generate exception later.
        break;
    }

    #endregion

    switch (method)
    {
      case TrimmingMethod.TrimStart:
      {
        var index = original - length;
        return text.Substring(index);
      }

      case TrimmingMethod.TrimMiddle:
      {
        // Keeps the first start1 characters and the rest of length from the end. For example,
        // original 10 and length 4 gives start1 = 2, start2 = 8, keeping "ab" and "ij".
        var start1 = length / 2;
        var start2 = original - (length - start1);
        return text.Substring(0, start1) + text.Substring(start2);
      }

      case TrimmingMethod.TrimEnd:
      {
        return text.Substring(0, length);
      }

      case TrimmingMethod.EllipsisStart:
      {
        // One character of the budget goes to the ellipsis, so length - 1 characters are kept from
        // the end.
        return Ellipsis + text.Substring(original - (length - 1));
      }

      case TrimmingMethod.EllipsisMiddle:
      {
        // Reserves one character for the ellipsis between the kept head and tail; original 10 and
        // length 5 gives start1 = 2 and start2 = 8.
        var start1 = (length - 1) / 2;
        var start2 = original - (length - 1 - start1);
        return text.Substring(0, start1) + Ellipsis + text.Substring(start2);
      }

      case TrimmingMethod.EllipsisEnd:
      {
        return text.Substring(0, length - 1) + Ellipsis;
      }

      case TrimmingMethod.QuoteEllipsisStart:
      {
        return QuoteEllipses + text.Substring(original - (length - 3));
      }

      case TrimmingMethod.QuoteEllipsisEnd:
      {
        return text.Substring(0, length - 3) + QuoteEllipses;
      }

      default:
      {
        throw new ArgumentException("Unrecognized trimming method");
      }
    }
  }

  /// <summary>
  ///   Removes characters from the end of a string until the string ends with
  ///   a character, not in the values array. The string will not be trimmed to
  ///   a size smaller than the maximum size specified.
  /// </summary>
  public static string TrimEnd(this string text, int maximum, params char[] characters)
  {
    if (maximum <= 0)
      return text;

    var t = text.TrimEnd(characters);
    // If the plain trim removed no more than maximum characters its result is used; otherwise
    // exactly maximum characters are cut off regardless of what they are.
    if (t.Length >= text.Length - maximum)
      return t;

    return text.Substring(0, text.Length - maximum);
  }

  /// <summary>
  ///   Removes characters from the start of a string until the string starts with
  ///   a character, not in the values array. The string will not be trimmed to
  ///   a size smaller than the maximum size specified.
  /// </summary>
  public static string TrimStart(this string text, int maximum, params char[] characters)
  {
    if (maximum <= 0)
      return text;

    var t = text.TrimStart(characters);
    if (t.Length >= text.Length - maximum)
      return t;

    return text.Substring(maximum);
  }
  #endregion

  #region Find

  /// <summary>
  ///   Finds all occurances of the provided character inside the string, and
  ///   returns an ordered array of character indices.
  /// </summary>
  /// <param name="text"> String to search. </param>
  /// <param name="character"> Character to look for. </param>
  /// <param name="mask"> Quoting mask. </param>
  public static int[] Find(this string text, char character, Mask mask)
  {
    if (string.IsNullOrEmpty(text))
      return new int[0];

    // lastChar is inclusive, hence Length - 1.
    return text.Find(character, mask, 0, text.Length - 1);
  }

  /// <summary>
  ///   Finds all occurances of the provided character inside the string, and
  ///   returns an ordered array of character indices.
  /// </summary>
  /// <param name="text"> String to search. </param>
  /// <param name="character"> Character to look for. </param>
  /// <param name="mask"> Quoting mask. </param>
  /// <param name="firstChar"> Begin searching at this character index. </param>
  /// <param name="lastChar"> Stop searching at this character index (inclusive!). </param>
  public static int[] Find(this string text, char character, Mask mask, int firstChar, int lastChar)
  {
    if (mask.Length != text.Length)
      throw new ArgumentException("Mask must have the same length as the string.");
    if (mask.UnmaskedCount == 0)
      return new int[0];

    if (firstChar > lastChar)
      return new int[0];

    var indices = new List<int>();

    for (var i = firstChar; i <= lastChar; i++)
    {
      if (!mask.IsUnmasked(i))
        continue;
      if (text[i] != character)
        continue;
      indices.Add(i);
    }

    return indices.ToArray();
  }

  /// <summary>
  ///   Finds the next occurance of the provided character inside the string. The search
  ///   begins at the specified start character, and stops as soon as the character
  ///   is found.
  /// </summary>
  /// <param name="text"> String to search. </param>
  /// <param name="character"> Character to look for. </param>
  /// <param name="mask"> Quoting mask. </param>
  /// <param name="startChar"> Character to begin search with. </param>
  /// <returns>
  ///   Character index, or -1 if the character was not found in the string.
  /// </returns>
  public static int FindNext(this string text, char character, Mask mask, int startChar)
  {
    if (mask.Length != text.Length)
      throw new ArgumentException("Mask must have the same length as the string.");
    if (mask.UnmaskedCount == 0)
      return -1;

    for (var i = startChar; i < mask.Length; i++)
    {
      if (mask.IsUnmasked(i) && text[i] == character)
        return i;
    }

    return -1;
  }

  public static int FindMatchingBrace(this string text, int start, char open = '(', char close = ')')
  {
    var levels = 0;
    for (var i = start; i < text.Length; i++) // Find the matching segment
    {
      if (text[i] == open)
      {
        levels++;
      }
      else if (text[i] == close)
      {
        if (levels == 0)
          return i;
        levels--;
      }
    }

    // Returns the close index when found at depth zero; otherwise a negative value, so callers
    // test for a negative result. A string that opens nothing and never closes returns -1.
    return levels > 0 ? -levels : -1;
  }

  public static string RemoveSurroundingBraces(this string text, char open = '(', char close = ')', string replacement = null)
  {
    if (text.Length < 2)
      return text;

    var scope = 0;
    // Only leading whitespace may precede the opening brace; any other character means the text is
    // not wrapped.
    for (; scope < text.Length - 1; scope++) // Start after the first open brace we find
    {
      if (text[scope] == open)
        break;
      if (!char.IsWhiteSpace(text[scope]))
        return text;
    }
    // Searching starts after the opening brace, so depth zero corresponds to its matching close.
    var end = text.FindMatchingBrace(scope + 1, open, close);
    if (end < 0)
      return text;

    for (var i = end + 1; i < text.Length; i++) // Look for characters between end brace and end of string
    {
      if (char.IsWhiteSpace(text[i]))
        continue;
      return text; // We've found a character after the closing brace, so we're done.
    }

    var prefix = text.Substring(0, scope);
    var suffix = text.Substring(end + 1);
    var content = text.Substring(scope + 1, end - scope - 1);

    string str;
    if (string.IsNullOrEmpty(replacement))
      str = prefix + content + suffix;
    else
      str = prefix + replacement + content + replacement + suffix;

    // Recurses to strip nested wrappers such as "((a))"; stops once a pass changes nothing.
    return string.Equals(str, text)
      ? text
      : str.RemoveSurroundingBraces(open, close, replacement);
  }

  public static int[] FindAll(this string text, params char[] characters)
  {
    if (string.IsNullOrEmpty(text))
      return new int[0];

    if (characters == null || characters.Length == 0)
      return new int[0];

    // Sized for the worst case of every character matching, then shrunk to the number found.
    var indices = new int[text.Length]; // Allocate the full string size, we'll resize it later.
    var idx = 0;

    for (var i = 0; i < text.Length; i++)
    {
      for (var c = 0; c < characters.Length; c++)
      {
        if (text[i] == characters[c])
        {
          indices[idx++] = i;
          break;
        }
      }
    }

    Array.Resize(ref indices, idx);
    return indices;
  }

  public static int[] FindAll(this string text, Mask filter, params char[] characters)
  {
    if (string.IsNullOrEmpty(text))
      return new int[0];

    if (characters == null || characters.Length == 0)
      return new int[0];

    var indices = new int[text.Length]; // Allocate the full string size, we'll resize it later.
    var idx = 0;

    for (var t = 0; t < text.Length; t++)
    {
      if (!filter.IsUnmasked(t))
        continue;

      for (var c = 0; c < characters.Length; c++)
      {
        if (text[t] == characters[c])
        {
          indices[idx++] = t;
          break;
        }
      }
    }

    Array.Resize(ref indices, idx);
    return indices;
  }

  public static bool ContainsIsolated(this string text, string pattern, StringComparison comparisonType)
  {
    return text.ContainsIsolated(pattern, 0, comparisonType);
  }

  public static bool ContainsIsolated(this string text, string pattern, int startIndex, StringComparison comparisonType)
  {
    return text.FindIsolated(pattern, startIndex, comparisonType) >= 0;
  }

  public static int FindIsolated(this string text, string pattern, StringComparison comparisonType)
  {
    return text.FindIsolated(pattern, 0, comparisonType);
  }

  /// <summary>
  ///   Finds occurrences of a pattern inside a string as individual words.
  /// </summary>
  /// <param name="text"> Haystack. </param>
  /// <param name="pattern"> Needle. </param>
  /// <param name="startIndex"> The index to begin searching at. </param>
  /// <param name="comparisonType"> Valid comparison type. </param>
  /// <returns> -1 or the index of the match. </returns>
  public static int FindIsolated(this string text, string pattern, int startIndex, StringComparison comparisonType)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    if (string.IsNullOrEmpty(pattern))
      throw new ArgumentException(nameof(pattern));

    while (true)
    {
      var result = text.IndexOf(pattern, startIndex, comparisonType);
      if (result < 0)
        return -1;

      // A match preceded by a letter, digit or underscore is part of a larger word; searching
      // resumes one position later.
      if (result > 0) // Make sure character in front of result is not a letter
      {
        var before = text[result - 1];
        if (before == '_' || char.IsLetterOrDigit(before))
        {
          startIndex++;
          continue;
        }
      }

      // A match that ends at the end of the text has nothing after it and counts as isolated.
      if (result >= text.Length - pattern.Length) // There's no room for more text after the match
        return result;

      var after = text[result + pattern.Length];
      if (after != '_' && !char.IsLetterOrDigit(after))
        return result; // Well, after the match must exist a non-letter character.
      startIndex++;
    }
  }

  public static bool Contains(this string text, string search, StringComparison comparison)
  {
    if (text == null || search == null)
      return false;
    return text.IndexOf(search, comparison) >= 0;
  }

  public static string RemoveAll(this string text, string search, StringComparison comparison)
  {
    if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(search))
      return text;

    // Both strings are brought to composed form so precomposed and decomposed spellings of the
    // same text match.
    text = text.Normalize(NormalizationForm.FormC);
    search = search.Normalize(NormalizationForm.FormC);

    int n;
    // Removal restarts from the beginning, so occurrences formed by joining text around a removed
    // match are also removed.
    while ((n = text.IndexOf(search, comparison)) >= 0)
      text = text.Remove(n, search.Length);

    return text;
  }

  public static string RemoveAll(this string text, string[] search, StringComparison comparison)
  {
    if (string.IsNullOrEmpty(text) || search.IsNullOrEmpty())
      return text;

    text = text.Normalize(NormalizationForm.FormC);

    for (var i = 0; i < search.Length; ++i)
    {
      var s = search[i];
      if (string.IsNullOrEmpty(s))
        continue;

      s = s.Normalize(NormalizationForm.FormC);

      int n;
      while ((n = text.IndexOf(s, comparison)) >= 0)
        text = text.Remove(n, s.Length);
    }

    return text;
  }

  /// <summary>
  /// Removes all instances of a certain set of characters from the text.
  /// </summary>
  /// <param name="text">String to parse</param>
  /// <param name="characters">Array of chars to remove.</param>
  public static string RemoveAll(this string text, params char[] characters)
  {
    if (string.IsNullOrEmpty(text) || characters.IsNullOrEmpty())
      return text;

    text = text.Normalize(NormalizationForm.FormC);

    var builder = new StringBuilder(text.Length);

    foreach (var t in text)
    {
      var remove = false;
      foreach (var c in characters)
      {
        if (t != c)
          continue;
        remove = true;
        break;
      }

      if (!remove)
        builder.Append(t);
    }

    return builder.ToString();
  }

  #endregion

  #region Replace

  /// <summary>
  ///   Replaces all instances of 'search' string in 'text', only when
  ///   those characters are unmasked by the provided 'mask'.
  /// </summary>
  /// <param name="text"> Haystack. </param>
  /// <param name="search"> Needle. </param>
  /// <param name="replace"> Replacement. </param>
  /// <param name="mask"> Text filter buffer. </param>
  /// <param name="comparison"> Comparison strategy. </param>
  public static string Replace(this string text, string search, string replace, Mask mask, StringComparison comparison)
  {
    return text.Replace(search, replace, mask, comparison, 0);
  }

  /// <summary>
  /// Replaces all instances of 'search' string in 'text', only when
  /// those characters are unmasked by the provided 'mask'.
  /// </summary>
  /// <param name="text"> Haystack. </param>
  /// <param name="search"> Needle. </param>
  /// <param name="replace"> Replacement. </param>
  /// <param name="mask"> Text filter buffer. </param>
  /// <param name="comparison"> Comparison strategy. </param>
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

    var builder = new StringBuilder();

    if (startIndex > 0)
      builder.Append(text.Substring(0, startIndex));

    var caret = startIndex;

    while (true)
    {
      var index = text.IndexOf(search, caret, comparison);

      if (index < 0)
      {
        builder.Append(text.Substring(caret));
        break;
      }

      if (index > caret)
        builder.Append(text.Substring(caret, index - caret));

      // A match overlapping any masked character is not replaced; only its first character is
      // copied so overlapping later matches are still considered.
      if (mask.IsFullyUnmasked(index, search.Length))
      {
        builder.Append(replace);
        caret = index + search.Length;
      }
      else
      {
        builder.Append(text[index]);
        caret = index + 1;
      }
    }

    return builder.ToString();
  }

  /// <summary>
  ///   Quickly replace all instances of the specified characters with a single alternate char.
  /// </summary>
  public static string Replace(this string text, IEnumerable<char> search, char replace)
  {
    return text.Replace(new HashSet<char>(search), replace);
  }

  public static string Replace(this string text, HashSet<char> search, char replace)
  {
    if (string.IsNullOrEmpty(text))
      return text;

    var buffer = text.ToCharArray();
    for (var i = 0; i < buffer.Length; i++)
    {
      if (search.Contains(buffer[i]))
        buffer[i] = replace;
    }

    return new string(buffer);
  }

  /// <summary>
  ///   Replaces all instances of ordered pairs of strings in 'text'; each string instance of 'search' is replaced with
  ///   the corresponding value from 'replace'.
  /// </summary>
  /// <param name="text"> Haystack. </param>
  /// <param name="search"> Set of needles. </param>
  /// <param name="replace"> Set of replacements. </param>
  /// <param name="culture"> Culture info. </param>
  /// <param name="replacements"> Number of replacements performed. </param>
  public static string Replace(this string text, string[] search, string[] replace, CultureInfo culture, out int replacements)
  {
    replacements = 0;

    for (var i = 0; i < search.Length; i++)
    {
      var s = search[i];
      if (string.IsNullOrEmpty(s))
        continue;

      // When replace is shorter than search, the last replacement is reused for the remaining
      // needles.
      var r = replace[Math.Min(i, replace.Length - 1)] ?? string.Empty;

      var compare = culture.CompareInfo;

      var index = 0;
      while ((index = compare.IndexOf(text, s, index)) >= 0)
      {
        var before = text.Substring(0, index);
        var after = text.Substring(index + s.Length);
        text = before + r + after;
        // Skipping past the inserted replacement prevents it from being matched again when it
        // contains the needle.
        index += r.Length;

        replacements++;
      }
    }

    return text;
  }

  public static string ReplaceRepeatedly(this string text, string search, string replace)
  {
    if (string.IsNullOrEmpty(text))
      return text;

    // Repeats until a pass changes nothing, so "aaaa" with "aa"→"a" ends as "a". A replacement
    // that contains the search string never finishes.
    while (true)
    {
      var newText = text.Replace(search, replace);

      if (string.Equals(newText, text, StringComparison.Ordinal))
        return newText;

      text = newText;
    }
  }

  #endregion

  #region Strip

  public static string Strip(this string text, params char[] characters)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    if (text.Length == 0)
      return text;

    if (characters == null || characters.Length == 0)
      return text;

    var lookup = new HashSet<char>(characters);

    var buffer = new char[text.Length];
    var end = 0;

    for (var i = 0; i < text.Length; i++)
    {
      if (!lookup.Contains(text[i]))
        buffer[end++] = text[i];
    }

    if (end == text.Length)
      return text; // None of the requested characters were contained in the string.

    Array.Resize(ref buffer, end);
    return new string(buffer);
  }

  public static string Strip(this string text, params string[] sequences)
  {
    return text.Strip(StringComparison.Ordinal, sequences);
  }

  public static string Strip(this string text, StringComparison comparison, params string[] sequences)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    if (text.Length == 0)
      return string.Empty;

    if (sequences == null || sequences.Length == 0)
      return text;

    var lookup = new HashSet<char>(text);

    var usable = new string[sequences.Length];
    var end = 0;
    foreach (var s in sequences)
    {
      // With ordinal comparison, a sequence using any character absent from the text cannot occur,
      // so it is skipped before searching.
      if (!string.IsNullOrEmpty(s) && (comparison != StringComparison.Ordinal || lookup.IsSupersetOf(s)))
        usable[end++] = s;
    }

    if (end == 0) // None of the requested characters were contained in the string.
      return text;

    Array.Resize(ref usable, end);

    int n;
    do
    {
      n = text.Length;
      if (n == 0)
        return string.Empty;

      foreach (var seq in usable)
      {
        end = 0;
        do
        {
          // The search restarts at the removal point, so text joined across a removal is matched
          // too.
          end = text.IndexOf(seq, end, comparison);

          if (end < 0)
            break;

          text = text.Remove(end, seq.Length);
        } while (text.Length != 0);

        if (text.Length == 0) // All of the text is ignore-sequences
          return string.Empty;
      }
    } while (text.Length != n);

    return text;
  }

  public static bool EqualsAny(this string text, StringComparison comparison, params string[] matches)
  {
    // A null text matches only a null entry; null entries never match non-null text.
    if (text == null)
    {
      foreach (var m in matches)
      {
        if (m == null)
          return true;
      }

      return false;
    }

    foreach (var m in matches)
    {
      if (m != null && string.Equals(text, m, comparison))
        return true;
    }

    return false;
  }

  /// <summary>
  /// Strips a string of all but a set of whitelisted characters.
  /// </summary>
  public static string StripAllExcept(this string text, params char[] characters)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    if (text.Length == 0)
      return text;

    if (characters == null || characters.Length == 0)
      return text;

    var lookup = new HashSet<char>(characters);

    var buffer = new char[text.Length];
    var end = 0;

    for (var i = 0; i < text.Length; i++)
    {
      if (lookup.Contains(text[i]))
        buffer[end++] = text[i];
    }

    if (end == text.Length)
      return text; // All characters were allowed.

    Array.Resize(ref buffer, end);
    return new string(buffer);
  }

  /// <summary>
  /// Strips a string of all but a set of whitelisted characters.
  /// </summary>
  public static string StripAllExcept(this string text, string allowedSet)
  {
    return text.StripAllExcept(allowedSet.ToCharArray());
  }

  #endregion

  #region Wildcard

  /// <summary>
  /// Convert a wildcard pattern to regular expression pattern.
  /// ? = single character; * = zero or more characters.
  /// </summary>
  public static string ToRegexPattern(this string pattern)
  {
    if (pattern == null)
      throw new ArgumentNullException(nameof(pattern));
    // Escaping first makes every other regex metacharacter literal; only the escaped * and ? are
    // turned back into wildcards.
    return "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
  }

  public static bool WildcardMatch(this string text, string pattern)
  {
    return text.WildcardMatch(pattern, StringComparison.Ordinal);
  }

  public static bool WildcardMatch(this string text, string pattern, StringComparison comparison)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));
    if (pattern == null)
      throw new ArgumentNullException(nameof(pattern));

    // Specific optimization
    if (pattern.Length == 1 && pattern[0] == '*')
      return true;

    pattern = pattern.ToRegexPattern();
    var opts = comparison switch
    {
      StringComparison.Ordinal or StringComparison.InvariantCulture => RegexOptions.CultureInvariant,
      StringComparison.OrdinalIgnoreCase or StringComparison.InvariantCultureIgnoreCase => RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
      StringComparison.CurrentCulture => RegexOptions.None,
      StringComparison.CurrentCultureIgnoreCase => RegexOptions.IgnoreCase,
      _ => RegexOptions.None,
    };
    return Regex.IsMatch(text, pattern, opts);
  }

  #endregion

  #region Split

  public static string[] SplitAtIndex(this string text, IEnumerable<int> splitIndices, SplitOptions options)
  {
    if (text == null)
      throw new ArgumentNullException(nameof(text));

    if (text.Length == 0)
      return new[] { text };

    if (splitIndices == null)
      return new[] { text };

    var n = text.Length;
    var pSplit = new List<int>();

    foreach (var i in splitIndices)
    {
      // Indices outside 0..n are ignored; 0 and n are kept but produce empty boundary segments.
      if (i < 0 || i > n)
        continue;
      pSplit.Add(i);
    }

    if (pSplit.Count == 0)
      return new[] { text };

    pSplit.Sort();
    // Duplicates are removed so no empty segment appears between identical split points.
    for (var i = pSplit.Count - 1; i > 0; i--)
    {
      if (pSplit[i] == pSplit[i - 1])
        pSplit.RemoveAt(i);
    }

    var rSegments = new string[pSplit.Count + 1];
    for (var i = 0; i <= pSplit.Count; i++)
    {
      // From is the index after the previous split
      var from = i == 0 ? 0 : pSplit[i - 1];
      // To is the index at hte next split
      var to = i == pSplit.Count ? n : pSplit[i];

      // Interior split points only: the split character is dropped from the start of the following
      // segment for SegmentsBetweenIndices and SegmentWithLastIndex.
      var segment = i > 0 && pSplit[i - 1] > 0 && pSplit[i - 1] < n; // Result is before this segment
      var encapsulated = i < pSplit.Count && pSplit[i] > 0 && pSplit[i] < n; // Result is after this segment

      // Shift the boundaries based on split options
      if (segment)
      {
        if (options == SplitOptions.SegmentsBetweenIndices || options == SplitOptions.SegmentWithLastIndex)
          from++;
      }

      if (encapsulated)
      {
        // Interior split points only: the split character is appended to the end of the preceding
        // segment for SegmentsWithFirstIndex and SegmentWithLastIndex.
        if (options == SplitOptions.SegmentsWithFirstIndex || options == SplitOptions.SegmentWithLastIndex)
          to++;
      }

      if (from >= to)
        rSegments[i] = string.Empty;
      else
        rSegments[i] = text.Substring(from, to - from);
    }

    return rSegments;
  }

  /// <summary>
  /// Do not use this method, it's superseded (by breakdown.cs).
  /// </summary>
  public static string[] SplitAtChar(this string text, char symbol, int minRepeat)
  {
    if (string.IsNullOrEmpty(text))
      return new[] { text };

    var pRechte = new List<StringBuilder>();
    var pCurrent = new StringBuilder();
    pRechte.Add(pCurrent);
    for (var i = 0; i < text.Length; ++i)
    {
      var c = text[i];
      if (c != symbol)
      {
        pCurrent.Append(c);
        continue;
      }

      // Consume all pSpacers; it might be a long dash.
      var j = i + 1;
      for (; j < text.Length; ++j)
      {
        if (text[j] != symbol)
          break;
      }

      // A run shorter than minRepeat is ordinary text and copied back unchanged.
      if (j - i < minRepeat)
      {
        // This must not be a symbol, add the characters back date.
        pCurrent.Append(text.Substring(i, j - i));
      }
      else
      {
        // A separator at the very end produces no trailing empty part.
        if (j == text.Length)
          break;

        // This is our spacer!
        pCurrent = new StringBuilder();
        pRechte.Add(pCurrent);
      }

      // Skips past the whole run; the loop increment then moves to j.
      i = j - 1;
    }

    var rRechte = new string[pRechte.Count];
    for (var i = 0; i < pRechte.Count; ++i)
      rRechte[i] = pRechte[i].ToString();

    return rRechte;
  }

  #endregion

  #region Smart segmenting

  public static string[] Break(this string text, Font font, int fragments, char[] leadingBreaks = null, char[] trailingBreaks = null)
  {
    if (fragments < 0)
      throw new ArgumentOutOfRangeException("The number of fragments must be strictly positive.");
    if (fragments == 1)
      return new[] { text };
    if (string.IsNullOrWhiteSpace(text)) // I didn't come up with this rule
      return new[] { text };

    // The algorithm is really simple. We break the string into as many segments
    // as there are potential spots to break the text.
    // Then we take the narrowest pair of subsequent strings and join them together;
    // eventually we'll end up with the desired number of fragments.

    var pBreaksAtIndex = new List<int>();
    // With no break characters given at all, spaces are used as leading breaks.
    if (leadingBreaks.IsNullOrEmpty() && trailingBreaks.IsNullOrEmpty()) // Set defaults
    {
      leadingBreaks = new[] { ' ' };
    }

    if (!leadingBreaks.IsNullOrEmpty())
    {
      for (var i = 1; i < text.Length - 1; ++i) // Never break outside the string
      {
        if (leadingBreaks.Contains(text[i]))
          pBreaksAtIndex.Add(i);
      }
    }

    if (!trailingBreaks.IsNullOrEmpty())
    {
      for (var i = 1; i < text.Length - 1; ++i) // Never break outside the string
      {
        // Trailing breaks split one character earlier so the break character stays with the
        // preceding part.
        if (trailingBreaks.Contains(text[i]))
          pBreaksAtIndex.Add(i - 1);
      }
    }

    var rParts = text.SplitAtIndex(pBreaksAtIndex, SplitOptions.SegmentWithLastIndex);

    // Repeatedly merges the adjacent pair whose joined, trimmed text is narrowest until only the
    // requested number of parts remains.
    while (rParts.Length > fragments)
    {
      var index = -1;
      var width = float.PositiveInfinity;

      for (var i = 0; i < rParts.Length - 1; i++)
      {
        var p = (rParts[i] + rParts[i + 1]).Trim();
        var w = font.MeasureString(p).Width;
        if (w >= width)
          continue;

        width = w;
        index = i;
      }

      rParts[index] += rParts[index + 1];
      rParts = rParts.RemoveAt(index + 1);
    }

    for (var i = 0; i < rParts.Length; i++)
    {
      rParts[i] = rParts[i].Trim();
    }

    return rParts;
  }

  #endregion

  #region Substring

  public static string Substring(this string text, int index0, int index1, bool inclusive)
  {
    if (!inclusive)
    {
      // Exclusive bounds are turned into inclusive ones; both are then clamped to the string.
      ++index0;
      --index1;
    }

    index0 = Math.Max(index0, 0);
    index1 = Math.Min(index1, text.Length - 1);

    if (index0 > index1)
      return string.Empty;

    return text.Substring(index0, 1 + index1 - index0);
  }

  /// <summary>
  /// Returns a substring starting where the marker is, and ending at the end of the string.
  /// </summary>
  /// <param name="text">String</param>
  /// <param name="marker">Marker String</param>
  public static string Substring(this string text, string marker)
  {
    return text.Substring(marker, 0, text.Length);
  }

  /// <summary>
  /// Returns a substring starting where the marker is, and a total length.
  /// </summary>
  /// <param name="text">String</param>
  /// <param name="marker">Marker</param>
  /// <param name="length">Minimum length to return</param>
  public static string Substring(this string text, string marker, int length)
  {
    return text.Substring(marker, 0, length);
  }

  /// <summary>
  /// Returns a substring starting where the marker is, and a total length.
  /// </summary>
  /// <param name="text">String</param>
  /// <param name="marker">Marker</param>
  /// <param name="length">Minimum length to return</param>
  public static string Substring(this string text, string marker, int startIndex, int length)
  {
    var mindex = text.IndexOf(marker, startIndex);
    // A missing marker gives -1, which is below any valid startIndex.
    if (mindex < startIndex)
      return string.Empty;

    // The returned text starts after the marker, not at it, and is cut short if the text ends
    // first.
    mindex += marker.Length;
    length = Math.Min(length, text.Length - mindex);
    return text.Substring(mindex, length);
  }

  #endregion

  #region Grapheme operations

  /// <summary>
  /// Breaks a string into an array of single-grapheme strings
  /// (just uses a text enumerator)
  /// </summary>
  public static string[] ToStringArray(this string text)
  {
    if (string.IsNullOrEmpty(text))
      return Array.Empty<string>();

    var e = StringInfo.GetTextElementEnumerator(text);
    // Sized by code units, which is an upper bound on the grapheme count, then shrunk.
    var buffer = new string[text.Length];

    var index = 0;
    while (e.MoveNext())
      buffer[index++] = e.GetTextElement();

    Array.Resize(ref buffer, index);

    return buffer;
  }

  /// <summary>
  /// Counts the number of graphemes in a string.
  /// </summary>
  public static int GraphemeCount(this string text)
  {
    if (string.IsNullOrEmpty(text))
      return 0;

    return StringInfo.ParseCombiningCharacters(text).Length;
  }

  /// <summary>
  /// Finds the starting point in the string of the N-th grapheme.
  /// </summary>
  public static int GraphemeToCodeUnit(this string text, int graphemeIndex)
  {
    if (string.IsNullOrEmpty(text) || graphemeIndex <= 0)
      return 0;

    var index = StringInfo.ParseCombiningCharacters(text);
    // Indices past the last grapheme map to the text end, so substring callers never run past it.
    if (graphemeIndex >= index.Length)
      return text.Length;

    return index[graphemeIndex];
  }

  public static string SubstringByGraphemes(this string text, int startGrapheme)
  {
    if (string.IsNullOrEmpty(text))
      return string.Empty;

    var start1 = text.GraphemeToCodeUnit(startGrapheme);
    return text.Substring(start1);
  }

  public static string SubstringByGraphemes(this string text, int startGrapheme, int countGraphemes)
  {
    if (string.IsNullOrEmpty(text))
      return string.Empty;

    var start1 = text.GraphemeToCodeUnit(startGrapheme);
    var start2 = text.GraphemeToCodeUnit(startGrapheme + countGraphemes);
    return text.Substring(start1, start2 - start1);
  }
  #endregion

  /// <summary>
  ///   Strips a string of all white space.
  /// </summary>
  public static string RemoveWhiteSpace(this string text)
  {
    return RemoveWhiteSpace(text, 0);
  }

  /// <summary>
  ///   Strips a string of all white space.
  ///   Optionally preserves runs of white space.
  /// </summary>
  public static string RemoveWhiteSpace(this string text, int allowedRunLength)
  {
    if (string.IsNullOrEmpty(text))
      return string.Empty;

    var buffer = new char[text.Length];
    var end = 0;

    for (var i = 0; i < text.Length; i++)
    {
      var c = text[i];

      if (char.IsWhiteSpace(c))
      {
        // With allowedRunLength 0 every whitespace character is dropped and with 1 every one is
        // kept; otherwise a character is kept only when another character follows within the
        // next allowedRunLength - 1.
        var keep = allowedRunLength == 1;
        var n = Math.Min(i + allowedRunLength, text.Length);
        for (var j = i + 1; j < n; ++j) {
          if (c != text[j])
          {
            keep = true;
            break;
          }
        }

        if (keep)
          buffer[end++] = c;
      }
      else
      {
        buffer[end++] = c;
      }
    }

    if (end < buffer.Length)
      Array.Resize(ref buffer, end);

    return new string(buffer);
  }

  /// <summary>
  ///   Collapses all white space in a string to a single character.
  /// </summary>
  /// <param name="text"> String to collapse. </param>
  /// <param name="symbol"> Character to represent white space (use '\0' to omit white space entirely). </param>
  public static string CollapseWhiteSpace(this string text, char symbol = '\0')
  {
    if (string.IsNullOrEmpty(text))
      return string.Empty;

    var builder = new StringBuilder();
    var isInsideWhiteSpace = false;

    for (var i = 0; i < text.Length; ++i)
    {
      var character = text[i];

      if (char.IsWhiteSpace(character))
      {
        if (!isInsideWhiteSpace)
        {
          isInsideWhiteSpace = true;
          if (symbol != '\0')
            builder.Append(symbol);
        }

        continue;
      }

      isInsideWhiteSpace = false;
      builder.Append(character);
    }

    return builder.ToString();
  }

  #region Whitespace tools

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
      // The platform newline is replaced first so a CRLF pair becomes one pilcrow instead of two.
      text = text.Replace(Environment.NewLine, "¶");
      text = text.Replace("\n", "¶");
      text = text.Replace("\r", "¶");
    }

    return text;
  }

  public static string DecodeWhitespace(this string text, WhitespaceType types)
  {
    if (string.IsNullOrEmpty(text))
      return text;

    if (types.HasFlag(WhitespaceType.Space))
      text = text.Replace("·", " ");
    if (types.HasFlag(WhitespaceType.Tab))
      text = text.Replace("»", "\t");
    // Decoding is not an exact inverse: every pilcrow becomes the platform newline, whatever line
    // ending produced it.
    if (types.HasFlag(WhitespaceType.LineFeed))
      text = text.Replace("¶", Environment.NewLine);

    return text;
  }

  public static string DecodeEscapedCharacters(this string text, bool arrows = true, bool ellipses = true, bool pilcrows = true, bool slashTabs = true, bool slashBreaks = true, bool slashCodepoints = true)
  {
    if (string.IsNullOrWhiteSpace(text))
      return text;

    try
    {
      // The indexer is used for look-ahead past the end of the text without range checks.
      var idx = new CharIndexer(text);
      var builder = new StringBuilder(text.Length);
      for (var i = 0; i < text.Length; i++)
      {
        var chr = text[i];

        switch (chr)
        {
          // ... becomes ellipsis
          case '.' when ellipses && idx[i + 1] == '.' && idx[i + 2] == '.' && idx[i + 3] != '.':
            builder.Append('…');
            i += 2;
            continue;

          // ¶ becomes a newline
          case '¶' when pilcrows:
            builder.Append(Environment.NewLine);
            continue;

          // -> becomes an arrow, <- becomes an arrow, <-> becomes an arrow.
          case '-' when arrows && idx[i + 1] == '>':
            i += 1;
            builder.Append('→');
            continue;
          case '<' when arrows && idx[i + 1] == '-':
            if (idx[i + 2] == '>')
            {
              i += 2;
              builder.Append('↔');
            }
            else
            {
              i += 1;
              builder.Append('←');
            }

            continue;

          // Escape sequences
          case '\\':
            switch (idx[i + 1])
            {
              case 't' when slashTabs:
                builder.Append('\t');
                i += 1;
                continue;

              case 'n' when slashBreaks:
                builder.Append('\n');
                i += 1;
                continue;
              case 'r' when slashBreaks:
                builder.Append('\r');
                i += 1;
                continue;

              case 'u' when slashCodepoints && int.TryParse($"{idx[i + 2]}{idx[i + 3]}{idx[i + 4]}{idx[i + 5]}", NumberStyles.HexNumber, null, out var codepoint):
                builder.Append((char) codepoint);
                i += 5;
                continue;

              default:
                // An unrecognized or disabled escape keeps the backslash; the next character is
                // handled on its own in the next iteration.
                builder.Append(chr);
                continue;
            }
        }

        builder.Append(chr);
      }

      return builder.ToString();
    }
    catch (Exception ex)
    {
      Logger.Add(ex, "StringExtensionMethods.DecodeEscapedCharacters()");
      return text;
    }
  }
  #endregion

  #region Consume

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

  public static string Consume(this string text, out string remainder, params char[] characters)
  {
    if (string.IsNullOrEmpty(text))
    {
      remainder = string.Empty;
      return string.Empty;
    }

    for (var i = 0; i < text.Length; i++)
    {
      var found = false;
      for (var c = 0; c < characters.Length; ++c)
      {
        if (characters[c] != text[i])
          continue;
        found = true;
        break;
      }

      // Returns the leading run made only of the given characters; the rest goes to remainder.
      if (!found)
        return text.Consume(out remainder, i);
    }

    remainder = string.Empty;
    return text;
  }

  public static string ConsumeUntil(this string text, out string remainder, params char[] characters)
  {
    if (string.IsNullOrEmpty(text))
    {
      remainder = string.Empty;
      return string.Empty;
    }

    for (var i = 0; i < text.Length; i++)
    {
      var found = true;
      for (var c = 0; c < characters.Length; ++c)
      {
        if (characters[c] != text[i])
          continue;
        found = false;
        break;
      }

      // Returns everything before the first of the given characters; that character starts the
      // remainder.
      if (!found)
        return text.Consume(out remainder, i);
    }

    remainder = string.Empty;
    return text;
  }

  public static string UnquoteSingle(this string text)
  {
    if (string.IsNullOrWhiteSpace(text))
      return text;
    var l = text.Length - 1;
    // A single quote character alone is not treated as a quoted empty string.
    if (l == 0)
      return text;

    if (text[0] != '\'' || text[l] != '\'')
      return text;
    return text.Substring(1, l - 1);
  }

  public static string UnquoteDouble(this string text)
  {
    if (string.IsNullOrWhiteSpace(text))
      return text;

    var l = text.Length - 1;
    if (l == 0)
      return text;

    if (text[0] != '"' || text[l] != '"')
      return text;

    return text.Substring(1, l - 1);
  }
  #endregion

  #region Region detection

  public static ValueTuple<int, int> FindWhiteRegion(this string text, int seed)
  {
    var min = 0;
    var max = text.Length - 1;

    for (var i = seed - 1; i >= 0; --i)
    {
      if (char.IsWhiteSpace(text[i])) continue;
      min = i + 1;
      break;
    }

    for (var i = seed + 1; i < text.Length; ++i)
    {
      if (char.IsWhiteSpace(text[i])) continue;
      max = i - 1;
      break;
    }

    return new ValueTuple<int, int>(min, max);
  }

  public static ValueTuple<int, int> FindWordRegion(this string text, int seed)
  {
    bool IsWhite(char c)
    {
      return c == '\0' || char.IsWhiteSpace(c);
    }

    var min = 0;
    var max = text.Length - 1;

    var space = new CharIndexer(text);

    for (var i = seed - 1; i >= 0; --i)
    {
      var chr = text[i];
      if (char.IsLetterOrDigit(chr))
        continue;

      if (chr == '+')
      {
        // A sign directly before a digit and after whitespace or text start belongs to the number.
        if (char.IsDigit(space[i + 1]) && IsWhite(space[i - 1]))
          continue;
      }
      else if (chr == '-')
      {
        if (char.IsDigit(space[i + 1]) && IsWhite(space[i - 1]))
          continue;
        // A hyphen between letters joins a hyphenated word.
        if (char.IsLetter(space[i + 1]) && char.IsLetter(space[i - 1]))
          continue;
      }
      else if (chr == '.')
      {
        // A dot between digits is a decimal point and stays inside the word.
        if (char.IsDigit(space[i + 1]) && char.IsDigit(space[i - 1]))
          continue;
      }

      min = i + 1;
      break;
    }

    for (var i = seed + 1; i < text.Length; ++i)
    {
      var chr = text[i];
      if (char.IsLetterOrDigit(chr))
        continue;

      if (chr == '-')
      {
        if (char.IsLetter(space[i + 1]) && char.IsLetter(space[i - 1]))
          continue;
      }
      else if (chr == '.')
      {
        if (char.IsDigit(space[i + 1]) && char.IsDigit(space[i - 1]))
          continue;
      }

      max = i - 1;
      break;
    }

    return new ValueTuple<int, int>(min, max);
  }

  public static ValueTuple<int, int> FindSymbolRegion(this string text, int seed)
  {
    var min = 0;
    var max = text.Length - 1;

    for (var i = seed - 1; i >= 0; --i)
    {
      if (text[i] == text[seed]) continue;
      min = i + 1;
      break;
    }

    for (var i = seed + 1; i < text.Length; ++i)
    {
      if (text[i] == text[seed]) continue;
      max = i - 1;
      break;
    }

    return new ValueTuple<int, int>(min, max);
  }
  #endregion

  public static IEnumerable<string> Words(this string text)
  {
    if (string.IsNullOrWhiteSpace(text))
      yield break;

    for (var i = 0; i < text.Length; i++)
    {
      if (!char.IsLetterOrDigit(text[i])) continue;
      var j = text.FindWordEnd(i);
      var w = text.Substring(i, j - i);
      // The loop increment then skips the non-word character at j.
      i = j;
      yield return w;
    }
  }

  static int FindWordEnd(this string text, int start)
  {
    var end = start + 1;
    for (; end < text.Length; ++end)
    {
      if (char.IsLetterOrDigit(text[end])) continue;
      return end;
    }

    return end;
  }

  public static string ToString(this Guid id, int digits)
  {
    var str = id.ToString("N");
    if (str.Length <= digits) return str;

    return str.Substring(0, digits) + Ellipsis;
  }

  /// <summary>
  /// Produces a 17-character string: the marker character followed by one map character per byte of
  /// the 16-byte Guid, so the result round-trips through CompressedStringToGuid.
  /// </summary>
  public static string ToCompressedString(this Guid id)
  {
    var input = id.ToByteArray();
    var output = new char[input.Length + 1];
    output[0] = GuidMapToken;
    for (var i = 0; i < input.Length; i++)
      output[i + 1] = _idMap[input[i]];

    return new string(output);
  }

  /// <summary>
  /// Converts a short string into a full-length Guid.
  /// </summary>
  public static Guid CompressedStringToGuid(this string data)
  {
    // Surrounding whitespace is tolerated; the trimmed length must be exactly 1 marker + 16 byte
    // characters.
    data = data.Trim();
    if (data.Length != 17)
      throw new ArgumentException("A valid short Guid string must have exactly 17 characters.");
    if (data[0] != GuidMapToken)
      throw new ArgumentException($"A valid short Guid string must start with the '{GuidMapToken}' symbol.");

    var output = new byte[16];

    for (var i = 0; i < output.Length; i++)
    {
      var c = data[i + 1];
      // Binary search only works because the map characters are stored in ascending code-unit
      // order, so a character's position equals the byte value it encodes; reordering or inserting
      // into the map breaks decoding.
      var index = Array.BinarySearch(_idMap, c);
      if (index < 0)
      {
        // The marker is not in the map, so a second marker shows up here as an unknown character
        // and gets its own message.
        if (c == GuidMapToken)
          throw new ArgumentException($"A valid short Guid string may only contain the '{c}' symbol once.");
        throw new ArgumentException($"A valid short Guid string may not contain the '{c}' symbol.");
      }

      output[i] = (byte) index;
    }

    return new Guid(output);
  }

  /// <summary>
  /// Creates a new Guid by performing an XOR operator on another guid and this one.
  /// </summary>
  public static Guid SuperImpose(this Guid a, Guid b)
  {
    // Both byte arrays are 16 long, so XOR runs byte by byte; applying the same b twice returns
    // the original a.
    var input = a.ToByteArray();
    var imposer = b.ToByteArray();

    for (var i = 0; i < input.Length; i++)
      input[i] ^= imposer[i];

    return new Guid(input);
  }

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
      default:
        return c;
    }
  }

  public static string CommonOverlap(this string a, string b)
  {
    for (int i = 0, n = Math.Min(a.Length, b.Length); i < n; ++i)
    {
      if (a[i] != b[i])
        return a.Substring(0, i);
    }

    // When one string is a prefix of the other, the shorter one is the overlap.
    return a.Length >= b.Length ? b: a; // return the spelling of the smaller string
  }

  public static bool IsHexDigit(this char c) => c is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F';

  private static readonly HashSet<char> TransitionSymbols = new(",.()[]{}*-=+`~!?@#$%^&|;:'\"<>\\/");

  public static int NextTransition(this string text, int caret)
  {
    var n = text.Length;
    if (caret >= n)
      return caret;

    // Skip leading whitespace
    while (caret < n && TransitionType(text.CharAt(caret)) == CharType.Whitespace)
      caret++;

    if (caret >= n)
      return n;

    var start = TransitionType(text.CharAt(caret));

    // Ensures the caret moves even when the character type changes immediately.
    caret++; // Always move at least 1 position forward

    for (; caret < text.Length; caret++)
    {
      var cur = TransitionType(text.CharAt(caret));

      if (start != cur)
        break;
    }

    return caret;
  }

  public static int PrevTransition(this string text, int caret)
  {
    if (caret <= 0)
      return caret;

    // CharAt returns '\0' before the text start, which is not whitespace, so this stops at index
    // 0.
    while (caret >= 0 && TransitionType(text.CharAt(caret - 1)) == CharType.Whitespace)
      caret--;

    if (caret <= 0)
      return 0;

    var start = TransitionType(text.CharAt(caret - 1));

    caret--; // Always move at least 1 position backward

    for (; caret > 0; caret--)
    {
      var cur = TransitionType(text.CharAt(caret - 1));

      if (start != cur)
        break;
    }

    return caret;
  }

  public static int FindLineStart(this string text, int caret)
  {
    if (caret <= 0)
      return caret;
    if (string.IsNullOrWhiteSpace(text))
      return 0;

    var i = 0;
    for (; i < Math.Min(caret, text.Length); ++i)
    {
      if (!char.IsWhiteSpace(text[i]))
        break;
    }

    // Returns the first non-whitespace position before the caret, or 0 when the caret is inside
    // the leading whitespace.
    if (i < caret)
      return i;
    return 0;
  }

  enum CharType
  {
    Whitespace = 0,
    AlphaNumeric,
    Symbol,
    Other
  }

  static char CharAt(this string text, int index)
  {
    // Out-of-range indices give '\0' so neighbour tests at text ends need no bounds checks.
    return index >= 0 && index < text.Length ? text[index] : '\0';
  }

  static CharType TransitionType(char c)
  {
    if (char.IsWhiteSpace(c))
      return CharType.Whitespace;
    if (char.IsLetterOrDigit(c) || c == '_')
      return CharType.AlphaNumeric;

    return TransitionSymbols.Contains(c) ? CharType.Symbol : CharType.Other;
  }

  public static bool StartsWithAfterWhitespace(this string text, char character)
  {
    if (string.IsNullOrWhiteSpace(text))
      return false;

    for (var i = 0; i < text.Length; i++)
    {
      var chr = text[i];
      if (char.IsWhiteSpace(chr))
        continue;

      return chr == character;
    }

    return false;
  }

  public static bool EndsWithBeforeWhitespace(this string text, char character)
  {
    if (string.IsNullOrWhiteSpace(text))
      return false;

    for (var i = text.Length - 1; i >= 0; i--)
    {
      var chr = text[i];
      if (char.IsWhiteSpace(chr))
        continue;

      return chr == character;
    }

    return false;
  }
}
