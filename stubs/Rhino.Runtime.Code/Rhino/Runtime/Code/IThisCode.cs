// Stand-in for the host scripting core (Rhino.Runtime.Code): the running code as scripts see it.
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code;

public interface IThisCode
{
  Guid Id { get; }
  bool TryGetContext(out RunContext context);
}
