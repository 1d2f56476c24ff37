// Stand-in for the host scripting core (Rhino.Runtime.Code): building a project failed.

namespace Rhino.Runtime.Code.Projects;

public class ProjectBuildException : Exception
{
  public ProjectBuildException(string message) : base(message) { }
  public ProjectBuildException(string message, Exception innerException) : base(message, innerException) { }
}
