/*
 * Offers the shared Yak environment as the sole environment, and turns each directive text into
 * exactly one directive built from its parsed Yak spec.
 */
using System.Collections;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.PriviZa.Environs;

public class YakEnvirons : Environs<YakEnviron, YakPackageSpec, YakPackage, YakEnvironConnection>
{
  public override IEnumerable<YakEnviron> WhereEnviron()
  {
    yield return Shared;
  }

  public override IEnumerable<PackageSpecDirective> WhereDirectiveText(string directiveText)
  {
    var spec = new YakPackageSpec(directiveText);
    yield return CreateDirectiveOfFamily(spec, spec.ToPackageString());
  }
}
