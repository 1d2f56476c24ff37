// Stand-in for the host scripting core (Rhino.Runtime.Code): publishing a project failed.

namespace Rhino.Runtime.Code.Projects;

public class ProjectPublishException : Exception
{
  public ProjectPublishException(string message) : base(message) { }
  public ProjectPublishException(string message, Exception innerException) : base(message, innerException) { }
}
