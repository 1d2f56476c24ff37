// Stand-in for the host scripting core (Rhino.Runtime.Code): reads a whole serialized value as one primitive T (a string, number or boolean).

namespace Rhino.Runtime.Code.Serialization;

public interface IPrimReader<T> : IValueReader<T>
{
}
