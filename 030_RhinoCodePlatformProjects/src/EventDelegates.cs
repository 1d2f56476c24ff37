using System;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Projects;
namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// The code changed event handler.
  /// </summary>
  /// <param name="id">The id of the changed code.</param>
  public delegate void PriviZaProjectCodeChangedHandler(Guid id);
}
