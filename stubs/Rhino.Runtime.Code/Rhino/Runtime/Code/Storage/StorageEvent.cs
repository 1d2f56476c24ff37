// Stand-in for the host scripting core (Rhino.Runtime.Code): what made a state of a storage.

namespace Rhino.Runtime.Code.Storage;

public enum StorageEvent
{
  Init,
  Load,
  Save,
  Saved,
  Changed,
  FileChanged,
}
