/*
 * Holds the active candidate breaks during line breaking, stored in the order they were added,
 * while Breaks and the indexer present them newest first. The Deactivate methods prune this list.
 * Clean keeps only the cheapest candidate for each closing index, and Best picks the candidate
 * with the lowest total demerits.
 */
using Eto.Drawing;
using Grasshopper2;
using System;
using System.Collections.Generic;

namespace Eto.Typesetting
{
    internal sealed class TeXBreaks
    {
        private readonly List<TeXBreak> _list;

        public TeXBreaks(int capacity = 100)
        {
            _list = new List<TeXBreak>(capacity);
        }

        /// <summary>
        /// The number of breakpoints
        /// </summary>
        public int Count => _list.Count;

        public IEnumerable<TeXBreak> Breaks
        {
            get
            {
                for(var i = _list.Count - 1; i >= 0; i--)
                    yield return _list[i];
            }
        }

        /// <summary>
        /// Adds a new potential breakpoint
        /// </summary>
        /// <param name="break"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Add(TeXBreak @break)
        {
            if(@break == null)
                throw new ArgumentNullException(nameof(@break));

            _list.Add(@break);
        }

        public void DeactivateAll()
        {
            _list.Clear();
        }

        public void DeactivateRange(int first, int last)
        {
            // The range is inclusive, so (0, 2) removes three breaks.
            var count = last - first + 1;
            _list.RemoveRange(first, count);
        }

        /// <summary>
        /// Removes the given break and every break added before it; a break that is not in the list
        /// leaves the list untouched.
        /// </summary>
        public void DeactivateUpTo(TeXBreak @break)
        {
            var index = _list.IndexOf(@break);

            if(index < 0)
                return;

            if(index == _list.Count - 1)
            {
                DeactivateAll();
                return;
            }

            DeactivateRange(0, index);
        }

        public void DeactivateIncomplete()
        {
            // Keeps only breaks that end at the largest Index1 present; an empty list is left as
            // it is.
            var maxIndex = int.MinValue;
            foreach(var b in _list)
                maxIndex = Math.Max(maxIndex, b.Index1);

            for(var i = _list.Count - 1; i >= 0; i--)
            {
                if(_list[i].Index1 < maxIndex)
                    _list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Gets the breakpoint at the given index.
        /// Last breakpoint is 0, second laston breakpoint is 1, etc.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TeXBreak this[int index] => _list[_list.Count - index - 1];

        public TeXBreak Best
        {
            get
            {
                if(Count == 0)
                    return null;

                // On ties the earliest-added break wins, because only a strictly lower total
                // replaces it; an empty list gives null.
                var best = _list[0];

                var value = best.TotalDemerits;

                for(var i = 1; i < _list.Count; i++)
                {
                    if(_list[i].TotalDemerits < value)
                    {
                        value = _list[i].TotalDemerits;
                        best = _list[i];
                    }
                }

                return best;
            }
        }

        public int Clean()
        {
            return Clean(_list);
        }

        private static int Clean(List<TeXBreak> list)
        {
            var before = list.Count;

            for(var i = 0; i < before; i++)
            {
                if(i >= list.Count)
                    break;

                for(var j = list.Count - 1; j > i; j--)
                {
                    // For each pair sharing an Index1 the lower total survives, and the earlier
                    // break survives a tie. When the earlier break loses, i steps back so the
                    // element shifted into its slot is checked again. For example, demerits 30,
                    // 10, 20 at one index: 30 loses to 20, then 10 beats 20, leaving 10 and
                    // returning 2.
                    if(list[i].Index1 == list[j].Index1)
                    {
                        if(list[i].TotalDemerits <= list[j].TotalDemerits)
                        {
                            list.RemoveAt(j);
                            continue;
                        }
                        else
                        {
                            list.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
            }

            return before - list.Count;
        }
    }
}
