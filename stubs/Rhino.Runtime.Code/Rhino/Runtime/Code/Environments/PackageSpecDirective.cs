// Stand-in for the host scripting core (Rhino.Runtime.Code): a package directive read from a script line.

namespace Rhino.Runtime.Code.Environments;

public sealed class PackageSpecDirective
{
  public PackageSpecDirective(IEnvirons environs, PackageSpecSet specs, string text)
  {
    Environs = environs;
    Specs = specs;
    Text = text;
  }

  public IEnvirons Environs { get; }
  public PackageSpecSet Specs { get; }
  public string Text { get; }
}
