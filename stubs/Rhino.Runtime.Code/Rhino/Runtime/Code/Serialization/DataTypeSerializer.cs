// Stand-in for the host scripting core (Rhino.Runtime.Code): named by [DataSerializer] on a base type, it writes which
// derived type an object is and reads that back, so that objects serialized by their base type are read as what they were.

namespace Rhino.Runtime.Code.Serialization;

public abstract class DataTypeSerializer
{
  public abstract bool TryWriteType(IWriter writer, Type dataType);
  public abstract bool TryReadType(IReader reader, out Type dataType);
}
