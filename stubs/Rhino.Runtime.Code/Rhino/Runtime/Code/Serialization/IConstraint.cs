// Stand-in for the host scripting core (Rhino.Runtime.Code): a constraint on a parameter's values.

namespace Rhino.Runtime.Code.Serialization;

public interface IConstraint : ISerializable
{
}
