// Stand-in for the host scripting core (Rhino.Runtime.Code): identity of a host program.

namespace Rhino.Runtime.Code.Platform;

public sealed class PlatformIdentity
{
  public PlatformIdentity(string name, Version version)
  {
    Name = name;
    Version = version;
  }

  /// <summary>A host's identity with its title, description, short name and id.</summary>
  public PlatformIdentity(string title, string name, string description, string shortName, string id, Version version) : this(name, version)
  {
    Title = title;
    Description = description;
    ShortName = shortName;
    Id = id;
  }

  public string Title { get; }
  public string Description { get; }
  public string ShortName { get; }
  public string Id { get; }

  public string Name { get; }
  public Version Version { get; }

  /// <summary>The taxonomy of the host program (its name here; its family names the platform's status icon).</summary>
  public LanguageTaxon Taxon => new LanguageTaxon(Name);
}
