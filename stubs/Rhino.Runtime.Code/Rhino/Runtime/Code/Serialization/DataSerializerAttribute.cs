// Stand-in for the host scripting core (Rhino.Runtime.Code): names the DataSerializer<T> that reads and writes values of the marked type.

namespace Rhino.Runtime.Code.Serialization;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
public sealed class DataSerializerAttribute : Attribute
{
  public DataSerializerAttribute(Type serializerType) { SerializerType = serializerType; }

  public Type SerializerType { get; }
}
