// Stand-in for the host scripting core (Rhino.Runtime.Code): the inputs and outputs of a call into a project server
// (IProjectServer.TryInvoke), e.g. a built plug-in asking the server to run one of its commands.

namespace Rhino.Runtime.Code.Projects;

public class InvokeContext
{
  public RunParams Inputs { get; } = new RunParams();
  public RunParams Outputs { get; } = new RunParams();
}
