// Stand-in for the host scripting core (Rhino.Runtime.Code): a place a code's data is stored.

namespace Rhino.Runtime.Code.Storage;

public interface IStorage
{
  Uri Uri { get; }

  /// <summary>The name of the storage (the last segment of its uri, e.g. "Tools.rhproj").</summary>
  string Title { get; }

  /// <summary>Raises <see cref="Changed"/> when true.</summary>
  bool Events { get; set; }

  /// <summary>The changes that raise <see cref="Changed"/>.</summary>
  StorageEventFilter EventsFilter { get; set; }

  event Action<IStorage, StorageChangedEventArgs> Changed;
  event Action<IStorage> Loaded;
  event Action<IStorage> Stored;

  bool Exists { get; }
  bool IsReadOnly { get; }
  bool IsDeleted { get; }

  /// <summary>The data was changed outside since it was last loaded or stored.</summary>
  bool IsExpired { get; }

  /// <summary>The states loaded and stored so far, oldest first.</summary>
  IEnumerable<StorageState> States { get; }

  /// <summary>The state last loaded or stored (null when none was).</summary>
  StorageState LastState { get; }

  StorageState Load();

  /// <summary>When the storage was last written (UTC); default when it never was.</summary>
  DateTime GetLastWrite();
  void Store(StorageData data);
}
