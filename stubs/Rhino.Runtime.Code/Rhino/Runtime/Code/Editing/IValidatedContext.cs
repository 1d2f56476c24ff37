// Stand-in for the host scripting core (Rhino.Runtime.Code): an editor field that validates what the user enters.

namespace Rhino.Runtime.Code.Editing;

public interface IValidatedContext
{
  Result Result { get; }
}
