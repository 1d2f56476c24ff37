/*
 * Splits text into leading whitespace, trimmed content and trailing whitespace, so the content can
 * be read on its own while ToString still reproduces the input exactly.
 */
using System;

namespace Grasshopper2.Types;

public sealed class NotationString
{
    public NotationString(string prefix, string text, string suffix)
    {
        this.Prefix = prefix ?? string.Empty;
        this.String = text ?? string.Empty;
        this.Suffix = suffix ?? string.Empty;
    }

    public static implicit operator NotationString(string text)
    {
        // Blank text is kept as the prefix alone, and null becomes empty through the constructor.
        // This case must come first, because for all-whitespace text both scans would count every
        // character and the trimmed length would go negative.
        if (string.IsNullOrWhiteSpace(text))
        {
            return new NotationString(text, null, null);
        }

        int prefixLength = 0;
        int suffixLength = 0;

        for (int i = 0; i < text.Length; i++)
        {
            if (!char.IsWhiteSpace(text[i]))
            {
                break;
            }

            prefixLength++;
        }

        for (int i = text.Length - 1; i >= 0; i--)
        {
            if (!char.IsWhiteSpace(text[i]))
            {
                break;
            }

            suffixLength++;
        }

        string prefix, suffix;

        prefix = text.Substring(0, prefixLength);
        // For "  ab ", the prefix length is 2 and the suffix length is 1, giving "  ", "ab" and "
        // ".
        suffix = text.Substring((text.Length - suffixLength));

        string trimmed = text.Substring(prefixLength, (text.Length - prefixLength - suffixLength));

        return new NotationString(prefix, trimmed, suffix);
    }

    public string Prefix { get; }
    public string String { get; }
    public string Suffix { get; }

    public override string ToString() => Prefix + String + Suffix;
}
