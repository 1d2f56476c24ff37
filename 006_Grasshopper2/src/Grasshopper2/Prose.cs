/*
 * Collects text utilities under the static Prose class: byte-size parsing and formatting, edit
 * distances, string statistics, casing and super- or subscript conversion, word and line breaking
 * with hyphenation, variable-name checks, C# comment and literal masking, number and point
 * parsing, and sequence composition with trimming. Many scanners read text through CharIndexer,
 * which returns the null character for out-of-range indices, so they can peek past either end
 * without bounds checks. Masking flows from MaskString or MaskCsCode into a boolean array that
 * Mask wraps, and Apply or Excise then uses it to stamp out or drop characters. Text splits
 * strings into textual and numeric fragments so that SortAlphaNumeric can compare numbers by
 * value. TextWithCaret is an immutable editor state over Graphemes: edits and caret moves return a
 * new instance, or the same one when nothing changes. The measuring surface and the hyphenator are
 * static caches created on first use.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using Rhino.Geometry;
using Eto.Drawing;
using Eto.Forms;
using NHyphenator;
using NHyphenator.Loaders;
using Grasshopper2.Extensions;
using System.Globalization;
using System.Numerics;
using DocumentationPlatform;
using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Grasshopper2
{
  public static partial class Prose
  {
    /// <summary>
    /// Represents the amount of storage required for a given piece of information.
    /// </summary>
    public struct ByteSize : IComparable<ByteSize>, IEquatable<ByteSize>
    {
      #region constants

      /// <summary>
      /// Binary multiples: each unit is 1024 times the one before it, so one megabyte is 1024
      /// kilobytes and 1048576 bytes.
      /// </summary>
      public const long BitsInByte = 8;
      public const long BytesInKiloByte = 1024L;
      public const long BytesInMegaByte = 1048576L;
      public const long BytesInGigaByte = 1073741824L;
      public const long BytesInTeraByte = 1099511627776L;
      public const long BytesInPetaByte = 1125899906842624L;

      /// <summary>
      /// Parse and ToString match these symbols; Parse also accepts the lower-case spellings listed
      /// in its switch, such as "kB" and "kb" for kilobytes.
      /// </summary>
      public const string BitSymbol = "b";
      public const string ByteSymbol = "B";
      public const string KiloByteSymbol = "KB";
      public const string MegaByteSymbol = "MB";
      public const string GigaByteSymbol = "GB";
      public const string TeraByteSymbol = "TB";
      public const string PetaByteSymbol = "PB";
      #endregion

      #region instantiation

      /// <summary>
      /// Stores the fractional byte count as given and a whole bit count rounded up. Equality,
      /// ordering and hashing use only Bits, so two sizes whose Bytes differ by less than one bit
      /// can compare equal: 1.01 bytes (8.08 bits) and 1.1 bytes (8.8 bits) both store 9 bits,
      /// while 1.0 bytes stores 8.
      /// </summary>
      public ByteSize(double byteSize)
      {
        // NOTE: Ceiling is used to avoid the "size down" bug e.g.
        //   int b = (int)new ByteSize(8.4).Bits;
        //   b will be 67, not 68
        this.Bits = (long)Math.Ceiling(byteSize * BitsInByte);
        this.Bytes = byteSize;
      }

      /// <summary>
      /// Divides in double arithmetic so odd bit counts keep their fraction: 12 bits become 1.5
      /// bytes, and the constructor turns that back into exactly 12 bits.
      /// </summary>
      public static ByteSize FromBits(long value)
      {
        var bytes = value / (double)BitsInByte;
        return new ByteSize(bytes);
      }

      public static ByteSize FromBytes(double value)
      {
        return new ByteSize(value);
      }

      /// <summary>
      /// Scales by 1024, so 1.5 kilobytes becomes 1536 bytes before the constructor derives Bits.
      /// </summary>
      public static ByteSize FromKiloBytes(double value)
      {
        var bytes = value * BytesInKiloByte;
        return new ByteSize(bytes);
      }

      public static ByteSize FromMegaBytes(double value)
      {
        var bytes = value * BytesInMegaByte;
        return new ByteSize(bytes);
      }

      public static ByteSize FromGigaBytes(double value)
      {
        var bytes = value * BytesInGigaByte;
        return new ByteSize(bytes);
      }

      public static ByteSize FromTeraBytes(double value)
      {
        var bytes = value * BytesInTeraByte;
        return new ByteSize(bytes);
      }

      public static ByteSize FromPetaBytes(double value)
      {
        var bytes = value * BytesInPetaByte;
        return new ByteSize(bytes);
      }

      /// <summary>
      /// Adds the byte counts and rebuilds, so Bits is rounded up again from the sum rather than
      /// added; the Add* helpers convert their argument with the matching From* method and go
      /// through operator +.
      /// </summary>
      public ByteSize Add(ByteSize bs) => new ByteSize(Bytes + bs.Bytes);
      public ByteSize AddBits(long value) => this + FromBits(value);
      public ByteSize AddBytes(double value) => this + FromBytes(value);
      public ByteSize AddKiloBytes(double value) => this + FromKiloBytes(value);
      public ByteSize AddMegaBytes(double value) => this + FromMegaBytes(value);
      public ByteSize AddGigaBytes(double value) => this + FromGigaBytes(value);
      public ByteSize AddTeraBytes(double value) => this + FromTeraBytes(value);
      public ByteSize AddPetaBytes(double value) => this + FromPetaBytes(value);

      /// <summary>
      /// Results below zero are allowed; Math.Ceiling then rounds the negative bit count towards
      /// zero.
      /// </summary>
      public ByteSize Subtract(ByteSize bs) => new ByteSize(Bytes - bs.Bytes);
      #endregion

      #region operators

      /// <summary>
      /// MinValue is zero bits; both limits are built through FromBits.
      /// </summary>
      public static readonly ByteSize MinValue = FromBits(0L);
      public static readonly ByteSize MaxValue = FromBits(long.MaxValue);

      public static ByteSize operator +(ByteSize b1, ByteSize b2)
        => new ByteSize(b1.Bytes + b2.Bytes);
      /// <summary>
      /// Negates through Bytes, so Bits is recomputed rather than negated: 1.01 bytes has 9 bits,
      /// but its negation, -8.08 bits, is stored as -8.
      /// </summary>
      public static ByteSize operator -(ByteSize b)
        => new ByteSize(-b.Bytes);
      public static ByteSize operator -(ByteSize b1, ByteSize b2)
        => new ByteSize(b1.Bytes - b2.Bytes);

      /// <summary>
      /// All comparison operators look only at the rounded-up Bits and ignore any fraction of a bit
      /// held in Bytes.
      /// </summary>
      public static bool operator ==(ByteSize b1, ByteSize b2)
        => b1.Bits == b2.Bits;
      public static bool operator !=(ByteSize b1, ByteSize b2)
        => b1.Bits != b2.Bits;
      public static bool operator <(ByteSize b1, ByteSize b2)
        => b1.Bits < b2.Bits;
      public static bool operator <=(ByteSize b1, ByteSize b2)
        => b1.Bits <= b2.Bits;
      public static bool operator >(ByteSize b1, ByteSize b2)
        => b1.Bits > b2.Bits;
      public static bool operator >=(ByteSize b1, ByteSize b2)
        => b1.Bits >= b2.Bits;
      #endregion

      #region properties

      public long Bits { get; }

      public double Bytes { get; }

      public double KiloBytes => Bytes / BytesInKiloByte;

      public double MegaBytes => Bytes / BytesInMegaByte;

      public double GigaBytes => Bytes / BytesInGigaByte;

      public double TeraBytes => Bytes / (double)BytesInTeraByte;

      public double PetaBytes => Bytes / (double)BytesInPetaByte;

      /// <summary>
      /// Walks from petabytes down and returns the first unit in which the absolute size is at
      /// least one, so negative sizes pick units the same way; sizes under one byte report in bits.
      /// Example: 1536 bytes gives KiloBytes 1.5, so the symbol is "KB".
      /// </summary>
      public string LargestWholeNumberSymbol
      {
        get
        {
          if (Math.Abs(PetaBytes) >= 1) return PetaByteSymbol;
          if (Math.Abs(TeraBytes) >= 1) return TeraByteSymbol;
          if (Math.Abs(GigaBytes) >= 1) return GigaByteSymbol;
          if (Math.Abs(MegaBytes) >= 1) return MegaByteSymbol;
          if (Math.Abs(KiloBytes) >= 1) return KiloByteSymbol;
          if (Math.Abs(Bytes) >= 1) return ByteSymbol;
          return BitSymbol;
        }
      }

      /// <summary>
      /// Tests the same thresholds in the same order as LargestWholeNumberSymbol, so the value and
      /// symbol printed together belong to one unit; below one byte it returns the whole Bits
      /// count.
      /// </summary>
      public double LargestWholeNumberValue
      {
        get
        {
          if (Math.Abs(PetaBytes) >= 1) return PetaBytes;
          if (Math.Abs(TeraBytes) >= 1) return TeraBytes;
          if (Math.Abs(GigaBytes) >= 1) return GigaBytes;
          if (Math.Abs(MegaBytes) >= 1) return MegaBytes;
          if (Math.Abs(KiloBytes) >= 1) return KiloBytes;
          if (Math.Abs(Bytes) >= 1) return Bytes;
          return Bits;
        }
      }
      #endregion

      #region methods
      /// <summary>
      /// Uses at most two decimals and an automatically chosen unit: 1536 bytes prints as "1.5 KB".
      /// </summary>
      public override string ToString()
      {
        return ToString("0.##");
      }

      /// <summary>
      /// Picks the unit named inside the format and then formats that value with the whole format
      /// string; characters that are not numeric format specifiers are copied literally by .NET
      /// formatting, so "0.# KB" on 1536 bytes yields "1.5 KB".
      /// </summary>
      public string ToString(string format)
      {
        // Multi-letter symbols are found ignoring case, so a format containing "kb" or "Mb" still
        // selects kilobytes or megabytes.
        bool Has(string s) => format.IndexOf(s,
          StringComparison.OrdinalIgnoreCase) != -1;

        string Output(double n) => n.ToString(format,
          CultureInfo.InvariantCulture.NumberFormat);

        // No symbol so assume supplied #.## or 0.000
        if (!format.Contains("#") && !format.Contains("0"))
          format = "0.## " + format;

        // Larger units are tested first, and every multi-letter symbol before the single "B",
        // because "KB", "MB" and the others all contain a "B" that would otherwise select plain
        // bytes.
        if (Has(PetaByteSymbol)) return Output(PetaBytes);

        if (Has(TeraByteSymbol)) return Output(TeraBytes);

        if (Has(GigaByteSymbol)) return Output(GigaBytes);

        if (Has(MegaByteSymbol)) return Output(MegaBytes);

        if (Has(KiloByteSymbol)) return Output(KiloBytes);

        // Single-letter symbols use ordinal, case-sensitive search because "b" means bits and "B"
        // bytes. Example: format "B" has no digit placeholder, becomes "0.## B", and 1536 bytes
        // prints as "1536 B".
        if (format.IndexOf(ByteSymbol, StringComparison.Ordinal) != -1)
          return Output(Bytes);

        if (format.IndexOf(BitSymbol, StringComparison.Ordinal) != -1)
          return Output(Bits);

        // Largest whole number
        var result = string.Format("{0} {1}",
          LargestWholeNumberValue.ToString(format,
            CultureInfo.InvariantCulture.NumberFormat), LargestWholeNumberSymbol);

        return result;
      }

      /// <summary>
      /// Null and values of other types are unequal; a boxed ByteSize compares by Bits.
      /// </summary>
      public override bool Equals(object value)
      {
        if (value == null) return false;
        
        if (value is ByteSize size) 
          return Equals(size);
        
        return false;
      }

      public bool Equals(ByteSize value) => Bits == value.Bits;
      public int CompareTo(ByteSize other) => Bits.CompareTo(other.Bits);
      /// <summary>
      /// Hashes Bits, matching Equals, which also ignores sub-bit fractions.
      /// </summary>
      public override int GetHashCode() => Bits.GetHashCode();

      /// <summary>
      /// Splits the trimmed input at the first character that is not a digit, decimal point or
      /// group separator, parses the left part as the number and matches the trimmed right part
      /// exactly against the unit names. Example: "1.5 KB" splits into "1.5" and "KB" and gives
      /// 1536 bytes.
      /// </summary>
      public static ByteSize Parse(string s)
      {
        // Null, empty and whitespace-only input throw ArgumentNullException rather than
        // FormatException.
        if (string.IsNullOrWhiteSpace(s))
        throw new ArgumentNullException(nameof(s));

        s = s.Trim();
        int i;
        bool noUnitFound = false;
        // The scan uses the invariant '.' and ',' whatever the current culture is, so both remain
        // in the number text handed to Maths.Parse.
        char ch = Convert.ToChar(NumberFormatInfo
          .InvariantInfo.NumberDecimalSeparator);
        char group = Convert.ToChar(NumberFormatInfo
          .InvariantInfo.NumberGroupSeparator);
        for (i = 0; i < s.Length; i++)
          if (!char.IsDigit(s[i]) && s[i] != ch && s[i] != group)
          {
            noUnitFound = true;
            break;
          }

        // Input made only of number characters has no unit and is rejected: "100" throws while
        // "100 B" succeeds.
        if (!noUnitFound)
          throw new FormatException($"No byte indicator found in value '{s}'.");

        int i0 = i;
        string numberText = s.Substring(0, i0).Trim();
        string unitText = s.Substring(i0, s.Length - i0).Trim();
        if (!Maths.Parse(numberText, out double val))
          throw new FormatException($"No number found in value '{s}'.");

        // Unit matching is case-sensitive and limited to the listed spellings, so "KB", "kB" and
        // "kb" work while "Kb" reaches the default branch and throws.
        switch (unitText)
        {
          case BitSymbol:
            // Bit counts must be whole: "3.5 b" throws here, whereas "3.5 B" is accepted as bytes.
            if (val % 1 != 0)
              throw new FormatException($"Can't have partial bits for value '{s}'.");
            return ByteSize.FromBits((long)val);
          case ByteSymbol: return ByteSize.FromBytes(val);
          case KiloByteSymbol: 
          case "kB":
          case "kb": 
            return ByteSize.FromKiloBytes(val);
          case MegaByteSymbol: 
          case "mB":
          case "mb": 
            return ByteSize.FromMegaBytes(val);
          case GigaByteSymbol:
          case "gB":
          case "gb": 
            return ByteSize.FromGigaBytes(val);
          case TeraByteSymbol:
          case "tB":
          case "tb": 
            return ByteSize.FromTeraBytes(val);
          case PetaByteSymbol:
          case "pB":
          case "pb": 
            return ByteSize.FromPetaBytes(val);
          default:
            throw new FormatException(
              $"Bytes of magnitude '{unitText}' is not supported.");
        }
      }

      /// <summary>
      /// Any exception from Parse, including the one for null input, becomes false with a
      /// zero-sized result.
      /// </summary>
      public static bool TryParse(string s, out ByteSize result)
      {
        try
        {
          result = ByteSize.Parse(s);
          return true;
        }
        catch
        {
          result = new ByteSize();
          return false;
        }
      }
      #endregion
    }

    /// <summary>
    /// Serialises LargestSize callers so the shared Graphics is created at most once and is never
    /// measured through by two threads at the same time.
    /// </summary>
    private static readonly object _graphicsLock = new object();

    /// <summary>
    /// Drawing surface on a 10 by 10 bitmap used only for MeasureString; created inside the lock on
    /// first use and then kept in this static field.
    /// </summary>
    private static Graphics _graphics;

    /// <summary>
    /// Calculates the text distance using the specified metric.
    /// </summary>
    /// <param name="text">First text to compare.</param>
    /// <param name="other">Second text to compare.</param>
    /// <param name="comparison">How to govern case.</param>
    /// <param name="metric">The distance metric to use.</param>
    public static int Distance(string text, string other, StringComparison comparison, StringMetric metric)
    {
      // Levenshtein and Damerau share one routine and differ only in whether adjacent
      // transpositions are counted; an unknown enum value throws.
      switch (metric)
      {
        case StringMetric.Hammond:
          return HammondDistance(text, other, comparison);
        case StringMetric.Levenshtein:
          return DamerauLevenshteinDistance(text, other, comparison, false);
        case StringMetric.Damerau:
          return DamerauLevenshteinDistance(text, other, comparison, true);
        default:
          throw new ArgumentException("Unrecognized distance metric: " + metric);
      }
    }

    /// <summary>
    /// Compares the arrays from ToStringArray position by position: the difference in length counts
    /// in full, and each mismatch within the shorter length adds one. Example: arrays [c,a,r,t] and
    /// [c,a,r,e,s] score 1 for the extra element plus 1 for t against e, giving 2.
    /// </summary>
    private static int HammondDistance(string a, string b, StringComparison comparison)
    {
      if (a == null) throw new ArgumentNullException("a");
      if (b == null) throw new ArgumentNullException("b");

      // Strings equal under the chosen comparison return zero before any array is built.
      if (string.Equals(a, b, comparison)) return 0;

      string[] aStrings = a.ToStringArray();
      string[] bStrings = b.ToStringArray();

      int distance = Math.Abs(aStrings.Length - bStrings.Length);

      int min = Math.Min(aStrings.Length, bStrings.Length);
      for (int i = 0; i < min; i++)
        if (!string.Equals(aStrings[i], bStrings[i], comparison))
          distance++;

      return distance;
    }

    private static int DamerauLevenshteinDistance(string a, string b, StringComparison comparison, bool allowSwapping)
    {
      if (a == null) throw new ArgumentNullException("a");
      if (b == null) throw new ArgumentNullException("b");

      // Equal strings return zero before the table is allocated.
      if (string.Equals(a, b, comparison)) return 0;

      string[] aStrings = a.ToStringArray();
      string[] bStrings = b.ToStringArray();
      int n = aStrings.Length;
      int m = bStrings.Length;

      // Jagged (n+1) by (m+1) table in which matrix[i][j] is the cost of turning the first i
      // elements of a into the first j elements of b; row 0 and column 0 hold the costs of pure
      // deletions or insertions.
      int[][] matrix = new int[n + 1][];
      for (int i = 0; i <= n; i++)
        matrix[i] = new int[m + 1];

      // Step 2
      for (int i = 0; i <= n; i++)
        matrix[i][0] = i;

      for (int j = 0; j <= m; j++)
        matrix[0][j] = j;

      // Step 3
      for (int i = 0; i < n; i++)
      {
        // Step 4
        for (int j = 0; j < m; j++)
        {
          // Step 5
          int im = i + 1;
          int jn = j + 1;
          // Step 6
          int substitutionCost = 0;
          // Element equality honours the comparison, so under OrdinalIgnoreCase "A" against "a"
          // costs nothing.
          if (!string.Equals(aStrings[i], bStrings[j], comparison)) substitutionCost = 1;
          // Step 7
          int deletion = matrix[i][jn] + 1;
          int insertion = matrix[im][j] + 1;
          int substitution = matrix[i][j] + substitutionCost;

          // Keeps the cheapest of deleting from a, inserting from b, or substituting; with
          // swapping allowed, the next step may lower the cell further by counting two crossed
          // neighbours as one transposition.
          matrix[im][jn] = Maths.Min(deletion, insertion, substitution);

          // Step 8
          if (allowSwapping && i > 0 && j > 0 && string.Equals(aStrings[i], bStrings[j - 1], comparison) && string.Equals(aStrings[i - 1], bStrings[j], comparison))
            matrix[im][jn] = Math.Min(matrix[im][jn], matrix[i - 1][j - 1] + substitutionCost);
        }
      }
      // The bottom-right cell is the full distance. With swapping, "ab" against "ba" gives 1
      // through the transposition step, while plain Levenshtein gives 2.
      return matrix[n][m];
    }

    /// <summary>
    /// Calculates the largest size of a collection of strings when rendered with a given font.
    /// Calculations are always approximate because fonts may be hinted etc.
    /// </summary>
    public static SizeF LargestSize(this IEnumerable<string> strings, Font font)
    {
      // Measures each string with the shared Graphics under the lock and keeps the greatest width
      // and greatest height separately, so the result can combine dimensions of two different
      // strings; an empty sequence returns a zero size.
      if (font == null) throw new ArgumentNullException(nameof(font));
      if (strings == null) throw new ArgumentNullException(nameof(strings));

      float max_width = 0;
      float max_height = 0;

      lock (_graphicsLock)
      {
        if (_graphics == null)
          _graphics = new Graphics(new Bitmap(new Size(10, 10), PixelFormat.Format32bppRgba));

        foreach (string s in strings)
        {
          SizeF sizef = _graphics.MeasureString(font, s);
          max_width = Math.Max(max_width, sizef.Width);
          max_height = Math.Max(max_height, sizef.Height);
        }
      }

      return new SizeF(max_width, max_height);
    }

    /// <summary>
    /// Finds the most common string in a collection of strings.
    /// </summary>
    public static string Mode(IEnumerable<string> strings)
    {
      // Ordinal comparison, and ties return one of the top strings without a callback.
      return Mode(strings, StringComparison.Ordinal);
    }

    /// <summary>
    /// Finds the most common string in a collection of strings.
    /// </summary>
    public static string Mode(IEnumerable<string> strings, StringComparison comparison)
    {
      // Ties are not passed to any callback here.
      return Mode(strings, comparison, null);
    }

    /// <summary>
    /// Finds the most common string in a collection of strings.
    /// </summary>
    public static string Mode(IEnumerable<string> strings, StringComparison comparison, Func<string[], string> resolution)
    {
      // Null input yields null; null entries are skipped, so a sequence of only nulls also yields
      // null.
      if (strings == null) return null;

      // Counting uses the private StringComparer, so under an ignore-case comparison "Abc" and
      // "abc" share one count, and the spelling seen first becomes the key that may be returned.
      var count = new Dictionary<string, int>(new StringComparer(comparison));

      foreach (string s in strings)
      {
        if (s == null) continue;

        if (count.ContainsKey(s))
          count[s] += 1;
        else
          count.Add(s, 1);
      }

      if (count.Count == 0)
        return null;

      // A single distinct string is returned directly, skipping the tie analysis.
      if (count.Count == 1)
        return count.Keys.First();

      int max_count = 0;
      int max_strings = 0;
      string max_mode = String.Empty;

      // Finds the highest count and how many strings reach it; on a tie, max_mode is the first
      // string to reach that count in the order the dictionary enumerates.
      foreach (var kvp in count)
      {
        if (kvp.Value > max_count)
        {
          max_count = kvp.Value;
          max_strings = 1;
          max_mode = kvp.Key;
        }
        else if (kvp.Value == max_count)
        {
          max_strings++;
        }
      }

      if (max_strings == 1)
        return max_mode;

      // Without a resolution callback a tie still returns max_mode rather than null.
      if (resolution == null)
        return max_mode;

      // Gathers every tied string and lets the caller choose: for "a","b","a","b","c" the callback
      // receives "a" and "b".
      var strnz = new HashSet<string>();
      foreach (var kvp in count)
        if (kvp.Value == max_count)
          strnz.Add(kvp.Key);

      return resolution(strnz.ToArray());
    }

    /// <summary>
    /// Adapts a StringComparison to the comparer interfaces the counting dictionary needs.
    /// </summary>
    private sealed class StringComparer : IComparer<string>, IEqualityComparer<string>
    {
      private readonly StringComparison _comparison;

      public StringComparer(StringComparison comparison)
      {
        _comparison = comparison;
      }

      int IComparer<string>.Compare(string x, string y)
      {
        return string.Compare(x, y, _comparison);
      }

      bool IEqualityComparer<string>.Equals(string x, string y)
      {
        return string.Equals(x, y, _comparison);
      }

      /// <summary>
      /// Hashes must agree whenever Equals does: ignore-case modes hash the invariant upper-case
      /// form so "abc" and "ABC" land in one bucket, case-sensitive modes use the plain hash, and
      /// any other enum value throws.
      /// </summary>
      int IEqualityComparer<string>.GetHashCode(string obj)
      {
        switch (_comparison)
        {
          case StringComparison.CurrentCulture:
          case StringComparison.Ordinal:
          case StringComparison.InvariantCulture:
            return obj.GetHashCode();

          case StringComparison.CurrentCultureIgnoreCase:
          case StringComparison.InvariantCultureIgnoreCase:
          case StringComparison.OrdinalIgnoreCase:
            return obj.ToUpperInvariant().GetHashCode();
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Compares a collection of strings character by character against the longest one,
    /// replacing every position where they differ with the "variesSymbol".
    /// </summary>
    public static string Overlap(IEnumerable<string> strings, string variesSymbol, bool ignoreTrailingCharacters = true)
    {
      // Null entries become empty strings, and a null sequence becomes an empty array so it fails
      // the check below.
      string[] texts = ToSafeStringArray(strings);

      if (texts.Length == 0)
        throw new ArgumentException("String collection must contain at least one item.");

      if (texts.Length == 1)
        return texts[0];

      // The longest text supplies the output characters and the shortest marks where trailing
      // characters begin; on equal lengths the first index found is kept.
      ShortestLongestIndices(texts, out int i0, out int i1);
      char[] characters = texts[i1].ToCharArray();
      bool[] collisions = new bool[characters.Length];

      // When trailing characters count, every position beyond the shortest text is marked as
      // varying. Example: "abc" and "abcde" with "?" give "abc??" here, and "abcde" when trailing
      // characters are ignored.
      if (!ignoreTrailingCharacters)
        for (int i = texts[i0].Length; i < collisions.Length; i++)
          collisions[i] = true;

      // Compares every other text with the longest one; Collide walks only the shorter text's own
      // length, so it stays inside the character array.
      for (int i = 0; i < texts.Length; i++)
        if (i != i1)
          Collide(characters, collisions, texts[i]);

      // A null symbol drops varying positions entirely, so "cat" and "cut" give "ct".
      if (variesSymbol == null)
        variesSymbol = string.Empty;

      StringBuilder stringBuilder = new StringBuilder(characters.Length);
      for (int i = 0; i < characters.Length; i++)
        if (collisions[i])
          stringBuilder.Append(variesSymbol);
        else
          stringBuilder.Append(characters[i]);

      return stringBuilder.ToString();
    }

    /// <summary>
    /// ToArray produces a new array, so replacing nulls does not modify the caller's collection.
    /// </summary>
    private static string[] ToSafeStringArray(IEnumerable<string> strings)
    {
      if (strings == null)
        return new string[0];

      var array = strings.ToArray();

      for (int i = 0; i < array.Length; i++)
        if (array[i] == null)
          array[i] = string.Empty;

      return array;
    }

    /// <summary>
    /// Strict comparisons keep the earliest index on ties; if every string is empty, longest stays
    /// at index 0 because no length exceeds the initial 0.
    /// </summary>
    private static void ShortestLongestIndices(string[] strings, out int shortest, out int longest)
    {
      shortest = 0;
      longest = 0;

      int shortestLength = int.MaxValue;
      int longestLength = 0;

      for (int i = 0; i < strings.Length; i++)
      {
        int length = strings[i].Length;

        if (length < shortestLength)
        {
          shortestLength = length;
          shortest = i;
        }

        if (length > longestLength)
        {
          longestLength = length;
          longest = i;
        }
      }
    }

    /// <summary>
    /// Only sets flags and never clears them, so a position that differs for any one text stays
    /// marked.
    /// </summary>
    private static void Collide(char[] characters, bool[] collisions, string text)
    {
      for (int i = 0; i < text.Length; i++)
        if (characters[i] != text[i])
          collisions[i] = true;
    }

    /// <summary>
    /// Stochastically interpolates between an A-Text and a B-Text so when interpolation is 0.5, half
    /// of the A-characters and half of the B-characters will be inside the result.
    /// </summary>
    public static string Interpolate(string a, string b, float interpolation)
    {
      // Values at or outside the range ends return the matching input unchanged before the strings
      // are examined.
      if (interpolation <= 0) return a;
      if (interpolation >= 1) return b;
      if (a == b) return a;

      // The shorter string is padded with spaces so both supply a character at each position of
      // the longer length.
      var chars = new char[Math.Max(a.Length, b.Length)];
      // Thresholds from ArrayTo are reordered by sorting them against random keys from a Random
      // seeded with 1, so the same inputs give the same mix on every call; position i keeps the A
      // character while interpolation is below its threshold and takes the B character after that.
      var values = 0.0.ArrayTo(1.0, chars.Length - 1);

      Array.Sort(new Random(1).CreateDoubleArray(values.Length), values);
      for (int i = 0; i < chars.Length; i++)
      {
        char c = ' ';
        char d = ' ';

        if (i < a.Length) c = a[i];
        if (i < b.Length) d = b[i];

        chars[i] = interpolation < values[i] ? c : d;
      }

      return new string(chars);
    }

    /// <summary>
    /// Converts a string to sentence case by applying a crude heuristic capable of handling basic capitalizations.
    /// For example: "hello world! nice day" becomes "Hello world! Nice day".
    /// </summary>
    public static string ToSentenceCase(string text)
    {
      return ToSentenceCase(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a string to sentence case by applying a crude heuristic capable of handling basic capitalizations.
    /// For example: "hello world! nice day" becomes "Hello world! Nice day".
    /// </summary>
    public static string ToSentenceCase(string text, CultureInfo culture)
    {
      // Capitalises the first non-whitespace, non-terminator character of the text and the first
      // such character after any '.', '?' or '!'; all other characters keep their case. Whitespace
      // is not needed after a terminator, so "hi.ok" becomes "Hi.Ok".
      StringBuilder result = new StringBuilder(text.Length);

      bool word_beginning = true;
      bool terminator = false;

      foreach (char chr in text)
      {
        if (char.IsWhiteSpace(chr))
        {
          result.Append(chr);
          continue;
        }

        if (chr == '.' || chr == '?' || chr == '!')
        {
          terminator = true;
          result.Append(chr);
          continue;
        }

        if (word_beginning)
        {
          word_beginning = false;
          terminator = false;
          result.Append(char.ToUpper(chr, culture));
        }
        else if (terminator)
        {
          terminator = false;
          result.Append(char.ToUpper(chr, culture));
        }
        else
        {
          result.Append(chr);
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// Converts a string to word case by applying a crude heuristic capable of handling basic capitalizations.
    /// For example: "hello world! nice day" becomes "Hello World! Nice Day".
    /// </summary>
    public static string ToWordCase(this string text)
    {
      return ToWordCase(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts a string to word case by applying a crude heuristic capable of handling basic capitalizations.
    /// For example: "hello world! nice day" becomes "Hello World! Nice Day".
    /// </summary>
    public static string ToWordCase(string text, CultureInfo culture)
    {
      // Upper-cases the first character after whitespace or after '.', ':', ';', '?' or '!' and
      // lower-cases everything else, unlike ToSentenceCase which leaves other letters alone.
      // Example: "HELLO wORLD" becomes "Hello World" and "a:b" becomes "A:B".
      StringBuilder result = new StringBuilder(text.Length);

      bool word_beginning = true;
      bool whitespace = false;

      foreach (char chr in text)
      {
        if (char.IsWhiteSpace(chr))
        {
          result.Append(chr);
          whitespace = true;
          continue;
        }

        if (chr == '.' || chr == ':' || chr == ';' || chr == '?' || chr == '!')
        {
          result.Append(chr);
          whitespace = true;
          continue;
        }

        if (word_beginning)
        {
          whitespace = false;
          word_beginning = false;
          result.Append(char.ToUpper(chr, culture));
        }
        else if (whitespace)
        {
          whitespace = false;
          result.Append(char.ToUpper(chr, culture));
        }
        else
        {
          result.Append(char.ToLower(chr, culture));
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// Modifies the casing of each character in a string based on the sequence of boolean values passed.
    /// If the value is true, the character is converted to it's upper case form,
    /// otherwise the character is converted to it's lower case form. Only characters aligned with a sequence value
    /// are modified; if the text length exceeds the casing length, left over characters are ignored.
    /// If the casing offers more items than the text has characters, also left over items are ignored.
    /// </summary>
    public static string ModifyCasing(string text, IEnumerable<bool> casing)
    {
      // The output is only as long as the shorter of the text and the casing sequence: "abcd" with
      // true, false gives "Ab".
      StringBuilder result = new StringBuilder(text.Length);

      int i = -1;
      foreach (bool uppercase in casing)
      {
        i++;
        if (i >= text.Length)
          break;

        if (uppercase)
          result.Append(char.ToUpperInvariant(text[i]));
        else
          result.Append(char.ToLowerInvariant(text[i]));
      }

      return result.ToString();
    }

    /// <summary>
    /// Modifies the casing of each character in a string based on the sequence of integer values passed.
    /// If the value is larger than zero, the character is converted to it's upper case form;
    /// If the value is smaller than zero, the character is converted to it's lower case form.
    /// If the value is zero, the character is left as is. Only characters aligned with a sequence value
    /// are modified; if the text length exceeds the casing length, left over characters are ignored.
    /// If the casing offers more items than the text has characters, also left over items are ignored.
    /// </summary>
    public static string ModifyCasing(string text, IEnumerable<int> casing)
    {
      // Example: "abc" with 1, 0, -1 gives "Abc", raising 'a', keeping 'b' and lowering 'c'.
      StringBuilder result = new StringBuilder(text.Length);

      int i = -1;
      foreach (int c in casing)
      {
        i++;
        if (i >= text.Length)
          break;

        if (c == 0)
          result.Append(text[i]);
        else if (c > 0)
          result.Append(char.ToUpperInvariant(text[i]));
        else
          result.Append(char.ToLowerInvariant(text[i]));
      }

      return result.ToString();
    }

    /// <summary>
    /// Converts numbers and basic symbols to superscript. Allowed symbols are "0" to "9", plus, minus,
    /// open parenthesis and closed parenthesis. All other symbols are ignored.
    /// </summary>
    public static string ToSuperscript(this string text)
    {
      // Null, empty and whitespace-only input come back as given; other input is mapped character
      // for character, so the length never changes.
      if (string.IsNullOrWhiteSpace(text))
        return text;

      char[] chars = text.ToCharArray();

      for (int i = 0; i < chars.Length; i++)
      {
        char c = chars[i];
        switch (c)
        {
          case '0': chars[i] = '⁰'; break;
          case '1': chars[i] = '¹'; break;
          case '2': chars[i] = '²'; break;
          case '3': chars[i] = '³'; break;
          case '4': chars[i] = '⁴'; break;
          case '5': chars[i] = '⁵'; break;
          case '6': chars[i] = '⁶'; break;
          case '7': chars[i] = '⁷'; break;
          case '8': chars[i] = '⁸'; break;
          case '9': chars[i] = '⁹'; break;
          case '+': chars[i] = '⁺'; break;
          case '-': chars[i] = '⁻'; break;
          case '(': chars[i] = '⁽'; break;
          case ')': chars[i] = '⁾'; break;
        }
      }

      return new string(chars);
    }

    /// <summary>
    /// Converts numbers and basic symbols to subscript. Allowed symbols are "0" to "9", plus, minus,
    /// open parenthesis and closed parenthesis. All other symbols are ignored.
    /// </summary>
    public static string ToSubscript(this string text)
    {
      // Null, empty and whitespace-only input come back as given; the mapping is one character for
      // one, so positions are preserved.
      if (string.IsNullOrWhiteSpace(text))
        return text;

      char[] chars = text.ToCharArray();

      for (int i = 0; i < chars.Length; i++)
      {
        char c = chars[i];
        switch (c)
        {
          case '0': chars[i] = '₀'; break;
          case '1': chars[i] = '₁'; break;
          case '2': chars[i] = '₂'; break;
          case '3': chars[i] = '₃'; break;
          case '4': chars[i] = '₄'; break;
          case '5': chars[i] = '₅'; break;
          case '6': chars[i] = '₆'; break;
          case '7': chars[i] = '₇'; break;
          case '8': chars[i] = '₈'; break;
          case '9': chars[i] = '₉'; break;
          case '+': chars[i] = '₊'; break;
          case '-': chars[i] = '₋'; break;
          case '(': chars[i] = '₍'; break;
          case ')': chars[i] = '₎'; break;
        }
      }

      return new string(chars);
    }

    /// <summary>
    /// Converts superscript characters back to regular versions.
    /// </summary>
    public static string UndoSuperscript(this string text)
    {
      // Inverse of ToSuperscript for its fourteen symbols, so "x²" becomes "x2"; other characters
      // pass through.
      if (string.IsNullOrWhiteSpace(text))
        return text;

      char[] chars = text.ToCharArray();

      for (int i = 0; i < chars.Length; i++)
      {
        char c = chars[i];
        switch (c)
        {
          case '⁰': chars[i] = '0'; break;
          case '¹': chars[i] = '1'; break;
          case '²': chars[i] = '2'; break;
          case '³': chars[i] = '3'; break;
          case '⁴': chars[i] = '4'; break;
          case '⁵': chars[i] = '5'; break;
          case '⁶': chars[i] = '6'; break;
          case '⁷': chars[i] = '7'; break;
          case '⁸': chars[i] = '8'; break;
          case '⁹': chars[i] = '9'; break;
          case '⁺': chars[i] = '+'; break;
          case '⁻': chars[i] = '-'; break;
          case '⁽': chars[i] = '('; break;
          case '⁾': chars[i] = ')'; break;
        }
      }

      return new string(chars);
    }

    /// <summary>
    /// Converts subscript characters back to regular versions.
    /// </summary>
    public static string UndoSubscript(this string text)
    {
      // Inverse of ToSubscript for its fourteen symbols, so "H₂O" becomes "H2O"; other characters
      // pass through.
      if (string.IsNullOrWhiteSpace(text))
        return text;

      char[] chars = text.ToCharArray();

      for (int i = 0; i < chars.Length; i++)
      {
        char c = chars[i];
        switch (c)
        {
          case '₀': chars[i] = '0'; break;
          case '₁': chars[i] = '1'; break;
          case '₂': chars[i] = '2'; break;
          case '₃': chars[i] = '3'; break;
          case '₄': chars[i] = '4'; break;
          case '₅': chars[i] = '5'; break;
          case '₆': chars[i] = '6'; break;
          case '₇': chars[i] = '7'; break;
          case '₈': chars[i] = '8'; break;
          case '₉': chars[i] = '9'; break;
          case '₊': chars[i] = '+'; break;
          case '₋': chars[i] = '-'; break;
          case '₍': chars[i] = '('; break;
          case '₎': chars[i] = ')'; break;
        }
      }

      return new string(chars);
    }

    /// <summary>
    /// Removes formators, replacing them by blanks. Formators are indefinite and definitive articles,
    /// punctuation marks, conjucations of subjunction etc.
    /// </summary>
    public static string RemoveFormators(string text, bool punctionation = true, bool formators = true)
    {
      // Punctuation becomes spaces first so that words glued to a comma or bracket gain the word
      // boundaries the second pattern needs; formator words are then removed together with at most
      // one following whitespace character, ignoring case. Example: "the cat, of course" becomes
      // "cat  course", keeping the space left by the comma.
      const RegexOptions reoptions = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled;

      if (punctionation)
        text = Regex.Replace(text, @"(\.|,|:|;|\(|\)|\[|\]|\{|\}|_)", " ", reoptions);

      if (formators)
        text = Regex.Replace(text, FormatorsPattern, "", reoptions);

      return text;
    }

    /// <summary>
    /// Cache for the alternation pattern built by FormatorsPattern; concurrent first calls may each
    /// build the same string.
    /// </summary>
    private static string _formators;

    private static string FormatorsPattern
    {
      get
      {
        if (_formators == null)
        {
          string[] formators = new string[]
          {
          "a", "an", "the",
          "about", "after", "among", "around", "as", "at",
          "away", "back", "before", "behind", "by", "for",
          "from", "in", "into", "of", "off", "on", "once",
          "onto", "out", "past", "rather", "since", "than", "till",
          "to", "until", "unto", "up", "with", "without",
          "all", "and", "any", "both", "but", "else", "if",
          "much", "not", "nor", "now", "or", "such", "very",
          "how", "what", "when", "whether", "where", "which", "who", "why",
          "its", "so", "that", "then", "there", "this",
          "are", "be", "can", "come", "could", "did", "do", "does",
          "get", "gets", "is", "may", "might", "must", "ought", "should", "will",
          "collection", "compute", "computes", "create", "creates",
          "form", "generate", "generates", "list", "make", "makes",
          "more", "one"
          };

          var builder = new StringBuilder();
          // The word boundaries restrict matches to whole words, so "an" on its own is removed
          // while the "an" inside "plan" is not.
          builder.Append(@"\b(");
          builder.Append(string.Join("|", formators));
          builder.Append(@")\b\s{0,1}");

          _formators = builder.ToString();
        }

        return _formators;
      }
    }

    /// <summary>
    /// Breaks a phrase into words given the supplied font and maximum width.
    /// Words that are too long are horizontally split.
    /// </summary>
    public static string[] BreakIntoWords(string phrase, Font font, float maximumWidth)
    {
      // Splits on spaces only, then walks from the last word back, halving any word wider than
      // maximumWidth at a syllable boundary and measuring both halves again.
      string[] words = phrase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      float[] widths = words.Convert(w => font.MeasureString(w).Width);

      for (int i = words.Length - 1; i >= 0; i--)
      {
        // HyphenateInTheMiddle returns false for a word with one syllable or none, so such a word
        // stays in the list even when too wide.
        if (widths[i] > maximumWidth && HyphenateInTheMiddle(words[i], out string pre, out string suf))
        {
          int p = i + 1;
          words[i] = pre;
          words = words.Insert(p, suf);
          widths = widths.Insert(p, 0);

          widths[i] = font.MeasureString(words[i]).Width;
          widths[p] = font.MeasureString(words[p]).Width;
          // Setting i to the suffix's index makes the loop's decrement land back on the prefix, so
          // the prefix is checked again and split further if still too wide; the suffix is not
          // revisited.
          i = p;
        }
      }

      return words;
    }

    /// <summary>
    /// Breaks a string down into lines, to be used when rendering individual lines on a panel.
    /// </summary>
    public static string[] BreakWordsIntoLines(string phrase, Font font, float maximumWidth)
    {
      // Syllables are only added while the line stays this many units under maximumWidth, which
      // leaves room for the "-" appended when a word is broken.
      const float WIDTH_EPSILON = 4.0f;

      var allWords = phrase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      var lines = new List<string>();

      float space = font.MeasureString(" ").Width;
      // The width of "abcd" sets two thresholds: a word narrower than 1.5 times it is never split,
      // and a line with less than this width left is closed instead of receiving a hyphenated
      // part.
      float dash = font.MeasureString("abcd").Width;

      float currentWidth = 0;
      string currentLine = string.Empty;

      for (int i = 0; i < allWords.Length; i++)
      {
        float wordWidth = font.MeasureString(allWords[i]).Width;

        // FIRST, if it fits on the current line, it goes there
        if (currentWidth + wordWidth <= maximumWidth)
        {
          // Each placed word carries a trailing space in both the text and the width; Trim removes
          // it when the line is stored.
          currentLine += allWords[i] + " ";
          currentWidth += wordWidth + space;
          continue;
        }

        // SECOND, if there is no room for a hyphenated part, start a new line
        if (currentWidth + dash > maximumWidth || wordWidth < dash * 1.5f)
        {
          if (!string.IsNullOrEmpty(currentLine))
            lines.Add(currentLine.Trim());

          // A word that fits on an empty line starts the next line; a word wider than the whole
          // line is split by syllables starting from an empty line.
          if (wordWidth <= maximumWidth)
          {
            currentLine = allWords[i] + " ";
            currentWidth = wordWidth + space;
            continue;
          }
          else
          {
            currentLine = string.Empty;
            currentWidth = 0;
          }
        }

        // THIRD, run the more expensive heuristic for line segmentation
        string[] seg = Syllabify(allWords[i]);
        // Greedy fill: syllables join the current line until the next would pass maximumWidth
        // minus the epsilon, then the line ends with "-" and that syllable opens the next line;
        // one syllable wider than the line is still placed whole.
        for (int j = 0; j < seg.Length; j++)
        {
          float width = font.MeasureString(seg[j]).Width;
          if (currentWidth + width < maximumWidth - WIDTH_EPSILON)
          {
            currentLine += seg[j];
            currentWidth += width;
          }
          else
          {
            // NOTE: We can safely use the - character here, because this algorithm must have activated because such seg length
            // was very short, and the - character is very slender
            currentLine += "-";
            lines.Add(currentLine.Trim());
            currentLine = seg[j];
            currentWidth = width;
          }
        }

        // The space after a split word's last syllable keeps it apart from the following word.
        currentLine += " ";
        currentWidth += space;
      }

      // Flushes the last partial line; an empty or all-space phrase returns an empty array.
      if (!string.IsNullOrEmpty(currentLine))
        lines.Add(currentLine.Trim());

      return lines.ToArray();
    }

    /// <summary>
    /// Builds the prefix from whole syllables until the next one would pass half the word's length,
    /// adds "-" and joins the rest into the suffix. Example: if the nine letters of "hyphenate"
    /// come back as "hy","phen","ate", the threshold is 4, giving prefix "hy-" and suffix
    /// "phenate".
    /// </summary>
    private static bool HyphenateInTheMiddle(string word, out string prefix, out string suffix)
    {
      string[] seg = Syllabify(word);
      if (seg.IsNullOrEmpty() || seg.Length == 1)
      {
        prefix = word;
        suffix = String.Empty;
        return false;
      }

      int threshold = word.Length / 2;

      prefix = String.Empty;
      suffix = null;
      for (int i = 0; i < seg.Length; i++)
      {
        if (suffix != null)
        {
          suffix += seg[i];
          continue;
        }

        if (prefix.Length + seg[i].Length > threshold)
        {
          prefix += "-";
          suffix = seg[i];
          continue;
        }

        prefix += seg[i];
      }

      return true;
    }

    /// <summary>
    /// The separator character used when splitting phrases into syllables.
    /// </summary>
    private const char Marker = '⟂';

    /// <summary>
    /// Cached <see cref="Hyphenator"/> object, kept to avoid multiple
    /// constructions when breaking text elements to lines.
    /// </summary>
    private static Hyphenator _hyphenator;

    /// <summary>
    /// Splits a phrase into syllables.
    /// </summary>
    public static string[] Syllabify(string text)
    {
      // Creates the US English hyphenator on first use and keeps it; creation is not synchronised.
      // The hyphenator inserts Marker at break points, so splitting on it gives one element per
      // syllable.
      if (_hyphenator == null)
        _hyphenator = new Hyphenator(new ResourceHyphenatePatternsLoader(HyphenatePatternsLanguage.EnglishUs), Marker.ToString(),
          5, 3, true, false);

      return _hyphenator.HyphenateText(text).Split(Marker);
    }

    /// <summary>
    /// ASCII letters and underscore only; accented letters are not accepted as variable-name
    /// characters.
    /// </summary>
    private static readonly HashSet<char> _alpha = new HashSet<char>("abcdefghijklmnopqrstuvwxyz_ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray());
    /// <summary>
    /// Digits are accepted anywhere except the first position of a name.
    /// </summary>
    private static readonly HashSet<char> _numeric = new HashSet<char>("0123456789".ToCharArray());

    /// <summary>
    /// Converts a text string into a variable name by replacing whitespace with the "_" symbol
    /// and removing all other invalid characters.
    /// </summary>
    public static string ToVariableName(this string text)
    {
      // Blank input gives an empty string rather than null.
      if (string.IsNullOrWhiteSpace(text))
        return string.Empty;

      char[] chars = text.ToCharArray();

      // Whitespace turns into '_' before filtering, so word breaks survive the removal of other
      // characters.
      for (int i = 0; i < chars.Length; i++)
        if (char.IsWhiteSpace(chars[i]))
          chars[i] = '_';

      // Compacts the array in place, with k as the write index that never passes i; a digit at
      // index 0 is dropped. Example: "my value 2" gives "my_value_2".
      int k = 0;
      for (int i = 0; i < chars.Length; i++)
        if (_alpha.Contains(chars[i]))
          chars[k++] = chars[i];
        else if (i > 0 && _numeric.Contains(chars[i]))
          chars[k++] = chars[i];

      Array.Resize(ref chars, k);

      string str = new string(chars);

      // Repeats until no "__" remains, since one Replace pass turns "___" into "__"; leading and
      // trailing underscores are kept.
      while (true)
      {
        string replace = str.Replace("__", "_");
        if (replace.Length == str.Length)
          break;

        str = replace;
      }

      return str;
    }

    /// <summary>
    /// Checks whether a string adheres to standard programming variable name formating.
    /// </summary>
    public static bool IsVariableName(this string text, out string message)
    {
      // Stops at the first offending character and reports it in message; a null message means the
      // name passed.
      if (text == null)
      {
        message = "Variable names may not be null strings.";
        return false;
      }

      if (text.Length == 0)
      {
        message = "Variable names may not be empty strings.";
        return false;
      }

      for (int i = 0; i < text.Length; i++)
      {
        if (_alpha.Contains(text[i])) continue;

        if (_numeric.Contains(text[i]))
        {
          if (i == 0)
          {
            message = $"Variable names may not start with a numeric character: '{text[i]}'.";
            return false;
          }
          continue;
        }

        if (char.IsWhiteSpace(text[i]))
          message = "Variable names may not contain whitespace characters.";
        else
          message = $"Variable names may not contain the '{text[i]}' character.";

        return false;
      }

      message = null;
      return true;
    }

    /// <summary>
    /// Replaces all sections of the input C# code marked as comments with spaces.
    /// </summary>
    public static string RemoveCsComments(this string code)
    {
      // Masks only comments while still tracking literals, so a "//" inside a string is not taken
      // as a comment; masked characters become spaces, which keeps the length and the position of
      // every other character.
      if (string.IsNullOrWhiteSpace(code))
        return code;

      return MaskCsCode(code, true, true, false, false).Apply(code, ' ');
    }

    /// <summary>
    /// Scans left to right; at each index the first pattern whose trigger matches masks from the
    /// trigger through its terminus, and scanning resumes after that block, so earlier patterns in
    /// the array take precedence.
    /// </summary>
    public static Mask MaskString(this string text, params MaskPattern[] patterns)
    {
      if (string.IsNullOrEmpty(text))
        return Mask.Empty;

      bool[] mask = new bool[text.Length];
      CharIndexer indexer = new CharIndexer(text);
      for (int i = 0; i < text.Length; i++)
      {
        foreach (MaskPattern pattern in patterns)
        {
          if (!pattern.EvaluateTrigger(indexer, i))
            continue;

          // The terminus search starts after the trigger, so a pattern whose terminal equals its
          // trigger, such as a quote, does not close on its own opening character.
          int terminus = pattern.EvaluateTerminus(indexer, i + pattern.Trigger.Length);
          // A terminus at or past the last character means the region runs to the end, so the rest
          // is masked and scanning stops.
          if (terminus >= text.Length - 1)
          {
            mask.SetAll(true, i, mask.Length - i);
            return new Mask(mask);
          }
          else
          {
            mask.SetAll(true, i, terminus - i + 1);
            // Jumping to the terminus lets the loop's increment resume just after the masked
            // block.
            i = terminus;
          }

          break;
        }
      }

      return new Mask(mask);
    }

    public static Mask MaskCsCode(this string code)
    {
      // Masks comments and all literal kinds.
      return MaskCsCode(code, true, true, true, true);
    }

    /// <summary>
    /// Classifies each character in one pass into the CSharpRangeType map and then keeps the
    /// categories selected by the flags; classifying everything regardless of flags keeps a "//"
    /// inside a string from being read as a comment even when strings are left unmasked.
    /// </summary>
    public static Mask MaskCsCode(this string code, bool lineComments, bool blockComments,
      bool charLiterals, bool stringLiterals)
    {
      if (string.IsNullOrEmpty(code))
        return Mask.Empty;

      CSharpRangeType[] map = new CSharpRangeType[code.Length];
      CharIndexer indexer = new CharIndexer(code); 

      for (int i = 0; i < code.Length; i++)
      {
        char chr0 = code[i];
        // The indexer returns '\0' past the end, so a lone '/' as the last character does not
        // throw.
        if (chr0 == '/' && indexer[i + 1] == '/')
        {
          int i1 = TrackLineCommentRange(indexer, i);
          map.SetAll(CSharpRangeType.LineComment, i, i1 - i + 1);
          i = i1;
        }
        else if (chr0 == '/' && indexer[i + 1] == '*')
        {
          int i1 = TrackBlockCommentRange(indexer, i);
          map.SetAll(CSharpRangeType.BlockComment, i, i1 - i + 1);
          i = i1;
        }
        else if (chr0 == '\'')
        {
          int i1 = TrackCharLiteralRange(indexer, i);
          map.SetAll(CSharpRangeType.CharLiteral, i, i1 - i + 1);
          i = i1;
        }
        else if (chr0 == '"')
        {
          // Looks one character back for a verbatim '@' or interpolated '$' so the prefix is
          // masked with the literal; at index 0 the indexer returns '\0' and neither applies.
          char chr1 = indexer[i - 1];
          if (chr1 == '@')
          {
            map[i - 1] = CSharpRangeType.VerbatimLiteral;
            int i1 = TrackVerbatimLiteralRange(indexer, i);
            map.SetAll(CSharpRangeType.VerbatimLiteral, i, i1 - i + 1);
            i = i1;
          }
          else
          {
            if (chr1 == '$')
              map[i - 1] = CSharpRangeType.StringLiteral;
            int i1 = TrackStringLiteralRange(indexer, i);
            map.SetAll(CSharpRangeType.StringLiteral, i, i1 - i + 1);
            i = i1;
          }
        }
      }

      return new Mask(MapToMask(map, lineComments, blockComments, charLiterals, stringLiterals));
    }

    private static int TrackCharLiteralRange(CharIndexer indexer, int index)
    {
      return TrackGenericLiteralRange(indexer, index, '\'');
    }

    private static int TrackStringLiteralRange(CharIndexer indexer, int index)
    {
      return TrackGenericLiteralRange(indexer, index, '"');
    }

    /// <summary>
    /// Returns the index of the closing terminator, stepping over backslash escapes; an
    /// unterminated literal stops before the line break, or at the last index at end of input.
    /// Example: for the six characters quote, x, backslash, quote, y, quote, starting at 0, the
    /// escaped quote is skipped and 5 comes back.
    /// </summary>
    private static int TrackGenericLiteralRange(CharIndexer indexer, int index, char terminator)
    {
      bool escape = false;
      for (int i = index + 1; i < indexer.Length; i++)
      {
        char chr = indexer[i];

        if (chr == '\r' || chr == '\n')
          return i - 1;

        if (escape)
          escape = false;
        else if (chr == terminator)
          return i;
        else if (chr == '\\')
          escape = true;
      }

      return indexer.Length - 1;
    }

    /// <summary>
    /// Verbatim literals escape a quote by doubling it, so a pair is skipped and only a single
    /// quote closes; line breaks do not end the literal.
    /// </summary>
    private static int TrackVerbatimLiteralRange(CharIndexer indexer, int index)
    {
      for (int i = index + 1; i < indexer.Length; i++)
        if (indexer[i] == '"')
          if (indexer[i + 1] == '"')
            i++;
          else
            return i;

      return indexer.Length - 1;
    }

    /// <summary>
    /// Ends just before the first '\r' or '\n', so the line break itself stays unmasked.
    /// </summary>
    private static int TrackLineCommentRange(CharIndexer indexer, int index)
    {
      for (int i = index + 2; i < indexer.Length; i++)
      {
        char chr = indexer[i];
        if (chr == '\r' || chr == '\n')
          return i - 1;
      }

      return indexer.Length - 1;
    }

    private static int TrackBlockCommentRange(CharIndexer indexer, int index)
    {
      for (int i = index + 2; i < indexer.Length; i++)
        if (indexer[i] == '*' && indexer[i + 1] == '/')
          return i + 1;

      return indexer.Length - 1;
    }

    /// <summary>
    /// VerbatimLiteral follows the string flag; any value outside the enum throws.
    /// </summary>
    private static bool[] MapToMask(CSharpRangeType[] map, bool maskLineComments, bool maskBlockComments,
    bool maskChars, bool maskStrings)
    {
      bool[] mask = new bool[map.Length];

      for (int i = 0; i < map.Length; i++)
      {
        switch (map[i])
        {
          case CSharpRangeType.None:
            break;

          case CSharpRangeType.LineComment:
            if (maskLineComments)
              mask[i] = true;
            break;

          case CSharpRangeType.BlockComment:
            if (maskBlockComments)
              mask[i] = true;
            break;

          case CSharpRangeType.CharLiteral:
            if (maskChars)
              mask[i] = true;
            break;

          case CSharpRangeType.StringLiteral:
          case CSharpRangeType.VerbatimLiteral:
            if (maskStrings)
              mask[i] = true;
            break;

          default:
            throw new InvalidOperationException("Invalid C# range type: " + map[i]);
        }
      }

      return mask;
    }

    /// <summary>
    /// A byte backing keeps the per-character map small; None, the default zero, marks ordinary
    /// code.
    /// </summary>
    private enum CSharpRangeType : byte
    {
      None,
      LineComment,
      BlockComment,
      CharLiteral,
      StringLiteral,
      VerbatimLiteral
    }

    /// <summary>
    /// Tries to parse an integer number from a string style.
    /// </summary>
    public static bool TryParseInteger(string text, bool allowSign, int startIndex, out int nextIndex,
      out BigInteger integer)
    {
      // On failure nextIndex is left one past startIndex and integer is zero.
      nextIndex = startIndex + 1;
      integer = new BigInteger();

      int index = startIndex;
      CharIndexer indexer = new CharIndexer(text);

      // An optional leading '+' or '-' is included in the substring passed to BigInteger.Parse.
      if (allowSign && indexer.SignAt(index))
        index++;

      bool found = false;
      // The bound includes text.Length, where DigitAt is false, so a number running to the end of
      // the text is still closed and parsed.
      for (; index <= text.Length; index++)
      {
        if (!indexer.DigitAt(index))
        {
          // A sign with no digits, or no digits at all, fails. Example: "x-42y" from index 1
          // parses -42 and sets nextIndex to 4.
          if (!found) return false;

          nextIndex = index;
          string s = text.Substring(startIndex, index - startIndex);
          integer = BigInteger.Parse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
          return true;
        }

        found = true;
      }

      throw new InvalidOperationException("Invalid line reached in Prose.TryParseInteger().");
    }

    /// <summary>
    /// Same scan using subscript digits and signs; the substring is converted back with
    /// UndoSubscript before parsing, so "₋₁₂" gives -12.
    /// </summary>
    public static bool TryParseIntegerSubscript(string text, bool allowSign, int startIndex,
      out int nextIndex, out BigInteger integer)
    {
      nextIndex = startIndex + 1;
      integer = new BigInteger();

      int index = startIndex;
      CharIndexer indexer = new CharIndexer(text);
      if (allowSign && indexer.SignAt(index, false, true, false))
        index++;

      while (index <= text.Length)
      {
        if (!indexer.DigitAt(index, false, true, false))
        {
          nextIndex = index;
          string s = text.Substring(startIndex, index - startIndex);
          integer = BigInteger.Parse(UndoSubscript(s), NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
          return true;
        }

        index++;
      }

      throw new InvalidOperationException("Invalid line reached in Prose.TryParseIntegerSubscript().");
    }

    /// <summary>
    /// Superscript counterpart used for exponents after "10", as in "10⁻³"; UndoSuperscript turns
    /// "⁻³" into "-3" before BigInteger.Parse.
    /// </summary>
    public static bool TryParseIntegerSuperscript(string text, bool allowSign, int startIndex,
      out int nextIndex, out BigInteger integer)
    {
      nextIndex = startIndex + 1;
      integer = new BigInteger();

      int index = startIndex;
      CharIndexer indexer = new CharIndexer(text);
      if (allowSign && indexer.SignAt(index, false, false, true))
        index++;

      bool found = false;
      while (index <= text.Length)
      {
        if (!indexer.DigitAt(index, false, false, true))
        {
          if (!found) return false;

          nextIndex = index;
          string s = text.Substring(startIndex, index - startIndex);
          integer = BigInteger.Parse(UndoSuperscript(s), NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
          return true;
        }

        found = true;
        index++;
      }

      throw new InvalidOperationException("Invalid line reached in Prose.TryParseIntegerSuperscript().");
    }

    /// <summary>
    /// Reads an optional sign and integer part, an optional '.' fraction, then an optional exponent
    /// written either as 'e' or 'E' with an integer or as '*', '·' or '×' followed by "10" and
    /// superscript digits; endIndex ends one past the last consumed character.
    /// </summary>
    public static bool TryParseNumber(string text, int startIndex, out int endIndex, out object number)
    {
      // FormattableString.Invariant formats the BigInteger pieces with invariant culture, so the
      // '.' and 'E' in the rebuilt text parse whatever the current culture is.
      double ParseInvariant(FormattableString notation)
      {
        return double.Parse(FormattableString.Invariant(notation), NumberStyles.Float,
          NumberFormatInfo.InvariantInfo);
      }

      number = null;
      BigInteger mantissaInteger = BigInteger.Zero;
      // MinusOne means no fraction was read; ToNumber checks its sign to choose integer or
      // floating output.
      BigInteger mantissaDecimal = BigInteger.MinusOne;
      BigInteger exponentInteger = BigInteger.Zero;
      string mantissaIntegerText = string.Empty;
      string mantissaDecimalText = string.Empty;

      // Integers without a negative exponent stay exact and go through Simplify, while fractions
      // and negative exponents are parsed as double. Example: "12e3" gives 12 times 10 cubed as an
      // integer, "12e-3" the double 0.012, and "1.5e2" the double 150.
      object ToNumber()
      {
        if (mantissaDecimal < 0)
        {
          // A zero integer mantissa without a fraction returns the boxed int 0 whatever the
          // exponent.
          if (mantissaInteger == 0)
            return 0;

          if (exponentInteger < 0)
            return ParseInvariant($"{mantissaInteger}E{exponentInteger}");

          if (exponentInteger == 0)
            return mantissaInteger.Simplify();

          return (mantissaInteger * BigInteger.Pow(10, (int)exponentInteger)).Simplify();
        }

        if (exponentInteger == 0)
          return ParseInvariant($"{mantissaIntegerText}.{mantissaDecimalText}");

        return ParseInvariant($"{mantissaIntegerText}.{mantissaDecimalText}E{exponentInteger}");
      }
      
      if (!TryParseInteger(text, true, startIndex, out endIndex, out mantissaInteger))
        return false;

      mantissaIntegerText = text.Substring(startIndex, endIndex - startIndex);
      CharIndexer indexer = new CharIndexer(text);
      
      // A '.' not followed by digits ends the number before the dot: "7." yields 7 with endIndex
      // on the dot.
      if (indexer[endIndex] == '.')
        if (!TryParseInteger(text, false, endIndex + 1, out int i2,
          out mantissaDecimal))
        {
          number = mantissaInteger.Simplify();
          return true;
        }
        else
        {
          // Fraction digits are kept as text so leading zeros survive; as an integer, "05" would
          // lose its zero.
          mantissaDecimalText = text.Substring(endIndex + 1, i2 - endIndex - 1);
          endIndex = i2;
        }

      // An 'e' without a valid integer after it is not consumed: endIndex stays on it and the
      // exponent stays zero.
      if (indexer[endIndex] == 'e' || indexer[endIndex] == 'E')
      {
        if (TryParseInteger(text, true, endIndex + 1, out int i4,
          out exponentInteger))
          endIndex = i4;
        number = ToNumber();
        return true;
      }

      // The multiplication form needs "10" directly after the symbol and a superscript exponent,
      // so "2×10³" gives 2000, while "2×10" yields 2 with endIndex on the '×'.
      if (indexer[endIndex] == '*' || indexer[endIndex] == '·' || indexer[endIndex] == '×')
      {
        if (indexer[endIndex + 1] == '1' && indexer[endIndex + 2] == '0')
        {
          if (TryParseIntegerSuperscript(text, true, endIndex + 3, out int i6,
            out exponentInteger))
            endIndex = i6;
          number = ToNumber();
          return true;
        }
      }

      number = ToNumber();
      return true;
    }

    /// <summary>
    /// Unboxes an int, double or BigInteger result; BigInteger is converted to double, so very
    /// large integers lose precision, and any other result type reports failure with NaN.
    /// </summary>
    public static bool TryParseNumber(string text, int startIndex, out int endIndex, out double number)
    {
      if (!TryParseNumber(text, startIndex, out endIndex, out object num))
      {
        number = double.NaN;
        return false;
      }

      if (num is double)
      {
        number = (double)num;
      }
      else if (num is int)
      {
        number = (int)num;
      }
      else if (num is BigInteger)
      {
        number = (double)(BigInteger)num;
      }
      else
      {
        number = double.NaN;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Attempts to parse a point from a text fragment.
    /// </summary>
    /// <param name="text">The text to parse.</param>
    /// <param name="startIndex">The character index where the point starts in the text.</param>
    /// <param name="endIndex">The character index indicating where the point ended,
    /// if parsing was successful.</param>
    /// <param name="point">The point that was parsed.</param>
    /// <returns>True on success, false on failure.</returns>
    /// <remarks>
    /// Format is of the form "(x,y)" or just "x,y".
    /// </remarks>
    public static bool TryParsePoint(string text, int startIndex, out int endIndex, out Point3d point)
    {
      // On failure endIndex stays one past startIndex and point stays at the origin.
      endIndex = startIndex + 1;
      point = Point3d.Origin;

      CharIndexer indexer = new CharIndexer(text);

      int index = startIndex;
      int terminus = text.Length;

      // Skip whitespaces.
      for (; index <= terminus; index++)
      {
        char chr = indexer[index];
        if (char.IsWhiteSpace(chr)) continue;

        // An opening round, square or curly bracket limits parsing to its matching closer found by
        // FindMatchingBrace, and an unmatched bracket fails; without a bracket terminus stays at
        // the text length.
        if (chr == '(')
        {
          terminus = text.FindMatchingBrace(index + 1, '(', ')');
          if (terminus < 0)
            return false;

          index++;
        }
        else if (chr == '[')
        {
          terminus = text.FindMatchingBrace(index + 1, '[', ']');
          if (terminus < 0)
            return false;

          index++;
        }
        else if (chr == '{')
        {
          terminus = text.FindMatchingBrace(index + 1, '{', '}');
          if (terminus < 0)
            return false;

          index++;
        }

        // The loop ends at the first non-whitespace character whether or not it was a bracket.
        break;
      }

      for (; index < terminus; index++)
        if (!char.IsWhiteSpace(indexer[index]))
          break;

      if (!Prose.TryParseNumber(text, index, out int i2, out double x))
        return false;

      for (; i2 < terminus; i2++)
        if (!char.IsWhiteSpace(indexer[i2]))
          break;

      // A comma is required between x and y; past the end the indexer reads '\0', so a missing
      // comma fails instead of throwing.
      if (indexer[i2++] != ',')
        return false;

      for (; i2 < terminus; i2++)
        if (!char.IsWhiteSpace(indexer[i2]))
          break;

      if (!Prose.TryParseNumber(text, i2, out int i3, out double y))
        return false;

      // Two values already make a successful point; z is optional. Example: "1,2" gives (1,2,0)
      // with endIndex 3.
      endIndex = i3;
      point = new Point3d(x, y, 0);

      for (; i3 < terminus; i3++)
        if (!char.IsWhiteSpace(indexer[i3]))
          break;

      // A third value is read only after a second comma; for a bracketed point endIndex then moves
      // to one past terminus, otherwise it ends after z.
      if (indexer[i3++] == ',')
      {
        for (; i3 < terminus; i3++)
          if (!char.IsWhiteSpace(indexer[i3]))
            break;

        if (Prose.TryParseNumber(text, i3, out int i4, out double z))
        {
          if (terminus < text.Length)
            endIndex = terminus + 1;
          else
            endIndex = i4;

          point = new Point3d(x, y, z);
        }
      }

      return true;
    }

    /// <summary>
    /// Converts a wildcard string to a regex pattern that can be used in a .NET RegEx.
    /// The wildcard "#" is used to stand in for a number and can include thousand separators.
    /// </summary>
    public static string ConvertWildcardToRegex(string wildcardPattern,
      string decimalSeparator = ".", string thousandSeparator = ",")
    {
      // Escapes the whole pattern, then turns the escaped '*', '?' and '#' back into regex for any
      // run, any single character, and a signed number with optional grouped thousands and
      // decimals; the anchors make the match cover the whole input. Example: "v#" matches
      // "v1,234.5" and "v-7".
      var decSep = Regex.Escape(decimalSeparator.ToString());
      var thouSep = Regex.Escape(thousandSeparator.ToString());
      var wild = Regex.Escape(wildcardPattern);
      // Separators are escaped so a '.' decimal separator matches only a literal dot and not any
      // character.
      var num = @"[+-]?(?:\d{1,3}(?:" + thouSep + @"\d{3})*|\d+)(?:" + decSep + @"\d+)?";

      return "^" + wild
        .Replace("\\*", ".*")
        .Replace("\\?", ".")
        .Replace("\\#", num) + "$";
    }

    /// <summary>
    /// Converts a wildcard string to a regex pattern that can be used in a .NET RegEx.
    /// The wildcard "#" is used to stand in for a number and can include thousand separators.
    /// </summary>
    public static string ConvertWildcardToRegexWithGroups(string wildcardPattern,
      string decimalSeparator = ".", string thousandSeparator = ",")
    {
      // Same conversion, but each wildcard becomes one capturing group, numbered in the order the
      // wildcards appear; the number pattern uses non-capturing groups inside so it adds just one
      // group.
      var decSep = Regex.Escape(decimalSeparator.ToString());
      var thouSep = Regex.Escape(thousandSeparator.ToString());
      var wild = Regex.Escape(wildcardPattern);
      var num = @"([+-]?(?:\d{1,3}(?:" + thouSep + @"\d{3})*|\d+)(?:" + decSep + @"\d+)?)";

      return "^" + wild
        .Replace("\\*", "(.*)")
        .Replace("\\?", "(.)")
        .Replace("\\#", num) + "$";
    }

    /// <summary>
    /// Writes an element into a JSON string without affecting it's other elements.
    /// </summary>
    public static string WriteToJson(string json, string name, string value)
    {
      // Parses the whole object, sets or replaces the named property with a string value and
      // serialises again with Json.NET's default indented layout, so the input's formatting is not
      // kept; input that is not a JSON object throws from JObject.Parse.
      var root = JObject.Parse(json);
      root[name] = value;
      return root.ToString();
    }

    /// <summary>
    /// Reads an element from a JSON string.
    /// </summary>
    public static string ReadFromJson(string json, string name)
    {
      // A missing property or a JSON null gives an empty string instead of null.
      var root = JObject.Parse(json);
      if (!root.ContainsKey(name))
        return string.Empty;

      return root[name].ToObject<string>() ?? string.Empty;
    }

    /// <summary>
    /// Chooses where ComposeSequence cuts output longer than its limit: inside the text at the end
    /// or start, at whole elements at the end or start, or by dropping elements before the last so
    /// the final element stays visible.
    /// </summary>
    public enum SequenceTrimming
    {
      TrimAtLastCharacter,
      TrimAtLastElement,
      TrimAtFirstCharacter,
      TrimAtFirstElement,
      TrimAtPenultimateElement
    }

    public class SequenceSymbols
    {
      /// <summary>
      /// Defaults to no prefix or suffix, a comma separator and an ellipsis as the trimming marker.
      /// </summary>
      public SequenceSymbols() : this(string.Empty, string.Empty, ",", "…")
      {
      }

      public SequenceSymbols(string prefix, string suffix, string separator, string trimming)
      {
        // Null symbols become empty strings, so the composers can take lengths without null
        // checks.
        Prefix = prefix ?? string.Empty;
        Suffix = suffix ?? string.Empty;
        Separator = separator ?? string.Empty;
        Trimming = trimming ?? string.Empty;
      }

      public string Prefix { get; }
      public string Suffix { get; }
      public string Separator { get; }
      public string Trimming { get; }
    }

    public static string ComposeSequence<T>(IList<T> list, Func<T, string> formatter, SequenceTrimming trimming,
      SequenceSymbols symbols = null, int limit = int.MaxValue)
    {
      if (symbols == null)
        symbols = new SequenceSymbols();

      // The limit counts every character of the result, prefix and suffix included, so it must at
      // least fit them.
      if (limit < symbols.Prefix.Length + symbols.Suffix.Length)
        throw new ArgumentException("Limit may not be less than the combined prefix+suffix length.");

      // An empty list yields only prefix and suffix, whatever the trimming.
      if (list.Count == 0)
        return symbols.Prefix + symbols.Suffix;

      // int.MaxValue means no limit, so the trimming mode is ignored.
      if (limit == int.MaxValue)
        return ComposeSequenceWithoutLimit(list, formatter, symbols);

      switch (trimming)
      {
        case SequenceTrimming.TrimAtLastCharacter:
          return ComposeSequenceTrimLastChar(list, formatter, symbols, limit);

        case SequenceTrimming.TrimAtLastElement:
          return ComposeSequenceTrimLastElement(list, formatter, symbols, limit);

        case SequenceTrimming.TrimAtFirstCharacter:
          return ComposeSequenceTrimFirstChar(list, formatter, symbols, limit);

        case SequenceTrimming.TrimAtFirstElement:
          return ComposeSequenceTrimFirstElement(list, formatter, symbols, limit);

        case SequenceTrimming.TrimAtPenultimateElement:
          return ComposeSequenceTrimPenultimateElement(list, formatter, symbols, limit);

        default:
          throw new ArgumentOutOfRangeException(nameof(trimming), trimming, null);
      }
    }

    /// <summary>
    /// Joins the formatted items with the separator between them; formatter runs once per item.
    /// </summary>
    private static string ComposeSequenceWithoutLimit<T>(IEnumerable<T> list, Func<T, string> formatter, SequenceSymbols symbols)
    {
      StringBuilder stringBuilder = new StringBuilder();

      stringBuilder.Append(symbols.Prefix);

      bool isFirst = true;

      foreach (T item in list)
      {
        if (!isFirst)
          stringBuilder.Append(symbols.Separator);

        stringBuilder.Append(formatter(item));

        isFirst = false;
      }

      stringBuilder.Append(symbols.Suffix);

      return stringBuilder.ToString();
    }

    /// <summary>
    /// Appends elements until the text reaches the room left after prefix and suffix, then cuts it
    /// to that room minus the marker length and appends the marker. Example: items 1 to 5,
    /// separator ",", marker "…" and limit 6 give "1,2,3…".
    /// </summary>
    private static string ComposeSequenceTrimLastChar<T>(IEnumerable<T> list, Func<T, string> formatter, SequenceSymbols symbols, int limit)
    {
      limit -= symbols.Prefix.Length + symbols.Suffix.Length;

      StringBuilder subText = new StringBuilder();
      bool isFirst = true;

      foreach (T item in list)
      {
        if (!isFirst)
          subText.Append(symbols.Separator);

        subText.Append(formatter(item));

        isFirst = false;

        if (subText.Length >= limit)
        {
          subText.Length = limit - symbols.Trimming.Length;
          subText.Append(symbols.Trimming);
          break;
        }
      }

      return symbols.Prefix + subText + symbols.Suffix;
    }

    /// <summary>
    /// Builds from the last element backwards by inserting at the front; once the room is reached
    /// it removes surplus from the front and overwrites the first characters with the marker.
    /// Example: items 1 to 5 with limit 6 give "…3,4,5".
    /// </summary>
    private static string ComposeSequenceTrimFirstChar<T>(IList<T> list, Func<T, string> formatter, SequenceSymbols symbols, int limit)
    {
      limit -= symbols.Prefix.Length + symbols.Suffix.Length;

      StringBuilder subText = new StringBuilder();
      bool isFirst = true;

      for (int i = list.Count - 1; i >= 0; i--)
      {
        if (!isFirst)
          subText.Insert(0, symbols.Separator);

        isFirst = false;

        T item = list[i];
        string str = formatter(item);

        subText.Insert(0, str);

        if (subText.Length >= limit)
        {
          subText.Remove(0, subText.Length - limit);

          for (int j = 0; j < symbols.Trimming.Length; j++)
            subText[j] = symbols.Trimming[j];

          break;
        }
      }

      return symbols.Prefix + subText + symbols.Suffix;
    }

    /// <summary>
    /// Drops whole elements instead of cutting inside one: the element that overflows is removed
    /// and the marker added, and if the marker still does not fit, the marker, the trailing
    /// separator and the previous element go too before the marker is added again. Example: items 1
    /// to 5 with limit 6 give "1,2,…".
    /// </summary>
    private static string ComposeSequenceTrimLastElement<T>(IEnumerable<T> list, Func<T, string> formatter, SequenceSymbols symbols, int limit)
    {
      limit -= symbols.Prefix.Length + symbols.Suffix.Length;

      Sequence subText = new Sequence(symbols);

      foreach (T item in list)
      {
        string str = formatter(item);

        if (!subText.IsEmpty)
          subText.AddSeparator();
        subText.AddElement(str);

        // TOO_REMOVED
        if (subText.Length > limit)
        {
          subText.PopElement();
          subText.AddTrimming();

          // OVERBOARD
          if (subText.Length > limit)
          {
            subText.PopTrimming();
            subText.PopSeparator();
            subText.PopElement();
            subText.AddTrimming();
          }

          break;
        }
      }

      return symbols.Prefix + subText.ToStringForwards() + symbols.Suffix;
    }

    /// <summary>
    /// Same element-wise trimming walking from the last item back; the stack is read newest first,
    /// so the marker lands at the front. Example: items 1 to 5 with limit 6 give "…,4,5".
    /// </summary>
    private static string ComposeSequenceTrimFirstElement<T>(IList<T> list, Func<T, string> formatter, SequenceSymbols symbols, int limit)
    {
      limit -= symbols.Prefix.Length + symbols.Suffix.Length;

      Sequence subText = new Sequence(symbols);

      for (int i = list.Count - 1; i >= 0; i--)
      {
        T item = list[i];
        string str = formatter(item);

        if (!subText.IsEmpty)
          subText.AddSeparator();
        subText.AddElement(str);

        // TOO_REMOVED
        if (subText.Length > limit)
        {
          subText.PopElement();
          subText.AddTrimming();

          // OVERBOARD
          if (subText.Length > limit)
          {
            subText.PopTrimming();
            subText.PopSeparator();
            subText.PopElement();
            subText.AddTrimming();
          }

          break;
        }
      }

      return symbols.Prefix + subText.ToStringBackwards() + symbols.Suffix;
    }

    /// <summary>
    /// Fills from the front like TrimLastElement, but on overflow appends the marker, a separator
    /// and the last element, removing earlier elements until that tail fits. Example: items 1 to 9
    /// with limit 10 give "1,2,3,…,9".
    /// </summary>
    private static string ComposeSequenceTrimPenultimateElement<T>(IList<T> list, Func<T, string> formatter, SequenceSymbols symbols, int limit)
    {
      int sublimit = limit - (symbols.Prefix.Length + symbols.Suffix.Length);

      Sequence subText = new Sequence(symbols);

      for (int i = 0; i < list.Count; i++)
      {
        T item = list[i];
        string str = formatter(item);

        if (!subText.IsEmpty)
          subText.AddSeparator();
        subText.AddElement(str);

        // TOO_REMOVED
        if (subText.Length > sublimit)
        {
          subText.PopElement();

          // After removing the overflowing element, text still longer than the room plus the
          // marker also loses its trailing separator and previous element.
          if (subText.Length > sublimit + symbols.Trimming.Length)
          {
            subText.PopSeparator();
            subText.PopElement();
          }

          string back = symbols.Trimming + symbols.Separator + formatter(list[list.Count - 1]);

          while (subText.Length + back.Length > sublimit)
          {
            subText.PopSeparator();
            subText.PopElement();

            // Nothing left in front of the tail means even marker plus last element cannot fit, so
            // plain end trimming is used instead.
            if (subText.Length == 0)
              return ComposeSequenceTrimLastElement(list, formatter, symbols, limit);
          }

          return symbols.Prefix + subText.ToStringForwards() + back + symbols.Suffix;
        }
      }

      // Reached only when every element fit within the room.
      return symbols.Prefix + subText.ToStringForwards() + symbols.Suffix;
    }

    /// <summary>
    /// Stack of text pieces tagged 0 for separator, 1 for trimming marker and 2 for element, with a
    /// running character count; the Pop methods remove the top piece only when its tag matches.
    /// </summary>
    private class Sequence
    {
      private readonly SequenceSymbols _symbols;
      private readonly Stack<string> _text;
      private readonly Stack<byte> _type;

      public Sequence(SequenceSymbols symbols)
      {
        _symbols = symbols ?? throw new ArgumentNullException(nameof(symbols));
        _text = new Stack<string>();
        _type = new Stack<byte>();
        Length = 0;
      }

      public bool IsEmpty => _text.Count == 0;
      public int Length { get; private set; }

      #region adding items
      public void AddSeparator() => Add(0, _symbols.Separator);
      public void AddTrimming() => Add(1, _symbols.Trimming);
      public void AddElement(string text) => Add(2, text);

      private void Add(byte type, string text)
      {
        _type.Push(type);
        _text.Push(text);
        Length += text.Length;
      }
      #endregion

      #region removing items
      public void PopSeparator() => Pop(0);

      public void PopTrimming() => Pop(1);

      public void PopElement() => Pop(2);

      /// <summary>
      /// An empty stack or a top piece of another tag leaves the sequence unchanged rather than
      /// throwing.
      /// </summary>
      private void Pop(byte type)
      {
        if (_text.Count == 0)
          return;

        if (_type.Peek() == type)
        {
          Length -= _text.Pop().Length;
          _type.Pop();
        }
      }
      #endregion

      #region building
      /// <summary>
      /// A stack enumerates newest first, so the copy is reversed to restore insertion order.
      /// </summary>
      public string ToStringForwards()
      {
        string[] strings = new string[_text.Count];
        _text.CopyTo(strings, 0);
        Array.Reverse(strings);
        return string.Concat(strings);
      }

      /// <summary>
      /// Newest first is the display order for sequences built from the back of the list.
      /// </summary>
      public string ToStringBackwards()
      {
        return string.Concat(_text);
      }
      #endregion
    }

    /// <summary>
    /// Immutable array of text elements from StringInfo, so a letter with combining marks or a
    /// surrogate pair is one item and indices count visible characters rather than UTF-16 code
    /// units.
    /// </summary>
    public sealed class Graphemes
    {
      #region statics
      /// <summary>
      /// Shared empty instance; TextWithCaret falls back to it when given no graphemes.
      /// </summary>
      private static readonly Graphemes _empty = new Graphemes(Array.Empty<string>());
      public static Graphemes Empty => _empty;
      #endregion

      private readonly string[] _s;

      public Graphemes(string text)
      {
        if (string.IsNullOrEmpty(text))
        {
          _s = Array.Empty<string>();
          return;
        }

        // A string never has more text elements than chars, so text.Length is enough as an upper
        // bound, and the array is shrunk to the real count afterwards.
        _s = new string[text.Length];

        int index = 0;
        var enumerator = StringInfo.GetTextElementEnumerator(text);
        while (enumerator.MoveNext())
          _s[index++] = (string)enumerator.Current;

        Array.Resize(ref _s, index);
      }

      /// <summary>
      /// Wraps the given array directly without copying it.
      /// </summary>
      private Graphemes(string[] array)
      {
        _s = array;
      }

      public int Length => _s.Length;

      public override string ToString()
      {
        var builder = new StringBuilder();
        foreach(string s in _s)
          builder.Append(s);

        return builder.ToString();
      }

      #region indexing
      /// <summary>
      /// Out-of-range indices give an empty string instead of throwing; the transition scans in
      /// TextWithCaret read one position beyond either end and rely on this.
      /// </summary>
      public string this[int index]
      {
        get
        {
          if (index < 0) return string.Empty;
          if (index >= Length) return string.Empty;

          return _s[index];
        }
      }

      /// <summary>
      /// True when one element spans several chars, such as a surrogate pair or a letter with a
      /// combining accent.
      /// </summary>
      public bool IsComplexGlyph(int index)
      {
        if (index < 0) return false;
        if (index >= Length) return false;

        return _s[index].Length > 1;
      }
      #endregion

      #region adding
      /// <summary>
      /// An empty prefix returns this instance; the prefix is segmented on its own and its elements
      /// are placed before the existing ones.
      /// </summary>
      public Graphemes Prepend(string prefix)
      {
        if (string.IsNullOrEmpty(prefix))
          return this;

        var text = new Graphemes(prefix);

        if (_s.Length == 0)
          return text;

        return new Graphemes(text._s.Append(_s));
      }

      public Graphemes Append(string suffix)
      {
        if (string.IsNullOrEmpty(suffix))
          return this;

        var text = new Graphemes(suffix);

        if (_s.Length == 0)
          return text;

        return new Graphemes(_s.Append(text._s));
      }

      /// <summary>
      /// index is clamped to 0..Length, so a negative index prepends and an index past the end
      /// appends.
      /// </summary>
      public Graphemes Insert(string infix, int index)
      {
        if (string.IsNullOrEmpty(infix))
          return this;

        var text = new Graphemes(infix);

        if (_s.Length == 0)
          return text;

        index = index.Clip(0, Length);
        return new Graphemes(_s.Insert(index, text._s));
      }

      /// <summary>
      /// Sorts the two ends, so a negative length counts backwards from index, clamps both into the
      /// text and splices the segmented infix between the kept slices; DeleteBefore uses this with
      /// an empty infix and length 1 to remove one grapheme.
      /// </summary>
      public Graphemes Replace(string infix, int index, int length)
      {
        int i0 = index;
        int i1 = index + length;
        Maths.Sort(ref i0, ref i1);

        i0 = i0.Clip(0, Length);
        i1 = i1.Clip(0, Length);

        var array = _s.Slice(0, i0);
        if (!string.IsNullOrEmpty(infix))
        {
          var grapheme = new Graphemes(infix);
          array = array.Append(grapheme._s);
        }

        array = array.Append(_s.Slice(i1, Length));
        return new Graphemes(array);
      }
      #endregion
    }

    /// <summary>
    /// Immutable editing state: text as graphemes, a caret between graphemes from 0 to Length, and
    /// a signed Block length measured from the caret, negative when the selection lies to the left.
    /// </summary>
    public sealed class TextWithCaret : IEquatable<TextWithCaret>
    {
      #region statics
      /// <summary>
      /// Creates a new empty instance on each access; null text becomes empty graphemes.
      /// </summary>
      public static TextWithCaret Empty => new TextWithCaret((string)null);
      #endregion     

      #region fields
      private readonly Graphemes _g;
      #endregion

      #region construction
      /// <summary>
      /// int.MaxValue is clamped to the end, so a new text starts with its caret after the last
      /// grapheme.
      /// </summary>
      public TextWithCaret(string text)
        : this(new Graphemes(text), int.MaxValue, 0)
      {
      }

      public TextWithCaret(string text, int caret, int block)
        : this(new Graphemes(text), caret, block)
      {
      }

      /// <summary>
      /// Caret is clamped into the text and Block is clamped so Caret plus Block also stays inside:
      /// caret 2 with block 10 on five graphemes gives block 3, and block -10 gives -2.
      /// </summary>
      private TextWithCaret(Graphemes graphemes, int caret, int block)
      {
        _g = graphemes ?? Graphemes.Empty;
        Text = _g.ToString();
        Caret = caret.Clip(0, _g.Length);

        int end = (Caret + block).Clip(0, _g.Length);
        Block = end - Caret;
      }
      #endregion

      #region operators
      /// <summary>
      /// Reference equality first, then null checks, so two nulls are equal and null never equals
      /// an instance; otherwise Equals compares text, caret and block.
      /// </summary>
      public static bool operator ==(TextWithCaret a, TextWithCaret b)
      {
        if (ReferenceEquals(a, b))
          return true;

        if (a is null || b is null)
          return false;

        return a.Equals(b);
      }

      public static bool operator !=(TextWithCaret a, TextWithCaret b)
      {
        if (ReferenceEquals(a, b))
          return false;

        if (a is null || b is null)
          return true;

        return !a.Equals(b);
      }

      /// <summary>
      /// Inserts '‸' at the caret, so caret 2 in "abc" prints "ab‸c"; the selection is not shown.
      /// </summary>
      public override string ToString()
      {
        StringBuilder builder = new StringBuilder();
        
        for (int i = 0; i < _g.Length; i++)
        {
          if (i == Caret)
            builder.Append('‸');

          builder.Append(_g[i]);
        }

        if (Caret >= _g.Length)
          builder.Append('‸');

        return builder.ToString();
      }

      /// <summary>
      /// Built from the same three values Equals compares, so equal instances hash alike.
      /// </summary>
      public override int GetHashCode()
      {
        return (Text + Caret.ToString() + Block.ToString()).GetHashCode();
      }

      public override bool Equals(object obj)
      {
        return obj is TextWithCaret text && Equals(text);
      }

      /// <summary>
      /// The cheap integer checks run before the ordinal text comparison.
      /// </summary>
      public bool Equals(TextWithCaret other)
      {
        if (Caret != other.Caret || Block != other.Block)
          return false;

        return string.Equals(Text, other.Text, StringComparison.Ordinal);
      }
      #endregion

      public string Text { get; }

      public int Length => _g.Length;

      /// <summary>
      /// Joins graphemes from BlockStart up to BlockEnd, so the direction of the selection does not
      /// matter.
      /// </summary>
      public string SelectedText
      {
        get
        {
          if (Block == 0)
            return string.Empty;

          StringBuilder builder = new StringBuilder();

          for (int i = BlockStart; i < BlockEnd; i++)
            builder.Append(_g[i]);

          return builder.ToString();
        }
      }

      private string GraphemeAt(int index) => _g[index];

      public int Caret { get; }
      public int Block { get; }

      public bool IsEmpty => string.IsNullOrEmpty(Text);

      /// <summary>
      /// Orders the two ends, so a leftward selection gives the same range as the equivalent
      /// rightward one.
      /// </summary>
      public int BlockStart => Math.Min(Caret, Caret + Block);
      public int BlockEnd => Math.Max(Caret, Caret + Block);

      /// <summary>
      /// Half-open test: the grapheme at BlockEnd is outside, since the block covers the graphemes
      /// before it.
      /// </summary>
      public bool IsCharacterInBlock(int characterIndex)
      {
        return characterIndex >= BlockStart && characterIndex < BlockEnd;
      }

      /// <summary>
      /// Caret positions lie between graphemes, so both ends of the block count as inside.
      /// </summary>
      public bool IsPositionInBlock(int caretPosition)
      {
        return caretPosition >= BlockStart && caretPosition <= BlockEnd;
      }

      #region caret moving
      /// <summary>
      /// Without modifiers a selection collapses to its left edge. Otherwise Control or Application
      /// jumps to the start, Alt to the previous word transition, and no modifier moves one
      /// grapheme; with Shift the block grows by the distance moved so its far end stays put.
      /// </summary>
      public TextWithCaret MoveCaretLeft(Keys modifiers)
      {
        int caret = Caret;
        int block = Block;
        
        if (block != 0 && !modifiers.HasFlag(Keys.Control) &&
          !modifiers.HasFlag(Keys.Application) && !modifiers.HasFlag(Keys.Alt) &&
          !modifiers.HasFlag(Keys.Shift))
        {
          // Without modifiers, the block collapses to its left edge
          caret = BlockStart;
          block = 0;
        }
        else
        {
          if (modifiers.HasFlag(Keys.Control) || modifiers.HasFlag(Keys.Application))
          {
            // (major), moves to far left
            caret = 0;
          }
          else if (modifiers.HasFlag(Keys.Alt))
          {
            // (minor), moves a word left
            caret = PrevTransition(caret);
          }
          else
          {
            // moves left a single step
            caret = Math.Max(caret - 1, 0);
          }

          if (modifiers.HasFlag(Keys.Shift))
          {
            // The caret moved left by shift graphemes: caret 5 with block 0 and Shift moves to 4
            // with block 1, still ending at 5.
            int shift = Caret - caret;
            block += shift;
          }
        }

        // An unchanged state returns this same instance instead of a copy.
        if (caret == Caret && block == Block)
          return this;

        return new TextWithCaret(_g, caret, block);
      }

      /// <summary>
      /// Mirror of the leftward move: a plain key collapses a selection to its right edge, Control
      /// or Application jumps to the end and Alt to the next word transition.
      /// </summary>
      public TextWithCaret MoveCaretRight(Keys modifiers)
      {
        int caret = Caret;
        int block = Block;
        
        if (block != 0 && !modifiers.HasFlag(Keys.Control) &&
          !modifiers.HasFlag(Keys.Application) && !modifiers.HasFlag(Keys.Alt) &&
          !modifiers.HasFlag(Keys.Shift))
        {
          // Without modifiers, the block collapses to its right edge
          caret = BlockEnd;
          block = 0;
        }
        else
        {
          if (modifiers.HasFlag(Keys.Control) || modifiers.HasFlag(Keys.Application))
          {
            // (major), moves to far RIGHT
            caret = _g.Length;
          }
          else if (modifiers.HasFlag(Keys.Alt))
          {
            // (minor), moves a word RIGHT
            caret = NextTransition(caret);
          }
          else
          {
            // moves RIGHT a single step
            caret = Math.Min(caret + 1, _g.Length);
          }

          if (modifiers.HasFlag(Keys.Shift))
          {
            // Here the caret moved right, so shift is negative and the block extends back to the
            // old caret: caret 2 to 3 with Shift gives block -1, still anchored at 2.
            int shift = Caret - caret;
            block += shift;
          }
        }

        if (caret == Caret && block == Block)
          return this;

        return new TextWithCaret(_g, caret, block);
      }

      /// <summary>
      /// Zero steps only clear the block when asked. Steps are clamped so the caret stays inside
      /// the text, and a kept block loses the steps so its far end stays fixed: caret 4 with block
      /// 2 (4 to 6) moved by -1 gives caret 3, block 3, still ending at 6.
      /// </summary>
      public TextWithCaret MoveCaret(int steps = 1, bool clearBlock = true)
      {
        if (steps == 0)
          return clearBlock ? WithBlock(0) : this;

        steps = steps.Clip(-Caret, _g.Length - Caret);
        return new TextWithCaret(_g, Caret + steps, clearBlock ? 0 : Block - steps);
      }

      /// <summary>
      /// A leftward selection collapses to its start; otherwise the caret steps left from where it
      /// is and the block is cleared.
      /// </summary>
      public TextWithCaret MoveCaretLeft()
      {
        if (Block < 0)
          return new TextWithCaret(_g, BlockStart, 0);

        return MoveCaret(-1);
      }

      /// <summary>
      /// A rightward selection collapses to its end; otherwise the caret steps right and the block
      /// is cleared.
      /// </summary>
      public TextWithCaret MoveCaretRight()
      {
        if (Block > 0)
          return new TextWithCaret(_g, BlockEnd, 0);

        return MoveCaret();
      }

      /// <summary>
      /// Jumps to the previous word transition from the selection's left edge and clears the block;
      /// at position 0 only the block is cleared.
      /// </summary>
      public TextWithCaret ControlCaretLeft()
      {
        if (Caret == 0)
          return WithBlock(0);

        int a = PrevTransition(BlockStart);
        return MoveCaret(a - Caret);
      }

      /// <summary>
      /// Jumps to the next word transition from the selection's right edge and clears the block; at
      /// the end only the block is cleared.
      /// </summary>
      public TextWithCaret ControlCaretRight()
      {
        if (Caret == _g.Length)
          return WithBlock(0);

        int a = NextTransition(BlockEnd);
        return MoveCaret(a - Caret);
      }
      #endregion

      #region block selection
      /// <summary>
      /// ASCII punctuation is grouped as Symbol, so a run such as "+=" is one word jump, apart from
      /// letters and digits.
      /// </summary>
      private static readonly HashSet<char> TransitionSymbols =
        new HashSet<char>(",.()[]{}*-=+`~!?@#$%^&|;:'\"<>\\/");

      /// <summary>
      /// Categories whose boundaries define word jumps and word selection; Other covers characters
      /// in none of the sets and out-of-range positions.
      /// </summary>
      private enum CharType : int
      {
        Whitespace,
        AlphaNumeric,
        Symbol,
        Other
      }

      /// <summary>
      /// Skips whitespace, then moves past the run of graphemes sharing the first one's type.
      /// Example: in "ab  cd+e" from 2 it skips to 4 and stops at 6, after "cd".
      /// </summary>
      private int NextTransition(int caret)
      {
        int length = _g.Length;

        // If we are at or beyond the end, we stay there.
        if (caret >= length)
          return caret;

        // Skip any whitespace.
        while (caret < length && TransitionType(GraphemeAt(caret)) == CharType.Whitespace)
          caret++;

        if (caret >= length)
          return length;

        // Move to the end of the run of graphemes of the same type.
        var type = TransitionType(GraphemeAt(caret));

        caret++;
        
        for(; caret < length; caret++)
        {
          var ct = TransitionType(GraphemeAt(caret));
          if (type != ct)
            break;
        }

        return caret;
      }

      /// <summary>
      /// Mirror of NextTransition: skips whitespace to the left, then moves back over the run of
      /// one type and returns its first index; out-of-range reads are empty, typed Other, which
      /// ends a run of letters or symbols at the text start. Example: in "ab cd" from 5 it returns
      /// 3.
      /// </summary>
      private int PrevTransition(int caret)
      {
        if (caret <= 0)
          return caret;

        while (caret > 0 && TransitionType(GraphemeAt(caret - 1)) == CharType.Whitespace)
          caret--;

        if (caret <= 0)
          return 0;

        var type = TransitionType(GraphemeAt(caret - 1));
        caret--;

        // Hits letters moving back
        for (; caret >= 0; caret--)
        {
          var ct = TransitionType(GraphemeAt(caret - 1));
          if (type != ct) break;
        }

        return caret;
      }

      /// <summary>
      /// Only the first char decides, so a letter followed by combining marks counts as
      /// AlphaNumeric; underscore joins letters and digits as in identifiers.
      /// </summary>
      private static CharType TransitionType(string grapheme)
      {
        if (string.IsNullOrEmpty(grapheme))
          return CharType.Other;

        if (char.IsWhiteSpace(grapheme, 0))
          return CharType.Whitespace;

        if (char.IsLetterOrDigit(grapheme, 0) || grapheme[0] == '_')
          return CharType.AlphaNumeric;

        if (TransitionSymbols.Contains(grapheme[0]))
          return CharType.Symbol;

        return CharType.Other;
      }

      /// <summary>
      /// Deselects a character while moving the caret left.
      /// </summary>
      public TextWithCaret ShiftCaretLeft()
      {
        // Keeps the far end of the selection fixed: caret 5 with block -2 (3 to 5) becomes caret 4
        // with block -1 (3 to 4).
        if (Caret == 0)
          return this;

        return new TextWithCaret(_g, Caret - 1, Block + 1);
      }

      /// <summary>
      /// Deselects a character while moving the caret right.
      /// </summary>
      public TextWithCaret ShiftCaretRight()
      {
        // Keeps the far end fixed: caret 3 with block 2 (3 to 5) becomes caret 4 with block 1 (4
        // to 5).
        if (Caret == _g.Length)
          return this;

        return new TextWithCaret(_g, Caret + 1, Block - 1);
      }

      /// <summary>
      /// Deselects a word while moving the caret left.
      /// </summary>
      public TextWithCaret ShiftControlCaretLeft()
      {
        if (Caret == 0)
          return this;

        // MoveCaret with clearBlock false keeps the anchor, so the selection grows or shrinks by
        // one word.
        int a = PrevTransition(Caret);
        return MoveCaret(a - Caret, false);
      }

      /// <summary>
      /// Deselects a word while moving the caret right.
      /// </summary>
      public TextWithCaret ShiftControlCaretRight()
      {
        if (Caret == _g.Length)
          return this;

        // Moving to the next transition without clearing keeps the anchor fixed.
        int a = NextTransition(Caret);
        return MoveCaret(a - Caret, false);
      }

      #endregion

      #region changing

      /// <summary>
      /// Block stays a signed offset from the new caret, so the selection moves with the caret
      /// rather than staying anchored; the constructor clamps both.
      /// </summary>
      public TextWithCaret WithCaret(int caret)
      {
        if (caret == Caret)
          return this;

        return new TextWithCaret(_g, caret, Block);
      }

      public TextWithCaret WithBlock(int block = 0)
      {
        if (block == Block)
          return this;

        return new TextWithCaret(_g, Caret, block);
      }

      public TextWithCaret WithCaretAtStart()
      {
        return WithCaret(0);
      }

      public TextWithCaret WithCaretAtEnd()
      {
        return WithCaret(_g.Length);
      }

      /// <summary>
      /// caretAtStart puts the caret at 0 with a positive block; otherwise the caret sits at the
      /// end with the block reaching back to 0.
      /// </summary>
      public TextWithCaret SelectAll(bool caretAtStart)
      {
        if (caretAtStart)
          return new TextWithCaret(_g, 0, _g.Length);

        return new TextWithCaret(_g, _g.Length, -_g.Length);
      }

      /// <summary>
      /// Highlights the word that is closest to the caret.
      /// </summary>
      public TextWithCaret SelectWordAt(int position)
      {
        // Picks the grapheme under the position, taking the one to its left at the end of the text
        // or between a word and whitespace, then extends both ways over graphemes of the same
        // type; the caret lands after the run with a negative block back to its start. Example:
        // "ab cd" at position 2 selects "ab" as caret 2, block -2.
        if (_g.Length == 0)
          return WithCaret(0).WithBlock(0);

        position = position.Clip(0, _g.Length);
        int index = position;

        if (index == _g.Length)
        {
          index = _g.Length - 1;
        }
        else if (position > 0 && TransitionType(GraphemeAt(index)) == CharType.Whitespace &&
                  TransitionType(GraphemeAt(position - 1)) != CharType.Whitespace)
        {
          index = position - 1;
        }

        var chg = TransitionType(GraphemeAt(index));

        int index1 = index;
        int index2 = index;

        while (index1 > 0 && TransitionType(GraphemeAt(index1 - 1)) == chg)
          index1--;

        while (index2 < _g.Length - 1 && TransitionType(GraphemeAt(index2 + 1)) == chg)
          index2++;

        return new TextWithCaret(_g, index2 + 1, index1 - index2 - 1);
      }
      #endregion

      #region deleting
      /// <summary>
      /// Removes the selected range and leaves the caret at its start with no selection.
      /// </summary>
      public TextWithCaret DeleteBlock()
      {
        if (Block == 0)
          return this;

        Graphemes str = _g.Replace(string.Empty, BlockStart, BlockEnd - BlockStart);

        return new TextWithCaret(str, BlockStart, 0);
      }

      /// <summary>
      /// A selection is deleted as a whole; otherwise the grapheme before the caret goes, so a
      /// multi-char emoji disappears in one step.
      /// </summary>
      public TextWithCaret DeleteBefore()
      {
        if (Block != 0)
          return DeleteBlock();

        if (Caret == 0)
          return this;

        Graphemes str = _g.Replace(string.Empty, Caret - 1, 1);

        return new TextWithCaret(str, Caret - 1, 0);
      }

      /// <summary>
      /// A selection is deleted as a whole; otherwise the grapheme after the caret goes and the
      /// caret stays where it is.
      /// </summary>
      public TextWithCaret DeleteAfter()
      {
        if (Block != 0)
          return DeleteBlock();

        if (Caret == _g.Length)
          return this;

        Graphemes str = _g.Replace(string.Empty, Caret, 1);

        return new TextWithCaret(str, Caret, 0);
      }
      #endregion

      #region inserting

      /// <summary>
      /// Does nothing without a selection, since Insert covers that case. adjust puts the caret
      /// after the new text with no block; otherwise select selects the inserted text from its
      /// start; with neither, the old caret and block numbers are kept and clamped to the new text.
      /// </summary>
      public TextWithCaret ReplaceBlock(string segment, bool adjust = true, bool select = false)
      {
        if (Block == 0)
          return this;

        if (segment == null) segment = string.Empty;
        int inserted = new Graphemes(segment).Length;

        var str = _g.Replace(segment, BlockStart, BlockEnd - BlockStart);

        int caret = Caret;
        int block = Block;

        if (adjust)
        {
          caret = BlockStart + inserted;
          block = 0;
        }
        else if (select)
        {
          caret = BlockStart;
          block = inserted;
        }

        return new TextWithCaret(str, caret, block);
      }

      /// <summary>
      /// Delegates to ReplaceBlock when text is selected, so typing replaces the selection. Lengths
      /// count graphemes, so inserting an 'e' plus a combining accent advances the caret by one.
      /// </summary>
      public TextWithCaret Insert(string segment, bool adjust = true, bool select = false)
      {
        if (segment == null) segment = string.Empty;
        if (Block != 0)
          return ReplaceBlock(segment, adjust, select);

        int inserted = new Graphemes(segment).Length;

        var str = _g.Insert(segment, Caret);

        int caret = Caret;
        int block = Block;
        
        if (adjust)
        {
          caret += inserted;
          block = 0;
        }
        else if (select)
        {
          block = inserted;
        }

        return new TextWithCaret(str, caret, block);
      }

      #endregion

      #region handling
      public TextWithCaret HandleKeyDown(KeyEventArgs e)
      {
        // Overload that discards the departure.
        return HandleKeyDown(e, out CaretDeparture departure);
      }

      /// <summary>
      /// Departures are checked first: keys that leave the text return this unchanged; Up and Down
      /// stay unhandled for the host, while Left, Right, Backspace and Delete at an edge are marked
      /// handled.
      /// </summary>
      public TextWithCaret HandleKeyDown(KeyEventArgs e, out CaretDeparture departure)
      {
        departure = Departure(e);
        if (CaretDeparture.None != departure)
        {
          if (e.Key != Keys.Up && e.Key != Keys.Down)
            e.Handled = true;
          return this;
        }

        switch (e.Key)
        {
          case Keys.Left:
          case Keys.Right:
            e.Handled = true;
            return HandleArrowKeys(e);

          case Keys.Home:
            e.Handled = true;
            return WithCaretAtStart();

          case Keys.End:
            e.Handled = true;
            return WithCaretAtEnd();

          case Keys.Delete:
            e.Handled = true;
            return DeleteAfter();

          case Keys.Backspace:
            e.Handled = true;
            return DeleteBefore();

          // Control or Application with A selects everything, with the caret at the start unless
          // the current block is negative.
          case Keys.A:
            if (e.Application || e.Control)
            {
              e.Handled = true;
              return SelectAll(Block >= 0);
            }
            break;

          case Keys.D:
            if (e.Application || e.Control)
            {
              e.Handled = true;
              return WithBlock(0);
            }
            break;

          // Cut and copy act only with a selection, and the clipboard receives the grapheme text
          // of the block.
          case Keys.X:
            if ((e.Application || e.Control) && Block != 0)
            {
              e.Handled = true;
              Clipboard.Instance.Text = SelectedText;
              return DeleteBlock();
            }
            break;

          case Keys.C:
            if ((e.Application || e.Control) && Block != 0)
            {
              e.Handled = true;
              Clipboard.Instance.Text = SelectedText;
            }
            break;

          // Paste goes through Insert, so a selection is replaced and the caret ends after the
          // pasted text.
          case Keys.V:
            if ((e.Application || e.Control) && Clipboard.Instance.ContainsText)
            {
              e.Handled = true;
              string paste = Clipboard.Instance.Text ?? string.Empty;
              return Insert(paste);
            }
            break;
        }

        // Other keys, including plain letters, return this unchanged; typed characters are not
        // handled here.
        return this;
      }

      /// <summary>
      /// Any modifier disables departures. Up and Down always depart; otherwise, and only with no
      /// selection, Left and Backspace depart at caret 0 and Right and Delete at the end.
      /// </summary>
      private CaretDeparture Departure(KeyEventArgs e)
      {
        if (e.Modifiers != Keys.None)
          return CaretDeparture.None;

        switch (e.Key)
        {
          case Keys.Up:
            return CaretDeparture.Above;

          case Keys.Down:
            return CaretDeparture.Below;
        }

        if (Block != 0)
          return CaretDeparture.None;

        switch (e.Key)
        {
          case Keys.Left:
            return Caret > 0
              ? CaretDeparture.None
              : CaretDeparture.Prev;

          case Keys.Backspace:
            return Caret > 0
              ? CaretDeparture.None
              : CaretDeparture.PrevDelete;

          case Keys.Right:
            return Caret < Length
              ? CaretDeparture.None
              : CaretDeparture.Next;

          case Keys.Delete:
            return Caret < Length
              ? CaretDeparture.None
              : CaretDeparture.NextDelete;

          default:
            return CaretDeparture.None;
        }
      }

      private TextWithCaret HandleArrowKeys(KeyEventArgs e)
      {
        switch (e.Key)
        {
          case Keys.Left:
            return MoveCaretLeft(e.Modifiers);
          case Keys.Right:
            return MoveCaretRight(e.Modifiers);
        }

        return this;
      }
      #endregion
    }

    /// <summary>
    /// Tells the host that a key asked the caret to leave the text, in which direction, and whether
    /// it was a deleting key at that edge.
    /// </summary>
    public enum CaretDeparture
    {
      None,

      Prev,
      Next,
      Above,
      Below,

      PrevDelete,
      NextDelete
    }

    #region vector

    /// <summary>
    /// Converts the numeric item at the given index of a fragment array to double.
    /// </summary>
    private static double ToDouble(object[] fragArray, int index)
    {
      // Only double and int entries convert; an index past the end or any other content gives 0.
      if (index >= fragArray.Length)
        return 0;

      var n = fragArray[index];
      if (n is double) return (double)n;

      n = fragArray[index];
      if (n is int) return (int)n;

      return 0.0;
    }

    /// <summary>
    /// Tests whether a parsed text object conforms to a vector type.
    /// </summary>
    private static bool IsVector(string[] textArray, NsType[] typeArray, int index0, out int index1)
    {
      // A vector starts with a "(" and the next item is numeric
      index1 = index0 + 1;
      // Works on the fragment arrays from Text.Parse: fragment index0 must be text ending in "(",
      // then a number, text that trims to ",", a number, and either text starting with ")" or
      // another comma, number and ")". Example: "p(", 1, ", ", 2, ")" match with index1 equal to
      // index0 + 4.
      if (!OpenBrace(index0)) return false;
      if (!IsNumeric(index0 + 1)) return false;

      // Then a comma and another numeric value
      if (!IsComma(index0 + 2)) return false;
      if (!IsNumeric(index0 + 3)) return false;

      // Finally a closing parentheses indicates a match
      if (CloseBrace(index0 + 4))
      {
        index1 = index0 + 4;
        return true;
      }

      // Or a comma and another numeric value followed by a closing parenthsis
      if (!IsComma(index0 + 4)) return false;
      if (!IsNumeric(index0 + 5)) return false;
      if (!CloseBrace(index0 + 6)) return false;

      index1 = index0 + 6;
      return true;

      // Only Int32 and Num64 fragments count, so IntXx values do not form vectors.
      bool IsNumeric(int i)
      {
        if (i >= typeArray.Length) return false;
        var t = typeArray[i];
        if (t == NsType.Int32 || t == NsType.Num64) return true;
        return false;
      }

      bool OpenBrace(int i)
      {
        if (i >= typeArray.Length) return false;
        if (typeArray[i] != NsType.Text) return false;
        string s = textArray[i].Trim();
        return s.EndsWith("(");
      }

      bool CloseBrace(int i)
      {
        if (i >= typeArray.Length) return false;
        if (typeArray[i] != NsType.Text) return false;
        string s = textArray[i].Trim();
        return s.StartsWith(")");
      }

      bool IsComma(int i)
      {
        if (i >= typeArray.Length) return false;
        if (typeArray[i] != NsType.Text) return false;
        string s = textArray[i].Trim();
        return s == ",";
      }
    }
    #endregion vector

    #region text parsing
    /// <summary>
    /// Kind of each Text fragment: plain text, int, integer too large for int, double, or a
    /// three-component vector.
    /// </summary>
    enum NsType
    {
      Text,
      Int32,
      IntXx,
      Num64,
      Vec3d
    }

    /// <summary>
    /// Immutable text made up out of textual and numeric fragments.
    /// </summary>
    public sealed class Text : IComparable<Text>, IEquatable<Text>
    {
      /// <summary>
      /// _strings holds the display text of each fragment, _numbers the parsed value or null for
      /// text, and _types the kind; all three share one length.
      /// </summary>
      private readonly string[] _strings;
      private readonly object[] _numbers;
      private readonly NsType[] _types;
      /// <summary>
      /// Cached hash, with 0 meaning not yet computed.
      /// </summary>
      private int _hash;

      /// <summary>
      /// Fills in missing display strings from the values and sums Length; the arrays are kept as
      /// given, and filled strings are written back into the passed array.
      /// </summary>
      private Text(string[] strings, object[] numbers, NsType[] types)
      {
        _strings = strings;
        _numbers = numbers;
        _types = types;
        Length = 0;

        for (int i = 0; i < numbers.Length; i++)
        {
          if (strings[i] == null)
            switch (types[i])
            {
              case NsType.Text:
                strings[i] = string.Empty;
                break;

              case NsType.Int32:
              case NsType.IntXx:
                strings[i] = numbers[i].ToString();
                break;

              case NsType.Num64:
                // "R" formatting keeps the digits needed to read the same double back.
                strings[i] = ((double)numbers[i]).ToString("R");
                break;

              case NsType.Vec3d:
                Vector3d vec = (Vector3d)numbers[i];
                strings[i] = string.Format("({0:R},{1:R},{2:R})", vec.X, vec.Y, vec.Z);
                break;          
            }

          Length += strings[i].Length;
        }
      }

      /// <summary>
      /// Text fragments must separate numbers, so two numbers in a row throw; empty strings become
      /// a single space and null fragments throw. Example: "v", 3, "-", 4 gives four fragments
      /// displaying "v3-4".
      /// </summary>
      public static Text Create(params object[] fragments)
      {
        var strings = new string[fragments.Length];
        var values = new object[fragments.Length];
        var types = new NsType[fragments.Length];
        bool wasNumeric = false;

        void NextNumber()
        {
          if (wasNumeric)
            throw new FormatException("Consecutive numeric values are not allowed in a Text.");

          wasNumeric = true;
        }

        for (int i = 0; i < fragments.Length; i++)
        {
          if (fragments[i] == null)
            throw new ArgumentNullException(nameof(fragments));

          if (fragments[i] is string text)
          {
            if (text.Length == 0)
              text = " ";

            wasNumeric = false;
            strings[i] = text;
            types[i] = NsType.Text;
            continue;
          }

          if (fragments[i] is char ch)
          {
            wasNumeric = false;
            strings[i] = ch.ToString();
            types[i] = NsType.Text;
            continue;
          }

          if (fragments[i] is float f)
          {
            NextNumber();
            values[i] = (double)f;
            types[i] = NsType.Num64;
            continue;
          }

          if (fragments[i] is double d)
          {
            NextNumber();
            values[i] = d;
            types[i] = NsType.Num64;
            continue;
          }

          if (fragments[i] is int n)
          {
            NextNumber();
            values[i] = n;
            types[i] = NsType.Int32;
            continue;
          }

          if (fragments[i] is BigInteger big)
          {
            NextNumber();
            values[i] = big;
            types[i] = NsType.IntXx;
            continue;
          }

          if (fragments[i] is Vector3d vec)
          {
            NextNumber();
            values[i] = vec;
            types[i] = NsType.Vec3d;
            continue;
          }

          if (fragments[i] is Point3d pnt)
          {
            NextNumber();
            // Points are stored as vectors, so both compare and print the same way.
            values[i] = new Vector3d(pnt.X, pnt.Y, pnt.Z);
            types[i] = NsType.Vec3d;
            continue;
          }

          throw new FormatException("The fragments provided in the Text.Create() method " +
            "must be of type System.String, System.Char, System.Int32, System.Numerics.BigInteger, " +
            "System.Double, System.Single, Rhino.Geometry.Vector3d or Rhino.Geometry.Point3d.");
        }

        return new Text(strings, values, types);
      }

      /// <summary>
      /// Marks numeric characters, splits the text into alternating numeric and non-numeric runs,
      /// parses the numeric runs, and optionally merges bracketed two- or three-value groups into
      /// single vector fragments. Example: "file12.txt" gives "file", 12 and ".txt".
      /// </summary>
      public static Text Parse(string text, bool considerVectors)
      {
        bool[] isNum = NumericChars(new CharIndexer(text));
        var fragments = SplitFragments(text, isNum);
        var textArray = new string[fragments.Length];
        var typeArray = new NsType[fragments.Length];
        var fragArray = new object[fragments.Length];
        for (int i = 0; i < fragments.Length; i++)
        {
          textArray[i] = fragments[i].Item1;
          fragArray[i] = null;
          typeArray[i] = NsType.Text;
        }

        // Parse Fragments that match "ints" or "doubles".
        for (int i = 0; i < fragments.Length; i++)
        {
          // Numeric-looking runs that fail to parse stay as text.
          if (fragments[i].Item2)
          {
            NsType t = ParseFragment(fragments[i].Item1, out object obj);
            typeArray[i] = t;
            if (t != NsType.Text)
              fragArray[i] = obj;
          }
        }

        // Parse vectors
        if (considerVectors)
          for (int i = 0; i < textArray.Length - 4; i++)
          {
            // After a match, text before the '(' and after the ')' stays in the outer fragments
            // and the fragments between collapse into one Vec3d fragment; a missing third
            // component stays 0.
            if (IsVector(textArray, typeArray, i, out int j))
            {
              textArray[i] = textArray[i].Substring(0, textArray[i].LastIndexOf('('));
              textArray[j] = textArray[j].Substring(textArray[j].IndexOf(')') + 1);

              var vec = Vector3d.Zero;
              if (i + 1 < j)
                vec.X = ToDouble(fragArray, i + 1);
              if (i + 3 < j)
                vec.Y = ToDouble(fragArray, i + 3);
              if (i + 5 < j)
                vec.Z = ToDouble(fragArray, i + 5);

              //putting the recombained vector in the first slot.
              int insert = i + 1;
              // insert and remove place the vector right after the leading text, and an outer
              // fragment left empty is removed too, so "p(1,2)q" ends as "p", the vector, "q",
              // while "(1,2)" becomes just the vector.
              int remove = j - (i + 2);
              if (textArray[i].Length == 0)
              {
                insert--;
                remove++;
              }
              if (textArray[j].Length == 0)
              {
                remove++;
              }

              textArray = textArray.RemoveRange(insert, remove);
              typeArray = typeArray.RemoveRange(insert, remove);
              fragArray = fragArray.RemoveRange(insert, remove);

              textArray[insert] = string.Format(
                "({0:R},{1:R},{2:R})",
                vec.X, vec.Y, vec.Z);
              typeArray[insert] = NsType.Vec3d;
              fragArray[insert] = vec;
            }
          }

        return new Text(textArray, fragArray, typeArray);
      }

      /// <summary>
      /// Tries to convert a text fragment into a number. Single precision numbers
      /// are converted to double precision numbers, while long integers are truncated
      /// to int when possible.
      /// </summary>
      private static NsType ParseFragment(string fragment, out object value)
      {
        value = null;

        // A '.' forces double parsing; otherwise BigInteger is tried first so long digit runs stay
        // exact, narrowed to int when Simplify reports it fits, with double as the last attempt.
        if (fragment.Contains("."))
        {
          if (Maths.Parse(fragment, out double doubleValue))
          {
            value = doubleValue;
            return NsType.Num64;
          }
        }
        else
        {
          if (Maths.Parse(fragment, out BigInteger xxValue))
          {
            if (xxValue.Simplify(out int intValue32))
            {
              value = intValue32;
              return NsType.Int32;
            }

            value = xxValue;
            return NsType.IntXx;
          }
          else if (Maths.Parse(fragment, out double doubleValue))
          {
            value = doubleValue;
            return NsType.Num64;
          }
        }

        return NsType.Text;
      }

      private static readonly HashSet<char> _digitChars = new HashSet<char>
      {
        '0', '1', '2', '3', '4', '5', '6', '7', '8', '9'
      };

      /// <summary>
      /// Superscript digits and signs that may follow "×10" or "·10" in scientific notation.
      /// </summary>
      private static readonly HashSet<char> _exponentChars = new HashSet<char>
      {
        '⁰', '¹', '²', '³', '⁴', '⁵', '⁶', '⁷', '⁸', '⁹', '⁻', '⁺'
      };

      /// <summary>
      /// Marks each character belonging to a number in several passes: digits and a trailing
      /// ellipsis, a sign before a digit that does not follow another digit, a '.' before a digit,
      /// an 'e' or 'E' between a digit and a marked character, and '×' or '·' followed by "10" and
      /// superscript characters. Example: in "a-1.5" everything after 'a' is marked.
      /// </summary>
      private static bool[] NumericChars(CharIndexer text)
      {
        bool[] fragments = new bool[text.Length];

        for (int i = 0; i < text.Length; i++)
          fragments[i] = IsDigit(i) || IsContinuation(i);

        // A sign after a digit is left as text, so "3-4" stays two numbers and a dash, while "x
        // -4" gives a negative number.
        for (int i = 0; i < text.Length - 1; i++)
          if (IsSign(i) && IsDigit(i + 1) && !IsDigit(i - 1))
            fragments[i] = true;

        for (int i = 0; i < text.Length - 1; i++)
          if (text[i] == '.' && IsDigit(i + 1))
            fragments[i] = true;

        // Runs after the sign pass, so in "2e-5" the 'e' can link to the already marked '-'.
        for (int i = 1; i < text.Length - 2; i++)
          if (text[i] == 'e' || text[i] == 'E')
            if (IsDigit(i - 1) && fragments[i + 1])
              fragments[i] = true;

        // Marks the multiplication sign, then superscript characters after "10" until the first
        // other one; the digits "10" are already marked as digits.
        for (int i = 1; i < text.Length - 3; i++)
          if (text[i] == '×' || text[i] == '·')
            if (text[i + 1] == '1' && text[i + 2] == '0')
            {
              fragments[i] = true;
              for (int p = i + 3; p < text.Length - 1; p++)
              {
                if (IsExponent(p))
                {
                  fragments[p] = true;
                }
                else
                {
                  i = p;
                  break;
                }
              }
            }

        return fragments;

        bool IsDigit(int index)
        {
          return _digitChars.Contains(text[index]);
        }

        bool IsSign(int index)
        {
          char c = text[index];
          return c == '-' || c == '+';
        }

        bool IsExponent(int index)
        {
          return _exponentChars.Contains(text[index]);
        }

        // A '…' directly after a digit counts as part of the number unless a sign, digit,
        // superscript, another '…' or a '.' follows, so "5…" stays one numeric run.
        bool IsContinuation(int index)
        {
          if (!IsDigit(index - 1)) return false;

          if (text[index] == '…')
          {
            if (IsSign(index + 1) || IsDigit(index + 1) || IsExponent(index + 1))
              return false;

            if (text[index + 1] == '…' || text[index + 1] == '.')
              return false;

            return true;
          }
          else if (text[index] == '.' && text[index + 1] == '.' && text[index + 2] == '.')
          {
            if (IsSign(index + 1) || IsDigit(index + 1) || IsExponent(index + 1))
              return false;

            if (text[index + 1] == '…' || text[index + 1] == '.')
              return false;

            return true;
          }

          return false;
        }
      }

      /// <summary>
      /// Cuts the text wherever the numeric flag changes and returns each run with its flag:
      /// "ab12cd" gives ("ab", false), ("12", true), ("cd", false); empty text gives no runs.
      /// </summary>
      private static (string, bool)[] SplitFragments(string text, bool[] numeric)
      {
        var fragments = new List<(string, bool)>();

        for (int i = 0; i < text.Length;)
        {
          int j = i + 1;
          for (; j < text.Length; j++)
            if (numeric[i] != numeric[j])
              break;

          var str = text.Substring(i, j - i);
          fragments.Add((str, numeric[i]));
          i = j;
        }

        return fragments.ToArray();
      }

      public static IComparer<Text> Comparer(StringComparison comparison)
      {
        // Wraps CompareTo with a chosen case rule for sorting.
        return new NumericStringComparer(comparison);
      }

      /// <summary>
      /// Compares texts fragment by fragment, comparing numeric fragments by value.
      /// </summary>
      private sealed class NumericStringComparer : IComparer<Text>
      {
        private readonly StringComparison _comparison;

        public NumericStringComparer(StringComparison comparison)
        {
          _comparison = comparison;
        }

        int IComparer<Text>.Compare(Text x, Text y)
        {
          return x.CompareTo(y, _comparison);
        }
      }

      /// <summary>
      /// Parses with vector detection, so a string can be passed wherever a Text is expected.
      /// </summary>
      public static implicit operator Text(string text)
      {
        return Parse(text, true);
      }

      /// <summary>
      /// Joins the fragment lists; when a number would touch a number, a " " text fragment is
      /// inserted, keeping the rule that numbers are separated by text. Example: "a1" plus "2b"
      /// becomes "a1 2b" rather than "a12b".
      /// </summary>
      public static Text operator +(Text a, Text b)
      {
        if (a is null) return b;
        if (b is null) return a;
        if (a.IsEmpty) return b;
        if (b.IsEmpty) return a;

        var needSplice = true;

        if (a._types[a.Count - 1] == NsType.Text)
          needSplice = false;
        else if (b._types[0] == NsType.Text)
          needSplice = false;

        var types = a._types;
        var strings = a._strings;
        var numbers = a._numbers;

        if (needSplice)
        {
          types = types.Append(NsType.Text);
          strings = strings.Append(" ");
          numbers = numbers.Append((object)null);
        }

        types = types.Append(b._types);
        strings = strings.Append(b._strings);
        numbers = numbers.Append(b._numbers);

        return new Text(strings, numbers, types);
      }

      public bool IsEmpty => _strings.Length == 0;

      public int Count => _strings.Length;

      public int Length { get; }

      public string TextFragment(int index) => _strings[index];

      public object ValueFragment(int index)
      {
        if (_types[index] == NsType.Text)
          return _strings[index];

        return _numbers[index];
      }

      /// <summary>
      /// Start is the summed length of earlier fragments, so in "file12.txt" fragment 1 spans (4,
      /// 2).
      /// </summary>
      public (int, int) FragmentSpan(int index)
      {
        if (index < 0 || index >= _strings.Length)
          throw new IndexOutOfRangeException();

        int start = 0;
        for (int i = 0; i < index; i++)
          start += _strings[i].Length;

        return (start, _strings[index].Length);
      }

      /// <summary>
      /// Subtracts fragment lengths until the index falls inside one; indices outside 0 to Length -
      /// 1 give -1. In "file12.txt" character 5 lies in fragment 1.
      /// </summary>
      public int FragmentAt(int charIndex)
      {
        if (charIndex < 0 || charIndex >= Length)
          return -1;

        for (int i = 0; i < _strings.Length; i++)
        {
          if (charIndex < _strings[i].Length)
            return i;

          charIndex -= _strings[i].Length;
        }

        return -1;
      }

      public override string ToString()
      {
        if (_strings.Length == 0)
          return string.Empty;

        if (_strings.Length == 1)
          return _strings[0];

        return string.Concat(_strings);
      }

      /// <summary>
      /// Computed once from the fragment strings, each XORed with the prime for its position, and
      /// cached in _hash.
      /// </summary>
      public override int GetHashCode()
      {
        int hash = _hash;

        if (hash == 0)
        {
          hash = -7;

          for (int i = 0; i < _strings.Length; i++)
            hash ^= _strings[i].GetHashCode() ^ Maths.NthPrime(i + 1);

          _hash = hash;
        }

        return hash;
      }

      /// <summary>
      /// Yields strings for text fragments and the stored int, BigInteger, double or Vector3d for
      /// numeric ones.
      /// </summary>
      public IEnumerable<object> Fragments
      {
        get
        {
          for (int i = 0; i < _types.Length; i++)
          {
            if (_types[i] == NsType.Text)
              yield return _strings[i];
            else
              yield return _numbers[i];
          }
        }
      }

      public int CompareTo(Text other)
      {
        return CompareTo(other, StringComparison.Ordinal);
      }

      /// <summary>
      /// Compares fragment by fragment; when one text's fragments are a prefix of the other's, the
      /// one with fewer fragments sorts first. Example: "a2" sorts before "a10" because 2 is less
      /// than 10, where plain string order puts "a10" first.
      /// </summary>
      public int CompareTo(Text other, StringComparison comparison)
      {
        int length0 = Count;
        int length1 = other.Count;
        int l = Math.Min(length0, length1);

        for (int i = 0; i < l; i++)
        {
          int j = CompareFragments(this, other, comparison, i);
          if (j != 0)
            return j;
        }

        return length0.CompareTo(length1);
      }

      /// <summary>
      /// If either side is text, the display strings are compared with the comparison; otherwise
      /// numbers compare by value, exactly for matching types and int-BigInteger pairs and through
      /// double for other mixes. A vector against a scalar compares with the vector (scalar, 0, 0).
      /// </summary>
      private static int CompareFragments(Text a, Text b, StringComparison comparison, int index)
      {
        NsType t0 = a._types[index];
        NsType t1 = b._types[index];

        if (t0 == NsType.Text || t1 == NsType.Text)
          return string.Compare(a._strings[index], b._strings[index], comparison);

        object n0 = a._numbers[index];
        object n1 = b._numbers[index];

        if (t0 == NsType.Int32 && t1 == NsType.Int32)
          return ((int)n0).CompareTo((int)n1);

        if (t0 == NsType.Num64 && t1 == NsType.Num64)
          return ((double)n0).CompareTo((double)n1);

        if (t0 == NsType.Vec3d && t1 == NsType.Vec3d)
          return ((Vector3d)n0).CompareTo((Vector3d)n1);

        if (t0 == NsType.IntXx && t1 == NsType.IntXx)
          return ((BigInteger)n0).CompareTo((BigInteger)n1);

        if (t0 == NsType.IntXx && t1 == NsType.Int32)
          return ((BigInteger)n0).CompareTo((BigInteger)(int)n1);

        if (t0 == NsType.Int32 && t1 == NsType.IntXx)
          return ((BigInteger)(int)n0).CompareTo((BigInteger)n1);

        // Mixed int and double pairs land here, so 2 and 2.0 compare equal.
        double d0 = 0;
        double d1 = 0;

        switch (t0)
        {
          case NsType.Int32: d0 = (int)n0; break;
          case NsType.Num64: d0 = (double)n0; break;
          case NsType.IntXx: d0 = (double)(BigInteger)n0; break;
          case NsType.Vec3d: d0 = ((Vector3d)n0).X; break;
        }

        switch (t1)
        {
          case NsType.Int32: d1 = (int)n1; break;
          case NsType.Num64: d1 = (double)n1; break;
          case NsType.IntXx: d1 = (double)(BigInteger)n1; break;
          case NsType.Vec3d: d1 = ((Vector3d)n1).X; break;
        }

        if (t0 == NsType.Vec3d)
          return ((Vector3d)n0).CompareTo(new Vector3d(d1, 0, 0));
        if (t1 == NsType.Vec3d)
          return new Vector3d(d0, 0, 0).CompareTo((Vector3d)n1);

        return d0.CompareTo(d1);
      }

      /// <summary>
      /// Other objects are compared through their ToString wrapped by Create as one text fragment,
      /// so a string equals a Text only when that Text is a single text fragment with the same
      /// characters.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj is Text text)
          return Equals(text);

        if (obj is null) return false;

        string str = obj.ToString();
        return Equals(Create(str));
      }

      public bool Equals(Text other)
      {
        return Equals(other, StringComparison.Ordinal);
      }

      /// <summary>
      /// Needs the same fragment count and every fragment comparing as zero; numeric fragments
      /// match by value, so "v1.0" equals "v1".
      /// </summary>
      public bool Equals(Text other, StringComparison comparison)
      {
        // Quick eliminations of inelgible pairs
        int length0 = Count;
        int length1 = other.Count;
        if (length0 != length1)
          return false;

        // Same length text, now look at linear comparison:
        int l = Math.Min(length0, length1);
        for (int i = 0; i < l; i++)
          if (CompareFragments(this, other, comparison, i) != 0)
            return false;

        return true;
      }
    }
    #endregion text parsing

    /// <summary>
    /// Searches through an alphanumeric array and returns an index map which can be used to sort
    /// the array in human friendly order, such that numerationhappens naturally over low-order digits.
    /// "a1", "a2", "a20" => "1.1", "1.2", "1.20",
    /// This function has the effect of sorting ranges in human-friendly way.
    /// </summary>
    public static Maths.IndexMap SortAlphaNumericMap(string[] strings, StringComparison comparison)
    {
      // Parses each string into a Text, sorts the parsed texts together with their original
      // indices using the fragment-aware comparer, and returns the permuted indices; Array.Sort is
      // not stable, so equal texts may come out in either order.
      var texts = new Text[strings.Length];
      for (int i = 0; i < strings.Length; i++)
        texts[i] = Text.Parse(strings[i], true);

      var indices = 0.ArrayTo(strings.Length);
      Array.Sort(texts, indices, Text.Comparer(comparison));

      return new Maths.IndexMap(indices);
    }

    /// <summary>
    /// Searches through an alphanumeric array and returns an index map which can be used to sort
    /// the array in human friendly order, such that numerationhappens naturally over low-order digits.
    /// "a1", "a2", "a20" => "1.1", "1.2", "1.20",
    /// This function has the effect of sorting ranges in human-friendly way.
    /// </summary>
    public static string[] SortAlphaNumeric(string[] strings, StringComparison comparison)
    {
      // Applies the sorted index map to the input strings.
      return SortAlphaNumericMap(strings, comparison).Apply(strings);
    }

    /// <summary>
    /// Groups values based on the next alphabetical character.
    /// </summary>
    public static T[][] GroupValues<T>(T[] values, Func<T, string> name, int minGroupSize, int maxGroupSize)
    {
      // Sorts copies of the values by name, then cuts groups in sorted order: a group closes when
      // it reaches maxGroupSize, or when it has more than minGroupSize items and the next name
      // starts with another letter, ignoring case. Empty or null names are skipped. Example:
      // Apple, Avocado, Banana with min 1 give two groups, but with min 2 all three share one.
      if (minGroupSize < 1)
        throw new ArgumentException("minGroupSize must be strictly positive.");
      if (maxGroupSize < minGroupSize)
        throw new ArgumentException("maxGroupSize may not be less than minGroupSize.");

      var keys = values.Convert(name);
      // Duplicate keeps the caller's array in its original order.
      values = values.Duplicate();
      Array.Sort(keys, values);

      var groups = new List<T[]>();
      var group = new List<T>(maxGroupSize);
      char chr = '\0';

      for (int i = 0; i < values.Length; i++)
      {
        if (string.IsNullOrEmpty(keys[i]))
          continue;

        char next = char.ToUpperInvariant(keys[i][0]);

        if (group.Count >= maxGroupSize)
        {
          groups.Add(group.ToArray());
          group.Clear();
        }
        else if (group.Count > minGroupSize && next != chr)
        {
          groups.Add(group.ToArray());
          group.Clear();
        }

        chr = next;
        group.Add(values[i]);
      }

      if (group.Count > 0)
        groups.Add(group.ToArray());

      return groups.ToArray();
    }

    /// <summary>
    /// Approximates the penalty resulting from a matching keys with a pattern.
    /// </summary>
    public static int MatchPenalty(string[] keys, string pattern, StringComparison comparison = StringComparison.OrdinalIgnoreCase, StringMetric metric = StringMetric.Damerau)
    {
      // Splits the pattern into whitespace-separated fragments and scores how well they match the
      // keys: 0 for an exact one-to-one match, otherwise a negative total where values nearer zero
      // are better. Each key binds to the fragment with the best penalty, reduced by one per
      // position of distance between key and fragment indices.
      var fragments = pattern.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

      if (PerfectMatch(keys, fragments, comparison))
        return 0;

      int[] bindings = new int[keys.Length];
      int[] penalties = new int[keys.Length];

      for (int k = 0; k < keys.Length; k++)
      {
        int max_binding = -1;
        int max_penalty = -1000000;

        for (int i = 0; i < fragments.Length; i++)
        {
          int penalty = KeyFragmentPenalty(keys[k], fragments[i], comparison, metric);

          int delta = Math.Abs(k - i);
          penalty -= delta;

          if (penalty > max_penalty)
          {
            max_penalty = penalty;
            max_binding = i;

            // A score of 0 cannot be beaten once the distance is subtracted, so the search for
            // this key stops.
            if (penalty == 0)
              break;
          }
        }

        bindings[k] = max_binding;
        penalties[k] = max_penalty;
      }

      // Each pair of keys bound to the same fragment costs 5 more points.
      int total = penalties.Sum();
      for (int j1 = 0; j1 < keys.Length - 1; j1++)
        for (int j2 = j1 + 1; j2 < keys.Length; j2++)
          if (bindings[j1] == bindings[j2])
            total -= 5;

      // Clamped to at most -1, so any imperfect match ranks below a perfect one, which alone
      // returns 0.
      return total.Clip(int.MinValue, -1);
    }

    private static bool PerfectMatch(string[] keys, string[] fragments, StringComparison comparison)
    {
      if (keys.Length != fragments.Length)
        return false;

      for (int i = 0; i < keys.Length; i++)
        if (!string.Equals(keys[i], fragments[i], comparison))
          return false;

      return true;
    }

    /// <summary>
    /// Starts at minus ten per edit, then keeps the best of two milder scores: a prefix score when
    /// the key is shorter, and minus five per extra character when the fragment contains the key.
    /// Example with single-character elements: key "cir" against "circle" gives the maximum of -30,
    /// -1 and -15, which is -1.
    /// </summary>
    private static int KeyFragmentPenalty(string key, string fragment, StringComparison comparison, StringMetric metric)
    {
      if (string.Equals(key, fragment, comparison))
        return 0;

      int penalty = -10 * Distance(key, fragment, comparison, metric);

      if (key.Length < fragment.Length)
      {
        var substr = fragment.Substring(0, key.Length);
        int partial = -10 * Distance(key, substr, comparison, metric) - 1;

        penalty = Math.Max(penalty, partial);
      }

      if (fragment.IndexOf(key, comparison) >= 0)
        penalty = Math.Max(penalty, -5 * (fragment.Length - key.Length));

      return penalty;
    }

    public static IEnumerable<string> LabelSequence(string template = "{0}", string pool = "ABCDEFGHIJKLMNOPQRSTUVWXYZ")
    {
      // Splits the pool into one-character strings.
      return LabelSequence(template, pool.ToCharArray().Convert(c => c.ToString()));
    }

    /// <summary>
    /// Endless sequence counting like spreadsheet columns: with A to Z it yields A to Z, then AA,
    /// AB and so on. k stores positions least significant first with -1 meaning unused, and the
    /// increment carries into the next position, which moves from -1 to 0, the first symbol.
    /// Callers must stop taking items themselves.
    /// </summary>
    public static IEnumerable<string> LabelSequence(string template = "{0}", params string[] pool)
    {
      int n = pool.Length;
      var k = new int[16];
      k.SetAll(-1);

      while (true)
      {
        for (int i = 0; i < k.Length; i++)
        {
          k[i]++;
          if (k[i] < n) break;
          k[i] = 0;
        }

        var sb = new StringBuilder();
        for (int i = 0; i < k.Length; i++)
        {
          if (k[i] < 0) break;
          sb.Insert(0, pool[k[i]]);
        }

        // The label fills argument {0} of template, so "Item {0}" gives "Item A".
        yield return string.Format(template, sb.ToString());
      }
    }

    public readonly struct KeyValueFragment
    {
      /// <summary>
      /// End indices are inclusive: a one-character key at 3 has KeyStart and KeyEnd both 3.
      /// </summary>
      public KeyValueFragment(string key, int keyStart, string value, int valueStart)
      {
        Key = key ?? throw new ArgumentNullException(nameof(key));
        KeyStart = keyStart;
        KeyEnd = keyStart + key.Length - 1;
        Value = value ?? throw new ArgumentNullException(nameof(key));
        ValueStart = valueStart;
        ValueEnd = valueStart + value.Length - 1;
      }

      public string Key { get; }
      public string Value { get; }

      public int KeyStart { get; }
      public int KeyEnd { get; }

      public int ValueStart { get; }
      public int ValueEnd { get; }
    }

    /// <summary>
    /// Splits a line such as "name: Bob age: 42" into key and value pairs: each key is the word
    /// just before a colon and its value runs up to the start of the next key, so this gives
    /// ("name", "Bob") and ("age", "42"). Text before the first key is returned as leadup.
    /// </summary>
    public static int ParseKeyValueLine(string line, out string leadup, out KeyValueFragment[] fragments)
    {
      leadup = string.Empty;

      if (string.IsNullOrEmpty(line))
      {
        fragments = new KeyValueFragment[0];
        return 0;
      }

      int[] colons = line.FindAll(':');

      if (colons.IsNullOrEmpty())
      {
        leadup = line;
        fragments = new KeyValueFragment[0];
        return 0;
      }

      // Indices of the words preceeding the colons.
      var indexer = new CharIndexer(line);
      int[] firsts = colons.Convert(ci => StartOfWordInFrontOfColon(indexer, ci));
      // A sentinel one past the line end lets the last value run to the end of the line, since
      // each value stops one before the next key's start.
      firsts = firsts.Append(line.Length + 1);

      fragments = new KeyValueFragment[colons.Length];
      for (int i = 0; i < fragments.Length; i++)
      {
        int key_fi = firsts[i];                 // start of key segment
        int key_fe = colons[i];                 // end of key segment
        int value_fi = colons[i] + 1;           // start of value segment
        int value_fe = firsts[i + 1] - 1;       // end of value segment

        var key_seg = line.Substring(key_fi, key_fe - key_fi);
        var val_seg = line.Substring(value_fi, value_fe - value_fi);
        fragments[i] = new KeyValueFragment
        (
          key_seg.Trim(),
          key_fi,
          val_seg.Trim(),
          value_fi + LeadingWhitespaceCount(val_seg)
        );
      }

      // leadup is whatever precedes the first key, such as "Note " in "Note name: Bob".
      if (fragments[0].KeyStart > 0)
        leadup = line.Substring(0, fragments[0].KeyStart);

      return fragments.Length;

      int LeadingWhitespaceCount(string s)
      {
        int k = 0;
        for (int i = 0; i < s.Length; i++)
          if (char.IsWhiteSpace(s[i])) k++;
          else break;
        return k;
      }
    }

    /// <summary>
    /// Walks left from the colon, skipping whitespace until text is seen, then returns the index
    /// after the next whitespace, or 0 at the line start; when only whitespace precedes the colon
    /// it returns the colon index, which gives an empty key.
    /// </summary>
    private static int StartOfWordInFrontOfColon(CharIndexer indexer, int colon)
    {
      bool seekingStart = true;
      bool seekingWord = false;

      for (int i = colon - 1; i >= 0; i--)
      {
        if (char.IsWhiteSpace(indexer[i]))
        {
          // found space so return
          if (!seekingStart)
            return i + 1;
        }
        else
        {
          // found text, initiate seek mode
          if (!seekingWord)
          {
            seekingStart = false;
            seekingWord = true;
          }
        }
      }

      // reached start of line
      if (!seekingStart)
        return 0;

      // colon is immediately in front of word
      return colon;
    }

    public static string ToPlural(string word)
    {
      return English.ToPlural(word);
    }

    public static string DefaultArticle(string text)
    {
      return English.DefaultArticle(text);
    }

    /// <summary>
    /// Picks a phrase by count, with the last phrase covering all larger counts, and formats the
    /// count into it: with "no items", "{0} item", "{0} items", count 1 gives "1 item" and 7 gives
    /// "7 items".
    /// </summary>
    public static string PluralPhrasing(int count, params string[] cardinalPhrases)
    {
      int index = Math.Min(count, cardinalPhrases.Length - 1);
      return string.Format(cardinalPhrases[index], count);
    }

    public enum StringMetric
    {
      /// <summary>
      /// Calculates the Hammond distance, which only increments number of differences.
      /// </summary>
      Hammond,

      /// <summary>
      /// Calculates the Levenshtein Distance, which allows for insertions, deletions and modifications.
      /// </summary>
      Levenshtein,

      /// <summary>
      /// Calculates the Damerau-Levenshtein distance, which allows for insertions, deletions, modifications
      /// and swaps of adjacent characters.
      /// </summary>
      Damerau
    }

    public enum GrammarArticle
    {
      None,
      Definite,
      Indefinite
    }

    public enum GrammarCasing
    {
      Lower,
      Upper,
      AllUpper
    }

    public enum GrammarNumber
    {
      Singular,
      Plural
    }

    /// <summary>
    /// Read-only view of a string whose indexers return char.MinValue for positions outside it, so
    /// scanners can look ahead and behind freely; null text behaves as empty.
    /// </summary>
    public sealed class CharIndexer
    {
      private readonly string _string;

      public CharIndexer(string text)
      {
        _string = text;
        if (text == null)
        {
          Length = 0;
          return;
        }

        Length = text.Length;
      }

      public int Length { get; }

      public char this[int index]
      {
        get
        {
          if (index < 0)
            return char.MinValue;

          if (index >= Length)
            return char.MinValue;

          return _string[index];
        }
      }

      /// <summary>
      /// Substring-like read that pads with '\0' where the range leaves the string.
      /// </summary>
      public string this[int index, int length]
      {
        get
        {
          char[] chars = new char[length];
          for (int i = 0; i < length; i++)
            chars[i] = this[index + i];

          return new string(chars);
        }
      }

      /// <summary>
      /// regular uses char.IsDigit, which also accepts decimal digits of other scripts; subscript
      /// and superscript digits count only when their flags are set.
      /// </summary>
      public bool DigitAt(int index, bool regular = true, bool subscript = false, bool superscript = false)
      {
        if (index < 0)
          return false;

        if (index >= Length)
          return false;

        char c = _string[index];

        if (regular && char.IsDigit(c))
          return true;

        if (subscript)
          switch (c)
          {
            case '₀':
            case '₁':
            case '₂':
            case '₃':
            case '₄':
            case '₅':
            case '₆':
            case '₇':
            case '₈':
            case '₉': return true;
          }

        if (superscript)
          switch (c)
          {
            case '⁰':
            case '¹':
            case '²':
            case '³':
            case '⁴':
            case '⁵':
            case '⁶':
            case '⁷':
            case '⁸':
            case '⁹': return true;
          }

        return false;
      }

      /// <summary>
      /// Each flag adds one sign family: ASCII, subscript or superscript plus and minus.
      /// </summary>
      public bool SignAt(int index, bool regular = true, bool subscript = false, bool superscript = false)
      {
        if (index < 0)
          return false;

        if (index >= Length)
          return false;

        char c = _string[index];

        if (regular)
          if (c == '-' || c == '+')
            return true;

        if (subscript)
          if (c == '₋' || c == '₊')
            return true;

        if (superscript)
          if (c == '⁻' || c == '⁺')
            return true;

        return false;
      }

      /// <summary>
      /// Ordinal match of the given characters starting at index; MaskPattern uses it to find skip
      /// sequences.
      /// </summary>
      public bool CharacterEquals(int index, string characters)
      {
        int l = characters.Length;
        if (index + l >= Length)
          return false;

        for(int i = 0; i < l; i++)
        {
          char c0 = characters[i];
          char c1 = _string[index + i];
          if (c0 != c1) return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Immutable description of a maskable region: a trigger that opens it, optional terminals that
    /// close it, escape characters that hide the next character, skip sequences stepped over whole,
    /// whether it may span lines, and whether nested triggers need their own terminals. Builder
    /// methods return a new pattern, or this one when nothing changes.
    /// </summary>
    public class MaskPattern
    {
      /// <summary>
      /// Without a terminal the region runs to the end of the line.
      /// </summary>
      public static MaskPattern SingleLine(char trigger)
      {
        return SingleLine(trigger.ToString(), null);
      }

      public static MaskPattern SingleLine(char trigger, char terminal)
      {
        return SingleLine(trigger.ToString(), terminal.ToString());
      }

      public static MaskPattern SingleLine(string trigger, string terminal)
      {
        if (string.IsNullOrEmpty(terminal))
          return new MaskPattern(false, trigger, false, null, null, null);

        return new MaskPattern(false, trigger, false, new string[] { terminal }, null, null);
      }

      /// <summary>
      /// Without a terminal a multi-line region runs to the end of the text.
      /// </summary>
      public static MaskPattern MultiLine(char trigger, char terminal)
      {
        return MultiLine(trigger.ToString(), terminal.ToString());
      }

      public static MaskPattern MultiLine(string trigger, string terminal)
      {
        if (string.IsNullOrEmpty(terminal))
          return new MaskPattern(true, trigger, false, null, null, null);

        return new MaskPattern(true, trigger, false,  new string[] { terminal }, null, null);
      }

      /// <summary>
      /// An empty trigger would match at every index, so it is rejected.
      /// </summary>
      private MaskPattern(bool multiline, string trigger, bool trackDepth, string[] terminals, char[] escapes,
        string[] skips)
      {
        if (string.IsNullOrEmpty(trigger))
          throw new ArgumentNullException(nameof(trigger));

        Multiline = multiline;
        TrackDepth = trackDepth;
        Trigger = trigger;
        _terminals = terminals;
        _escapes = escapes;
        _skips = skips;
      }

      /// <summary>
      /// Null and empty arrays both mean none for these lists.
      /// </summary>
      private readonly string[] _terminals;
      private readonly char[] _escapes;
      private readonly string[] _skips;

      #region builder functions
      /// <summary>
      /// Adding an escape that is already present returns this pattern.
      /// </summary>
      public MaskPattern WithEscape(char escape)
      {
        if (IsEscape(escape))
          return this;

        var esc = _escapes;
        if (esc.IsNullOrEmpty())
        {
          esc = new char[] { escape };
        }
        else
        {
          esc = esc.Insert(esc.Length, escape);
        }

        return new MaskPattern(Multiline, Trigger, TrackDepth, _terminals, esc, _skips);
      }

      public MaskPattern WithTerminal(char terminal)
      {
        return WithTerminal(terminal.ToString());
      }

      public MaskPattern WithTerminal(string terminal)
      {
        if (string.IsNullOrEmpty(terminal))
          throw new ArgumentNullException(nameof(terminal));

        if (IsTerminal(terminal))
          return this;

        var ter = _terminals;
        if (ter.IsNullOrEmpty())
        {
          ter = new string[] { terminal };
        }
        else
        {
          ter = ter.Insert(ter.Length, terminal);
        }

        return new MaskPattern(Multiline, Trigger, TrackDepth, ter, _escapes, _skips);
      }

      public MaskPattern WithSkip(string skip)
      {
        if (string.IsNullOrEmpty(skip))
          throw new ArgumentNullException(nameof(skip));

        if (IsSkip(skip))
          return this;

        var skp = _skips;
        if (skp.IsNullOrEmpty())
        {
          skp = new string[] { skip };
        }
        else
        {
          skp = skp.Insert(skp.Length, skip);
        }

        return new MaskPattern(Multiline, Trigger, TrackDepth, _terminals, _escapes, skp);
      }

      public MaskPattern AsSingleLine()
      {
        if (!Multiline)
          return this;

        return new MaskPattern(false, Trigger, TrackDepth, _terminals, _escapes, _skips);
      }

      public MaskPattern AsMultiLine()
      {
        if (Multiline)
          return this;

        return new MaskPattern(true, Trigger, TrackDepth, _terminals, _escapes, _skips);
      }


      public MaskPattern ReplaceTrigger(string trigger)
      {
        if (string.Equals(Trigger, trigger))
          return this;

        return new MaskPattern(Multiline, trigger, TrackDepth, _terminals, _escapes, _skips);
      }

      /// <summary>
      /// With depth tracking each repeated trigger needs its own terminal, so "((x))" is masked up
      /// to the final ')'.
      /// </summary>
      public MaskPattern WithDepthTracking()
      {
        if (TrackDepth)
          return this;
        
        return new MaskPattern(Multiline, Trigger, true, _terminals, _escapes, _skips);
      }

      public MaskPattern WithoutDepthTracking()
      {
        if (!TrackDepth)
          return this;

        return new MaskPattern(Multiline, Trigger, false, _terminals, _escapes, _skips);
      }

      #endregion

      #region queries
      public bool Multiline { get; }
      public bool TrackDepth { get; }
      public string Trigger { get; }

      private bool IsEscape(char c)
      {
        if (_escapes == null) return false;
        for (int i = 0; i < _escapes.Length; i++)
          if (_escapes[i] == c)
            return true;

        return false;
      }

      private bool IsTerminal(string s)
      {
        if (_terminals.IsNullOrEmpty()) return false;
        for (int i = 0; i < _terminals.Length; i++)
          if (string.Equals(_terminals[i], s))
            return true;

        return false;
      }

      private bool IsSkip(string s)
      {
        if (_skips.IsNullOrEmpty()) return false;
        for (int i = 0; i < _skips.Length; i++)
          if (string.Equals(_skips[i], s))
            return true;

        return false;
      }

      #endregion

      public override string ToString()
      {
        var us = Multiline ? "...¶..." : "...";

        var su = string.Empty;
        if (_terminals != null && _terminals.Length == 1)
          su = _terminals[0];
        else if (_terminals != null && _terminals.Length > 1)
          su = "[" + string.Join(", ", _terminals) + "]";

        return Trigger + us + su;
      }

      /// <summary>
      /// Reads through the indexer, so a trigger that would run past the end simply fails to match.
      /// </summary>
      public bool EvaluateTrigger(CharIndexer indexer, int index)
      {
        for (int j = 0; j < Trigger.Length; j++)
        {
          char c0 = Trigger[j];
          char c1 = indexer[index + j];
          if (c0 != c1)
            return false;
        }

        return true;
      }

      /// <summary>
      /// Returns the inclusive index where the region ends, scanning from index. Per character, in
      /// this order: a single-line region stops before a line break, skips jump over their
      /// sequence, an escape hides the next character, a nested trigger raises depth when tracking,
      /// and a terminal lowers it; depth 0 returns the terminal's last index, and an unclosed
      /// region runs to the last index.
      /// </summary>
      public int EvaluateTerminus(CharIndexer indexer, int index)
      {
        var hasSkips = !_skips.IsNullOrEmpty();
        var hasEscapes = !_escapes.IsNullOrEmpty();

        if (_terminals.IsNullOrEmpty())
          return FindPatternTerminusWithoutTerminals(indexer, index);

        int depth = 1;

        for (int k = index; k < indexer.Length; k++)
        {
          var ki = indexer[k];

          // The region ends at the character before the break, leaving the break unmasked.
          if (!Multiline)
            if (ki == '\n' || ki == '\r')
              return k - 1;

          if (hasSkips)
          {
            int skip = SkipDistanceAt(indexer, k);
            if (skip > 0)
            {
              k += skip - 1; // incremented by the loop
              continue;
            }
          }

          // Escapes are tested before terminals, so a backslash before a quote keeps a string
          // open.
          if (hasEscapes && IsEscape(ki))
          {
            // Skip one character and continue
            k++; // now skipped character
            continue;
          }

          // Nested triggers count only with depth tracking: "((x))" scanned from index 1 reaches
          // depth 2 before closing at index 4.
          if (TrackDepth && EvaluateTrigger(indexer, k))
          {
            depth += 1;
            continue;
          }

          var terminus = TerminalLengthAt(indexer, k);
          if (terminus > 0)
          {
            // Encountered terminus, but do we decrement depth or not?
            if (TrackDepth)
            {
              depth -= 1;
            }
            else
            {
              depth = 0;
            }

            // We're out!
            if (depth == 0)
              return k + terminus - 1;
          }
        }

        // Eat the rest
        return indexer.Length - 1;
      }

      private int FindPatternTerminusWithoutTerminals(CharIndexer indexer, int index)
      {
        if (!Multiline)
        {
          for (int k = index; k < indexer.Length; k++)
          {
            var ki = indexer[k];
            if (ki == '\n' || ki == '\r')
              return k - 1;
          }
        }

        // Eat the rest
        return indexer.Length - 1;
      }

      /// <summary>
      /// The first matching skip wins; the verbatim literal pattern skips a doubled quote so it
      /// does not end the string.
      /// </summary>
      private int SkipDistanceAt(CharIndexer indexer, int index)
      {
        for (int i = 0; i < _skips.Length; i++)
        {
          var sk = _skips[i];
          bool match = indexer.CharacterEquals(index, sk);

          if (match)
            return sk.Length;
        }

        return 0;
      }

      /// <summary>
      /// Returns the length of the first terminal matching at index, or 0; the caller adds length
      /// minus one to report the terminal's last character.
      /// </summary>
      private int TerminalLengthAt(CharIndexer indexer, int index)
      {
        foreach (string ter in _terminals)
        {
          bool match = true;
          for (int j = 0; j < ter.Length; j++)
          {
            char c0 = indexer[index + j];
            char c1 = ter[j];
            if (c0 != c1)
            {
              match = false;
              break;
            }
          }

          if (match)
            return ter.Length;
        }

        return 0;
      }

      #region statics
      /// <summary>
      /// Ready-made patterns for C# literals and comments and for bracket pairs; the bracket
      /// patterns track depth so nested pairs mask as one region.
      /// </summary>
      public static MaskPattern CsCharLiteral { get; }
      = SingleLine('\'', '\'').WithEscape('\\');

      public static MaskPattern CsStringLiteral { get; }
      = SingleLine('\"', '\"').WithEscape('\\');

      public static MaskPattern CsInterpolation { get; }
      = SingleLine("$\"", "\"").WithEscape('\\');

      public static MaskPattern CsVerbatimLiteral { get; }
      = MultiLine("@\"", "\"").WithSkip("\"\"");

      public static MaskPattern CsLineComment { get; }
      = SingleLine("//", null);

      public static MaskPattern CsBlockComment { get; }
      = MultiLine("/*", "*/");

      public static MaskPattern Parentheses { get; }
      = MultiLine('(', ')').WithDepthTracking();

      public static MaskPattern CurlyBraces { get; }
      = MultiLine('{', '}').WithDepthTracking();

      public static MaskPattern SquareBrackets { get; }
      = MultiLine('[', ']').WithDepthTracking();

      #endregion
    }

    /// <summary>
    /// Immutable mask over a string, with true meaning masked. A mask whose entries are all true or
    /// all false keeps no array, only Length and the counts, and its indexer answers from them.
    /// </summary>
    public struct Mask
    {
      /// <summary>
      /// Zero length and no array.
      /// </summary>
      public static Mask Empty => new Mask(null, 0, 0);

      private readonly bool[] _mask;

      /// <summary>
      /// Counts the true entries so the private constructor can drop the array for a uniform mask.
      /// </summary>
      public Mask(bool[] mask)
        : this(mask, mask.Length, CountTrues(mask))
      {
      }

      private static int CountTrues(bool[] array)
      {
        int c = 0;
        for (int i = 0; i < array.Length; i++)
          if (array[i])
            c++;

        return c;
      }

      /// <summary>
      /// Uniform mask of any length without allocating an array; the length check runs after the
      /// chained constructor.
      /// </summary>
      public Mask(int length, bool constantValue)
        : this(null, length, constantValue ? length : 0)
      {
        if (length < 0)
          throw new ArgumentException("Length may not be negative.");
      }

      /// <summary>
      /// When every entry agrees the array is dropped, and the rest of the struct treats a null
      /// array as uniform.
      /// </summary>
      private Mask(bool[] mask, int length, int maskedCount)
      {
        _mask = mask;
        Length = length;
        MaskedCount = maskedCount;
        UnmaskedCount = length - maskedCount;
        if (MaskedCount == 0 || UnmaskedCount == 0)
          _mask = null;
      }

      /// <summary>
      /// Swaps masked and unmasked counts; a uniform mask stays without an array.
      /// </summary>
      public static Mask operator !(Mask operand)
      {
        if (operand._mask == null)
          return new Mask(null, operand.Length, operand.UnmaskedCount);

        return new Mask(operand._mask.Negate(), operand.Length, operand.UnmaskedCount);
      }

      public static Mask operator &(Mask a, Mask b)
      {
        return Op(a, b, (v0, v1) => v0 & v1);
      }

      public static Mask operator |(Mask a, Mask b)
      {
        return Op(a, b, (v0, v1) => v0 | v1);
      }

      /// <summary>
      /// Combines masks of equal length, first swapping so a uniform mask is in a. Two uniform
      /// masks apply the operator once; with one uniform mask the operator is probed with true and
      /// false to see whether the result is constant, the other mask, or its negation. Example:
      /// all-false OR b returns b, and all-false AND b is all false.
      /// </summary>
      private static Mask Op(Mask a, Mask b, Func<bool, bool, bool> op)
      {
        if (a.Length != b.Length)
          throw new ArgumentException("Masks must have the same length.");

        if (a.Length == 0)
          return Empty;

        // Nice-to-have convenience
        if (b._mask == null) Maths.Swap(ref a, ref b);

        bool ac = a._mask == null;
        bool bc = b._mask == null;

        // Both are constant
        if (ac && bc) return new Mask(a.Length, op(a[0], b[0]));

        // For one-side-is-constant situation
        if (ac)
        {
          bool constant_true = op(a[0], true);
          bool constant_false = op(a[0], false);

          if (constant_true == constant_false)
            return new Mask(null, a.Length, constant_true ? a.Length : 0);

          if (constant_true)
            return b;

          return !b;
        }

        // Neither is constant, so loop it in all its glory.
        var mask = new bool[a.Length];

        for (int i = 0; i < a.Length; i++)
          mask[i] = op(a._mask[i], b._mask[i]);

        return new Mask(mask);
      }

      public int Length { get; }
      public int MaskedCount { get; }
      public int UnmaskedCount { get; }

      /// <summary>
      /// With an array, out-of-range indices throw from the array; a uniform mask checks the range
      /// itself and returns true only when nothing is unmasked.
      /// </summary>
      public bool this[int index]
      {
        get
        {
          if (_mask != null)
            return _mask[index];

          if (index < 0 || index >= Length)
            throw new IndexOutOfRangeException();

          return UnmaskedCount == 0;
        }
      }

      public bool IsMasked(int index)
      {
        return this[index];
      }

      public bool IsUnmasked(int index)
      {
        return !this[index];
      }

      public override string ToString()
      {
        return ToString('●', '○');
      }

      /// <summary>
      /// Example: a four-character mask with the middle two masked prints "○●●○".
      /// </summary>
      public string ToString(char maskedSymbol, char unmaskedSymbol)
      {
        if (Length == 0)
          return string.Empty;

        if (MaskedCount == 0)
          return new string(unmaskedSymbol, Length);

        if (UnmaskedCount == 0)
          return new string(maskedSymbol, Length);

        char[] chars = new char[Length];

        for (int i = 0; i < Length; i++)
          chars[i] = _mask[i] ? maskedSymbol : unmaskedSymbol;

        return new string(chars);
      }

      /// <summary>
      /// Yields (start, length) runs of true entries; after a run ending at j, i is set to the
      /// unmasked j so the loop continues right after it. Example: ○●●○● gives (1, 2) and (4, 1).
      /// </summary>
      public IEnumerable<(int index, int length)> MaskedBlocks
      {
        get
        {
          if (_mask == null)
          {
            if (MaskedCount > 0)
              yield return (0, Length);
            yield break;
          }

          for (int i = 0; i < _mask.Length; i++)
          {
            if (!_mask[i]) continue;

            for (int j = i + 1; j <= _mask.Length; j++)
            {
              if (j == _mask.Length)
              {
                yield return (i, j - i);
                break;
              }
              else if (!_mask[j])
              {
                yield return (i, j - i);
                i = j;
                break;
              }
            }
          }
        }
      }

      /// <summary>
      /// Same scan for runs of false entries; Excise uses it to keep the unmasked text.
      /// </summary>
      public IEnumerable<(int index, int length)> UnmaskedBlocks
      {
        get
        {
          if (_mask == null)
          {
            if (UnmaskedCount > 0)
              yield return (0, Length);
            yield break;
          }

          for (int i = 0; i < _mask.Length; i++)
          {
            if (_mask[i]) continue;

            for (int j = i + 1; j <= _mask.Length; j++)
            {
              if (j == _mask.Length)
              {
                yield return (i, j - i);
                break;
              }
              else if (_mask[j])
              {
                yield return (i, j - i);
                i = j;
                break;
              }
            }
          }
        }
      }

      /// <summary>
      /// Validates the range first; a uniform mask answers from its counts without looking at
      /// positions.
      /// </summary>
      public bool IsFullyMasked(int index, int length)
      {
        if (index < 0)
          throw new IndexOutOfRangeException("Index may not be negative.");

        if (length <= 0)
          throw new ArgumentException("Lengh must be strictly positive.");

        if (index + length > Length)
          throw new IndexOutOfRangeException("Index+Length may not exceed the mask length.");

        if (_mask != null)
        {
          for (int i = index; i < index + length; i++)
            if (!_mask[i])
              return false;

          return true;
        }
        else
        {
          return this.UnmaskedCount == 0;
        }
      }

      /// <summary>
      /// Validates the range first; a uniform mask is fully unmasked only when nothing in it is
      /// masked.
      /// </summary>
      public bool IsFullyUnmasked(int index, int length)
      {
        if (index < 0)
          throw new IndexOutOfRangeException("Index may not be negative.");

        if (length <= 0)
          throw new ArgumentException("Lengh must be strictly positive.");

        if (index + length > Length)
          throw new IndexOutOfRangeException("Index+Length may not exceed the mask length.");

        if (_mask != null)
        {
          for (int i = index; i < index + length; i++)
            if (_mask[i])
              return false;

          return true;
        }
        else
        {
          return this.MaskedCount == 0;
        }
      }

      /// <summary>
      /// Widens each masked run by one position on each side: a position becomes masked when either
      /// original neighbour was, and the ends need only their inner neighbour. Example: ○○●○○
      /// becomes ○●●●○.
      /// </summary>
      public Mask GrowMaskedBlocks()
      {
        if (_mask == null)
          return this;

        bool[] array = _mask.Duplicate();

        if (array.Length > 1)
        {
          if (array[1]) array[0] = true;
          if (array[array.Length - 2]) array[array.Length - 1] = true;
        }

        for (int i = 1; i < array.Length - 1; i++)
          if (_mask[i - 1] || array[i + 1])
            array[i] = true;

        return new Mask(array);
      }

      /// <summary>
      /// Narrows each masked run by one position on each side: a position stays masked only when
      /// both original neighbours were. Example: ○●●●○ becomes ○○●○○.
      /// </summary>
      public Mask ShrinkMaskedBlocks()
      {
        if (_mask == null)
          return this;

        bool[] array = _mask.Duplicate();

        if (array.Length > 1)
        {
          if (!array[1]) array[0] = false;
          if (!array[array.Length - 2]) array[array.Length - 1] = false;
        }

        for (int i = 1; i < array.Length - 1; i++)
          if (!_mask[i - 1] || !array[i + 1])
            array[i] = false;

        return new Mask(array);
      }

      /// <summary>
      /// Replaces masked characters with stamp, keeping the length and every position; the target
      /// must match the mask length. Example: mask ○●●○ on "a//b" with '#' gives "a##b".
      /// </summary>
      public string Apply(string target, char stamp = ' ')
      {
        if (target.Length != Length)
          throw new ArgumentException("Target string must have the same length as the mask.");

        if (stamp == nil)
          throw new ArgumentNullException(nameof(stamp));

        if (MaskedCount == 0)
          return target;

        if (UnmaskedCount == 0)
          return new string(stamp, Length);

        char[] chars = target.ToCharArray();
        for (int i = 0; i < _mask.Length; i++)
          if (_mask[i])
            chars[i] = stamp;

        return new string(chars);
      }

      /// <summary>
      /// Returns only the unmasked characters in order, so mask ○●●○ on "a//b" gives "ab"; the
      /// target must match the mask length.
      /// </summary>
      public string Excise(string target)
      {
        if (target.Length != Length)
          throw new ArgumentException("Target string must have the same length as the mask.");

        if (MaskedCount == 0)
          return target;

        if (UnmaskedCount == 0)
          return string.Empty;

        var builder = new StringBuilder(UnmaskedCount);
        foreach (var block in this.UnmaskedBlocks)
        {
          string substr = target.Substring(block.index, block.length);
          builder.Append(substr);
        }

        return builder.ToString();
      }
    }
  }
}
