/*
 * Ties a publisher aspect to a project and a strictness flag for as long as this object lives;
 * disposing clears the project and resets the strict requirement.
 */
using Rhino.Runtime.Code.Projects;

namespace Rhino.Runtime.Code.Editor.Aspects;

public class PublisherState : Binder
{
    protected readonly PublisherAspect m_aspect;

    public PublisherState(PublisherAspect aspect, IProject project, bool isStrict)
    {
        m_aspect = aspect;
        m_aspect.Identity.IsRequiredStrict = isStrict;
        m_aspect.Project = project;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Cleared only when disposing is true, before base disposal runs.
            m_aspect.Project = null;
            m_aspect.Identity.ResetRequiredStrict();
        }
        base.Dispose(disposing);
    }
}
