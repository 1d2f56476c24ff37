/*
 * Resolves language specs by passing through every spec the default resolver finds and, for a C#
 * spec, adding its language family spec last.
 */
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Languages;
using System.Collections.Generic;
using Rhino.Runtime.Code.Registry;

namespace RhinoCodePlatform.PriviZa;

public class PriviZaLanguageResolver : DefaultLanguageResolver
{
  public override IEnumerable<LanguageSpec> ResolveAll(TextIdentity identity, LanguageSpec spec)
  {
    foreach (var specResolved in base.ResolveAll(identity, spec))
    {
      yield return specResolved;
    }

    if (LanguageSpec.CSharp.Matches(spec))
    {
      yield return spec.LanguageFamilySpec;
    }
  }
}
