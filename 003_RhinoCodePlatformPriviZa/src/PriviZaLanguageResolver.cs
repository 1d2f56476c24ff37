/*
 * Widens language matching: after the base comparison specs, a spec that matches C# also yields
 * its language family spec, so the family is compared as well.
 */
using System.Collections.Generic;

using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.PriviZa
{
    public class PriviZaLanguageResolver : DefaultLanguageResolver
    {
        protected override IEnumerable<LanguageSpec> GetComparingSpecs(LanguageSpec spec)
        {
            foreach (var item in base.GetComparingSpecs(spec))
            {
                yield return item;
            }

            // special case for using file as CSharp
            if (!LanguageSpec.CSharp.Matches(spec))
                yield break;

            // Only reached for C# specs; all other specs stop after the base results.
            yield return spec.LanguageFamilySpec;
        }
    }
}
