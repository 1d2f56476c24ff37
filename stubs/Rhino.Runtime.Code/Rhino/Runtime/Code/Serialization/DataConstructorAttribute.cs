// Stand-in for the host scripting core (Rhino.Runtime.Code): marks the constructor readers use to create an object.

namespace Rhino.Runtime.Code.Serialization;

[AttributeUsage(AttributeTargets.Constructor)]
public sealed class DataConstructorAttribute : Attribute
{
}
