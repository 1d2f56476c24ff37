/*
 * Defines the two tool kinds that a search term can filter. A bundle matches when the term occurs
 * in its lowercased title or its normalized library path, and a script matches on its lowercased
 * title only. Match uses case-sensitive Contains, so it depends on the term being lowercased
 * first.
 */
using System;
using System.Linq;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor
{
    public class GarageBundle : GarageTool
    {
        protected readonly ILibraryPath m_path;
        protected String[] m_matchStrs;
        public GarageBundle(ILibraryPath path, ICode code) : base(GarageToolKind.Bundle, code)
        {
            m_path = path;
            // Both match strings are computed once here; a later change to the code's title does
            // not update them.
            m_matchStrs = new String[] {
                code.Title.ToLower(),
                path.Uri.ToNormPath()
            };
        }
        public override void Match(string term)
        {
            // An empty term matches, since every string contains the empty string.
            this.Matched = m_matchStrs.Any(s => s.Contains(term));
        }
    }

    public class GarageScript : GarageTool
    {
        protected String m_matchStr;
        public GarageScript(ICode code) : base(GarageToolKind.Script, code)
        {
            m_matchStr = code.Title.ToLower();
        }
        public override void Match(string term)
        {
            this.Matched = m_matchStr.Contains(term);
        }
    }
}
