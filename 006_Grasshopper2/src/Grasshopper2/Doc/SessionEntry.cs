using System;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// One row in a session snapshot. Two kinds:
  /// <list type="bullet">
  /// <item>
  ///   <term><see cref="SessionEntryKind.Named"/></term>
  ///   <description>Document backed by an on-disk file. <see cref="OriginalPath"/> is the source-of-truth file path; <see cref="WasModified"/> + <see cref="AutoSavePath"/> carry the in-memory edits if the doc had any unsaved changes at capture time.</description>
  /// </item>
  /// <item>
  ///   <term><see cref="SessionEntryKind.Unnamed"/></term>
  ///   <description>Document with <c>File.HasPath == false</c> - typically a "new definition" tab the user never named. <see cref="Identity"/> is this document's GUID; <see cref="AutoSavePath"/> points to its autosave file.</description>
  /// </item>
  /// </list>
  /// Empty docs are filtered upstream - no point restoring an empty tab.
  /// </summary>
  public sealed class SessionEntry : IStorable
  {
    /// <summary>
    /// Named entry, for a document with a file path on disk.
    /// </summary>
    public SessionEntry(string originalPath, bool wasModified, string autoSavePath, DateTime originalLastWriteUtc)
    {
      Kind = SessionEntryKind.Named;
      OriginalPath = originalPath;
      WasModified = wasModified;
      AutoSavePath = autoSavePath;
      OriginalLastWriteUtc = originalLastWriteUtc;
    }

    /// <summary>
    /// Unnamed entry. WasModified is always true, because it can only be restored from its
    /// autosave.
    /// </summary>
    public SessionEntry(Guid identity, string autoSavePath, int parentEntryIndex = -1, Guid parentClusterId = default)
    {
      Kind = SessionEntryKind.Unnamed;
      Identity = identity;
      AutoSavePath = autoSavePath;
      WasModified = true;  // unnamed-with-content is by construction unsaved work
      ParentEntryIndex = parentEntryIndex;
      ParentClusterId = parentClusterId;
    }

    public void Store(IWriter writer)
    {
      writer.Integer32("Kind", (int)Kind);
      if (Kind == SessionEntryKind.Named)
      {
        if (!string.IsNullOrEmpty(OriginalPath))
          writer.String("OriginalPath", OriginalPath);
        writer.Boolean("WasModified", WasModified);
        if (!string.IsNullOrEmpty(AutoSavePath))
          writer.String("AutoSavePath", AutoSavePath);
        // Written even when default; on read, default means there is no timestamp to compare
        // against.
        writer.DateTime("OriginalLastWriteUtc", OriginalLastWriteUtc);
      }
      else
      {
        writer.Guid128("Identity", Identity);
        if (!string.IsNullOrEmpty(AutoSavePath))
          writer.String("AutoSavePath", AutoSavePath);
        // The parent cluster id is only stored together with a valid parent index.
        if (ParentEntryIndex >= 0)
        {
          writer.Integer32("ParentEntryIndex", ParentEntryIndex);
          writer.Guid128("ParentClusterId", ParentClusterId);
        }
      }
    }

    public SessionEntry(IReader reader)
    {
      // A missing Kind reads as Named. The Named fields are then read, and the unnamed fields keep
      // their defaults.
      Kind = reader.HasItem("Kind")
        ? (SessionEntryKind)reader.Integer32("Kind")
        : SessionEntryKind.Named;

      if (Kind == SessionEntryKind.Named)
      {
        OriginalPath = reader.HasItem("OriginalPath") ? reader.String("OriginalPath") : null;
        WasModified  = reader.HasItem("WasModified") && reader.Boolean("WasModified");
        AutoSavePath = reader.HasItem("AutoSavePath") ? reader.String("AutoSavePath") : null;
        OriginalLastWriteUtc = reader.HasItem("OriginalLastWriteUtc") ? reader.DateTime("OriginalLastWriteUtc") : default;
      }
      else
      {
        Identity = reader.HasItem("Identity") ? reader.Guid128("Identity") : default;
        AutoSavePath = reader.HasItem("AutoSavePath") ? reader.String("AutoSavePath") : null;
        ParentEntryIndex = reader.HasItem("ParentEntryIndex") ? reader.Integer32("ParentEntryIndex") : -1;
        ParentClusterId = reader.HasItem("ParentClusterId") ? reader.Guid128("ParentClusterId") : default;
        WasModified = true;
      }
    }

    public SessionEntryKind Kind { get; }

    /// <summary>Source-of-truth path on disk. Null / empty for unnamed entries.</summary>
    public string OriginalPath { get; }

    /// <summary>Identity GUID for unnamed entries. Empty for named entries.</summary>
    public Guid Identity { get; }

    /// <summary>True if the doc had unsaved changes when the session was captured.</summary>
    public bool WasModified { get; }

    /// <summary>Autosave file path, or null if no autosave exists at capture time.</summary>
    public string AutoSavePath { get; }

    /// <summary>
    /// LastWriteTimeUtc of <see cref="OriginalPath"/> at capture time. Default
    /// DateTime means "no comparison available" (original path missing or
    /// stat failed at capture).
    /// </summary>
    public DateTime OriginalLastWriteUtc { get; }

    /// <summary>
    /// Entry-index of the previous entry in the same stack for an unnamed
    /// document. -1 for any entry without such a parent.
    /// </summary>
    public int ParentEntryIndex { get; } = -1;

    /// <summary>
    /// Identity of the cluster this entry links back to. Empty when
    /// <see cref="ParentEntryIndex"/> is negative.
    /// </summary>
    public Guid ParentClusterId { get; }
  }
}
