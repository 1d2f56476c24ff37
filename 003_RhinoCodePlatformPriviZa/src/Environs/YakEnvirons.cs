/*
 * Presents Yak as a collection with a single environ. One shared YakEnviron is the only environ
 * listed, resolved by id or connected to, and creating or deleting environs throws. It also turns
 * directive text, package infos or package specs into directives written in the Yak package-string
 * format.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.PriviZa.Environs
{
  /// <summary>
  /// Represents an environ collection for Yak packages.
  /// </summary>
  public class YakEnvirons : Environs<YakEnviron, YakPackageSpec, YakPackage, YakEnvironConnection>
  {
    public override EnvironsIdentity Id { get; } = new EnvironsIdentity("Yak", "teltera.builtin.yak");

    public override YakEnviron Shared { get; } = new YakEnviron();

    public override IEnumerable<YakEnviron> QueryEnvirons()
    {
      yield return Shared;
    }
    public override YakEnviron OfIdentity(string id)
    {
      // A null id becomes empty, which never equals default, so it returns null.
      if ((id ?? string.Empty) == Shared.Id)
      {
        return Shared;
      }
      return null;
    }
    public override YakEnviron CreateEnviron(string id)
    {
      throw new NotSupportedException();
    }
    public override bool DeleteEnviron(YakEnviron environ)
    {
      throw new NotSupportedException();
    }

    public override IEnumerable<PackageSpecDirective> GetDirectives(string directiveText)
    {
      var pkgSpec = new YakPackageSpec(directiveText);
      // Each directive text yields exactly one directive, reformatted through YakPackageSpec.
      yield return CreateDirectiveOfFamily(pkgSpec, pkgSpec.ToPackageString());
    }
    public override IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos)
    {
      return GetDirectives(pkgInfos.Select(pi => new YakPackageSpec(pi)));
    }
    public override IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<PackageSpec> pkgSpecs)
    {
      // The HashSet collapses directives that compare equal, so duplicate specs produce one
      // directive.
      var directives = new HashSet<PackageSpecDirective>();
      foreach (var pkgSpec in pkgSpecs)
      {
        // Specs that are not Yak specs are converted first, so every directive uses the same
        // string format.
        var formatedSpec = pkgSpec is YakPackageSpec yakSpec ? yakSpec.ToPackageString() : new YakPackageSpec(pkgSpec).ToPackageString();
        var directive = CreateDirectiveOfFamily(pkgSpec, $"{formatedSpec}");
        _ = directives.Add(directive);
      }
      return directives;
    }

    public override YakEnvironConnection Connect(ConnectionContext context)
    {
      return new YakEnvironConnection(Shared, context);
    }

    /// <summary>
    /// Global default instance for the current language environment.
    /// </summary>
    public static YakEnvirons Current { get; } = new YakEnvirons();
  }
}
