/*
 * Checks generated component source for `access` calls whose method family (Item, Twig or Tree)
 * disagrees with the `Access.X` declared for the same parameter index. Check first blanks comments
 * and literals to spaces at equal length, so offsets found in the cleaned text also index the
 * original source. ExtractDeclaredAccesses reads the parameter array after each of the two method
 * names into a table indexed by parameter. ScanAccessCalls then matches literal-index Get/Set
 * calls and looks Get calls up in the input table and Set calls in the output table. It emits one
 * error per mismatch, with a zero-based line and column taken from the original source.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Grasshopper2.Expressions;

namespace Grasshopper2.Components.Descriptive
{
    /// <summary>
    /// Catches the "access.GetTwig on a parameter declared Access.Item" class of bug
    /// before <c>dotnet build</c> ever runs, by lexically cross-checking the access
    /// method call at each call site against the <c>Access.X</c> declared in the
    /// paired <c>CreateInputParameters</c> / <c>CreateOutputParameters</c> body.
    /// Works only on statically-resolvable integer-literal indices; non-literal
    /// indices are skipped silently because v1 has no constant-propagation.
    /// </summary>
    internal static class AiAccessLevelChecker
    {
        public static CodeDiagnostic[] Check(string source)
        {
            // Null or empty source yields no diagnostics.
            if (string.IsNullOrEmpty(source))
            {
                return System.Array.Empty<CodeDiagnostic>();
            }

            // Strip comments and string literals before brace-matching. LLMs occasionally
            // write braces inside comments or strings that would otherwise corrupt the
            // <c>new IParameter[] { ... }</c> range detection and silently skip the rule.
            var clean = StripCommentsAndStrings(source);

            // When a method name or its parameter array is absent, the table is empty and every
            // call in that direction falls out at the range check in ScanAccessCalls.
            var declaredInputs = ExtractDeclaredAccesses(clean, "CreateInputParameters");
            var declaredOutputs = ExtractDeclaredAccesses(clean, "CreateOutputParameters");

            var diagnostics = new List<CodeDiagnostic>();
            // Both texts are passed: matching runs on the cleaned copy so commented-out calls are
            // ignored, while line and column are measured on the original; offsets agree because
            // stripping keeps the length.
            ScanAccessCalls(source, clean, declaredInputs, declaredOutputs, diagnostics);
            return diagnostics.ToArray();
        }

        private static void ScanAccessCalls(
            string source,
            string clean,
            AccessKind?[] inputs,
            AccessKind?[] outputs,
            List<CodeDiagnostic> diagnostics)
        {
            // Match `access.Get*(intLiteral` and `access.Set*(intLiteral` for the
            // Item, Twig and Tree families.
            var callRegex = new Regex(
                @"\baccess\s*\.\s*(Get|Set)(Item|Twig|Tree|ITwig|ITree)\b\s*(?:<[^>]*>\s*)?\(\s*(\d+)",
                RegexOptions.Compiled);

            // The pattern allows an optional generic argument list before the parenthesis, e.g.
            // `access.GetTwig<int>(2` gives groups Get, Twig and 2; calls whose first argument is
            // not a digit run do not match at all.
            var matches = callRegex.Matches(clean);
            foreach (Match match in matches)
            {
                var direction = match.Groups[1].Value;
                var method = match.Groups[2].Value;
                // TryParse fails for a digit run too large for int, and such a call is ignored.
                if (!int.TryParse(match.Groups[3].Value, out var index))
                {
                    continue;
                }

                var known = MethodToAccess(method);
                // Get calls read inputs and Set calls write outputs, so the direction picks the
                // table the index is looked up in.
                var declared = direction == "Set" ? outputs : inputs;
                // An index past the end of the table, or an element with no literal `Access.X`,
                // gives nothing to compare, so no diagnostic is raised.
                if (index < 0 || index >= declared.Length || declared[index] == null)
                {
                    continue;
                }
                if (declared[index]!.Value == known)
                {
                    continue;
                }

                // match.Index comes from the cleaned text but is valid in source because both
                // strings have the same length.
                var (line, column) = LineColumnAt(source, match.Index);
                var directionWord = direction == "Set" ? "output" : "input";
                var suggestion = AccessToMethod(declared[index]!.Value, method.StartsWith("I"));
                diagnostics.Add(CodeDiagnostic.CreateError(
                    $"Access-level mismatch on {directionWord} parameter {index}: declared as Access.{declared[index]!.Value} but called via access.{direction}{method}. " +
                    $"Either change the parameter to Access.{known} or change the call to access.{direction}{suggestion}.",
                    match.Index,
                    match.Length,
                    line,
                    column));
            }
        }

        /// <summary>
        /// Every word the call regex can capture is listed here, so the throwing arm is not reached
        /// from ScanAccessCalls.
        /// </summary>
        private static AccessKind MethodToAccess(string method) => method switch
        {
            "Item" => AccessKind.Item,
            "Twig" or "ITwig" => AccessKind.Twig,
            "Tree" or "ITree" => AccessKind.Tree,
            _ => throw new System.ArgumentOutOfRangeException(nameof(method)),
        };

        /// <summary>
        /// Inverse of MethodToAccess, used only to build the suggested call; isTypedAware affects
        /// Twig and Tree only.
        /// </summary>
        private static string AccessToMethod(AccessKind kind, bool isTypedAware) => kind switch
        {
            AccessKind.Item => "Item",
            AccessKind.Twig => isTypedAware ? "ITwig" : "Twig",
            AccessKind.Tree => isTypedAware ? "ITree" : "Tree",
            _ => throw new System.ArgumentOutOfRangeException(nameof(kind)),
        };

        /// <summary>
        /// Finds the declared Access for each element of the parameter array returned by
        /// <paramref name="methodName"/> in the (comment + string-literal) stripped source.
        /// Returns one entry per element in array order; entries are null when the element
        /// has no literal <c>Access.X</c>.
        /// </summary>
        private static AccessKind?[] ExtractDeclaredAccesses(string clean, string methodName)
        {
            // Takes the first ordinal occurrence of the name and then the first `new IParameter[]`
            // after it, so the array read is the next one following that occurrence.
            var methodStart = clean.IndexOf(methodName, System.StringComparison.Ordinal);
            if (methodStart < 0)
            {
                return System.Array.Empty<AccessKind?>();
            }

            var arrayStart = clean.IndexOf("new IParameter[]", methodStart, System.StringComparison.Ordinal);
            if (arrayStart < 0)
            {
                return System.Array.Empty<AccessKind?>();
            }

            var bracketStart = clean.IndexOf('{', arrayStart);
            if (bracketStart < 0)
            {
                return System.Array.Empty<AccessKind?>();
            }

            // Braces are counted on the stripped text, so braces inside comments or literals do
            // not move the end point.
            var bracketEnd = MatchingClose(clean, bracketStart);
            if (bracketEnd < 0)
            {
                return System.Array.Empty<AccessKind?>();
            }

            // Only the text strictly between the braces is split, giving one string per array
            // element in order.
            var elements = SplitTopLevelCommas(clean.Substring(bracketStart + 1, bracketEnd - bracketStart - 1));
            var result = new AccessKind?[elements.Count];
            // Only the first `Access.X` inside each element is used.
            var accessRegex = new Regex(@"\bAccess\s*\.\s*(Item|Twig|Tree)\b", RegexOptions.Compiled);
            for (var i = 0; i < elements.Count; i++)
            {
                var match = accessRegex.Match(elements[i]);
                if (!match.Success)
                {
                    continue;
                }
                // Enum.Parse succeeds because the captured words are exactly the AccessKind member
                // names.
                result[i] = (AccessKind)System.Enum.Parse(typeof(AccessKind), match.Groups[1].Value);
            }
            return result;
        }

        /// <summary>
        /// Splits on commas not nested in (), [], {} or &lt;&gt;, trimming each part and dropping
        /// empty ones, so a trailing comma adds no element; e.g. "new A(x, y), new B&lt;int&gt;()"
        /// gives two parts.
        /// </summary>
        private static List<string> SplitTopLevelCommas(string s)
        {
            var parts = new List<string>();
            var start = 0;
            var depth = 0;
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '(' || c == '[' || c == '{' || c == '<')
                {
                    depth++;
                }
                else if (c == ')' || c == ']' || c == '}' || c == '>')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    var part = s.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                    {
                        parts.Add(part);
                    }
                    start = i + 1;
                }
            }
            var tail = s.Substring(start).Trim();
            if (tail.Length > 0)
            {
                parts.Add(tail);
            }
            return parts;
        }

        /// <summary>
        /// Counts only { and } from the opening brace and returns the index where depth returns to
        /// zero, or -1 if the text ends first; e.g. "{a{b}c}" from index 0 returns 6.
        /// </summary>
        private static int MatchingClose(string s, int openIndex)
        {
            var depth = 0;
            for (var i = openIndex; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}')
                {
                    depth--;
                    if (depth == 0) return i;
                }
            }
            return -1;
        }

        internal static string StripCommentsAndStrings(string source)
        {
            // Same length as input so indices are preserved across the swap; comments and
            // literals are blanked to spaces. Newlines inside comments / literals are kept
            // so the line/column [CodeDiagnostic] reports stay correct.
            var sb = new StringBuilder(source);
            var i = 0;
            while (i < sb.Length)
            {
                var c = sb[i];
                if (c == '/' && i + 1 < sb.Length && sb[i + 1] == '/')
                {
                    // line comment: blank until newline
                    while (i < sb.Length && sb[i] != '\n')
                    {
                        sb[i] = ' ';
                        i++;
                    }
                    // The line comment loop stops on the newline without blanking it, so line
                    // counts stay intact.
                    continue;
                }
                if (c == '/' && i + 1 < sb.Length && sb[i + 1] == '*')
                {
                    // block comment: blank until */ (keeping newlines)
                    sb[i] = ' ';
                    sb[i + 1] = ' ';
                    i += 2;
                    while (i + 1 < sb.Length && !(sb[i] == '*' && sb[i + 1] == '/'))
                    {
                        if (sb[i] != '\n') sb[i] = ' ';
                        i++;
                    }
                    if (i + 1 < sb.Length)
                    {
                        sb[i] = ' ';
                        sb[i + 1] = ' ';
                        i += 2;
                    }
                    continue;
                }
                if (c == '"')
                {
                    sb[i] = ' ';
                    i++;
                    while (i < sb.Length && sb[i] != '"')
                    {
                        // A backslash blanks itself and the next character together, so an escaped
                        // quote does not end the literal.
                        if (sb[i] == '\\' && i + 1 < sb.Length)
                        {
                            sb[i] = ' ';
                            i++;
                        }
                        if (i < sb.Length && sb[i] != '\n') sb[i] = ' ';
                        i++;
                    }
                    if (i < sb.Length)
                    {
                        sb[i] = ' ';
                        i++;
                    }
                    continue;
                }
                // Character literals get the same treatment, so a brace or quote written as a char
                // literal is blanked as well.
                if (c == '\'')
                {
                    sb[i] = ' ';
                    i++;
                    while (i < sb.Length && sb[i] != '\'')
                    {
                        if (sb[i] == '\\' && i + 1 < sb.Length)
                        {
                            sb[i] = ' ';
                            i++;
                        }
                        if (i < sb.Length && sb[i] != '\n') sb[i] = ' ';
                        i++;
                    }
                    if (i < sb.Length)
                    {
                        sb[i] = ' ';
                        i++;
                    }
                    continue;
                }
                i++;
            }
            return sb.ToString();
        }

        internal static (int Line, int Column) LineColumnAt(string source, int offset)
        {
            // Line and column are zero-based and counted in characters, with column reset at each
            // newline; e.g. in "ab\ncd" offset 4 gives (1, 1).
            var line = 0;
            var column = 0;
            // An offset beyond the end is clamped to the source length.
            var end = System.Math.Min(offset, source.Length);
            for (var i = 0; i < end; i++)
            {
                if (source[i] == '\n')
                {
                    line++;
                    column = 0;
                }
                else
                {
                    column++;
                }
            }
            return (line, column);
        }

        /// <summary>
        /// Member names must equal the words after `Access.` and in the call regex, since
        /// Enum.Parse converts captured text directly.
        /// </summary>
        private enum AccessKind
        {
            Item,
            Twig,
            Tree,
        }
    }
}
