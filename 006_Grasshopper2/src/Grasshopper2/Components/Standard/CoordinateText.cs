/*
 * Parses and formats numbers with a given culture, defaulting to the invariant culture, and
 * provides the delimiter unescaping and line splitting the coordinate readers and writers share.
 */
using System;
using System.Globalization;

namespace Grasshopper2.Components.Standard {

/// <summary>Locale-independent number/text helpers shared by the coordinate I/O components.</summary>
internal static class CoordinateText {
    public static double ParseDouble(string text) => ParseDouble(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Failure returns 0.0, so bad text cannot be told apart from "0"; use TryParseDouble when that
    /// matters.
    /// </summary>
    public static double ParseDouble(string text, CultureInfo culture) {
        return TryParseDouble(text, culture, out double value) ? value : 0.0;
    }

    public static bool TryParseDouble(string text, out double value) =>
        TryParseDouble(text, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Text is trimmed first, and a null culture falls back to invariant. NumberStyles.Float
    /// accepts a sign, a decimal point and an exponent but no thousands separators.
    /// </summary>
    public static bool TryParseDouble(string text, CultureInfo culture, out double value) {
        return double.TryParse(
            text?.Trim(),
            NumberStyles.Float,
            culture ?? CultureInfo.InvariantCulture,
            out value);
    }

    public static string FormatDouble(double value) => FormatDouble(value, CultureInfo.InvariantCulture);

    public static string FormatDouble(double value, CultureInfo culture) {
        // Writes up to twelve decimals with no trailing zeros, so 1.5 gives "1.5" and 2.0 gives
        // "2".
        return value.ToString("0.############", culture ?? CultureInfo.InvariantCulture);
    }

    public static string UnescapeDelimiter(string delimiter) {
        if (string.IsNullOrEmpty(delimiter)) {
            return delimiter;
        }
        // Only the two-character escape backslash-t becomes a tab; other text passes through
        // unchanged.
        return delimiter.Replace("\\t", "\t");
    }

    public static string[] SplitLines(string text) {
        if (string.IsNullOrEmpty(text)) {
            return Array.Empty<string>();
        }
        // CRLF and lone CR are turned into LF first; text ending in a newline yields a final empty
        // entry.
        return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
    }
}
}
