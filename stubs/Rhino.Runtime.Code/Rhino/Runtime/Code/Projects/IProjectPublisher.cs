// Stand-in for the host scripting core (Rhino.Runtime.Code): publishes the packages of a project.

namespace Rhino.Runtime.Code.Projects;

public interface IProjectPublisher
{
  bool IsBusy { get; }
}
