/*
 * Orders language specs so that specs matching a preferred list come first, in list order, and all
 * others follow in their own natural order.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class LanguageComparer : IComparer<LanguageSpec>
    {
        protected LanguageSpec[] m_preferred = new LanguageSpec[]
        {
            LanguageSpec.Python3,
            LanguageSpec.Python2,
            LanguageSpec.CSharp
        };

        public LanguageComparer() { }
        public LanguageComparer(params LanguageSpec[] preferred)
        {
            m_preferred = preferred;
        }

        /// <summary>
        /// With the default list, Python3 against CSharp gives indexes 0 and 2 and returns -1. A
        /// listed spec always comes before an unlisted one. Two unlisted specs fall back to
        /// LanguageSpec.CompareTo, and a null x is placed first.
        /// </summary>
        public int Compare(LanguageSpec x, LanguageSpec y)
        {
            var indexX = GetIndex(x);
            var indexY = GetIndex(y);
            if (indexX > -1 && indexY > -1)
            {
                return indexX.CompareTo(indexY);
            }
            if (indexX > -1)
            {
                return -1;
            }
            if (indexY > -1)
            {
                return 1;
            }
            return x?.CompareTo(y) ?? -1;
        }

        /// <summary>
        /// Returns the index of the first preferred entry whose Matches accepts the spec, or -1.
        /// </summary>
        protected int GetIndex(LanguageSpec spec)
        {
            for (var i = 0; i < m_preferred.Length; i++)
            {
                if (m_preferred[i].Matches(spec))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
