// Stand-in for the host scripting core (Rhino.Runtime.Code): the package specs a script asks for from one kind of environments.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageSpecSet : IEnumerable<PackageSpec>
{
  public PackageSpecSet(EnvironsSpec environsSpec, params PackageSpec[] specs)
  {
    EnvironsSpec = environsSpec;
    Specs = specs;
  }

  public EnvironsSpec EnvironsSpec { get; }
  public PackageSpec[] Specs { get; }

  public IEnumerator<PackageSpec> GetEnumerator() => ((IEnumerable<PackageSpec>)Specs).GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
