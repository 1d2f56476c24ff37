// Stand-in for the host scripting core (Rhino.Runtime.Code): the error raised when a built project cannot be previewed (loaded into the running host).

namespace Rhino.Runtime.Code.Projects;

public class ProjectPreviewException : Exception
{
  public ProjectPreviewException(string message) : base(message) { }
}
