// Stand-in for the host scripting core (Rhino.Runtime.Code): a place a code's data is stored.

namespace Rhino.Runtime.Code.Storage;

public interface IStorage
{
  Uri Uri { get; }

  /// <summary>Raises <see cref="Changed"/> when true.</summary>
  bool Events { get; set; }

  event EventHandler<StorageChangedEventArgs> Changed;

  StorageState Load();
  void Store(StorageData data);
}
