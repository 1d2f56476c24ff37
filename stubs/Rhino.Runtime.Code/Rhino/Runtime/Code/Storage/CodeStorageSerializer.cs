// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of a code's own storage format.

namespace Rhino.Runtime.Code.Storage;

public abstract class CodeStorageSerializer<TCode, TState> : ICodeStorageSerializer where TCode : Code where TState : CodeState
{
  public abstract StorageData Write(TCode code, StorageState currentState, StorableSerializerContext context);
  public abstract TState Read(StorageState currentState, ICode code);
  public abstract void Read(TCode code, StorageState currentState);

  void ICodeStorageSerializer.Read(Code code, StorageState currentState) => Read((TCode)code, currentState);
}
