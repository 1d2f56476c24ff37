using System;
using System.Linq;

#if EMBEDDING_CODE_I
#else
using GH_IO.Serialization;
#endif

namespace Grasshopper.Extensions
{
    using Chirality;
    using UI.Text;

    public static partial class StringExtensionMethods
    {
        public static bool WildcardMatch(this string str, string wildcardString, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
        {
            if (string.IsNullOrEmpty(wildcardString))
                return true;

            var parts = wildcardString.Split('*');
            if (parts.Length == 1)
                return string.Equals(str, wildcardString, stringComparison);

            var startPart = parts[0];
            var endPart = parts.Last();

            TextSearchType searchStart;

            if (string.IsNullOrEmpty(startPart))
                searchStart = TextSearchType.None;
            else if (wildcardString.StartsWith("*"))
                searchStart = TextSearchType.Contains;
            else
                searchStart = TextSearchType.StartsWith;

            if (!Matches(str, startPart, searchStart, stringComparison))
                return false;

            var index = startPart.Length;
            for (int i = 1; i < parts.Length - 1; i++)
            {
                if (string.IsNullOrEmpty(parts[i]))
                    continue;

                var found = str?.IndexOf(parts[i], index, stringComparison) ?? -1;
                if (found < 0)
                    return false;

                index = found + parts[i].Length;
            }

            TextSearchType searchEnd;

            if (string.IsNullOrEmpty(endPart))
                searchEnd = TextSearchType.None;
            else if (wildcardString.EndsWith("*"))
                searchEnd = TextSearchType.Contains;
            else
                searchEnd = TextSearchType.EndsWith;

            if (!Matches(str, endPart, searchEnd, stringComparison, startIndex: index))
                return false;

            return true;
        }

        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static bool IsNotNullOrEmpty(this string str) => !str.IsNullOrEmpty();
    }
}
