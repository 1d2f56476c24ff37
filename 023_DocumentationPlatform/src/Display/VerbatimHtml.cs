using System;

namespace DocumentationPlatform.Display
{
    /// <summary>
    /// Finds the parts of an HTML page that must be copied unchanged: every
    /// tag, and the contents of code, pre, math, script and style elements
    /// and of elements carrying the math class.
    /// </summary>
    internal static class VerbatimHtml
    {
        static readonly string[] _tags = { "code", "pre", "math", "script", "style" };
        static readonly string[] _classes = { "math" };
        static readonly char[] _space = { ' ', '\t', '\r', '\n' };

        /// <summary>
        /// One flag per character, true wherever text must be copied
        /// unchanged.
        /// </summary>
        public static bool[] Mark(string html)
        {
            // Every tag is marked, and text only while inside a verbatim element.
            var mark = new bool[html.Length];

            string protectedTag = null;
            var depth = 0;

            for (var position = 0; position < html.Length; position++)
            {
                if (html[position] != '<'
                    || (depth > 0 && IsRawTextLessThan(html, position, protectedTag)))
                {
                    // depth counts nested open tags of the same name as the verbatim element, so
                    // an inner one does not end protection early.
                    mark[position] = depth > 0;
                    continue;
                }

                var end = FindTagEnd(html, position);
                for (var i = position; i <= end; i++)
                {
                    mark[i] = true;
                }

                if (TryReadTagName(html, position, end, out var name, out var closing, out var empty))
                {
                    // Outside protection, only a tag that opens a verbatim element starts it;
                    // closing and self-closing tags never do.
                    if (depth == 0)
                    {
                        if (!closing && !empty && IsVerbatim(html, position, end, name))
                        {
                            protectedTag = name;
                            depth = 1;
                        }
                    }
                    else if (string.Equals(name, protectedTag, StringComparison.OrdinalIgnoreCase))
                    {
                        if (closing) { depth -= 1; }
                        else if (!empty) { depth += 1; }
                    }
                }

                // The loop's increment then moves just past the tag.
                position = end;
            }

            return mark;
        }

        /// <summary>
        /// A comment runs to its own terminator, since a '>' within it is not
        /// the tag's end - and terminates at the end of the text unclosed.
        /// </summary>
        static int FindTagEnd(string html, int start)
        {
            if (string.CompareOrdinal(html, start, "<!--", 0, 4) == 0)
            {
                var close = html.IndexOf("-->", start + 4, StringComparison.Ordinal);
                // An unclosed comment or tag runs to the end of the text, marking everything left.
                return close < 0 ? html.Length - 1 : close + 2;
            }

            var end = html.IndexOf('>', start + 1);
            return end < 0 ? html.Length - 1 : end;
        }

        // Reads the element name, and whether the tag closes an element or
        // closes itself.
        static bool TryReadTagName(string html, int start, int end, out string name, out bool closing, out bool empty)
        {
            name = null;
            closing = false;
            empty = false;

            var i = start + 1;
            // Returns false for comments, doctypes and a bare '<'; those are marked but never
            // change protection.
            if (i > end) { return false; }
            if (html[i] == '/') { closing = true; i += 1; }

            var nameStart = i;
            while (i <= end && char.IsLetterOrDigit(html[i])) { i += 1; }
            if (i == nameStart) { return false; }

            name = html.Substring(nameStart, i - nameStart);

            var last = end - 1;                       // end is the '>'
            while (last > start && char.IsWhiteSpace(html[last])) { last -= 1; }
            // A tag ending in "/>" closes itself, e.g. "<code/>" opens no protection.
            empty = last > start && html[last] == '/';
            return true;
        }

        // Inside script or style, a '<' is text unless it begins the element's closing tag.
        static bool IsRawTextLessThan(string html, int position, string tag)
        {
            if (!string.Equals(tag, "script", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(tag, "style", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return string.Compare(html, position, "</" + tag, 0, tag.Length + 2, StringComparison.OrdinalIgnoreCase) != 0;
        }

        static bool IsVerbatim(string html, int start, int end, string name)
        {
            foreach (var tag in _tags)
            {
                if (string.Equals(name, tag, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return HasVerbatimClass(html, start, end);
        }

        /// <summary>
        /// An element whose class attribute holds a verbatim class is
        /// verbatim as well.
        /// </summary>
        static bool HasVerbatimClass(string html, int start, int end)
        {
            // Only the first "class=" in the tag is looked at; a match inside another attribute's
            // name also counts.
            var at = html.IndexOf("class=", start, end - start + 1, StringComparison.OrdinalIgnoreCase);
            if (at < 0) { return false; }

            var i = at + 6;
            if (i > end) { return false; }

            var quote = html[i];
            // An unquoted value runs to whitespace or the tag's end.
            if (quote == '"' || quote == '\'') { i += 1; } else { quote = '\0'; }

            for (var j = i; j <= end; j++)
            {
                var c = html[j];
                if (quote == '\0'
                    ? char.IsWhiteSpace(c) || c == '>'
                    : c == quote)
                {
                    return ContainsClass(html.Substring(i, j - i));
                }
            }

            // No terminator found: the rest of the tag, including its '>', is taken as the value.
            return ContainsClass(html.Substring(i, end - i + 1));
        }

        static bool ContainsClass(string value)
        {
            var classes = value.Split(_space, StringSplitOptions.RemoveEmptyEntries);
            foreach (var c in classes)
            {
                foreach (var wanted in _classes)
                {
                    if (string.Equals(c, wanted, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
