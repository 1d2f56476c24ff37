using System;
using System.Collections.Generic;
using System.Linq;

namespace Eto.Typesetting
{
    /// <summary>
    /// Utility class that can be used to chunk out portions of a string.
    /// </summary>
    internal class StringConsumer
    {
        private readonly string _text;
        private readonly HashSet<char> _breaks;

        /// <summary>
        /// Creates a consumer for the given text and break characters.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="breaks"></param>
        public StringConsumer(string text, HashSet<char> breaks)
        {
            _text = text ?? string.Empty;
            _breaks = breaks ?? new HashSet<char>();
            Index = 0;
        }

        /// <summary>
        /// Gets the current index at which the consumer is set to chop.
        /// </summary>
        public int Index { get; private set; }


        /// <summary>
        /// Chomps until the next break character, setting <see cref="Index"/>
        /// to the position just after the first encountered break character.
        /// The amount that was chomped off is set to <paramref name="bite"/>.
        /// If a break character was found, it is returned, otherwise the
        /// returned value will be zero.
        /// </summary>
        /// <remarks>
        /// It is possible for the built bite to be empty, but to return a break character.
        /// For example, "a**b" with breaks of "*" might produce bites of 
        /// "a", "", and "b".
        /// </remarks>
        /// <param name="bite"></param>
        /// <returns></returns>
        public char ChompToBreak(out string bite)
        {
            // We're at the end, return 'null' for the bite and a break value of 0 to end the search
            if (Index >= _text.Length)
            {
                // Null, not empty, marks exhaustion; callers test the bite for null to stop
                // looping, while an empty bite can still appear between two adjacent breaks.
                bite = null;
                return default; 
            }

            for (int i = Index; i < _text.Length; i++)
            {
                if (_breaks.Contains(_text[i]))
                {
                    // We've found a break here
                    bite = _text.Substring(Index, i - Index);
                    // Index skips past the break so the next chomp does not find the same break
                    // again and loop forever.
                    Index = i + 1;
                    return _text[i];
                }
            }

            // We never found a break, return everthing up until the end
            bite = _text.Substring(Index);
            // Parking Index at the end makes every later call take the early null return.
            Index = _text.Length;
            return default;
        }

        /// <summary>
        /// Chomps until the next break character after the first character. The amount within
        /// the break is passed through <paramref name="bite"/>. The method will return either 
        /// the break that precedes the chomp or zero.
        /// </summary>
        /// <example>
        /// Given the input 'A;B;C;D;E' and ';' as the break character, the sequence of breaks 
        /// and chomps will be 
        /// 
        /// (0, "A"),(';', "B"),(';', "C"),(';', "D"),(';', "E")
        /// </example>
        /// <param name="bite">The chomped string.</param>
        /// <returns></returns>
        public char ChompFromBreak(out string bite)
        {
            // We're at the end, return 'null' for the bite and a break value of 0 to end the search
            if (Index >= _text.Length)
            {
                bite = null;
                return default;
            }

            // When the current character is a break it is reported as the leading break and left
            // out of the bite; otherwise the bite starts at Index itself.
            int i = Index + 1;
            char c = _text[Index];
            if (!_breaks.Contains(c))
            {
                c = default;
                i--;
            }

            // The scan starts one past Index even without a leading break, because the character
            // at Index is already known not to end the bite.
            for (int j = Index + 1; j < _text.Length; j++)
            {
                if (_breaks.Contains(_text[j]))
                {
                    // We've found a break here
                    bite = _text.Substring(i, j - i);
                    // Index stays on the break itself, unlike ChompToBreak, so the next call
                    // reports that break as its leading character.
                    Index = j;
                    return c;
                }
            }

            // We never found a break, return everthing up until the end
            bite = _text.Substring(i);
            Index = _text.Length;
            return c;
        }
    }
}
