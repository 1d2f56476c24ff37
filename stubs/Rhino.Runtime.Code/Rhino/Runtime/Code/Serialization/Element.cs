// Stand-in for the host scripting core (Rhino.Runtime.Code): a serialized object, kept so that it can be read again.

namespace Rhino.Runtime.Code.Serialization;

public class Element
{
}
