using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The identity of a plugin: where it lives, its ID, its name, its version
  /// and the runtime it was built for.
  /// </summary>
  sealed class PluginIdentity
  {
    public PluginIdentity(string location, Guid id, string name, Version version)
      : this(location, id, name, version, null)
    {
    }

    public PluginIdentity(string location, Guid id, string name, Version version, PluginRuntime runtime)
    {
      // A null location becomes a placeholder text, so Describe and comparisons never meet a null.
      Location = location ?? "Unknown location";
      Id = id;
      // Blank or whitespace names fall back to a fixed label, so two nameless identities compare
      // as equal names.
      Name = string.IsNullOrWhiteSpace(name) ? "Unnamed Plugin" : name;
      Version = version ?? new Version(0, 0, 0, 0);
      Runtime = runtime ?? PluginRuntime.Unknown;
    }

    /// <summary>
    /// An identity that knows nothing but the location of an assembly.
    /// </summary>
    public static PluginIdentity Anonymous(string location)
    {
      // Guid.Empty marks the ID as unknown; such identities never carry a name or version.
      return new PluginIdentity(location, Guid.Empty, null, null);
    }

    public string Location { get; }
    public Guid Id { get; }
    public string Name { get; }
    public Version Version { get; }

    /// <summary>
    /// The .NET runtime the assembly was built for.
    /// </summary>
    public PluginRuntime Runtime { get; }
  }
}
