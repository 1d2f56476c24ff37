// Stand-in for the host scripting core (Rhino.Runtime.Code): writes one primitive T (a string, number or boolean) as the whole serialized value.

namespace Rhino.Runtime.Code.Serialization;

public interface IPrimWriter<T> : IValueWriter<T>
{
}
