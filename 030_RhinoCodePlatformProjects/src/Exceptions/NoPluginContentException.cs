using Rhino.Runtime.Code.Projects;

namespace RhinoCodePlatform.Projects.Exceptions
{
  /// <summary>
  /// A exception that is thrown when a project has no plugin content.
  /// </summary>
  public sealed class NoPluginContentException : ProjectBuildException
  {
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="message">An exception message.</param>
    public NoPluginContentException(string message) : base(message)
    {
    }
  }
}
