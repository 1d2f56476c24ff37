// Stand-in for the host scripting core (Rhino.Runtime.Code): Environs<TEnviron, TSpec, TPackage, TConnection>, base of the kinds of package environments: package operations go to the shared environment.

namespace Rhino.Runtime.Code.Environments;

public abstract class Environs<TEnviron, TSpec, TPackage, TConnection> : IEnvirons
  where TEnviron : Environ<TPackage, TConnection>
  where TSpec : PackageSpec
  where TPackage : IPackage
{
  public virtual EnvironsIdentity Id { get; } = new EnvironsIdentity(string.Empty, string.Empty);
  public virtual TEnviron Shared => null;
  IEnviron IEnvirons.Shared => Shared;

  /// <summary>Folders of the shared environment that scripts search for modules.</summary>
  public virtual IEnumerable<string> SearchPaths
    => Shared is { } env && !string.IsNullOrEmpty(env.Location) ? new[] { env.Location } : Enumerable.Empty<string>();

  public virtual IEnumerable<TEnviron> QueryEnvirons() => Shared is null ? Enumerable.Empty<TEnviron>() : new[] { Shared };
  IEnumerable<IEnviron> IEnvirons.QueryEnvirons() => QueryEnvirons().Cast<IEnviron>();
  public virtual TEnviron OfIdentity(string environId) => QueryEnvirons().FirstOrDefault(e => e.Id == environId);
  public virtual TEnviron CreateEnviron(string id) => throw new EnvironException($"{Id} can not create environments");
  public virtual bool DeleteEnviron(TEnviron environ) => false;
  public virtual TConnection Connect(ConnectionContext context) => Shared.Connect(context);

  public virtual IEnumerable<PackageSpecDirective> GetDirectives(string directiveText) => Enumerable.Empty<PackageSpecDirective>();
  public virtual IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos) => Enumerable.Empty<PackageSpecDirective>();
  public virtual IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<PackageSpec> pkgSpecs) => Enumerable.Empty<PackageSpecDirective>();

  protected PackageSpecDirective CreateDirectiveOfFamily(PackageSpec pkgSpec, string text)
    => new PackageSpecDirective(this, new PackageSpecSet(new EnvironsSpec(Id.Id), pkgSpec), text);

  protected IEnumerable<PackageSpecDirective> GetDirectivesFromPackagePathSpecs(IEnumerable<PackageSpec> pkgSpecs)
  {
    foreach (var spec in pkgSpecs)
      if (spec.TryGetPath(out var path))
        yield return CreateDirectiveOfFamily(spec, path);
  }

  public bool Contains(PackageSpec pkgSpec) => Shared?.Contains(pkgSpec) ?? false;
  public TPackage QueryPackage(PackageSpec pkgSpec) => Shared is null ? default : Shared.QueryPackage(pkgSpec);
  public IEnumerable<TPackage> QueryPackages() => Shared?.QueryPackages() ?? Enumerable.Empty<TPackage>();
  public IEnumerable<TPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs) => Shared.AddPackages(pkgSpecs);
  public IEnumerable<TPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress) => Shared.AddPackages(pkgSpecs, progress);
  public IEnumerable<TPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs) => Shared.RemovePackages(pkgSpecs);
  public IEnumerable<TPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress) => Shared.RemovePackages(pkgSpecs, progress);
  public IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec) => Shared?.GetPackageDependencies(pkgSpec) ?? Enumerable.Empty<PackageSpec>();
  public IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture)
    => Shared?.GetPackageLibraries(pkgSpec, framework, architecture) ?? Enumerable.Empty<string>();
  public IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec) => Shared?.GetPackageFiles(pkgSpec) ?? Enumerable.Empty<string>();
  public IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path) => Shared?.GetPackageFiles(pkgSpec, path) ?? Enumerable.Empty<string>();

  public override string ToString() => Id.ToString();
}
