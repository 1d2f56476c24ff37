// Stand-in for the host scripting core (Rhino.Runtime.Code): reads a code that is not plain text from the state of its storage.

namespace Rhino.Runtime.Code.Storage;

public interface ICodeStorageSerializer
{
  void Read(Code code, StorageState currentState);
}
