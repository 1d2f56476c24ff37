/*
 * Extends the editor contract with read-only recents, projects, publisher, explorer and tests
 * aspects.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor
{
    public interface IMainEditor : IEditor
    {
        IRecentsAspect Recents { get; }
        IProjectsAspect Projects { get; }
        IPublisherAspect Publisher { get; }
        IExplorerAspect Explorer { get; }
        ITestsAspect Tests { get; }
    }
}
