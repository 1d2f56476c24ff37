using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper2.Doc;
using Grasshopper2.Diagnostics;
using static Grasshopper2.Maths;
using Grasshopper2.Types.Hashing;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Discovers snippet files on disk and keeps track of snippet metadata in memory.
  /// </summary>
  public static class SnippetServer
  {
    const string SnippetFilter = "*.ghz";

    static readonly List<SnippetFolder> _folders = new List<SnippetFolder>();

    /// <summary>
    /// One watched root folder, holding the snippets found under it and in all its subfolders.
    /// </summary>
    sealed class SnippetFolder
    {
      public SnippetFolder(string folder, bool isUser, FileSystemWatcher watcher)
      {
        Folder = folder;
        IsUser = isUser;
        Watcher = watcher;
      }
      public string Folder { get; }
      public bool IsUser { get; }
      public FileSystemWatcher Watcher { get; }
      public List<Snippet> Snippets { get; } = new List<Snippet>();

      /// <summary>
      /// Matching on path is case-sensitive. A duplicate replaces the old entry only when its write
      /// time is strictly newer, and true means the list changed and listeners should be told.
      /// </summary>
      public bool Add(Snippet snippet)
      {
        for (int i = 0; i < Snippets.Count; i++)
        {
          if (string.Equals(Snippets[i].File, snippet.File, StringComparison.Ordinal))
          {
            if (Snippets[i].Time < snippet.Time)
            {
              Snippets[i] = snippet;
              return true;
            }
            return false;
          }
        }
        Snippets.Add(snippet);
        return true;
      }

      public bool Remove(string file)
      {
        for (int i = 0; i < Snippets.Count; i++)
        {
          if (string.Equals(Snippets[i].File, file, StringComparison.Ordinal))
          {
            Snippets.RemoveAt(i);
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Occurs after the registered snippet corpus has changed.
    /// </summary>
    public static event EventHandler SnippetsChanged;

    static void OnSnippetsChanged()
    {
      var handler = SnippetsChanged;
      handler?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Adds a folder to the collection of snippet-indexed folders. Initial indexing
    /// is synchronous and blocking. Duplicate folders (case-sensitive string match) are ignored.
    /// </summary>
    /// <param name="folder">Fully qualified folder path.</param>
    /// <param name="isUser">True if this directory should be regarded as user content, false for system content.</param>
    public static void AddFolder(string folder, bool isUser)
    {
      if (string.IsNullOrWhiteSpace(folder))
        return;
      if (!Directory.Exists(folder))
        return;

      lock (_folders)
      {
        foreach (SnippetFolder existing in _folders)
        {
          if (string.Equals(existing.Folder, folder, StringComparison.Ordinal))
            return;
        }

        try
        {
          var watcher = new System.IO.FileSystemWatcher(folder, SnippetFilter)
          {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
            IncludeSubdirectories = true
          };
          var entry = new SnippetFolder(folder, isUser, watcher);
          // Files are listed directly, not through Add, so the first scan never compares
          // timestamps. The watcher is created before the scan but raises events only after the
          // scan finishes.
          foreach (string file in Directory.EnumerateFiles(folder, SnippetFilter, SearchOption.AllDirectories))
            entry.Snippets.Add(new Snippet(file));

          // Each handler captures its own folder entry, so an event updates only that folder's
          // list.
          watcher.Created += (s, e) => OnFileCreated(entry, e.FullPath);
          watcher.Deleted += (s, e) => OnFileDeleted(entry, e.FullPath);
          watcher.Renamed += (s, e) => OnFileRenamed(entry, e.OldFullPath, e.FullPath);
          watcher.Changed += (s, e) => OnFileChanged(entry, e.FullPath);
          watcher.EnableRaisingEvents = true;

          // The folder is registered only after its watcher is live. If any step throws, nothing
          // is added and no change event fires.
          _folders.Add(entry);
        }
        catch (Exception e)
        {
          Logger.Add(e, $"SnippetServer.AddFolder('{folder}')");
          return;
        }
      }

      // Listeners are raised outside the lock, so a handler can read the Snippets properties
      // without deadlocking on _folders.
      OnSnippetsChanged();
    }

    /// <summary>
    /// Removes a folder from the collection of snippet-indexed folders.
    /// </summary>
    /// <param name="folder">Fully qualified folder path (case-insensitive match).</param>
    /// <returns>True if the folder was present and removed, false otherwise.</returns>
    public static bool RemoveFolder(string folder)
    {
      bool removed = false;
      lock (_folders)
      {
        for (int i = 0; i < _folders.Count; i++)
        {
          // This match ignores case, while AddFolder compares case-sensitively. Two paths that
          // differ only in case can both be added, and then removed one at a time.
          if (string.Equals(_folders[i].Folder, folder, StringComparison.OrdinalIgnoreCase))
          {
            try
            {
              // Events are turned off before disposal so no handler runs against an entry that is
              // about to leave the list.
              _folders[i].Watcher.EnableRaisingEvents = false;
              _folders[i].Watcher.Dispose();
            }
            catch (Exception e)
            {
              Logger.Add(e, $"SnippetServer.RemoveFolder('{folder}')");
            }
            _folders.RemoveAt(i);
            removed = true;
            break;
          }
        }
      }
      if (removed)
        OnSnippetsChanged();
      return removed;
    }

    /// <summary>
    /// Gets all indexed snippet folders in insertion order.
    /// </summary>
    public static IEnumerable<string> Folders
    {
      get
      {
        lock (_folders)
        {
          // The list is copied while the lock is held, but the yields still run inside the lock,
          // so the lock is kept until enumeration ends.
          SnippetFolder[] copy = _folders.ToArray();
          foreach (var f in copy)
            yield return f.Folder;
        }
      }
    }

    /// <summary>
    /// Gets all discovered snippets across system and user folders (iteration order is folder order then filesystem order).
    /// </summary>
    public static IEnumerable<Snippet> Snippets
    {
      get
      {
        // The lock is held for as long as the caller keeps enumerating, and watcher callbacks
        // block until then. Do not raise SnippetsChanged or do slow work mid-loop.
        lock (_folders)
        {
          foreach (var folder in _folders)
          {
            foreach (var snippet in folder.Snippets)
              yield return snippet;
          }
        }
      }
    }

    /// <summary>
    /// Gets all snippets discovered in folders that were added with isUser = true.
    /// </summary>
    public static IEnumerable<Snippet> UserSnippets
    {
      get
      {
        lock (_folders)
        {
          foreach (var folder in _folders)
          {
            if (folder.IsUser)
            {
              foreach (var snippet in folder.Snippets)
                yield return snippet;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the number of user snippets.
    /// </summary>
    public static int UserCount
    {
      get
      {
        int count = 0;
        lock (_folders)
        {
          foreach (var folder in _folders)
          {
            if (folder.IsUser)
              count += folder.Snippets.Count;
          }
        }
        return count;
      }
    }

    /// <summary>
    /// Finds a snippet by its ID, or null if not found.
    /// </summary>
    public static Snippet FindById(Guid id)
    {
      // An empty Guid never matches any snippet, so it returns null at once without searching.
      if (id == Guid.Empty)
        return null;

      lock (_folders)
      {
        foreach (var folder in _folders)
        {
          foreach (var snippet in folder.Snippets)
          {
            if (snippet.Id == id)
              return snippet;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Searches snippets using valence matching against their names.
    /// Matches are added to the supplied result collection.
    /// </summary>
    /// <param name="queryFragments">Search query fragments (e.g. from a user search term).</param>
    /// <param name="results">Accumulator for matched snippets and their valence.</param>
    public static void Search(string[] queryFragments, MaximumSearchMultiple<object> results)
    {
      // Every snippet is offered to results whatever its valence, so the accumulator decides which
      // ones to keep. Nomen is loaded lazily, so the first search reads every archive.
      foreach (Snippet snippet in Snippets)
      {
        var sv = snippet.Nomen.Valence(queryFragments);
        results.Consider(sv.Valence, snippet);
      }
    }

    static bool IsSnippetFile(string path)
    {
      return string.Equals(System.IO.Path.GetExtension(path), ".ghz", StringComparison.OrdinalIgnoreCase);
    }

    static void OnFileCreated(SnippetFolder entry, string fullPath)
    {
      // The watcher filter can still pass names such as "x.ghz~", so the extension is checked
      // again here.
      if (!IsSnippetFile(fullPath))
        return;
      bool changed;
      lock (_folders)
      {
        changed = entry.Add(new Snippet(fullPath));
      }
      if (changed)
        OnSnippetsChanged();
    }

    /// <summary>
    /// There is no extension check, because a path that was never indexed is simply not found.
    /// </summary>
    static void OnFileDeleted(SnippetFolder entry, string fullPath)
    {
      bool changed;
      lock (_folders)
      {
        changed = entry.Remove(fullPath);
      }
      if (changed)
        OnSnippetsChanged();
    }

    /// <summary>
    /// Renaming away from .ghz only removes the entry. Renaming to .ghz only adds one.
    /// </summary>
    static void OnFileRenamed(SnippetFolder entry, string oldPath, string newPath)
    {
      bool changed = false;
      lock (_folders)
      {
        changed |= entry.Remove(oldPath);
        if (IsSnippetFile(newPath))
          changed |= entry.Add(new Snippet(newPath));
      }
      if (changed)
        OnSnippetsChanged();
    }

    /// <summary>
    /// A write event builds a new Snippet, and Add keeps it only if its write time is newer.
    /// Repeated events for one save are therefore mostly ignored.
    /// </summary>
    static void OnFileChanged(SnippetFolder entry, string fullPath)
    {
      if (!IsSnippetFile(fullPath))
        return;
      bool changed;
      lock (_folders)
      {
        changed = entry.Add(new Snippet(fullPath));
      }
      if (changed)
        OnSnippetsChanged();
    }
  }
}
