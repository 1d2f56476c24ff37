using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper2.Diagnostics;
using Grasshopper2.UI.Canvas;
using GrasshopperIO.DataBase;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// List of open definition file paths + autosave paths so the next
  /// launch can restore them as tabs.
  ///
  /// Best-effort by design: any IO failure is logged and swallowed.
  /// </summary>
  public static class SessionFile
  {
    public const string FileName = "Session.ghsession";

    /// <summary>
    /// One fixed session file per user, under the local application data folder.
    /// </summary>
    public static string Path => System.IO.Path.Combine(Folders.LocalAppDataFolder, FileName);

    /// <summary>
    /// Snapshot every document currently held open by the canvas bag. One
    /// session entry per non-empty document; <see cref="SessionRecord.ActiveEntryIndex"/>
    /// points at the bag's current document if it lives in the first stack.
    ///
    /// Anonymous documents (unsaved tabs that still have content) are
    /// included via their <see cref="Document.Identity"/> GUID + AutoSaveFilePath.
    /// </summary>
    public static SessionRecord CaptureCurrent(DocumentBag bag)
    {
      var entries = new List<SessionEntry>();
      int active = -1;

      if (bag is not null)
      {
        var current = bag.Current;
        int stackIndex = 0;
        foreach (var stack in bag.All)
        {
          // Only documents in the first stack can become the active entry.
          bool isFirstStack = stackIndex == 0;
          stackIndex++;

          // Capture in bottom-up order.
          var docs = stack.Documents.ToArray();
          // Reversing puts each stack's bottom document first, so an unnamed document's parent
          // entry is always written before it.
          Array.Reverse(docs);

          // Last entry-index added for this stack - used as the parent
          // index for an unnamed document.
          int prevSameStackEntryIndex = -1;

          foreach (var doc in docs)
          {
            // Empty documents are skipped, so entry indices count only documents that have
            // content.
            if (doc is null || doc.IsEmpty)
              continue;

            SessionEntry entry;
            if (doc.File.HasPath)
            {
              bool wasModified = doc.Modified;
              // An autosave path is recorded only when there are unsaved changes; a saved named
              // document restores from its original path alone.
              string autoSavePath = wasModified ? doc.File.AutoSaveFilePath : null;
              // The timestamp lets restore detect that the file changed on disk after capture. It
              // is default when the file cannot be read.
              DateTime liveLastWrite = TryReadLastWriteUtc(doc.File.Path);
              entry = new SessionEntry(
                originalPath: doc.File.Path,
                wasModified: wasModified,
                autoSavePath: autoSavePath,
                originalLastWriteUtc: liveLastWrite);
            }
            else
            {
              // For unnamed entries, ALSO capture the parent linkage so
              // restore can reconstruct Parent.
              Guid parentClusterId = doc.Parent?.ParentObject?.InstanceId ?? default;
              entry = new SessionEntry(
                identity: doc.Identity,
                autoSavePath: doc.File.AutoSaveFilePath,
                parentEntryIndex: prevSameStackEntryIndex,
                parentClusterId: parentClusterId);
            }

            int entryIndex = entries.Count;
            entries.Add(entry);
            if (isFirstStack && ReferenceEquals(doc, current))
              active = entryIndex;
            prevSameStackEntryIndex = entryIndex;
          }
        }
      }

      Logger.Add(Level.Info, $"{nameof(SessionFile)}.{nameof(CaptureCurrent)}: captured {entries.Count} entries (active index {active}).");
      return new SessionRecord(active, entries.ToArray());
    }

    /// <summary>
    /// Returns false on a null record or any write failure. Exceptions are logged and never thrown.
    /// </summary>
    public static bool TrySave(SessionRecord record)
    {
      if (record is null) return false;
      try
      {
        var root = Node.Create("SessionRecord");
        record.Store(root);
        GrasshopperIO.IO.WriteNodeToFile(root, Path);
        Logger.Add(Level.Info, $"Session record written with {record.Entries.Length} entries.");
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(SessionFile)}.{nameof(TrySave)}()");
        return false;
      }
    }

    /// <summary>
    /// Returns null when the file is missing, unreadable or throws while parsing.
    /// </summary>
    public static SessionRecord TryLoad()
    {
      try
      {
        var path = Path;
        if (!File.Exists(path))
          return null;
        var reader = GrasshopperIO.IO.ReadNodeFromFile(path);
        if (reader is null) return null;
        return new SessionRecord(reader);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(SessionFile)}.{nameof(TryLoad)}()");
        return null;
      }
    }

    /// <summary>
    /// Delete the on-disk session record without loading it.
    /// </summary>
    public static bool TryDelete()
    {
      try
      {
        var path = Path;
        if (!File.Exists(path))
          return false;
        File.Delete(path);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(SessionFile)}.{nameof(TryDelete)}()");
        return false;
      }
    }

    /// <summary>
    /// Snapshot the file's last-write timestamp for capture.
    /// Returns MinValue when the path is null / missing / unreadable.
    /// </summary>
    private static DateTime TryReadLastWriteUtc(string path)
    {
      try
      {
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
          return File.GetLastWriteTimeUtc(path);
      }
      catch { }
      return default;
    }
  }
}
