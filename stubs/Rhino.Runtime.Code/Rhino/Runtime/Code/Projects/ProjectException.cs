// Stand-in for the host scripting core (Rhino.Runtime.Code): an error of a project or its server.

namespace Rhino.Runtime.Code.Projects;

public class ProjectException : Exception
{
  public ProjectException(string message) : base(message) { }
  public ProjectException(string message, Exception innerException) : base(message, innerException) { }
}
