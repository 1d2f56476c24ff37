using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract partial class BuildMetaAspect<T>
  {
    /// <summary>
    /// The input differs from what the project holds.
    /// </summary>
    protected virtual bool GetModifiedFromProject(IProject project)
      => !Equals(GetValueFromProject(project), Value);
  }

  public abstract partial class BuildMetaStrAspect<T>
  {
    /// <summary>
    /// The input differs from what the project holds.
    /// </summary>
    protected virtual bool GetModifiedFromProject(IProject project)
      => !Equals(GetValueFromProject(project), Value);
  }
}
