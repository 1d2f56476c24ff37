/*
 * Declares a recent-projects list updated by touching a project, with read, replace and clear
 * operations.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Collections.Generic;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;

public interface IRecentProjectsAspect : IListAspect<RecentProject>
{
  void Touched(IProject project);

  IEnumerable<RecentProject> GetExisting();

  void SetExisting(IEnumerable<RecentProject> projects);

  void Clear();
}
