using System;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// One on-disk session snapshot. Captures the open-tab set + which one
  /// was active when the app was last closed. Read on next launch to
  /// restore the workspace.
  /// </summary>
  /// <remarks>
  /// Read-tolerant: anything missing falls back to a sensible default;
  /// callers should validate file existence before trusting an entry.
  /// </remarks>
  public sealed class SessionRecord : IStorable
  {
    private const int CurrentVersion = 2;

    public SessionRecord(int activeEntryIndex, SessionEntry[] entries)
    {
      Entries = entries ?? Array.Empty<SessionEntry>();
      ActiveEntryIndex = (activeEntryIndex >= 0 && activeEntryIndex < Entries.Length)
        ? activeEntryIndex
        : -1;
    }

    public void Store(IWriter writer)
    {
      if (writer is null) throw new ArgumentNullException(nameof(writer));
      writer.Integer32("Version", CurrentVersion);
      writer.Integer32("ActiveEntryIndex", ActiveEntryIndex);
      writer.StorableArray("Entries", Entries);
    }

    public SessionRecord(IReader reader)
    {
      if (reader.HasItem("Version"))
        _ = reader.Integer32("Version");

      SessionEntry[] entries;
      // A corrupt entry list yields zero entries rather than failing the whole record. The active
      // index then falls back to -1.
      try
      {
        entries = reader.StorableArray<SessionEntry>("Entries");
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, "SessionRecord entry read failed.");
        entries = Array.Empty<SessionEntry>();
      }
      Entries = entries;

      int active = reader.HasItem("ActiveEntryIndex") ? reader.Integer32("ActiveEntryIndex") : -1;
      ActiveEntryIndex = (active >= 0 && active < entries.Length) ? active : -1;
    }

    public int ActiveEntryIndex { get; }
    public SessionEntry[] Entries { get; }
  }
}
