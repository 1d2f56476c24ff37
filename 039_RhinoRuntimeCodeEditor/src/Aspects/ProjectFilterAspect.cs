using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Defines a project filter aspect.
/// </summary>
public class ProjectFilterAspect : LibraryFiltersAspect<IProjectsAspect>, IProjectFilterAspect
{

    /// <summary>
    /// Initializes a new <see cref="ProjectFilterAspect"/> instance.
    /// </summary>
    /// <param name="projAspect">The owner aspect.</param>
    public ProjectFilterAspect(IProjectsAspect projAspect) : base(projAspect) { }

    /// <inheritdoc />
    public bool Passes(ProjectResource resource)
    {
        // Only the title is matched against the filter term; other resource fields never affect
        // whether a project passes.
        return PassesTerm(resource.Title);
    }
}
