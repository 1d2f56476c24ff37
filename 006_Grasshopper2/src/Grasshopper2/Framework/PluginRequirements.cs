using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper2.Doc;
using Grasshopper2.SpecialObjects;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Logger = Grasshopper2.Diagnostics.Logger;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// The plugins a document needs, derived from its objects rather than
  /// stored by hand. Immutable.
  /// </summary>
  public sealed class PluginRequirements
  {
    // NOTE: keys are frozen for archive stability.
    const string IoCountKey = "count";
    /// <summary>
    /// Each requirement is stored under this key indexed by position, from 0 to count - 1.
    /// </summary>
    const string IoRequirementKey = "plugin";

    const string RootName = "Requirements";

    /// <summary>
    /// The archive entry a document stores its requirements under.
    /// </summary>
    public const string ArchiveEntry = "Requirements.root";

    readonly PluginRequirement[] _requirements;

    /// <summary>
    /// An empty set.
    /// </summary>
    public static PluginRequirements Empty
    {
      get { return new PluginRequirements(Array.Empty<PluginRequirement>()); }
    }

    /// <summary>
    /// Creates a requirement set from an explicit list.
    /// </summary>
    public PluginRequirements(PluginRequirement[] requirements)
    {
      _requirements = requirements ?? Array.Empty<PluginRequirement>();
    }

    /// <summary>
    /// Derives the requirements of a document from its objects. Placeholder
    /// components count too, under the plugin that used to supply them, so a
    /// file that could not open still reports what it needs.
    /// </summary>
    /// <param name="document">The document to inspect.</param>
    /// <param name="selectedOnly">
    /// Whether only the selected objects count.
    /// </param>
    public static PluginRequirements FromDocument(Document document, bool selectedOnly)
    {
      if (document is null)
      {
        return Empty;
      }

      // Plugin id -> (name, version, core, object ids seen).
      var gathered = new Dictionary<Guid, (string Name, Version Version, bool Core, HashSet<Guid> Ids)>();

      // First pass: live objects grouped by the plugin that supplies them. Placeholders are
      // skipped here and handled in the second pass.
      foreach (var wrapped in document.Objects.Forwards)
      {
        if (selectedOnly && !wrapped.Selected) continue;
        if (wrapped is IPlaceholder) continue;

        var plugin = PluginServer.FindPluginForObject(wrapped);
        if (plugin is null) continue;

        if (!gathered.TryGetValue(plugin.Id, out var entry))
        {
          // Name and version come from the first object seen for a plugin; later objects of the
          // same plugin only add IDs.
          entry = (plugin.Name, plugin.Version, IsCorePlugin(plugin), new HashSet<Guid>());
          gathered.Add(plugin.Id, entry);
        }

        // Types without an IO ID still count towards the plugin, but add no object ID.
        if (GrasshopperIO.IO.TryGetIoId(wrapped.GetType(), out var ioId))
        {
          entry.Ids.Add(ioId);
        }
      }

      // A file that could not resolve a component at all kept its identifier
      // on the placeholder instead, so its needs still count.
      foreach (var wrapped in document.Objects.Forwards)
      {
        if (selectedOnly && !wrapped.Selected) continue;

        // Placeholders without a remembered plugin ID are ignored. Their plugin is never marked
        // core, because its location is unknown.
        if (wrapped is IPlaceholder placeholder && placeholder.OriginalPluginId != Guid.Empty)
        {
          if (!gathered.TryGetValue(placeholder.OriginalPluginId, out var entry))
          {
            entry = (placeholder.OriginalPluginName, placeholder.OriginalPluginVersion, false, new HashSet<Guid>());
            gathered.Add(placeholder.OriginalPluginId, entry);
          }

          foreach (var id in placeholder.ForeignTypeIds)
          {
            entry.Ids.Add(id);
          }
        }
      }

      var all = new List<PluginRequirement>(gathered.Count);
      foreach (var pair in gathered)
      {
        var (name, version, core, ids) = pair.Value;
        var sorted = new Guid[ids.Count];
        ids.CopyTo(sorted);
        // IDs and requirements are sorted so the same document always stores the same bytes.
        Array.Sort(sorted);
        all.Add(new PluginRequirement(pair.Key, name, version, core, sorted));
      }

      var requirements = all.ToArray();
      // Ordered by name, case-insensitively; the sort is not stable, so equal names may come out
      // in any order.
      Array.Sort(requirements, (a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
      return new PluginRequirements(requirements);
    }

    /// <summary>
    /// Whether a plugin ships with the application, read from the location it
    /// was installed to.
    /// </summary>
    private static bool IsCorePlugin(Plugin plugin)
    {
      try
      {
        string location = plugin.Location;
        if (string.IsNullOrWhiteSpace(location)) return false;
        // A prefix test: any location under the plugin folder counts as core. A failure reading
        // the location counts as not core.
        return location.StartsWith(Folders.PluginFolder, StringComparison.OrdinalIgnoreCase);
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Restores requirements from a reader.
    /// </summary>
    public PluginRequirements(IReader reader)
    {
      int count = reader.Integer32(IoCountKey);
      // A negative stored count yields an empty list instead of a capacity error.
      var requirements = new List<PluginRequirement>(Math.Max(0, count));
      for (int i = 0; i < count; i++)
      {
        var child = reader.FindReader(new Name(IoRequirementKey, i));
        // Missing or unreadable entries are skipped, so a damaged file still gives the
        // requirements it can.
        if (child is null) continue;
        try
        {
          requirements.Add(new PluginRequirement(child));
        }
        catch (Exception ex)
        {
          Logger.Add(ex, nameof(PluginRequirements) + "." + nameof(PluginRequirements) + "(IReader)");
        }
      }
      _requirements = requirements.ToArray();
    }

    /// <summary>
    /// Writes the requirements to a writer.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Integer32(IoCountKey, _requirements.Length);
      for (int i = 0; i < _requirements.Length; i++)
      {
        _requirements[i].Store(writer.CreateWriter(new Name(IoRequirementKey, i)));
      }
    }

    /// <summary>
    /// Writes the requirements into an archive under
    /// <see cref="ArchiveEntry"/>. A no-op for an empty set.
    /// </summary>
    public void Write(Archive archive)
    {
      // Nothing is written for an empty set, so files without plugin needs stay free of this
      // entry, and Read returns Empty for them.
      if (archive is null || _requirements.Length == 0) return;

      var node = Node.Create(new Name(RootName));
      Store(node);
      archive.AddRoot(ArchiveEntry, node);
    }

    /// <summary>
    /// Reads the plugin requirements of a document from its archive.
    /// </summary>
    /// <param name="archive">The archive of the document.</param>
    /// <returns>The stored requirements, or <see cref="Empty"/>.</returns>
    public static PluginRequirements Read(Archive archive)
    {
      if (archive is null) return Empty;
      try
      {
        // The entry is checked first, so files saved without requirements return Empty without
        // raising an error.
        if (!Contains(archive, ArchiveEntry)) return Empty;

        var node = archive.GetRoot(ArchiveEntry);
        if (node is null) return Empty;

        return new PluginRequirements(node);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(PluginRequirements) + "." + nameof(Read) + "(Archive)");
        return Empty;
      }
    }

    private static bool Contains(Archive archive, string entry)
    {
      foreach (string path in archive.Paths)
      {
        if (string.Equals(path, entry, StringComparison.OrdinalIgnoreCase)) return true;
      }
      return false;
    }

    /// <summary>
    /// Reads the plugin requirements stored in a saved document, without
    /// loading the document or any plugin it mentions.
    /// </summary>
    /// <param name="path">Path of the document on disk.</param>
    /// <returns>
    /// The stored requirements, or <see cref="Empty"/> when the file is
    /// missing, unreadable or stores none.
    /// </returns>
    public static PluginRequirements FromFile(string path)
    {
      if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return Empty;
      try
      {
        // The filter reads only the requirements entry, so the document and its plugins are never
        // loaded.
        var archive = Archive.Read(path, entry => string.Equals(entry, ArchiveEntry, StringComparison.OrdinalIgnoreCase));
        return Read(archive);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(PluginRequirements) + "." + nameof(FromFile) + "(" + path + ")");
        return Empty;
      }
    }

    /// <summary>
    /// The number of plugins.
    /// </summary>
    public int Count
    {
      get { return _requirements.Length; }
    }

    /// <summary>
    /// All requirements.
    /// </summary>
    public IEnumerable<PluginRequirement> All
    {
      get { return _requirements; }
    }

    /// <summary>
    /// The requirements that are not satisfied by the current installation.
    /// </summary>
    public PluginRequirement[] Missing
    {
      get
      {
        var missing = new List<PluginRequirement>();
        foreach (var requirement in _requirements)
        {
          if (!requirement.IsSatisfied) missing.Add(requirement);
        }
        return missing.ToArray();
      }
    }

    /// <summary>
    /// The unsatisfied requirements that are not core plugins.
    /// </summary>
    public PluginRequirement[] Restorable
    {
      get
      {
        var missing = new List<PluginRequirement>();
        foreach (var requirement in _requirements)
        {
          // Core plugins cannot be installed separately, so they are left out of what a user can
          // restore.
          if (!requirement.IsSatisfied && !requirement.Core) missing.Add(requirement);
        }
        return missing.ToArray();
      }
    }
  }
}
