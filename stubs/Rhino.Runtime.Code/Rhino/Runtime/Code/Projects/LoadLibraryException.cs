// Stand-in for the host scripting core (Rhino.Runtime.Code): raised when a library (a project or its codes) cannot be loaded.
namespace Rhino.Runtime.Code.Projects;

public class LoadLibraryException : Exception
{
  public LoadLibraryException(string message) : base(message) { }
  public LoadLibraryException(string message, Exception inner) : base(message, inner) { }
}
