/*
 * Holds lookup tables for toolbar data, reached through the static Instance, and gates the loading
 * of files by path. Four small value-type keys wrap a plug-in Guid, a plug-in and panel Guid pair,
 * a file path and a unique name. Each key compares by value, so the dictionaries index files, the
 * files owned by each plug-in, workspaces and panels by content rather than by object identity.
 * Both load methods first reject an empty path or one that does not name an existing file. The
 * workspace loader then passes the path to RuiSerialization to deserialize a WorkspaceData.
 */
using Rhino.Toolbars.IO.Structures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rhino.Toolbars.IO {
  internal class Cache {
    /// <summary>
    /// The instance is created once, when the type is first used. The dictionaries below are
    /// instance members, so code that constructs its own Cache gets separate, empty tables.
    /// </summary>
    public static Cache Instance { get; } = new Cache();

    /// <summary>
    /// Key for a plug-in. Two keys are equal exactly when their Guids are equal, and the hash is
    /// the Guid's hash, so in a dictionary it behaves like the bare Guid. Its distinct type keeps
    /// it from being mixed up with panel ids.
    /// </summary>
    struct PlugInId : IEquatable<PlugInId> {
      public PlugInId(Guid Id) {
        this.Id = Id;
      }

      public Guid Id { get; set; }

      /// <summary>
      /// Produces record-style text such as "PlugInId { Id = &lt;guid text&gt; }". The space before
      /// the closing brace is appended because PrintMembers returns true.
      /// </summary>
      public override string ToString() {
        var builder = new StringBuilder();
        builder.Append("PlugInId");
        builder.Append(" { ");
        if (PrintMembers(builder)) {
          builder.Append(' ');
        }
        builder.Append('}');
      
        return builder.ToString();
      }

      private readonly bool PrintMembers(StringBuilder builder) {
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        return true;
      }

      /// <summary>
      /// != is defined through ==, and == through Equals(PlugInId), so changing Equals changes both
      /// operators. The other key structs follow the same pattern.
      /// </summary>
      public static bool operator !=(PlugInId left, PlugInId right) {
        return !(left == right);
      }

      public static bool operator ==(PlugInId left, PlugInId right) {
        return left.Equals(right);
      }

      public override readonly int GetHashCode() {
        return System.Collections.Generic.EqualityComparer<Guid>.Default.GetHashCode(Id);
      }

      public override readonly bool Equals(object? obj) {
        return obj is PlugInId id && Equals(id);
      }

      public readonly bool Equals(PlugInId other) {
        return System.Collections.Generic.EqualityComparer<Guid>.Default.Equals(Id, other.Id);
      }

      public readonly void Deconstruct(out Guid Id) {
        Id = this.Id;
      }
    }
    /// <summary>
    /// Key for a panel within a plug-in. It is equal only when both the plug-in Guid and the panel
    /// Guid match, so the same panel Guid under two plug-ins gives two distinct keys.
    /// </summary>
    struct PanelId : IEquatable<PanelId> {
      public PanelId(PlugInId PluginId, Guid Id) {
        this.PluginId = PluginId;
        this.Id = Id;
      }

      public PlugInId PluginId { get; set; }
      public Guid Id { get; set; }

      public override string ToString() {
        var builder = new StringBuilder();
        builder.Append("PanelId");
        builder.Append(" { ");
        if (PrintMembers(builder)) {
          builder.Append(' ');
        }
        builder.Append('}');
      
        return builder.ToString();
      }

      private readonly bool PrintMembers(StringBuilder builder) {
        builder.Append("PluginId = ");
        builder.Append(PluginId.ToString());
      
        builder.Append(", ");
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        return true;
      }

      public static bool operator !=(PanelId left, PanelId right) {
        return !(left == right);
      }

      public static bool operator ==(PanelId left, PanelId right) {
        return left.Equals(right);
      }

      /// <summary>
      /// Combines the two hashes by multiplying the plug-in hash by a fixed constant and adding the
      /// panel hash. The result depends on field order, so swapping the two Guids usually changes
      /// the hash.
      /// </summary>
      public override readonly int GetHashCode() {
        return System.Collections.Generic.EqualityComparer<PlugInId>.Default.GetHashCode(PluginId) * -1521134295 + System.Collections.Generic.EqualityComparer<Guid>.Default.GetHashCode(Id);
      }

      public override readonly bool Equals(object? obj) {
        return obj is PanelId id && Equals(id);
      }

      public readonly bool Equals(PanelId other) {
        return System.Collections.Generic.EqualityComparer<PlugInId>.Default.Equals(PluginId, other.PluginId) && System.Collections.Generic.EqualityComparer<Guid>.Default.Equals(Id, other.Id);
      }

      public readonly void Deconstruct(out PlugInId PluginId, out Guid Id) {
        PluginId = this.PluginId;
        Id = this.Id;
      }
    }
    /// <summary>
    /// Key for a file path, compared with the default string comparer, which is ordinal and
    /// case-sensitive. "a.rui" and "A.rui" are therefore different keys. No normalization is done,
    /// so a relative path and an absolute path to the same file are distinct keys too.
    /// </summary>
    struct FileName : IEquatable<FileName> {
      public FileName(string Path) {
        this.Path = Path;
      }

      public string Path { get; set; }

      public override string ToString() {
        var builder = new StringBuilder();
        builder.Append("FileName");
        builder.Append(" { ");
        if (PrintMembers(builder)) {
          builder.Append(' ');
        }
        builder.Append('}');
      
        return builder.ToString();
      }

      private readonly bool PrintMembers(StringBuilder builder) {
        builder.Append("Path = ");
        builder.Append(Path);
        return true;
      }

      public static bool operator !=(FileName left, FileName right) {
        return !(left == right);
      }

      public static bool operator ==(FileName left, FileName right) {
        return left.Equals(right);
      }

      public override readonly int GetHashCode() {
        return System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Path);
      }

      public override readonly bool Equals(object? obj) {
        return obj is FileName name && Equals(name);
      }

      public readonly bool Equals(FileName other) {
        return System.Collections.Generic.EqualityComparer<string>.Default.Equals(Path, other.Path);
      }

      public readonly void Deconstruct(out string? Path) {
        Path = this.Path;
      }
    }
    /// <summary>
    /// Key for a workspace by name, using the same ordinal, case-sensitive comparison as FileName.
    /// </summary>
    struct UniqueName : IEquatable<UniqueName> {
      public UniqueName(string Name) {
        this.Name = Name;
      }

      public string Name { get; set; }

      public override string ToString() {
        var builder = new StringBuilder();
        builder.Append("UniqueName");
        builder.Append(" { ");
        if (PrintMembers(builder)) {
          builder.Append(' ');
        }
        builder.Append('}');
      
        return builder.ToString();
      }

      private readonly bool PrintMembers(StringBuilder builder) {
        builder.Append("Name = ");
        builder.Append(Name);
        return true;
      }

      public static bool operator !=(UniqueName left, UniqueName right) {
        return !(left == right);
      }

      public static bool operator ==(UniqueName left, UniqueName right) {
        return left.Equals(right);
      }

      public override readonly int GetHashCode() {
        return System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Name);
      }

      public override readonly bool Equals(object? obj) {
        return obj is UniqueName name && Equals(name);
      }

      public readonly bool Equals(UniqueName other) {
        return System.Collections.Generic.EqualityComparer<string>.Default.Equals(Name, other.Name);
      }

      public readonly void Deconstruct(out string? Name) {
        Name = this.Name;
      }
    }

    /// <summary>
    /// Loaded RUI files, indexed by path.
    /// </summary>
    Dictionary<FileName, RuiFile> Files { get; } = new Dictionary<FileName, RuiFile>();
    /// <summary>
    /// For each plug-in, the set of file keys it owns. The HashSet keeps one path from being
    /// recorded twice for the same plug-in.
    /// </summary>
    Dictionary<PlugInId, HashSet<FileName>> PluginFiles { get; } = new Dictionary<PlugInId, HashSet<FileName>>();
    /// <summary>
    /// Workspaces, indexed by unique name.
    /// </summary>
    Dictionary<UniqueName, Structures.WorkspaceData> Workspaces { get; } = new Dictionary<UniqueName, Structures.WorkspaceData>();
    /// <summary>
    /// Panel items, indexed by plug-in and panel id together.
    /// </summary>
    Dictionary<PanelId, Structures.PanelItem> Panels { get; } = new Dictionary<PanelId, Structures.PanelItem>();

    /// <summary>
    /// Returns false for a null or empty path, and for any path that File.Exists does not report as
    /// an existing file. File.Exists also returns false for directories and for paths it cannot
    /// check.
    /// </summary>
    public bool TryLoadRuiFile(string filePath) {
      if (string.IsNullOrEmpty(filePath)) {
        return false;
      }
      if (!File.Exists(filePath)) {
        return false;
      }

      return false;
    }

    public bool TryLoadWorkspaceFile(string filePath) {
      if (string.IsNullOrEmpty(filePath)) {
        return false;
      }
      if (!File.Exists(filePath)) {
        return false;
      }

      // The method returns true only when RuiSerialization reports that it deserialized the file
      // into a WorkspaceData. A failed deserialization falls through to false.
      if (RuiSerialization.TryDeserialize(filePath, out Structures.WorkspaceData? data)) {

        return true;
      }

      return false;
    }
  }
}
