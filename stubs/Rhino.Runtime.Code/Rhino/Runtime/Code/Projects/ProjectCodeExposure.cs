// Stand-in for the host scripting core (Rhino.Runtime.Code): how a project code is exposed to users.

namespace Rhino.Runtime.Code.Projects;

public enum ProjectCodeExposure
{
  Default,
  /// <summary>Built into the project's packages (the default).</summary>
  Public = Default,
  Legacy,
  /// <summary>Kept in the project, left out of its packages.</summary>
  Private,
  /// <summary>Left out of queries.</summary>
  Hide,
}
