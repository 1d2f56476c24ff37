// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a host program.

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformIdentity
{
  public PlatformIdentity(string name, Version version)
  {
    Name = name;
    Version = version;
  }

  public string Name { get; }
  public Version Version { get; }

  /// <summary>The taxonomy of the host program (its name here; its family names the platform's status icon).</summary>
  public LanguageTaxon Taxon => new LanguageTaxon(Name);
}
