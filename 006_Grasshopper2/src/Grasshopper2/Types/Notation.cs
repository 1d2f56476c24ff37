/*
 * Splits a notation string into fragments, either named "name:value" pairs or comma-separated
 * values, and keeps all whitespace so the fragments joined together give back the parsed text.
 * Colons and commas inside character literals, string literals and brackets are masked out first,
 * so nested text is never split. Each fragment records its text, and Elements maps the fragments
 * back to character positions starting at Offset.
 */
using System.Collections.Generic;
using System.Text;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types;

public sealed class Notation
{
    private readonly NotationFragment[] _fragments;

    public static Notation TryParse(string notation, out ParseFailure failure, int firstChar = 0, int lastChar = int.MaxValue)
    {
        // Narrows the input only when a sub-range is asked for. Otherwise the whole string is used
        // and firstChar is reset to 0, which also turns a negative start into 0.
        if (firstChar > 0 || (firstChar == 0 && lastChar < notation.Length - 1))
        {
            notation = notation.Substring(firstChar, lastChar.Clip(firstChar, notation.Length - 1), true);
        }
        else
        {
            firstChar = 0;
        }

        Prose.Mask mask = Prose.MaskString(notation, Prose.MaskPattern.CsCharLiteral, Prose.MaskPattern.CsStringLiteral, Prose.MaskPattern.CurlyBraces, Prose.MaskPattern.Parentheses, Prose.MaskPattern.SquareBrackets);

        List<int> named = new();
        List<int> commas = new();

        for (int i = 0; i < notation.Length; i++)
        {
            if (mask.IsUnmasked(i))
            {
                if (notation[i] == ':')
                {
                    named.Add(i);
                }
                else if (notation[i] == ',')
                {
                    commas.Add(i);
                }
            }
        }

        failure = null;
        List<NotationFragment> fragments = new();
        // When both appear, colons take priority and commas are ignored. For "a:1 b:2" the colons
        // sit at 1 and 5, which yields name "a" with value "1 " and name "b" with value "2".
        if (named.Count > 0)
        {
            for (int i = 0; i < named.Count; i++)
            {
                int idx = named[i];
                // The name starts just after the nearest whitespace before the colon, or at the
                // beginning of the text.
                int start = StartOfName(notation, idx);
                // Any text before the first name becomes an unnamed fragment. For "x a:1" that is
                // "x ".
                if (i == 0 && start > 0)
                {
                    NotationString leading = notation.Substring(0, start - 1, true);
                    fragments.Add(new NotationFragment(string.Empty, string.Empty, leading));
                }
                // A value runs up to the start of the next name, so whitespace between pairs ends
                // up in the value, where NotationString keeps it as a suffix.
                int end = notation.Length;
                if (i < named.Count - 1)
                {
                    end = StartOfName(notation, named[i + 1]);
                }

                NotationString name = notation.Substring(start, idx - 1, true);
                NotationString value = notation.Substring(idx + 1, end - 1, true);

                fragments.Add(new NotationFragment(name, ":", value));
            }
        }
        else if (commas.Count > 0)
        {
            var values = notation.SplitAtIndex(commas, SplitOptions.SegmentsBetweenIndices);
            string separator = string.Empty;
            foreach (string value in values)
            {
                // Only the first value has an empty separator and each later one carries ",", so
                // joining the fragments puts every comma back.
                fragments.Add(new NotationFragment(string.Empty, separator, (NotationString)value));
                separator = ",";
            }
        }
        else
        {
            // With no unmasked colon or comma, the failure spans the parsed range, and an empty
            // Notation is still returned.
            failure = new ParseFailure("I'm not yet smart enough to parse notation with mixed comma-separated and named values.", firstChar, firstChar + notation.Length);
        }

        return new Notation(firstChar, fragments.ToArray());
    }

    private static int EndOfWhitespace(string text, int from)
    {
        for (int i = from + 1; i < text.Length; i++)
        {
            if (!char.IsWhiteSpace(text[i]))
            {
                return i - 1;
            }
        }

        return text.Length - 1;
    }
    /// <summary>
    /// Scans back from just before the colon and returns the index after the first whitespace it
    /// finds, or 0 if there is none.
    /// </summary>
    private static int StartOfName(string text, int from)
    {
        for (int i = from - 1; i >= 0; i--)
        {
            if (char.IsWhiteSpace(text[i]))
            {
                return i + 1;
            }
        }

        return 0;
    }

    private static bool IsNameChar(char c) => char.IsLetter(c) || (c == '_') || (c == '-');

    public Notation(params NotationFragment[] elements) : this(0, elements) { }

    public Notation(int offset, params NotationFragment[] elements)
    {
        this.Offset = offset;
        // A null array is replaced by an empty one, so Count and enumeration never see null.
        _fragments = elements ?? [];
    }

    public int Offset { get; }
    public int Count => _fragments.Length;
    public NotationFragment this[int index] => _fragments[index];
    /// <summary>
    /// Yields inclusive start and end positions for each fragment, measured from Offset by the
    /// fragment's text length. With Offset 10 and fragments "a:1 " and "b:2", the results are 10–13
    /// and 14–16.
    /// </summary>
    public IEnumerable<(NotationFragment fragment, int index, int from, int to)> Elements
    {
        get
        {
            int offset = Offset;
            for (int i = 0; i < _fragments.Length; i++)
            {
                NotationFragment element = _fragments[i];
                int end = offset + element.ToString().Length - 1;
                yield return (element, i, offset, end);
                offset = end + 1;
            }
        }
    }
    public override string ToString()
    {
        StringBuilder result = new();
        foreach (NotationFragment element in _fragments)
        {
            result.Append(element);
        }

        return result.ToString();
    }
}
