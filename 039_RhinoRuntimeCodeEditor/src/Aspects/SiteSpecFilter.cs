/*
 * Narrows registry specs to one language family and major version: the base taxon match with the
 * wildcard pattern runs first, then the major-version check.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    public class SiteSpecFilter : LanguageSpec
    {
        protected int m_major;

        public SiteSpecFilter(string family, int major) : base($"*.*.{family}")
        {
            m_major = major;
        }
        public override bool Matches(RegistrySpec other)
        {
            if (!base.Matches(other)) return false;
            var langspec = other as LanguageSpec;
            // Non-language specs and specs with a major of zero or below pass; otherwise majors
            // must be equal, so major 3 accepts 3.x but rejects 2.x.
            return langspec == null
                || (langspec.Version.Major <= 0)
                || (langspec.Version.Major == m_major);
        }

        public override bool Equals(RegistrySpec other)
        {
            var up = other as SiteSpecFilter;
            if (up != null)
            {
                return Taxon.Equals(up.Taxon) && m_major == up.m_major;
            }
            return base.Equals(other);
        }
    }
}
