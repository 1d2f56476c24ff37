using System;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// One plugin that a file needs: identified by its ID, remembered by the
  /// name and version it was saved with, and listing the objects that used
  /// it. Immutable.
  /// </summary>
  public sealed class PluginRequirement
  {
    // NOTE: keys are frozen for archive stability.
    const string IoIdKey = "id";
    /// <summary>
    /// Renaming any of these keys would make older files unreadable.
    /// </summary>
    const string IoNameKey = "name";
    const string IoVersionKey = "version";
    const string IoCoreKey = "core";
    const string IoObjectsKey = "objects";

    /// <summary>
    /// Creates a new plugin requirement.
    /// </summary>
    /// <param name="id">The unique identifier of the plugin.</param>
    /// <param name="name">The plugin name.</param>
    /// <param name="version">The plugin version.</param>
    /// <param name="core">Whether the plugin ships with the application.</param>
    /// <param name="objects">The identifiers of the objects that used the plugin.</param>
    public PluginRequirement(Guid id, string name, Version version, bool core, Guid[] objects)
    {
      Id = id;
      Name = string.IsNullOrWhiteSpace(name) ? "Unnamed Plugin" : name;
      Version = version ?? new Version(0, 0, 0, 0);
      Core = core;
      // A null list becomes empty so ObjectCount and Unresolved never fail.
      Objects = objects ?? Array.Empty<Guid>();
    }
    /// <summary>
    /// Restores a plugin requirement from a reader.
    /// </summary>
    public PluginRequirement(GrasshopperIO.IReader reader)
    {
      Id = reader.Guid128(IoIdKey);
      // Unlike the other constructor, the read values are not defaulted, so a stored blank name or
      // missing version is kept as read.
      Name = reader.String(IoNameKey);
      Version = reader.Version(IoVersionKey);
      Core = reader.Boolean(IoCoreKey);
      Objects = reader.GuidArray(IoObjectsKey);
    }
    /// <summary>
    /// Writes the plugin requirement to a writer.
    /// </summary>
    public void Store(GrasshopperIO.IWriter writer)
    {
      writer.Guid128(IoIdKey, Id);
      writer.String(IoNameKey, Name);
      writer.Version(IoVersionKey, Version);
      writer.Boolean(IoCoreKey, Core);
      writer.GuidArray(IoObjectsKey, Objects);
    }

    /// <summary>
    /// The unique identifier of the plugin.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// The name the plugin was saved with, so a file's needs can be read
    /// without the plugin being installed at all.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The version the plugin was saved with.
    /// </summary>
    public Version Version { get; }

    /// <summary>
    /// Whether the plugin ships with the application.
    /// </summary>
    public bool Core { get; }

    /// <summary>
    /// Identifiers of the object types that came from this plugin.
    /// </summary>
    public Guid[] Objects { get; }

    /// <summary>
    /// The number of objects that need the plugin.
    /// </summary>
    public int ObjectCount
    {
      get { return Objects.Length; }
    }

    /// <summary>
    /// The plugin as it is installed now, or null when it is not installed.
    /// </summary>
    public Plugin Installed
    {
      get
      {
        // Matched by ID alone, so a differently named or versioned copy with the same ID still
        // counts as installed.
        foreach (var plugin in PluginServer.State.LoadedPlugins)
        {
          if (plugin.Id == Id) return plugin;
        }

        return null;
      }
    }

    /// <summary>
    /// Whether the plugin is installed.
    /// </summary>
    public bool IsLoaded
    {
      get { return Installed != null; }
    }

    /// <summary>
    /// The version of the copy that is installed now, which can be older than
    /// the one the file was saved against.
    /// </summary>
    public Version InstalledVersion
    {
      get { return Installed?.Version; }
    }

    /// <summary>
    /// The identifiers of the objects whose types no longer resolve.
    /// </summary>
    public Guid[] Unresolved
    {
      get
      {
        var missing = new System.Collections.Generic.List<Guid>();
        foreach (var id in Objects)
        {
          // A type that no longer resolves means the installed copy lacks the component, typically
          // because it is older.
          if (GrasshopperIO.IO.ResolveType(id) == null) missing.Add(id);
        }

        return missing.ToArray();
      }
    }

    /// <summary>
    /// The number of objects whose types no longer resolve.
    /// </summary>
    public int UnresolvedCount
    {
      get { return Unresolved.Length; }
    }

    /// <summary>
    /// Whether every object that used the plugin can be used again. Core
    /// plugins count as satisfied the moment they are installed.
    /// </summary>
    public bool IsSatisfied
    {
      // Core plugins skip the type check, since they ship with the application and are assumed
      // complete.
      get { return IsLoaded && (Core || UnresolvedCount == 0); }
    }

    /// <summary>
    /// Whether an installed plugin still lacks at least one object the file
    /// uses, which means the plugin needs updating rather than installing.
    /// Core plugins are excluded.
    /// </summary>
    public bool IsOutdated
    {
      // Never true together with IsSatisfied: it needs a loaded, non-core plugin with at least one
      // unresolved type.
      get { return IsLoaded && !Core && UnresolvedCount > 0; }
    }

    public override string ToString()
    {
      return Name + " (" + Version + ")";
    }
  }
}
